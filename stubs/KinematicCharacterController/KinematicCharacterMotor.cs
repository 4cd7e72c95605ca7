// Stand-in of the kinematic character controller's motor (not its code), written from the callers:
// it only keeps the time during which the game's CharacterMotor must not snap to the ground.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        internal float mustUngroundTime;

        public void ForceUnground(float time = 0.1f) { mustUngroundTime = time; }
    }
}
