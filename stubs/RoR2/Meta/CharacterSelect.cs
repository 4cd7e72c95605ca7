// Stand-in of the game's character select screen and loadouts (not the game's code), written from
// the callers: the survivor bar and its icons, mannequin slots, network users and their loadouts.
using System.Collections.Generic;
using RoR2.UI;
using UnityEngine;

namespace RoR2
{
    /// <summary>The bar of survivor icons; picking and disabling run through their hooks.</summary>
    public class CharacterSelectBarController : MonoBehaviour
    {
        public SurvivorIconController pickedIcon { get; private set; }

        /// <summary>What a click on an icon does.</summary>
        public void PickIcon(SurvivorIconController newPickedIcon) => On.RoR2.CharacterSelectBarController.Run(this, newPickedIcon);
        internal void OriginalPickIcon(SurvivorIconController newPickedIcon) { pickedIcon = newPickedIcon; }

        void OnDisable() => On.RoR2.CharacterSelectBarController.Run(this);
        // The bar itself has nothing to release when the screen closes.
        internal void OriginalOnDisable() { }
    }

    /// <summary>The skin index picked for each body.</summary>
    public class Loadout
    {
        public class BodyLoadoutManager
        {
            readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();
            public uint GetSkinIndex(BodyIndex bodyIndex) => skins.TryGetValue(bodyIndex, out uint skin) ? skin : 0u;
            public void SetSkinIndex(BodyIndex bodyIndex, uint skinIndex) { skins[bodyIndex] = skinIndex; }
            internal void Copy(BodyLoadoutManager target) { target.skins.Clear(); foreach (KeyValuePair<BodyIndex, uint> pair in skins) target.skins[pair.Key] = pair.Value; }
        }

        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();
        public void Copy(Loadout target) { bodyLoadoutManager.Copy(target.bodyLoadoutManager); }
    }

    /// <summary>A user's loadout as the network shares it.</summary>
    public class NetworkLoadout : MonoBehaviour
    {
        readonly Loadout loadout = new Loadout();
        public void SetLoadout(Loadout src) { src.Copy(loadout); }
        public void CopyLoadout(Loadout dest) { loadout.Copy(dest); }
    }

    /// <summary>A player in the game, with the loadout they picked.</summary>
    [RequireComponent(typeof(NetworkLoadout))]
    public class NetworkUser : MonoBehaviour
    {
        public NetworkLoadout networkLoadout => GetComponent<NetworkLoadout>();
    }
}

namespace RoR2.UI
{
    public class SurvivorIconController : MonoBehaviour
    {
        public SurvivorDef survivorDef;
    }
}

namespace RoR2.SurvivorMannequins
{
    /// <summary>
    /// One mannequin on the select screen: shows the display prefab of its survivor as a child,
    /// for its network user.
    /// </summary>
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        SurvivorDef survivorDef;
        public NetworkUser networkUser;
        public Transform mannequinInstanceTransform { get; private set; }

        public SurvivorDef currentSurvivorDef
        {
            get => survivorDef;
            set
            {
                if (survivorDef == value) return;
                survivorDef = value;
                if (mannequinInstanceTransform) Destroy(mannequinInstanceTransform.gameObject);
                mannequinInstanceTransform = value && value.displayPrefab ? Instantiate(value.displayPrefab, transform, false).transform : null;
            }
        }
    }
}
