/*
 * Plays a reload gesture whose length scales with attack speed, moves the railgun bone under the
 * left hand until exit, and pushes an airborne body upward. The authority ends it after the scaled
 * duration. Tier and base duration are written into the state's network data, so every copy plays
 * the same load sound and timing.
 */
using EntityStates;
using RoR2;
using SniperRevived.Audio;
using SniperRevived.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    public class ReloadSnipe : BaseSkillState
    {
        public float baseDuration = 0.25f;
        public float airborneForce = 600f;
        public ReloadTier tier;

        private float duration;
        private Transform gun;

        public override void OnEnter()
        {
            base.OnEnter();

            // Example: 0.25 s at attack speed 1.25 lasts 0.2 s.
            duration = baseDuration / attackSpeedStat;
            PlayAnimation("Gesture, Additive", "Reload", "rateReload", duration);

            SniperSounds.PlayLoad(gameObject, tier);

            // Parent the weapon model to the off-hand for the duration of the reload.
            gun = FindModelChild("RailgunBone");
            Transform leftWeapon = FindModelChild("LeftWeapon");
            // SetParent keeps the world position, so the gun does not jump at the swap; if either
            // transform is missing, the gun stays put.
            if (gun && leftWeapon)
                gun.SetParent(leftWeapon, true);

            // Airborne reloads get a small upward push.
            if (airborneForce > 0f && characterMotor && !characterMotor.isGrounded)
                characterMotor.ApplyForce(Vector3.up * airborneForce);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            Transform defaultPos = FindModelChild("RailgunDefaultPosition");
            // Restores the gun under its default anchor and resets its local pose, undoing the
            // world-space offset kept by the earlier reparent.
            if (gun && defaultPos)
            {
                gun.SetParent(defaultPos, true);
                gun.localPosition = Vector3.zero;
                gun.localRotation = Quaternion.identity;
                gun.localScale = Vector3.one;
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
            // The tier is decided authoritatively at press time; clients must agree on it.
            writer.Write((byte)tier);
            writer.Write(baseDuration);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            // Reads in the same order and sizes as OnSerialize writes: one byte, then a float.
            tier = (ReloadTier)reader.ReadByte();
            baseDuration = reader.ReadSingle();
        }
    }
}
