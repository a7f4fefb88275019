// Stand-in of the game's API: skills (SkillDef, SkillFamily, GenericSkill, SkillLocator).
using System;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public enum SkillIndex { None = -1 }

    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }

        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public string[] keywordTokens = Array.Empty<string>();
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd, fullRestockOnAssign = true, mustKeyPress, cancelSprintingOnActivation = true,
            canceledFromSprinting, isCombatSkill = true, hideStockCount;
        public SkillIndex skillIndex = SkillIndex.None;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine m = skillSlot.stateMachine;
            return IsReady(skillSlot) && m && !m.HasPendingState() && m.CanInterruptState(interruptPriority);
        }

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState s = activationState.Instantiate();
            if (s is BaseSkillState b) b.activatorSkillSlot = skillSlot;
            return s;
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            CharacterBody body = skillSlot.characterBody;
            if (cancelSprintingOnActivation && body) body.isSprinting = false;
            skillSlot.stock -= stockToConsume;
            if (body) body.OnSkillActivated(skillSlot);
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            if (skillSlot.stock >= skillSlot.maxStock) return;
            EntityStateMachine m = skillSlot.stateMachine;
            bool running = beginSkillCooldownOnSkillEnd && m && m.state != null && m.state.GetType() == activationState.stateType;
            if (!running) skillSlot.rechargeStopwatch += deltaTime;
            if (skillSlot.rechargeStopwatch < skillSlot.finalRechargeInterval) return;
            skillSlot.rechargeStopwatch -= skillSlot.finalRechargeInterval;
            skillSlot.stock = Math.Min(skillSlot.stock + rechargeStock, skillSlot.maxStock);
            if (skillSlot.stock >= skillSlot.maxStock) skillSlot.rechargeStopwatch = 0f;
        }

        public virtual Sprite GetCurrentIcon(GenericSkill skillSlot) => icon;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = Array.Empty<Variant>();
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }
}

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public SkillDef skillDef, baseSkill;
        public int stock, maxStock;
        public float rechargeStopwatch, finalRechargeInterval;
        public EntityStateMachine stateMachine;
        public SkillDef.BaseSkillInstanceData skillInstanceData;
        public CharacterBody characterBody;

        void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            skillDef = baseSkill = null;
            skillInstanceData = null;
            stock = 0;
            SkillDef d = _skillFamily ? _skillFamily.defaultSkillDef : null;
            if (d) SetBaseSkill(d);
        }

        void FixedUpdate()
        {
            if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
            if (skillDef == newSkillDef) return;
            if (!characterBody) characterBody = GetComponent<CharacterBody>();
            if (skillDef) skillDef.OnUnassigned(this);
            skillDef = newSkillDef;
            skillInstanceData = null;
            if (!skillDef) { stateMachine = null; maxStock = 0; return; }
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            maxStock = skillDef.baseMaxStock;
            // The interval and stock are copied straight from the SkillDef. The game scales the
            // recharge interval by the body's cooldown modifiers and adds bonus stock.
            finalRechargeInterval = skillDef.baseRechargeInterval;
            stock = skillDef.fullRestockOnAssign ? maxStock : Math.Min(stock, maxStock);
            rechargeStopwatch = 0f;
            skillInstanceData = skillDef.OnAssigned(this);
        }

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        public void DeductStock(int count) => stock = Math.Max(0, stock - count);
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public GenericSkill[] allSkills = Array.Empty<GenericSkill>();
        public PassiveSkill passiveSkill;
        public int skillSlotCount => allSkills != null ? allSkills.Length : 0;

        public GenericSkill FindSkill(string skillName)
        {
            if (allSkills != null)
                foreach (GenericSkill s in allSkills)
                    if (s && s.skillName == skillName) return s;
            return null;
        }

        public SkillSlot FindSkillSlot(GenericSkill skillComponent)
        {
            if (!skillComponent) return SkillSlot.None;
            if (skillComponent == primary) return SkillSlot.Primary;
            if (skillComponent == secondary) return SkillSlot.Secondary;
            if (skillComponent == utility) return SkillSlot.Utility;
            if (skillComponent == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }
}
