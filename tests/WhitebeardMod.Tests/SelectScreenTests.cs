/*
 * Checks the character select screen: the stage voice that picking Whitebeard starts and stops,
 * and which mesh the mannequin shows for each loadout skin. Controllers sit on named children of
 * one root made in the constructor. Dispose destroys that root, and its children with it, before
 * the base teardown.
 */
using System.Linq;
using RoR2;
using RoR2.SurvivorMannequins;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace WhitebeardMod.Tests
{
    public sealed class SelectScreenTests : Host
    {
        readonly GameObject screen;

        public SelectScreenTests() { screen = new GameObject("Select screen"); }

        T Add<T>() where T : Component
        {
            GameObject child = new GameObject(typeof(T).Name);
            // False keeps the child's local values, so it sits at the root's origin.
            child.transform.SetParent(screen.transform, false);
            return child.AddComponent<T>();
        }

        static SurvivorDef Survivor(string name) => SurvivorCatalog.allSurvivorDefs.Single(s => s.cachedName == name);

        SurvivorIconController Icon(string survivor)
        {
            SurvivorIconController icon = Add<SurvivorIconController>();
            icon.survivorDef = Survivor(survivor);
            return icon;
        }

        [Fact]
        public void PickingWhitebeardPlaysStageVoiceUntilAnotherPickOrLeaving()
        {
            CharacterSelectBarController bar = Add<CharacterSelectBarController>();
            SurvivorIconController whitebeard = Icon("Whitebeard"), commando = Icon("Commando");
            bar.PickIcon(whitebeard);
            AudioSource voice = Assert.Single(Playing("WB_Stage"));
            Engine.Run(1f);
            bar.PickIcon(whitebeard);
            // A repeated pick 1 s later keeps the same source playing rather than restarting it,
            // so its time is still past 0.9.
            Assert.Same(voice, Assert.Single(Playing("WB_Stage")));
            Assert.True(voice.time > 0.9f, "restarted at " + voice.time);
            // Picking another survivor, and later deactivating the bar, must each stop the voice.
            bar.PickIcon(commando);
            Assert.Empty(Playing("WB_Stage"));
            bar.PickIcon(whitebeard);
            Assert.Single(Playing("WB_Stage"));
            bar.gameObject.SetActive(false);
            Assert.Empty(Playing("WB_Stage"));
        }

        /// <summary>Skins 0, 1, 2 show OLD, PRIME, TLS; an index past the three falls back to OLD.</summary>
        [Fact]
        public void MannequinShowsTheLookOfTheLoadoutSkin()
        {
            SurvivorMannequinSlotController slot = Add<SurvivorMannequinSlotController>();
            // The slot follows the host user's network loadout, which each round below replaces.
            slot.networkUser = user.currentNetworkUser;
            slot.currentSurvivorDef = Survivor("Whitebeard");
            BodyIndex body = BodyCatalog.FindBodyIndex("WhitebeardBody");
            // The finally resets to a default loadout so later tests don't inherit the last skin.
            try
            {
                foreach ((uint skin, string mesh) in new[] { (0u, "WhitebeardOLDMesh"), (1u, "WhitebeardMesh"), (2u, "WhitebeardTLSMesh"), (7u, "WhitebeardOLDMesh") })
                {
                    Loadout loadout = new Loadout();
                    loadout.bodyLoadoutManager.SetSkinIndex(body, skin);
                    user.currentNetworkUser.networkLoadout.SetLoadout(loadout);
                    Engine.Run(0.2f);
                    // Visible means an enabled renderer on an active object; exactly one may pass,
                    // carrying the expected name.
                    SkinnedMeshRenderer[] shown = slot.mannequinInstanceTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true).Where(r => r.enabled && r.gameObject.activeInHierarchy).ToArray();
                    Assert.Equal(new[] { mesh }, shown.Select(r => r.name));
                }
            }
            finally { user.currentNetworkUser.networkLoadout.SetLoadout(new Loadout()); }
        }

        public override void Dispose()
        {
            Object.Destroy(screen);
            base.Dispose();
        }
    }
}
