// Stand-in of the game's API: RoR2.Util helpers.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject) =>
            string.IsNullOrEmpty(soundString) ? 0u : AkSoundEngine.PostEvent(soundString, gameObject);

        /// <summary>
        /// effectOriginMaster is ignored, so luck never shifts the roll as it does in the game.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null) =>
            percentChance > 0f && (percentChance >= 100f || Random.value * 100f < percentChance);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => QuaternionSafeLookRotation(forward, Vector3.up);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) =>
            forward.sqrMagnitude > 1e-12f ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;

        public static bool HasEffectiveAuthority(NetworkIdentity networkIdentity) => true;
    }
}
