/*
 * Plays whole runs through the host and reads the saved eclipse level back out of the plug-in's
 * config file with a regex. Only a Sniper win on an eclipse difficulty may raise the level, and a
 * lower win never lowers it. After the next game load, the profile holds the achievements up to
 * that level.
 */
using System.IO;
using System.Text.RegularExpressions;
using RoR2;
using SniperRevived.Content;
using StandIn;
using UnityEngine;
using Xunit;

namespace SniperRevived.Tests;

public class EclipseTests : GameTest
{
    private static int SavedLevel() =>
        int.Parse(Regex.Match(File.ReadAllText(ConfigPath), @"Current Eclipse level = (\d+)").Groups[1].Value);

    private static void Play(SurvivorDef survivor, bool win, DifficultyIndex difficulty)
    {
        Host.StartRun(survivor, Vector3.zero);
        Host.EndRun(win, difficulty);
        Host.Clear();
    }

    [Fact]
    public void Eclipse_WinSavesTheLevel_AndTheProfileSignInAtLaunchGrantsUpToIt()
    {
        UserProfile profile = LocalUserManager.GetFirstLocalUser().userProfile;
        Assert.Equal(0, SavedLevel());
        Assert.False(profile.HasAchievement("Eclipse.SniperRevived.1"));

        SurvivorDef sniper = SniperSurvivor.survivorDef;
        Play(sniper, false, DifficultyIndex.Eclipse3);
        Play(SurvivorCatalog.FindSurvivorDef("Commando"), true, DifficultyIndex.Eclipse3);
        Play(sniper, true, DifficultyIndex.Hard);
        // A Sniper loss, a Commando win and a Sniper win on Hard all leave the level at 0.
        Assert.Equal(0, SavedLevel());

        Play(sniper, true, DifficultyIndex.Eclipse3);
        Assert.Equal(3, SavedLevel());
        Play(sniper, true, DifficultyIndex.Eclipse2);
        // A win on Eclipse2 after reaching 3 keeps the saved level at 3.
        Assert.Equal(3, SavedLevel());

        Host.LoadGame();
        // After the reload, levels 1 and 3 are granted and 4 is not.
        Assert.True(profile.HasAchievement("Eclipse.SniperRevived.1"));
        Assert.True(profile.HasAchievement("Eclipse.SniperRevived.3"));
        Assert.False(profile.HasAchievement("Eclipse.SniperRevived.4"));
    }
}
