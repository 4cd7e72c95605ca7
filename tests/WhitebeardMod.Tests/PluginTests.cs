/*
 * Checks what the plugin sets up when it starts: the SFX volume setting and its options slider,
 * the survivor's catalog entries, skills, skins and unlocks, and the volume applied to played
 * sounds. Tests read state prepared by Host, such as plugin, whitebeardPrefab and the log counts
 * taken during load. Several of them change global state (config values, the Chainloader's plugin
 * list) inside try blocks whose finally restores it, so later tests see the startup values.
 */
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using WhitebeardMod.Survivors.Whitebeard;
using WhitebeardMod.Survivors.Whitebeard.Components;
using WhitebeardMod.Survivors.Whitebeard.SkillStates;
using WhitebeardVFX.Runtime;
using Xunit;
using Logger = BepInEx.Logging.Logger;

namespace WhitebeardMod.Tests
{
    public sealed class PluginTests : Host
    {
        const string Prefix = WhitebeardSurvivor.TOKEN_PREFIX;

        /// <summary>
        /// Fetches the volume entry from the plugin's config on each call and fails if the Audio
        /// section lacks it. Slider matching relies on this being the same entry object every time.
        /// </summary>
        static ConfigEntry<float> Volume()
        {
            Assert.True(plugin.Config.TryGetEntry("Audio", "Whitebeard SFX Volume", out ConfigEntry<float> entry));
            return entry;
        }

        [Fact]
        public void PluginStartBindsVolumeAddsSfxAndLoadsWithoutWarnings()
        {
            ConfigEntry<float> volume = Volume();
            AcceptableValueRange<float> range = Assert.IsType<AcceptableValueRange<float>>(volume.Description.AcceptableValues);
            // The setting must run from 0 to 100 and start at full volume.
            Assert.Equal((0f, 100f, 100f), (range.MinValue, range.MaxValue, volume.DefaultValue));
            Assert.NotNull(plugin.GetComponent<WBSfx>());
            Assert.Equal("Whitebeard", Language.GetString(Prefix + "NAME"));
            Assert.NotNull(SurvivorCatalog.FindSurvivorDefFromBody(whitebeardPrefab));
            // Only messages from loading are checked: Unity log lines must all be Info. In
            // BepInEx's LogLevel the more severe levels have the lower values, so <= Warning
            // catches Fatal, Error and Warning.
            Assert.DoesNotContain(UnityEngine.Debug.messages.Take(loadDebugMessages), m => !m.StartsWith("[Info"));
            Assert.DoesNotContain(Logger.messages.Take(loadLogMessages), m => m.Level <= LogLevel.Warning);
        }

        [Fact]
        public void OptionsSliderAddedForVolumeUnderModGuid()
        {
            // Exactly one slider option must be bound to this config entry object.
            SliderOption slider = Assert.Single(ModSettingsManager.options.OfType<SliderOption>(), o => o.configEntry == Volume());
            Assert.Equal((WhitebeardPlugin.MODUID, "Whitebeard"), (slider.ModGuid, slider.ModName));
        }

        /// <summary>Without the options mod nothing happens; an assembly lacking its types only logs a warning.</summary>
        [Fact]
        public void SliderRegistrationWithoutOptionsModOrWithFailingLookup()
        {
            const string guid = "com.rune580.riskofoptions";
            // Reaches the private instance method by reflection so it can run again under changed
            // conditions.
            MethodInfo register = typeof(WhitebeardPlugin).GetMethod("RegisterVolumeSlider", BindingFlags.NonPublic | BindingFlags.Instance);
            BepInEx.PluginInfo options = Chainloader.PluginInfos[guid];
            // Counts taken before the calls, so only options and log messages added here are
            // compared.
            int optionCount = ModSettingsManager.options.Count, logCount = Logger.messages.Count;
            // The finally puts the options mod's real info back, so later tests still find it
            // installed.
            try
            {
                // With the options mod's key gone from the Chainloader, registration must log
                // nothing.
                Chainloader.PluginInfos.Remove(guid);
                register.Invoke(plugin, null);
                Assert.Equal(logCount, Logger.messages.Count);
                // This plugin's own info under the options mod's key makes the mod look present
                // while its types can't be found. That must give one warning and add no option.
                Chainloader.PluginInfos[guid] = plugin.Info;
                register.Invoke(plugin, null);
                LogEventArgs warning = Assert.Single(Logger.messages.Skip(logCount));
                Assert.Equal((LogLevel.Warning, WhitebeardPlugin.MODNAME), (warning.Level, warning.Source.SourceName));
                Assert.StartsWith("Whitebeard volume slider registration failed", (string)warning.Data);
                Assert.Equal(optionCount, ModSettingsManager.options.Count);
            }
            finally { Chainloader.PluginInfos[guid] = options; }
        }

