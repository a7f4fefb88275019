/*
 * Drives the Sniper through reloading, partial scope and full scope, and checks the HUD pieces the
 * mod adds. These are the reload bar in the bottom centre cluster, the crosshair's nibs, reload
 * indicators and scope panels, and the camera overlay that refracts the view. Every element is
 * found by a path under Host.hud or the crosshair transform, so renaming a child breaks these
 * lookups.
 */
using RoR2;
using RoR2.UI;
using SniperRevived.Assets;
using SniperRevived.Components;
using SniperRevived.Content;
using SniperRevived.States;
using SniperRevived.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SniperRevived.Tests;

public class HudTests : GameTest
{
    private static Transform Crosshair() => Host.hud.GetComponentInChildren<SniperCrosshairController>().transform;

    /// <summary>
    /// Holds secondary for 0.1 s, scrolls up by 10 for one frame, then waits half a second. The
    /// scroll is reset so later frames see none. Secondary is never released here.
    /// </summary>
    private static void ScrollIntoScope()
    {
        Host.Press(SkillSlot.Secondary);
        Host.Step(0.1f);
        Input.mouseScrollDelta = new Vector2(0f, 10f);
        Host.Step(1 / 60f);
        Input.mouseScrollDelta = Vector2.zero;
        Host.Step(0.5f);
    }

