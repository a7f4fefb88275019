/*
 * Runs the sniper's charged rifle shot as an entity state. The authority reads the selected ammo
 * and takes the scope's charge, then serializes those values so every peer starts the same volley.
 * A single fire path builds one hitscan BulletAttack whose damage, radius, stopper mask and hit
 * callback depend on the ammo. Burst adds further shots on the fixedAge clock. Explosive, Plasma,
 * Shock and Spore act inside hit callbacks, while FMJ attaches FmjRicochet, which copies a stopped
 * bullet, mirrors it off the surface and refires it a few physics frames later. LoadEffects must
 * run before any shot so the static prefabs are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Networking;
using RoR2.Orbs;
using RoR2.Projectile;
using SniperRevived.Assets;
using SniperRevived.Audio;
using SniperRevived.Components;
using SniperRevived.Content;
using SniperRevived.Orbs;
using SniperRevived.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    // Per-ammo behavior applied inside the same fire path. Tracer and
    // impact choices are per-bullet overrides on the BulletAttack.
    public class FireSnipe : BaseSkillState
    {
        /// <summary>
        /// Seconds before attack speed; at attack speed 1.5 it becomes 0.1s, and Burst multiplies
        /// the result by 4.
        /// </summary>
        private const float BaseDuration = 0.15f;
        /// <summary>
        /// Extra seconds the character keeps aiming after the state's own duration.
        /// </summary>
        private const float AimLinger = 5f;
        private const string Muzzle = "MuzzleRailgun";

        /// <summary>
        /// Public tuning values are written in OnSerialize, so values set before entry arrive
        /// unchanged on other peers.
        /// </summary>
        public float reloadBoost = 1f;
        public float damageCoefficient = 6f;
        public float recoilStrength = 6f;
        public float bulletForce = 200f;
        public float airborneForce = 500f;

        internal static GameObject tracerPrefab;
        internal static GameObject hitEffectPrefab;
        internal static GameObject explosionPrefab;

        /// <summary>
        /// Set on the authority in OnEnter and on other peers in OnDeserialize.
        /// </summary>
        private AmmoKind ammo;
        /// <summary>
        /// chargeBoost scales damage, recoil, Burst shot count, blast radius, burn duration and
        /// shock stacks; chargeFraction is only passed to the sounds.
        /// </summary>
        private float chargeBoost;
        private float chargeFraction;
        private float duration;
        /// <summary>
        /// Counts shots including the first; FixedUpdate compares it to shotsToFire.
        /// </summary>
        private int shotsFired;
        private int shotsToFire = 1;
        private float fireInterval;
        /// <summary>
        /// Burst recoil multiplier, cubed before each later shot.
        /// </summary>
        private float recoilCarry = 1f;
        private float animRate = 1f;
        private bool chargeIncreasesRecoil = true;
        /// <summary>
        /// Together these make TryStartVolley run its body once, after OnEnter has run and the shot
        /// values are known.
        /// </summary>
        private bool replicated;
        private bool entered;
        private bool started;
        private SniperController controller;

        public override void OnEnter()
        {
            base.OnEnter();

            entered = true;
            controller = GetComponent<SniperController>();

            if (isAuthority)
            {
                // Only the authority picks the ammo; other peers receive it in OnDeserialize.
                ammo = AmmoSkillDef.Selected(characterBody);

                // The shot consumes the scope's charge.
                if (controller && controller.activeScope != null)
                {
                    // Without a controller or active scope, both charge values stay at zero and
                    // the shot is uncharged.
                    controller.activeScope.TryConsumeCharge(out chargeBoost, out chargeFraction);
                }

                // The authority produced the values itself, so it does not wait for
                // deserialization.
                replicated = true;
            }

            // The ammo type and charge ride the serialized state fields, and
            // OnDeserialize can run before or after OnEnter; the volley
            // starts once both are in hand.
            TryStartVolley();
        }

        private void TryStartVolley()
        {
            // Returns until both OnEnter and the values have arrived, and after the volley has
            // begun.
            if (started || !entered || !replicated)
            {
                return;
            }

            started = true;

            // An airborne shot gets an upward push.
            if (characterMotor && !characterMotor.isGrounded)
            {
                characterMotor.ApplyForce(Vector3.up * airborneForce, false, false);
            }

            BeginVolley();
            // The first shot fires at once; Burst's remaining shots come from FixedUpdate.
            FireShot();
        }

        private void BeginVolley()
        {
            // Non-Burst shots use one interval equal to the whole duration.
            duration = BaseDuration / attackSpeedStat;
            shotsToFire = 1;
            fireInterval = duration;
            recoilCarry = 1f;
            animRate = 1f;
            chargeIncreasesRecoil = true;

            // Burst: quadruple duration, three shots scaled up by charge,
            // spread over the first three quarters of the duration.
            if (ammo != AmmoKind.Burst)
            {
                return;
            }

            duration *= 4f;
            // With chargeBoost 0 this gives 3 shots, with 0.5 it gives (int)4.5 = 4, and with 1 it
            // gives 6; Max keeps at least one shot.
            shotsToFire = Mathf.Max(1, (int)(3f * (1f + chargeBoost)));
            // At attack speed 1, duration is 0.6 and 3 shots give 0.6 * 0.75 / 4 = 0.1125, so
            // shots land at fixedAge 0, 0.1125 and 0.225.
            fireInterval = duration * 0.75f / (shotsToFire + 1);
            recoilCarry = 0.75f;
            // The per-shot animation is played with the duration times the shot count.
            animRate = shotsToFire;
            chargeIncreasesRecoil = false;
        }

        private void FireShot()
        {
            // Incremented before firing so the FixedUpdate schedule counts this shot.
            shotsFired++;

            Ray aimRay = GetAimRay();
            StartAimMode(aimRay, duration + AimLinger, true);

            if (isAuthority)
            {
                // Only the authority fires the bullet and adds recoil; animation and sound play on
                // every peer.
                FireBullet(aimRay);

                // Charge raises the kick; Burst carries recoil across shots.
                float chargeRecoilMult = chargeIncreasesRecoil ? (1f + 0.5f * chargeBoost) : 1f;
                // For Burst the first shot uses 0.5 * 0.75 = 0.375, and the second, after the
                // carry is cubed to 0.421875, about 0.211.
                float carryMult = ammo == AmmoKind.Burst ? 0.5f * recoilCarry : 1f;
                float recoil = recoilStrength * carryMult * chargeRecoilMult;
                // With recoilStrength 6 and chargeBoost 1 on a non-Burst shot, recoil is 9, giving
                // a vertical kick between -9 and -27 and a horizontal one between -1.8 and 1.8.
                AddRecoil(-1f * recoil, -3f * recoil, -0.2f * recoil, 0.2f * recoil);
            }

            PlayAnimation("Gesture, Additive", "Shoot", "rateReload", duration * animRate, 0f);

            if (ammo == AmmoKind.Burst)
            {
                // The last flag is true on the final shot of the volley.
                SniperSounds.PlayBurst(gameObject, chargeFraction, shotsFired >= shotsToFire);
                return;
            }

            if (ammo == AmmoKind.Plasma || ammo == AmmoKind.Shock)
            {
                SniperSounds.PlayPlasma(gameObject, chargeFraction);
                return;
            }

            SniperSounds.PlayFire(gameObject, chargeFraction);
        }

        private void FireBullet(Ray aimRay)
        {
            bool isCrit = RollCrit();

            // Base damage; each ammo branch below scales or replaces it.
            float damage = damageStat * damageCoefficient * reloadBoost;
            float radius = 0.2f;
            float procCoefficient = 1f;
            // World geometry always stops the trace; most ammo also stop at the first hurtbox,
            // while FMJ keeps only the world layer.
            int stopperMask = LayerIndex.world.mask;

            // Per-ammo damage overrides as fractions of
            // damageStat * coefficient * reloadBoost.
            if (ammo == AmmoKind.Explosive)
            {
                // At chargeBoost 1 this is 0.2 * 1.8 = 0.36 of base, and the blast later deals
                // three times that, 1.08.
                damage *= 0.2f * (1f + chargeBoost * 0.8f);
                radius = 0.5f;
                stopperMask |= LayerIndex.entityPrecise.mask;
            }
            else if (ammo == AmmoKind.Burst)
            {
                // Each Burst shot does 0.4 of base; charge adds shots instead of damage.
                damage *= 0.4f;
                radius = 0.5f;
                stopperMask |= LayerIndex.entityPrecise.mask;
            }
            else if (ammo == AmmoKind.Plasma)
            {
                // At chargeBoost 0 the scale is 1 and damage is base / 13; at 3 the scale is 3 and
                // damage is base * 4 / 13 / 3, so charge spreads damage over a longer burn.
                damage *= (1f / 13f) * (1f + chargeBoost) / PlasmaDurationScale(chargeBoost);
                radius = 0.5f;
                procCoefficient = 0.5f;
                stopperMask |= LayerIndex.entityPrecise.mask;
                // The Plasma bullet pushes nothing.
                bulletForce = 0f;
            }
            else if (ammo == AmmoKind.Shock)
            {
                // Charge is added to reloadBoost instead of multiplying it: reload 1 and charge
                // 0.5 give 0.2 * 1.5 = 0.3 of damageStat * damageCoefficient.
                damage = damageStat * damageCoefficient * 0.2f * (reloadBoost + chargeBoost);
                radius = 0.1f;
                stopperMask |= LayerIndex.entityPrecise.mask;
            }
            else if (ammo == AmmoKind.Spore)
            {
                // Charge grows damage by its square root: charge 1 gives 0.2 * reloadBoost * 2;
                // negative charge is clamped to zero.
                damage = damageStat * damageCoefficient * 0.2f * reloadBoost * (1f + Mathf.Sqrt(Mathf.Max(0f, chargeBoost)));
                radius = 0.5f;
                stopperMask |= LayerIndex.entityPrecise.mask;
            }
            else
            {
                // FMJ: direct damage is boosted by the charge and, on a
                // crit, by a further twentieth of it.
                damage *= 1f + chargeBoost;
                if (isCrit)
                {
                    // At chargeBoost 1 a crit shot is 2 * 1.05 = 2.1 times base before any crit
                    // multiplier applied elsewhere.
                    damage *= 1f + chargeBoost / 20f;
                }
            }

            // One pellet with no spread or falloff, traced up to 1000 units.
            BulletAttack attack = new BulletAttack
            {
                owner = gameObject,
                weapon = gameObject,
                origin = aimRay.origin,
                aimVector = aimRay.direction,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = damage,
                force = bulletForce,
                isCrit = isCrit,
                procCoefficient = procCoefficient,
                radius = radius,
                maxDistance = 1000f,
                smartCollision = true,
                falloffModel = BulletAttack.FalloffModel.None,
                hitMask = LayerIndex.entityPrecise.mask | LayerIndex.world.mask,
                stopperMask = stopperMask,
                muzzleName = Muzzle,
                // Plasma and Shock swap the tracer; Shock also swaps the
                // impact effect.
                tracerEffectPrefab = ammo == AmmoKind.Plasma && PlasmaEffects.TracerPrefab
                    ? PlasmaEffects.TracerPrefab
                    : ammo == AmmoKind.Shock && ShockEffects.TracerPrefab
                        ? ShockEffects.TracerPrefab
                        : tracerPrefab,
                hitEffectPrefab = ammo == AmmoKind.Shock && ShockEffects.ImpactPrefab
                    ? ShockEffects.ImpactPrefab
                    : hitEffectPrefab,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                damageColorIndex = DamageColorIndex.Default,
            };

            if (ammo == AmmoKind.Explosive)
            {
                // The blast radius is 8 with no charge and 16 at chargeBoost 1.
                float blastRadius = 8f * (1f + chargeBoost);

                attack.hitCallback = (BulletAttack atk, ref BulletAttack.BulletHit hit) =>
                {
                    // The default callback runs first so the bullet's own hit lands; the explosion
                    // follows on any collider hit, world or character, and the trace result is
                    // passed through unchanged.
                    bool continueTrace = BulletAttack.defaultHitCallback(atk, ref hit);

                    if (hit.collider)
                    {
                        Explode(atk, hit.point, hit.direction, blastRadius);
                    }

                    return continueTrace;
                };
            }
            else if (ammo == AmmoKind.Standard)
            {
                FmjRicochet.Attach(attack);
            }
            else if (ammo == AmmoKind.Plasma)
            {
                // Ten seconds at no charge, thirty at chargeBoost 3.
                float burnDuration = 10f * PlasmaDurationScale(chargeBoost);

                attack.hitCallback = (BulletAttack atk, ref BulletAttack.BulletHit hit) =>
                {
                    bool continueTrace = BulletAttack.defaultHitCallback(atk, ref hit);
                    HurtBox hurtBox = hit.hitHurtBox;
                    HealthComponent healthComponent = hurtBox ? hurtBox.healthComponent : null;
                    CharacterBody body = healthComponent ? healthComponent.body : null;

                    // The burn debuff is applied only where the server is active; the visual
                    // spawns wherever the callback runs.
                    if (body && FriendlyFireManager.ShouldDirectHitProceed(healthComponent, TeamComponent.GetObjectTeam(atk.owner)))
                    {
                        if (NetworkServer.active)
                        {
                            PlasmaBurn.Apply(body, atk.owner, atk.damage, atk.procCoefficient, atk.isCrit, burnDuration);
                        }

                        PlasmaEffects.SpawnBurn(hurtBox, hit.point, hit.surfaceNormal, burnDuration);
                    }

                    return continueTrace;
                };
            }
            else if (ammo == AmmoKind.Shock)
            {
                // Charge adds a stack per 0.33 of boost.
                int stacks = 1 + Mathf.RoundToInt(chargeBoost / 0.33f);

                // Stack count: chargeBoost 0 gives 1, 0.5 gives 1 + round(1.515) = 3, and 1 gives
                // 1 + round(3.03) = 4.
                attack.hitCallback = (BulletAttack atk, ref BulletAttack.BulletHit hit) =>
                {
                    bool continueTrace = BulletAttack.defaultHitCallback(atk, ref hit);
                    HurtBox hurtBox = hit.hitHurtBox;
                    HealthComponent healthComponent = hurtBox ? hurtBox.healthComponent : null;
                    CharacterBody body = healthComponent ? healthComponent.body : null;

                    // Shock applies only on the server and only to targets the seeking
                    // friendly-fire check allows.
                    if (body && NetworkServer.active && FriendlyFireManager.ShouldSeekingProceed(healthComponent, TeamComponent.GetObjectTeam(atk.owner)))
                    {
                        // A target already shocked gets a chaining orb;
                        // otherwise the stacks are applied.
                        if (body.GetBuffCount(SniperBuffs.shock) > 0)
                        {
                            // Each orb gets a fresh hitEnemies set, and the stack count becomes
                            // its threshold.
                            OrbManager.instance.AddOrb(new ShockOrb
                            {
                                origin = hit.point,
                                target = hurtBox,
                                damage = atk.damage,
                                procCoefficient = atk.procCoefficient,
                                threshold = stacks,
                                crit = atk.isCrit,
                                attacker = atk.owner,
                                attackerTeam = TeamComponent.GetObjectTeam(atk.owner),
                                hitEnemies = new HashSet<HealthComponent>(),
                            });
                        }
                        else
                        {
                            // Stacks are added one buff at a time.
                            for (int i = 0; i < stacks; i++)
                            {
                                body.AddBuff(SniperBuffs.shock);
                            }
                        }
                    }

                    return continueTrace;
                };
            }
            else if (ammo == AmmoKind.Spore)
            {
                attack.hitCallback = SporeHitCallback;
            }

            // Fires the single configured bullet with whichever callback was attached.
            attack.Fire();
        }

        private bool SporeHitCallback(BulletAttack attack, ref BulletAttack.BulletHit hit)
        {
            bool continueTrace = BulletAttack.defaultHitCallback(attack, ref hit);

            if (hit.collider)
            {
                // The cloud receives the owner's body and the raw coefficients, not the bullet's
                // computed damage.
                SporeCloud.Spawn(hit.point, attack.owner ? attack.owner.GetComponent<CharacterBody>() : null, damageCoefficient, reloadBoost, chargeBoost, attack.isCrit);
            }

            return continueTrace;
        }

        private static float PlasmaDurationScale(float boost)
        {
            // Gives 1 at boost 0 and 3 at boost 3, growing with the square root; negative boost is
            // treated as 0.
            return 2f * Mathf.Sqrt(1f + Mathf.Max(0f, boost)) - 1f;
        }

        // The area follow-up: a blast with the bullet's crit and damage
        // type at half its proc coefficient.
        private static void Explode(BulletAttack attack, Vector3 point, Vector3 direction, float radius)
        {
            // The visual is optional; the blast fires even without it.
            if (explosionPrefab)
            {
                EffectManager.SpawnEffect(explosionPrefab, new EffectData
                {
                    origin = point,
                    scale = radius,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                }, true);
            }

            // Without an owner team the blast uses TeamIndex.None.
            TeamIndex blastTeam = TeamIndex.None;
            TeamComponent ownerTeam = attack.owner ? attack.owner.GetComponent<TeamComponent>() : null;
            if (ownerTeam)
            {
                blastTeam = ownerTeam.teamIndex;
            }

            new BlastAttack
            {
                attacker = attack.owner,
                attackerFiltering = AttackerFiltering.Default,
                baseDamage = attack.damage * 3f,
                baseForce = 1f,
                bonusForce = Vector3.zero,
                crit = attack.isCrit,
                damageColorIndex = DamageColorIndex.Default,
                damageType = attack.damageType,
                falloffModel = BlastAttack.FalloffModel.SweetSpot,
                losType = BlastAttack.LoSType.None,
                position = point,
                procChainMask = attack.procChainMask,
                procCoefficient = attack.procCoefficient * 0.5f,
                radius = radius,
                teamIndex = blastTeam,
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Burst shots follow the fixedAge clock up to the shot count;
            // the carried recoil fades across the volley.
            if (ammo == AmmoKind.Burst)
            {
                // The while loop fires every shot that is due, so a long frame can fire several at
                // once.
                while (shotsFired < shotsToFire && fixedAge / fireInterval >= shotsFired)
                {
                    // Cubing takes 0.75 to 0.421875 and then to about 0.075, so later Burst shots
                    // kick far less.
                    recoilCarry *= recoilCarry * recoilCarry;
                    FireShot();
                }
            }

            // Only the authority ends the state; other peers follow the state machine's sync.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (isAuthority && controller)
            {
                // Tells the controller the shot is over on the peer that owns the state.
                controller.OnFireStateExited();
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);

            // The write order must match OnDeserialize exactly; the ammo goes as one byte.
            writer.Write(reloadBoost);
            writer.Write(chargeBoost);
            writer.Write(chargeFraction);
            writer.Write(damageCoefficient);
            writer.Write(recoilStrength);
            writer.Write(bulletForce);
            writer.Write(airborneForce);
            writer.Write((byte)ammo);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);

            reloadBoost = reader.ReadSingle();
            chargeBoost = reader.ReadSingle();
            chargeFraction = reader.ReadSingle();
            damageCoefficient = reader.ReadSingle();
            recoilStrength = reader.ReadSingle();
            bulletForce = reader.ReadSingle();
            airborneForce = reader.ReadSingle();
            ammo = (AmmoKind)reader.ReadByte();

            // Covers the case where OnEnter ran first; if OnEnter comes later, its own call starts
            // the volley.
            replicated = true;
            TryStartVolley();
        }

        internal static void LoadEffects()
        {
            tracerPrefab = GameAssets.Load<GameObject>(GameAssets.TracerHuntressSnipe);
            hitEffectPrefab = GameAssets.Load<GameObject>(GameAssets.HitsparkCommando);
            explosionPrefab = GameAssets.Load<GameObject>(GameAssets.ExplosionVfx);

            // Builds the FMJ ricochet sound effect and the Plasma and Shock visuals used by the
            // fire path.
            FmjRicochet.CreateEffect();
            PlasmaEffects.Create();
            ShockEffects.Create();
        }
    }

    // FMJ's ricochet and its accompanying sound.
    internal static class FmjRicochet
    {
        /// <summary>
        /// Template for the ricochet sound effect, created at runtime by CreateEffect.
        /// </summary>
        private static GameObject effectPrefab;

        // A transient effect carrying only the ricochet sound.
        internal static void CreateEffect()
        {
            effectPrefab = new GameObject("SniperRevivedRicochet");
            effectPrefab.AddComponent<EffectComponent>();
            VFXAttributes vfx = effectPrefab.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Low;
            effectPrefab.AddComponent<RicochetSound>();

            // The template survives scene loads and is registered so EffectManager can spawn it.
            UnityEngine.Object.DontDestroyOnLoad(effectPrefab);
            ContentAddition.AddEffect(effectPrefab);
        }

        /// <summary>
        /// Holds how many bounces came before this bullet; each Attach creates a new one with the
        /// count it is given.
        /// </summary>
        private class Chain
        {
            public int count;
        }

        private class RicochetSound : MonoBehaviour
        {
            private void Start()
            {
                // The template is a live object and runs Start too; this keeps it from playing a
                // sound or destroying itself.
                if (gameObject == FmjRicochet.effectPrefab)
                {
                    return;
                }

                SniperSounds.PlayRicochet(gameObject);
                // Spawned copies play the ricochet sound and are removed after two seconds.
                UnityEngine.Object.Destroy(gameObject, 2f);
            }
        }

        // When the default callback ends the trace, the bullet may bounce,
        // rolling against the angle between the travel direction and the
        // surface normal. The first bounce also widens the bullet tenfold.
        internal static void Attach(BulletAttack bullet, int alreadyBounced = 0)
        {
            Chain chain = new Chain { count = alreadyBounced };

            bullet.hitCallback = (BulletAttack attack, ref BulletAttack.BulletHit hit) =>
            {
                bool continueTrace = BulletAttack.defaultHitCallback(attack, ref hit);

                // A bounce is tried only when the trace stops, which for FMJ means hitting the
                // world.
                if (!continueTrace)
                {
                    TryBounce(attack, hit, chain);
                }

                return continueTrace;
            };
        }

        private static void TryBounce(BulletAttack attack, BulletAttack.BulletHit hit, Chain chain)
        {
            if (!hit.collider)
            {
                return;
            }

            Vector3 direction = hit.direction;
            Vector3 normal = hit.surfaceNormal;

            // Dot product of travel direction and surface normal; it is negative when the bullet
            // meets the surface head-on.
            float dot = direction.x * normal.x + direction.y * normal.y + direction.z * normal.z;
            // acos / pi / 0.02 maps the angle onto 0 to 50: a head-on hit gives 50 and a grazing
            // hit about 25, so the bounce chance below runs from 50% to 75%.
            float angle = Mathf.Clamp(Mathf.Acos(Mathf.Clamp(dot, -1f, 1f)) / 0.02f / Mathf.PI, 0f, 100f);

            CharacterBody attackerBody = attack.owner ? attack.owner.GetComponent<CharacterBody>() : null;
            // The owner's master is passed so its luck applies to the roll.
            bool bounced = Util.CheckRoll(100f - angle, attackerBody ? attackerBody.master : null);

            if (!bounced)
            {
                return;
            }

            // Reflects the direction about the normal; a straight-down shot at a floor comes back
            // straight up.
            Vector3 mirrored = direction - 2f * dot * normal;
            // A near-zero reflected vector cannot be normalized, so no bounce is fired.
            if (mirrored.sqrMagnitude < 1e-6f)
            {
                return;
            }

            BulletAttack ricochet = Copy(attack);
            // Starts just off the surface along the new direction so the new trace does not begin
            // inside the collider.
            ricochet.origin = hit.point + mirrored.normalized * 0.05f;
            ricochet.aimVector = mirrored;

            if (chain.count == 0)
            {
                // Only the first bounce widens the bullet, for example a radius of 0.2 becomes 2.
                ricochet.radius *= 10f;
            }

            // A weak point hit carries over at 1.5X.
            if (hit.damageModifier == HurtBox.DamageModifier.SniperTarget)
            {
                ricochet.damage *= 1.5f;
            }

            // The copy gets its own callback with a higher count, so bounces chain until a roll
            // fails; it fires after hit.distance / 6 fixed frames plus one, so a 30-unit hit waits
            // 6 frames.
            Attach(ricochet, chain.count + 1);

            SniperRevivedPlugin.Instance.StartCoroutine(FireLater(ricochet, (uint)(hit.distance / 6f) + 1u));
        }

        // The bullet fires a few fixed frames later, attributed to a
        // throwaway weapon object at the bounce point.
        private static IEnumerator FireLater(BulletAttack bullet, uint frames)
        {
            // Waits the given number of physics steps before firing.
            for (uint i = 0; i < frames; i++)
            {
                yield return new WaitForFixedUpdate();
            }

            if (effectPrefab)
            {
                EffectManager.SpawnEffect(effectPrefab, new EffectData { origin = bullet.origin, start = bullet.origin }, true);
            }

            // A temporary object at the bounce point is set as the bullet's weapon and destroyed
            // right after Fire.
            GameObject marker = new GameObject("SniperRevivedRicochetMarker");
            marker.transform.position = bullet.origin;

            bullet.weapon = marker;
            bullet.Fire();

            UnityEngine.Object.Destroy(marker);
        }

        private static BulletAttack Copy(BulletAttack source)
        {
            // Copies every listed setting except hitCallback, which Attach sets on the copy
            // afterward.
            return new BulletAttack
            {
                owner = source.owner,
                weapon = source.weapon,
                origin = source.origin,
                aimVector = source.aimVector,
                minSpread = source.minSpread,
                maxSpread = source.maxSpread,
                bulletCount = source.bulletCount,
                damage = source.damage,
                force = source.force,
                isCrit = source.isCrit,
                procChainMask = source.procChainMask,
                procCoefficient = source.procCoefficient,
                radius = source.radius,
                maxDistance = source.maxDistance,
                smartCollision = source.smartCollision,
                falloffModel = source.falloffModel,
                hitMask = source.hitMask,
                stopperMask = source.stopperMask,
                muzzleName = source.muzzleName,
                tracerEffectPrefab = source.tracerEffectPrefab,
                hitEffectPrefab = source.hitEffectPrefab,
                queryTriggerInteraction = source.queryTriggerInteraction,
                damageColorIndex = source.damageColorIndex,
                damageType = source.damageType,
            };
        }
    }
}
