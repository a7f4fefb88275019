// Stand-in of Unity's particle system: its settings kept on the system (modules write through), play state, no simulation.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
    public enum ParticleSystemShapeType { Cone = 4, SingleSidedEdge = 12 }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }
    public enum ParticleSystemTrailMode { PerParticle, Ribbon }
    public enum ParticleSystemTrailTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public ParticleSystemRenderSpace alignment;
        public Mesh mesh;
        public Material trailMaterial;
        public float lengthScale = 2f;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        internal float duration = 5f, radius = 1f;
        internal bool loop = true, startSize3D, startRotation3D, playOnAwake = true, emissionOn = true, shapeOn = true,
            colorOn, sizeOn, separateAxes, trailOn, sizeAffectsWidth = true, inheritParticleColor = true, playing;
        internal int maxParticles = 1000, ribbonCount = 1;
        internal MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f,
            startRotationX, startRotationY, rateOverTime = 10f, rateOverDistance, sizeX = 1f, sizeY = 1f, sizeZ = 1f, widthOverTrail = 1f;
        internal MinMaxGradient startColor = Color.white, lifeColor = Color.white, trailLifeColor = Color.white, colorOverTrail = Color.white;
        internal ParticleSystemSimulationSpace simulationSpace;
        internal ParticleSystemCullingMode cullingMode;
        internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        internal ParticleSystemTrailMode trailMode;
        internal ParticleSystemTrailTextureMode textureMode;

        public MainModule main => new MainModule { s = this };
        public EmissionModule emission => new EmissionModule { s = this };
        public ShapeModule shape => new ShapeModule { s = this };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { s = this };
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule { s = this };
        public TrailModule trails => new TrailModule { s = this };

        void Awake() { if (playOnAwake) Play(false); }
        ParticleSystem[] Systems(bool withChildren) => withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        /// <summary>
        /// Only sets a flag: no particles are emitted or simulated, unlike Unity, which starts
        /// emission and simulation.
        /// </summary>
        public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.playing = true; }
        /// <summary>
        /// The stop behavior argument is ignored. No particles are kept, so StopEmittingAndClear
        /// and StopEmitting act the same here, unlike Unity, where the first also removes live
        /// particles.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (var p in Systems(withChildren)) p.playing = false; }

        public struct MainModule
        {
            internal ParticleSystem s;
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public bool startSize3D { get => s.startSize3D; set => s.startSize3D = value; }
            public MinMaxCurve startSize { get => s.startSizeX; set => s.startSizeX = value; }
            public MinMaxCurve startSizeX { get => s.startSizeX; set => s.startSizeX = value; }
            public MinMaxCurve startSizeY { get => s.startSizeY; set => s.startSizeY = value; }
            public MinMaxCurve startSizeZ { get => s.startSizeZ; set => s.startSizeZ = value; }
            public bool startRotation3D { get => s.startRotation3D; set => s.startRotation3D = value; }
            public MinMaxCurve startRotationX { get => s.startRotationX; set => s.startRotationX = value; }
            public MinMaxCurve startRotationY { get => s.startRotationY; set => s.startRotationY = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public ParticleSystemCullingMode cullingMode { get => s.cullingMode; set => s.cullingMode = value; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.emissionOn; set => s.emissionOn = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => s.rateOverDistance; set => s.rateOverDistance = value; }
        }

        public struct ShapeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.shapeOn; set => s.shapeOn = value; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float radius { get => s.radius; set => s.radius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.colorOn; set => s.colorOn = value; }
            public MinMaxGradient color { get => s.lifeColor; set => s.lifeColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.sizeOn; set => s.sizeOn = value; }
            public bool separateAxes { get => s.separateAxes; set => s.separateAxes = value; }
            public MinMaxCurve x { get => s.sizeX; set => s.sizeX = value; }
            public MinMaxCurve y { get => s.sizeY; set => s.sizeY = value; }
            public MinMaxCurve z { get => s.sizeZ; set => s.sizeZ = value; }
        }

        public struct TrailModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.trailOn; set => s.trailOn = value; }
            public ParticleSystemTrailMode mode { get => s.trailMode; set => s.trailMode = value; }
            public int ribbonCount { get => s.ribbonCount; set => s.ribbonCount = value; }
            public ParticleSystemTrailTextureMode textureMode { get => s.textureMode; set => s.textureMode = value; }
            public bool sizeAffectsWidth { get => s.sizeAffectsWidth; set => s.sizeAffectsWidth = value; }
            public bool inheritParticleColor { get => s.inheritParticleColor; set => s.inheritParticleColor = value; }
            public MinMaxGradient colorOverLifetime { get => s.trailLifeColor; set => s.trailLifeColor = value; }
            public MinMaxGradient colorOverTrail { get => s.colorOverTrail; set => s.colorOverTrail = value; }
            public MinMaxCurve widthOverTrail { get => s.widthOverTrail; set => s.widthOverTrail = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