    [Fact]
    public void ReloadBar_ShowsTheReloadWindows_WhileTheChamberIsOpen()
    {
        CharacterBody sniper = Sniper();
        SniperController controller = Controller(sniper);
        Transform bar = Host.hud.transform.Find("MainContainer/MainUIArea/SpringCanvas/BottomCenterCluster/SniperRevivedReloadBar");
        GameObject holder = bar.Find("BarHolder").gameObject;
        Assert.False(holder.activeSelf);

        AimAt(sniper, new Vector3(0f, 1.4f, 30f));
        Tap(SkillSlot.Primary);
        // After firing, the test waits until the controller allows a reload, then 0.2 s more
        // before the bar's holder must show.
        StepUntil(() => controller.CanReload);
        Host.Step(0.2f);
        Assert.True(holder.activeSelf);

        Texture2D background = holder.transform.Find("Background").GetComponent<Image>().sprite.texture;
        // Pixels are picked at 8 plus a fraction of 496 on row 32: 8+0.325*496 gives x 169, in the
        // highlighted window, and 8+0.5*496 gives x 256, in grey. Pixel 1 lies outside the track
        // and must be clear.
        Assert.Equal(new Color(0.7f, 0.9f, 0.8f, 0.8f), background.GetPixel(8 + (int)(0.325f * 496), 32));
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.7f), background.GetPixel(8 + (int)(0.5f * 496), 32));
        Assert.Equal(Color.clear, background.GetPixel(1, 32));
        RectTransform handle = (RectTransform)holder.transform.Find("Handle Slide Area/Handle");
        // The handle's left anchor follows BarFraction to three decimal places.
        Assert.Equal(controller.BarFraction, handle.anchorMin.x, 3);

        // The second tap reloads. The holder hides one frame after the controller can fire again.
        Tap(SkillSlot.Primary);
        StepUntil(() => controller.CanFire);
        Host.Step(1 / 60f);
        Assert.False(holder.activeSelf);
    }

    [Fact]
    public void Crosshair_ShowsNibsReloadIndicatorAndPartialScope()
    {
        CharacterBody sniper = Sniper(SniperSkills.magSnipe);
        Transform crosshair = Crosshair();
        foreach (string nib in new[] { "NibT", "NibR", "NibL" })
            Assert.NotNull(crosshair.Find("Main/" + nib + "/Bar"));
        Assert.NotNull(crosshair.Find("Main/Dot/BG"));
        // The holder has four reload indicator children, anchored 45 units above the centre.
        Assert.Equal(4, crosshair.Find("ReloadIndHolder").childCount);
        Assert.Equal(new Vector2(0f, 45f), ((RectTransform)crosshair.Find("ReloadIndHolder")).anchoredPosition);

        Host.Press(SkillSlot.Secondary);
        Host.Step(0.2f);
        // Holding secondary for 0.2 s gives a partial scope, not the overlay. The hex fill shows
        // ReadyFraction, and with magSnipe loaded a single stock pip shows.
        SteadyAim scope = Controller(sniper).activeScope;
        Assert.True(crosshair.Find("PartialScope/ChargeAndReadyHolder").gameObject.activeSelf);
        Image fill = crosshair.Find("PartialScope/ChargeAndReadyHolder/HexCompositeIndicator/CompositeIndicatorFill").GetComponent<Image>();
        Assert.Equal(scope.ReadyFraction, fill.fillAmount, 2);
        Transform stock = crosshair.Find("PartialScope/StockHolder");
        Assert.True(stock.gameObject.activeSelf);
        Assert.Equal(1, stock.childCount);
        Assert.Same(SniperCrosshair.PipSprite, stock.GetChild(0).GetComponent<Image>().sprite);
        Assert.False(crosshair.Find("Overlay").gameObject.activeSelf);

        Host.Release(SkillSlot.Secondary);
        Host.Step(0.1f);
        // Releasing secondary hides the charge holder within 0.1 s.
        Assert.False(crosshair.Find("PartialScope/ChargeAndReadyHolder").gameObject.activeSelf);
    }

    [Fact]
    public void ScopeOverlay_FadesIn_ReadingRangeAndMagnification()
    {
        CharacterBody sniper = Sniper();
        CharacterBody enemy = Spawn(new Vector3(0f, 0f, 20f));
        AimAt(sniper, HurtBoxPosition(enemy));
        Transform crosshair = Crosshair();

        ScrollIntoScope();
        SteadyAim scope = Controller(sniper).activeScope;
        Assert.True(scope.InScope);
        Transform overlay = crosshair.Find("Overlay");
        Assert.True(overlay.gameObject.activeSelf);
        Assert.True(overlay.GetComponent<CanvasGroup>().alpha > 0.9f);
        // In full scope the main crosshair hides while the overlay is nearly opaque.
        Assert.False(crosshair.Find("Main").gameObject.activeSelf);
        Assert.Equal(scope.Magnification.ToString("0.0") + "x", overlay.Find("Lens/Reticle/Magnification").GetComponent<HGTextMeshProUGUI>().text);
        // The range text is in whole metres, here 19 m for the enemy spawned 20 units away.
        Assert.Equal("19 m", overlay.Find("Lens/Reticle/Range").GetComponent<HGTextMeshProUGUI>().text);
        // The charge fill's right anchor equals ChargeFraction.
        Assert.Equal(scope.ChargeFraction, ((RectTransform)overlay.Find("Lens/Reticle/Charge/Fill")).anchorMax.x, 3);
    }

    [Fact]
    public void ScopeOverlay_RefractsTheCameraOnlyWhileScoped()
    {
        Sniper();
        Assert.NotNull(Host.cameraRig.sceneCam.GetComponent<ScopeOverlay>());
        ComputeShader shader = SniperAssets.bundle.LoadAsset<ComputeShader>("assets/__export/shaders/computerefractblur.compute");
        // Counts are taken before stepping. Out of scope, a frame adds one blit and no compute
        // dispatch.
        int dispatches = shader.dispatches.Count, blits = Graphics.blits.Count;

        Host.Step(1 / 60f);
        Assert.Equal(dispatches, shader.dispatches.Count);
        Assert.Equal(blits + 1, Graphics.blits.Count);

        ScrollIntoScope();
        dispatches = shader.dispatches.Count;
        Host.Step(1 / 60f);
        Assert.Equal(dispatches + 1, shader.dispatches.Count);
        // In scope, each frame dispatches the refraction shader once, with 240 by 135 by 1 groups.
        Assert.Equal((240, 135, 1), (shader.dispatches[^1].x, shader.dispatches[^1].y, shader.dispatches[^1].z));
    }
}