        [Fact]
        public void SurvivorContentRegistered()
        {
            CharacterBody body = whitebeardPrefab.GetComponent<CharacterBody>();
            // The body's index must match the catalog's lookup by name and be a real index, not
            // None.
            Assert.Equal(BodyCatalog.FindBodyIndex("WhitebeardBody"), body.bodyIndex);
            Assert.NotEqual(BodyIndex.None, body.bodyIndex);
            SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(whitebeardPrefab);
            Assert.NotNull(survivor.displayPrefab.GetComponent<WBDisplaySkinSync>());
            SkillLocator locator = whitebeardPrefab.GetComponent<SkillLocator>();
            GenericSkill[] slots = { locator.primary, locator.secondary, locator.utility, locator.special };
            // Orders the body's skill components by slot. A component in no slot gets index -1,
            // sorts first and breaks the equality, so the four slots must be all of them, in
            // order.
            Assert.Equal(slots, whitebeardPrefab.GetComponents<GenericSkill>().OrderBy(s => System.Array.IndexOf(slots, s)));
            // Each family must hold exactly one variant.
            SkillDef[] skills = slots.Select(s => Assert.Single(s.skillFamily.variants).skillDef).ToArray();
            Assert.Equal(new[] { typeof(BisentoCombo), typeof(GuraCharge), typeof(WhitebeardLeap), typeof(WorldTilt) }, skills.Select(s => s.activationState.stateType));
            Assert.IsType<WorldTiltGroundedSkillDef>(skills[3]);
            Assert.Subset(SkillCatalog.allSkillDefs.ToHashSet(), skills.ToHashSet());
            Assert.Subset(SkillCatalog.allSkillFamilies.ToHashSet(), slots.Select(s => s.skillFamily).ToHashSet());
            Assert.All(new[] { typeof(BisentoCombo), typeof(WhitebeardLeap), typeof(WhitebeardLeapDive), typeof(WhitebeardLeapImpact), typeof(GuraCharge), typeof(GuraRelease), typeof(WorldTilt) },
                state => Assert.NotEqual(-1, EntityStateCatalog.GetStateIndex(state)));
            Assert.All(new[] { "WhitebeardWorldTiltLowGravity", "WhitebeardWorldTiltLaunch" }, buff => Assert.NotEqual(BuffIndex.None, BuffCatalog.FindBuffIndex(buff)));
            // Both the light and the heavy impact prefab must be registered as effects.
            Assert.All(new[] { false, true }, heavy => Assert.NotEqual(EffectIndex.Invalid, EffectCatalog.FindEffectIndexFromPrefab(WBImpactVFX.BisentoPrefab(null, heavy))));
            UnlockableDef[] unlockables = { UnlockableCatalog.GetUnlockableDef("Skins.Whitebeard.Prime"), UnlockableCatalog.GetUnlockableDef("Skins.Whitebeard.TLS") };
            string[] tokens = { body.baseNameToken, body.subtitleNameToken, survivor.displayNameToken, survivor.descriptionToken, survivor.outroFlavorToken, survivor.mainEndingEscapeFailureFlavorToken };
            // Language.GetString gives back the token itself when it has no string, so inequality
            // shows that every body, survivor, skill and unlock token has text.
            Assert.All(tokens.Concat(skills.SelectMany(s => new[] { s.skillNameToken, s.skillDescriptionToken })).Concat(unlockables.Select(u => u.nameToken)),
                token => Assert.NotEqual(token, Language.GetString(token)));
        }

