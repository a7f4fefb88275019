// Stand-in of the game's content catalogs and content defs: bodies, masters, survivors, skills, buffs, states, effects, projectiles, items, equipment, language, shaders.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SurvivorIndex { None = -1 }

    public enum ItemTag { Any, Damage, Healing, Utility, AIBlacklist, Cleansable, OnKillEffect, EquipmentRelated, SprintRelated, WorldUnique }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public bool hidden;
        public ItemTag[] tags = Array.Empty<ItemTag>();
        public bool ContainsTag(ItemTag tag) => tag == ItemTag.Any || Array.IndexOf(tags, tag) >= 0;
    }

    public class EquipmentDef : ScriptableObject { public EquipmentIndex equipmentIndex = EquipmentIndex.None; }

    public class SurvivorDef : ScriptableObject
    {
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public static class RoR2Content
    {
        /// <summary>
        /// Every field stays null in this stub. In the game they are filled from the base content
        /// once loading finishes.
        /// </summary>
        public static class Equipment { public static EquipmentDef AffixRed, AffixBlue, AffixWhite, AffixPoison, AffixHaunted, Meteor, Blackhole, BFG, GoldGat, Jetpack, TeamWarCry; }
    }

    static class Catalog
    {
        internal static int IndexOf<T>(T[] all, T item) where T : class => item == null ? -1 : Array.IndexOf(all, item);
        internal static T At<T>(T[] all, int i) where T : class => i >= 0 && i < all.Length ? all[i] : null;
        internal static int Named<T>(T[] all, string name) where T : UnityEngine.Object => Array.FindIndex(all, x => x && x.name == name);
    }

    public static class BodyCatalog
    {
        internal static GameObject[] bodyPrefabs = Array.Empty<GameObject>();
        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            int i = Catalog.IndexOf(bodyPrefabs, bodyObject);
            if (i < 0 && bodyObject && bodyObject.GetComponent<CharacterBody>() is CharacterBody b && b && Catalog.At(bodyPrefabs, (int)b.bodyIndex)) i = (int)b.bodyIndex;
            return (BodyIndex)i;
        }
    }

    public static class MasterCatalog
    {
        public enum MasterIndex { None = -1 }
        internal static GameObject[] masterPrefabs = Array.Empty<GameObject>();
    }

    public static class SurvivorCatalog
    {
        internal static SurvivorDef[] survivorDefs = Array.Empty<SurvivorDef>();
        public static SurvivorDef FindSurvivorDef(string cachedName) => Array.Find(survivorDefs, s => s.cachedName == cachedName);
        public static SurvivorDef FindSurvivorDefFromBody(GameObject characterBodyPrefab) =>
            characterBodyPrefab ? Array.Find(survivorDefs, s => s.bodyPrefab == characterBodyPrefab) : null;
    }

    public static class SkillCatalog
    {
        internal static SkillDef[] skillDefs = Array.Empty<SkillDef>();
        internal static SkillFamily[] skillFamilies = Array.Empty<SkillFamily>();
    }

    public static class BuffCatalog
    {
        internal static BuffDef[] buffDefs = Array.Empty<BuffDef>();
    }

    public static class EntityStateCatalog
    {
        internal static Type[] stateIndexToType = Array.Empty<Type>();
    }

    public static class EffectCatalog
    {
        internal static GameObject[] effectPrefabs = Array.Empty<GameObject>();
    }

    public static class ProjectileCatalog
    {
        internal static GameObject[] projectilePrefabs = Array.Empty<GameObject>();
    }

    public static class ItemCatalog
    {
        public static ItemDef[] allItemDefs = Array.Empty<ItemDef>();
        public static ItemIndex FindItemIndex(string itemName) => (ItemIndex)Catalog.Named(allItemDefs, itemName);
        public static ItemDef GetItemDef(ItemIndex itemIndex) => Catalog.At(allItemDefs, (int)itemIndex);
    }

    public static class EquipmentCatalog
    {
        public static EquipmentDef[] equipmentDefs = Array.Empty<EquipmentDef>();
        public static EquipmentIndex FindEquipmentIndex(string equipmentName) => (EquipmentIndex)Catalog.Named(equipmentDefs, equipmentName);
        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => Catalog.At(equipmentDefs, (int)equipmentIndex);
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name; public readonly bool isFolder; public readonly Node parent;
            public readonly List<Node> children = new List<Node>();
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; this.isFolder = isFolder; this.parent = parent; parent?.children.Add(this); }
        }
    }

    public class RoR2Application : MonoBehaviour
    {
        public static event Action onLoad;
        internal static void Loaded() => onLoad?.Invoke();
    }

    public class Language
    {
        /// <summary>
        /// The game's Language looks the token up in the current language's strings. Here, only
        /// entries in the LanguageAPI token table resolve, and any other token is returned
        /// unchanged.
        /// </summary>
        public static string GetString(string token) => token != null && R2API.LanguageAPI.tokens.TryGetValue(token, out var s) ? s : token;
    }

    public static class LegacyShaderAPI
    {
        public static Dictionary<string, string> nameToGuid = new Dictionary<string, string>
        {
            ["Hopoo Games/Deferred/Standard"] = StandIn.GameContent.StandardShader,
            ["Hopoo Games/FX/Cloud Remap"] = StandIn.GameContent.CloudShader,
            ["Hidden/ProBuilder/EdgePicker"] = "0e8b6f3c9a7d41c58f2e6b1d3a9c7e54",
        };
        internal static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Preload()
        {
            foreach (var entry in nameToGuid) loaded[entry.Key] = (Shader)StandIn.GameContent.Load(entry.Value, typeof(Shader));
        }
    }
}

namespace RoR2.ContentManagement
{
    /// <summary>
    /// This class is empty in the stub. The game's ContentManager loads the content packs and fills
    /// the catalogs from them.
    /// </summary>
    public static class ContentManager { }
}
