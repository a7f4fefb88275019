/*
 * Each LateUpdate finds the SniperController on the HUD element's target body and copies its scope
 * and magazine state into the crosshair's parts, which Awake finds once by path. When the scope is
 * fully in, the overlay fades in and the main crosshair hides. A scope that exists but is not in
 * shows the partial scope and the secondary's stock pips instead. The pip and bullet images are
 * built in code, kept in lists, and resized every frame to the secondary's maximum stock and the
 * magazine size.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using SniperRevived.Components;
using SniperRevived.States;
using UnityEngine;
using UnityEngine.UI;

namespace SniperRevived.UI
{
    // Drives the crosshair's parts for the body its HUD element targets: the scope overlay, the partial scope, the
    // secondary's stock pips and the reload indicator.
    public class SniperCrosshairController : MonoBehaviour
    {
        private const float FadeSpeed = 8f;
        private const float RangeDistance = 1000f;

        private HudElement hudElement;
        private GameObject main;
        private GameObject overlay;
        private CanvasGroup overlayGroup;
        private RectTransform chargeFill;
        private HGTextMeshProUGUI range;
        private HGTextMeshProUGUI magnification;
        private GameObject chargeAndReady;
        private Image compositeFill;
        private RectTransform stockHolder;
        private RectTransform reloadHolder;
        private readonly List<Image> pips = new List<Image>();
        private readonly List<Image> bullets = new List<Image>();

        private void Awake()
        {
            hudElement = GetComponent<HudElement>();
            // Each path must exist under this object: Find returns null for a missing child, and
            // the member access after it then throws.
            main = transform.Find("Main").gameObject;
            overlay = transform.Find("Overlay").gameObject;
            overlayGroup = overlay.GetComponent<CanvasGroup>();
            chargeFill = (RectTransform)overlay.transform.Find("Lens/Reticle/Charge/Fill");
            range = overlay.transform.Find("Lens/Reticle/Range").GetComponent<HGTextMeshProUGUI>();
            magnification = overlay.transform.Find("Lens/Reticle/Magnification").GetComponent<HGTextMeshProUGUI>();
            chargeAndReady = transform.Find("PartialScope/ChargeAndReadyHolder").gameObject;
            compositeFill = chargeAndReady.transform.Find("HexCompositeIndicator/CompositeIndicatorFill").GetComponent<Image>();
            stockHolder = (RectTransform)transform.Find("PartialScope/StockHolder");
            reloadHolder = (RectTransform)transform.Find("ReloadIndHolder");
        }

        private void LateUpdate()
        {
            CharacterBody body = hudElement ? hudElement.targetCharacterBody : null;
            SniperController controller = body ? body.GetComponent<SniperController>() : null;
            // Without a controller nothing is touched, so every part keeps whatever state it last
            // had.
            if (!controller)
            {
                return;
            }

            SteadyAim scope = controller.activeScope;
            bool scoped = scope != null && scope.InScope;

            // Alpha moves 8 per second toward its goal. At 60 fps that is about 0.133 per frame,
            // so a full fade takes 0.125 s.
            float alpha = Mathf.MoveTowards(overlayGroup.alpha, scoped ? 1f : 0f, FadeSpeed * Time.deltaTime);
            overlayGroup.alpha = alpha;
            // The overlay is switched off only once alpha reaches zero, so the fade-out stays
            // visible.
            Ui.SetActive(overlay, alpha > 0f);
            Ui.SetActive(main, !scoped);
            if (scoped)
            {
                // The fill's right anchor follows ChargeFraction, so the bar's width tracks the
                // charge.
                chargeFill.anchorMax = new Vector2(scope.ChargeFraction, 1f);
                range.text = Range(body) + " m";
                magnification.text = scope.Magnification.ToString("0.0") + "x";
            }

            bool partial = scope != null && !scoped;
            Ui.SetActive(chargeAndReady, partial);
            if (partial)
            {
                // One fill serves both phases: it shows ReadyFraction until the scope is ready,
                // then ChargeFraction.
                compositeFill.fillAmount = scope.IsReady ? scope.ChargeFraction : scope.ReadyFraction;
            }

            GenericSkill secondary = body.skillLocator ? body.skillLocator.secondary : null;
            Ui.SetActive(stockHolder.gameObject, partial && secondary);
            if (partial && secondary)
            {
                Fill(pips, stockHolder, secondary.maxStock);
                for (int i = 0; i < pips.Count; i++)
                {
                    // The first stock slots get the pip sprite and the rest get the holder sprite.
                    // With a maximum stock of 3 and 1 in stock, one pip and two holders show.
                    pips[i].sprite = i < secondary.stock ? SniperCrosshair.PipSprite : SniperCrosshair.HolderSprite;
                }
            }

            // Scale and position are read again every frame, so changes to the SniperCrosshair
            // values show up on the next frame.
            reloadHolder.localScale = Vector3.one * SniperCrosshair.ReloadIndicatorScale;
            reloadHolder.anchoredPosition = new Vector2(SniperCrosshair.ReloadIndicatorX, SniperCrosshair.ReloadIndicatorY);
            Fill(bullets, reloadHolder, controller.magazineSize);
            float loadedAlpha = TierAlpha(controller.loadedTier);
            for (int i = 0; i < bullets.Count; i++)
            {
                // A bullet counts as loaded only if a round is chambered and its index is below
                // rounds. A magazine of 5 with 3 rounds at the Good tier shows three bullets at
                // GoodAlpha and two at EmptyAlpha. With no round chambered, all five show empty.
                bool loaded = controller.RoundChambered && i < controller.rounds;
                bullets[i].color = new Color(1f, 1f, 1f, loaded ? loadedAlpha : SniperCrosshair.EmptyAlpha);
            }
        }

        // Distance in metres to what the aim ray meets, or "--" when it meets nothing.
        private static string Range(CharacterBody body)
        {
            if (!body.inputBank)
            {
                return "--";
            }

            // The ray goes up to 1000 m against the world and entity hurt-box layers and ignores
            // triggers. The distance is rounded to whole metres, so 12.6 shows as 13.
            Ray ray = body.inputBank.GetAimRay();
            int mask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            return Physics.Raycast(ray, out RaycastHit hit, RangeDistance, mask, QueryTriggerInteraction.Ignore)
                ? Mathf.RoundToInt(hit.distance).ToString()
                : "--";
        }

        private static float TierAlpha(ReloadTier tier)
        {
            switch (tier)
            {
                case ReloadTier.Perfect:
                    return SniperCrosshair.PerfectAlpha;
                case ReloadTier.Good:
                    return SniperCrosshair.GoodAlpha;
                // Any tier other than Perfect or Good falls to the bad alpha.
                default:
                    return SniperCrosshair.BadAlpha;
            }
        }

        // Keeps one image per slot under the holder.
        private static void Fill(List<Image> images, RectTransform holder, int count)
        {
            while (images.Count < count)
            {
                // New slots are 25 by 25, named by their index, and placed at the holder's centre;
                // this code sets no spacing between them.
                RectTransform slot = Ui.Rect(holder, "Slot" + images.Count, Vector2.zero, new Vector2(25f, 25f));
                // The bullet sprite is only a starting image; pips get their sprite replaced by
                // the caller.
                images.Add(Ui.Image(slot, SniperCrosshair.BulletSprite, Color.white));
            }

            while (images.Count > count)
            {
                // Removing from the end lets the surviving images keep their indices. A count of
                // zero removes them all.
                Destroy(images[images.Count - 1].gameObject);
                images.RemoveAt(images.Count - 1);
            }
        }
    }
}
