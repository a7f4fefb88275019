/*
 * On entry, the server summons a decoy at the Sniper's position and rotation and applies both
 * cloak buffs for 3 s. The authority leaves for the main state in the same call, so the state ends
 * as soon as it begins.
 */
using EntityStates;
using RoR2;
using SniperRevived.Content;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    // Leaves a decoy where the Sniper stands and cloaks the Sniper for a few seconds.
    public class DecoyActivation : BaseSkillState
    {
        private const float CloakDuration = 3f;

        public override void OnEnter()
        {
            base.OnEnter();

            Util.PlaySound("Play_bandit2_shift_enter", gameObject);
            if (NetworkServer.active)
            {
                SniperDecoy.Summon(characterBody, transform.position, transform.rotation);
                characterBody.AddTimedBuff(SniperDecoy.cloakBuff, CloakDuration);
                characterBody.AddTimedBuff(SniperDecoy.cloakSpeedBuff, CloakDuration);
            }

            if (isAuthority)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
