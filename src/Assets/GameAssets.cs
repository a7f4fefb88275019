/*
 * Loads stock game assets from Addressables by key and reports failures. The string constants are
 * the keys that other code passes to Load, which blocks the calling thread until the load
 * finishes.
 */
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SniperRevived.Assets
{
    internal static class GameAssets
    {
        internal const string CommandoBody = "64ee0a4463fdfdc41ac7a06c8f5f2f0f";
        internal const string CommandoMonsterMaster = "f146e1c7699e35b43b70e119b46875e8";
        internal const string TracerHuntressSnipe = "254de120d1a10e5499c6817e988b5cf8";
        internal const string HitsparkCommando = "4836b67226c3a234a8f96903c75c7918";
        internal const string FootstepDust = "54876d97bd8f1c746876857be428158c";
        internal const string Cloak = "f8ae3093de860bd4a84d1987b1a41b3d";
        internal const string CloakSpeed = "241e8b3bc7780a84c80f09f9e4e057e0";
        internal const string ExplosionVfx = "fd7357124a27a1e43ba8841748ae380b";
        internal const string DecoyExplosion = "563b2c87385ef6549b44d727cebd7aa3";
        internal const string LightningOrbEffect = "32d422991ab4bd1479b80aed53b2bfdb";
        internal const string CaptainHealingWard = "56427f82dbb83bc4d9a5e7954537cfea";
        internal const string HuntressBlink = "8afce31ca3044da4fbfd73e3eb1f7996";
        internal const string MercWhirlwindSlash = "466472f41b222f0449819418a23e7d78";

        internal static T Load<T>(string key) where T : Object
        {
            T asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
            // A null or destroyed result is logged with its key and type, and is still returned.
            // Callers must check the result themselves, as SporeCloud.LoadVisual does.
            if (!asset)
            {
                SniperRevivedPlugin.Log.LogError("Addressable '" + key + "' (" + typeof(T).Name + ") failed to load");
            }

            return asset;
        }
    }
}
