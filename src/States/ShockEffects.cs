/*
 * Builds the shock tracer effect once at load. It loads a stock impact prefab and a beam shader by
 * asset key, then makes a new material on that shader with three optional textures and a generated
 * cyan remap ramp. That material is wrapped in an inactive tracer prefab, which is registered
 * through ContentAddition.AddEffect. If the shader fails to load, only ImpactPrefab is set and
 * TracerPrefab stays null, so users of the tracer must handle that. The ramp comes from CyanRamp
 * and the prefab from CreateTracer, each called once per Create.
 */
using R2API;
using RoR2;
using SniperRevived.Assets;
using UnityEngine;

namespace SniperRevived.States
{
    /// <summary>
    /// Shock tracer VFX built at load time: a cloud beam shader with a dust mask
    /// and two cloud textures, re-tinted to a cyan palette. Hit sparks reuse a
    /// stock impact prefab.
    /// </summary>
    internal static class ShockEffects
    {
        private const string CloudShader = "bbffe49749c91724d819563daf91445d";
        private const string DustMask = "8f5d12967029d144886233580cedf9a2";
        private const string CloudDifference = "b339c67df7afbf243ba7b1b4f607f37b";
        private const string CloudIce = "0ef8ea51633caa44ebe030e5c8dd689d";

        /// <summary>
        /// Null until Create succeeds.
        /// </summary>
        internal static GameObject TracerPrefab { get; private set; }
        internal static GameObject ImpactPrefab { get; private set; }

        internal static void Create()
        {
            // Loaded before the shader check, so impacts are available even when the tracer is
            // skipped.
            ImpactPrefab = GameAssets.Load<GameObject>("f690b264f0a47f640b26f0b8ce3788d9");

            Shader shader = GameAssets.Load<Shader>(CloudShader);
            if (!shader)
            {
                SniperRevivedPlugin.Log.LogWarning("Shock tracer skipped: cloud shader failed to load");
                return;
            }

            Texture2D ramp = CyanRamp();
            Texture2D mask = GameAssets.Load<Texture2D>(DustMask);
            Texture2D difference = GameAssets.Load<Texture2D>(CloudDifference);
            Texture2D ice = GameAssets.Load<Texture2D>(CloudIce);

            // Instanced: a new material on the shader, so the game's own
            // material assets are left untouched.
            Material beam = new Material(shader) { name = "matSniperRevivedShockTracer" };
            // Each texture is set only if it loaded; the ramp is generated locally and so is
            // always present.
            if (mask) beam.SetTexture("_MainTex", mask);
            if (difference) beam.SetTexture("_Cloud1Tex", difference);
            if (ice) beam.SetTexture("_Cloud2Tex", ice);
            beam.SetTexture("_RemapTex", ramp);
            beam.SetFloat("_Boost", 3f);
            beam.SetFloat("_AlphaBoost", 8f);
            beam.SetColor("_TintColor", new Color(0.4f, 0.85f, 1f, 1f));

            TracerPrefab = CreateTracer(beam);
            ContentAddition.AddEffect(TracerPrefab);
            SniperRevivedPlugin.Log.LogInfo("Shock tracer registered");
        }

        // Remap ramp: transparent deep blue at the start, opaque pale cyan at the end.
        private static Texture2D CyanRamp()
        {
            Texture2D tex = new Texture2D(32, 4, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;

            for (int x = 0; x < 32; x++)
            {
                // x/31 maps the 32 columns onto 0..1 inclusive; column 15 gets a t of about 0.48.
                float t = x / 31f;
                Color c = Color.Lerp(new Color(0.05f, 0.15f, 0.35f, 0f),
                                     new Color(0.55f, 0.95f, 1f, 1f), t);
                for (int y = 0; y < 4; y++)
                    tex.SetPixel(x, y, c);
            }

            // No mipmaps are built and the CPU copy is released, so the texture can no longer be
            // edited with SetPixel afterwards.
            tex.Apply(false, true);
            return tex;
        }

        // An inactive prefab carrying Tracer with head and tail transforms, and a
        // stretched particle beam parented under the tail.
        private static GameObject CreateTracer(Material beam)
        {
            GameObject root = new GameObject("SniperRevivedShockTracer");
            // Deactivated before anything is added, so the template never runs as a live object in
            // the scene.
            root.SetActive(false);

            Transform head = new GameObject("TracerHead").transform;
            head.SetParent(root.transform, false);
            Transform tail = new GameObject("TracerTail").transform;
            tail.SetParent(root.transform, false);

            GameObject beamObj = new GameObject("HeadBeam");
            // Parented to the tail, so the beam follows whatever position Tracer gives that
            // transform.
            beamObj.transform.SetParent(tail, false);

            var ps = beamObj.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.startLifetime = 0.2f;
            main.startSize = 0.6f;
            main.startColor = new Color(0.5f, 0.9f, 1f, 1f);
            main.maxParticles = 32;

            // Adding a ParticleSystem also adds its ParticleSystemRenderer, which is fetched here.
            ParticleSystemRenderer renderer = beamObj.GetComponent<ParticleSystemRenderer>();
            renderer.material = beam;
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.lengthScale = 4f;

            root.AddComponent<EffectComponent>();
            Tracer tracer = root.AddComponent<Tracer>();
            tracer.headTransform = head;
            tracer.tailTransform = tail;
            tracer.speed = 700f;
            tracer.length = 16f;

            VFXAttributes vfx = root.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Low;

            // Keeps the template across scene loads.
            Object.DontDestroyOnLoad(root);
            return root;
        }
    }
}
