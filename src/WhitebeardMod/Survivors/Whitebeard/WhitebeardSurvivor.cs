/*
 * Builds the Whitebeard body by cloning the game's CommandoBody, swapping in the asset bundle's
 * model, adding his components, hitboxes, skins and skills, and registering his states, body and
 * survivor def with Content. Initialize keeps a fixed order. The bundle is loaded first, because
 * the effect classes, the model, the display and the skins all read from it. The display is cloned
 * before the hitboxes and skins change the model. The survivor def is made last, once both the
 * body and the display exist. CreateSkills swaps Commando's skill slots for Whitebeard's three and
 * then hands the prefab to WorldTiltContent.
 */
using System.Collections.Generic;
using System.IO;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using WhitebeardMod.Modules;
using WhitebeardMod.Modules.Characters;
using WhitebeardMod.Survivors.Whitebeard.Components;
using WhitebeardMod.Survivors.Whitebeard.SkillStates;
using WhitebeardVFX.Runtime;

namespace WhitebeardMod.Survivors.Whitebeard
{
    /// <summary>
    /// Builds Whitebeard from the game's basic body and the bundle's model, and adds his skills,
    /// states, skins, effects and survivor def to the mod's content. All four skills run on the
    /// "Body" state machine, so a swing, the leap, its dive and the punches never overlap.
    /// </summary>
    public sealed class WhitebeardSurvivor : CharacterBase<WhitebeardSurvivor>
    {
        /// <summary>
        /// Starts every token of the survivor, its skills and its skins.
        /// </summary>
        public const string TOKEN_PREFIX = WhitebeardPlugin.DEVELOPER_PREFIX + "_HENRY_";

        public override void Initialize()
        {
            instance = this;
            // The bundle is read from beside the plug-in's assembly and must be loaded before the
            // effect classes below, each of which is given it.
            AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(WhitebeardPlugin.instance.Info.Location), "whitebeardassets"));
            WBSfx.bundle = bundle;
            WBGuraVFX.Initialize(bundle);
            WBGuraChargeFx.Initialize(bundle);
            WBBisentoTrail.Initialize(bundle);
            WBImpactVFX.Initialize(bundle);
            WBLeapVFX.Initialize(bundle);
            WBWorldTiltVFX.Initialize(bundle);

