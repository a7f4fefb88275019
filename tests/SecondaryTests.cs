/*
 * Checks the secondary scope skills through held inputs on the harness. Steady Aim builds charge
 * after an initial delay, and the next shot spends that charge and a stock. After release it keeps
 * a decaying carried charge, and the scope goes idle on death. Quickscope multiplies shots while
 * stocks remain, and scrolling zooms through a single camera override. ShotAt measures one primary
 * shot as the change in Lost, so it works on a target that was already hit.
 */
using EntityStates;
using RoR2;
using SniperRevived.Components;
using SniperRevived.Content;
using SniperRevived.States;
using StandIn;
using UnityEngine;
using Xunit;

namespace SniperRevived.Tests;

public class SecondaryTests : GameTest
{
    private static float ShotAt(CharacterBody target)
    {
        float before = Lost(target);
        Tap(SkillSlot.Primary);
        return Lost(target) - before;
    }

    [Fact]
    public void SteadyAim_ChargedShot_HitsHarder_SpendingChargeAndStock()
    {
        // The magazine primary lets the plain and the charged shot fire without a reload between
        // them.
        CharacterBody sniper = Sniper(SniperSkills.magSnipe);
        CharacterBody enemy = Spawn(new Vector3(0f, 0f, 15f));
        AimAt(sniper, HurtBoxPosition(enemy));
        float plain = ShotAt(enemy);

        Host.Press(SkillSlot.Secondary);
        Host.Step(0.4f);
        SteadyAim scope = Controller(sniper).activeScope;
        // There is no charge after 0.4 seconds; it only shows after the further 2 seconds.
        Assert.Equal(0f, scope.ChargeFraction, 3);
        Host.Step(2f);
        Assert.True(scope.ChargeFraction > 0.2f);

        float charged = ShotAt(enemy);
        Assert.True(charged > plain * 1.5f);
        Assert.Equal(0, sniper.skillLocator.secondary.stock);
        Assert.Equal(0f, scope.ChargeFraction, 3);
    }

    [Fact]
    public void SteadyAim_Release_CarriesTheChargeThatDecays_AndDeathIdlesTheScope()
    {
        CharacterBody sniper = Sniper();
        SniperController controller = Controller(sniper);
        Host.Press(SkillSlot.Secondary);
        Host.Step(2f);
        float charge = controller.activeScope.ChargeFraction;
        Host.Release(SkillSlot.Secondary);
        Host.Step(0.1f);

        Assert.IsType<Idle>(Machine(sniper, "Scope").state);
        Assert.Null(controller.activeScope);
        // The 0.1 seconds after release already decays the carried value a little, so it lies
        // between 90% and 100% of the charge at release.
        Assert.InRange(controller.carriedCharge, charge * 0.9f, charge);
        Host.Step(3f);
        float decayed = controller.carriedCharge;
        Assert.True(decayed < charge * 0.8f);

        Host.Press(SkillSlot.Secondary);
        Host.Step(0.1f);
        // A new scope picks up the decayed carried charge instead of starting from zero.
        Assert.Equal(decayed, controller.activeScope.ChargeFraction, 2);

        sniper.healthComponent.TakeDamage(new DamageInfo { damage = 100000f, position = sniper.corePosition });
        Host.Step(0.1f);
        Assert.IsType<Idle>(Machine(sniper, "Scope").state);
    }

    [Fact]
    public void Quickscope_BoostsShotsBy075_SpendingAStock_PlainWithNone()
    {
        CharacterBody sniper = Sniper(SniperSkills.magSnipe, SniperSkills.quickscope);
        CharacterBody enemy = Spawn(new Vector3(0f, 0f, 15f));
        AimAt(sniper, HurtBoxPosition(enemy));
        GenericSkill secondary = sniper.skillLocator.secondary;
        Assert.Equal(4, secondary.stock);
        float plain = Taken(sniper.damage * 2.5f * 1.5f, enemy);

        Host.Press(SkillSlot.Secondary);
        Host.Step(0.4f);
        // A scoped shot with stock left deals 1.75 times the plain shot, a 0.75 boost, and spends
        // one of the four stocks.
        Assert.Equal(plain * 1.75f, ShotAt(enemy), 2);
        Assert.Equal(3, secondary.stock);

        // The scope is still held here, yet with no stock the shot falls back to the plain amount.
        secondary.stock = 0;
        Host.Step(0.5f);
        Assert.Equal(plain, ShotAt(enemy), 2);
    }

    [Fact]
    public void Scroll_ZoomsIntoTheScopeBand_ThroughACameraOverride()
    {
        CharacterBody sniper = Sniper();
        CameraTargetParams camera = sniper.GetComponent<CameraTargetParams>();
        Host.Press(SkillSlot.Secondary);
        Host.Step(0.1f);
        SteadyAim scope = Controller(sniper).activeScope;
        Assert.Single(camera.overrides);
        Assert.False(scope.InScope);
        float shoulder = scope.Magnification;

        // Scrolls up for one frame, then clears the input so the following half second sees no
        // further scroll.
        Input.mouseScrollDelta = new Vector2(0f, 10f);
        Host.Step(1 / 60f);
        Input.mouseScrollDelta = Vector2.zero;
        Host.Step(0.5f);
        Assert.True(scope.InScope);
        Assert.True(scope.Magnification > shoulder);
        Assert.True(camera.overrides[0].cameraParamsData.fov.value < 60f);

        Host.Release(SkillSlot.Secondary);
        Host.Step(0.1f);
        Assert.Empty(camera.overrides);
        Host.Press(SkillSlot.Secondary);
        Host.Step(0.1f);
        // Zoom does not carry across presses: the new scope starts outside the scope band.
        Assert.False(Controller(sniper).activeScope.InScope);
    }
}
