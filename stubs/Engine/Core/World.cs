// Stand-in of the Unity engine: the player loop (fixed steps of 1/60 s, lifecycle by reflection, coroutines, destroys).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class World
    {
        internal const int Awake = 0, OnEnable = 1, Start = 2, FixedUpdate = 3, Update = 4, LateUpdate = 5, OnDisable = 6, OnDestroy = 7;
        static readonly string[] names = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> life = new Dictionary<Type, MethodInfo[]>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> comps = new List<Component>();
        static readonly List<(Object o, double due)> doomed = new List<(Object, double)>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static double now;
        public static readonly List<Exception> Errors = new List<Exception>();
        internal static event Action AfterFixedUpdate, AfterStep;

        /// <summary>
        /// Time advances only in fixed steps of 1/60 s, and each step runs exactly one Update and
        /// LateUpdate, so deltaTime always equals fixedDeltaTime; Unity runs frames independently
        /// of its fixed step, which defaults to 0.02 s. Run(1) gives Ceiling(60 - 0.001) = 60
        /// steps.
        /// </summary>
        public static void Run(float seconds) => Step((int)Math.Ceiling(seconds * 60 - 1e-3));
        public static void Step(int fixedSteps = 1)
        {
            for (int i = 0; i < fixedSteps; i++)
            {
                now += 1.0 / 60;
                Time.time = Time.fixedTime = (float)now;
                Time.deltaTime = Time.fixedDeltaTime = 1f / 60;
                Starts();
                Each(FixedUpdate);
                Guard(() => Physics.Simulate(Time.fixedDeltaTime));
                Raise(AfterFixedUpdate);
                Resume(true);
                Starts();
                Each(Update);
                Resume(false);
                Each(LateUpdate);
                Raise(AfterStep);
                for (List<(Object o, double due)> due; (due = doomed.FindAll(d => d.due <= now + 1e-6)).Count > 0;)
                {
                    doomed.RemoveAll(d => d.due <= now + 1e-6);
                    foreach (var d in due) Kill(d.o);
                }
                comps.RemoveAll(c => c.destroyed);
                objects.RemoveAll(g => g.destroyed);
            }
        }

        internal static IEnumerable<T> Live<T>()
        {
            foreach (var c in comps.ToArray())
                if (c is T t && !c.destroyed && c.gameObject.activeInHierarchy) yield return t;
        }

        internal static void ClearScene()
        {
            foreach (var g in objects.ToArray())
                if (g && g.tr.parentT == null && !g.dontDestroy && !g.prefab) Kill(g);
        }

        static bool Runs(Component c) => !c.destroyed && c.On && c.go.activeInHierarchy;
        static void Starts()
        {
            foreach (var c in comps.ToArray())
                if (!c.started && c.awoken && Runs(c)) { c.started = true; Call(c, Start); }
        }
        static void Each(int k)
        {
            foreach (var c in comps.ToArray())
                if (c.started && Life(c.GetType())[k] != null && Runs(c)) Call(c, k);
        }

        static MethodInfo[] Life(Type t)
        {
            if (life.TryGetValue(t, out var m)) return m;
            m = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (var x = t; x != null && m[i] == null; x = x.BaseType)
                    m[i] = x.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return life[t] = m;
        }

        internal static void Call(Object o, int k)
        {
            var m = Life(o.GetType())[k];
            if (m == null) return;
            // Exceptions thrown by lifecycle methods are collected in Errors and printed to
            // standard error rather than going to a Unity log, and the loop goes on with the next
            // component.
            try { m.Invoke(o, null); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }
        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Report(e); }
        }
        static void Raise(Action ev)
        {
            if (ev != null) foreach (Action a in ev.GetInvocationList()) Guard(a);
        }
        static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e);
        }

        internal static List<GameObject> Sub(GameObject g)
        {
            var l = new List<GameObject>();
            void Walk(Transform t) { l.Add(t.go); foreach (var k in t.kids) Walk(k); }
            Walk(g.tr);
            return l;
        }

        internal static void Change(GameObject g, Action change)
        {
            var l = Sub(g);
            var was = new bool[l.Count];
            for (int i = 0; i < l.Count; i++) was[i] = l[i].activeInHierarchy;
            change();
            Diff(l, was);
        }
        internal static void Diff(List<GameObject> l, bool[] was)
        {
            for (int i = 0; i < l.Count; i++)
            {
                var g = l[i];
                if (g.destroyed || g.activeInHierarchy == was[i]) continue;
                foreach (var c in g.comps.ToArray())
                {
                    if (!was[i] && g.activeInHierarchy) Wake(c);
                    else if (was[i] && c.awoken && c.On) Call(c, OnDisable);
                }
            }
        }
        internal static void Wake(Component c)
        {
            if (c.destroyed || !c.go.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; Call(c, Awake); }
            if (c.On && !c.destroyed && c.go.activeInHierarchy) Call(c, OnEnable);
        }

        internal static void Destroy(Object o, float t)
        {
            if (!(o is null)) doomed.Add((o, now + t));
        }
        internal static void Kill(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                var l = Sub(g);
                foreach (var x in l)
                    if (x.activeInHierarchy) foreach (var c in x.comps.ToArray()) if (c.awoken && c.On) Call(c, OnDisable);
                foreach (var x in l)
                    foreach (var c in x.comps.ToArray()) { if (c.awoken) Call(c, OnDestroy); c.destroyed = true; }
                foreach (var x in l) x.destroyed = true;
                g.tr.parentT?.kids.Remove(g.tr);
                g.tr.parentT = null;
            }
            else if (o is Component c)
            {
                // Destroying a Transform silently does nothing here; Unity also keeps the
                // Transform but logs an error.
                if (c is Transform) return;
                if (c.awoken && c.On && c.go.activeInHierarchy) Call(c, OnDisable);
                if (c.awoken) Call(c, OnDestroy);
                c.go.comps.Remove(c);
                c.destroyed = true;
            }
            else
            {
                Call(o, OnDisable);
                Call(o, OnDestroy);
                o.destroyed = true;
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour m, System.Collections.IEnumerator e)
        {
            var c = new Coroutine { owner = m };
            c.stack.Push(e);
            Advance(c);
            if (!c.done) routines.Add(c);
            return c;
        }
        static void Advance(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception x) { Report(x); break; }
                if (!more) { c.stack.Pop(); continue; }
                var y = e.Current;
                if (y is System.Collections.IEnumerator n) { c.stack.Push(n); continue; }
                c.wait = y;
                return;
            }
            c.done = true;
        }
        static void Resume(bool fixedPhase)
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                var w = c.wait;
                if (w is WaitForFixedUpdate ? fixedPhase : !fixedPhase && (!(w is Coroutine o) || o.done))
                    Advance(c);
            }
            routines.RemoveAll(c => c.done);
        }
    }
}
