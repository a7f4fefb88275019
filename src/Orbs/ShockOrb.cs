/*
 * An orb that flies from origin to its target at a fixed speed and acts when it lands, then may
 * start further orbs from that point. Every orb of one chain holds the same hitEnemies set, passed
 * on by reference to each bounce. The caller must supply that set, because OnArrival and
 * NearestEnemies use it directly. A health component joins the set once it is chosen, so no orb of
 * the chain picks it again. Damage and threshold travel down the chain unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Orbs;
using SniperRevived.Assets;
using SniperRevived.Content;
using UnityEngine;

namespace SniperRevived.Orbs
{
    // Shock on a Charged target: consumes up to `threshold` Charged stacks for extra damage, then bounces once per
    // consumed stack to the nearest enemies not yet hit. A bounce consumes Charged where it lands, or inflicts it.
    public class ShockOrb : Orb
    {
        private const float Speed = 80f;
        private const float BounceRange = 20f;

        public float damage;
        public float procCoefficient;
        public int threshold;
        public bool crit;
        public GameObject attacker;
        public TeamIndex attackerTeam;
        public HashSet<HealthComponent> hitEnemies;

        private static GameObject effectPrefab;

        internal static void LoadEffects()
        {
            effectPrefab = GameAssets.Load<GameObject>(GameAssets.LightningOrbEffect);
        }

        public override void Begin()
        {
            // Flight time is distance over speed: a target 40 m away is reached in 40 / 80 = 0.5
            // s. With no target the time is zero.
            duration = target ? Vector3.Distance(origin, target.transform.position) / Speed : 0f;
            // The duration is set even when no effect can be spawned, so the orb still arrives on
            // time.
            if (!effectPrefab || !target)
                return;

            EffectData data = new EffectData { origin = origin, genericFloat = duration };
            data.SetHurtBoxReference(target);
            EffectManager.SpawnEffect(effectPrefab, data, true);
        }

        public override void OnArrival()
        {
            HealthComponent health = target ? target.healthComponent : null;
            CharacterBody body = health ? health.body : null;
            // A dead or bodiless target ends the chain here, with no buff, no damage and no
            // bounce.
            if (!body || !health.alive)
                return;

            // Bounce targets were already added when they were chosen, so only the first target of
            // a chain actually joins the set here.
            hitEnemies.Add(health);
            int charged = body.GetBuffCount(SniperBuffs.shock);
            // A target with no Charged stacks gains threshold stacks and nothing else happens: no
            // damage and no bounce. With a threshold of zero, nothing changes at all.
            if (charged <= 0)
            {
                for (int i = 0; i < threshold; i++)
                    body.AddBuff(SniperBuffs.shock);
                return;
            }

            // For example, 5 stacks with a threshold of 3 removes 3 stacks, deals 3 times the
            // damage and allows up to 3 bounces, leaving 2 stacks.
            int consumed = Mathf.Min(charged, threshold);
            for (int i = 0; i < consumed; i++)
                body.RemoveBuff(SniperBuffs.shock);

            DamageInfo info = new DamageInfo
            {
                attacker = attacker,
                crit = crit,
                damage = damage * consumed,
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageType.Generic,
                force = Vector3.zero,
                position = target.transform.position,
                procChainMask = default,
                procCoefficient = procCoefficient,
            };
            health.TakeDamage(info);
            // Passing the hit to the global event manager after TakeDamage runs the game's on-hit
            // handlers for this damage, as a normal hit would.
            GlobalEventManager.instance.OnHitEnemy(info, health.gameObject);
            GlobalEventManager.instance.OnHitAll(info, health.gameObject);

            // Bounces carry the base damage, not the multiplied one, and each goes to a different
            // enemy. With fewer free enemies in range, fewer bounces start.
            foreach (HurtBox next in NearestEnemies(target.transform.position, consumed))
            {
                OrbManager.instance.AddOrb(new ShockOrb
                {
                    origin = target.transform.position,
                    target = next,
                    damage = damage,
                    procCoefficient = procCoefficient,
                    threshold = threshold,
                    crit = crit,
                    attacker = attacker,
                    attackerTeam = attackerTeam,
                    hitEnemies = hitEnemies,
                });
            }
        }

        // The nearest enemy hurt boxes, one per health component, that no orb of this chain has reached or is
        // heading to.
        private List<HurtBox> NearestEnemies(Vector3 position, int count)
        {
            List<HurtBox> found = new List<HurtBox>();
            // The search covers 20 m and includes trigger colliders. One health component can own
            // several hurt boxes, which is why the Any check keeps only the first one found.
            foreach (Collider collider in Physics.OverlapSphere(position, BounceRange, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                if (!health || !health.alive || hitEnemies.Contains(health) || found.Any(h => h.healthComponent == health))
                    continue;
                // The attacker's team decides through FriendlyFireManager whether the orb may seek
                // this target.
                if (FriendlyFireManager.ShouldSeekingProceed(health, attackerTeam))
                    found.Add(hurtBox);
            }

            // Squared distance gives the same order as distance, so the closest count targets are
            // kept.
            List<HurtBox> nearest = found.OrderBy(h => (h.transform.position - position).sqrMagnitude).Take(count).ToList();
            // The chosen enemies are marked before any orb flies, so another orb of the chain that
            // lands meanwhile cannot pick them.
            foreach (HurtBox hurtBox in nearest)
                hitEnemies.Add(hurtBox.healthComponent);
            return nearest;
        }
    }
}
