/*
 * Fires a shock-ammo snipe at one of two shock-buffed enemies. The shot consumes the buff on its
 * target and chains only to the other buffed enemy, while an unbuffed enemy and a player-team body
 * take no damage.
 */
using RoR2;
using SniperRevived.Content;
using StandIn;
using UnityEngine;
using Xunit;

namespace SniperRevived.Tests;

public class ShockOrbTests : GameTest
{
    [Fact]
    public void Shock_OnACharged_Enemy_ConsumesItAndChainsToOtherEnemiesOnly()
    {
        CharacterBody sniper = Sniper(SniperSkills.shockAmmo);
        CharacterBody charged = Spawn(new Vector3(0f, 0f, 15f));
        CharacterBody chargedToo = Spawn(new Vector3(4f, 0f, 15f));
        CharacterBody ally = Spawn(new Vector3(6f, 0f, 15f), TeamIndex.Player);
        CharacterBody uncharged = Spawn(new Vector3(9f, 0f, 15f));
        charged.AddBuff(SniperBuffs.shock);
        chargedToo.AddBuff(SniperBuffs.shock);

        AimAt(sniper, HurtBoxPosition(charged));
        Tap(SkillSlot.Primary);
        Host.Step(0.5f);

        // 6 × 0.2 × 1.5 = 1.8 times sniper.damage per hit; the struck enemy takes it twice (3.6
        // times) and the chained enemy once.
        float hit = sniper.damage * 6f * 0.2f * 1.5f;
        Assert.Equal(0, charged.GetBuffCount(SniperBuffs.shock));
        Assert.Equal(Taken(hit * 2f, charged), Lost(charged), 2);
        Assert.Equal(0, chargedToo.GetBuffCount(SniperBuffs.shock));
        Assert.Equal(Taken(hit, chargedToo), Lost(chargedToo), 2);
        Assert.Equal(1, uncharged.GetBuffCount(SniperBuffs.shock));
        // The enemy that had no buff ends with one shock stack but loses no health, so the chain
        // did not strike it.
        Assert.Equal(0f, Lost(uncharged));
        Assert.Equal(0, ally.GetBuffCount(SniperBuffs.shock));
        Assert.Equal(0f, Lost(ally));
    }
}
