/*
 * Keeps a character-select mannequin display showing the skin its player has chosen. LateUpdate
 * reads the slot's network user's loadout at most every tenth of a second, then each frame shows
 * the matching model and hides the others. Index 0 shows a copy of oldSource, 2 a copy of
 * tlsSource, and 1 the renderers that were already under this object. Those original renderers are
 * collected once, before the copies are added, on the first read that finds a parent slot
 * controller with a network user.
 */
using RoR2;
using RoR2.SurvivorMannequins;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using R2API;
namespace WhitebeardMod.Survivors.Whitebeard
{
    public sealed class WBDisplaySkinSync : MonoBehaviour
    {
        /// <summary>
        /// Buffer the network loadout is copied into on every read, so no Loadout is allocated per
        /// poll.
        /// </summary>
        private readonly Loadout loadout = new Loadout();
        private BodyIndex bodyIndex = BodyIndex.None;
        /// <summary>
        /// -1 means no skin has been read yet, and LateUpdate then shows and hides nothing.
        /// </summary>
        private int selectedSkin = -1;
        private bool built;
        public GameObject[] primeObjects;
        public GameObject oldDisplay, tlsDisplay;
        private SurvivorMannequinSlotController slot;
        private float nextRead;
        /// <summary>
        /// Templates for the OLD and TLS copies; when one is null, CreateLiveVariant returns null
        /// and that skin shows no model.
        /// </summary>
        internal static GameObject oldSource, tlsSource;
        private bool reportPending;

        /// <summary>
        /// Re-enabling forces an immediate re-read and suppresses visibility changes until that
        /// read lands.
        /// </summary>
        private void OnEnable() { selectedSkin = -1; nextRead = 0f; }
        private void LateUpdate()
        {
            if (Time.unscaledTime >= nextRead)
            {
                nextRead = Time.unscaledTime + 0.1f;
                if (!slot) slot = GetComponentInParent<SurvivorMannequinSlotController>();
                // This return leaves LateUpdate entirely, so the per-frame visibility pass below
                // is skipped as well.
                if (!slot || !slot.networkUser) return;
                if (!built)
                {
                    HashSet<GameObject> objs = new HashSet<GameObject>();
                    // Gathered before the copies are instantiated, so primeObjects holds only the
                    // original model's renderer objects; the display root is excluded so hiding
                    // PRIME never disables this component.
                    foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) if (r.gameObject != gameObject) objs.Add(r.gameObject);
                    primeObjects = new List<GameObject>(objs).ToArray();
                    oldDisplay = CreateLiveVariant(oldSource, "WB_Display_OLD");
                    tlsDisplay = CreateLiveVariant(tlsSource, "WB_Display_TLS");
                    built = true;
                }
                if (bodyIndex == BodyIndex.None) bodyIndex = BodyCatalog.FindBodyIndex("WhitebeardBody");
                if (bodyIndex == BodyIndex.None) return;
                slot.networkUser.networkLoadout.CopyLoadout(loadout);
                int skin = (int)loadout.bodyLoadoutManager.GetSkinIndex(bodyIndex);
                // Out-of-range indices fall back to OLD, e.g. a loadout index of 5 shows skin 0.
                if (skin < 0 || skin > 2) skin = 0;
                if (selectedSkin != skin) { selectedSkin = skin; reportPending = true; Debug.Log("[WB Display] Selected skin -> " + (skin == 1 ? "PRIME" : skin == 0 ? "OLD" : "TLS")); }
            }
            if (selectedSkin < 0) return;
            // Looked up by name every frame instead of trusting the cached fields; Find matches
            // direct children only.
            Transform foundOld = transform.Find("WB_Display_OLD");
            Transform foundTls = transform.Find("WB_Display_TLS");
            oldDisplay = foundOld ? foundOld.gameObject : null;
            tlsDisplay = foundTls ? foundTls.gameObject : null;
            int layer = gameObject.layer;
            // Copies take the layer of the first original renderer still under this object,
            // otherwise this object's own layer.
            if (primeObjects != null) foreach (GameObject source in primeObjects) if (source && source.transform.IsChildOf(transform)) { layer = source.layer; break; }
            PrepareVisibleVariant(selectedSkin == 0 ? oldDisplay : selectedSkin == 2 ? tlsDisplay : null, layer);
            if (primeObjects != null) foreach (GameObject child in primeObjects) SetVisible(child, selectedSkin == 1);
            SetVisible(oldDisplay, selectedSkin == 0);
            SetVisible(tlsDisplay, selectedSkin == 2);
            if (reportPending) {
                reportPending=false;
                // For PRIME the count covers this whole object, including the hidden copies'
                // renderers.
                GameObject active=selectedSkin==0?oldDisplay:selectedSkin==2?tlsDisplay:gameObject;
                if(!active){Debug.LogError("[WB Display] Missing variant child on LIVE display: "+selectedSkin);return;}
                Renderer[] rs=active.GetComponentsInChildren<Renderer>(true);int visible=0;foreach(Renderer r in rs)if(r.enabled&&r.gameObject.activeInHierarchy)visible++;
                Debug.Log("[WB Display] skin="+selectedSkin+" active="+active.activeInHierarchy+" renderers="+visible+"/"+rs.Length+" layer="+layer+" position="+active.transform.position+" scale="+active.transform.lossyScale);
            }
        }
        /// <summary>
        /// Clones under this object at identity local transform and strips skin and character-model
        /// components so the copy is not re-skinned. Its Animators keep updating off-screen, and it
        /// stays inactive until SetVisible turns it on.
        /// </summary>
        private GameObject CreateLiveVariant(GameObject source,string name){if(!source)return null;GameObject go=Object.Instantiate(source,transform,false);go.name=name;go.transform.localPosition=Vector3.zero;go.transform.localRotation=Quaternion.identity;go.transform.localScale=Vector3.one;foreach(ModelSkinController c in go.GetComponentsInChildren<ModelSkinController>(true))Object.DestroyImmediate(c);foreach(CharacterModel m in go.GetComponentsInChildren<CharacterModel>(true))Object.DestroyImmediate(m);foreach(Animator a in go.GetComponentsInChildren<Animator>(true)){a.applyRootMotion=false;a.cullingMode=AnimatorCullingMode.AlwaysAnimate;}go.SetActive(false);Debug.Log("[WB Display] Created LIVE variant: "+name);return go;}
        /// <summary>
        /// Re-applied every frame to the chosen copy: resets its local transform, forces the layer
        /// down the tree, enables every renderer and activates inactive ancestors below the copy's
        /// root, whose own state SetVisible controls.
        /// </summary>
        private static void PrepareVisibleVariant(GameObject variant,int layer){if(!variant)return;variant.transform.localPosition=Vector3.zero;variant.transform.localRotation=Quaternion.identity;variant.transform.localScale=Vector3.one;foreach(Transform t in variant.GetComponentsInChildren<Transform>(true))t.gameObject.layer=layer;foreach(Renderer r in variant.GetComponentsInChildren<Renderer>(true)){r.enabled=true;for(Transform t=r.transform;t&&t!=variant.transform;t=t.parent)if(!t.gameObject.activeSelf)t.gameObject.SetActive(true);if(r is SkinnedMeshRenderer skinned)skinned.updateWhenOffscreen=true;}}
        /// <summary>
        /// Calls SetActive only when the state actually changes.
        /// </summary>
        private static void SetVisible(GameObject go, bool visible) { if (go && go.activeSelf != visible) go.SetActive(visible); }
    }
}
