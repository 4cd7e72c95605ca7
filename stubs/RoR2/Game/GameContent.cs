// Stand-in of the game's own content (not the game's code), written from the callers: the buffs and
// endings they name, and the few game assets they load by path, built once on first load.
using EntityStates;
using KinematicCharacterController;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
    }

    public static class RoR2Content
    {
        static T Make<T>(string name) where T : ScriptableObject { T asset = ScriptableObject.CreateInstance<T>(); asset.name = name; return asset; }

        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = Make<BuffDef>("bdHiddenInvincibility");
        }

        public static class GameEndings
        {
            public static readonly GameEndingDef MainEnding = Ending("MainEnding", true);
            public static readonly GameEndingDef ObliterationEnding = Ending("ObliterationEnding", true);
            public static readonly GameEndingDef PrismaticTrialEnding = Ending("PrismaticTrialEnding", true);
            public static readonly GameEndingDef StandardLoss = Ending("StandardLoss", false);
            static GameEndingDef Ending(string name, bool isWin) { GameEndingDef ending = Make<GameEndingDef>(name); ending.isWin = isWin; return ending; }
        }
    }

    /// <summary>
    /// The game's assets by resource path. They are built on the first load under an inactive
    /// object, so they never run; the ground slam effect is also given to Addressables by its key.
    /// </summary>
    public static class LegacyResourcesAPI
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static GameObject root;

        public static T Load<T>(string path) where T : Object
        {
            if (!root) Build();
            return assets.TryGetValue(path, out Object asset) ? asset as T : null;
        }

        static GameObject Child(string name, Transform parent)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }

        static GameObject Effect(string name)
        {
            GameObject effect = Child(name, root.transform);
            effect.AddComponent<EffectComponent>();
            effect.AddComponent<ParticleSystem>();
            return effect;
        }

        static void Build()
        {
            root = new GameObject("Game assets");
            root.SetActive(false);
            // The game's physics setting.
            Physics.gravity = new Vector3(0f, -30f, 0f);
            assets["Prefabs/GenericFootstepDust"] = Effect("GenericFootstepDust");
            Addressables.Register("RoR2/Base/Beetle/BeetleGuardGroundSlam.prefab", Effect("BeetleGuardGroundSlam"));
            assets["Prefabs/CharacterBodies/CommandoBody"] = BasicBody();
        }

        /// <summary>A plain body: its parts, a "Body" machine in the main state, a "Weapon" machine idle, and a model.</summary>
        static GameObject BasicBody()
        {
            GameObject body = Child("CommandoBody", root.transform);
            body.AddComponent<CharacterBody>();
            body.AddComponent<TeamComponent>();
            body.AddComponent<HealthComponent>();
            body.AddComponent<InputBankTest>();
            body.AddComponent<SkillLocator>();
            body.AddComponent<CameraTargetParams>();
            EntityStateMachine main = Machine(body, "Body", typeof(GenericCharacterMain));
            Machine(body, "Weapon", typeof(Idle));
            body.AddComponent<SetStateOnHurt>().targetStateMachine = main;
            body.AddComponent<CharacterDeathBehavior>().deathStateMachine = main;
            body.AddComponent<KinematicCharacterMotor>();
            body.AddComponent<CharacterMotor>();
            GameObject modelBase = Child("ModelBase", body.transform);
            body.AddComponent<CharacterDirection>().targetTransform = modelBase.transform;
            body.AddComponent<ModelLocator>().modelTransform = Child("mdlCommando", modelBase.transform).transform;
            return body;
        }

        static EntityStateMachine Machine(GameObject body, string name, System.Type state)
        {
            EntityStateMachine machine = body.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = machine.mainStateType = new SerializableEntityStateType(state);
            return machine;
        }
    }
}
