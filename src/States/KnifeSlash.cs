/*
 * A skill state that lasts 0.3 s. It plays the slash animation and sound and spawns the slash
 * effect at the core, scaled to 8 m. On the server it deals a 1× damage blast and marks enemies
 * within the same radius through KnifeProjectile.MarkNearby, passing the attacker's team.
 * FixedUpdate returns the authority to the main state when the time is up.
 */
using EntityStates;
using RoR2;
using SniperRevived.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    // The slash on arrival at the knife: damages and marks the enemies around the Sniper.
    public class KnifeSlash : BaseSkillState
    {
        private const float Duration = 0.3f;
        private const float DamageCoefficient = 1f;
        private const float Radius = 8f;

        public override void OnEnter()
        {
            base.OnEnter();

            PlayAnimation("Gesture, Additive", "Slash", "rateSlash", Duration);
            Util.PlaySound("Play_merc_sword_swing", gameObject);

            // The position is read once, so the effect, the blast and the marks all share one
            // centre.
            Vector3 position = characterBody.corePosition;
            if (KnifeProjectile.slashEffect)
                EffectManager.SpawnEffect(KnifeProjectile.slashEffect, new EffectData { origin = position, scale = Radius }, true);

            if (NetworkServer.active)
            {
                AreaBlast.Fire(gameObject, position, damageStat * DamageCoefficient, Radius, RollCrit(), DamageType.Generic);
                KnifeProjectile.MarkNearby(position, TeamComponent.GetObjectTeam(gameObject), Radius, KnifeProjectile.MarkOnHit);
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
