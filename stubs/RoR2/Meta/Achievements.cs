// Stand-in of the game's achievements (not the game's code), written from the callers: achievements
// found by their attribute, made for each local user, told when the user's body meets or breaks
// their body requirement, and granting their reward unlockable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.Achievements;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier;

        /// <summary>
        /// This stub keeps only the identifier and the reward identifier and ignores the
        /// prerequisite, lunar coin reward and server tracker type arguments, which the game's
        /// attribute keeps.
        /// </summary>
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
        }
    }

    public class AchievementDef
    {
        public string identifier, unlockableRewardIdentifier;
        public Type type;
    }

    public static class AchievementManager
    {
        internal static readonly List<AchievementDef> achievementDefs = new List<AchievementDef>();

        /// <summary>Finds every achievement class of the loaded assemblies.</summary>
        internal static void RegisterAchievements()
        {
            achievementDefs.Clear();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException partial) { types = partial.Types.Where(type => type != null).ToArray(); }
                foreach (Type type in types)
                {
                    RegisterAchievementAttribute attribute = type.GetCustomAttribute<RegisterAchievementAttribute>();
                    if (attribute != null && typeof(BaseAchievement).IsAssignableFrom(type))
                        achievementDefs.Add(new AchievementDef { identifier = attribute.identifier, unlockableRewardIdentifier = attribute.unlockableRewardIdentifier, type = type });
                }
            }
        }
    }

    /// <summary>One user's achievements not yet earned, each installed until granted.</summary>
    public class UserAchievementManager
    {
        readonly Dictionary<AchievementDef, BaseAchievement> installed = new Dictionary<AchievementDef, BaseAchievement>();
        public readonly LocalUser localUser;

        internal UserAchievementManager(LocalUser localUser)
        {
            this.localUser = localUser;
            foreach (AchievementDef def in AchievementManager.achievementDefs)
            {
                if (localUser.userProfile.HasAchievement(def.identifier)) continue;
                BaseAchievement achievement = (BaseAchievement)Activator.CreateInstance(def.type);
                achievement.owner = this;
                achievement.achievementDef = def;
                installed[def] = achievement;
                achievement.OnInstall();
            }
        }

        /// <summary>Records the achievement, unlocks its reward and uninstalls it.</summary>
        public void GrantAchievement(AchievementDef achievementDef)
        {
            if (!installed.TryGetValue(achievementDef, out BaseAchievement achievement)) return;
            installed.Remove(achievementDef);
            localUser.userProfile.AddAchievement(achievementDef.identifier);
            localUser.userProfile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef(achievementDef.unlockableRewardIdentifier));
            achievement.OnUninstall();
        }
    }
}

namespace RoR2.Achievements
{
    /// <summary>
    /// An achievement of one user. With a required body, it is told when the user's current body
    /// starts or stops being that body.
    /// </summary>
    public abstract class BaseAchievement
    {
        public UserAchievementManager owner;
        public AchievementDef achievementDef;
        BodyIndex requiredBodyIndex = BodyIndex.None;
        bool meetsBodyRequirement;

        public LocalUser localUser => owner.localUser;

        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
            if (requiredBodyIndex == BodyIndex.None) return;
            localUser.onBodyChanged += UpdateBodyRequirement;
            UpdateBodyRequirement();
        }

        public virtual void OnUninstall()
        {
            localUser.onBodyChanged -= UpdateBodyRequirement;
            if (meetsBodyRequirement) { meetsBodyRequirement = false; OnBodyRequirementBroken(); }
        }

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        public virtual void OnBodyRequirementMet() { }
        public virtual void OnBodyRequirementBroken() { }

        public void Grant() { owner.GrantAchievement(achievementDef); }

        void UpdateBodyRequirement()
        {
            bool meets = localUser.cachedBody && localUser.cachedBody.bodyIndex == requiredBodyIndex;
            if (meets == meetsBodyRequirement) return;
            meetsBodyRequirement = meets;
            if (meets) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }
    }
}
