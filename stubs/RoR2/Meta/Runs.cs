// Stand-in of the game's runs and local users (not the game's code), written from the callers: a
// run that a user plays with a body and that ends with a game ending, and the user's profile.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class RunReport
    {
        public GameEndingDef gameEnding;
    }

    /// <summary>The saved progress of a player: achievements earned and unlockables unlocked.</summary>
    public class UserProfile
    {
        readonly HashSet<string> achievements = new HashSet<string>();
        readonly HashSet<string> unlockables = new HashSet<string>();
        public bool HasAchievement(string achievementName) => achievements.Contains(achievementName);
        public void AddAchievement(string achievementName) { achievements.Add(achievementName); }
        public bool HasUnlockable(string unlockableName) => unlockables.Contains(unlockableName);
        public void GrantUnlockable(UnlockableDef unlockableDef) { if (unlockableDef) unlockables.Add(unlockableDef.cachedName); }
    }

    /// <summary>A player at this machine: their profile, network user and current body.</summary>
    public class LocalUser
    {
        CharacterBody body;
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
        public event Action onBodyChanged;

        public CharacterBody cachedBody
        {
            get => body;
            internal set { body = value; onBodyChanged?.Invoke(); }
        }
    }

    public static class LocalUserManager
    {
        /// <summary>
        /// The host's sign-in of a player, after content is loaded: a network user object and the
        /// player's achievements are made for the profile.
        /// </summary>
        public static LocalUser AddUser(UserProfile userProfile)
        {
            LocalUser user = new LocalUser { userProfile = userProfile };
            user.currentNetworkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            // The manager lives on through its achievements' subscriptions.
            new UserAchievementManager(user);
            return user;
        }
    }

    /// <summary>A run: the user's body spawned from the prefab, until the run ends.</summary>
    public class Run : MonoBehaviour
    {
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        LocalUser user;

        /// <summary>The host's start of a run in which the user plays the body prefab.</summary>
        public static Run Begin(LocalUser user, GameObject bodyPrefab)
        {
            Run run = new GameObject("Run").AddComponent<Run>();
            run.user = user;
            CharacterBody body = Instantiate(bodyPrefab).GetComponent<CharacterBody>();
            body.isPlayerControlled = true;
            body.teamComponent.teamIndex = TeamIndex.Player;
            user.cachedBody = body;
            return run;
        }

        /// <summary>Game over: every client hears of the ending, then the body and the run go.</summary>
        public void EndRun(GameEndingDef gameEndingDef)
        {
            onClientGameOverGlobal?.Invoke(this, new RunReport { gameEnding = gameEndingDef });
            if (user.cachedBody) Destroy(user.cachedBody.gameObject);
            user.cachedBody = null;
            Destroy(gameObject);
        }
    }
}
