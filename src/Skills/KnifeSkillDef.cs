/*
 * Runs a throw-then-blink button through per-slot InstanceData. A press while not waiting starts
 * KnifeThrow on the skill's own state machine and opens a waiting window. A press during that
 * window starts KnifeBlink on the body's "Body" machine and hands it the stored knife. Throwing
 * takes no stock; Spend takes one when the blink fires, after MaxReactivation seconds, or when the
 * knife object is gone after launched is set. While waiting, readiness is gated by the window
 * timer and stock instead of the base cooldown.
 */
using EntityStates;
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using SniperRevived.States;
using UnityEngine;

namespace SniperRevived.Skills
{
    /// <summary>
    /// One button for two actions: throw the knife, then blink to it while it is out.
    /// </summary>
    public class KnifeSkillDef : SkillDef
    {
        /// <summary>Minimum time after the throw before the blink can be used.</summary>
        private const float MinReactivation = 0.3f;

        /// <summary>After this long the blink is forfeited and the charge is spent.</summary>
        private const float MaxReactivation = 8f;

        /// <summary>
        /// Used as the icon during the waiting window, if assigned.
        /// </summary>
        public Sprite reactivationIcon;

        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            return new InstanceData();
        }

        public override void OnUnassigned([NotNull] GenericSkill skillSlot)
        {
            // Makes the knife model visible again if the skill is removed mid-window.
            if (skillSlot.skillInstanceData is InstanceData data && data.knifeRenderer)
                data.knifeRenderer.enabled = true;
            base.OnUnassigned(skillSlot);
        }

        public override bool CanExecute([NotNull] GenericSkill skillSlot)
        {
            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            if (!data.waiting)
                return base.CanExecute(skillSlot);
            // The blink needs at least 0.3 s since the throw and one stock. It is checked against
            // the Body machine because that is where OnExecute puts KnifeBlink.
            if (data.timer < MinReactivation || skillSlot.stock < 1)
                return false;
            EntityStateMachine body = FindMachine(skillSlot.gameObject, "Body");
            return body && !body.HasPendingState() && body.CanInterruptState(InterruptPriority.PrioritySkill);
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            return data.waiting ? data.timer >= MinReactivation && skillSlot.stock >= 1 : base.IsReady(skillSlot);
        }

        public override Sprite GetCurrentIcon([NotNull] GenericSkill skillSlot)
        {
            return ((InstanceData)skillSlot.skillInstanceData).waiting && reactivationIcon ? reactivationIcon : icon;
        }

        public override EntityState InstantiateNextState([NotNull] GenericSkill skillSlot)
        {
            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            BaseSkillState next = data.waiting
                ? new KnifeBlink { knifeObject = data.knife }
                : new KnifeThrow();
            next.activatorSkillSlot = skillSlot;
            return next;
        }

        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            // Captured before any change, so the machine choice and the branch below agree.
            bool wasWaiting = data.waiting;

            // The blink runs on the Body machine, the throw on the skill's own machine.
            EntityStateMachine machine = wasWaiting ? FindMachine(skillSlot.gameObject, "Body") : skillSlot.stateMachine;
            // A refused state leaves data, stock and body untouched.
            if (!machine || !machine.SetInterruptState(InstantiateNextState(skillSlot), InterruptPriority.PrioritySkill))
                return;

            if (skillSlot.characterBody)
                skillSlot.characterBody.OnSkillActivated(skillSlot);
            if (wasWaiting)
                data.Spend(skillSlot);
            else
            {
                data.waiting = true;
                data.timer = 0f;
            }
        }

        public override void OnFixedUpdate([NotNull] GenericSkill skillSlot, float deltaTime)
        {
            InstanceData data = (InstanceData)skillSlot.skillInstanceData;
            if (!data.waiting)
            {
                base.OnFixedUpdate(skillSlot, deltaTime);
                return;
            }

            data.timer += deltaTime;
            // Base recharge is paused for the whole window. Example: with 0.02 s ticks the timer
            // first exceeds 8 at about 8.02 s, and the charge is spent. A launched knife whose
            // object has been destroyed ends the window sooner.
            if (data.timer > MaxReactivation || (data.launched && !data.knife))
                data.Spend(skillSlot);
        }

        internal static EntityStateMachine FindMachine(GameObject body, string name)
        {
            if (!body)
                return null;
            // Returns the first machine whose customName matches, or null when none does or the
            // object is null.
            foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>())
                if (machine.customName == name)
                    return machine;
            return null;
        }

        internal class InstanceData : BaseSkillInstanceData
        {
            internal float timer;
            internal bool waiting;
            internal bool launched;
            internal GameObject knife;
            internal SkinnedMeshRenderer knifeRenderer;

            internal void Spend(GenericSkill skillSlot)
            {
                // The guard makes repeated calls spend only once per window, and stock is floored
                // at zero.
                if (!waiting)
                    return;
                waiting = false;
                timer = 0f;
                launched = false;
                knife = null;
                if (knifeRenderer)
                    knifeRenderer.enabled = true;
                if (skillSlot.stock > 0)
                    skillSlot.stock -= 1;
                skillSlot.rechargeStopwatch = 0f;
            }
        }
    }
}
