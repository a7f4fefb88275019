// Stand-in of the game's API: BulletAttack, a hitscan attack fired as a thick ray.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class BulletAttack
    {
        /// <summary>
        /// Only None exists in this stub and damage never falls off. The game's BulletAttack also
        /// offers DefaultBullet and Buckshot, which reduce damage over distance.
        /// </summary>
        public enum FalloffModel { None }

        public struct BulletHit
        {
            public Vector3 point, direction, surfaceNormal;
            public float distance;
            public Collider collider;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
            public HurtBox.DamageModifier damageModifier;
            public bool isSniperHit;
        }

        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        public static readonly HitCallback defaultHitCallback = DefaultHit;

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, damage, force, radius, procCoefficient = 1f, maxDistance = 200f;
        public uint bulletCount = 1;
        public bool isCrit, smartCollision;
        public ProcChainMask procChainMask;
        public FalloffModel falloffModel;
        public LayerMask hitMask = LayerIndex.entityPrecise.mask | LayerIndex.world.mask, stopperMask = LayerIndex.world.mask;
        public string muzzleName;
        public QueryTriggerInteraction queryTriggerInteraction;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public HitCallback hitCallback;

        public void Fire()
        {
            var callback = hitCallback ?? defaultHitCallback;
            for (uint i = 0; i < bulletCount; i++) FireSingle(Spread(aimVector.normalized), callback);
        }

        Vector3 Spread(Vector3 dir)
        {
            if (maxSpread <= 0f) return dir;
            Vector3 side = Vector3.Cross(dir, Mathf.Abs(dir.y) > 0.99f ? Vector3.right : Vector3.up).normalized;
            Vector3 axis = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), dir) * side;
            return Quaternion.AngleAxis(UnityEngine.Random.Range(minSpread, maxSpread), axis) * dir;
        }

        void FireSingle(Vector3 dir, HitCallback callback)
        {
            Vector3 end = origin + dir * maxDistance;
            var hits = Physics.SphereCastAll(origin, radius, dir, maxDistance, hitMask, queryTriggerInteraction);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            var struck = new HashSet<HealthComponent>();
            foreach (var h in hits)
            {
                Collider col = h.collider;
                if (!col || BelongsTo(col, owner)) continue;
                if (h.distance <= 0f && Vector3.Dot(col.transform.position - origin, dir) < 0f) continue; // a ray leaving a surface doesn't meet it
                HurtBox box = col.GetComponent<HurtBox>();
                HealthComponent health = box ? box.healthComponent : null;
                if (smartCollision && health && !struck.Add(health)) continue;
                var hit = new BulletHit
                {
                    point = h.distance > 0f ? h.point : origin, direction = dir, surfaceNormal = h.normal, distance = h.distance,
                    collider = col, hitHurtBox = box, entityObject = health ? health.gameObject : col.gameObject,
                    damageModifier = box ? box.damageModifier : HurtBox.DamageModifier.Normal,
                    isSniperHit = box && box.damageModifier == HurtBox.DamageModifier.SniperTarget,
                };
                if (!callback(this, ref hit)) { end = hit.point; break; }
            }
            if (tracerEffectPrefab)
                EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { start = Muzzle(), origin = end }, true);
        }

        Vector3 Muzzle()
        {
            Transform model = weapon && weapon.GetComponent<ModelLocator>() ? weapon.GetComponent<ModelLocator>().modelTransform : null;
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            Transform muzzle = locator && !string.IsNullOrEmpty(muzzleName) ? locator.FindChild(muzzleName) : null;
            return muzzle ? muzzle.position : origin;
        }

        internal static bool BelongsTo(Collider col, GameObject owner)
        {
            if (!owner) return false;
            HurtBox box = col.GetComponent<HurtBox>();
            if (box && box.healthComponent && box.healthComponent.gameObject == owner) return true;
            for (Transform t = col.transform; t; t = t.parent) if (t.gameObject == owner) return true;
            return false;
        }

        internal static void Hit(HealthComponent victim, DamageInfo info)
        {
            victim.TakeDamage(info);
            GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
        }

        static bool DefaultHit(BulletAttack a, ref BulletHit hit)
        {
            HealthComponent health = hit.hitHurtBox ? hit.hitHurtBox.healthComponent : null;
            if (health && FriendlyFireManager.ShouldDirectHitProceed(health, TeamComponent.GetObjectTeam(a.owner)))
                Hit(health, new DamageInfo
                {
                    attacker = a.owner, inflictor = a.weapon, damage = a.damage * (hit.isSniperHit ? 1.5f : 1f), crit = a.isCrit,
                    force = hit.direction * a.force, procChainMask = a.procChainMask, procCoefficient = a.procCoefficient,
                    damageType = a.damageType, damageColorIndex = a.damageColorIndex, position = hit.point,
                });
            if (a.hitEffectPrefab)
                EffectManager.SpawnEffect(a.hitEffectPrefab, new EffectData { origin = hit.point, rotation = Util.QuaternionSafeLookRotation(hit.surfaceNormal) }, true);
            return !hit.collider || ((int)a.stopperMask & (1 << hit.collider.gameObject.layer)) == 0;
        }
    }
}
