/*
 * Exercises both special skills. The decoy tests deploy a player-team copy of the sniper, check
 * which inventory it inherits and the sniper's timed cloak, and end it by a second press, by its
 * death or by a replacing deployment. Detonation and death both explode for five times the decoy's
 * damage and stun nearby enemies. The knife tests throw a projectile that sticks and marks, then
 * blink the sniper to it on reactivation. They also refund stocks and reload when a marked enemy
 * dies, and forfeit the blink after eight seconds.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using SniperRevived.Components;
using SniperRevived.Content;
using SniperRevived.Skills;
using StandIn;
using UnityEngine;
using Xunit;

namespace SniperRevived.Tests;

public class DecoyTests : GameTest
{
    private static CharacterMaster Deploy(CharacterBody sniper)
    {
        Tap(SkillSlot.Special);
        // One frame lets the deployment spawn the decoy before it is looked up.
        Host.Step(1 / 60f);
        return SniperDecoy.FindDecoy(sniper.master);
    }

    private static void AssertExploded(CharacterBody decoyBody, CharacterBody enemy)
    {
        Assert.Equal(Taken(decoyBody.damage * 5f, enemy), Lost(enemy), 2);
        Assert.IsType<StunState>(Machine(enemy, "Body").state);
        // A destroyed Unity object converts to false, so this checks that the decoy body is gone.
        Assert.False(decoyBody);
    }

    [Fact]
    public void Decoy_DeploysADefensiveCopy_AndCloaksTheSniper()
    {
        CharacterBody sniper = Sniper();
        Inventory inventory = sniper.master.inventory;
        inventory.GiveItem(ItemCatalog.FindItemIndex("Medkit"), 2);
        inventory.GiveItem(ItemCatalog.FindItemIndex("Syringe"), 3);
        inventory.SetEquipmentIndex(EquipmentCatalog.FindEquipmentIndex("Meteor"), false);
        sniper.transform.position = new Vector3(5f, 0f, 5f);

        CharacterMaster decoy = Deploy(sniper);
        Assert.NotNull(decoy);
        CharacterBody decoyBody = decoy.GetBody();
        Assert.Equal(TeamIndex.Player, decoyBody.teamComponent.teamIndex);
        Assert.True(Vector3.Distance(new Vector3(5f, 0f, 5f), decoyBody.transform.position) < 0.5f);
        // The decoy copies the Medkit stack but neither the Syringe stack nor the equipment.
        Assert.Equal(2, decoy.inventory.GetItemCount(ItemCatalog.FindItemIndex("Medkit")));
        Assert.Equal(0, decoy.inventory.GetItemCount(ItemCatalog.FindItemIndex("Syringe")));
        Assert.Equal(EquipmentIndex.None, decoy.inventory.GetEquipmentIndex());
        Assert.True(sniper.HasBuff(SniperDecoy.cloakBuff));
        Assert.True(sniper.HasBuff(SniperDecoy.cloakSpeedBuff));

        // Both the cloak and its speed buff end within 3.1 seconds.
        Host.Step(3.1f);
        Assert.False(sniper.HasBuff(SniperDecoy.cloakBuff));
        Assert.False(sniper.HasBuff(SniperDecoy.cloakSpeedBuff));
    }

    [Fact]
    public void Decoy_SecondPress_Detonates_SpendingTheCharge()
    {
        CharacterBody sniper = Sniper();
        CharacterBody enemy = Spawn(new Vector3(3f, 0f, 0f));
        CharacterMaster decoy = Deploy(sniper);
        CharacterBody decoyBody = decoy.GetBody();
        // Deploying leaves the single stock in place; it is spent only when the decoy ends.
        Assert.Equal(1, sniper.skillLocator.special.stock);

        Tap(SkillSlot.Special);
        // A tap straight after deploying does not detonate; the tap 0.8 seconds later does.
        Assert.True(decoyBody);
        Host.Step(0.8f);
        Tap(SkillSlot.Special);
        Host.Step(0.2f);

        AssertExploded(decoyBody, enemy);
        Assert.Null(SniperDecoy.FindDecoy(sniper.master));
        Assert.Equal(0, sniper.skillLocator.special.stock);
        // The stock returns within 12.1 seconds of the detonation.
        Host.Step(12.1f);
        Assert.Equal(1, sniper.skillLocator.special.stock);
    }

    [Fact]
    public void Decoy_KilledByEnemies_ExplodesTheSameWay()
    {
        CharacterBody sniper = Sniper();
        CharacterBody enemy = Spawn(new Vector3(-3f, 0f, 0f));
        CharacterBody decoyBody = Deploy(sniper).GetBody();

        // Killing the decoy with damage credited to the enemy gives the same explosion as a
        // detonation.
        decoyBody.healthComponent.TakeDamage(new DamageInfo { attacker = enemy.gameObject, damage = 100000f, position = decoyBody.corePosition });
        Host.Step(0.2f);

        AssertExploded(decoyBody, enemy);
        Assert.Equal(0, sniper.skillLocator.special.stock);
    }

    [Fact]
    public void Decoy_ANewDeployment_ReplacesTheOldOne()
    {
        CharacterBody sniper = Sniper();
        SniperDecoy.Summon(sniper, new Vector3(0f, 0f, 5f), Quaternion.identity);
        CharacterMaster first = SniperDecoy.FindDecoy(sniper.master);
        CharacterBody firstBody = first.GetBody();
        SniperDecoy.Summon(sniper, new Vector3(0f, 0f, 10f), Quaternion.identity);
        Host.Step(0.2f);

        CharacterMaster second = SniperDecoy.FindDecoy(sniper.master);
        Assert.NotSame(first, second);
        // The first decoy's body is destroyed once the second is summoned, so a master keeps only
        // one decoy.
        Assert.False(firstBody);
        Assert.True(second.GetBody());
    }
}

public class KnifeTests : GameTest
{
    /// <summary>
    /// The knife skill's per-skill state, which holds the thrown knife object and whether a blink
    /// is pending.
    /// </summary>
    private static KnifeSkillDef.InstanceData Data(CharacterBody sniper) =>
        (KnifeSkillDef.InstanceData)sniper.skillLocator.special.skillInstanceData;

    /// <summary>
    /// The model's ThrowKnife renderer, hidden while the knife is out and shown again after the
    /// blink.
    /// </summary>
    private static Renderer KnifeMesh(CharacterBody sniper) =>
        sniper.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("ThrowKnife").GetComponent<SkinnedMeshRenderer>();

    private static CharacterBody Throw(CharacterBody sniper, Vector3 at)
    {
        AimAt(sniper, at);
        Tap(SkillSlot.Special);
        Host.Step(0.5f);
        return sniper;
    }

    [Fact]
    public void Knife_SticksInWhatItHits_DamagingAndMarking()
    {
        CharacterBody sniper = Sniper(SniperSkills.knife);
        CharacterBody enemy = Spawn(new Vector3(0f, 0f, 12f));
        Throw(sniper, HurtBoxPosition(enemy));

        GameObject knife = Data(sniper).knife;
        Assert.True(knife.GetComponent<ProjectileStickOnImpact>().stuck);
        Assert.Equal(Taken(sniper.damage, enemy), Lost(enemy), 2);
        Assert.True(enemy.HasBuff(SniperBuffs.knifeMark));
        Assert.False(KnifeMesh(sniper).enabled);
    }

    [Fact]
    public void Knife_Reactivated_BlinksToIt_SlashingAndMarkingAround()
    {
        CharacterBody sniper = Sniper(SniperSkills.knife);
        CharacterBody near = Spawn(new Vector3(3f, 0f, 20f));
        // A world-layer sphere gives the knife something to stick in; the enemy at (3, 0, 20) is
        // not struck by the throw.
        GameObject wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
        wall.transform.position = new Vector3(0f, 1f, 21f);
        wall.AddComponent<SphereCollider>().radius = 1f;
        Throw(sniper, wall.transform.position);
        Host.Step(0.5f);
        Vector3 knife = Data(sniper).knife.transform.position;
        Assert.Equal(0f, Lost(near));

        Tap(SkillSlot.Special);
        Host.Step(0.1f);

        // Only the horizontal positions are compared, so the check holds at any height the blink
        // ends at.
        Assert.True(Vector3.Distance(new Vector3(knife.x, 0f, knife.z), new Vector3(sniper.transform.position.x, 0f, sniper.transform.position.z)) < 0.5f);
        Assert.Equal(Taken(sniper.damage, near), Lost(near), 2);
        Assert.True(near.HasBuff(SniperBuffs.knifeMark));
        // The blink destroys the knife object and leaves the special with no stock.
        Assert.False(Data(sniper).knife);
        Assert.Equal(0, sniper.skillLocator.special.stock);
        Assert.True(KnifeMesh(sniper).enabled);
    }

    [Fact]
    public void Knife_KillingAMarkedEnemy_ReloadsAndRefundsStocks()
    {
        CharacterBody sniper = Sniper(SniperSkills.knife);
        SniperController controller = Controller(sniper);
        // One health point means a single primary shot kills the marked enemy.
        CharacterBody enemy = Spawn(new Vector3(0f, 0f, 15f), health: 1f);
        enemy.AddTimedBuff(SniperBuffs.knifeMark, 6f);
        GenericSkill[] refunded = { sniper.skillLocator.secondary, sniper.skillLocator.utility, sniper.skillLocator.special };
        foreach (GenericSkill skill in refunded) skill.stock = 0;

        AimAt(sniper, HurtBoxPosition(enemy));
        Tap(SkillSlot.Primary);

        Assert.False(enemy.healthComponent.alive);
        // The reload may still be settling, so the controller either can fire or sits in the
        // Loaded phase, in both cases at Perfect.
        Assert.True(controller.CanFire || controller.phase == SniperController.ReloadPhase.Loaded);
        Assert.Equal(ReloadTier.Perfect, controller.loadedTier);
        // Each of the three zeroed skills gets back exactly one stock.
        Assert.All(refunded, skill => Assert.Equal(1, skill.stock));
    }

    [Fact]
    public void Knife_BlinkIsForfeitedAfterEightSeconds()
    {
        CharacterBody sniper = Sniper(SniperSkills.knife);
        Throw(sniper, new Vector3(0f, 30f, 30f));
        Assert.True(Data(sniper).waiting);

        // Eight seconds ends the pending blink, and the spent stock is not returned.
        Host.Step(8f);
        Assert.False(Data(sniper).waiting);
        Assert.Equal(0, sniper.skillLocator.special.stock);
    }
}
