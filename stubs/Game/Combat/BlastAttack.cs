// Stand-in of the game's API: BlastAttack, FriendlyFireManager, AttackerFiltering, LayerIndex.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum AttackerFiltering { Default }

    public class BlastAttack
    {
        public enum FalloffModel { None, SweetSpot }
        public enum LoSType { None }
        public struct Result { public int hitCount; }

        public GameObject attacker, inflictor;
        public AttackerFiltering attackerFiltering;
        public float baseDamage, baseForce, procCoefficient = 1f, radius;
        public Vector3 bonusForce, position;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public FalloffModel falloffModel;
        public LoSType losType;
        public ProcChainMask procChainMask;
        public TeamIndex teamIndex;

        public Result Fire()
        {
            var done = new HashSet<HealthComponent>();
            int count = 0;
            foreach (Collider col in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox box = col.GetComponent<HurtBox>();
                HealthComponent health = box ? box.healthComponent : null;
                if (!health || !health.alive || health.gameObject == attacker || !done.Add(health)) continue;
                if (!FriendlyFireManager.ShouldSplashHitProceed(health, teamIndex)) continue;
                Vector3 point = col.ClosestPoint(position);
                float f = Falloff((point - position).magnitude);
                count++;
                BulletAttack.Hit(health, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * f, crit = crit,
                    force = (col.transform.position - position).normalized * (baseForce * f) + bonusForce,
                    procChainMask = procChainMask, procCoefficient = procCoefficient, damageType = damageType,
                    damageColorIndex = damageColorIndex, position = point,
                });
            }
            return new Result { hitCount = count };
        }

        float Falloff(float distance)
        {
            float t = radius > 0f ? Mathf.Clamp01(distance / radius) : 0f;
            return falloffModel == FalloffModel.SweetSpot && t > 0.25f ? 1f - (t - 0.25f) / 0.75f * 0.5f : 1f;
        }
    }

    public static class FriendlyFireManager
    {
        /// <summary>
        /// Only teams are compared here, whereas the game's FriendlyFireManager also follows the
        /// run's friendly-fire mode, which can let hits on the attacker's own team go through.
        /// </summary>
        static bool Proceeds(HealthComponent victim, TeamIndex attackerTeam) =>
            victim && (attackerTeam == TeamIndex.None || TeamComponent.GetObjectTeam(victim.gameObject) != attackerTeam);
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeam) => Proceeds(victim, attackerTeam);
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeam) => Proceeds(victim, attackerTeam);
        public static bool ShouldSeekingProceed(HealthComponent victim, TeamIndex attackerTeam) => Proceeds(victim, attackerTeam);
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask, collisionMask;

        LayerIndex(int layer, int collides) { intVal = layer; mask = 1 << layer; collisionMask = collides; }

        public static readonly LayerIndex entityPrecise = new LayerIndex(10, 1 << 14);
        public static readonly LayerIndex world = new LayerIndex(11, 1 << 11 | 1 << 14);
        public static readonly LayerIndex projectile = new LayerIndex(14, 1 << 10 | 1 << 11);
    }
}
