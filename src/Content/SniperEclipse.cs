/*
 * Stores the highest eclipse level won as the Sniper in a config entry and grants the matching
 * eclipse achievements to the first local user's profile. Create must run first: it binds the
 * entry and hooks load, sign-in and game over. Winning runs raise the stored level, and load and
 * sign-in apply it.
 */
using System;
using RoR2;
using UnityEngine;
using BepInEx.Configuration;

namespace SniperRevived.Content
{
    /// <summary>
    /// Profiles can store the last cleared Sniper eclipse level in the config, and the mod grants
    /// the eclipse achievements up to that level on launch.
    /// </summary>
    internal static class SniperEclipse
    {
        private static ConfigEntry<int> eclipseLevel;

        internal static void Create(ConfigFile config)
        {
            eclipseLevel = config.Bind("Unlocks", "Current Eclipse level", 0,
                "Saved eclipse progress for SniperRevived (0 = none, 1-8 = cleared through that eclipse)." +
                " Set higher to unlock up to that level on launch when profile hooks apply.");
            RoR2Application.onLoad += ApplySavedLevel;
            // At load there may be no local user yet, and ApplySavedLevel then returns early, so
            // it runs again on each sign-in.
            LocalUserManager.onUserSignIn += _ => ApplySavedLevel();
            Run.onClientGameOverGlobal += OnRunEnded;
            SniperRevivedPlugin.Log.LogInfo($"Sniper eclipse config ready (saved level {eclipseLevel.Value})");
        }


        private static void ApplySavedLevel()
        {
            if (eclipseLevel == null || eclipseLevel.Value <= 0) return;
            var survivor = SurvivorCatalog.FindSurvivorDefFromBody(SniperBody.bodyPrefab);
            if (!survivor) return;
            var profile = LocalUserManager.GetFirstLocalUser()?.userProfile;
            if (profile == null) return;
            // Values above 8 are capped, so a saved 12 grants levels 1 to 8.
            int level = Mathf.Clamp(eclipseLevel.Value, 1, 8);
            for (int i = 1; i <= level; i++)
            {
                string name = $"Eclipse.{survivor.cachedName}.{i}";
                try
                {
                    if (!profile.HasAchievement(name)) profile.AddAchievement(name, false);
                }
                catch (Exception e)
                {
                    SniperRevivedPlugin.Log.LogWarning($"Eclipse unlock '{name}' skipped: {e.Message}");
                    // Stops at the first failure, so higher levels are not tried.
                    break;
                }
            }
        }

        // A won run on an eclipse difficulty, played as the Sniper, saves that eclipse level.
        private static void OnRunEnded(Run run, RunReport report)
        {
            if (!run || report == null || !report.gameEnding || !report.gameEnding.isWin) return;
            // A difficulty two places past Eclipse1 gives level 3; anything before Eclipse1 gives
            // zero or less and is dropped below.
            int level = run.selectedDifficulty - DifficultyIndex.Eclipse1 + 1;
            if (level < 1 || level > 8) return;
            var master = LocalUserManager.GetFirstLocalUser()?.cachedMaster;
            if (master && master.bodyPrefab == SniperBody.bodyPrefab) ReportProgress(level);
        }

        internal static void ReportProgress(int level)
        {
            if (eclipseLevel == null) return;
            // Only raises the level; a win on a lower eclipse leaves the saved value unchanged.
            if (level > eclipseLevel.Value) eclipseLevel.Value = level;
        }
    }
}
