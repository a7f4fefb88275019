/*
 * Checks the backflip utility, used after an empty shot. It damages and stuns nearby enemies but
 * not a player-team body, and loads a Perfect round at once. It then moves the sniper backward
 * over the next 0.3 seconds and regains its stock within 5.5 seconds.
 */
using EntityStates;
using RoR2;
using SniperRevived.Components;
using StandIn;
using UnityEngine;
using Xunit;

namespace SniperRevived.Tests;

public class UtilityTests : GameTest
{
    [Fact]
    public void Backflip_StunsNearbyEnemies_ReloadsPerfectly_AndFlipsBack()
    {
        CharacterBody sniper = Sniper();
        SniperController controller = Controller(sniper);
        CharacterBody left = Spawn(new Vector3(-2f, 0f, 3f));
        CharacterBody right = Spawn(new Vector3(2f, 0f, 3f));
        CharacterBody ally = Spawn(new Vector3(3f, 0f, 0f), TeamIndex.Player);
        AimAt(sniper, new Vector3(0f, 1.4f, 30f));
        // Shooting at an empty point spends the loaded round, so the reload from the backflip can
        // be seen.
        Tap(SkillSlot.Primary);
        Assert.False(controller.CanFire);
        Host.Step(0.2f);

        Tap(SkillSlot.Utility);
        Host.Step(1 / 60f);
        foreach (CharacterBody enemy in new[] { left, right })
        {
            Assert.Equal(Taken(sniper.damage, enemy), Lost(enemy), 2);
            Assert.IsType<StunState>(Machine(enemy, "Body").state);
        }
        Assert.Equal(0f, Lost(ally));
        Assert.IsNotType<StunState>(Machine(ally, "Body").state);
        Assert.Equal(SniperController.ReloadPhase.Loaded, controller.phase);
        Assert.Equal(ReloadTier.Perfect, controller.loadedTier);

        Host.Step(0.3f);
        // The sniper aimed toward +z, so ending below z = -0.5 means the flip carried it backward.
        Assert.True(sniper.transform.position.z < -0.5f);
        Assert.Equal(0, sniper.skillLocator.utility.stock);
        Host.Step(5.5f);
        Assert.Equal(1, sniper.skillLocator.utility.stock);
    }
}
