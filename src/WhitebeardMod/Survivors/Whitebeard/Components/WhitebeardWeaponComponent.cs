/*
 * Defines a component whose Awake does nothing, so it has no behavior.
 */
using UnityEngine;
using RoR2;

namespace WhitebeardMod.Survivors.Whitebeard.Components
{
    internal class WhitebeardWeaponComponent : MonoBehaviour
    {
        void Awake() {  }
    }
}
