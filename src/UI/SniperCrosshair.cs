/*
 * Builds the Sniper crosshair prefab once and binds the crosshair and scope settings. Create has
 * to run first. It binds every config entry and then assembles the UI hierarchy under a hidden
 * holder that survives scene loads. The Build helpers read nib shape, flip, dot and size only
 * while that happens, so changing those entries later does not alter the prefab already built. The
 * alpha, reload-indicator and zoom entries are read through properties on each access. BuildScope
 * creates the shared white sprite that Bar and Mark tint.
 */
using System;
using BepInEx.Configuration;
using RoR2.UI;
using SniperRevived.Assets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SniperRevived.UI {
    internal static class SniperCrosshair {
        /// <summary>
        /// Null until Create finishes. It is assigned only after every child and controller has
        /// been attached.
        /// </summary>
        internal static GameObject prefab;

        /// <summary>
        /// Nib shapes, flip, dot and size are read once, in BuildMain. The other entries are
        /// exposed through the properties below.
        /// </summary>
        static ConfigEntry<NibType> topNib;
        static ConfigEntry<NibType> leftNib;
        static ConfigEntry<NibType> rightNib;
        static ConfigEntry<bool> flip;
        static ConfigEntry<bool> showDot;
        static ConfigEntry<float> scale;
        static ConfigEntry<float> emptyAlpha;
        static ConfigEntry<float> badAlpha;
        static ConfigEntry<float> goodAlpha;
        static ConfigEntry<float> perfectAlpha;
        static ConfigEntry<float> reloadIndScale;
        static ConfigEntry<float> reloadIndXOffset;
        static ConfigEntry<float> reloadIndYOffset;
        static ConfigEntry<float> zoomSpeed;
        static ConfigEntry<bool> zoomNoPersist;

        /// <summary>
        /// A 1x1 white sprite created at the start of BuildScope. Bar, Mark and the charge bar tint
        /// it, so they depend on BuildScope having run first.
        /// </summary>
        static Sprite white;

        /// <summary>
        /// Each property reads .Value on every call, so it returns the current config value. Before
        /// Create binds the entries, these fields are null and reading the properties throws.
        /// </summary>
        internal static float EmptyAlpha => emptyAlpha.Value;
        internal static float BadAlpha => badAlpha.Value;
        internal static float GoodAlpha => goodAlpha.Value;
        internal static float PerfectAlpha => perfectAlpha.Value;
        internal static float ReloadIndicatorScale => reloadIndScale.Value;
        internal static float ReloadIndicatorX => reloadIndXOffset.Value;
        internal static float ReloadIndicatorY => reloadIndYOffset.Value;
        internal static float ZoomSpeed => zoomSpeed.Value;
        internal static bool ZoomNoPersist => zoomNoPersist.Value;

        /// <summary>
        /// Each access calls SniperAssets.Icon again. Nothing is cached in this class.
        /// </summary>
        internal static Sprite PipSprite => SniperAssets.Icon("ui/image 4.png");
        internal static Sprite HolderSprite => SniperAssets.Icon("ui/image 2.png");
        internal static Sprite BulletSprite => SniperAssets.Icon("ui/image 13.png");

        /// <summary>
        /// Binds the config entries first, because the Build helpers read those values while
        /// constructing the prefab.
        /// </summary>
        internal static void Create(ConfigFile config) {
            topNib = config.Bind("Crosshair", "Top nib type", NibType.Bar, "The shape of the upper crosshair nib");
            leftNib = config.Bind("Crosshair", "Left nib type", NibType.Bar, "The shape of the left crosshair nib");
            rightNib = config.Bind("Crosshair", "Right nib type", NibType.Bar, "The shape of the right crosshair nib");
            flip = config.Bind("Crosshair", "Flip Vertical", false, "Should the crosshair be inverted vertically?");
            showDot = config.Bind("Crosshair", "Dot in center", true, "Should the center dot be shown?");
            scale = config.Bind("Crosshair", "Size", 1f, "The overall size of the crosshair");
            emptyAlpha = config.Bind("Crosshair", "Empty Opacity", 1f, "0.0 - 1.0, the opacity of the empty reload indicator");
            badAlpha = config.Bind("Crosshair", "Bad Opacity", 1f, "0.0 - 1.0, the opacity of the bad reload indicator");
            goodAlpha = config.Bind("Crosshair", "Good Opacity", 1f, "0.0 - 1.0, the opacity of the good reload indicator");
            perfectAlpha = config.Bind("Crosshair", "Perfect Opacity", 1f, "0.0 - 1.0, the opacity of the perfect reload indicator");
            reloadIndScale = config.Bind("Crosshair", "Reload Indicator size", 1f, "The overall size of the reload indicator");
            reloadIndXOffset = config.Bind("Crosshair", "Reload Indicator X offset", 0f, "The position of the reload indicator on the X axis");
            reloadIndYOffset = config.Bind("Crosshair", "Reload Indicator Y offset", 45f, "The position of the reload indicator on the Y axis");
            zoomSpeed = config.Bind("Scope", "Zoom speed", 1f, "The speed that zoom changes");
            zoomNoPersist = config.Bind("Scope", "Reset zoom on scope", true, "Should scope reset to default zoom on each use?");

            // The holder is inactive, so the prefab and its components stay dormant and hidden
            // while stored. DontDestroyOnLoad keeps the holder across scene changes.
            var holder = new GameObject("SniperRevivedUiPrefabs");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            var root = Ui.Rect(holder.transform, "SniperRevivedCrosshair", Vector2.zero, Vector2.zero);
            root.gameObject.AddComponent<HudElement>();
            var controller = root.gameObject.AddComponent<CrosshairController>();
            // Empty arrays leave the stock CrosshairController with no spread sprites, stock
            // displays or remap images to drive.
            controller.spriteSpreadPositions = new CrosshairController.SpritePosition[0];
            controller.skillStockSpriteDisplays = new CrosshairController.SkillStockSpriteDisplay[0];
            controller.remapSprites = new RawImage[0];
            controller.maxSpreadAngle = 1f;

            // Later siblings draw on top in Unity UI. The build order therefore stacks the scope
            // overlay lowest, then the main crosshair, the reload holder and finally the partial
            // scope.
            BuildScope(root);
            BuildMain(root);
            // Placed at (0, 45), which matches the default of the Reload Indicator Y offset entry.
            var element = Ui.Rect(root, "ReloadIndHolder", new Vector2(0, 45), new Vector2(20, 20));
            var layout = element.gameObject.AddComponent<GridLayoutGroup>();
            layout.cellSize = new Vector2(25, 25);
            layout.childAlignment = TextAnchor.LowerCenter;
            layout.startCorner = GridLayoutGroup.Corner.UpperRight;
            layout.startAxis = GridLayoutGroup.Axis.Horizontal;
            // A single fixed row starting from the upper-right corner lays the reload icons side
            // by side in 25x25 cells.
            layout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            layout.constraintCount = 1;
            BuildPartialScope(root);
            // Added last, after every child it may look up already exists.
            root.gameObject.AddComponent<SniperCrosshairController>();
            prefab = root.gameObject;
        }

        /// <summary>
        /// Main is scaled by 0.6 times Size. For example, Size 1.5 gives a scale of 0.9. Flip
        /// rotates the whole group 180° about z, which turns the top nib to the bottom.
        /// </summary>
        private static void BuildMain(RectTransform root) {
            const float imgScale = 0.6f;
            var main = Ui.Rect(root, "Main", Vector2.zero, new Vector2(100f, 100f));
            main.localScale = new Vector3(imgScale * scale.Value, imgScale * scale.Value, 1f);
            main.localEulerAngles = new Vector3(0f, 0f, flip.Value ? 180f : 0f);
            // Each nib shape is offset upward inside its own container, and the container's z
            // rotation swings it around the center. At 0°, -120° and 120°, the three nibs sit
            // evenly spaced. A positive angle turns counterclockwise, so the 120° "left" nib ends
            // up at lower left.
            Nib(main, "NibT", 0f, topNib.Value);
            Nib(main, "NibR", -120f, rightNib.Value);
            Nib(main, "NibL", 120f, leftNib.Value);
            // Without the dot, the early return leaves only the nibs.
            if (!showDot.Value) return;
            var dot = Ui.Rect(main, "Dot", Vector2.zero, new Vector2(100, 100));
            // The black 25-unit disk is drawn before the white 15-unit disk, leaving a 5-unit
            // black ring around the fill.
            Circle(dot, "BG", 25, Color.black);
            Circle(dot, "Fill", 15, Color.white);
        }

        /// <summary>
        /// Any NibType other than the three handled cases hits the default branch. That leaves an
        /// empty, invisible container.
        /// </summary>
        private static void Nib(RectTransform main, string name, float angle, NibType type) {
            var nib = Ui.Rect(main, name, Vector2.zero, new Vector2(100, 100));
            nib.localEulerAngles = new Vector3(0f, 0f, angle);
            // A UV crop shared by both arrow variants. They differ only in vertical offset and
            // scale.
            var cropRect = new Rect(0.177f, 0.044f, 0.646f, 0.933f);
            switch (type) {
                default:
                    return;
                case NibType.ArrowShort: {
                    var arrow = Ui.Rect(nib, "ArrowShort", new Vector2(0, 39.87f), new Vector2(32.7f, 58.7f));
                    arrow.localScale = new Vector3(1, 0.6f, 1);
                    Ui.RawImage(arrow, SniperAssets.Icon("ui/image.png").texture, cropRect, Color.white);
                    return;
                }
                case NibType.ArrowLong: {
                    var arrow = Ui.Rect(nib, "ArrowLong", new Vector2(0, 34.7f), new Vector2(32.7f, 58.7f));
                    arrow.localScale = new Vector3(0.5f, 0.8f, 1);
                    Ui.RawImage(arrow, SniperAssets.Icon("ui/image.png").texture, cropRect, Color.white);
                    return;
                }
                case NibType.Bar: {
                    var bar = Ui.Rect(nib, "Bar", new Vector2(0, 32.8f), new Vector2(56.1f, 19.4f));
                    // The bar is rotated 90°, and its scale applies along its own axes. Its 56.1
                    // width shrinks to about 33.7 and now runs outward from the center, while its
                    // 19.4 height becomes about 9.7 across.
                    bar.localEulerAngles = new Vector3(0, 0, 90);
                    bar.localScale = new Vector3(0.6f, 0.5f, 1);
                    Ui.RawImage(bar, SniperAssets.Icon("ui/image 1.png").texture, new Rect(0.02f, 0.37f, 0.96f, 0.26f), Color.white);
                    return;
                }
            }
        }

        /// <summary>
        /// A disk is built from two copies of a half-circle sprite. Each piece spans the middle
        /// half of the width and half of the height, so a diameter of 25 gives two 12.5x12.5
        /// pieces. The piece anchored to the lower half is turned 180° so the two halves meet.
        /// </summary>
        private static void Circle(RectTransform parent, string name, float diameter, Color color) {
            var circle = Ui.Rect(parent, name, Vector2.zero, new Vector2(diameter, diameter));
            var sprite = SniperAssets.Icon("ui/image 12.png");
            var top = Ui.Stretch(circle, "HalfCirc", new Vector2(0.25f, 0f), new Vector2(0.75f, 0.5f), Vector2.zero);
            top.localEulerAngles = new Vector3(0, 0, 180);
            Ui.Image(top, sprite, color);
            var bottom = Ui.Stretch(circle, "HalfCirc", new Vector2(0.25f, 0.5f), new Vector2(0.75f, 1f), Vector2.zero);
            Ui.Image(bottom, sprite, color);
        }

        /// <summary>
        /// Both groups built here start inactive, so nothing in the partial scope shows until
        /// something enables them.
        /// </summary>
        private static void BuildPartialScope(RectTransform root) {
            var partialScope = Ui.Rect(root, "PartialScope", Vector2.zero, new Vector2(100, 100));
            var chargeAndReady = Ui.Rect(partialScope, "ChargeAndReadyHolder", Vector2.zero, new Vector2(100, 100));
            var hex = SniperAssets.Icon("ui/image 21.png");
            var hexComp = Ui.Stretch(chargeAndReady, "HexCompositeIndicator", Vector2.zero, Vector2.one, new Vector2(512, 600));
            Ui.Image(hexComp, hex, Color.white);
            var fillImage = Ui.Image(Ui.Stretch(hexComp, "CompositeIndicatorFill", Vector2.zero, Vector2.one, Vector2.zero), hex, Color.green);
            // A Radial360 fill starts at the bottom and sweeps clockwise. With fillAmount 0 none
            // of the green is drawn, while 0.5 would show half the hexagon.
            fillImage.type = Image.Type.Filled;
            fillImage.fillMethod = Image.FillMethod.Radial360;
            fillImage.fillOrigin = (int)Image.Origin360.Bottom;
            fillImage.fillClockwise = true;
            fillImage.fillAmount = 0f;
            chargeAndReady.gameObject.SetActive(false);
            var stockHolder = Ui.Rect(partialScope, "StockHolder", new Vector2(540, 0), new Vector2(500, 200));
            stockHolder.localEulerAngles = new Vector3(0f, 0f, 90f);
            var stockLayout = stockHolder.gameObject.AddComponent<GridLayoutGroup>();
            // Cells are 100 wide with -60 spacing, so each next cell starts 40 units after the
            // previous one and overlaps it by 60. The two fixed rows hold the stock icons, and the
            // 90° turn stands them vertically.
            stockLayout.padding = new RectOffset(-30, -30, 0, 0);
            stockLayout.cellSize = new Vector2(100, 100);
            stockLayout.spacing = new Vector2(-60, 0);
            stockLayout.childAlignment = TextAnchor.MiddleCenter;
            stockLayout.startCorner = GridLayoutGroup.Corner.LowerLeft;
            stockLayout.startAxis = GridLayoutGroup.Axis.Horizontal;
            stockLayout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            stockLayout.constraintCount = 2;
            stockHolder.gameObject.SetActive(false);
        }

        /// <summary>
        /// The overlay is built invisible twice over, with CanvasGroup alpha 0 and the object
        /// inactive. It also neither blocks raycasts nor takes input, so it never intercepts
        /// clicks.
        /// </summary>
        private static void BuildScope(RectTransform root) {
            // This has to come before any Bar or Mark call, because those tint this sprite.
            white = Ui.Sprite(UiTexture(Color.white));
            var overlay = Ui.Rect(root, "Overlay", Vector2.zero, Vector2.zero);
            var group = overlay.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0;
            group.blocksRaycasts = false;
            group.interactable = false;
            var shade = new Color(0f, 0f, 0f, 0.94f);
            // The four shade bars get zero position and size here, and nothing in this file lays
            // them out. They share the lens edge opacity of 0.94.
            Bar(overlay, "ShadeL", shade);
            Bar(overlay, "ShadeR", shade);
            Bar(overlay, "ShadeT", shade);
            Bar(overlay, "ShadeB", shade);

            var lens = Ui.Rect(overlay, "Lens", Vector2.zero, new Vector2(512f, 512f));
            // The full UV rect shows the whole generated lens texture.
            Ui.RawImage(lens, LensTexture(), new Rect(0f, 0f, 1f, 1f), Color.white);

            var reticle = Ui.Rect(lens, "Reticle", Vector2.zero, Vector2.zero);
            var line = new Color(0.78f, 0.93f, 0.82f, 0.9f);
            var dim = new Color(0.78f, 0.93f, 0.82f, 0.45f);
            Mark(reticle, "HL", new Vector2(-80f, 0f), new Vector2(150f, 1.5f), line);
            Mark(reticle, "HR", new Vector2(80f, 0f), new Vector2(150f, 1.5f), line);
            Mark(reticle, "VT", new Vector2(0f, 80f), new Vector2(1.5f, 150f), line);
            Mark(reticle, "VB", new Vector2(0f, -80f), new Vector2(1.5f, 150f), line);
            Mark(reticle, "Dot", Vector2.zero, new Vector2(3f, 3f), line);
            // Ticks sit at x = 10 + 36i, which gives 46, 82, 118 and 154 on each side. Even i gets
            // a taller (11) full-opacity tick, and odd i gets a shorter (6) half-opacity one.
            for (var i = 1; i <= 4; i++) {
                var x = 10f + i * 36f;
                var marker = i % 2 == 0 ? line : dim;
                var height = i % 2 == 0 ? 11f : 6f;
                Mark(reticle, "TL" + i, new Vector2(-x, 0f), new Vector2(1.5f, height), marker);
                Mark(reticle, "TR" + i, new Vector2(x, 0f), new Vector2(1.5f, height), marker);
            }

            var chargeBack = Ui.Rect(reticle, "Charge", new Vector2(0f, -36f), new Vector2(120f, 2f));
            Ui.Image(chargeBack, white, new Color(1f, 1f, 1f, 0.18f));
            // The fill's anchors run from (0,0) to (0,1) with zero offsets and a left pivot, so it
            // starts with zero width. Raising anchorMax.x toward 1 would grow it rightward across
            // the 120-unit back bar.
            var chargeFill = Ui.Stretch(chargeBack, "Fill", Vector2.zero, new Vector2(0f, 1f), Vector2.zero);
            chargeFill.pivot = new Vector2(0f, 0.5f);
            chargeFill.offsetMin = Vector2.zero;
            chargeFill.offsetMax = Vector2.zero;
            Ui.Image(chargeFill, white, new Color(0.55f, 0.95f, 0.62f, 0.95f));
            // These hold placeholder text until something updates them.
            ScopeText(reticle, "Range", new Vector2(0f, -58f), 18f, "0 m");
            ScopeText(reticle, "Magnification", new Vector2(168f, 0f), 16f, "1x");
            overlay.gameObject.SetActive(false);
        }

        private static void Bar(RectTransform parent, string name, Color color) {
            Ui.Image(Ui.Rect(parent, name, Vector2.zero, Vector2.zero), white, color);
        }

        private static void Mark(RectTransform parent, string name, Vector2 position, Vector2 size, Color color) {
            Ui.Image(Ui.Rect(parent, name, position, size), white, color);
        }

        /// <summary>
        /// Each label gets a fixed 160x28 box with centered text, no word wrap and no raycast
        /// target, so it cannot catch input.
        /// </summary>
        private static void ScopeText(RectTransform parent, string name, Vector2 position, float size, string text) {
            var t = Ui.Rect(parent, name, position, new Vector2(160f, 28f)).gameObject.AddComponent<HGTextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.alignment = TextAlignmentOptions.Center;
            t.color = new Color(0.78f, 0.93f, 0.82f, 0.8f);
            t.enableWordWrapping = false;
            t.raycastTarget = false;
        }

        /// <summary>
        /// Each pixel's distance from the texture center is normalized so that 1 is the inscribed
        /// circle's edge. Inside r = 0.865 the texture is clear, beyond 0.9 it is solid edge shade,
        /// and between them a 0.035-wide ring is drawn. At 512 px the ring is about 9 px wide
        /// (0.035 × 256).
        /// </summary>
        private static Texture2D LensTexture() {
            const int size = 512;
            var clear = new Color(0f, 0f, 0f, 0f);
            var edge = new Color(0f, 0f, 0f, 0.94f);
            var line = new Color(0.78f, 0.93f, 0.82f, 0.95f);
            var pixels = new Color[size * size];
            for (var y = 0; y < size; y++) {
                for (var x = 0; x < size; x++) {
                    // The +0.5 samples pixel centers. For example, x = 0 gives dx ≈ -0.998, and x
                    // = 511 gives ≈ 0.998.
                    float dx = (x + 0.5f) / size * 2f - 1f;
                    float dy = (y + 0.5f) / size * 2f - 1f;
                    var r = Mathf.Sqrt(dx * dx + dy * dy);
                    Color color;
                    if (r < 0.86499995f) {
                        color = clear;
                    } else if (r < 0.9f) {
                        // h runs from 0 to 1 across the ring. It fades from clear to the line
                        // color over the first 35%, peaking near r ≈ 0.877, then darkens into the
                        // edge color.
                        var h = (r - 0.86499995f) / 0.035f;
                        color = h < 0.35f ? Color.Lerp(clear, line, h / 0.35f) : Color.Lerp(line, edge, (h - 0.35f) / 0.65f);
                    } else {
                        color = edge;
                    }
                    // Rows are stored bottom first, at y * size + x, which is the order SetPixels
                    // expects.
                    pixels[y * size + x] = color;
                }
            }
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            texture.SetPixels(pixels);
            // No mipmaps are built. The second argument drops the CPU-side copy after upload, so
            // the texture cannot be read or edited afterward.
            texture.Apply(false, true);
            return texture;
        }

        /// <summary>
        /// Builds a single-pixel texture of the given color. It stays readable because Apply is
        /// called with false for the second argument.
        /// </summary>
        private static Texture2D UiTexture(Color color) {
            var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.SetPixel(0, 0, color);
            texture.Apply(false, false);
            return texture;
        }
    }
}
