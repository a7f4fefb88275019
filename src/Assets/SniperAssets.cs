/*
 * Loads the mod's asset bundle and sound bank from one folder, then hands out typed assets from
 * that bundle, logging each failure and returning null instead of throwing. Load must run first:
 * every lookup goes through Asset, which reads the static bundle, so before Load or after a failed
 * load each lookup logs an error and yields null. Textures are cached by name, and a failed lookup
 * is cached as null too, so a missing texture is logged only once.
 */
using System.Collections.Generic;
using System.IO;
using R2API;
using UnityEngine;

namespace SniperRevived.Assets
{
    internal static class SniperAssets
    {
        internal const string BundleFile = "sniperrevived";
        internal const string SoundBankFile = "SniperRevived.bnk";
        private const string ModelKey = "assets/__export/mdlsniper.prefab";
        private const string IconFolder = "assets/__export/icons/";
        private const string TextureFolder = "assets/__export/textures/";

        internal static AssetBundle bundle;
        internal static GameObject modelPrefab;
        internal static bool soundBankLoaded;

        private static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        internal static void Load(string folder)
        {
            bundle = AssetBundle.LoadFromFile(Path.Combine(folder, BundleFile));
            if (!bundle)
            {
                SniperRevivedPlugin.Log.LogError("Asset bundle '" + BundleFile + "' failed to load from " + folder);
            }
            else
            {
                modelPrefab = Asset<GameObject>(ModelKey);
            }

            // SoundBanks.Add returns an id, and a return of zero counts as a failed load.
            soundBankLoaded = SoundAPI.SoundBanks.Add(Path.Combine(folder, SoundBankFile)) != 0;
            if (!soundBankLoaded)
            {
                SniperRevivedPlugin.Log.LogError("Sound bank '" + SoundBankFile + "' failed to load");
            }
        }

        internal static Sprite Icon(string path)
        {
            return Asset<Sprite>(IconFolder + path);
        }

        internal static Sprite PreciseAimIcon()
        {
            return Icon("passive 1/precise aim.png");
        }

        internal static Texture2D Texture(string name)
        {
            if (!textures.TryGetValue(name, out Texture2D texture))
            {
                texture = Asset<Texture2D>(TextureFolder + name + ".png");
                textures[name] = texture;
            }

            return texture;
        }

        private static T Asset<T>(string key) where T : Object
        {
            // With no bundle loaded, LoadAsset is skipped and the null result falls through to the
            // error log.
            T asset = bundle ? bundle.LoadAsset<T>(key) : null;
            if (!asset)
            {
                SniperRevivedPlugin.Log.LogError("Bundle asset '" + key + "' (" + typeof(T).Name + ") failed to load");
            }

            return asset;
        }
    }
}
