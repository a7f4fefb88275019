// Stand-in of the Unity engine: Color and Gradient.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color Lerp(Color x, Color y, float t) => LerpUnclamped(x, y, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color x, Color y, float t) =>
            new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public enum GradientMode { Blend, Fixed, PerceptualBlend }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode;
        public Color Evaluate(float time)
        {
            Color c = Sample(colorKeys, k => k.time, k => k.color, time, Color.white);
            c.a = Sample(alphaKeys, k => k.time, k => new Color(0, 0, 0, k.alpha), time, Color.white).a;
            return c;
        }
        Color Sample<K>(K[] keys, Func<K, float> t, Func<K, Color> v, float time, Color none)
        {
            if (keys == null || keys.Length == 0) return none;
            var s = (K[])keys.Clone();
            Array.Sort(s, (p, q) => t(p).CompareTo(t(q)));
            if (time <= t(s[0])) return v(s[0]);
            for (int i = 1; i < s.Length; i++)
                if (time <= t(s[i]))
                {
                    // PerceptualBlend falls through to plain linear blending here; Unity blends
                    // that mode in a perceptual color space.
                    if (mode == GradientMode.Fixed) return v(s[i]);
                    float span = t(s[i]) - t(s[i - 1]);
                    return Color.LerpUnclamped(v(s[i - 1]), v(s[i]), span > 0 ? (time - t(s[i - 1])) / span : 1);
                }
            return v(s[s.Length - 1]);
        }
    }
}
