/*
 * The decoy body's death state. It spawns the explosion effect scaled to the 12 m radius, and the
 * server fires a stun blast of 5 times the decoy's damage stat. The model is then destroyed on
 * every instance, while the body object is destroyed only on the server.
 */
using EntityStates;
using RoR2;
using SniperRevived.Assets;
using UnityEngine;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    // The decoy's death: it explodes, stunning and damaging enemies around it, and its body and model go.
    public class DecoyDeath : BaseState
    {
        private const float DamageCoefficient = 5f;
        private const float Radius = 12f;

        /// <summary>
        /// LoadEffects must run before a decoy dies; otherwise the explosion effect is skipped
        /// while the blast still happens.
        /// </summary>
        private static GameObject explosionPrefab;

        internal static void LoadEffects()
        {
            explosionPrefab = GameAssets.Load<GameObject>(GameAssets.DecoyExplosion);
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Without a body, the blast centres on the object's transform instead.
            Vector3 position = characterBody ? characterBody.corePosition : transform.position;
            if (explosionPrefab)
            {
                EffectManager.SpawnEffect(explosionPrefab, new EffectData { origin = position, scale = Radius }, true);
            }

            if (NetworkServer.active)
                AreaBlast.Fire(gameObject, position, damageStat * DamageCoefficient, Radius, RollCrit(), DamageType.Stun1s);

            Transform model = GetModelTransform();
            if (model)
                UnityEngine.Object.Destroy(model.gameObject);
            if (NetworkServer.active)
                UnityEngine.Object.Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority lets no other state cut this one off.
            return InterruptPriority.Death;
        }
    }
}
