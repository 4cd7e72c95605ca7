// Stand-in of the game's content loading (not the game's code), written from the callers: content
// packs, the providers that fill them, and a load that runs them and fills the catalogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    /// <summary>A list of assets that packs add to in bulk.</summary>
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> assets = new List<T>();
        public void Add(params T[] newAssets) { assets.AddRange(newAssets); }
        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal void CopyFrom(NamedAssetCollection<T> source) { assets.Clear(); assets.AddRange(source.assets); }
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();

        /// <summary>Makes dest hold what src holds.</summary>
        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.CopyFrom(src.bodyPrefabs);
            dest.survivorDefs.CopyFrom(src.survivorDefs);
            dest.skillDefs.CopyFrom(src.skillDefs);
            dest.skillFamilies.CopyFrom(src.skillFamilies);
            dest.entityStateTypes.CopyFrom(src.entityStateTypes);
            dest.buffDefs.CopyFrom(src.buffDefs);
            dest.effectDefs.CopyFrom(src.effectDefs);
            dest.unlockableDefs.CopyFrom(src.unlockableDefs);
        }
    }

    /// <summary>What a provider's step reports its progress to; the stand-in shows no loading bar.</summary>
    public abstract class ContentPackLoadArgs
    {
        public void ReportProgress(float progress) { }
    }

    public class LoadStaticContentAsyncArgs : ContentPackLoadArgs { }
    public class GetContentPackAsyncArgs : ContentPackLoadArgs { public readonly ContentPack output = new ContentPack(); }
    public class FinalizeAsyncArgs : ContentPackLoadArgs { }

    public interface IContentPackProvider
    {
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);
        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        /// <summary>
        /// The host's content load: the game's own pack, then every collected provider's pack
        /// (each step run to completion), fill the catalogs, finalize the providers, and register
        /// the achievements of every loaded assembly.
        /// </summary>
        public static void LoadContent()
        {
            List<IContentPackProvider> providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            List<ContentPack> packs = new List<ContentPack> { GameContentPack() };
            foreach (IContentPackProvider provider in providers) RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (IContentPackProvider provider in providers)
            {
                GetContentPackAsyncArgs args = new GetContentPackAsyncArgs();
                RunToEnd(provider.GenerateContentPackAsync(args));
                packs.Add(args.output);
            }
            BodyCatalog.Init(packs.SelectMany(p => p.bodyPrefabs));
            SurvivorCatalog.Init(packs.SelectMany(p => p.survivorDefs));
            SkillCatalog.Init(packs.SelectMany(p => p.skillDefs), packs.SelectMany(p => p.skillFamilies));
            EntityStateCatalog.Init(packs.SelectMany(p => p.entityStateTypes));
            BuffCatalog.Init(packs.SelectMany(p => p.buffDefs));
            EffectCatalog.Init(packs.SelectMany(p => p.effectDefs));
            UnlockableCatalog.Init(packs.SelectMany(p => p.unlockableDefs));
            foreach (IContentPackProvider provider in providers) RunToEnd(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            AchievementManager.RegisterAchievements();
        }

        /// <summary>The game's own content: its basic body as a survivor, and its buffs.</summary>
        static ContentPack GameContentPack()
        {
            // The game's base pack holds all of the game's bodies, survivors, skills, buffs and
            // other content, but this stub fills it with one body, one survivor and one buff.
            ContentPack pack = new ContentPack { identifier = "RoR2.BaseContent" };
            GameObject commando = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.cachedName = "Commando";
            survivor.bodyPrefab = commando;
            pack.bodyPrefabs.Add(commando);
            pack.survivorDefs.Add(survivor);
            pack.buffDefs.Add(RoR2Content.Buffs.HiddenInvincibility);
            return pack;
        }

        /// <summary>
        /// This stub drains the steps within one call and steps into any nested IEnumerator it
        /// yields. Any other yielded value, such as a wait, is passed over at once, unlike a Unity
        /// coroutine, which would wait on it across frames.
        /// </summary>
        static void RunToEnd(IEnumerator steps)
        {
            while (steps.MoveNext()) if (steps.Current is IEnumerator inner) RunToEnd(inner);
        }
    }
}
