/*
 * Runs the knife throw as a short entity state. On entry it plays the throw gesture, finds the
 * knife, hand and rest bones, and passes the knife renderer to the skill's instance data.
 * FixedUpdate moves the knife bone into the hand once, throws at 58% of the duration, and lets the
 * authority end the state at full duration. The throw fires the projectile from the authority,
 * hides the mesh, returns the bone to rest and plays a sound on every peer, while OnExit returns
 * the bone if the state ends before the throw.
 */
using EntityStates;
using RoR2;
using RoR2.Networking;
using RoR2.Projectile;
using SniperRevived.Assets;
using SniperRevived.Components;
using SniperRevived.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    // Plays the throw animation, moves the knife bone into the hand,
    // fires the knife projectile along the aim ray at the throw beat and
    // returns the bone to its default position.
    public class KnifeThrow : BaseSkillState
    {
        /// <summary>
        /// At attack speed 1 the state lasts 0.35s and the throw comes at 0.35 * 0.58 = 0.203s.
        /// </summary>
        private const float BaseDuration = 0.35f;
        private const float ThrowFraction = 0.58f;

        private float duration;
        private float throwTime;
        private bool hasThrown;
        /// <summary>
        /// Ensures the knife bone is moved into the hand only once.
        /// </summary>
        private bool parented;

        private Transform knifeBone;
        private Transform handBone;
        private Transform knifeDefault;
        private SkinnedMeshRenderer knifeRenderer;

        public override void OnEnter()
        {
            base.OnEnter();

            duration = BaseDuration / attackSpeedStat;
            throwTime = duration * ThrowFraction;

            PlayAnimation("Gesture, Additive", "ThrowKnife", "rateThrowKnife", duration, 0f);

            handBone = FindModelChild("ThrowKnifeThrowPosition");
            knifeDefault = FindModelChild("ThrowKnifeDefaultPosition");
            knifeBone = FindModelChild("ThrowKnifeBone");

            // The skill's instance data keeps a reference to the knife
            // renderer.
            Transform renderTransform = FindModelChild("ThrowKnife");
            knifeRenderer = renderTransform
                ? renderTransform.GetComponent<SkinnedMeshRenderer>()
                : null;

            // If there is no activator slot or its data is another type, the renderer is not
            // stored.
            KnifeSkillDef.InstanceData data = activatorSkillSlot
                ? activatorSkillSlot.skillInstanceData as KnifeSkillDef.InstanceData
                : null;

            if (data != null)
            {
                data.knifeRenderer = knifeRenderer;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Move the knife into the hand bone once.
            if (!parented && knifeBone && handBone)
            {
                // Passing false keeps the bone's local transform, so it takes the hand's pose
                // instead of staying where it was in world space.
                knifeBone.SetParent(handBone, false);
                parented = true;
            }

            // The throw runs on every peer; Throw itself limits the projectile to the authority.
            if (!hasThrown && fixedAge >= throwTime)
            {
                Throw();
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // If the state is cut short before the throw, the knife goes back to its rest
            // position.
            if (!hasThrown && knifeBone && knifeDefault)
            {
                knifeBone.SetParent(knifeDefault, false);
            }

            base.OnExit();
        }

        private void Throw()
        {
            hasThrown = true;

            if (isAuthority && KnifeProjectile.projectilePrefab)
            {
                Ray aimRay = GetAimRay();

                // The knife deals damageStat with coefficient 1, and crit is rolled per throw.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = KnifeProjectile.projectilePrefab,
                    position = aimRay.origin,
                    rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                    owner = gameObject,
                    damage = damageStat,
                    force = 100f,
                    crit = RollCrit(),
                    damageColorIndex = DamageColorIndex.Default,
                });
            }

            // Hide the knife mesh once it is thrown.
            if (knifeRenderer)
            {
                // The mesh is hidden after the throw; this state does not re-enable it.
                knifeRenderer.enabled = false;
            }

            if (knifeBone && knifeDefault)
            {
                knifeBone.SetParent(knifeDefault, false);
            }

            // The throw sound plays on every peer that runs Throw.
            Util.PlaySound("Play_item_proc_dagger_spawn", gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
