/*
 * Runs each body's ammo and reload cycle, plus the Spore Cloud zone that a shot can leave behind.
 * SniperController moves through Spent, Opening, Open, Closing and Loaded, driven by outside calls
 * (OnFired, OnFireStateExited, CompleteReload, ForceReload) and by its own timers. The bar
 * advances every frame, while the timers run on fixed steps. SporeCloud applies pulses from the
 * server, and it broadcasts an effect whose SporeCloudEffectDriver repeats the same growth curve
 * on every client from the effect data.
 */
using System.Collections.Generic;
using RoR2;
using SniperRevived.Assets;
using SniperRevived.Audio;
using SniperRevived.States;
using UnityEngine;

namespace SniperRevived.Components
{
    // Single-round magazine with a timed reload bar. Firing spends the round; leaving the fire state opens the chamber and the bar
    // runs at the smoothed attack speed. The tier hit on the bar sets the multiplier of the loaded round.
    public class SniperController : MonoBehaviour
    {
        /// <summary>
        /// A round is held in Loaded and Closing. Opening and Closing are timed by phaseTimer, and
        /// Open is the only phase in which the bar advances and a reload can be taken.
        /// </summary>
        internal enum ReloadPhase { Loaded, Spent, Opening, Open, Closing }

        internal int rounds;
        internal ReloadPhase phase { get; private set; } = ReloadPhase.Spent;
        internal float barTime { get; private set; }
        internal ReloadTier loadedTier { get; private set; } = ReloadTier.Perfect;
        internal float BarFraction => barTime / reload.baseDuration;
        internal bool BarVisible => phase == ReloadPhase.Open || phase == ReloadPhase.Closing;
        /// <summary>
        /// Closing counts as chambered even though CanFire waits for Loaded.
        /// </summary>
        internal bool RoundChambered => rounds > 0
                                     && (phase == ReloadPhase.Loaded
                                         || phase == ReloadPhase.Closing);
        /// <summary>
        /// shotDelayTimer grows with attack speed. With shootDelay 0.15 and attack speed 2, the
        /// next shot is allowed 0.075 s after OnFired.
        /// </summary>
        internal bool CanFire => phase == ReloadPhase.Loaded
                              && rounds > 0
                              && shotDelayTimer >= shootDelay;
        internal bool CanReload => phase == ReloadPhase.Open;
        internal float LoadedMultiplier => reload.GetMultiplier(loadedTier);

        internal ReloadParams reload = ReloadParams.Snipe;
        internal int magazineSize = 1;
        internal float shootDelay = 0.15f;
        // Scope charge carried into the next shot; decays while no scope is active.
        internal float carriedCharge;
        // Exponential decay rate of the carried charge while not scoped.
        private const float ChargeDecayPerSecond = 0.1f;

        /// <summary>
        /// While this is non-null, FixedUpdate leaves carriedCharge unchanged.
        /// </summary>
        internal SteadyAim activeScope;

        private CharacterBody body;
        private bool initialized;
        /// <summary>
        /// Set only for the first reload after initialization. It makes FixedUpdate load the round
        /// as soon as the bar reaches the Perfect tier.
        /// </summary>
        private bool autoPerfect;
        private float phaseTimer;
        private float shotDelayTimer;
        private float smoothedAttackSpeed = 1f;
        private float attackSpeedVelocity;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void Update()
        {
            if (!initialized)
            {
                return;
            }

            // Bar speed follows attack speed with a lag of attackSpeedSmoothTime, so a sudden buff
            // speeds up the bar gradually instead of all at once.
            smoothedAttackSpeed = Mathf.SmoothDamp(
                smoothedAttackSpeed,
                body.attackSpeed,
                ref attackSpeedVelocity,
                reload.attackSpeedSmoothTime);

            // The bar moves once per rendered frame, while phase timers and the auto-perfect check
            // run in FixedUpdate.
            if (phase == ReloadPhase.Open)
            {
                barTime = reload.Advance(Time.deltaTime, smoothedAttackSpeed, barTime);
            }
        }