        [Fact]
        public void SkinsOldPrimeTlsEachShowOnlyTheirOwnLook()
        {
            string[] looks = { "OLD", "PRIME", "TLS" };
            SkinDef[] skins = whitebeardPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
            Assert.Equal(looks.Select(look => Prefix + look + "_SKIN_NAME"), skins.Select(s => s.nameToken));
            // OLD needs no unlockable, while PRIME and TLS each need their own.
            Assert.Equal(new[] { null, "Skins.Whitebeard.Prime", "Skins.Whitebeard.TLS" }, skins.Select(s => s.unlockableDef ? s.unlockableDef.cachedName : null));
            for (int skin = 0; skin < 3; skin++)
            {
                // One body per skin, 10 units apart; the frame after setting skinIndex applies it.
                CharacterBody body = Whitebeard(new Vector3(skin * 10f, 0f, 0f));
                body.skinIndex = (uint)skin;
                Engine.Frame();
                SkinnedMeshRenderer[] renderers = body.modelLocator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                // Sorts a renderer into a look. WhitebeardMesh is PRIME, one under a parent whose
                // name contains OLD is OLD, and any other is TLS.
                string Look(Renderer r) => r.name == "WhitebeardMesh" ? "PRIME" : r.transform.parent.name.Contains("OLD") ? "OLD" : "TLS";
                // Inactive renderers are included, so all three looks must exist on every body,
                // whatever its skin.
                Assert.Equal(looks, renderers.Select(Look).Distinct().OrderBy(look => System.Array.IndexOf(looks, look)));
                // A renderer is active in the hierarchy exactly when its look is the skin's.
                Assert.All(renderers, r => Assert.Equal(Look(r) == looks[skin], r.gameObject.activeInHierarchy));
            }
        }

        [Fact]
        public void WinUnlocksPrimeObliterationUnlocksTlsOthersNothing()
        {
            GameObject commando = SurvivorCatalog.allSurvivorDefs.Single(s => s.cachedName == "Commando").bodyPrefab;
            Assert.Equal(new[] { "Prime" }, Unlocks(whitebeardPrefab, RoR2Content.GameEndings.MainEnding));
            Assert.Equal(new[] { "TLS" }, Unlocks(whitebeardPrefab, RoR2Content.GameEndings.ObliterationEnding));
            Assert.Empty(Unlocks(whitebeardPrefab, RoR2Content.GameEndings.PrismaticTrialEnding));
            Assert.Empty(Unlocks(whitebeardPrefab, RoR2Content.GameEndings.StandardLoss));
            // Commando ending the main run shows the unlocks are tied to Whitebeard's body.
            Assert.Empty(Unlocks(commando, RoR2Content.GameEndings.MainEnding));
        }

        /// <summary>A new player plays one run with the body; the skins it unlocked.</summary>
        static string[] Unlocks(GameObject bodyPrefab, GameEndingDef ending)
        {
            // A fresh profile per call, so unlocks from earlier runs can't show up.
            LocalUser player = LocalUserManager.AddUser(new UserProfile());
            Run.Begin(player, bodyPrefab).EndRun(ending);
            return new[] { "Prime", "TLS" }.Where(skin => player.userProfile.HasUnlockable("Skins.Whitebeard." + skin)).ToArray();
        }

        [Fact]
        public void SoundVolumeFollowsSettingAndVoicesAreFreed()
        {
            ConfigEntry<float> volume = Volume();
            // The finally returns the setting to 100 even when an assertion fails.
            try
            {
                // Plays WB_Death at base volume 0.8 under settings 100, 50 and 0. The heard volume
                // is 0.8 × setting / 100, giving 0.8, 0.4 and 0.
                float[] heard = new[] { 100f, 50f, 0f }.Select(setting =>
                {
                    volume.Value = setting;
                    AudioSource[] before = Playing("WB_Death");
                    WBSfx.Voice voice = WBSfx.Play("WB_Death", Vector3.zero, null, 0.8f, 0f);
                    AudioSource source = Assert.Single(Playing("WB_Death").Except(before));
                    // Setting stopped must halt the source at once, and the next frame must
                    // destroy it. Unity's bool conversion is false for a destroyed object.
                    voice.stopped = true;
                    Assert.False(source.isPlaying);
                    Engine.Frame();
                    Assert.False(source);
                    return source.volume;
                }).ToArray();
                Assert.Equal(new[] { 0.8f, 0.4f, 0f }, heard);
                volume.Value = 100f;
                AudioSource[] earlier = Playing("Jump");
                WBSfx.Play("Jump", Vector3.zero, null, 1f, 0f);
                AudioSource jump = Assert.Single(Playing("Jump").Except(earlier));
                // Without being stopped, the Jump source must be gone after 0.6 s.
                Engine.Run(0.6f);
                Assert.False(jump);
                // An unknown clip name gives no voice at all.
                Assert.Null(WBSfx.Play("NoSuchClip", Vector3.zero, null, 1f, 0f));
            }
            finally { volume.Value = 100f; }
        }
    }
}
