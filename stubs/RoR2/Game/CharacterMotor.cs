// Stand-in of the game's character movement and input (not the game's code), written from the
// callers: a plain motor with gravity and ground snapping, the body's facing and its input bank.
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Each fixed step: horizontal velocity approaches moveDirection × moveSpeed (slower in the air),
    /// gravity pulls while airborne, the body moves by velocity and root motion, and lands on a world
    /// collider found below its feet, unless Motor.ForceUnground holds it off the ground.
    /// </summary>
    public class CharacterMotor : MonoBehaviour
    {
        const float Acceleration = 80f, AirControl = 0.25f, StepHeight = 0.5f, GroundSnap = 0.3f;
        public Vector3 velocity, rootMotion, moveDirection;
        public int jumpCount;
        public bool isGrounded { get; private set; }
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            CharacterBody body = GetComponent<CharacterBody>();
            Vector3 target = moveDirection * (body ? body.moveSpeed : 0f);
            Vector3 horizontal = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), new Vector3(target.x, 0f, target.z), Acceleration * (isGrounded ? 1f : AirControl) * dt);
            velocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
            KinematicCharacterMotor motor = Motor;
            bool mustUnground = motor && motor.mustUngroundTime > 0f;
            if (motor) motor.mustUngroundTime -= dt;
            if (!isGrounded || mustUnground) velocity += Physics.gravity * dt;
            Vector3 delta = velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            Vector3 foot = body ? body.footPosition : transform.position;
            bool wasGrounded = isGrounded;
            isGrounded = false;
            if (!mustUnground && delta.y <= 0f && Physics.Raycast(foot + new Vector3(delta.x, StepHeight, delta.z), Vector3.down, out RaycastHit hit,
                StepHeight - delta.y + (wasGrounded ? GroundSnap : 0.05f), LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                delta.y = hit.point.y - foot.y;
                isGrounded = true;
                jumpCount = 0;
                if (velocity.y < 0f) velocity.y = 0f;
            }
            transform.position += delta;
        }
    }

    /// <summary>Turns the model toward moveVector at turnSpeed degrees per second; setting forward faces it at once.</summary>
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform;
        public Animator modelAnimator;
        public float turnSpeed = 720f;
        float yaw;

        public Vector3 forward
        {
            get => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            set { if (value.x * value.x + value.z * value.z > 1e-6f) { yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg; Apply(); } }
        }

        void Awake()
        {
            Vector3 facing = (targetTransform ? targetTransform : transform).forward;
            yaw = Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg;
        }

        void Update()
        {
            if (moveVector.x * moveVector.x + moveVector.z * moveVector.z > 1e-4f)
                yaw = Mathf.MoveTowardsAngle(yaw, Mathf.Atan2(moveVector.x, moveVector.z) * Mathf.Rad2Deg, turnSpeed * Time.deltaTime);
            Apply();
        }

        void Apply() { if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f); }
    }

    /// <summary>The body's input: the host (player or AI) pushes each button's state once per fixed step.</summary>
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
        public Vector3 moveVector, aimDirection;
        public Vector3 aimOrigin => transform.position;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }
}