        private void FixedUpdate()
        {
            if (!initialized)
            {
                // The cycle starts only on the instance with effective authority. On any other
                // instance, Update and FixedUpdate keep returning early.
                if (!body.hasEffectiveAuthority)
                {
                    return;
                }

                initialized = true;
                // Smoothing starts from the current value, so the first bar isn't slowed by the
                // default of 1. The first reload completes itself at Perfect.
                smoothedAttackSpeed = body.attackSpeed;
                BeginReload(autoOnPerfect: true);
            }

            float dt = Time.fixedDeltaTime;
            // This timer runs in attack-speed-scaled time and is reset by OnFired.
            shotDelayTimer += dt * body.attackSpeed;
            switch (phase)
            {
                case ReloadPhase.Opening:
                    phaseTimer -= dt;
                    if (phaseTimer <= 0f)
                    {
                        // The bar restarts from zero each time the chamber opens.
                        phase = ReloadPhase.Open;
                        barTime = 0f;
                        SniperSounds.PlayOpenChamber(gameObject);
                    }

                    break;

                case ReloadPhase.Open:
                    // ForceReload clears autoPerfect, so this triggers at most once per
                    // auto-perfect reload.
                    if (autoPerfect && reload.GetTier(barTime) == ReloadTier.Perfect)
                    {
                        ForceReload(ReloadTier.Perfect);
                    }

                    break;

                case ReloadPhase.Closing:
                    phaseTimer -= dt;
                    if (phaseTimer <= 0f)
                    {
                        phase = ReloadPhase.Loaded;
                    }

                    break;
            }

            // At a rate of 0.1 the carried charge halves in about 6.9 s while unscoped. A charge
            // of 1.0 becomes about 0.905 after one second.
            if (activeScope == null && carriedCharge > 0f)
            {
                carriedCharge *= Mathf.Exp(-ChargeDecayPerSecond * dt);
            }
        }

        internal ReloadTier SampleTier()
        {
            return reload.GetTier(barTime);
        }

        internal void ConfigurePrimary(int magazine, float delay, ReloadParams parameters)
        {
            // The change test uses the raw magazine argument, before it is clamped to at least 1.
            bool stanceChanged = magazineSize != magazine || shootDelay != delay || reload != parameters;

            magazineSize = Mathf.Max(1, magazine);
            shootDelay = delay;
            reload = parameters;
            // Before initialization the values are only stored, and the first reload uses them. A
            // change after initialization empties the magazine and reopens the chamber without
            // auto-perfect.
            if (!initialized || !stanceChanged)
            {
                return;
            }

            rounds = 0;
            BeginReload(autoOnPerfect: false);
        }

        /// <summary>
        /// Phase becomes Spent only when the last round is used, so larger magazines stay Loaded
        /// between shots. The reload itself waits for OnFireStateExited.
        /// </summary>
        internal void OnFired()
        {
            rounds = Mathf.Max(0, rounds - 1);
            shotDelayTimer = 0f;
            if (rounds <= 0)
            {
                phase = ReloadPhase.Spent;
            }
        }

        internal void OnFireStateExited()
        {
            if (phase == ReloadPhase.Spent)
            {
                BeginReload(autoOnPerfect: false);
            }
        }

        /// <summary>
        /// Reads barTime before anything resets it, so the flat delay depends on where the bar
        /// stopped. Closing lasts reloadEndDelay scaled by attack speed plus that delay, and then
        /// FixedUpdate sets Loaded.
        /// </summary>
        internal void CompleteReload(ReloadTier tier)
        {
            loadedTier = tier;
            autoPerfect = false;
            rounds = magazineSize;
            phaseTimer = reload.reloadEndDelay / body.attackSpeed + reload.GetFlatDelay(barTime, body.attackSpeed);
            phase = ReloadPhase.Closing;
        }

        /// <summary>
        /// Loads at once with no Closing delay and plays the load sound for the tier. The
        /// auto-perfect path uses this.
        /// </summary>
        internal void ForceReload(ReloadTier tier)
        {
            autoPerfect = false;
            loadedTier = tier;
            rounds = magazineSize;
            phase = ReloadPhase.Loaded;
            SniperSounds.PlayLoad(gameObject, tier);
        }

