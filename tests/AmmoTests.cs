/*
 * Fires the Sniper's Snipe with each ammo skill at Commando bodies spawned along the +Z axis and
 * compares the health they lose with a perfectly reloaded shot after armor. Each test starts its
 * own run through the GameTest helpers, aims, and taps the primary slot for one frame. Tests with
 * delayed effects then step the host clock so ricochets, burst shots, burns and clouds can land.
 * The last test sends a fired state through a NetworkWriter and a NetworkReader and back.
 */
using System.Linq;
using RoR2;
using SniperRevived.Content;
using SniperRevived.States;
using UnityEngine;
using UnityEngine.Networking;
using StandIn;
using Xunit;

namespace SniperRevived.Tests;

public class AmmoTests : GameTest
{
    // Damage of a perfectly reloaded Snipe before its ammo's share.
    private static float Shot(CharacterBody sniper) => sniper.damage * 6f * 1.5f;

    /// <summary>
    /// The shot happens during the single frame that Tap steps, so any later effect needs further
    /// Host.Step calls. The body is returned so a call can be chained.
    /// </summary>
    private static CharacterBody Fire(CharacterBody sniper, Vector3 at)
    {
        AimAt(sniper, at);
        Tap(SkillSlot.Primary);
        return sniper;
    }

    private static GameObject Wall(Vector3 position, float radius)
    {
        // A bare sphere collider on the world layer, with no body or health, acts as terrain that
        // stops the bullet.
        GameObject wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
        wall.transform.position = position;
        wall.AddComponent<SphereCollider>().radius = radius;
        return wall;
    }

    [Fact]
    public void Standard_PiercesEveryEnemyInItsLine()
    {
        CharacterBody sniper = Sniper();
        CharacterBody near = Spawn(new Vector3(0f, 0f, 8f));
        CharacterBody far = Spawn(new Vector3(0f, 0f, 16f));
        // Aiming at the far target makes the ray cross the near one first, at 8 units. Both bodies
        // lose health only if the shot pierces.
        Fire(sniper, HurtBoxPosition(far));

        // Both bodies take the full shot, so piercing neither splits nor reduces the damage.
        Assert.Equal(Taken(Shot(sniper), near), Lost(near), 2);
        Assert.Equal(Taken(Shot(sniper), far), Lost(far), 2);
    }

    [Fact]
    public void Standard_StoppedByTheWorld_RicochetsAFewStepsLater()
    {
        CharacterBody sniper = Sniper();
        CharacterBody behind = Spawn(new Vector3(0f, 0f, -8f));
        // The wall is centred on the aim point with a radius of 2, so the bullet meets its surface
        // at about z 8.
        Wall(new Vector3(0f, 1.4f, 10f), 2f);
        // A fixed seed makes the random ricochet direction repeat between runs.
        UnityEngine.Random.InitState(3);
        Fire(sniper, new Vector3(0f, 1.4f, 10f));

        // Nothing reaches the body behind the sniper on the firing frame. After another 0.1 s it
        // has taken one full shot, so the ricochet comes later and keeps the full damage.
        Assert.Equal(0f, Lost(behind));
        Host.Step(0.1f);
        Assert.Equal(Taken(Shot(sniper), behind), Lost(behind), 2);
    }

    [Fact]
    public void Explosive_HitsForAFifth_AndBlastsThreeTimesThatAround()
    {
        CharacterBody sniper = Sniper(SniperSkills.explosiveAmmo);
        CharacterBody target = Spawn(new Vector3(0f, 0f, 15f));
        CharacterBody beside = Spawn(new Vector3(3f, 0f, 15f));
        CharacterBody outside = Spawn(new Vector3(12f, 0f, 15f));
        Fire(sniper, HurtBoxPosition(target));

        // The bullet is a fifth of the shot. For example, a damage of 12 gives 12*6*1.5 = 108 and
        // a bullet of 21.6. The target takes the bullet plus a blast of three bullets, 4 in all.
        // The body 3 units away takes at least 1 point and at most 3 bullets, allowing for
        // falloff. The body 12 units away takes nothing.
        float bullet = Shot(sniper) * 0.2f;
        Assert.Equal(Taken(bullet * 4f, target), Lost(target), 2);
        Assert.InRange(Lost(beside), 1f, Taken(bullet * 3f, beside));
        Assert.Equal(0f, Lost(outside));
    }

