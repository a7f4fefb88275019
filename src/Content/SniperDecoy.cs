/*
 * Sets up a stationary ally and manages one live copy per owner. Create builds the body from the
 * same cloned model with no skills, zero movement and high armor, then clones a companion master
 * whose only AI driver stops it in place. Summon kills any previous decoy, spawns a new one on the
 * owner's team, records it in Live, copies the owner's inventory and strips it to defensive items,
 * and registers it as a deployable that dies when undeployed. FindDecoy prunes stale Live entries
 * as it reads them, so Detonate and Summon always work from a live decoy or none.
 */
using EntityStates;
using HG;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using RoR2.UI;
using SniperRevived.Assets;
using SniperRevived.Components;
using SniperRevived.States;
using SniperRevived.UI;
using System.Collections.Generic;
using UnityEngine;

namespace SniperRevived.Content {
    // Decoy: a stationary ally with the Sniper model, driven by a cloned companion master whose
    // only skill driver keeps it standing still.
    internal static class SniperDecoy {
        internal static GameObject bodyPrefab;
        internal static GameObject masterPrefab;
        internal static BuffDef cloakBuff;
        internal static BuffDef cloakSpeedBuff;

        // One decoy per owner; a new placement detonates the old one.
        private static readonly Dictionary<CharacterMaster, CharacterMaster> Live = new Dictionary<CharacterMaster, CharacterMaster>();

        internal static void Create() {
            cloakBuff = GameAssets.Load<BuffDef>(GameAssets.Cloak);
            cloakSpeedBuff = GameAssets.Load<BuffDef>(GameAssets.CloakSpeed);

            bodyPrefab = SniperBody.CloneWithSniperModel("SniperRevivedDecoyBody");
            // With every skill slot gone, the AI driver below uses SkillSlot.None.
            SniperBody.RemoveSkills(bodyPrefab);
            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = "SNIPERREVIVED_NAME";
            body.subtitleNameToken = "SNIPERREVIVED_SUBTITLE";
            body.portraitIcon = SniperAssets.Texture("portraitIcon");
            body.bodyColor = SniperBody.BodyColor;
            // Flags are assigned, not OR-ed, so any flags the cloned body carried are replaced by
            // these two.
            body.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes | CharacterBody.BodyFlags.ResistantToAOE;

            // Immobile, with extra armor.
            body.baseMaxHealth = 130f;
            body.levelMaxHealth = 39f;
            body.baseRegen = 1f;
            body.levelRegen = 0.2f;
            body.baseMoveSpeed = 0f;
            body.levelMoveSpeed = 0f;
            body.baseAcceleration = 0f;
            body.baseJumpPower = 0f;
            body.levelJumpPower = 0f;
            body.baseDamage = 12f;
            body.levelDamage = 2.4f;
            // Armor grows by 10 per level: at level 5 the decoy has 50 + 4 × 10 = 90 armor.
            body.baseArmor = 50f;
            body.levelArmor = 10f;
            body.sprintingSpeedMultiplier = 0f;

            // No spawn pod.
            body.preferredPodPrefab = null;

            // Only the machine named "Body" is switched to this state; other machines keep the
            // types set by the clone.
            SerializableEntityStateType idle = new SerializableEntityStateType(typeof(GenericCharacterMain));
            body.preferredInitialStateType = idle;
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>()) {
                if (machine.customName != "Body") continue;
                machine.initialStateType = idle;
                machine.mainStateType = idle;
            }

            ModelLocator locator = bodyPrefab.GetComponent<ModelLocator>();
            if (locator && locator.modelTransform) {
                PrintController printController = locator.modelTransform.GetComponent<PrintController>();
                if (printController) printController.enabled = false;
                SniperSkins.Attach(locator.modelTransform.gameObject);
            }
            // Called on the prefab after the model skins are attached above.
            SniperSkins.LinkDecoy(bodyPrefab);

            // No stun and no hit-stun.
            CharacterDeathBehavior deathBehaviour = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Death runs DecoyDeath instead of the cloned body's death state.
            if (deathBehaviour) deathBehaviour.deathState = new SerializableEntityStateType(typeof(DecoyDeath));
            SetStateOnHurt setState = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setState) {
                setState.canBeStunned = false;
                setState.canBeHitStunned = false;
            }
            ContentAddition.AddBody(bodyPrefab);

            // A companion master with its skill drivers replaced by a single stand-still driver.
            masterPrefab = PrefabAPI.InstantiateClone(GameAssets.Load<GameObject>(GameAssets.CommandoMonsterMaster), "SniperRevivedDecoyMaster");
            // All inherited drivers are removed at once, so the single driver added next is the
            // only one the AI can choose.
            foreach (AISkillDriver driver in masterPrefab.GetComponents<AISkillDriver>()) Object.DestroyImmediate(driver);
            AISkillDriver standStill = masterPrefab.AddComponent<AISkillDriver>();
            standStill.customName = "Stand still";
            standStill.skillSlot = SkillSlot.None;
            standStill.requireSkillReady = false;
            standStill.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            standStill.movementType = AISkillDriver.MovementType.Stop;
            standStill.aimType = AISkillDriver.AimType.None;
            standStill.moveInputScale = 0f;
            standStill.ignoreNodeGraph = true;
            standStill.minDistance = 0f;
            // A range of 0 to infinity makes the driver match at any distance from its target, and
            // Stop with zero move input keeps the body in place.
            standStill.maxDistance = float.PositiveInfinity;

