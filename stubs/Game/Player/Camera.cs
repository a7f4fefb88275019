// Stand-in of the game's camera rig: CameraRigController, with a render step after each world step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// After every world step, OnRenderImage is called on the enabled behaviours of each live,
    /// enabled rig's scene camera, with two new blank screen-sized textures, unlike Unity, which
    /// passes the rendered frame during camera rendering.
    /// </summary>
    public class CameraRigController : MonoBehaviour
    {
        public static event Action<CameraRigController, GameObject> onCameraTargetChanged;
        public Camera sceneCam;
        GameObject _target;
        public GameObject target
        {
            get => _target;
            set { if (ReferenceEquals(_target, value)) return; _target = value; onCameraTargetChanged?.Invoke(this, value); }
        }

        static readonly Dictionary<Type, MethodInfo> renderMethods = new Dictionary<Type, MethodInfo>();
        static CameraRigController() { StandIn.World.AfterStep += RenderAll; }

        static MethodInfo RenderMethod(Type t)
        {
            if (renderMethods.TryGetValue(t, out var m)) return m;
            for (var c = t; c != null && m == null; c = c.BaseType)
                m = c.GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null,
                    new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
            return renderMethods[t] = m;
        }

        static void RenderAll()
        {
            foreach (var rig in StandIn.World.Live<CameraRigController>().ToList())
            {
                if (!rig || !rig.enabled || !rig.sceneCam) continue;
                foreach (var mb in rig.sceneCam.gameObject.GetComponents<MonoBehaviour>())
                {
                    var m = mb && mb.enabled ? RenderMethod(mb.GetType()) : null;
                    if (m == null) continue;
                    var source = new RenderTexture(Screen.width, Screen.height, 24);
                    var destination = new RenderTexture(Screen.width, Screen.height, 24);
                    try { m.Invoke(mb, new object[] { source, destination }); }
                    catch (TargetInvocationException e) { throw e.InnerException ?? e; }
                }
            }
        }
    }
}
