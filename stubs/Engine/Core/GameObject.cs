// Stand-in of the Unity engine: GameObject (components, activation, prefabs) and primitives.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool active = true, prefab, dontDestroy;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            tr = new Transform { go = this };
            comps.Add(tr);
            World.objects.Add(this);
            World.comps.Add(tr);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => tr;
        public bool activeSelf => active;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = tr; t != null; t = t.parentT) if (!t.go.active || t.go.prefab) return false;
                return !destroyed;
            }
        }
        internal bool ActiveChain
        {
            get
            {
                for (var t = tr; t != null; t = t.parentT) if (!t.go.active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active != value) World.Change(this, () => active = value);
        }

        internal void MarkAsPrefab() => World.Change(this, () => prefab = true);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return SwapTransform(type);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { r.m_Type0 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            World.comps.Add(c);
            if (activeInHierarchy) World.Wake(c);
            return c;
        }

        Transform SwapTransform(Type type)
        {
            if (type.IsInstanceOfType(tr)) return tr;
            var n = (Transform)Activator.CreateInstance(type, true);
            var o = tr;
            n.go = this;
            n.parentT = o.parentT;
            n.kids = o.kids;
            n.localPosition = o.localPosition;
            n.localRotation = o.localRotation;
            n.localScale = o.localScale;
            if (n.parentT != null) n.parentT.kids[n.parentT.kids.IndexOf(o)] = n;
            foreach (var k in n.kids) k.parentT = n;
            comps[comps.IndexOf(o)] = n;
            o.destroyed = true;
            tr = n;
            World.comps.Add(n);
            if (activeInHierarchy) World.Wake(n);
            return n;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in comps) if (c is T t) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var a = GetComponentsInChildren<T>(includeInactive);
            return a.Length > 0 ? a[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            if (includeInactive || ActiveChain) Collect(tr, l, includeInactive);
            return l.ToArray();
        }
        static void Collect<T>(Transform t, List<T> l, bool all)
        {
            if (!all && !t.go.active) return;
            foreach (var c in t.go.comps) if (c is T x) l.Add(x);
            foreach (var k in t.kids) Collect(k, l, all);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            g.AddComponent<MeshRenderer>();
            // In this stub a Cylinder falls to the last branch and gets a MeshCollider, unlike
            // Unity, whose cylinder primitive comes with a CapsuleCollider.
            if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule) g.AddComponent<CapsuleCollider>();
            else if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
            else g.AddComponent<MeshCollider>();
            return g;
        }
    }
}