            CharacterMaster master = masterPrefab.GetComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = TeamIndex.Player;
            // The master does not spawn a body by itself; the body comes from the MasterSummon in
            // Summon.
            master.spawnOnStart = false;
            master.destroyOnBodyDeath = true;   // kill the master, not just the body
            master.preventGameOver = true;
            ContentAddition.AddMaster(masterPrefab);
        }

        internal static CharacterMaster FindDecoy(CharacterMaster owner) {
            // A missing owner, no entry, or a destroyed decoy all return null, and any leftover
            // entry for the owner is removed.
            if (!owner || !Live.TryGetValue(owner, out CharacterMaster decoy) || !decoy) {
                if (owner) Live.Remove(owner);
                return null;
            }
            CharacterBody body = decoy.GetBody();
            // A decoy whose body is dead is treated as gone and dropped from Live; a decoy with no
            // body yet is still returned.
            if (body && body.healthComponent && !body.healthComponent.alive) {
                Live.Remove(owner);
                return null;
            }
            return decoy;
        }

        // Removes the owner's live decoy and kills it outright.
        internal static void Detonate(CharacterMaster owner) {
            CharacterMaster decoy = FindDecoy(owner);
            if (!decoy) return;
            // The entry is removed before the kill, so nothing reads a dying decoy back out of
            // Live.
            Live.Remove(owner);
            decoy.TrueKill();
        }

        internal static void Summon(CharacterBody owner, Vector3 position, Quaternion rotation) {
            if (!owner || !owner.master) return;
            // Detonating first keeps at most one decoy per owner.
            Detonate(owner.master);

            CharacterMaster decoy = new MasterSummon {
                masterPrefab = masterPrefab,
                position = position,
                rotation = rotation,
                summonerBodyObject = owner.gameObject,
                ignoreTeamMemberLimit = true,
                teamIndexOverride = owner.teamComponent.teamIndex
            }.Perform();
            if (!decoy) return;
            // Live is updated only after a successful summon, so a failed spawn leaves the owner
            // with no decoy.
            Live[owner.master] = decoy;

            Inventory source = owner.master.inventory;
            Inventory inventory = decoy.inventory;
            if (source && inventory) {
                inventory.CopyEquipmentFrom(source, false);
                inventory.CopyItemsFrom(source);
                // Stripping must follow the copy, since it filters the decoy's own inventory that
                // the two calls above just filled.
                StripNonDefensive(inventory);
            }

            Deployable deployable = decoy.gameObject.AddComponent<Deployable>();
            deployable.onUndeploy = new UnityEngine.Events.UnityEvent();
            deployable.onUndeploy.AddListener(decoy.TrueKill);
            // Filed under the owner's DroneWeaponsBoost deployable slot; whenever the owner's
            // master undeploys it, the listener added above TrueKills the decoy.
            owner.master.AddDeployable(deployable, DeployableSlot.DroneWeaponsBoost);
        }

        // The decoy keeps only defensive items and no equipment.
        private static void StripNonDefensive(Inventory inventory) {
            inventory.SetEquipmentIndex(EquipmentIndex.None, true);
            // Items to drop are collected first and reset afterwards, so the acquisition list is
            // not changed while it is being enumerated.
            List<ItemIndex> dropped = new List<ItemIndex>();
            foreach (ItemIndex itemIndex in inventory.itemAcquisitionOrder) {
                if (IsDefensive(ItemCatalog.GetItemDef(itemIndex))) continue;
                dropped.Add(itemIndex);
            }
            foreach (ItemIndex itemIndex in dropped) inventory.ResetItemPermanent(itemIndex);
        }

        private static readonly HashSet<string> DefensiveUtilityNames = new HashSet<string>
        {
            "Bear", "BearVoid", "ArmorPlate", "PersonalShield", "OutOfCombatArmor",
            "ImmuneToDebuff", "ExtraLife", "ExtraLifeVoid", "ExtraLifeConsumed", "ExtraLifeVoidConsumed"
        };

        /// <summary>
        /// Check order decides the result: an item tagged both Healing and Damage is dropped
        /// because the Damage test comes first, while an untagged item is kept only if its name is
        /// in DefensiveUtilityNames.
        /// </summary>
        private static bool IsDefensive(ItemDef def) {
            if (!def || def.hidden) return false;
            if (def.ContainsTag(ItemTag.WorldUnique)) return false;
            if (def.ContainsTag(ItemTag.Damage) || def.ContainsTag(ItemTag.SprintRelated)) return false;
            if (def.ContainsTag(ItemTag.Healing)) return true;
            return DefensiveUtilityNames.Contains(def.name);
        }
    }
}
