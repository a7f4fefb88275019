/*
 * Adds a reload timing bar to the HUD of a player whose target body has a SniperController.
 * OnHudTargetChanged attaches at most one bar per HUD, and Create builds its hidden hierarchy.
 * From then on, LateUpdate polls the HUD's current target every frame. The bar is shown only for a
 * locally controlled body whose controller reports BarVisible, and the handle slides to the
 * controller's fraction. Background sprites are built once per ReloadParams object in a static
 * cache shared by all HUDs, and the handle sprite is a single shared instance.
 */
using System.Collections.Generic;
using R2API.Utils;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SniperRevived.UI
{
    public class ReloadBar : MonoBehaviour
    {
        const string ClusterPath = "MainContainer/MainUIArea/SpringCanvas/BottomCenterCluster";

        /// <summary>
        /// Colors of the generated bar texture: frame border, empty track, perfect zone and good
        /// zone.
        /// </summary>
        static readonly Color BarBorderColor = new Color(0f, 0f, 0f, 0.7f);
        static readonly Color BarBackgroundColor = new Color(0.05f, 0.05f, 0.05f, 0.6f);
        static readonly Color BarPerfectColor = new Color(0.7f, 0.9f, 0.8f, 0.8f);
        static readonly Color BarGoodColor = new Color(0.5f, 0.5f, 0.5f, 0.7f);

        /// <summary>
        /// Static, so a sprite built for one reload parameter set is reused by every HUD and every
        /// later frame.
        /// </summary>
        static readonly Dictionary<Components.ReloadParams, Sprite> backgrounds = new Dictionary<Components.ReloadParams, Sprite>();
        static Sprite handleSprite;

        private HUD hud;
        private GameObject barHolder;
        private Image background;
        private RectTransform handle;
        private GameObject trackedObject;
        private CharacterBody body;
        private Components.SniperController controller;
        private Components.ReloadParams shownParams;

        internal static void OnHudTargetChanged(HUD hud)
        {
            if (!hud) return;
            GameObject target = hud.targetBodyObject;
            if (!target || !target.GetComponent<Components.SniperController>()) return;
            // The search includes inactive children, so a hidden bar from an earlier target still
            // counts and no duplicate is made.
            if (hud.GetComponentInChildren<ReloadBar>(true)) return;
            Create(hud);
        }

        private static void Create(HUD hud)
        {
            Transform cluster = hud.transform.Find(ClusterPath);
            if (!cluster)
            {
                // A HUD without that path still gets the bar, parented to the HUD root.
                SniperRevivedPlugin.Log.LogWarning("HUD has no MainContainer/MainUIArea/SpringCanvas/BottomCenterCluster; reload bar placed on the HUD root");
                cluster = hud.transform;
            }

            RectTransform barObject = Ui.Rect(cluster, "SniperRevivedReloadBar", Vector2.zero, new Vector2(512, 64));
            barObject.localPosition = new Vector3(0f, 256f, 0f);
            // Half scale, so the 512 by 64 bar covers 256 by 32 units in the cluster.
            barObject.localScale = new Vector3(0.5f, 0.5f, 1f);

            RectTransform holder = Ui.Stretch(barObject, "BarHolder", Vector2.zero, Vector2.one, Vector2.zero);
            holder.localPosition = new Vector3(0f, 330f, 0f);

            Image background = Ui.Image(Ui.Stretch(holder, "Background", new Vector2(0f, 0.1f), new Vector2(1f, 0.9f), Vector2.zero), null, Color.white);

            RectTransform slideArea = Ui.Stretch(holder, "Handle Slide Area", Vector2.zero, Vector2.one, Vector2.zero);
            RectTransform handle = Ui.Stretch(slideArea, "Handle", Vector2.zero, new Vector2(0f, 1f), new Vector2(16f, 0f));
            Ui.Image(handle, HandleSprite(), Color.white);

            // The holder starts hidden; LateUpdate turns it on only when every visibility
            // condition holds.
            holder.gameObject.SetActive(false);

            ReloadBar component = barObject.gameObject.AddComponent<ReloadBar>();
            component.hud = hud;
            component.barHolder = holder.gameObject;
            component.background = background;
            component.handle = handle;
        }

        /// <summary>
        /// The bar object outlives target changes, so the body and controller are re-fetched
        /// whenever the HUD's target differs from the cached one.
        /// </summary>
        private void LateUpdate()
        {
            GameObject target = hud ? hud.targetBodyObject : null;
            if (target != trackedObject)
            {
                trackedObject = target;
                body = target ? target.GetComponent<CharacterBody>() : null;
                controller = target ? target.GetComponent<Components.SniperController>() : null;
            }

            // hasEffectiveAuthority limits the bar to the body this client controls; spectating
            // another player's sniper keeps it hidden.
            bool visible = controller && body && body.hasEffectiveAuthority && controller.BarVisible;
            Ui.SetActive(barHolder, visible);
            if (!visible) return;

            // A reference compare avoids a dictionary lookup every frame; the background changes
            // only when the controller switches to another params object.
            if (!ReferenceEquals(controller.reload, shownParams))
            {
                shownParams = controller.reload;
                background.sprite = BackgroundSprite(shownParams);
            }

            // Clamping keeps the handle inside the track, so a fraction of 1.3 draws at the right
            // end and -0.2 at the left.
            float fraction = Mathf.Clamp01(controller.BarFraction);
            // Setting both anchors to the same x pins the handle at that point of the slide area;
            // a fraction of 0.25 places it a quarter of the way along.
            handle.anchorMin = new Vector2(fraction, 0f);
            handle.anchorMax = new Vector2(fraction, 1f);
        }

        private static Sprite BackgroundSprite(Components.ReloadParams reload)
        {
            // A texture is generated only on the first request for a given params key; later calls
            // return the cached sprite.
            if (!backgrounds.TryGetValue(reload, out Sprite sprite))
            {
                // The perfect region is listed before the good region; both take their start and
                // end from the reload params.
                sprite = Ui.Sprite(Ui.BarTexture(512, 64, 8, 5, BarBorderColor, BarBackgroundColor, 4,
                    new Ui.ColorRegion(reload.perfectStart, reload.perfectEnd, BarPerfectColor),
                    new Ui.ColorRegion(reload.goodStart, reload.goodEnd, BarGoodColor)));
                backgrounds[reload] = sprite;
            }
            return sprite;
        }

        private static Sprite HandleSprite()
        {
            // The Unity null check also rebuilds the sprite if the cached one was destroyed.
            if (!handleSprite)
            {
                handleSprite = Ui.Sprite(Ui.BarTexture(128, 640, 64, 16, Color.black, Color.white, 4));
            }
            return handleSprite;
        }
    }
}
