/*
 * Builds the Sniper's item display rule set in two passes. Create makes the empty asset, and
 * Populate, which must follow it, fills it. First each name in the two placement tables gets fixed
 * placements that borrow every other rule setting from Commando's first parented rule. Then every
 * remaining catalog item and equipment gets Commando's parented rules converted onto the Sniper
 * model by a Retargeter. A set of already placed assets keeps the second pass from adding another
 * group for the same asset.
 */
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;
using SniperRevived.Assets;

namespace SniperRevived.Content
{
    /// <summary>
    /// Item display rules for Sniper: hand placements for the 1.5.2-era equipment and items,
    /// everything else converted from Commando's rules.
    /// </summary>
    internal static class SniperItemDisplays
    {
        /// <summary>
        /// One display position: the Sniper child to attach to, plus the local position, Euler
        /// angles and scale applied under it.
        /// </summary>
        private struct Placement
        {
            public string child;
            public Vector3 position;
            public Vector3 angles;
            public Vector3 scale;
        }

        /// <summary>
        /// Keyed by equipment name as resolved by FindEquipment. Each array entry becomes one rule,
        /// so AffixRed's two entries, mirrored in x, show two models.
        /// </summary>
        private static readonly Dictionary<string, Placement[]> EquipmentPlacements = new()
        {
            ["AffixRed"] = new[]
            {
                P("Head", V(-0.085f, -0.074f, -0.064f), V(65.392f, 68.02f, -114.032f), V(0.1f)),
                P("Head", V(0.085f, -0.074f, -0.064f), V(113.848f, 112.995f, -65.202f), V(0.1f))
            },
            ["AffixBlue"] = new[]
            {
                P("Head", V(0f, -0.0676f, -0.0226f), V(420.349f, -180f, 0f), V(0.3f)),
                P("Head", V(0f, -0.081f, -0.101f), V(400.317f, -180f, 0f), V(0.2f))
            },
            ["AffixWhite"] = new[] {P("Head", V(0f, -0.011f, -0.203f), V(9.33f, -180f, 0f), V(0.03f))},
            ["AffixPoison"] = new[] {P("Head", V(0f, -0.0037f, -0.225f), V(170f, 0f, -90f), V(0.06f))},
            ["AffixHaunted"] = new[] {P("Head", V(0f, 0f, -0.174f), V(10f, -180f, 0f), V(0.06f))},
            ["Meteor"] = new[] {P("Base", V(-0.554f, 0.121f, -1.01f), V(-90f, 0f, 0f), V(1f))},
            ["Blackhole"] = new[] {P("Base", V(-0.554f, 0.121f, -1.01f), V(-90f, 0f, 0f), V(1f))},
            ["Saw"] = new[] {P("Base", V(-0.63f, 0.91f, -1.01f), V(-90f, 0f, 0f), V(0.15f))},
            ["BFG"] = new[] {P("MuzzleRailgun", V(0f, -0.069f, 0.385f), V(0f, 0f, 180f), V(0.25f, 0.25f, 0.35f))},
            ["GoldGat"] = new[] {P("MuzzleRailgun", V(-0.021f, -0.252f, 0.427f), V(0f, -90f, 180f), V(0.1f))},
            ["Jetpack"] = new[] {P("ChestBack", V(0f, 0.087f, -0.208f), V(-16f, 0f, 0f), V(0.15f))},
            ["TeamWarCry"] = new[] {P("Chest", V(-0.101f, -0.101f, 0.131f), V(7.67f, -23.9f, -3.48f), V(0.03f))}
        };

        /// <summary>
        /// Keyed by the name passed to ItemCatalog.FindItemIndex, with the same layout as the
        /// equipment table.
        /// </summary>
        private static readonly Dictionary<string, Placement[]> ItemPlacements = new()
        {
            ["Icicle"] = new[] {P("Base", V(-0.659f, 0.394f, -0.787f), V(-90f, 0f, 0f), V(1f))},
            ["Talisman"] = new[] {P("Base", V(0.658f, 0.873f, -1.025f), V(-90f, 0f, 0f), V(1f))},
            ["FocusConvergence"] = new[] {P("Base", V(0.443f, -0.026f, -1.309f), V(-90f, 0f, 0f), V(0.075f))},
            ["IceRing"] = new[] {P("Finger42R", V(0f, 0f, 0f), V(90f, 0f, 0f), V(0.2f))},
            ["FireRing"] = new[] {P("Finger22R", V(0f, 0f, 0f), V(90f, 0f, 0f), V(0.2f))}
        };

