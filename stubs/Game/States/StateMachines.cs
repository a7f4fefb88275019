// Stand-in of the game's API: EntityStateMachine, NetworkStateMachine, InputBankTest.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state;
        internal EntityState nextState;

        void Awake()
        {
            state = null;
            nextState = null;
            EntityState s = initialStateType.Instantiate();
            if (s != null) SetState(s);
        }

        void Start()
        {
            if (state == null && nextState == null)
            {
                EntityState s = initialStateType.Instantiate();
                if (s != null) SetState(s);
            }
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate() ?? new Idle());

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState s = nextState ?? state;
            return s == null || s.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (newNextState == null || !CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = newState;
            old?.OnExit();
            if (state == newState) newState.OnEnter();
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update() => state?.Update();

        void OnDestroy()
        {
            EntityState s = state;
            state = null;
            nextState = null;
            s?.OnExit();
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (EntityStateMachine m in gameObject.GetComponents<EntityStateMachine>())
                if (m.customName == customName) return m;
            return null;
        }
    }

    /// <summary>
    /// This stub only holds the array, so nothing here sends or receives state changes over the
    /// network as the game's class does.
    /// </summary>
    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
        }

        public ButtonState skill1, skill2, skill3, skill4, jump;
        public Vector3 aimDirection = Vector3.forward;

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody b = GetComponent<CharacterBody>();
                return b && b.aimOriginTransform ? b.aimOriginTransform.position : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        void LateUpdate()
        {
            skill1.wasDown = skill1.down;
            skill2.wasDown = skill2.down;
            skill3.wasDown = skill3.down;
            skill4.wasDown = skill4.down;
            jump.wasDown = jump.down;
        }
    }
}
