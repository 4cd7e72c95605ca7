// Stand-in of the game's entity state machine (not the game's code), written from the callers. A
// state set with SetNextState is entered at the start of the machine's next FixedUpdate or Update.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        void Start() { if (state == null && nextState == null) SetState(initialStateType.Instantiate()); }

        /// <summary>Leaves the current state and enters this one at once.</summary>
        public void SetState(EntityState newState)
        {
            nextState = null;
            if (newState == null) return;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }

        public void SetNextState(EntityState newNextState) { nextState = newNextState; }
        public void SetNextStateToMain() { SetNextState(mainStateType.Instantiate()); }
        public bool HasPendingState() => nextState != null;
        public bool CanInterruptState(InterruptPriority interruptPriority) => state == null || state.GetMinimumInterruptPriority() <= interruptPriority;

        /// <summary>Sets the next state when the current one allows this priority.</summary>
        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine.customName == customName) return machine;
            return null;
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            if (state == null) return;
            state.fixedAge += Time.fixedDeltaTime;
            state.FixedUpdate();
        }

        void Update()
        {
            if (nextState != null) SetState(nextState);
            state?.Update();
        }
    }
}
