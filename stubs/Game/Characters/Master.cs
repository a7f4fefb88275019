// Stand-in of the game's API: CharacterMaster, Inventory, MasterSummon, Deployable, AISkillDriver, SkillSlot and indices.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }
    public enum DeployableSlot { EngiMine, EngiTurret, BeetleGuardAlly, EngiBubbleShield, LoaderPylon, EngiSpiderMine, RoboBallMini, MinorConstructOnKill, CaptainSupplyDrop, DroneWeaponsBoost }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab, bodyInstanceObject;
        public TeamIndex teamIndex = TeamIndex.None;
        public bool spawnOnStart, destroyOnBodyDeath, preventGameOver;
        public MasterCatalog.MasterIndex masterIndex = MasterCatalog.MasterIndex.None;
        public List<(Deployable deployable, DeployableSlot slot)> deployables = new List<(Deployable, DeployableSlot)>();

        public Inventory inventory => GetComponent<Inventory>();

        void Awake() { if (!GetComponent<Inventory>()) gameObject.AddComponent<Inventory>(); }
        void Start() { if (spawnOnStart && !bodyInstanceObject) SpawnBody(transform.position, transform.rotation); }

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            bodyInstanceObject = Instantiate(bodyPrefab, position, rotation);
            TeamComponent team = bodyInstanceObject.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            CharacterBody body = GetBody();
            if (body)
            {
                body.master = this;
                body.inventory = inventory;
            }
            return body;
        }

        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;

        public void TrueKill()
        {
            CharacterBody body = GetBody();
            HealthComponent health = body ? body.healthComponent : null;
            if (health) health.Kill(null);
            Destroy(gameObject);
        }

        /// <summary>
        /// No per-slot limit is kept in this stub; the game's method removes the oldest deployable
        /// of a slot once that slot's limit is reached.
        /// </summary>
        public void AddDeployable(Deployable deployable, DeployableSlot slot)
        {
            deployable.ownerMaster = this;
            deployables.Add((deployable, slot));
        }

        internal void OnBodyDeath() { if (destroyOnBodyDeath) Destroy(gameObject); }
    }

    public class Inventory : MonoBehaviour
    {
        public int[] itemStacks = new int[0];
        public List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;

        public int GetItemCount(ItemIndex itemIndex) => (int)itemIndex >= 0 && (int)itemIndex < itemStacks.Length ? itemStacks[(int)itemIndex] : 0;

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            int i = (int)itemIndex;
            if (i < 0 || count == 0) return;
            if (i >= itemStacks.Length) System.Array.Resize(ref itemStacks, i + 1);
            int was = itemStacks[i];
            itemStacks[i] = Mathf.Max(0, was + count);
            if (was == 0 && itemStacks[i] > 0) itemAcquisitionOrder.Add(itemIndex);
            else if (itemStacks[i] == 0) itemAcquisitionOrder.Remove(itemIndex);
        }

        public void ResetItemPermanent(ItemIndex itemIndex) => GiveItem(itemIndex, -GetItemCount(itemIndex));

        public void CopyItemsFrom(Inventory other)
        {
            itemStacks = (int[])other.itemStacks.Clone();
            itemAcquisitionOrder = new List<ItemIndex>(other.itemAcquisitionOrder);
        }

        /// <summary>
        /// copyAllSets and isRemovingEquipment are ignored and a single equipment index is kept,
        /// where the game's inventory holds equipment per slot and set.
        /// </summary>
        public void CopyEquipmentFrom(Inventory other, bool copyAllSets) => currentEquipmentIndex = other.currentEquipmentIndex;
        public void SetEquipmentIndex(EquipmentIndex equipmentIndex, bool isRemovingEquipment) => currentEquipmentIndex = equipmentIndex;
        public EquipmentIndex GetEquipmentIndex() => currentEquipmentIndex;
    }

    public class MasterSummon
    {
        public GameObject masterPrefab, summonerBodyObject;
        public Vector3 position;
        public Quaternion rotation;
        public bool ignoreTeamMemberLimit;
        public TeamIndex? teamIndexOverride;

        /// <summary>
        /// ignoreTeamMemberLimit is never read, so this always spawns when the prefab has a
        /// CharacterMaster; the game's summon can refuse when the team is full unless that flag is
        /// set.
        /// </summary>
        public CharacterMaster Perform()
        {
            if (!masterPrefab) return null;
            GameObject go = Object.Instantiate(masterPrefab, position, rotation);
            CharacterMaster master = go.GetComponent<CharacterMaster>();
            if (!master) { Object.Destroy(go); return null; }
            master.teamIndex = teamIndexOverride ?? (summonerBodyObject ? TeamComponent.GetObjectTeam(summonerBodyObject) : master.teamIndex);
            CharacterBody body = master.SpawnBody(position, rotation);
            Transform summonerModel = Model(summonerBodyObject), model = body ? Model(body.gameObject) : null;
            ModelSkinController skins = summonerModel ? summonerModel.GetComponent<ModelSkinController>() : null;
            if (!model || !skins || skins.skins == null || skins.currentSkinIndex < 0 || skins.currentSkinIndex >= skins.skins.Length) return master;
            SkinDef skin = skins.skins[skins.currentSkinIndex];
            if (skin && skin.skinDefParams && skin.skinDefParams.minionSkinReplacements != null)
                foreach (SkinDefParams.MinionSkinReplacement r in skin.skinDefParams.minionSkinReplacements)
                    if (r.minionBodyPrefab == master.bodyPrefab && r.minionSkin) r.minionSkin.Apply(model.gameObject);
            return master;
        }

        static Transform Model(GameObject body)
        {
            ModelLocator locator = body ? body.GetComponent<ModelLocator>() : null;
            return locator ? locator.modelTransform : null;
        }
    }

    public class Deployable : MonoBehaviour
    {
        public UnityEvent onUndeploy;
        public CharacterMaster ownerMaster;
    }
}

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy, NearestFriendlyInSkillRange, CurrentLeader, Custom }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }

        public string customName;
        public SkillSlot skillSlot;
        public bool requireSkillReady, ignoreNodeGraph;
        public TargetType moveTargetType;
        public MovementType movementType;
        public AimType aimType;
        public float moveInputScale = 1f, minDistance, maxDistance = float.PositiveInfinity;
    }
}
