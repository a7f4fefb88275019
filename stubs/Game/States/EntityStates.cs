// Stand-in of the game's API: entity states (EntityStates namespace).
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        internal EntityState Instantiate() => stateType != null && typeof(EntityState).IsAssignableFrom(stateType) && !stateType.IsAbstract ? (EntityState)Activator.CreateInstance(stateType) : null;
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float age, fixedAge;
        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        /// <summary>
        /// Unlike the game, where authority depends on network ownership, every state here acts as
        /// the authority. Code gated on isAuthority therefore always runs in this stub.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public CameraTargetParams cameraTargetParams => GetComponent<CameraTargetParams>();

        public T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public Transform GetModelTransform()
        {
            ModelLocator l = modelLocator;
            return l ? l.modelTransform : null;
        }

        public Animator GetModelAnimator()
        {
            Transform m = GetModelTransform();
            return m ? m.GetComponent<Animator>() : null;
        }

        public ChildLocator GetModelChildLocator()
        {
            Transform m = GetModelTransform();
            return m ? m.GetComponent<ChildLocator>() : null;
        }

        public Transform FindModelChild(string childName)
        {
            ChildLocator c = GetModelChildLocator();
            return c ? c.FindChild(childName) : null;
        }

        public void PlayAnimation(string layerName, string animationStateName)
        {
            Animator a = GetModelAnimator();
            if (a) a.Play(animationStateName, a.GetLayerIndex(layerName), 0f);
        }

        /// <summary>
        /// This stub ignores playbackRateParam, duration and transition and simply restarts the
        /// state. The game's overloads instead scale the named playback-rate parameter so the clip
        /// fits the duration, and crossfade when a transition is given.
        /// </summary>
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration) => PlayAnimation(layerName, animationStateName);
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition) => PlayAnimation(layerName, animationStateName);

        public Ray GetAimRay()
        {
            InputBankTest b = inputBank;
            return b ? new Ray(b.aimOrigin, b.aimDirection) : new Ray(transform.position, transform.forward);
        }

        public void StartAimMode(float duration = 2f, bool snap = false) => StartAimMode(GetAimRay(), duration, snap);

        /// <summary>
        /// Only the aim timer is set here. The aimRay and snap arguments are ignored, whereas the
        /// game also turns the character to face the ray.
        /// </summary>
        public void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            CharacterBody b = characterBody;
            if (b) b.SetAimTimer(duration);
        }

        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
            CameraTargetParams c = cameraTargetParams;
            if (c) c.AddRecoil(verticalMin, verticalMax, horizontalMin, horizontalMax);
        }
    }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody b = characterBody;
            if (!b) return;
            attackSpeedStat = b.attackSpeed;
            damageStat = b.damage;
            critStat = b.crit;
            moveSpeedStat = b.moveSpeed;
        }

        public bool RollCrit()
        {
            CharacterBody b = characterBody;
            return Util.CheckRoll(critStat, b ? b.master : null);
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;

        public bool IsKeyDownAuthority()
        {
            SkillLocator l = skillLocator;
            InputBankTest b = inputBank;
            if (!l || !b || !activatorSkillSlot) return false;
            switch (l.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return b.skill1.down;
                case SkillSlot.Secondary: return b.skill2.down;
                case SkillSlot.Utility: return b.skill3.down;
                case SkillSlot.Special: return b.skill4.down;
                default: return false;
            }
        }
    }

    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            SkillLocator l = skillLocator;
            InputBankTest b = inputBank;
            if (!isAuthority || !l || !b) return;
            Handle(l.primary, b.skill1);
            Handle(l.secondary, b.skill2);
            Handle(l.utility, b.skill3);
            Handle(l.special, b.skill4);
        }

        static void Handle(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (!skill || !skill.skillDef || !button.down) return;
            if (skill.skillDef.mustKeyPress && !button.justPressed) return;
            skill.ExecuteIfReady();
        }
    }

    public class Idle : EntityState { }

    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    public class GenericCharacterDeath : BaseState
    {
        protected virtual bool shouldAutoDestroy => true;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (shouldAutoDestroy && fixedAge >= 2f && gameObject) UnityEngine.Object.Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