        /// <summary>
        /// Null until Create runs; Populate replaces its rule groups.
        /// </summary>
        internal static ItemDisplayRuleSet ruleSet;

        internal static void Create()
        {
            ruleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            ruleSet.name = "idrsSniperRevived";
        }

        internal static void Populate()
        {
            Transform commandoModel = CommandoModel();
            // If any link from Commando's body to its rule set is missing, Populate ends here and
            // adds nothing to ruleSet.
            ItemDisplayRuleSet commandoRules = commandoModel
                ? commandoModel.GetComponent<CharacterModel>().itemDisplayRuleSet : null;
            if (commandoRules == null) {
                SniperRevivedPlugin.Log.LogError("Item displays skipped: Commando's item display rule set not found");
                return;
            }
            var groups = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            // Holds key assets that got hand placements so the conversion pass below skips them.
            var placed = new HashSet<Object>();

            // Hand-placed models for the 1.5.2-era items and equipment.
            foreach (var entry in EquipmentPlacements)
            {
                var equipment = FindEquipment(entry.Key);
                if (!equipment) {
                    SniperRevivedPlugin.Log.LogWarning($"Item displays: no equipment named {entry.Key}");
                    continue;
                }
                // Only a successful AddGroup marks the equipment placed. Without a Commando
                // parented rule it reaches the conversion pass, which also keeps only parented
                // rules, so it gets no group there either.
                if (AddGroup(groups, equipment, entry.Key, commandoRules.GetEquipmentDisplayRuleGroup(equipment.equipmentIndex), entry.Value))
                    placed.Add(equipment);
            }
            foreach (var entry in ItemPlacements)
            {
                var itemIndex = ItemCatalog.FindItemIndex(entry.Key);
                var itemDef = ItemCatalog.GetItemDef(itemIndex);
                if (!itemDef) {
                    SniperRevivedPlugin.Log.LogWarning($"Item displays: no item named {entry.Key}");
                    continue;
                }
                if (AddGroup(groups, itemDef, entry.Key, commandoRules.GetItemDisplayRuleGroup(itemIndex), entry.Value))
                    placed.Add(itemDef);
            }
            // Only AddGroup has added groups so far, so this count is the hand-placed total used
            // in the log below.
            int handPlaced = groups.Count;

            // Everything else is borrowed from Commando's standing rules,
            // pose-converted onto mdlSniper and scaled to match Sniper's proportions.
            var retarget = new Retargeter(commandoModel, SniperAssets.modelPrefab.transform);
            // A set, so each Commando child name without a Sniper counterpart is logged once.
            var unmatched = new HashSet<string>();
            foreach (var def in ItemCatalog.allItemDefs)
                if (def && !placed.Contains(def))
                    AddRetargeted(groups, def, commandoRules.GetItemDisplayRuleGroup(def.itemIndex), retarget, unmatched);
            foreach (var def in EquipmentCatalog.equipmentDefs)
                if (def && !placed.Contains(def))
                    AddRetargeted(groups, def, commandoRules.GetEquipmentDisplayRuleGroup(def.equipmentIndex), retarget, unmatched);

            ruleSet.keyAssetRuleGroups = groups.ToArray();
            // Called after the groups are assigned, so the runtime values come from the new array.
            ruleSet.GenerateRuntimeValues();
            // With all 17 table entries found and accepted this reports 17 of 17; missing names or
            // Commando gaps lower the first number.
            SniperRevivedPlugin.Log.LogInfo($"Item displays: {handPlaced} of {EquipmentPlacements.Count + ItemPlacements.Count} 1.5.2 placements, " +
                $"{groups.Count - handPlaced} converted from Commando (size ratio {retarget.sizeRatio:0.###})");
            if (unmatched.Count > 0)
                SniperRevivedPlugin.Log.LogWarning($"Item displays: no mdlSniper child for Commando children {string.Join(", ", unmatched)}");
        }