    [Fact]
    public void Burst_FiresThreeShotsOverTheState()
    {
        CharacterBody sniper = Sniper(SniperSkills.burstAmmo);
        CharacterBody target = Spawn(new Vector3(0f, 0f, 15f));
        Fire(sniper, HurtBoxPosition(target));
        // The first of three shots lands on the firing frame at 0.4 of a full shot. After one
        // second all three have landed, 1.2 shots in all.
        Assert.Equal(Taken(Shot(sniper) * 0.4f, target), Lost(target), 2);

        Host.Step(1f);
        Assert.Equal(Taken(Shot(sniper) * 0.4f * 3f, target), Lost(target), 2);
    }

    [Fact]
    public void Plasma_BurnsInTicksForTenSeconds_OneBuffStackPerBurn()
    {
        CharacterBody sniper = Sniper(SniperSkills.plasmaAmmo);
        CharacterBody target = Spawn(new Vector3(0f, 0f, 15f));
        Fire(sniper, HurtBoxPosition(target));
        // Each burn hit is a thirteenth of the shot. Half a second in, two have landed and the
        // target holds one stack. After the ten-second burn, 26 have landed and the stack is gone,
        // checked to one decimal place.
        float hit = Shot(sniper) / 13f;

        Host.Step(0.5f);
        Assert.Equal(1, target.GetBuffCount(SniperBuffs.plasmaBurn));
        Assert.Equal(Taken(hit * 2f, target), Lost(target), 2);

        Host.Step(10f);
        Assert.Equal(0, target.GetBuffCount(SniperBuffs.plasmaBurn));
        Assert.Equal(Taken(hit * 26f, target), Lost(target), 1);
    }

    [Fact]
    public void Shock_ChargesAnUnchargedTarget()
    {
        CharacterBody sniper = Sniper(SniperSkills.shockAmmo);
        CharacterBody target = Spawn(new Vector3(0f, 0f, 15f));
        Fire(sniper, HurtBoxPosition(target));

        Assert.Equal(1, target.GetBuffCount(SniperBuffs.shock));
        // The expected damage, damage*6*0.2*1.5, equals a fifth of Shot. The target gains one
        // shock stack on the firing frame.
        Assert.Equal(Taken(sniper.damage * 6f * 0.2f * 1.5f, target), Lost(target), 2);
    }

    [Fact]
    public void Spore_CloudSwells_DamagingAndSlowingEnemies_HealingAllies()
    {
        CharacterBody sniper = Sniper(SniperSkills.sporeAmmo);
        CharacterBody target = Spawn(new Vector3(0f, 0f, 15f));
        CharacterBody farther = Spawn(new Vector3(0f, 0f, 21f));
        CharacterBody ally = Spawn(new Vector3(2f, 0f, 15f), TeamIndex.Player);
        // The ally starts below its 10000 max, so healing shows as health rising above 5000.
        ally.healthComponent.health = 5000f;
        Fire(sniper, HurtBoxPosition(target));
        // The health lost on the firing frame is the bullet alone. Any later rise comes from the
        // cloud.
        float bullet = Lost(target);

        Host.Step(1f);
        Assert.True(Lost(target) > bullet);
        Assert.Equal(0f, Lost(farther));
        Assert.True(ally.healthComponent.health > 5000f);
        // A recorded hit on the target that carries SlowOnHit shows that the cloud slows enemies.
        Assert.Contains(GlobalEventManager.instance.enemyHits,
            h => h.victim == target.gameObject && (h.info.damageType & DamageType.SlowOnHit) != 0);

        // The body 6 units past the target is untouched after one second but is hit within five
        // more, so the cloud's reach grows.
        Host.Step(5f);
        Assert.True(Lost(farther) > 0f);
    }

    [Fact]
    public void FireSnipe_WrittenAndReadBack_CarriesTheSameVolley()
    {
        CharacterBody sniper = Sniper(SniperSkills.explosiveAmmo);
        Fire(sniper, new Vector3(0f, 1.4f, 30f));
        // Right after the tap, the Weapon machine still holds the FireSnipe state.
        FireSnipe fired = Assert.IsType<FireSnipe>(Machine(sniper, "Weapon").state);

        byte[] written = Write(fired);
        FireSnipe copy = new FireSnipe();
        copy.OnDeserialize(new NetworkReader(written));
        // Reading the bytes back and writing them again must give the same bytes, and a fresh
        // FireSnipe must write different ones. This shows the written data carries the fired
        // volley and not defaults.
        Assert.Equal(written, Write(copy));
        Assert.NotEqual(written, Write(new FireSnipe()));
    }

    private static byte[] Write(FireSnipe state)
    {
        NetworkWriter writer = new NetworkWriter();
        state.OnSerialize(writer);
        return writer.ToArray();
    }
}
