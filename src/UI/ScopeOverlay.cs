/*
 * Camera post-process that runs a compute-shader refraction blur over the rendered frame while the
 * local player's "Scope" state machine is in SteadyAim or QuickScope. Init loads the shader and
 * mask from the mod bundle once and checks the kernel. Only when all three are present does it
 * hook camera target changes, which attach one component to each scene camera. Each component owns
 * a screen-sized float render target that is reallocated on resize. In OnRenderImage it either
 * dispatches the kernel and blits the result, or passes the frame through unchanged.
 */
using RoR2;
using UnityEngine;

namespace SniperRevived.UI
{
    internal class ScopeOverlay : MonoBehaviour
    {
        const string ComputeKey = "assets/__export/shaders/computerefractblur.compute";
        const string MaskKey = "assets/__export/icons/ui/image 25.png";

        internal static void Init()
        {
            // Repeat calls do nothing, and a failed load is never retried.
            if (hooked || loadFailed) return;
            shader = Assets.SniperAssets.bundle.LoadAsset<ComputeShader>(ComputeKey);
            maskTexture = Assets.SniperAssets.bundle.LoadAsset<Texture>(MaskKey);
            if (!shader || !maskTexture)
            {
                loadFailed = true;
                SniperRevivedPlugin.Log.LogWarning("Scope refraction assets missing; keeping vignette-only scope");
                return;
            }
            kernelId = shader.FindKernel("RefractionBlur");
            // A negative index is treated as a missing kernel, and the scope keeps its vignette
            // only.
            if (kernelId < 0)
            {
                loadFailed = true;
                SniperRevivedPlugin.Log.LogWarning("Scope refraction kernel missing; keeping vignette-only scope");
                return;
            }

            // The hook is registered only after every asset check passes, so cameras receive the
            // component only when the effect can run.
            CameraRigController.onCameraTargetChanged += OnCameraTargetChanged;
            hooked = true;
        }

        private static void OnCameraTargetChanged(CameraRigController rig, GameObject target)
        {
            if (!rig || !rig.sceneCam) return;
            // Checking first keeps it to one overlay per scene camera across repeated target
            // changes.
            if (!rig.sceneCam.GetComponent<ScopeOverlay>()) rig.sceneCam.gameObject.AddComponent<ScopeOverlay>();
        }

        private static bool hooked;
        private static bool loadFailed;
        private static ComputeShader shader;
        private static Texture maskTexture;
        private static int kernelId = -1;

        private RenderTexture renderTexture;
        private bool ready;

        private void Awake()
        {
            // Guards a component added while assets are unusable: it is disabled and no texture is
            // allocated.
            if (loadFailed || !shader || !maskTexture)
            {
                enabled = false;
                return;
            }
            // Random write is required for the compute kernel to write into _Output; the format is
            // full-float linear.
            renderTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear)
            {
                enableRandomWrite = true,
            };
            renderTexture.Create();
            ready = true;
        }

        private void OnDestroy()
        {
            if (renderTexture)
            {
                renderTexture.Release();
                Destroy(renderTexture);
                renderTexture = null;
            }
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Outside a scope state the frame is copied straight through.
            if (!ready || !ShouldBlur())
            {
                Graphics.Blit(source, destination);
                return;
            }

            // Resizing runs before binding, so the kernel never writes into a texture of the old
            // screen size.
            EnsureSize();
            shader.SetTexture(kernelId, "_Input", source);
            shader.SetTexture(kernelId, "_Map", maskTexture);
            shader.SetTexture(kernelId, "_Output", renderTexture);
            // One thread group per 8-by-8 pixel tile, rounded up: 1920 by 1080 gives 240 by 135
            // groups, and 1366 wide gives 171.
            shader.Dispatch(kernelId, Mathf.CeilToInt(renderTexture.width / 8f), Mathf.CeilToInt(renderTexture.height / 8f), 1);
            Graphics.Blit(renderTexture, destination);
        }

        private void EnsureSize()
        {
            // The texture is recreated only when the screen dimensions differ from its own.
            if (renderTexture.width == Screen.width && renderTexture.height == Screen.height) return;
            renderTexture.Release();
            Destroy(renderTexture);
            renderTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear)
            {
                enableRandomWrite = true,
            };
            renderTexture.Create();
        }

        private static bool ShouldBlur()
        {
            // Only the first local user's body decides, so every camera carrying this component
            // follows that user's scope state.
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            CharacterBody body = user?.cachedBody;
            if (!body) return false;
            foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>())
            {
                // Only the first machine named "Scope" is checked; its current state alone decides
                // the result.
                if (machine.customName != "Scope") continue;
                return machine.state is States.SteadyAim || machine.state is States.QuickScope;
            }
            return false;
        }
    }
}
