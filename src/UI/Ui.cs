/*
 * Static helpers that build HUD parts in code: rect transforms under a parent, image components on
 * them, and bar textures drawn pixel by pixel. Rect and Stretch both go through NewRect, which
 * parents the new object with worldPositionStays false, so its layout is taken relative to the
 * parent. BarTexture returns a new texture that Sprite can wrap for an Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SniperRevived.UI
{
    // Small builders for the HUD parts made in code.
    internal static class Ui
    {
        /// <summary>
        /// Start and end are fractions of the bar's inner width, and both ends count as inside.
        /// Where regions overlap, the one later in the list wins.
        /// </summary>
        internal struct ColorRegion
        {
            internal readonly float start;
            internal readonly float end;
            internal readonly Color color;

            internal ColorRegion(float start, float end, Color color)
            {
                this.start = start;
                this.end = end;
                this.color = color;
            }
        }

        // A centred rect at a position, of a size.
        internal static RectTransform Rect(Transform parent, string name, Vector2 position, Vector2 size)
        {
            RectTransform rect = NewRect(parent, name);
            // With both anchors at the centre, anchoredPosition is an offset from the parent's
            // centre and sizeDelta is the full size.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        // A rect spanning its anchors, grown by sizeDelta.
        internal static RectTransform Stretch(RectTransform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta)
        {
            RectTransform rect = NewRect(parent, name);
            rect.anchorMin = anchorMin;
            // With the anchors apart, sizeDelta adds to their span. For example, anchors from
            // (0,0) to (1,1) with a sizeDelta of (-10,-10) give a rect 10 units smaller than the
            // parent on each axis, centred because the position is zero.
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = sizeDelta;
            return rect;
        }

        internal static Image Image(RectTransform rect, Sprite sprite, Color color)
        {
            Image image = rect.gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.color = color;
            return image;
        }

        internal static RawImage RawImage(RectTransform rect, Texture texture, Rect uvRect, Color color)
        {
            RawImage image = rect.gameObject.AddComponent<RawImage>();
            image.texture = texture;
            image.uvRect = uvRect;
            image.color = color;
            return image;
        }

        internal static Sprite Sprite(Texture2D texture)
        {
            // The sprite covers the whole texture, with its pivot at the centre.
            return UnityEngine.Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        // A bordered bar: transparent margins (marginX and marginY in all, split between both sides), a border of
        // borderWidth, the fill, and the regions painted over the inside between their fractions of its width.
        internal static Texture2D BarTexture(int width, int height, int marginX, int marginY, Color border, Color fill, int borderWidth,
            params ColorRegion[] regions)
        {
            // Any odd extra margin pixel goes to the right or top. For example, width 100 with
            // marginX 5 gives left 2 and right 97, so columns 2 to 96 are painted, with 2 clear
            // columns on the left and 3 on the right.
            int left = marginX / 2, right = width - (marginX - left);
            int bottom = marginY / 2, top = height - (marginY - bottom);
            int innerLeft = left + borderWidth, innerRight = right - borderWidth;
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color color = Color.clear;
                    if (x >= left && x < right && y >= bottom && y < top)
                    {
                        bool inside = x >= innerLeft && x < innerRight && y >= bottom + borderWidth && y < top - borderWidth;
                        color = inside ? fill : border;
                        if (inside)
                        {
                            // f is measured at pixel centres, so it stays inside 0 to 1. With
                            // inner columns from 3 to 95 (width 92), x = 3 gives about 0.005 and x
                            // = 94 gives about 0.995.
                            float f = (x - innerLeft + 0.5f) / (innerRight - innerLeft);
                            foreach (ColorRegion region in regions)
                            {
                                // Each matching region overwrites the colour, so the last match in
                                // the list is the one that shows.
                                if (f >= region.start && f <= region.end)
                                    color = region.color;
                            }
                        }
                    }
                    // Rows are stored bottom row first and left to right, which is the order
                    // Texture2D.SetPixels reads.
                    pixels[y * width + x] = color;
                }
            }

            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };
            texture.SetPixels(pixels);
            // Apply builds no mipmaps and keeps the texture readable on the CPU.
            texture.Apply(false, false);
            return texture;
        }

        internal static void SetActive(GameObject gameObject, bool active)
        {
            // Null or destroyed objects are skipped, and SetActive is called only when the state
            // actually changes.
            if (gameObject && gameObject.activeSelf != active)
                gameObject.SetActive(active);
        }

        private static RectTransform NewRect(Transform parent, string name)
        {
            RectTransform rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            return rect;
        }
    }
}
