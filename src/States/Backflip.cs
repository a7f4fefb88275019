/*
 * A skill state that lasts 0.4 s. On entry it forces a perfect reload on the body's
 * SniperController if one is present, and the server fires a stun blast of 8 m and 1× damage at
 * the body's core. The authority then pushes the body back and up. FixedUpdate returns the
 * authority to the main state once the time is up.
 */
using EntityStates;
using RoR2;
using SniperRevived.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    // Flips backwards away from the aim, stuns nearby enemies with a blast and perfectly reloads the rifle.
    public class Backflip : BaseSkillState
    {
        private const float Duration = 0.4f;
        private const float BackForce = 2000f;
        private const float UpForce = 1500f;
        private const float DamageCoefficient = 1f;
        private const float Radius = 8f;

        public override void OnEnter()
        {
            base.OnEnter();

            PlayAnimation("FullBody, Override", "Backflip", "rateBackflip", Duration);
            Util.PlaySound("Play_commando_shift", gameObject);

            SniperController controller = GetComponent<SniperController>();
            if (controller)
                controller.ForceReload(ReloadTier.Perfect);

            if (NetworkServer.active)
                AreaBlast.Fire(gameObject, characterBody.corePosition, damageStat * DamageCoefficient, Radius, RollCrit(), DamageType.Stun1s);

            if (isAuthority && characterMotor)
            {
                // Zeroing y keeps the push horizontal whether the Sniper looks up or down. Aiming
                // straight up or down leaves a zero vector, whose normalized form is zero, so only
                // the upward force applies.
                Vector3 back = -GetAimRay().direction;
                back.y = 0f;
                characterMotor.ApplyForce(back.normalized * BackForce + Vector3.up * UpForce, true, false);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && fixedAge >= Duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
