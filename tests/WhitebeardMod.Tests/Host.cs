using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WhitebeardMod.Tests
{
    /// <summary>
    /// Does the loader's and the player's part once for every test, as the example does: the options
    /// mod and the plug-in are loaded, the game's content is loaded, a user signs in and a flat
    /// world floor is laid. Each test class disposes of the bodies it spawned.
    /// </summary>
    public abstract class Host : IDisposable
    {
        public static readonly WhitebeardPlugin plugin;
        public static readonly LocalUser user;
        public static readonly GameObject whitebeardPrefab;
        /// <summary>How many Unity and BepInEx log messages the load left, before any test ran.</summary>
        public static readonly int loadDebugMessages, loadLogMessages;

        static Host()
        {
            NetworkServer.active = NetworkClient.active = true;
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "WhitebeardModTests", Guid.NewGuid().ToString());
            Chainloader.LoadPlugin(typeof(RiskOfOptions.RiskOfOptionsPlugin));
            plugin = (WhitebeardPlugin)Chainloader.LoadPlugin(typeof(WhitebeardPlugin));
            ContentManager.LoadContent();
            user = LocalUserManager.AddUser(new UserProfile());
            whitebeardPrefab = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex("WhitebeardBody"));
            GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
            ground.name = "Ground";
            ground.layer = LayerIndex.world.intVal;
            ground.transform.localScale = new Vector3(400f, 1f, 400f);
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            loadDebugMessages = Debug.messages.Count;
            loadLogMessages = BepInEx.Logging.Logger.messages.Count;
        }

        /// <summary>Spawns a body standing at the point, on the player's or the monsters' team.</summary>
        public static CharacterBody Spawn(GameObject prefab, Vector3 at, bool player)
        {
            CharacterBody body = UnityEngine.Object.Instantiate(prefab, at + Vector3.up, Quaternion.identity).GetComponent<CharacterBody>();
            body.isPlayerControlled = player;
            body.teamComponent.teamIndex = player ? TeamIndex.Player : TeamIndex.Monster;
            body.inputBank.aimDirection = Vector3.forward;
            return body;
        }

        public static CharacterBody Whitebeard(Vector3 at) => Spawn(whitebeardPrefab, at, true);
        public static CharacterBody Enemy(Vector3 at) => Spawn(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), at, false);

        /// <summary>Runs frames while the body's buttons are held as given (one fixed step a frame).</summary>
        public static void Hold(CharacterBody body, float seconds, bool primary = false, bool secondary = false, bool utility = false, bool special = false, bool jump = false)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += Time.fixedDeltaTime)
            {
                if (body)
                {
                    InputBankTest input = body.inputBank;
                    input.skill1.PushState(primary); input.skill2.PushState(secondary); input.skill3.PushState(utility);
                    input.skill4.PushState(special); input.jump.PushState(jump);
                }
                Engine.Frame(Time.fixedDeltaTime);
            }
        }

        public static EntityStates.EntityState BodyState(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body").state;

        /// <summary>Sounds playing now with that clip name.</summary>
        public static AudioSource[] Playing(string clip) => UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip.name == clip).ToArray();

        public virtual void Dispose()
        {
            foreach (CharacterBody body in UnityEngine.Object.FindObjectsOfType<CharacterBody>()) UnityEngine.Object.Destroy(body.gameObject);
            Engine.Run(1f);
        }
    }
}