        /// <summary>
        /// Opening lasts reloadDelay divided by the current, unsmoothed attack speed. For example,
        /// a delay of 0.5 s at attack speed 2 gives 0.25 s.
        /// </summary>
        private void BeginReload(bool autoOnPerfect)
        {
            autoPerfect = autoOnPerfect;
            phaseTimer = reload.reloadDelay / body.attackSpeed;
            phase = ReloadPhase.Opening;
        }
    }

    // Spore Cloud: a server-side zone at the shot point that swells with charge and pulses every 0.35 s, healing allies inside it
    // and dealing slowing damage to enemies. It shows the Captain healing ward's indicator sphere, swelled to the charged radius.
    // Only the server object heals and damages; the spawned effect is visual only.
    public class SporeCloud : MonoBehaviour
    {
        private const float TickInterval = 0.35f;
        private const float MinRadius = 3f;

        private GameObject attacker;
        private TeamIndex team;
        private float damageMult;
        private bool crit;
        private float duration;
        private float maxRadius;
        private float elapsed;
        private Transform visual;
        /// <summary>
        /// Time each target has built up toward its next pulse. Entries stay after a target leaves,
        /// so its partial progress carries over if it comes back.
        /// </summary>
        private readonly Dictionary<HealthComponent, float> timers = new Dictionary<HealthComponent, float>();

        /// <summary>
        /// Both prefabs are set once by LoadVisual and shared by every cloud.
        /// </summary>
        private static GameObject indicatorPrefab;
        private static GameObject effectPrefab;

        /// <summary>
        /// Looks for a direct child named Indicator first, then for any descendant with that name,
        /// including inactive ones. If none is found, no prefab is built, and Spawn then creates no
        /// visual at all.
        /// </summary>
        internal static void LoadVisual()
        {
            GameObject orb = GameAssets.Load<GameObject>(GameAssets.CaptainHealingWard);
            Transform indicator = null;
            if (orb)
            {
                indicator = orb.transform.Find("Indicator");
                if (!indicator)
                {
                    foreach (Transform child in orb.GetComponentsInChildren<Transform>(true))
                    {
                        if (child.name == "Indicator")
                        {
                            indicator = child;
                            break;
                        }
                    }
                }
            }

            indicatorPrefab = indicator ? indicator.gameObject : null;
            if (!indicatorPrefab)
            {
                SniperRevivedPlugin.Log.LogError("Spore cloud indicator failed to load");
                return;
            }

            effectPrefab = BuildEffectPrefab(indicatorPrefab);
            if (effectPrefab)
            {
                R2API.ContentAddition.AddEffect(effectPrefab);
            }
        }

        internal static void Spawn(Vector3 position, CharacterBody attacker, float damageCoefficient, float reloadBoost, float chargeBoost, bool crit)
        {
            if (!UnityEngine.Networking.NetworkServer.active)
            {
                return;
            }

            // Charge grows the cloud along a square root. chargeBoost 0 gives scale 1, a 10 s
            // cloud of radius 10; chargeBoost 3 gives scale 2, 30 s and radius 20. Negative boosts
            // count as 0.
            float chargeScale = Mathf.Sqrt(1f + Mathf.Max(0f, chargeBoost));
            float duration = 10f * (2f * chargeScale - 1f);
            float radius = 10f * chargeScale;

            GameObject host = new GameObject("SniperRevivedSporeCloud");
            host.transform.position = position;
            SporeCloud cloud = host.AddComponent<SporeCloud>();
            cloud.attacker = attacker ? attacker.gameObject : null;
            cloud.team = attacker && attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.None;
            // The same scale also multiplies pulse strength, together with the damage coefficient
            // and the reload boost.
            cloud.damageMult = chargeScale * damageCoefficient * reloadBoost;
            cloud.crit = crit;
            cloud.duration = duration;
            cloud.maxRadius = radius;

            if (effectPrefab)
            {
                // Radius and duration travel in scale and genericFloat so each client's driver can
                // grow its own copy. The final true sends the effect to clients.
                EffectData data = new EffectData { origin = position, scale = radius, genericFloat = duration };
                EffectManager.SpawnEffect(effectPrefab, data, true);
            }
            else
            {
                // When there is no effect prefab, this component grows a local child visual
                // itself, and it is seen only where the server runs.
                cloud.visual = CreateVisual(host.transform);
                if (cloud.visual)
                {
                    cloud.visual.localScale = Vector3.one * MinRadius;
                }
            }
        }

