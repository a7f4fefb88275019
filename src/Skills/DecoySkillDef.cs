/*
 * Drives a two-use decoy button. SniperDecoy.FindDecoy on the owner's master decides on each press
 * whether it deploys (DecoyActivation) or detonates (DecoyDetonate). Deploying charges nothing at
 * first: it records the time and sets a waiting flag. The charge is spent when the decoy is
 * detonated or when OnFixedUpdate sees that it has disappeared. Readiness, icon and next state are
 * all re-derived from the same lookup, so they follow the decoy itself rather than a cached flag.
 */
using EntityStates;
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using SniperRevived.Content;
using SniperRevived.States;
using UnityEngine;

namespace SniperRevived.Skills
{
    /// <summary>
    /// Decoy is one button that deploys a decoy, or detonates the one already out.
    /// </summary>
    public class DecoySkillDef : SkillDef
    {
        /// <summary>Delay after deploying before the decoy can be detonated.</summary>
        private const float ReactivationDelay = 0.75f;

        /// <summary>
        /// Shown instead of icon while a decoy is out; if unset, the normal icon stays.
        /// </summary>
        public Sprite reactivationIcon;

        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            return new InstanceData();
        }

        /// <summary>
        /// Whether this body has a decoy out, and how long since it was deployed.
        /// </summary>
        private static bool DecoyOut(GenericSkill skillSlot, out float sinceActivation)
        {
            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            // While activatedAt is still negative infinity, this is positive infinity, so a decoy
            // found without a recorded deploy passes the delay check at once.
            sinceActivation = Time.time - data.activatedAt;
            return SniperDecoy.FindDecoy(skillSlot.characterBody ? skillSlot.characterBody.master : null);
        }

        public override bool CanExecute([NotNull] GenericSkill skillSlot)
        {
            // While a decoy is out, the base stock check is bypassed, so detonating needs no
            // stock. Example: deployed at 10.0 s, a press at 10.5 s is refused (0.5 < 0.75), and
            // one at 10.8 s only needs the state machine free and interruptible.
            if (DecoyOut(skillSlot, out float t))
            {
                if (t < ReactivationDelay)
                    return false;
                return skillSlot.stateMachine
                    && !skillSlot.stateMachine.HasPendingState()
                    && skillSlot.stateMachine.CanInterruptState(interruptPriority);
            }
            return base.CanExecute(skillSlot);
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            if (DecoyOut(skillSlot, out float t))
                return t >= ReactivationDelay;
            return base.IsReady(skillSlot);
        }

        public override Sprite GetCurrentIcon([NotNull] GenericSkill skillSlot)
        {
            return DecoyOut(skillSlot, out _) && reactivationIcon ? reactivationIcon : icon;
        }

        public override EntityState InstantiateNextState([NotNull] GenericSkill skillSlot)
        {
            EntityState next = DecoyOut(skillSlot, out _) ? new DecoyDetonate() : new DecoyActivation();
            if (next is BaseSkillState baseState)
                baseState.activatorSkillSlot = skillSlot;
            return next;
        }

        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            bool swap = DecoyOut(skillSlot, out _);

            // Base's bare semicolon throws away SetInterruptState's return, so a refusal
            // would still charge the player. Only arm the delay once it actually starts.
            if (!skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority))
                return;

            CharacterBody body = skillSlot.characterBody;
            if (body)
                body.OnSkillActivated(skillSlot);

            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            // Detonating spends at once, and SpendStock also clears waiting so that OnFixedUpdate
            // does not spend again when the decoy then vanishes.
            if (swap)
                SpendStock(skillSlot, data);
            else
            {
                data.activatedAt = Time.time;
                data.waiting = true;
            }
        }

        /// <summary>
        /// Once the deployed decoy is gone, the charge is spent.
        /// </summary>
        public override void OnFixedUpdate([NotNull] GenericSkill skillSlot, float deltaTime)
        {
            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            // Base recharge is skipped only on the tick that spends; otherwise it keeps running
            // even while waiting.
            if (data.waiting && !DecoyOut(skillSlot, out _))
            {
                SpendStock(skillSlot, data);
                return;
            }
            base.OnFixedUpdate(skillSlot, deltaTime);
        }

        private static void SpendStock(GenericSkill skillSlot, InstanceData data)
        {
            data.waiting = false;
            data.activatedAt = float.NegativeInfinity;
            // Stock never goes below zero, and resetting the stopwatch restarts the recharge from
            // empty.
            if (skillSlot.stock > 0)
                skillSlot.stock -= 1;
            skillSlot.rechargeStopwatch = 0f;
        }

        private class InstanceData : BaseSkillInstanceData
        {
            public bool waiting;
            public float activatedAt = float.NegativeInfinity;
        }
    }
}
