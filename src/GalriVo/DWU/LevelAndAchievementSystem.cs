using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU
{
    /// <summary>
    /// The levels' achievement catalogue (Resources text asset Config/LevelAndAchievement:
    /// { stage folder: { level name: LevelInfo } }) and the unlocks recorded in the active save's
    /// AchievementStatus. Created on first use.
    /// </summary>
    public class LevelAndAchievementSystem
    {
        private static LevelAndAchievementSystem instance;

        private Dictionary<string, Dictionary<string, LevelInfo>> levels;

        public static LevelAndAchievementSystem Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LevelAndAchievementSystem();
                }
                return instance;
            }
        }

        /// <summary>
        /// The index of the story pack last entered from the home desk.
        /// </summary>
        public int FinalEnterStoryPack { get; set; }

        private LevelAndAchievementSystem()
        {
            TextAsset data = Resources.Load<TextAsset>("Config/LevelAndAchievement");
            levels = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, LevelInfo>>>(data.text);
        }

        /// <summary>
        /// Null when the level has no entry.
        /// </summary>
        public LevelInfo GetLevelInfoByStoryPackNameAndLevelName(string packFolder, string levelName)
        {
            Dictionary<string, LevelInfo> pack;
            LevelInfo info;
            if (!levels.TryGetValue(packFolder, out pack) || !pack.TryGetValue(levelName, out info))
            {
                return null;
            }
            return info;
        }

        /// <summary>
        /// Counts the achievements of every level in the folder; false for an unknown folder.
        /// </summary>
        public bool TryGetAchievementAmountByStoryPackName(string packFolder, out int unlockedAmount, out int amount)
        {
            unlockedAmount = 0;
            amount = 0;
            Dictionary<string, LevelInfo> pack;
            if (!levels.TryGetValue(packFolder, out pack))
            {
                return false;
            }
            foreach (var info in pack.Values)
            {
                foreach (var detail in info.achievementList)
                {
                    amount++;
                    if (GetAchievementStatus(detail))
                    {
                        unlockedAmount++;
                    }
                }
            }
            return true;
        }

        public bool GetAchievementStatus(AchievementDetail detail)
        {
            return Main.ActiveSave != null && Main.ActiveSave.GetAchievementStatus(detail.id);
        }

        public bool IsAllAchievementUnlock(string packFolder)
        {
            int unlockedAmount, amount;
            TryGetAchievementAmountByStoryPackName(packFolder, out unlockedAmount, out amount);
            return unlockedAmount == amount;
        }

        /// <summary>
        /// Called when a level is cleared for the first time: records "ClearLevel/n", n being the
        /// number of levels now cleared.
        /// </summary>
        public void SetClearLevelAchievement()
        {
            if (Main.ActiveSave != null)
            {
                Unlock("ClearLevel/" + Main.ActiveSave.ClearLevelList.Count);
            }
        }

        /// <summary>
        /// Called when a pack is cleared for the first time: records "CompletePack/folder".
        /// </summary>
        public void SetCompletePackAchievement(string folder)
        {
            Unlock("CompletePack/" + folder);
        }

        /// <summary>
        /// Records the achievement in the active save and saves it.
        /// </summary>
        internal void Unlock(string id)
        {
            if (Main.ActiveSave != null)
            {
                Main.ActiveSave.SetAchievementStatus(id, true);
                SaveManager.SaveToPlayerPrefs(Main.ActiveSave).Subscribe();
            }
        }
    }

    public class LevelInfo
    {
        /// <summary>Locale id of the level's name.</summary>
        public string levelName;
        /// <summary>Locale id of the level's description.</summary>
        public string levelDescription;
        /// <summary>Resources path of the level's picture.</summary>
        public string levelImagePath;
        public List<AchievementDetail> achievementList = new List<AchievementDetail>();
    }

    public class AchievementDetail
    {
        /// <summary>Key of the unlock in SaveData.AchievementStatus.</summary>
        public string id;
        /// <summary>1 eliminate, 2 clear gems, 3 complete in N turns, 4 without losing a gem,
        /// 5 without losing HP, 6 clear more gems in one match.</summary>
        public int achievementType;
        /// <summary>Locale id of the description.</summary>
        public string achievementDescription;
        /// <summary>The count the kind needs (pieces, turns or gems in one match).</summary>
        public int value;
        /// <summary>The flag a piece must carry to count; empty counts every piece.</summary>
        public string flag = string.Empty;
    }
}
