// Stand-in of the Unity engine: Object (destroyed reads as null, Destroy, Instantiate as a deep copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a is null ? b is null || b.destroyed : b is null ? a.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals compares references only, so a destroyed object is not Equals(null) here, unlike
        /// Unity, where Equals gives the same destroyed-reads-as-null result as ==.
        /// </summary>
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj, float t = 0f) => World.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => World.Kill(obj);
        /// <summary>
        /// Unlike Unity, which accepts only root objects and warns otherwise, this marks the root
        /// of whatever hierarchy the object sits in, so a call on a child keeps its whole root
        /// hierarchy out of ClearScene.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject g = obj as GameObject ?? (obj as Component)?.gameObject;
            if (g) g.transform.root.gameObject.dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Make(original, null, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace = false) where T : Object => Make(original, parent, instantiateInWorldSpace, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Make(original, null, false, position, rotation);

        static T Make<T>(T original, Transform parent, bool world, Vector3? pos, Quaternion rot) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(RefEq.It);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                // Clones are made without running constructors or field initializers, and Fill
                // then copies every instance field of the source, private and non-serialized ones
                // included; Unity constructs the clone and copies only serialized fields.
                var o = (Object)FormatterServices.GetUninitializedObject(original.GetType());
                map[original] = o;
                Fill(original, o, map);
                o.name = original.name + "(Clone)";
                return (T)o;
            }
            var list = World.Sub(src);
            foreach (var g in list)
            {
                map[g] = FormatterServices.GetUninitializedObject(typeof(GameObject));
                foreach (var c in g.comps) map[c] = FormatterServices.GetUninitializedObject(c.GetType());
            }
            var copies = new List<GameObject>();
            foreach (var g in list)
            {
                var n = (GameObject)map[g];
                Fill(g, n, map);
                n.prefab = n.dontDestroy = false;
                copies.Add(n);
                World.objects.Add(n);
                foreach (var c in g.comps)
                {
                    var k = (Component)map[c];
                    Fill(c, k, map);
                    k.awoken = k.started = false;
                    World.comps.Add(k);
                }
            }
            var root = copies[0];
            Transform t = root.tr, st = src.tr;
            t.parentT = null;
            root.name = src.name + "(Clone)";
            if (parent == null || world) { t.localPosition = st.position; t.localRotation = st.rotation; }
            if (world) t.localScale = st.lossyScale;
            if (parent != null) t.Reparent(parent, world);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot; }
            World.Diff(copies, new bool[copies.Count]);
            return (T)map[original];
        }

        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> flat = new Dictionary<Type, bool>();

        static FieldInfo[] Fields(Type t)
        {
            if (fields.TryGetValue(t, out var r)) return r;
            var l = new List<FieldInfo>();
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                l.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fields[t] = l.ToArray();
        }

        static bool Flat(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (!t.IsValueType) return false;
            if (flat.TryGetValue(t, out var r)) return r;
            r = true;
            foreach (var f in Fields(t)) r &= Flat(f.FieldType);
            return flat[t] = r;
        }

        static void Fill(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                var x = f.GetValue(from);
                f.SetValue(to, Flat(f.FieldType) ? x : Val(x, map));
            }
        }

        static object Val(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
            var t = v.GetType();
            if (Flat(t)) return v;
            if (t.IsValueType) { Fill(v, v, map); return v; }
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                if (a.Rank != 1) return v;
                var n = (Array)a.Clone();
                map[v] = n;
                if (!Flat(t.GetElementType())) for (int i = 0; i < n.Length; i++) n.SetValue(Val(a.GetValue(i), map), i);
                return n;
            }
            var g = t.IsGenericType ? t.GetGenericTypeDefinition() : null;
            if (g == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                map[v] = l;
                foreach (var e in (IList)v) l.Add(Val(e, map));
                return l;
            }
            if (g == typeof(Dictionary<,>))
            {
                var d = (IDictionary)Activator.CreateInstance(t);
                map[v] = d;
                foreach (DictionaryEntry e in (IDictionary)v) d[Val(e.Key, map)] = Val(e.Value, map);
                return d;
            }
            if (t.IsSerializable && !(t.Namespace ?? "").StartsWith("System") || t.Namespace == "UnityEngine.Events")
            {
                var c = FormatterServices.GetUninitializedObject(t);
                map[v] = c;
                Fill(v, c, map);
                return c;
            }
            return v;
        }

        sealed class RefEq : IEqualityComparer<object>
        {
            internal static readonly RefEq It = new RefEq();
            bool IEqualityComparer<object>.Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }
    }
}
