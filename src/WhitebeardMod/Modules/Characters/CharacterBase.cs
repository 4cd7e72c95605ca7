using UnityEngine;

namespace WhitebeardMod.Modules.Characters
{
    /// <summary>
    /// One survivor of the mod. Initialize builds its body prefab and sets instance, so others can
    /// reach the body without holding the survivor.
    /// </summary>
    public abstract class CharacterBase<T> where T : CharacterBase<T>
    {
        public static T instance;
        public GameObject bodyPrefab;

        public abstract void Initialize();
    }
}
