/*
 * Base for every test class. A static constructor boots the plug-in and the game once per process
 * in a fresh temp game directory. Each instance seeds Random and clears scroll input, and Dispose
 * clears the run and steps one frame. The helpers start Sniper runs, spawn targets, aim, tap
 * skills, measure health lost and armor-reduced damage, and step until a condition holds. Parallel
 * runs are turned off for the assembly because all tests drive the same static Host.
 */
using System;
using System.IO;
using RoR2;
using RoR2.Skills;
using SniperRevived.Assets;
using SniperRevived.Components;
using SniperRevived.Content;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SniperRevived.Tests;

// Boots the plug-in once per process, as the loader and the game do; each test starts its own run and clears it.
public abstract class GameTest : IDisposable
{
    protected static readonly string ConfigPath;

    static GameTest()
    {
        // The process ID keeps separate test processes out of each other's directories. A leftover
        // directory is deleted so the config file starts fresh.
        Host.GameDirectory = Path.Combine(Path.GetTempPath(), "sniperrevived-tests-" + Environment.ProcessId);
        if (Directory.Exists(Host.GameDirectory)) Directory.Delete(Host.GameDirectory, true);
        ConfigPath = Path.Combine(Host.GameDirectory, "BepInEx", "config", SniperRevivedPlugin.Guid + ".cfg");
        Host.LoadPlugin(typeof(SniperRevivedPlugin));
        Host.LoadGame();
    }

    protected GameTest()
    {
        // Reseeding per test makes random spreads and ricochets repeat. A test that needs another
        // seed sets it after this.
        UnityEngine.Random.InitState(7);
        Input.mouseScrollDelta = Vector2.zero;
    }

    public void Dispose()
    {
        Host.Clear();
        Host.Step(1 / 60f);
    }

    protected static GameObject CommandoBody => GameAssets.Load<GameObject>(GameAssets.CommandoBody);

    // The Sniper, without crits so damage is exact, with its rifle loaded by the automatic perfect reload.
    protected static CharacterBody Sniper(params SkillDef[] loadout)
    {
        CharacterBody body = Host.StartRun(SniperSurvivor.survivorDef, Vector3.zero, loadout);
        body.baseCrit = 0f;
        body.levelCrit = 0f;
        Host.Step(1f);
        return body;
    }

    protected static CharacterBody Spawn(Vector3 position, TeamIndex team = TeamIndex.Monster, float health = 10000f)
    {
        CharacterBody body = Host.Spawn(CommandoBody, position, team);
        // Max and current health are set together so Lost starts at 0. The default of 10000 keeps
        // a single shot from killing.
        body.baseMaxHealth = health;
        body.healthComponent.health = health;
        return body;
    }

    protected static Vector3 HurtBoxPosition(CharacterBody body) => body.GetComponentInChildren<HurtBox>().transform.position;

    /// <summary>
    /// Host.Aim takes a direction from the shooter's aim origin, not a point.
    /// </summary>
    protected static void AimAt(CharacterBody shooter, Vector3 point) => Host.Aim(point - shooter.inputBank.aimOrigin);

    protected static void Tap(SkillSlot slot)
    {
        Host.Press(slot);
        Host.Step(1 / 60f);
        Host.Release(slot);
    }

    /// <summary>
    /// Measured against maxHealth, which Spawn set equal to the starting health.
    /// </summary>
    protected static float Lost(CharacterBody body) => body.maxHealth - body.healthComponent.health;

    // Damage after the victim's armor.
    protected static float Taken(float damage, CharacterBody victim) => damage * 100f / (100f + victim.armor);

    protected static SniperController Controller(CharacterBody body) => body.GetComponent<SniperController>();

    protected static EntityStateMachine Machine(CharacterBody body, string name)
    {
        foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>())
            if (machine.customName == name) return machine;
        return null;
    }

    protected static void StepUntil(Func<bool> condition, float maxSeconds = 5f)
    {
        // Steps at 60 frames a second for at most maxSeconds*60 frames, 300 at the default 5 s. It
        // stops as soon as the condition holds, and the assert fails the test if the condition
        // never holds.
        for (int i = 0; i < maxSeconds * 60 && !condition(); i++) Host.Step(1 / 60f);
        Assert.True(condition(), "condition not reached in " + maxSeconds + " s");
    }
}
