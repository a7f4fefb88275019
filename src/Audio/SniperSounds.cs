/*
 * Plays the Sniper's sounds through Wwise events, and falls back to stock game sounds by name when
 * the custom bank isn't loaded or an event fails to post. Every play goes through Post, which
 * pushes the two config volumes as global RTPCs the first time it runs and again after each
 * change, and also applies them to each playing ID. Shots record a tail entry that says when and
 * how fast to stop them, and Tick fades out the voices whose time has passed. Burst shots also
 * keep one live voice per source, so each new burst shot cuts the one before it. All of this state
 * is static and shared by every source.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using SniperRevived.Assets;
using SniperRevived.Components;
using UnityEngine;
using static AkSoundEngine;

namespace SniperRevived.Audio
{
    internal static class SniperSounds
    {
        private const uint BoltNormalShot = 763788813u;
        private const uint BoltBurst = 1845798651u;
        private const uint BoltPlasma = 2491373792u;
        private const uint BoltOpenChamber = 1389001356u;
        private const uint BoltRicochet = 3672228492u;
        /// <summary>
        /// Pending stops: each entry holds a playing ID, the Time.time at which Tick stops it, and
        /// the fade in milliseconds. Entries leave the list when Tick stops them, or when PlayBurst
        /// cuts that voice early.
        /// </summary>
        private static readonly List<(uint id, float at, int fadeMs)> tails = new List<(uint, float, int)>();
        /// <summary>
        /// The latest non-final burst voice for each source object, so the next burst shot from
        /// that source can cut it.
        /// </summary>
        private static readonly Dictionary<GameObject, uint> burstVoices = new Dictionary<GameObject, uint>();
        private const uint LoadBad = 339887885u;
        private const uint LoadGood = 2811185582u;
        private const uint LoadPerfect = 1939097407u;
        private const uint ChargeAmountRtpc = 135031646u;
        private const uint VolumeAllRtpc = 1515868461u;
        private const uint VolumeShotsRtpc = 1697395839u;

        private const float DefaultVolume = 80f;
        private const float DefaultShotsVolume = 62f;

        private static ConfigEntry<float> sfxVolume;
        private static ConfigEntry<float> shotsVolume;

        private const float CrackDuration = 0.85f;
        private const float ChargedTailDuration = 2f;
        /// <summary>
        /// A charge at or above this picks the long tail. For example, charge 0.5 rings for 2 s and
        /// fades over 700 ms, while charge 0.2 stops after 0.85 s with a 400 ms fade.
        /// </summary>
        private const float ChargedThreshold = 0.4f;
        private const int CrackFadeMs = 400;
        private const int ChargedFadeMs = 700;

        private const float BurstAttackDuration = 0.08f;
        private const int BurstCutFadeMs = 35;

        /// <summary>
        /// Set when an event fails to post and never cleared, so the rest of the session uses
        /// fallback sounds. Callers test it after Post because a fallback ID is not a bank voice,
        /// so it gets no RTPCs or tails.
        /// </summary>
        private static bool bankUnavailable;
        /// <summary>
        /// Cleared whenever either volume setting changes, so the next Post pushes the new values.
        /// </summary>
        private static bool globalsSet;

        internal static void Init(ConfigFile config)
        {
            sfxVolume = config.Bind(
                "Sounds", "Sound effects volume", DefaultVolume,
                new ConfigDescription(
                    "Volume of all Sniper sound effects, on top of the game's SFX volume",
                    new AcceptableValueRange<float>(0f, 100f)));
            shotsVolume = config.Bind(
                "Sounds", "Fire sound effects volume", DefaultShotsVolume,
                new ConfigDescription(
                    "Volume of Sniper shots, on top of the sound effects volume",
                    new AcceptableValueRange<float>(0f, 100f)));

            sfxVolume.SettingChanged += (_, __) => globalsSet = false;
            shotsVolume.SettingChanged += (_, __) => globalsSet = false;
        }

        /// <summary>
        /// Before Init binds the entries, these return the same defaults that the config uses.
        /// </summary>
        private static float SfxVolume => sfxVolume?.Value ?? DefaultVolume;
        private static float ShotsVolume => shotsVolume?.Value ?? DefaultShotsVolume;

        internal static void PlayFire(GameObject source, float charge)
        {
            PlayShot(BoltNormalShot, source, charge, "Play_commando_M1");
        }

        internal static void PlayPlasma(GameObject source, float charge)
        {
            PlayShot(BoltPlasma, source, charge, "Play_commando_M1");
        }

        private static void PlayShot(uint eventId, GameObject source, float charge, string fallback)
        {
            // Clamped so the charge RTPC stays within 0–100. A charge of 0.75 sends 75.
            charge = Mathf.Clamp01(charge);
            uint playingId = Post(eventId, source, fallback);
            // An ID of 0 means there was no source or no fallback. When the bank is unavailable,
            // the ID came from the fallback, so the Wwise settings below don't apply.
            if (playingId == 0 || bankUnavailable)
            {
                return;
            }

            SetRTPCValueByPlayingID(ChargeAmountRtpc, charge * 100f, playingId);
            SetRTPCValueByPlayingID(VolumeShotsRtpc, ShotsVolume, playingId);

            bool charged = charge >= ChargedThreshold;
            tails.Add((playingId, Time.time + (charged ? ChargedTailDuration : CrackDuration),
                charged ? ChargedFadeMs : CrackFadeMs));
        }

        /// <summary>
        /// Only the final shot of a burst has a fallback sound and a full tail. Without the bank,
        /// earlier shots are silent; with it, they are cut after BurstAttackDuration or when the
        /// source's next burst shot arrives.
        /// </summary>
        internal static void PlayBurst(GameObject source, float charge, bool final)
        {
            if (!source)
            {
                return;
            }

            // Cuts the previous voice with a short fade and drops its pending tail, so Tick won't
            // stop it a second time.
            if (burstVoices.TryGetValue(source, out uint previous))
            {
                Stop(previous, BurstCutFadeMs);
                for (int i = tails.Count - 1; i >= 0; i--)
                {
                    if (tails[i].id == previous)
                    {
                        tails.RemoveAt(i);
                    }
                }

                burstVoices.Remove(source);
            }

            charge = Mathf.Clamp01(charge);
            uint playingId = Post(BoltBurst, source, final ? "Play_commando_M1" : null);
            if (playingId == 0 || bankUnavailable)
            {
                return;
            }

            SetRTPCValueByPlayingID(ChargeAmountRtpc, charge * 100f, playingId);
            SetRTPCValueByPlayingID(VolumeShotsRtpc, ShotsVolume, playingId);

            // A non-final shot becomes the source's live voice and is stopped 0.08 s later with a
            // 35 ms fade. The final shot is not recorded, so the next burst won't cut it.
            if (!final)
            {
                burstVoices[source] = playingId;
                tails.Add((playingId, Time.time + BurstAttackDuration, BurstCutFadeMs));
                return;
            }

            bool charged = charge >= ChargedThreshold;
            tails.Add((playingId, Time.time + (charged ? ChargedTailDuration : CrackDuration),
                charged ? ChargedFadeMs : CrackFadeMs));
        }

        /// <summary>
        /// Walks the list backward so that RemoveAt doesn't skip entries. Each expired entry is
        /// removed before its voice is stopped with the recorded fade.
        /// </summary>
        internal static void Tick()
        {
            float now = Time.time;
            for (int i = tails.Count - 1; i >= 0; i--)
            {
                if (now >= tails[i].at)
                {
                    (uint id, _, int ms) = tails[i];
                    tails.RemoveAt(i);
                    Stop(id, ms);
                }
            }
        }

        internal static void PlayOpenChamber(GameObject source)
        {
            Post(BoltOpenChamber, source, "Play_bandit2_m1_reload_bullet");
        }

        /// <summary>
        /// Bad and any other tier value go to the default branch.
        /// </summary>
        internal static void PlayLoad(GameObject source, ReloadTier tier)
        {
            switch (tier)
            {
                case ReloadTier.Good: Post(LoadGood, source, "Play_railgunner_m2_reload_basic"); break;
                case ReloadTier.Perfect: Post(LoadPerfect, source, "Play_UI_item_land_tier3"); break;
                default: Post(LoadBad, source, "Play_railgunner_m2_reload_fail"); break;
            }
        }

        /// <summary>
        /// Ricochet has no fallback and no tail. Without the bank it is silent; with the bank it
        /// plays to its natural end.
        /// </summary>
        internal static void PlayRicochet(GameObject source)
        {
            uint playingId = Post(BoltRicochet, source, null);
            if (playingId == 0 || bankUnavailable)
            {
                return;
            }

            SetRTPCValueByPlayingID(VolumeShotsRtpc, ShotsVolume, playingId);
        }

        /// <summary>
        /// Fades the voice out along a sine curve over fadeMs. An ID of 0 is skipped because it
        /// never named a voice.
        /// </summary>
        private static void Stop(uint playingId, int fadeMs)
        {
            if (playingId == 0)
            {
                return;
            }

            ExecuteActionOnPlayingID(AkActionOnEventType.AkActionOnEventType_Stop, playingId, fadeMs,
                AkCurveInterpolation.AkCurveInterpolation_Sine);
        }

        // Posts the Wwise event while the sound bank is loaded; otherwise, or once an event fails to play, the vanilla fallback sound is used.
        private static uint Post(uint eventId, GameObject source, string fallback)
        {
            if (!source)
            {
                return 0;
            }

            if (!bankUnavailable && SniperAssets.soundBankLoaded)
            {
                // Global RTPCs are pushed on the first post after startup or after a volume
                // change, not in Init.
                if (!globalsSet)
                {
                    SetRTPCValue(VolumeAllRtpc, SfxVolume);
                    SetRTPCValue(VolumeShotsRtpc, ShotsVolume);
                    globalsSet = true;
                }

                uint playingId = PostEvent(eventId, source);
                if (playingId != AkSoundEngine.AK_INVALID_PLAYING_ID)
                {
                    SetRTPCValueByPlayingID(VolumeAllRtpc, SfxVolume, playingId);
                    return playingId;
                }

                // One failed post disables the bank for the session, and this same call then
                // continues to the fallback.
                bankUnavailable = true;
                SniperRevivedPlugin.Log.LogWarning("Sniper sound events did not play; falling back to vanilla sounds");
            }

            return string.IsNullOrEmpty(fallback) ? 0 : Util.PlaySound(fallback, source);
        }
    }
}