        private void FixedUpdate()
        {
            elapsed += Time.fixedDeltaTime;
            // The lifetime check comes first, so no pulse lands on the step in which the cloud
            // expires.
            if (elapsed >= duration)
            {
                Destroy(gameObject);
                return;
            }

            // The radius grows from 3 to maxRadius over the first two thirds of the lifetime, then
            // holds. For a 10 s cloud of radius 10, it is 8.25 at 5 s and full from about 6.7 s.
            float radius = Mathf.Lerp(MinRadius, maxRadius, Mathf.Clamp01(elapsed * 1.5f / duration));
            if (visual)
            {
                visual.localScale = Vector3.one * radius;
            }

            // A HashSet, so a body with several hurtbox colliders is pulsed only once per step.
            // Allies are kept for healing; other bodies are kept only when the friendly-fire rules
            // let a splash hit proceed.
            HashSet<HealthComponent> overlapping = new HashSet<HealthComponent>();
            foreach (Collider collider in Physics.OverlapSphere(transform.position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                if (health && health.alive && health.body && health.body.teamComponent)
                {
                    if (health.body.teamComponent.teamIndex == team || FriendlyFireManager.ShouldSplashHitProceed(health, team))
                    {
                        overlapping.Add(health);
                    }
                }
            }

            float dt = Time.fixedDeltaTime;
            foreach (HealthComponent health in overlapping)
            {
                timers.TryGetValue(health, out float t);
                t += dt;
                // A loop, so a long step still gives every pulse that is due, and the remainder
                // carries over. For example, 0.30 s plus a 0.02 s step makes 0.32 and no pulse;
                // another 0.04 s makes 0.36, one pulse, with 0.01 left.
                while (t >= TickInterval)
                {
                    t -= TickInterval;
                    Pulse(health);
                }

                timers[health] = t;
            }
        }

        private void Pulse(HealthComponent health)
        {
            CharacterBody target = health.body;
            if (!target || !target.teamComponent)
            {
                return;
            }

            if (target.teamComponent.teamIndex == team)
            {
                // Each pulse heals 0.0525% of combined max health times damageMult. With
                // fullCombinedHealth 1000 and damageMult 2, a pulse heals 1.05.
                float heal = TickInterval * health.fullCombinedHealth * 0.15f * damageMult / 100f;
                // On a crit, critHeal is raised to 100 only around this Heal call and then
                // restored, so the body keeps its own value afterwards.
                float previousCritHeal = target.critHeal;
                if (crit)
                {
                    target.critHeal = 100f;
                }

                health.Heal(heal, default, true);
                target.critHeal = previousCritHeal;
                return;
            }

            // Damage needs a live attacker body for its damage stat. If the attacker is gone,
            // enemies take nothing while allies are still healed.
            CharacterBody attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (!attackerBody)
            {
                return;
            }

            // Each pulse deals 0.035 × damageMult of the attacker's damage and slows on hit. For
            // example, damage 12 with damageMult 2 gives 0.84.
            DamageInfo info = new DamageInfo
            {
                attacker = attacker,
                crit = crit,
                damage = attackerBody.damage * damageMult * TickInterval * 0.1f,
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageType.SlowOnHit,
                force = Vector3.zero,
                position = target.corePosition,
            };
            info.procChainMask = default;
            info.procCoefficient = 0.2f;

            // Calling OnHitEnemy and OnHitAll after TakeDamage lets on-hit effects run, at the low
            // proc coefficient of 0.2.
            health.TakeDamage(info);
            GlobalEventManager.instance.OnHitEnemy(info, target.gameObject);
            GlobalEventManager.instance.OnHitAll(info, target.gameObject);
        }

        private static Transform CreateVisual(Transform parent)
        {
            if (!indicatorPrefab)
            {
                return null;
            }

            // The prefab is deactivated during Instantiate so the copy starts inactive and its
            // components don't wake before PrepareVisualInstance disables them. The prefab's own
            // active state is then restored.
            bool wasActive = indicatorPrefab.activeSelf;
            indicatorPrefab.SetActive(false);
            GameObject cloud = Object.Instantiate(indicatorPrefab, parent);
            indicatorPrefab.SetActive(wasActive);

            cloud.name = "Cloud";
            PrepareVisualInstance(cloud);
            // Particles are enabled and started after the behaviours are disabled, before the copy
            // is activated.
            foreach (ParticleSystem particle in cloud.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.EmissionModule emission = particle.emission;
                emission.enabled = true;
                particle.Play(true);
            }

            cloud.SetActive(true);
            return cloud.transform;
        }

        /// <summary>
        /// Removes the ring, turns the sphere on, and strips colliders and behaviours, so the copy
        /// neither collides nor runs any of the source object's scripts. Destroy takes effect at
        /// the end of the frame.
        /// </summary>
        private static void PrepareVisualInstance(GameObject cloud)
        {
            Transform ring = cloud.transform.Find("IndicatorRing");
            if (ring)
            {
                Destroy(ring.gameObject);
            }

            Transform sphere = cloud.transform.Find("IndicatorSphere");
            if (sphere)
            {
                sphere.gameObject.SetActive(true);
            }

            foreach (Collider collider in cloud.GetComponentsInChildren<Collider>(true))
            {
                Destroy(collider);
            }

            foreach (MonoBehaviour behaviour in cloud.GetComponentsInChildren<MonoBehaviour>(true))
            {
                behaviour.enabled = false;
            }
        }

        /// <summary>
        /// Builds a standalone effect prefab that stays inactive and survives scene loads.
        /// EffectComponent lets EffectManager spawn it with its data, SporeCloudEffectDriver grows
        /// it, and DestroyOnTimer is set to 30 s.
        /// </summary>
        private static GameObject BuildEffectPrefab(GameObject source)
        {
            bool wasActive = source.activeSelf;
            source.SetActive(false);
            GameObject effect = Object.Instantiate(source);
            source.SetActive(wasActive);

            effect.name = "SniperRevivedSporeCloudEffect";
            effect.SetActive(false);
            PrepareVisualInstance(effect);

            effect.AddComponent<EffectComponent>();
            VFXAttributes attributes = effect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Medium;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            DestroyOnTimer destroy = effect.AddComponent<DestroyOnTimer>();
            destroy.duration = 30f;

            effect.AddComponent<SporeCloudEffectDriver>();

            Object.DontDestroyOnLoad(effect);
            return effect;
        }
    }

    // Drives a spawned spore-cloud effect's swell locally on each client from the data the server put on it—duration in genericFloat, max radius in scale.
    public class SporeCloudEffectDriver : MonoBehaviour
    {
        private const float MinRadius = 3f;

        private float age;
        private float duration = 10f;
        private float maxRadius = 10f;

        private void Start()
        {
            EffectComponent component = GetComponent<EffectComponent>();
            if (component && component.effectData != null)
            {
                // Clamped so the division in Update stays finite and the sphere never ends smaller
                // than its 3-unit start. Without effect data, the 10 s, radius-10 defaults apply.
                duration = Mathf.Max(0.1f, component.effectData.genericFloat);
                maxRadius = Mathf.Max(MinRadius, component.effectData.scale);
            }

            transform.localScale = Vector3.one * MinRadius;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Uses the same curve as SporeCloud.FixedUpdate, so client visuals match the server's
            // pulse radius, but runs on frame time rather than fixed steps.
            float radius = Mathf.Lerp(MinRadius, maxRadius, Mathf.Clamp01(age * 1.5f / duration));
            transform.localScale = Vector3.one * radius;
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }

}
