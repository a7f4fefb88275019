using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using EntityStates;
using SniperRevived.Components;
using SniperRevived.States;
using UnityEngine;

namespace SniperRevived.Skills
{
    /// <summary>
    /// Primary that fires when loaded and reloads otherwise. The controller travels with
    /// the skill's own instance data.
    /// </summary>
    public class SnipeSkillDef : SkillDef
    {
        internal int magazineSize = 1;
        internal float shootDelay = 0.15f;
        internal ReloadParams reloadParams = ReloadParams.Snipe;
        internal float damageCoefficient = 6f;
        internal float recoilStrength = 6f;
        internal float bulletForce = 200f;
        internal float airborneForce = 500f;
        internal float reloadDuration = 0.25f;
        internal float reloadAirborneForce = 600f;
        public Sprite reloadIcon;

        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            SniperController controller = skillSlot.GetComponent<SniperController>();
            if (controller)
                controller.ConfigurePrimary(magazineSize, shootDelay, reloadParams);
            return new InstanceData { controller = controller };
        }

        private static SniperController Controller(GenericSkill skillSlot)
        {
            return (skillSlot.skillInstanceData as InstanceData)?.controller;
        }

        // Ready when there is a shot to fire or a magazine to reload.
        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            SniperController controller = Controller(skillSlot);
            return controller && (controller.CanFire || controller.CanReload);
        }

        public override bool CanExecute([NotNull] GenericSkill skillSlot)
        {
            var machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        public override Sprite GetCurrentIcon([NotNull] GenericSkill skillSlot)
        {
            SniperController controller = Controller(skillSlot);
            return controller && controller.phase != SniperController.ReloadPhase.Loaded && reloadIcon ? reloadIcon : icon;
        }

        /// <summary>
        /// Two different states behind one button. The decision is made at press time and the
        /// reload tier rides in the state.
        ///
        /// Base's OnExecute does SetInterruptState(InstantiateNextState(...), ...) and throws the
        /// return away, so a refused state would still run OnSkillActivated. Here the controller
        /// and the body are only touched once the state machine has accepted the state.
        /// </summary>
        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            SniperController controller = Controller(skillSlot);
            if (!controller)
                return;
            CharacterBody body = skillSlot.characterBody;

            if (controller.CanReload)
            {
                ReloadTier tier = controller.SampleTier();
                if (!skillSlot.stateMachine.SetInterruptState(new ReloadSnipe
                {
                    tier = tier,
                    baseDuration = reloadDuration,
                    airborneForce = reloadAirborneForce,
                }, interruptPriority))
                    return;

                controller.CompleteReload(tier);
                if (body)
                    body.OnSkillActivated(skillSlot);
            }
            else
            {
                if (!skillSlot.stateMachine.SetInterruptState(new FireSnipe
                {
                    reloadBoost = controller.LoadedMultiplier,
                    damageCoefficient = damageCoefficient,
                    recoilStrength = recoilStrength,
                    bulletForce = bulletForce,
                    airborneForce = airborneForce,
                }, interruptPriority))
                    return;

                controller.OnFired();
                if (body)
                {
                    if (cancelSprintingOnActivation)
                        body.isSprinting = false;
                    body.OnSkillActivated(skillSlot);
                }
            }
        }

        private class InstanceData : BaseSkillInstanceData
        {
            public SniperController controller;
        }
    }
}
