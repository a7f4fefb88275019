// Stand-in of the Unity engine: Quaternion and Matrix4x4.
using System;
using SN = System.Numerics;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        internal SN.Quaternion N => new SN.Quaternion(x, y, z, w);
        internal static Quaternion From(SN.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static Quaternion Euler(float x, float y, float z) =>
            From(SN.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
        public static Quaternion AngleAxis(float angle, Vector3 axis) =>
            From(SN.Quaternion.CreateFromAxisAngle(SN.Vector3.Normalize(axis.N), angle * Mathf.Deg2Rad));
        public static Quaternion Inverse(Quaternion q) => From(SN.Quaternion.Inverse(q.N));
        public static Quaternion Normalize(Quaternion q) => From(SN.Quaternion.Normalize(q.N));
        public Quaternion normalized => Normalize(this);
        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float Angle(Quaternion a, Quaternion b) => (float)Math.Acos(Math.Min(Math.Abs(Dot(a, b)), 1f)) * 2f * Mathf.Rad2Deg;
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => From(SN.Quaternion.Slerp(a.N, b.N, Mathf.Clamp01(t)));
        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude == 0) return identity;
            Vector3 r = Vector3.Cross(up, f);
            if (r.sqrMagnitude < 1e-12f) r = Vector3.Cross(Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right, f);
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            var m = new SN.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1);
            return Normalize(From(SN.Quaternion.CreateFromRotationMatrix(m)));
        }
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            Vector3 a = from.normalized, b = to.normalized, axis = Vector3.Cross(a, b);
            if (axis.sqrMagnitude < 1e-12f)
                return Vector3.Dot(a, b) > 0 ? identity : AngleAxis(180, Vector3.Cross(a, Mathf.Abs(a.x) < 0.9f ? Vector3.right : Vector3.up));
            return AngleAxis(Vector3.Angle(a, b), axis);
        }
        public Vector3 eulerAngles
        {
            get
            {
                float sx = 2 * (w * x - y * z), ex, ey, ez;
                if (Math.Abs(sx) > 0.99999f)
                {
                    ex = Math.Sign(sx) * 90f;
                    ey = (float)Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z)) * Mathf.Rad2Deg;
                    ez = 0;
                }
                else
                {
                    ex = (float)Math.Asin(sx) * Mathf.Rad2Deg;
                    ey = (float)Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)) * Mathf.Rad2Deg;
                    ez = (float)Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z)) * Mathf.Rad2Deg;
                }
                return new Vector3(Mathf.Repeat(ex, 360), Mathf.Repeat(ey, 360), Mathf.Repeat(ez, 360));
            }
            set => this = Euler(value);
        }
        public static Quaternion operator *(Quaternion a, Quaternion b) => From(SN.Quaternion.Multiply(a.N, b.N));
        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(SN.Vector3.Transform(v.N, q.N));
        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public bool Equals(Quaternion o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is Quaternion q && Equals(q);
        public override int GetHashCode() => (x, y, z, w).GetHashCode();
        public override string ToString() => $"({x:F5}, {y:F5}, {z:F5}, {w:F5})";
    }

    // n holds the transpose (System.Numerics multiplies row vectors): Unity M * v == v * n.
    [Serializable]
    public struct Matrix4x4
    {
        internal SN.Matrix4x4 n;
        Matrix4x4(SN.Matrix4x4 n) { this.n = n; }
        public static Matrix4x4 identity => new Matrix4x4(SN.Matrix4x4.Identity);
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4(
            SN.Matrix4x4.CreateScale(s.N) * SN.Matrix4x4.CreateFromQuaternion(q.N) * SN.Matrix4x4.CreateTranslation(pos.N));
        public Matrix4x4 inverse => new Matrix4x4(SN.Matrix4x4.Invert(n, out var r) ? r : default);
        public Vector3 GetPosition() => Vector3.From(n.Translation);
        public Vector3 lossyScale { get { SN.Matrix4x4.Decompose(n, out var s, out _, out _); return Vector3.From(s); } }
        public Quaternion rotation
        {
            get
            {
                if (!SN.Matrix4x4.Decompose(n, out _, out var q, out _)) return Quaternion.identity;
                return Quaternion.Normalize(Quaternion.From(q));
            }
        }
        public Vector3 MultiplyPoint3x4(Vector3 p) => Vector3.From(SN.Vector3.Transform(p.N, n));
        public Vector3 MultiplyPoint(Vector3 p)
        {
            var v = SN.Vector4.Transform(new SN.Vector4(p.N, 1), n);
            return Vector3.From(new SN.Vector3(v.X, v.Y, v.Z) / (v.W == 0 ? 1 : v.W));
        }
        public Vector3 MultiplyVector(Vector3 v) => Vector3.From(SN.Vector3.TransformNormal(v.N, n));
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.n * a.n);
        public static Vector4 operator *(Matrix4x4 a, Vector4 v)
        {
            var r = SN.Vector4.Transform(new SN.Vector4(v.x, v.y, v.z, v.w), a.n);
            return new Vector4(r.X, r.Y, r.Z, r.W);
        }
        public override string ToString() => n.ToString();
    }
}
