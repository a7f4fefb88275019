// Stand-in of the game's API: CharacterBody (stats from base/level fields, buffs), BodyIndex, HullClassification.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum HullClassification { Human, Golem, BeetleQueen }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags { None = 0, IgnoreFallDamage = 1, Mechanical = 2, Masterless = 4, ImmuneToExecutes = 8, SprintAnyDirection = 16, ResistantToAOE = 32 }

        public BodyIndex bodyIndex = BodyIndex.None;
        public string baseNameToken, subtitleNameToken;
        public Color bodyColor;
        public Texture portraitIcon;
        public BodyFlags bodyFlags;
        public GameObject _defaultCrosshairPrefab, preferredPodPrefab;
        public SerializableEntityStateType preferredInitialStateType;
        public AnimationCurve spreadBloomCurve;
        public float spreadBloomDecayTime, sprintingSpeedMultiplier = 1.45f;
        public bool rootMotionInMainState, isSprinting;
        public HullClassification hullClassification;
        public Transform aimOriginTransform, coreTransform;
        public float critHeal, aimTimer, critMultiplier = 2f, level = 1f;
        public CharacterMaster master;
        public Inventory inventory;
        public GenericSkill lastActivatedSkill;

        public float baseMaxHealth = 100f, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield,
            baseMoveSpeed, levelMoveSpeed, baseAcceleration, baseJumpPower, levelJumpPower, baseDamage, levelDamage,
            baseAttackSpeed = 1f, levelAttackSpeed, baseCrit, levelCrit, baseArmor, levelArmor;
        public int baseJumpCount = 1;

        float L(float b, float l) => b + l * (level - 1f);
        public float maxHealth => L(baseMaxHealth, levelMaxHealth);
        public float maxShield => L(baseMaxShield, levelMaxShield);
        public float moveSpeed => L(baseMoveSpeed, levelMoveSpeed) * (isSprinting ? sprintingSpeedMultiplier : 1f);
        public float damage => L(baseDamage, levelDamage);
        public float attackSpeed => L(baseAttackSpeed, levelAttackSpeed);
        public float crit => L(baseCrit, levelCrit);
        public float armor => L(baseArmor, levelArmor);

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public NetworkIdentity networkIdentity => GetComponent<NetworkIdentity>();
        /// <summary>
        /// Fixed to true in this stub, so code gated on authority always runs; the game's class
        /// reports authority only on the side that controls the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;

        public void SetAimTimer(float duration) => aimTimer = duration;
        public void OnSkillActivated(GenericSkill skill) => lastActivatedSkill = skill;

        [Serializable] public struct TimedBuff { public BuffDef buffDef; public float timer; }
        public List<BuffDef> buffs = new List<BuffDef>();
        public List<TimedBuff> timedBuffs = new List<TimedBuff>();

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef && (buffDef.canStack || !HasBuff(buffDef))) buffs.Add(buffDef);
        }
        public void RemoveBuff(BuffDef buffDef) => buffs.Remove(buffDef);
        public bool HasBuff(BuffDef buffDef) => buffDef && buffs.Contains(buffDef);
        public int GetBuffCount(BuffDef buffDef) => buffs.FindAll(b => b == buffDef).Count;

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            if (!buffDef.canStack)
                for (int i = 0; i < timedBuffs.Count; i++)
                    if (timedBuffs[i].buffDef == buffDef)
                    {
                        timedBuffs[i] = new TimedBuff { buffDef = buffDef, timer = Mathf.Max(timedBuffs[i].timer, duration) };
                        return;
                    }
            AddBuff(buffDef);
            timedBuffs.Add(new TimedBuff { buffDef = buffDef, timer = duration });
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            aimTimer = Mathf.Max(0f, aimTimer - dt);
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff t = timedBuffs[i];
                t.timer -= dt;
                if (t.timer > 0f) timedBuffs[i] = t;
                else { timedBuffs.RemoveAt(i); RemoveBuff(t.buffDef); }
            }
        }
    }
}