            // The clone's name, WhitebeardBody, is the name that BodyCatalog.FindBodyIndex looks
            // up.
            bodyPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), "WhitebeardBody");
            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = TOKEN_PREFIX + "NAME";
            body.subtitleNameToken = TOKEN_PREFIX + "SUBTITLE";
            // CreateModel reads bodyPrefab, so the clone has to be stored in it first.
            CharacterModel model = CreateModel(bundle, body);
            bodyPrefab.AddComponent<WhitebeardWeight>();
            bodyPrefab.AddComponent<WhitebeardJumpAnimator>();
            bodyPrefab.AddComponent<WhitebeardBodyTilt>();
            bodyPrefab.AddComponent<WhitebeardLeapMemory>();
            bodyPrefab.AddComponent<WhitebeardWeaponComponent>();

            // The display is copied before the skins add their OLD and TLS parts to the model:
            // WBDisplaySkinSync shows the bundle's looks itself.
            GameObject displayPrefab = PrefabAPI.InstantiateClone(model.gameObject, "WhitebeardDisplay", false);
            displayPrefab.AddComponent<WBDisplaySkinSync>();
            WBDisplaySkinSync.oldSource = bundle.LoadAsset<GameObject>("mdlWhitebeardOLD");
            WBDisplaySkinSync.tlsSource = bundle.LoadAsset<GameObject>("mdlWhitebeardTLS");
            // The hitboxes go on after the display is cloned, so the display carries no
            // HitBoxGroup.
            CreateHitboxes(model.transform);
            WBSkins.Setup(model, bundle, TOKEN_PREFIX);
            CreateSkills();
            // Registers the dive, impact and release states as well, which no skill def names,
            // alongside the three states that start the skills.
            foreach (System.Type state in new[] { typeof(BisentoCombo), typeof(WhitebeardLeap), typeof(WhitebeardLeapDive), typeof(WhitebeardLeapImpact), typeof(GuraCharge), typeof(GuraRelease) })
                Content.AddEntityState(state);

            SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.cachedName = "Whitebeard";
            survivor.bodyPrefab = bodyPrefab;
            survivor.displayPrefab = displayPrefab;
            survivor.displayNameToken = TOKEN_PREFIX + "NAME";
            survivor.descriptionToken = TOKEN_PREFIX + "DESCRIPTION";
            survivor.outroFlavorToken = TOKEN_PREFIX + "OUTRO_FLAVOR";
            survivor.mainEndingEscapeFailureFlavorToken = TOKEN_PREFIX + "OUTRO_FAILURE";
            Content.AddCharacterBodyPrefab(bodyPrefab);
            Content.AddSurvivorDef(survivor);
        }

        /// <summary>
        /// Puts the bundle's model where the basic body's model was; the body, its direction and
        /// its model locator then drive the new one.
        /// </summary>
        private CharacterModel CreateModel(AssetBundle bundle, CharacterBody body)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            // The new model goes under the old model's parent, so it keeps that base's place on
            // the body.
            Transform modelBase = modelLocator.modelTransform.parent;
            // The old model is removed at once, so the prefab never holds both models.
            Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            GameObject modelObject = Object.Instantiate(bundle.LoadAsset<GameObject>("mdlWhitebeard"), modelBase, false);
            modelObject.name = "mdlWhitebeard";
            modelLocator.modelTransform = modelObject.transform;
            // CharacterDirection still points at the old model's Animator until it is set to the
            // new one here.
            bodyPrefab.GetComponent<CharacterDirection>().modelAnimator = modelObject.GetComponent<Animator>();
            CharacterModel model = modelObject.AddComponent<CharacterModel>();
            model.body = body;
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            // Passing true also lists renderers that start inactive.
            foreach (Renderer renderer in modelObject.GetComponentsInChildren<Renderer>(true))
            {
                // The material is converted before it is recorded, so defaultMaterial holds the
                // converted one.
                renderer.sharedMaterial = Materials.ConvertDefaultShaderToHopoo(renderer.sharedMaterial);
                rendererInfos.Add(new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial, defaultShadowCastingMode = renderer.shadowCastingMode });
            }
            model.baseRendererInfos = rendererInfos.ToArray();
            return model;
        }

        /// <summary>
        /// BisentoGroup holds the blade box on the ChildLocator's BisentoHitbox and the ground
        /// assist box that BisentoCombo places in front of the feet during grounded swings.
        /// </summary>
        private static void CreateHitboxes(Transform model)
        {
            // The ground assist sits at the model's origin until BisentoCombo moves it.
            GameObject groundAssist = new GameObject("BisentoGroundAssist");
            groundAssist.transform.SetParent(model, false);
            HitBoxGroup group = model.gameObject.AddComponent<HitBoxGroup>();
            group.groupName = "BisentoGroup";
            // The bundle's model must have a ChildLocator entry named BisentoHitbox; the blade box
            // is added onto that child, and both boxes answer to the one group name.
            group.hitBoxes = new[] { model.GetComponent<ChildLocator>().FindChild("BisentoHitbox").gameObject.AddComponent<HitBox>(), groundAssist.AddComponent<HitBox>() };
        }

        private void CreateSkills()
        {
            // Commando's slots are removed first, so the new slots are the only ones the locator
            // and the select screen see.
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
                Object.DestroyImmediate(skill);
            // Only three slots are made here; this method makes no special slot.
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);
            // With no charge needed or spent and no recharge interval, the swing can start
            // whenever its priority allows. Any is the lowest priority, so a swing starts only
            // when the current Body state lets anything interrupt it.
            Skills.AddPrimarySkills(bodyPrefab, Skills.CreateSkillDef<SkillDef>(new SkillDefInfo
            {
                skillName = "WhitebeardBisento", skillNameToken = TOKEN_PREFIX + "BISENTO_NAME",
                skillDescriptionToken = TOKEN_PREFIX + "BISENTO_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(BisentoCombo)),
                activationStateMachineName = "Body", interruptPriority = InterruptPriority.Any,
                requiredStock = 0, stockToConsume = 0
            }));
            // The 8 second cooldown starts when the skill's state ends, not when the button is
            // pressed, so time spent charging does not count toward it.
            Skills.AddSecondarySkills(bodyPrefab, Skills.CreateSkillDef<SkillDef>(new SkillDefInfo
            {
                skillName = "WhitebeardGura", skillNameToken = TOKEN_PREFIX + "GURA_NAME",
                skillDescriptionToken = TOKEN_PREFIX + "GURA_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(GuraCharge)),
                activationStateMachineName = "Body", interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 8f, beginSkillCooldownOnSkillEnd = true
            }));
            // mustKeyPress means a held utility button does not start a second leap; a new press
            // is needed. Its PrioritySkill priority lets it start over Body states that the
            // Skill-priority Gura and the Any-priority swing cannot.
            Skills.AddUtilitySkills(bodyPrefab, Skills.CreateSkillDef<SkillDef>(new SkillDefInfo
            {
                skillName = "WhitebeardLeap", skillNameToken = TOKEN_PREFIX + "LEAP_NAME",
                skillDescriptionToken = TOKEN_PREFIX + "LEAP_DESCRIPTION",
                activationState = new SerializableEntityStateType(typeof(WhitebeardLeap)),
                activationStateMachineName = "Body", interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 6f, mustKeyPress = true
            }));
            WorldTiltContent.Initialize(bodyPrefab);
        }
    }
}
