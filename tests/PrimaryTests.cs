/*
 * Drives a sniper body through the harness to check the primary fire. The single-shot snipe spends
 * its loaded reload tier and then needs a timed reload, and the magazine variant fires four rounds
 * before it reloads. The reload bar's speed and tier bands are also checked directly on
 * ReloadParams. Expected damage is sniper.damage times the skill coefficient times a tier
 * multiplier, passed through Taken and compared with Lost to two decimals.
 */
using RoR2;
using SniperRevived.Components;
using SniperRevived.Content;
using SniperRevived.States;
using UnityEngine;
using StandIn;
using Xunit;

namespace SniperRevived.Tests;

public class PrimaryTests : GameTest
{
    [Fact]
    public void Snipe_FiresTheLoadedTier_ThenReloadsByTheBar()
    {
        CharacterBody sniper = Sniper();
        SniperController controller = Controller(sniper);
        CharacterBody enemy = Spawn(new Vector3(0f, 0f, 15f));
        AimAt(sniper, HurtBoxPosition(enemy));

        Assert.True(controller.CanFire);
        Assert.Equal(ReloadTier.Perfect, controller.loadedTier);
        // A fresh body starts loaded at Perfect, so this shot deals 6 × 1.5 = 9 times
        // sniper.damage.
        Tap(SkillSlot.Primary);
        float first = Taken(sniper.damage * 6f * 1.5f, enemy);
        Assert.Equal(first, Lost(enemy), 2);

        // With no reload in between, this tap must deal nothing, so the total stays at first.
        Tap(SkillSlot.Primary);
        Assert.Equal(first, Lost(enemy), 2);

        StepUntil(() => controller.CanReload);
        Assert.True(controller.BarVisible);
        // Waits until the moving bar sits in the Good band, so the tap enters ReloadSnipe and
        // locks in Good rather than Perfect.
        StepUntil(() => controller.SampleTier() == ReloadTier.Good);
        Tap(SkillSlot.Primary);
        Assert.IsType<ReloadSnipe>(Machine(sniper, "Weapon").state);
        Assert.Equal(ReloadTier.Good, controller.loadedTier);

        StepUntil(() => controller.CanFire && Machine(sniper, "Weapon").state is EntityStates.Idle);
        Tap(SkillSlot.Primary);
        // The Good shot adds 6 × 1.2 = 7.2 times sniper.damage on top of the first.
        Assert.Equal(first + Taken(sniper.damage * 6f * 1.2f, enemy), Lost(enemy), 2);
    }

    [Fact]
    public void ReloadBar_RunsFasterWithAttackSpeed_AndPicksTheTierUnderIt()
    {
        ReloadParams snipe = ReloadParams.Snipe;
        Assert.True(snipe.Advance(0.1f, 2f, 0f) > snipe.Advance(0.1f, 1f, 0f));
        // Advancing 0.2 from 1.4 gives 0.1 rather than 1.6, so the bar position does not run past
        // its end.
        Assert.Equal(0.1f, snipe.Advance(0.2f, 1f, 1.4f), 3);
        Assert.Equal(ReloadTier.Perfect, snipe.GetTier(0.45f));
        Assert.Equal(ReloadTier.Good, snipe.GetTier(0.75f));
        Assert.Equal(ReloadTier.Bad, snipe.GetTier(1.2f));
    }

    [Fact]
    public void Mag_FiresFourRoundsPerMagazine_ThenReloads()
    {
        CharacterBody sniper = Sniper(SniperSkills.magSnipe);
        SniperController controller = Controller(sniper);
        CharacterBody enemy = Spawn(new Vector3(0f, 0f, 15f));
        AimAt(sniper, HurtBoxPosition(enemy));

        Assert.Equal(4, controller.rounds);
        for (int shot = 1; shot <= 4; shot++)
        {
            StepUntil(() => controller.CanFire);
            Tap(SkillSlot.Primary);
            // Damage adds up across the magazine: after shot 3 the enemy has lost three times one
            // 2.5 × 1.5 = 3.75 × sniper.damage shot.
            Assert.Equal(shot * Taken(sniper.damage * 2.5f * 1.5f, enemy), Lost(enemy), 2);
        }

        Assert.Equal(0, controller.rounds);
        Assert.False(controller.CanFire);
        StepUntil(() => controller.CanReload);
    }
}
