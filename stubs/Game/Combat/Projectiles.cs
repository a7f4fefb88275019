// Stand-in of the game's API: projectiles (ProjectileManager, controller, flight, impact, stick, damage, ghost).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace RoR2.Projectile
{
    /// <summary>
    /// This struct holds fewer fields than the game's, with no target, speed or damage-type
    /// overrides. As a result, ProjectileDamage.damageType keeps the prefab's value.
    /// </summary>
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            GameObject projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller) controller.owner = info.owner;
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.crit = info.crit;
                damage.force = info.force;
                damage.damageColorIndex = info.damageColorIndex;
            }
            TeamFilter team = projectile.GetComponent<TeamFilter>();
            if (team) team.teamIndex = TeamComponent.GetObjectTeam(info.owner);
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner, ghostPrefab;
        public bool allowPrediction = true;
        public float procCoefficient = 1f;
        public ProjectileGhostController ghost;
        Vector3 lastPosition;
        HashSet<Collider> met;

        void Start()
        {
            lastPosition = transform.position;
            met = new HashSet<Collider>();
            if (!ghostPrefab) return;
            GameObject copy = Instantiate(ghostPrefab, transform.position, transform.rotation);
            ghost = copy.GetComponent<ProjectileGhostController>();
            if (!ghost) ghost = copy.AddComponent<ProjectileGhostController>();
            ghost.authorityTransform = transform;
            copy.SetActive(true);
        }

        /// <summary>
        /// The game reports impacts through Unity collision callbacks to each impact component.
        /// This stub instead sweeps a sphere from the last to the current position every fixed step
        /// and calls only the stick, single-target and timed-buff components, in that order.
        /// </summary>
        void FixedUpdate()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body && body.isKinematic) { lastPosition = transform.position; return; }
            Collider own = GetComponent<Collider>();
            float radius = own ? own.WorldRadius : 0f;
            Vector3 path = transform.position - lastPosition;
            float distance = path.magnitude;
            int mask = LayerIndex.projectile.collisionMask;
            RaycastHit[] hits = distance > 1e-4f
                ? Physics.SphereCastAll(lastPosition, radius, path / distance, distance, mask, QueryTriggerInteraction.Collide)
                : new RaycastHit[0];
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            Collider found = null;
            Vector3 point = transform.position, normal = -transform.forward;
            foreach (RaycastHit hit in hits)
                if (Accepts(hit.collider)) { found = hit.collider; point = lastPosition + path / distance * hit.distance; normal = hit.normal; break; }
            if (!found)
                foreach (Collider col in Physics.OverlapSphere(transform.position, radius, mask, QueryTriggerInteraction.Collide))
                    if (Accepts(col)) { found = col; break; }
            lastPosition = transform.position;
            if (!found) return;
            met.Add(found);
            transform.position = lastPosition = point;
            ProjectileStickOnImpact stick = GetComponent<ProjectileStickOnImpact>();
            if (stick) stick.Impact(found, normal);
            ProjectileSingleTargetImpact single = GetComponent<ProjectileSingleTargetImpact>();
            if (single) single.Impact(found, point);
            ProjectileInflictTimedBuff buff = GetComponent<ProjectileInflictTimedBuff>();
            if (buff) buff.Impact(found);
        }

        bool Accepts(Collider col)
        {
            if (!col || met == null || met.Contains(col) || BulletAttack.BelongsTo(col, owner) || BulletAttack.BelongsTo(col, gameObject)) return false;
            ProjectileStickOnImpact stick = GetComponent<ProjectileStickOnImpact>();
            bool character = col.GetComponent<HurtBox>();
            return !stick || (character ? !stick.ignoreCharacters : !stick.ignoreWorld);
        }

        internal static HealthComponent Victim(Collider col, GameObject projectile, out CharacterBody body)
        {
            HurtBox box = col.GetComponent<HurtBox>();
            HealthComponent health = box ? box.healthComponent : null;
            TeamFilter team = projectile.GetComponent<TeamFilter>();
            if (!health || !FriendlyFireManager.ShouldDirectHitProceed(health, team ? team.teamIndex : TeamIndex.None)) health = null;
            body = health ? health.body : null;
            return health;
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5f;
        float age;

        void Start()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body) body.velocity = transform.forward * desiredForwardSpeed;
        }

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileStickOnImpact : MonoBehaviour
    {
        public bool alignNormals, ignoreCharacters, ignoreWorld;
        public UnityEvent stickEvent;
        public bool stuck;
        public Transform stuckTransform;
        public GameObject victim;
        Vector3 localPosition;
        Quaternion localRotation;

        internal void Impact(Collider col, Vector3 normal)
        {
            if (stuck) return;
            Rigidbody body = GetComponent<Rigidbody>();
            if (body) { body.velocity = Vector3.zero; body.isKinematic = true; }
            stuck = true;
            stuckTransform = col.transform;
            HurtBox box = col.GetComponent<HurtBox>();
            victim = box && box.healthComponent ? box.healthComponent.gameObject : col.gameObject;
            if (alignNormals) transform.rotation = Util.QuaternionSafeLookRotation(-normal);
            stickEvent?.Invoke();
            localPosition = stuckTransform.InverseTransformPoint(transform.position);
            localRotation = Quaternion.Inverse(stuckTransform.rotation) * transform.rotation;
        }

        void FixedUpdate()
        {
            if (!stuck) return;
            if (stuckTransform)
            {
                transform.position = stuckTransform.TransformPoint(localPosition);
                transform.rotation = stuckTransform.rotation * localRotation;
                return;
            }
            stuck = false;
            victim = null;
            Rigidbody body = GetComponent<Rigidbody>();
            if (body) body.isKinematic = false;
        }
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
        public bool destroyOnWorld, destroyWhenNotAlive = true;
        bool alive = true;

        internal void Impact(Collider col, Vector3 point)
        {
            if (!alive) return;
            if (col.GetComponent<HurtBox>())
            {
                HealthComponent health = ProjectileController.Victim(col, gameObject, out _);
                ProjectileDamage damage = GetComponent<ProjectileDamage>();
                ProjectileController controller = GetComponent<ProjectileController>();
                if (health && damage)
                    BulletAttack.Hit(health, new DamageInfo
                    {
                        attacker = controller ? controller.owner : null, inflictor = gameObject, damage = damage.damage, crit = damage.crit,
                        force = transform.forward * damage.force, procCoefficient = controller ? controller.procCoefficient : 1f,
                        damageType = damage.damageType, damageColorIndex = damage.damageColorIndex, position = point,
                    });
                alive = false;
            }
            else if (destroyOnWorld) alive = false;
            if (!alive && destroyWhenNotAlive) Destroy(gameObject);
        }
    }

    public class ProjectileInflictTimedBuff : MonoBehaviour
    {
        public BuffDef buffDef;
        public float duration;

        internal void Impact(Collider col)
        {
            ProjectileController.Victim(col, gameObject, out CharacterBody body);
            if (body && buffDef) body.AddTimedBuff(buffDef, duration);
        }
    }

    /// <summary>
    /// In this stub the component only holds its settings. The game's version sends the
    /// projectile's position to clients at this interval and interpolates it there.
    /// </summary>
    public class ProjectileNetworkTransform : MonoBehaviour
    {
        public float positionTransmitInterval = 1f / 30f, interpolationFactor = 1f;
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        void LateUpdate()
        {
            if (!authorityTransform) { Destroy(gameObject); return; }
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }
}
