/*
 * The caller must set knifeObject before entry; without it the state exits to main at once.
 * Otherwise it plays a blink effect at the start and end points, and the authority moves the body
 * to the knife and clears its velocity. The server destroys the knife, and the authority hands on
 * to KnifeSlash.
 */
using EntityStates;
using RoR2;
using SniperRevived.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    // Teleports the Sniper to the thrown knife, removes the knife and hands on to the slash.
    public class KnifeBlink : BaseSkillState
    {
        public GameObject knifeObject;

        public override void OnEnter()
        {
            base.OnEnter();

            if (!knifeObject)
            {
                if (isAuthority)
                    outer.SetNextStateToMain();
                return;
            }

            // The two effects bracket the move. Only the authority has moved the body by the
            // second call, so only there does the second effect sit at the knife.
            Blink(characterBody.corePosition);
            Util.PlaySound("Play_huntress_shift_mini_blink", gameObject);

            if (isAuthority)
            {
                // Clearing velocity stops the Sniper carrying earlier momentum away from the
                // knife.
                if (characterMotor)
                    characterMotor.velocity = Vector3.zero;
                transform.position = knifeObject.transform.position;
            }

            Blink(characterBody.corePosition);

            if (NetworkServer.active)
                UnityEngine.Object.Destroy(knifeObject);

            if (isAuthority)
                outer.SetNextState(new KnifeSlash());
        }

        private static void Blink(Vector3 position)
        {
            if (KnifeProjectile.blinkEffect)
                EffectManager.SpawnEffect(KnifeProjectile.blinkEffect, new EffectData { origin = position }, true);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
