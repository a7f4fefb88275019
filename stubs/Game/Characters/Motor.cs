// Stand-in of the game's API: CharacterMotor (moves the body, ground plane y = 0), CharacterDirection, SetStateOnHurt, CharacterDeathBehavior.
using System;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public float mass = 100f;
        public bool isGrounded => transform.position.y <= 0f && velocity.y <= 0f;

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            // This stub ignores alwaysApply and disableAirControlUntilCollision and always adds
            // force / mass. In the game, disableAirControlUntilCollision turns off the body's air
            // control until it next collides.
            if (mass > 0f) velocity += force / mass;
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (!isGrounded) velocity.y += Physics.gravity.y * dt;
            Vector3 p = transform.position + velocity * dt;
            if (p.y <= 0f && velocity.y <= 0f)
            {
                p.y = 0f;
                float k = Mathf.Max(0f, 1f - 10f * dt);
                velocity = new Vector3(velocity.x * k, 0f, velocity.z * k);
            }
            transform.position = p;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Animator modelAnimator;
        public Transform targetTransform;
        public float turnSpeed;
        public bool driveFromRootRotation;
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public bool canBeStunned = true, canBeHitStunned = true;
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void SetStun(float duration)
        {
            // This stub stuns without checking canBeStunned, while the game's SetStateOnHurt skips
            // the stun when canBeStunned is false.
            if (targetStateMachine) targetStateMachine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Pain);
            foreach (EntityStateMachine m in idleStateMachine) if (m) m.SetNextState(new Idle());
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void OnDeath()
        {
            Type type = deathState.stateType;
            if (deathStateMachine && type != null) deathStateMachine.SetNextState((EntityState)Activator.CreateInstance(type));
            else Destroy(gameObject);
            foreach (EntityStateMachine m in idleStateMachine) if (m) m.SetNextState(new Idle());
        }
    }
}
