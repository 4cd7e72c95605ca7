/*
 * Hands the mod's gathered content to the game's content manager. Initialize hooks this provider
 * onto the collect event. The manager then runs the three stages in order: the first copies every
 * list from Content into one pack, the second copies that pack into the manager's output, and the
 * last only reports that it is done.
 */
using System.Collections;
using RoR2.ContentManagement;

namespace WhitebeardMod.Modules
{
    /// <summary>
    /// The mod's content pack provider: when the game loads content it receives everything that
    /// Content gathered.
    /// </summary>
    internal class ContentPacks : IContentPackProvider
    {
        private readonly ContentPack contentPack = new ContentPack();

        public string identifier => WhitebeardPlugin.MODUID;

        public void Initialize()
        {
            // The handler runs only when the manager collects providers, so Initialize must be
            // called before content loads. Each call adds another handler, and each handler adds
            // this provider again.
            ContentManager.collectContentPackProviders += addContentPackProvider => addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            // Content's lists are read at this stage, so anything added to them afterwards is not
            // in the pack.
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            contentPack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
