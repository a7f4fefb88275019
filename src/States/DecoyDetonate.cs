/*
 * On entry, the server asks SniperDecoy to detonate the decoy belonging to this body's master. The
 * authority returns to the main state at once.
 */
using EntityStates;
using SniperRevived.Content;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    // Detonates the Sniper's decoy; its death state does the explosion.
    public class DecoyDetonate : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();

            if (NetworkServer.active)
                SniperDecoy.Detonate(characterBody.master);

            if (isAuthority)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
