/*
 * Builds two effect templates at load time and registers them. One is a hitscan tracer whose tail
 * carries a beam particle system and three spinning ribbon trails. The other is a burn that is
 * spawned on a hurt box and follows the struck body. Create must run first, because it assigns
 * TracerPrefab and BurnPrefab, which SpawnBurn and the nested behaviours read. The templates stay
 * inactive, and their own behaviours silence them by comparing gameObject with those properties.
 * Spawned copies play, move, reparent and then destroy themselves after a time limit.
 */
using SniperRevived.Assets;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace SniperRevived.States
{
    internal static class PlasmaEffects
    {
        /// <summary>
        /// Asset keys handed to GameAssets.Load; the first names the shader and the rest name the
        /// textures fed into the three cloud materials.
        /// </summary>
        private const string CloudShader = "bbffe49749c91724d819563daf91445d";
        private const string DustMask = "8f5d12967029d144886233580cedf9a2";
        private const string AlphaGradient = "42ea5cbbc759c92429feccc696a02545";
        private const string CloudDifference = "b339c67df7afbf243ba7b1b4f607f37b";
        private const string CloudIce = "0ef8ea51633caa44ebe030e5c8dd689d";
        private const string MatrixMask = "78f4faa12b9d1cf458632248002f492b";
        private const string WaterRipples = "b5d21f410fb4d5e4ea8b97cb85dd9ff5";

        /// <summary>
        /// Full turn and quarter turn in radians, used for particle start rotations.
        /// </summary>
        private const float TAU = 6.2831855f;
        private const float DEG90 = 1.5707964f;
        /// <summary>
        /// Seconds a tracer copy may live in total, and seconds it lingers after its tail reaches
        /// the end point; PlasmaTracerDriver destroys it at whichever comes first.
        /// </summary>
        private const float MAX_LIFETIME = 10f;
        private const float TAIL_LIFETIME = 2f;

        /// <summary>Hitscan tracer visual.</summary>
        internal static GameObject TracerPrefab { get; private set; }

        /// <summary>Burn visual attached to the struck hurt box's body.</summary>
        internal static GameObject BurnPrefab { get; private set; }

        /// <summary>
        /// Must run before SpawnBurn is called or any tracer is fired. If the shader fails to load
        /// it logs and returns with both prefabs still null, so nothing is registered and SpawnBurn
        /// then returns at once.
        /// </summary>
        internal static void Create()
        {
            Shader cloud = GameAssets.Load<Shader>(CloudShader);
            if (!cloud)
            {
                SniperRevivedPlugin.Log.LogError("Plasma effects skipped: cloud shader failed to load");
                return;
            }

            // One generated ramp and one quad mesh are shared by all three materials and both
            // prefabs.
            Texture2D ramp = Ramp();
            Texture2D dust = GameAssets.Load<Texture2D>(DustMask);
            Texture2D difference = GameAssets.Load<Texture2D>(CloudDifference);
            Texture2D ice = GameAssets.Load<Texture2D>(CloudIce);
            Texture2D alpha = GameAssets.Load<Texture2D>(AlphaGradient);
            Texture2D matrix = GameAssets.Load<Texture2D>(MatrixMask);
            Texture2D ripples = GameAssets.Load<Texture2D>(WaterRipples);
            Mesh quad = Quad();

            // Beam and burn use the same textures and differ only in boost (15 against 3); the
            // trail uses other masks, stretched with X scales of 0.13 and 0.17, and an alpha boost
            // of 2.
            Material beam = Cloud(cloud, "matSniperRevivedPlasmaTracer", dust, difference, ice, Vector2.one, Vector2.one, ramp, 1f, 15f);
            Material trail = Cloud(cloud, "matSniperRevivedPlasmaTrail", alpha, matrix, ripples, new Vector2(.13f, 1f), new Vector2(.17f, 1f), ramp, 2f, 5f);
            Material burn = Cloud(cloud, "matSniperRevivedPlasmaBurn", dust, difference, ice, Vector2.one, Vector2.one, ramp, 1f, 3f);

            TracerPrefab = CreateTracer(beam, trail, quad);
            BurnPrefab = CreateBurn(burn, quad);
            // Registration comes only after both prefabs are fully built, so the registered
            // objects already carry all their components.
            ContentAddition.AddEffect(TracerPrefab);
            ContentAddition.AddEffect(BurnPrefab);
            SniperRevivedPlugin.Log.LogInfo("Plasma tracer and burn effects registered");
        }

        /// <summary>
        /// Sends the burn with the hit point as origin and a rotation facing along the surface
        /// normal. The duration rides in genericFloat and is read back by PlasmaBurnVisual.Start,
        /// which destroys the copy after that many seconds; a duration of zero or less skips that
        /// timed destroy. Nothing is sent when Create has not built the prefab or the hurt box is
        /// missing. The final true is EffectManager's transmit flag.
        /// </summary>
        internal static void SpawnBurn(HurtBox box, Vector3 point, Vector3 normal, float duration)
        {
            if (!BurnPrefab || !box) return;
            EffectData data = new EffectData { origin = point, rotation = Util.QuaternionSafeLookRotation(normal), genericFloat = duration };
            data.SetHurtBoxReference(box);
            EffectManager.SpawnEffect(BurnPrefab, data, true);
        }

        /// <summary>
        /// Hierarchy: the root holds head and tail; the tail holds the beam box and a rotator, and
        /// the rotator holds three trail emitters.
        /// </summary>
        private static GameObject CreateTracer(Material beam, Material trail, Mesh quad)
        {
            GameObject root = new GameObject("SniperRevivedPlasmaTracer");
            root.SetActive(false);
            // Assigned before any behaviour is added, so every template check that compares
            // gameObject with TracerPrefab already sees this object as the template.
            TracerPrefab = root;
            Transform head = Child(root.transform, "TracerHead");
            Transform tail = Child(root.transform, "TracerTail");
            Transform rotator = Child(tail, "tailRotate");
            Transform trailBox = Child(rotator, "trail");
            trailBox.localEulerAngles = new Vector3(90f, 0f, 0f);
            Transform beamBox = Child(tail, "HeadBeam");
            beamBox.localEulerAngles = new Vector3(0f, 90f, 0f);
            Kinematic(head.gameObject);
            Kinematic(tail.gameObject);
            // 1440 degrees per second about local Z, four turns a second, spins the trail emitters
            // around the tail into spirals.
            rotator.gameObject.AddComponent<RotateObject>().rotationSpeed = new Vector3(0f, 0f, 1440f);

            ParticleSystem beamParticles = BeamParticles(beamBox.gameObject, quad, beam);
            ParticleSystem trailParticles = TrailParticles(trailBox.gameObject, trail);
            // The copies are cloned only after TrailParticles has configured the original, so each
            // inherits the configured particle system; cloning earlier would leave GetComponent on
            // them returning null below.
            Transform sideA = Object.Instantiate(trailBox.gameObject, rotator).transform;
            sideA.localEulerAngles = new Vector3(-30f, -90f, 0f);
            Transform sideB = Object.Instantiate(trailBox.gameObject, rotator).transform;
            sideB.localEulerAngles = new Vector3(-150f, -90f, 0f);

            EffectComponent effect = root.AddComponent<EffectComponent>();
            effect.parentToReferencedTransform = false;
            effect.applyScale = false;
            Tracer tracer = root.AddComponent<Tracer>();
            tracer.headTransform = head;
            tracer.tailTransform = tail;
            // The Tracer moves at 600 units per second; PlasmaTracerDriver shrinks this 20 unit
            // length as the shot travels.
            tracer.speed = 600f;
            tracer.length = 20f;
            VFXAttributes vfx = root.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Low;
            root.AddComponent<PlasmaTracerDriver>();
            // All four systems have playOnAwake off, so this list is what starts them on spawned
            // copies.
            root.AddComponent<ParticleSystemPlayOnStart>().targets = new[] { beamParticles, trailParticles, sideA.GetComponent<ParticleSystem>(), sideB.GetComponent<ParticleSystem>() };
            // Keeps the template from being destroyed when a scene unloads.
            Object.DontDestroyOnLoad(root);
            return root;
        }

        /// <summary>
        /// Simpler than the tracer: one particle child and no Tracer, with PlasmaBurnVisual doing
        /// the attaching and timing.
        /// </summary>
        private static GameObject CreateBurn(Material material, Mesh quad)
        {
            GameObject root = new GameObject("SniperRevivedPlasmaBurn");
            root.SetActive(false);
            // Assigned early for the same reason as TracerPrefab: the template checks in
            // PlasmaBurnVisual compare against it.
            BurnPrefab = root;
            GameObject particles = Child(root.transform, "Particles").gameObject;
            BurnParticles(particles, quad, material);
            root.AddComponent<EffectComponent>();
            VFXAttributes vfx = root.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Low;
            root.AddComponent<PlasmaBurnVisual>();
            Object.DontDestroyOnLoad(root);
            return root;
        }

        /// <summary>
        /// Emits only by distance (14 per unit moved, none over time), so new particles appear only
        /// while the beam box moves with the tail. Each particle is a quad sized 4 by 0.5 by 4 with
        /// a random X spin and lives 0.1 to 0.12 seconds. Over that life it shrinks on Y with an
        /// ease-in-out curve while Fade clears its alpha.
        /// </summary>
        private static ParticleSystem BeamParticles(GameObject go, Mesh quad, Material material)
        {
            ParticleSystem particles = go.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.duration = 2f;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(.1f, .12f);
            main.startSpeed = .1f;
            main.startSize3D = true;
            main.startSizeX = 4f;
            main.startSizeY = .5f;
            main.startSizeZ = 4f;
            main.startRotation3D = true;
            main.startRotationX = new ParticleSystem.MinMaxCurve(0f, TAU);
            main.startRotationY = 0f;
            main.maxParticles = 20000;
            // Local space keeps emitted quads with the moving emitter, and AlwaysSimulate keeps
            // them running even when not visible.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.playOnAwake = false;
            main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 0f;
            emission.rateOverDistance = 14f;
            ParticleSystem.ShapeModule shape = particles.shape;
            shape.shapeType = ParticleSystemShapeType.SingleSidedEdge;
            shape.radius = .1f;
            ParticleSystem.ColorOverLifetimeModule colorLife = particles.colorOverLifetime;
            colorLife.enabled = true;
            colorLife.color = Fade();
            ParticleSystem.SizeOverLifetimeModule size = particles.sizeOverLifetime;
            size.enabled = true;
            size.separateAxes = true;
            size.x = 1f;
            size.y = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 0f));
            size.z = 1f;
            ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Mesh;
            renderer.mesh = quad;
            renderer.sharedMaterial = material;
            renderer.alignment = ParticleSystemRenderSpace.Local;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return particles;
        }

        /// <summary>
        /// Emits four particles per unit of distance, each drawing a single ribbon trail. The
        /// render mode is None, so the particles themselves are not drawn and only the trail
        /// material shows. With the shape module off, particles start at 0.8 to 1.7 speed and live
        /// 0.35 seconds, while WhiteFade takes each ribbon from full to zero alpha.
        /// </summary>
        private static ParticleSystem TrailParticles(GameObject go, Material material)
        {
            ParticleSystem particles = go.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.duration = 5f;
            main.loop = true;
            main.startLifetime = .35f;
            main.startSpeed = new ParticleSystem.MinMaxCurve(.8f, 1.7f);
            main.startSize = 1f;
            main.maxParticles = 10000;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.playOnAwake = false;
            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 0f;
            emission.rateOverDistance = 4f;
            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = false;
            ParticleSystem.TrailModule trail = particles.trails;
            trail.enabled = true;
            trail.mode = ParticleSystemTrailMode.Ribbon;
            trail.ribbonCount = 1;
            trail.textureMode = ParticleSystemTrailTextureMode.Tile;
            trail.sizeAffectsWidth = true;
            trail.inheritParticleColor = false;
            trail.colorOverLifetime = WhiteFade();
            trail.colorOverTrail = Color.white;
            trail.widthOverTrail = .25f;
            ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.None;
            renderer.sharedMaterial = null;
            renderer.trailMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return particles;
        }

        /// <summary>
        /// Unlike the beam, it emits by time and plays on awake: 100 a second with a 0.2 second
        /// life keeps about 20 quads live at once. World simulation space leaves each quad where it
        /// was emitted when the burnt body moves.
        /// </summary>
        private static void BurnParticles(GameObject go, Mesh quad, Material material)
        {
            ParticleSystem particles = go.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.duration = 2f;
            main.loop = true;
            main.startLifetime = .2f;
            main.startSpeed = 20f;
            main.startSize3D = true;
            main.startSizeX = 1f;
            main.startSizeY = .5f;
            main.startSizeZ = 1f;
            main.startRotation3D = true;
            main.startRotationX = new ParticleSystem.MinMaxCurve(0f, TAU);
            main.startRotationY = DEG90;
            main.maxParticles = 20000;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.playOnAwake = true;
            main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 100f;
            emission.rateOverDistance = 0f;
            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = false;
            ParticleSystem.ColorOverLifetimeModule colorLife = particles.colorOverLifetime;
            colorLife.enabled = true;
            colorLife.color = Fade();
            ParticleSystem.SizeOverLifetimeModule size = particles.sizeOverLifetime;
            size.enabled = true;
            size.separateAxes = true;
            size.x = 1f;
            size.y = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 0f));
            size.z = 1f;
            ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Mesh;
            renderer.mesh = quad;
            renderer.sharedMaterial = material;
            renderer.alignment = ParticleSystemRenderSpace.Local;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        /// <summary>
        /// Builds one material from the shared cloud shader. Every property and keyword is written,
        /// so the result does not depend on the shader's defaults; only the textures, their scales,
        /// alphaBoost and boost vary between callers.
        /// </summary>
        private static Material Cloud(Shader shader, string name, Texture main, Texture cloud1, Texture cloud2, Vector2 cloud1Scale, Vector2 cloud2Scale, Texture ramp, float alphaBoost, float boost)
        {
            Material material = new Material(shader);
            material.name = name;
            material.SetFloat("_AlphaBias", 0f);
            material.SetFloat("_AlphaBoost", alphaBoost);
            material.SetFloat("_Boost", boost);
            material.SetFloat("_Cull", 0f);
            material.SetFloat("_DistortionStrength", 0f);
            material.SetFloat("_SrcBlend", 5f);
            material.SetFloat("_DstBlend", 10f);
            material.SetFloat("_ExternalAlpha", 1f);
            material.SetFloat("_FadeCloseDistance", .5f);
            material.SetFloat("_FresnelPower", 0f);
            material.SetFloat("_InternalSimpleBlendMode", 0f);
            material.SetFloat("_InvFade", 0f);
            material.SetFloat("_OffsetAmount", 0f);
            material.SetColor("_Color", Color.white);
            material.SetColor("_TintColor", Color.white);
            material.SetColor("_EmissionColor", Color.white);
            material.SetVector("_CutoffScroll", new Vector4(15f, 15f, 13f, 13f));
            material.SetTexture("_MainTex", main);
            material.SetTexture("_RemapTex", ramp);
            material.SetTexture("_Cloud1Tex", cloud1);
            material.SetTexture("_Cloud2Tex", cloud2);
            material.SetTextureScale("_Cloud1Tex", cloud1Scale);
            material.SetTextureScale("_Cloud2Tex", cloud2Scale);
            // Each Flag call sets a keyword and its matching toggle float together, so clouds and
            // vertex alpha are on and every other listed option is off.
            Flag(material, "USE_CLOUDS", "_CloudsOn", true);
            Flag(material, "VERTEXALPHA", "_VertexAlphaOn", true);
            Flag(material, "CALCTEXTUREALPHA", "_CalcTexAlphaOn", false);
            Flag(material, "CLOUDOFFSET", "_CloudOffsetOn", false);
            Flag(material, "DISABLEREMAP", "_DisableRemapOn", false);
            Flag(material, "FADECLOSE", "_FadeCloseOn", false);
            Flag(material, "FRESNEL", "_FresnelOn", false);
            Flag(material, "USE_UV1", "_UseUV1On", false);
            Flag(material, "VERTEXCOLOR", "_VertexColorOn", false);
            material.DisableKeyword("_EMISSION");
            material.DisableKeyword("VERTEXOFFSET");
            return material;
        }

        /// <summary>
        /// Keeps a shader keyword and its float toggle in step: on enables the keyword and writes
        /// 1, off disables it and writes 0.
        /// </summary>
        private static void Flag(Material mat, string keyword, string floatName, bool on)
        {
            if (on) mat.EnableKeyword(keyword);
            else mat.DisableKeyword(keyword);
            mat.SetFloat(floatName, on ? 1f : 0f);
        }

        /// <summary>
        /// Bakes a 256 by 16 ramp from black through two purples to white, with alpha rising from 0
        /// to 1. Every row is identical, and Clamp stops the two ends from wrapping into each
        /// other.
        /// </summary>
        private static Texture2D Ramp()
        {
            Texture2D texture = new Texture2D(256, 16, TextureFormat.RGBA32, false)
            {
                name = "texSniperRevivedPlasmaRamp",
                wrapMode = TextureWrapMode.Clamp
            };
            Gradient gradient = new Gradient
            {
                mode = GradientMode.Blend,
                alphaKeys = new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 1f) },
                colorKeys = new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(new Color(.5f, .3f, .5f), .4f), new GradientColorKey(new Color(.8f, .6f, .8f), .95f), new GradientColorKey(Color.white, 1f) }
            };
            Color[] pixels = new Color[256 * 16];
            for (int x = 0; x < 256; x++)
            {
                // Column x samples the gradient at x / 255. Column 0 is black at alpha 0, column
                // 102 hits the 0.4 key (0.5, 0.3, 0.5) at alpha 0.4, and column 255 is white at
                // full alpha.
                Color color = gradient.Evaluate(x / 255f);
                // Row-major layout: pixel (x, y) sits at y * 256 + x, so x 10 in row 2 lands at
                // index 522.
                for (int y = 0; y < 16; y++) pixels[y * 256 + x] = color;
            }
            texture.SetPixels(pixels);
            // Apply uploads the written pixels to the GPU so the materials can sample them.
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Alpha holds at 1 for the first half of a particle's life, then falls linearly to 0, so
        /// at 75% of life it is 0.5; color stays white throughout.
        /// </summary>
        private static ParticleSystem.MinMaxGradient Fade()
        {
            Gradient gradient = new Gradient
            {
                mode = GradientMode.Blend,
                alphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, .5f), new GradientAlphaKey(0f, 1f) },
                colorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) }
            };
            return new ParticleSystem.MinMaxGradient(gradient);
        }

        /// <summary>
        /// Straight linear fade from alpha 1 to 0, so a trail is half transparent at mid-life.
        /// </summary>
        private static ParticleSystem.MinMaxGradient WhiteFade()
        {
            Gradient gradient = new Gradient
            {
                mode = GradientMode.Blend,
                alphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) },
                colorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) }
            };
            return new ParticleSystem.MinMaxGradient(gradient);
        }

        /// <summary>
        /// Takes the built-in quad mesh from a temporary primitive and destroys the object; only
        /// the shared mesh is kept.
        /// </summary>
        private static Mesh Quad()
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Object.Destroy(go);
            return mesh;
        }

        /// <summary>
        /// Creates an empty object under parent; passing false keeps its local position, rotation
        /// and scale at identity relative to the parent.
        /// </summary>
        private static Transform Child(Transform parent, string name)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            return child;
        }

        /// <summary>
        /// Gives the object a kinematic rigidbody with gravity off, so physics never moves it and
        /// only its transform is set.
        /// </summary>
        private static void Kinematic(GameObject go)
        {
            Rigidbody rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        /// <summary>
        /// Starts the listed systems once a spawned copy begins; the template and an unset list are
        /// skipped.
        /// </summary>
        private sealed class ParticleSystemPlayOnStart : MonoBehaviour
        {
            internal ParticleSystem[] targets;

            private void Start()
            {
                if (gameObject == TracerPrefab || targets == null) return;
                foreach (ParticleSystem particles in targets) if (particles) particles.Play();
            }
        }

        /// <summary>
        /// Per-copy state: startLength stores the tracer's length at wake, age counts total
        /// seconds, and tailAge counts only after the tail event sets tailArrived.
        /// </summary>
        private sealed class PlasmaTracerDriver : MonoBehaviour
        {
            private Tracer tracer;
            private float startLength;
            private float age;
            private float tailAge;
            private bool tailArrived;

            /// <summary>
            /// On the template it hides renderers, disables and clears emission and disables the
            /// Tracer, so the inactive prefab never shows or moves. On a copy it leaves everything
            /// on and stores the starting length. It then hooks the tail event, creating the
            /// UnityEvent first if none exists, since AddListener needs an instance.
            /// </summary>
            private void Awake()
            {
                bool template = gameObject == TracerPrefab;
                foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true)) renderer.enabled = !template;
                foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
                {
                    ParticleSystem.EmissionModule emission = particles.emission;
                    emission.enabled = !template;
                    if (template) particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
                tracer = GetComponent<Tracer>();
                if (tracer) tracer.enabled = !template;
                if (template || !tracer) return;
                startLength = tracer.length;
                if (tracer.onTailReachedDestination == null) tracer.onTailReachedDestination = new UnityEngine.Events.UnityEvent();
                tracer.onTailReachedDestination.AddListener(() => tailArrived = true);
            }

            /// <summary>
            /// Shortens the beam as it flies: with a 20 unit start, 30 of 60 units travelled gives
            /// a length of 10, and the end point gives 0. The check on totalDistance avoids
            /// dividing by zero. The copy is removed after 10 seconds, or 2 seconds after the tail
            /// arrives, whichever comes first. For example, a tail arriving at 0.4 seconds ends the
            /// copy near 2.4 seconds.
            /// </summary>
            private void Update()
            {
                if (!tracer || !tracer.enabled) return;
                if (tracer.totalDistance > 0f) tracer.length = Mathf.Lerp(startLength, 0f, tracer.distanceTraveled / tracer.totalDistance);
                age += Time.deltaTime;
                if (tailArrived) tailAge += Time.deltaTime;
                if (age >= MAX_LIFETIME || tailAge >= TAIL_LIFETIME) Destroy(gameObject);
            }
        }

        /// <summary>
        /// Silences the template and starts copies on wake. On Start it attaches the copy to the
        /// struck body and schedules its removal using the duration SpawnBurn put in genericFloat.
        /// </summary>
        private sealed class PlasmaBurnVisual : MonoBehaviour
        {
            private void Awake()
            {
                bool template = gameObject == BurnPrefab;
                foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true)) renderer.enabled = !template;
                foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
                {
                    ParticleSystem.EmissionModule emission = particles.emission;
                    emission.enabled = !template;
                    if (template) particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    else particles.Play();
                }
            }

            /// <summary>
            /// Without effect data it returns with no timed destroy. If the hurt box or body can't
            /// be resolved, the copy stays unparented but the timed destroy still applies.
            /// </summary>
            private void Start()
            {
                if (gameObject == BurnPrefab) return;
                EffectComponent effect = GetComponent<EffectComponent>();
                EffectData data = effect ? effect.effectData : null;
                if (data == null) return;
                GameObject boxObject = data.ResolveHurtBoxReference();
                HurtBox box = boxObject ? boxObject.GetComponent<HurtBox>() : null;
                CharacterBody body = box && box.healthComponent ? box.healthComponent.body : null;
                Transform parent = null;
                if (body)
                {
                    // Prefers the model transform, then coreTransform, then the body's own
                    // transform, so the burn follows the visible model where one exists.
                    parent = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform : body.coreTransform ? body.coreTransform : body.transform;
                }
                // Passing true keeps the world pose, so the burn stays at the hit point and
                // rotation instead of snapping to the parent's origin.
                if (parent) transform.SetParent(parent, true);
                if (data.genericFloat > 0f) Destroy(gameObject, data.genericFloat);
            }
        }
    }
}
