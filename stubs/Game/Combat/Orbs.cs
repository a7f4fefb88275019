// Stand-in of the game's API: orbs, delayed hits that arrive after their duration.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Orbs
{
    public class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;
        internal float arrivalTime;

        public virtual void Begin() { }
        public virtual void OnArrival() { }
    }

    public class OrbManager : MonoBehaviour
    {
        static OrbManager current;
        readonly List<Orb> orbs = new List<Orb>();

        public static OrbManager instance
        {
            get
            {
                if (current) return current;
                GameObject host = new GameObject("OrbManager");
                DontDestroyOnLoad(host);
                return current = host.AddComponent<OrbManager>();
            }
        }

        public void AddOrb(Orb orb)
        {
            orb.Begin();
            orb.arrivalTime = Time.fixedTime + orb.duration;
            orbs.Add(orb);
        }

        void FixedUpdate()
        {
            foreach (Orb orb in orbs.FindAll(o => o.arrivalTime <= Time.fixedTime))
            {
                orbs.Remove(orb);
                orb.OnArrival();
            }
        }
    }
}
