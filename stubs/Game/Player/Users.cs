// Stand-in of the game's local user and run: LocalUserManager, LocalUser, UserProfile, Run, RunReport, GameEndingDef, DifficultyIndex.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class LocalUserManager
    {
        internal static readonly LocalUser firstLocalUser = new LocalUser { userProfile = new UserProfile() };
        static bool signedIn;
        public static event Action<LocalUser> onUserSignIn;
        public static LocalUser GetFirstLocalUser() => signedIn ? firstLocalUser : null;

        internal static void SetSignedIn(bool value)
        {
            signedIn = value;
            if (value) onUserSignIn?.Invoke(firstLocalUser);
        }
    }

    public class LocalUser
    {
        public CharacterBody cachedBody;
        public GameObject cachedBodyObject;
        public CharacterMaster cachedMaster;
        public UserProfile userProfile;
    }

    public class UserProfile
    {
        public List<string> achievements = new List<string>();
        public bool HasAchievement(string achievementName) => achievements.Contains(achievementName);
        /// <summary>
        /// This stub only records the name once and ignores isExternal, while the game's
        /// UserProfile also grants the achievement's unlockable.
        /// </summary>
        public void AddAchievement(string achievementName, bool isExternal) { if (!achievements.Contains(achievementName)) achievements.Add(achievementName); }
    }

    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard, Eclipse1, Eclipse2, Eclipse3, Eclipse4, Eclipse5, Eclipse6, Eclipse7, Eclipse8 }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        internal void GameOver(RunReport report) => onClientGameOverGlobal?.Invoke(this, report);
        void OnDestroy() { if (ReferenceEquals(instance, this)) instance = null; }
    }

    public class RunReport { public GameEndingDef gameEnding; }

    public class GameEndingDef : ScriptableObject { public bool isWin; }
}
