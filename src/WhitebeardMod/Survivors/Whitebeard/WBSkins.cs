/*
 * Gives the Whitebeard character model three selectable skins, OLD, PRIME and TLS, in that index
 * order. Setup keeps the model's existing renderers as PRIME and builds OLD and TLS with Import.
 * Import rebuilds each skinned mesh from a bundle prefab onto the model's own bones, with one
 * renderer per material. Every renderer of all three skins goes into baseRendererInfos and into
 * each SkinDef, whose object activations switch on only that skin's renderers. PathOf and Match
 * map prefab transforms to the model by hierarchy path and throw when one cannot be found.
 */
using RoR2;
using RoR2.SurvivorMannequins;
using R2API;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using WhitebeardMod.Modules;

namespace WhitebeardMod.Survivors.Whitebeard
{
    internal static class WBSkins
    {
        public static void Setup(CharacterModel model, AssetBundle bundle, string prefix)
        {
            ModelSkinController skins = model.GetComponent<ModelSkinController>();
            if (!skins) skins = model.gameObject.AddComponent<ModelSkinController>();
            // A controller that already has three skins is left alone, so repeated calls do not
            // import and attach the meshes again.
            if (skins.skins != null && skins.skins.Length == 3) return;
            WhitebeardUnlockables.Init(bundle);

            // Read before baseRendererInfos is replaced, so PRIME holds only the original
            // renderers.
            CharacterModel.RendererInfo[] prime = model.baseRendererInfos;
            List<CharacterModel.RendererInfo[]> choices = new List<CharacterModel.RendererInfo[]>
            {
                Import(model.transform, bundle, "mdlWhitebeardOLD"),
                prime,
                Import(model.transform, bundle, "mdlWhitebeardTLS"),
            };
            // This order must match the choices list and the 0 OLD, 1 PRIME, 2 TLS mapping
            // WBDisplaySkinSync uses.
            string[] names = { "OLD", "PRIME", "TLS" };

            List<CharacterModel.RendererInfo> combined = new List<CharacterModel.RendererInfo>();
            foreach (CharacterModel.RendererInfo[] choice in choices) combined.AddRange(choice);
            List<SkinDef> defs = new List<SkinDef>();
            for (int s = 0; s < choices.Count; s++)
            {
                string token = prefix + names[s] + "_SKIN_NAME";
                // Index 1 is displayed as "Prime"; the other two show their code name.
                LanguageAPI.Add(token, s == 1 ? "Prime" : names[s]);
                Sprite icon = LoadSkinIcon(bundle, names[s]);
                // OLD gets no unlockable, while PRIME and TLS use their WhitebeardUnlockables
                // entries.
                SkinDef skin = Skins.CreateSkinDef(token, icon, combined.ToArray(), model.gameObject,
                    s == 1 ? WhitebeardUnlockables.prime : s == 2 ? WhitebeardUnlockables.tls : null);
                List<SkinDef.GameObjectActivation> acts = new List<SkinDef.GameObjectActivation>();
                // Example: OLD with 4 parts, PRIME with 2 renderers and TLS with 3 parts gives 9
                // activations per skin, and the OLD skin marks only its first 4 as active.
                for (int choice = 0; choice < choices.Count; choice++)
                    foreach (CharacterModel.RendererInfo info in choices[choice])
                        acts.Add(new SkinDef.GameObjectActivation { gameObject = info.renderer.gameObject, shouldActivate = choice == s });
                skin.gameObjectActivations = acts.ToArray();
                defs.Add(skin);
            }
            model.baseRendererInfos = combined.ToArray();
            skins.skins = defs.ToArray();
            Debug.Log("[WB Skins] PRIME, OLD and TLS ready.");
        }
        private static Sprite LoadSkinIcon(AssetBundle bundle,string skinName){string key="texWhitebeardSkin"+skinName;Sprite icon=bundle.LoadAsset<Sprite>(key);if(!icon)Debug.LogWarning("[WB Skins] Missing skin icon: "+key+". Import as Sprite (Single), assign to whitebeardassets and rebuild the bundle.");return icon;}
        /// <summary>
        /// Returns node's path below root without root's own name, e.g. root/Armature/Spine gives
        /// "Armature/Spine", or an empty string for root itself; throws when the parent walk
        /// reaches null first.
        /// </summary>
        private static string PathOf(Transform node, Transform root)
        {
            if (node == root) return "";
            List<string> names=new List<string>();
            while(node&&node!=root){names.Add(node.name);node=node.parent;}
            if(node!=root)throw new InvalidOperationException("[WB Skins] Bone outside model hierarchy.");
            names.Reverse();
            return string.Join("/",names.ToArray());
        }
        /// <summary>
        /// Finds the transform in target at the same relative path source has under sourceRoot. A
        /// null source gives null, leaving that bone or root bone unset, and a missing path throws.
        /// </summary>
        private static Transform Match(Transform source, Transform sourceRoot, Transform target)
        {
            if (!source) return null;
            string path=PathOf(source,sourceRoot);
            Transform match=path.Length==0?target:target.Find(path);
            if(!match)throw new InvalidOperationException("[WB Skins] Missing bone/path: "+path);
            return match;
        }
        /// <summary>
        /// Rebuilds each skinned mesh of the prefab onto target's bones without instantiating the
        /// prefab. Each mesh is split into one child renderer per submesh, so every material
        /// becomes its own RendererInfo.
        /// </summary>
        private static CharacterModel.RendererInfo[] Import(Transform target, AssetBundle bundle, string name)
        {
            GameObject prefab=bundle.LoadAsset<GameObject>(name);
            if(!prefab)throw new InvalidOperationException("[WB Skins] Missing bundle prefab: "+name);
            List<CharacterModel.RendererInfo> outputs=new List<CharacterModel.RendererInfo>();
            foreach(SkinnedMeshRenderer source in prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                Transform[] bones=new Transform[source.bones.Length];
                for(int i=0;i<bones.Length;i++)bones[i]=Match(source.bones[i],prefab.transform,target);
                Transform parent=Match(source.transform.parent,prefab.transform,target);
                // Created inactive and parented without keeping world position, so the copied
                // local transform places it as it sits in the prefab.
                GameObject root=new GameObject(name+"_"+source.name);root.SetActive(false);
                root.layer=target.gameObject.layer;root.transform.SetParent(parent, false);
                root.transform.localPosition=source.transform.localPosition;root.transform.localRotation=source.transform.localRotation;root.transform.localScale=source.transform.localScale;
                SkinnedMeshRenderer skinned=root.AddComponent<SkinnedMeshRenderer>();
                skinned.sharedMesh=source.sharedMesh;skinned.bones=bones;skinned.rootBone=Match(source.rootBone,prefab.transform,target);
                skinned.localBounds=source.localBounds;skinned.updateWhenOffscreen=source.updateWhenOffscreen;skinned.quality=source.quality;
                skinned.shadowCastingMode=source.shadowCastingMode;skinned.receiveShadows=source.receiveShadows;
                Material[] sourceMaterials=source.sharedMaterials;
                // Each material is copied before conversion so the bundle's own material is not
                // altered; empty slots stay null.
                for(int i=0;i<sourceMaterials.Length;i++)if(sourceMaterials[i]){Material material=new Material(sourceMaterials[i]);sourceMaterials[i]=Materials.ConvertDefaultShaderToHopoo(material);}
                skinned.sharedMaterials=sourceMaterials;
                // Every submesh needs a material slot, e.g. a mesh with 3 submeshes and 2
                // materials throws.
                if(!skinned.sharedMesh||sourceMaterials.Length<skinned.sharedMesh.subMeshCount)throw new InvalidOperationException("[WB Skins] Missing mesh/material slots: "+name);
                for(int part=0;part<skinned.sharedMesh.subMeshCount;part++)
                {
                    // The full copy keeps all vertices and bone weights, and only this submesh's
                    // triangles remain as submesh 0. The original bounds are set because
                    // SetTriangles is told not to recalculate them.
                    Mesh mesh=UnityEngine.Object.Instantiate(skinned.sharedMesh);
                    int[] triangles=skinned.sharedMesh.GetTriangles(part);
                    mesh.name=name+"_"+source.name+"_Part"+part;mesh.subMeshCount=1;mesh.SetTriangles(triangles,0,false);mesh.bounds=skinned.sharedMesh.bounds;
                    GameObject child=new GameObject("Material_"+part){layer=root.layer};child.transform.SetParent(root.transform,false);
                    SkinnedMeshRenderer material=child.AddComponent<SkinnedMeshRenderer>();
                    material.sharedMesh=mesh;material.sharedMaterial=sourceMaterials[part];material.bones=bones;material.rootBone=skinned.rootBone;
                    material.localBounds=skinned.localBounds;material.quality=skinned.quality;material.updateWhenOffscreen=skinned.updateWhenOffscreen;
                    material.shadowCastingMode=skinned.shadowCastingMode;material.receiveShadows=skinned.receiveShadows;
                    outputs.Add(new CharacterModel.RendererInfo{renderer=material,defaultMaterial=material.sharedMaterial,defaultShadowCastingMode=source.shadowCastingMode,ignoreOverlays=false});
                }
                // The combined renderer served only as a template. Every child of root, including
                // the new parts, is switched off so the SkinDef activations decide which parts
                // appear.
                UnityEngine.Object.DestroyImmediate(skinned);foreach(Transform legacy in root.transform)legacy.gameObject.SetActive(false);root.SetActive(true);
                Debug.Log("[WB Skins] Registered "+source.sharedMesh.subMeshCount+" material parts for "+name);
            }
            // A prefab without any SkinnedMeshRenderer throws instead of yielding an empty skin.
            if(outputs.Count==0)throw new InvalidOperationException("[WB Skins] No skinned mesh: "+name);return outputs.ToArray();
        }
    }
}
