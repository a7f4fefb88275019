// Stand-in of the R2API helper library: prefab cloning, language tokens, sound banks and content registration.
using System;
using System.Collections.Generic;
using System.IO;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        public const string PluginGUID = "com.bepis.r2api.prefab";

        /// <summary>
        /// The registerNetwork argument is ignored in this stub, so the clone is never registered
        /// for networking, unlike R2API, which registers it when the flag is true.
        /// </summary>
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var holder = new GameObject("PrefabHolder");
            holder.SetActive(false);
            var clone = UnityEngine.Object.Instantiate(g, holder.transform);
            clone.name = nameToSet;
            clone.MarkAsPrefab();
            clone.transform.SetParent(null, false);
            UnityEngine.Object.DestroyImmediate(holder);
            return clone;
        }
    }

    public static class LanguageAPI
    {
        public const string PluginGUID = "com.bepis.r2api.language";
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        public static void Add(string key, string value) => tokens[key] = value;
    }

    public static class SoundAPI
    {
        public const string PluginGUID = "com.bepis.r2api.sound";

        public static class SoundBanks
        {
            internal static readonly Dictionary<uint, byte[]> loaded = new Dictionary<uint, byte[]>();

            public static uint Add(string path)
            {
                if (!File.Exists(path)) return 0;
                byte[] bytes = File.ReadAllBytes(path);
                if (bytes.Length == 0) return 0;
                uint id = 2166136261;
                foreach (char c in Path.GetFileNameWithoutExtension(path).ToLowerInvariant()) id = (id ^ c) * 16777619;
                if (id == 0) id = 1;
                loaded[id] = bytes;
                AkSoundEngine.modBankLoaded = true;
                return id;
            }
        }
    }

    public static class ContentAddition
    {
        internal static readonly List<GameObject> bodies = new List<GameObject>(), masters = new List<GameObject>(), effects = new List<GameObject>(), projectiles = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivors = new List<SurvivorDef>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<Type> entityStates = new List<Type>();

        static bool Add<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item)) return false;
            list.Add(item);
            return true;
        }

        public static bool AddBody(GameObject bodyPrefab) => bodyPrefab && bodyPrefab.GetComponent<CharacterBody>() && Add(bodies, bodyPrefab);
        public static bool AddMaster(GameObject masterPrefab) => masterPrefab && masterPrefab.GetComponent<CharacterMaster>() && Add(masters, masterPrefab);
        public static bool AddProjectile(GameObject projectilePrefab) => projectilePrefab && projectilePrefab.GetComponent<RoR2.Projectile.ProjectileController>() && Add(projectiles, projectilePrefab);
        public static bool AddEffect(GameObject effectPrefab) => effectPrefab && effectPrefab.GetComponent<EffectComponent>() && Add(effects, effectPrefab);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => survivorDef && Add(survivors, survivorDef);
        public static bool AddSkillDef(SkillDef skillDef) => skillDef && Add(skillDefs, skillDef);
        public static bool AddSkillFamily(SkillFamily skillFamily) => skillFamily && Add(skillFamilies, skillFamily);
        public static bool AddBuffDef(BuffDef buffDef) => buffDef && Add(buffDefs, buffDef);

        public static SerializableEntityStateType AddEntityState(Type entityStateType, out bool wasAdded)
        {
            wasAdded = entityStateType != null && typeof(EntityState).IsAssignableFrom(entityStateType) && Add(entityStates, entityStateType);
            return new SerializableEntityStateType(entityStateType);
        }
    }
}

namespace R2API.Utils
{
    public static class Reflection { }
}
