using RoR2;
using UnityEngine;

namespace SniperRevived.States
{
    // The blast around a point that the Backflip, the decoy's death and the knife slash deal: the attacker's team is
    // spared and there is no falloff.
    internal static class AreaBlast
    {
        internal static void Fire(GameObject attacker, Vector3 position, float damage, float radius, bool crit, DamageType damageType)
        {
            new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                attackerFiltering = AttackerFiltering.Default,
                baseDamage = damage,
                baseForce = 0f,
                bonusForce = Vector3.zero,
                crit = crit,
                damageColorIndex = DamageColorIndex.Default,
                damageType = damageType,
                falloffModel = BlastAttack.FalloffModel.None,
                losType = BlastAttack.LoSType.None,
                position = position,
                procCoefficient = 1f,
                radius = radius,
                teamIndex = TeamComponent.GetObjectTeam(attacker),
            }.Fire();
        }
    }
}