        /// <summary>
        /// Keeps only Commando's parented-prefab rules and converts each one; a rule whose child
        /// can't be mapped is skipped and its child name recorded. An asset whose rules all fail,
        /// or are all of other types, gets no group and so no display.
        /// </summary>
        private static void AddRetargeted(List<ItemDisplayRuleSet.KeyAssetRuleGroup> groups, Object keyAsset,
            DisplayRuleGroup commandoGroup, Retargeter retarget, HashSet<string> unmatched)
        {
            if (commandoGroup.rules == null || commandoGroup.rules.Length == 0) return;
            var converted = new List<ItemDisplayRule>();
            foreach (var rule in commandoGroup.rules)
            {
                if (rule.ruleType != ItemDisplayRuleType.ParentedPrefab) continue;
                if (retarget.TryConvert(rule, out var rebased)) converted.Add(rebased);
                else unmatched.Add(rule.childName);
            }
            if (converted.Count == 0) return;
            groups.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup {
                keyAsset = keyAsset,
                displayRuleGroup = new DisplayRuleGroup {rules = converted.ToArray()}
            });
        }

        /// <summary>
        /// Builds one rule per placement by copying Commando's first parented rule and overwriting
        /// only the child name and transform, so the prefab and other settings come from Commando.
        /// Returns false and adds nothing when there is no parented rule.
        /// </summary>
        private static bool AddGroup(List<ItemDisplayRuleSet.KeyAssetRuleGroup> groups, Object keyAsset,
            string name, DisplayRuleGroup commandoGroup, Placement[] placements)
        {
            // donor for the parenting/visibility settings: Commando's first parented entry
            ItemDisplayRule? donor = null;
            if (commandoGroup.rules != null)
                foreach (var rule in commandoGroup.rules)
                    if (rule.ruleType == ItemDisplayRuleType.ParentedPrefab) { donor = rule; break; }
            if (donor == null) {
                SniperRevivedPlugin.Log.LogWarning($"Item displays: Commando has no display for {name}");
                return false;
            }
            var rules = new ItemDisplayRule[placements.Length];
            for (int i = 0; i < placements.Length; i++)
            {
                // ItemDisplayRule is a value type (it is held in a nullable), so each placement
                // gets a fresh copy and edits don't leak between rules.
                var rule = donor.Value;
                rule.childName = placements[i].child;
                rule.localPos = placements[i].position;
                rule.localAngles = placements[i].angles;
                rule.localScale = placements[i].scale;
                rules[i] = rule;
            }
            groups.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup {
                keyAsset = keyAsset,
                displayRuleGroup = new DisplayRuleGroup {rules = rules}
            });
            return true;
        }

        // Falls back to the RoR2Content field of the same name when the catalog has no such equipment
        private static EquipmentDef FindEquipment(string name)
        {
            // An unknown name gives no def here and falls through to the reflection lookup; if
            // that also fails the result is null.
            var index = EquipmentCatalog.FindEquipmentIndex(name);
            var def = EquipmentCatalog.GetEquipmentDef(index);
            if (def) return def;
            return typeof(RoR2Content.Equipment).GetField(name, BindingFlags.Public | BindingFlags.Static)
                ?.GetValue(null) as EquipmentDef;
        }

        /// <summary>
        /// Converts item display rules from one model onto a model of a different size:
        /// positions and scales are normalised by the two models' overall scale ratio (Head
        /// height), rotations are re-expressed through the two child bones' model-space poses.
        /// </summary>
        private class Retargeter
        {
            private readonly Transform commandoRoot;
            private readonly ChildLocator commandoChildren;
            private readonly Transform sniperRoot;
            private readonly ChildLocator sniperChildren;
            /// <summary>
            /// Stays 1 when either head is missing or sits too low; then only the per-bone scales
            /// are normalised.
            /// </summary>
            internal readonly float sizeRatio = 1f;

            internal Retargeter(Transform commandoModel, Transform sniperModel)
            {
                commandoRoot = commandoModel;
                commandoChildren = commandoModel.GetComponent<ChildLocator>();
                sniperRoot = sniperModel;
                sniperChildren = sniperModel.GetComponent<ChildLocator>();
                var commandoHead = commandoChildren ? commandoChildren.FindChild("Head") : null;
                var sniperHead = sniperChildren ? sniperChildren.FindChild("Head") : null;
                if (commandoHead && sniperHead)
                {
                    // Head height along the root's up axis in root space. For example, Commando
                    // 1.5 and Sniper 1.8 give a ratio of 1.2, while a ratio of 3 would be clamped
                    // to 2.
                    float commandoHeight = commandoRoot.InverseTransformPoint(commandoHead.position).y;
                    float sniperHeight = sniperRoot.InverseTransformPoint(sniperHead.position).y;
                    if (commandoHeight > 0.01f && sniperHeight > 0.01f)
                        sizeRatio = Mathf.Clamp(sniperHeight / commandoHeight, 0.5f, 2f);
                }
            }

            /// <summary>
            /// On failure, converted is left equal to the input rule and false is returned; the
            /// caller then records the child name as unmatched.
            /// </summary>
            internal bool TryConvert(ItemDisplayRule rule, out ItemDisplayRule converted)
            {
                converted = rule;
                if (!commandoChildren || !sniperChildren || string.IsNullOrEmpty(rule.childName)) return false;
                var commandoBone = commandoChildren.FindChild(rule.childName);
                var childName = rule.childName;
                var sniperBone = sniperChildren.FindChild(childName);
                // When the Sniper lacks the named child, the fallback table maps, for example,
                // GunR to HandR, and the converted rule then uses the fallback name.
                if (!sniperBone && ChildFallbacks.TryGetValue(rule.childName, out var fallback))
                {
                    childName = fallback;
                    sniperBone = sniperChildren.FindChild(childName);
                }
                // Commando's bone is always looked up under the original name, and Sniper's
                // possibly under the fallback.
                if (!commandoBone || !sniperBone) return false;

                // model-space transforms of the two bones, recovered from the bone world poses
                var commandoMatrix = commandoRoot.worldToLocalMatrix * commandoBone.localToWorldMatrix;
                var sniperMatrix = sniperRoot.worldToLocalMatrix * sniperBone.localToWorldMatrix;
                float commandoScale = MeanScale(commandoMatrix.lossyScale);
                float sniperScale = MeanScale(sniperMatrix.lossyScale);
                // Guards the division below against collapsed bones.
                if (commandoScale < 1e-5f || sniperScale < 1e-5f) return false;

                // Maps a direction in Commando's bone space into Sniper's bone space: into model
                // space through Commando's bone rotation, then out through the inverse of
                // Sniper's.
                var rebase = Quaternion.Inverse(sniperMatrix.rotation) * commandoMatrix.rotation;
                // Converts Commando bone units to Sniper bone units, grown by the size ratio. With
                // Commando scale 1, ratio 1.2 and Sniper scale 2 it is 0.6, so an offset of 0.5
                // becomes 0.3, which Sniper's bone scale turns into 0.6 model units.
                float normalize = commandoScale * sizeRatio / sniperScale;
                converted.childName = childName;
                converted.localPos = rebase * rule.localPos * normalize;
                // The rule's own rotation is applied first, then the rebase, and the result goes
                // back to Euler angles.
                converted.localAngles = (rebase * Quaternion.Euler(rule.localAngles)).eulerAngles;
                converted.localScale = rule.localScale * normalize;
                return true;
            }

            /// <summary>
            /// Absolute values keep mirrored axes from cancelling: (1, 1, -1) gives 1 instead of
            /// 1/3.
            /// </summary>
            private static float MeanScale(Vector3 scale) => (Mathf.Abs(scale.x) + Mathf.Abs(scale.y) + Mathf.Abs(scale.z)) / 3f;
        }

        // items Sniper has no equivalent child for go to the nearest bone instead
        private static readonly Dictionary<string, string> ChildFallbacks = new()
        {
            ["GunL"] = "HandL", ["GunR"] = "HandR",
            ["MuzzleLeft"] = "HandL", ["MuzzleRight"] = "HandR"
        };

        private static Transform CommandoModel()
        {
            // Returns null if the body, its ModelLocator or its model transform is missing, or the
            // model has no CharacterModel; Populate checks for that.
            var body = GameAssets.Load<GameObject>(GameAssets.CommandoBody);
            var locator = body ? body.GetComponent<ModelLocator>() : null;
            var model = locator ? locator.modelTransform : null;
            return model && model.GetComponent<CharacterModel>() ? model : null;
        }

        private static Vector3 V(float all) => new Vector3(all, all, all);
        private static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

        private static Placement P(string child, Vector3 position, Vector3 angles, Vector3 scale) => new Placement {
            child = child,
            position = position,
            angles = angles,
            scale = scale
        };
    }
}
