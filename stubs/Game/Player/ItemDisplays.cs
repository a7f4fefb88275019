// Stand-in of the game's item displays: ItemDisplayRuleSet, DisplayRuleGroup, ItemDisplayRule, ItemDisplayRuleType.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }

    [Serializable]
    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
    }

    [Serializable] public struct DisplayRuleGroup { public ItemDisplayRule[] rules; }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable] public struct KeyAssetRuleGroup { public UnityEngine.Object keyAsset; public DisplayRuleGroup displayRuleGroup; }
        public KeyAssetRuleGroup[] keyAssetRuleGroups = Array.Empty<KeyAssetRuleGroup>();
        Dictionary<ItemIndex, DisplayRuleGroup> itemGroups;
        Dictionary<EquipmentIndex, DisplayRuleGroup> equipmentGroups;

        public void GenerateRuntimeValues()
        {
            itemGroups = new Dictionary<ItemIndex, DisplayRuleGroup>();
            equipmentGroups = new Dictionary<EquipmentIndex, DisplayRuleGroup>();
            foreach (var g in keyAssetRuleGroups ?? Array.Empty<KeyAssetRuleGroup>())
            {
                if (g.keyAsset is ItemDef item && item.itemIndex != ItemIndex.None) itemGroups[item.itemIndex] = g.displayRuleGroup;
                else if (g.keyAsset is EquipmentDef eq && eq.equipmentIndex != EquipmentIndex.None) equipmentGroups[eq.equipmentIndex] = g.displayRuleGroup;
            }
        }

        public DisplayRuleGroup GetItemDisplayRuleGroup(ItemIndex itemIndex)
        {
            if (itemGroups == null) GenerateRuntimeValues();
            return itemGroups.TryGetValue(itemIndex, out var g) ? g : default;
        }

        public DisplayRuleGroup GetEquipmentDisplayRuleGroup(EquipmentIndex equipmentIndex)
        {
            if (equipmentGroups == null) GenerateRuntimeValues();
            return equipmentGroups.TryGetValue(equipmentIndex, out var g) ? g : default;
        }
    }
}
