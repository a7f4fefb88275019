// Stand-in of the Unity engine: Transform (hierarchy, local and world pose, matrices).
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> kids = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];

        public Transform Find(string n)
        {
            var t = this;
            foreach (var s in n.Split('/'))
            {
                Transform f = null;
                foreach (var k in t.kids) if (k.name == s) { f = k; break; }
                if (f == null) return null;
                t = f;
            }
            return t;
        }

        public void SetParent(Transform p, bool worldPositionStays = true) => World.Change(go, () => Reparent(p, worldPositionStays));
        internal void Reparent(Transform p, bool stays)
        {
            if (!p) p = null;
            if (p == parentT) return;
            for (var x = p; x != null; x = x.parentT) if (x == this) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.kids.Remove(this);
            parentT = p;
            p?.kids.Add(this);
            if (!stays) return;
            position = wp;
            rotation = wr;
            if (p != null) { var s = p.lossyScale; ws = new Vector3(Div(ws.x, s.x), Div(ws.y, s.y), Div(ws.z, s.z)); }
            localScale = ws;
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        /// <summary>
        /// Scale is multiplied per axis and ignores parent rotation, so under a rotated parent with
        /// uneven scale the result differs from Unity, which derives lossyScale from the whole
        /// world matrix.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var w = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentT == null ? w : parentT.TransformPoint(w);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = Quaternion.Inverse(localRotation) * ((parentT == null ? p : parentT.InverseTransformPoint(p)) - localPosition);
            return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
        }
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parentT == null ? m : parentT.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
    }
}
