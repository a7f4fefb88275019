// Stand-in of the Unity engine: Rect, RectOffset, Ray, LayerMask, Input, Screen, small enums, UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public static class Input
    {
        public static Vector2 mouseScrollDelta;
    }

    public static class Screen
    {
        /// <summary>
        /// Stay at 1920 by 1080 unless code assigns them; Unity reports the real window size and
        /// lets no code assign these.
        /// </summary>
        public static int width = 1920, height = 1080;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners;
        public void AddListener(UnityAction call) => (listeners ??= new List<UnityAction>()).Add(call);
        public void Invoke() { if (listeners != null) foreach (var l in listeners.ToArray()) l(); }
    }
}
