using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RoR2;

namespace SniperRevived.Compat
{
    // The game's legacy shader preload warns on the editor-only Hidden/ProBuilder/EdgePicker shader, which is never part of the player content pack. Removing the missing name keeps real missing
    // shaders visible while preventing this harmless host error.
    internal static class MissingShaderGuard
    {
        private const string ShaderName = "Hidden/ProBuilder/EdgePicker";

        internal static void Apply()
        {
            System.Type type = AccessTools.TypeByName("RoR2.LegacyShaderAPI");
            MethodInfo preload = type != null ? AccessTools.Method(type, "Preload") : null;
            if (preload == null)
            {
                SniperRevivedPlugin.Log.LogWarning("LegacyShaderAPI.Preload was not found; the missing ProBuilder shader will still be requested.");
                return;
            }

            new Harmony("com.WelnoLia.SniperRevived.shaders").Patch(preload,
                prefix: new HarmonyMethod(typeof(MissingShaderGuard), nameof(SkipMissingEditorShader)));
        }

        private static void SkipMissingEditorShader()
        {
            FieldInfo field = AccessTools.Field(AccessTools.TypeByName("RoR2.LegacyShaderAPI"), "nameToGuid");
            Dictionary<string, string> map = field?.GetValue(null) as Dictionary<string, string>;
            if (map != null && map.Remove(ShaderName))
            {
                SniperRevivedPlugin.Log.LogInfo("Skipped missing editor shader " + ShaderName + " (not in the player catalog).");
            }
        }
    }
}
