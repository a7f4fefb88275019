// Stand-in of the game's API: HealthComponent, damage (DamageInfo, DamageType, DamageReport), teams, buff defs, GlobalEventManager.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void, Count }
    public enum BuffIndex { None = -1 }
    [Flags] public enum DamageType : uint { Generic = 0, SlowOnHit = 8, Stun1s = 32, DoT = 1u << 20 }
    public enum DamageColorIndex : byte { Default, Bleed, Heal, Item, Poison, WeakPoint }
    [Serializable] public struct ProcChainMask { }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor;
        public bool canStack, isDebuff;
        public Sprite iconSprite;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent t = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return t ? t.teamIndex : TeamIndex.None;
        }
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public bool crit;
        public float damage, procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public Vector3 force, position;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public GameObject attacker;
        public CharacterBody attackerBody, victimBody;
        public CharacterMaster attackerMaster, victimMaster;
        public HealthComponent victim;
        public DamageInfo damageInfo;
        public float damageDealt;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            victimBody = victim ? victim.body : null;
            victimMaster = victimBody ? victimBody.master : null;
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;
        static GlobalEventManager _instance;
        public readonly List<(DamageInfo info, GameObject victim)> enemyHits = new List<(DamageInfo, GameObject)>(), allHits = new List<(DamageInfo, GameObject)>();

        public static GlobalEventManager instance
        {
            get
            {
                if (!_instance)
                {
                    GameObject go = new GameObject("GlobalEventManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<GlobalEventManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Both hit methods only append to a list here, for inspection; the game's versions run the
        /// on-hit effects.
        /// </summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) => enemyHits.Add((damageInfo, victim));
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) => allHits.Add((damageInfo, hitObject));
        internal static void RaiseDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health, shield;
        bool died;

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public bool alive => health > 0f;

        void Awake() { health = fullHealth; shield = fullShield; }
        void Start() { if (!died && health <= 0f) Awake(); }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive) return;
            CharacterBody b = body, attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            float d = damageInfo.damage;
            if (damageInfo.crit) d *= attackerBody ? attackerBody.critMultiplier : 2f;
            float armor = b ? b.armor : 0f;
            d = Mathf.Max(0f, d * (armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor)));
            float s = Mathf.Min(shield, d);
            shield -= s;
            health = Mathf.Max(0f, health - (d - s));
            SetStateOnHurt hurt = GetComponent<SetStateOnHurt>();
            if (alive && hurt && hurt.canBeStunned && (damageInfo.damageType & DamageType.Stun1s) != 0) hurt.SetStun(1f);
            if (!alive) Die(damageInfo, d);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            CharacterBody b = body;
            if (nonRegen && b && Util.CheckRoll(b.critHeal, b.master)) amount *= 2f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        internal void Kill(GameObject attacker)
        {
            if (!alive) return;
            float d = health + shield;
            health = shield = 0f;
            Die(new DamageInfo { attacker = attacker, damage = d, position = transform.position }, d);
        }

        void Die(DamageInfo damageInfo, float dealt)
        {
            if (died) return;
            died = true;
            DamageReport report = new DamageReport(damageInfo, this, dealt);
            GlobalEventManager.RaiseDeath(report);
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            else Destroy(gameObject);
            if (report.victimMaster) report.victimMaster.OnBodyDeath();
        }
    }
}
