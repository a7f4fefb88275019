/*
 * Builds and registers one networked knife projectile in Create, then drives each spawned knife:
 * in flight it turns to face its velocity, on the server it is pulled onto the surface it sticks
 * to, and while it exists it is recorded in its owner's special skill instance data. A direct hit
 * applies the knife mark through ProjectileInflictTimedBuff. A global death handler rewards a
 * Sniper who kills a marked target, or kills with a knife, by forcing a perfect reload and
 * refunding one stock each of secondary, utility and special. MarkNearby applies the same mark
 * over an area.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.Projectile;
using SniperRevived.Assets;
using SniperRevived.Content;
using SniperRevived.Skills;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace SniperRevived.Components;

// Projectile that sticks wherever it lands. Deals damage and marks the enemy it
// hits. Killing a marked enemy reloads the Sniper and refunds a stock of each
// non-primary skill.
public class KnifeProjectile : MonoBehaviour
{
    /// <summary>
    /// Seconds a direct knife hit's mark lasts; Create passes it to
    /// ProjectileInflictTimedBuff.duration.
    /// </summary>
    internal const float MarkOnHit = 6f;

    internal static GameObject projectilePrefab;
    internal static GameObject blinkEffect;
    internal static GameObject slashEffect;

    private ProjectileStickOnImpact stick;
    private Rigidbody body;
    /// <summary>
    /// Set in Start. It stays null when the owner or its special skill is missing, or when that
    /// skill holds other instance data, and every use checks for null.
    /// </summary>
    private KnifeSkillDef.InstanceData ownerData;

    /// <summary>
    /// Reads SniperAssets.bundle, SniperMaterials.KnifeMaterial and SniperBuffs.knifeMark, so those
    /// must be loaded first. If the ghost is missing, the error is logged and the projectile is
    /// still built with a null ghostPrefab.
    /// </summary>
    internal static void Create()
    {
        blinkEffect = GameAssets.Load<GameObject>(GameAssets.HuntressBlink);
        slashEffect = GameAssets.Load<GameObject>(GameAssets.MercWhirlwindSlash);

        var ghostAsset = SniperAssets.bundle.LoadAsset<GameObject>("assets/__export/knifeprojectileghost.prefab");
        GameObject ghost = null;
        if (ghostAsset)
        {
            // Cloned with network registration off, since the ghost is only the visual that
            // ProjectileGhostController moves. It is scaled 2x and gets the knife material only
            // when both the renderer and the material exist.
            ghost = PrefabAPI.InstantiateClone(ghostAsset, "SniperRevivedKnifeGhost", false);
            ghost.SetActive(true);
            ghost.AddComponent<ProjectileGhostController>();
            ghost.transform.localScale = new Vector3(2f, 2f, 2f);
            var render = ghost.GetComponentInChildren<MeshRenderer>(true);
            if (render && SniperMaterials.KnifeMaterial)
            {
                render.sharedMaterial = SniperMaterials.KnifeMaterial;
            }
        }
        else
        {
            SniperRevivedPlugin.Log.LogError("Knife projectile ghost missing from the asset bundle");
        }

        var prefab = new GameObject("SniperRevivedKnifeProjectile") { layer = LayerIndex.projectile.intVal };
        // The template is made inactive before components are added, so their Awake methods,
        // KnifeProjectile.Awake included, don't run on this throwaway object.
        prefab.SetActive(false);
        prefab.AddComponent<NetworkIdentity>();

        var controller = prefab.AddComponent<ProjectileController>();
        controller.allowPrediction = false;
        controller.procCoefficient = 1f;
        controller.ghostPrefab = ghost;

        // Gravity and drag make the throw arc. Continuous collision detection keeps a knife moving
        // at 175 from passing through thin colliders between physics steps.
        var rb = prefab.AddComponent<Rigidbody>();
        rb.mass = 1f;
        rb.drag = 0.6f;
        rb.angularDrag = 0.05f;
        rb.useGravity = true;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

        var netTransform = prefab.AddComponent<ProjectileNetworkTransform>();
        netTransform.positionTransmitInterval = 1f / 30f;
        netTransform.interpolationFactor = 1f;

        // The knife sticks to characters and world alike. stickEvent is created here because Awake
        // adds PullToSurface to it, and adding a listener to a null event would throw.
        var stickComponent = prefab.AddComponent<ProjectileStickOnImpact>();
        stickComponent.alignNormals = false;
        stickComponent.ignoreCharacters = false;
        stickComponent.ignoreWorld = false;
        stickComponent.stickEvent = new UnityEvent();

        // With both flags false, hitting the world or the target dying does not destroy the knife,
        // so a stuck knife can stay until its 18 second lifetime ends.
        var impact = prefab.AddComponent<ProjectileSingleTargetImpact>();
        impact.destroyOnWorld = false;
        impact.destroyWhenNotAlive = false;

        var simple = prefab.AddComponent<ProjectileSimple>();
        simple.desiredForwardSpeed = 175f;
        simple.lifetime = 18f;

        var sphere = prefab.AddComponent<SphereCollider>();
        sphere.radius = 0.3f;

        prefab.AddComponent<ProjectileDamage>();

        var mark = prefab.AddComponent<ProjectileInflictTimedBuff>();
        mark.buffDef = SniperBuffs.knifeMark;
        mark.duration = MarkOnHit;

        prefab.AddComponent<TeamFilter>();
        prefab.AddComponent<KnifeProjectile>();

        var instance = PrefabAPI.InstantiateClone(prefab, "SniperRevivedKnifeProjectile", true);
        Object.Destroy(prefab);
        instance.SetActive(true);

        ContentAddition.AddProjectile(instance);
        projectilePrefab = instance;

        // Static and global, so this handler sees every character death, not only deaths caused by
        // knives.
        GlobalEventManager.onCharacterDeathGlobal += OnMarkedDeath;
    }

    private void Awake()
    {
        stick = GetComponent<ProjectileStickOnImpact>();
        body = GetComponent<Rigidbody>();
        if (stick)
        {
            stick.stickEvent.AddListener(PullToSurface);
        }
    }

    private void Start()
    {
        // Follows owner, then SkillLocator.special, then that skill's instance data; any missing
        // link leaves the knife untracked.
        var owner = GetComponent<ProjectileController>()?.owner;
        var skill = owner ? owner.GetComponent<SkillLocator>()?.special : null;
        ownerData = skill ? skill.skillInstanceData as KnifeSkillDef.InstanceData : null;
        if (ownerData != null)
        {
            ownerData.knife = gameObject;
            ownerData.launched = true;
        }
    }

    private void OnDestroy()
    {
        // Clears the reference only if it still points at this knife, so a newer knife that
        // replaced it stays recorded.
        if (ownerData != null && ownerData.knife == gameObject)
        {
            ownerData.knife = null;
        }
    }

    private void FixedUpdate()
    {
        // face the direction of travel until the knife sticks
        if (!stick || stick.stuck || !body || body.velocity.sqrMagnitude < 0.01f)
        {
            return;
        }
        // Only reached while the speed is above 0.1 (sqrMagnitude 0.01), so normalizing never
        // works on a near-zero vector.
        transform.forward = body.velocity.normalized;
    }

    private void PullToSurface()
    {
        if (!NetworkServer.active || !stick || !stick.stuckTransform)
        {
            return;
        }
        // move the knife onto the surface of the collider it stuck to
        var collider = stick.stuckTransform.GetComponent<Collider>();
        if (!collider)
        {
            return;
        }
        if (collider is MeshCollider mesh && !mesh.convex)
        {
            // ClosestPoint is unusable on non-convex meshes; offset along the
            // direction of travel instead
            if (mesh.Raycast(new Ray(transform.position, transform.forward), out var hit, 1f))
            {
                // The ray starts at the knife and looks 1 unit ahead. If it misses, the knife is
                // pushed a fixed 0.5 forward instead.
                transform.position = hit.point;
            }
            else
            {
                transform.position += transform.forward * 0.5f;
            }
        }
        else
        {
            transform.position = collider.ClosestPoint(transform.position);
        }
    }

    private static void OnMarkedDeath(DamageReport report)
    {
        var attacker = report.attackerBody;
        var victim = report.victimBody;
        if (!attacker || !victim || !attacker.GetComponent<SniperController>())
        {
            return;
        }

        var wasMarked = victim.HasBuff(SniperBuffs.knifeMark);
        var knifeDamage = report.damageInfo != null && report.damageInfo.inflictor &&
                          report.damageInfo.inflictor.GetComponent<KnifeProjectile>();
        // Either condition is enough: a knife kill counts even when the mark was never applied or
        // has already ended.
        if (!wasMarked && !knifeDamage)
        {
            return;
        }

        // skill stocks are only changed where the attacker has authority
        if (attacker.networkIdentity && !Util.HasEffectiveAuthority(attacker.networkIdentity))
        {
            // A body without a NetworkIdentity skips this check and always gets the reward.
            return;
        }

        var controller = attacker.GetComponent<SniperController>();
        if (controller)
        {
            controller.ForceReload(ReloadTier.Perfect);
        }
        Refund(attacker.skillLocator.secondary);
        Refund(attacker.skillLocator.utility);
        Refund(attacker.skillLocator.special);
    }

    private static void Refund(GenericSkill skill)
    {
        if (!skill || skill.maxStock <= 0)
        {
            return;
        }
        // Example: maxStock 3 and stock 1 becomes 2, and the recharge timer keeps running. Stock 2
        // becomes 3, which reaches the cap, so rechargeStopwatch resets to 0. A skill that is
        // already full stays at max and its timer also resets.
        skill.stock = Mathf.Min(skill.maxStock, skill.stock + 1);
        if (skill.stock >= skill.maxStock)
        {
            skill.rechargeStopwatch = 0f;
        }
    }

    // Marks enemies of other teams within a radius around a position
    internal static void MarkNearby(Vector3 position, TeamIndex team, float radius, float duration)
    {
        // The set keeps a body that is hit through several hurtboxes to one mark per call.
        var hit = new HashSet<CharacterBody>();
        foreach (var collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
        {
            var hurtbox = collider.GetComponent<HurtBox>();
            var health = hurtbox ? hurtbox.healthComponent : null;
            var body = health ? health.body : null;
            // Skips colliders without a HurtBox or body, bodies without a TeamComponent, bodies
            // already marked in this call, and the given team. Every other team, neutral included,
            // gets marked.
            if (!body || !body.teamComponent || hit.Contains(body) || body.teamComponent.teamIndex == team)
            {
                continue;
            }
            hit.Add(body);
            body.AddTimedBuff(SniperBuffs.knifeMark, duration);
        }
    }
}
