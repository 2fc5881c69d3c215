/*
 * Holds one player's save state: version strings, a random identity hash with tick stamps, sound
 * levels, language, display toggles, per-storypack progress, cleared packs and levels, tutorial
 * flags and achievement flags. CreateNewSave builds a fresh record whose hash comes from a shared
 * clock-seeded Random. SetProgress creates a PackProgress entry the first time a pack is seen and
 * afterwards only overwrites its folder and level. ClearPack and IsPackCleared keep clearPacks
 * free of duplicates with linear scans.
 */
using System;
using System.Collections.Generic;

namespace GalriVo.DWU
{
    public class SaveData
    {
        /// <summary>
        /// ExpectedVer is readonly while Version is a plain field, so Version can be set to a value
        /// that differs from ExpectedVer.
        /// </summary>
        public readonly string ExpectedVer = "0.1";  //Expected version
        public string Version = "0.1";  //Version

        /// <summary>
        /// Stays null after the plain constructor; only CreateNewSave and NewHash assign it.
        /// </summary>
        public string RandHash;
        public long CreatedTick;
        public long LastModifiedTick;

        public Sound sound = new Sound();
        public LanguageCodes.Country language = LanguageCodes.Country.Unknown;

        public bool timerVisibled = true;

        public bool subtitleVisibled = true;

        /// <summary>
        /// Keyed by storypack name; each value's packName equals its key when added through
        /// SetProgress.
        /// </summary>
        public Dictionary<string, PackProgress> progress = new Dictionary<string, PackProgress>();
        public List<string> clearPacks = new List<string>();

        public List<string> ClearLevelList = new List<string>();

        public bool IsPassTutorial = false;
        public bool HasPassTutorialHint = false;

        //[achievement] achievement is expected to store simple data
        public Dictionary<string, bool> AchievementStatus = new Dictionary<string, bool>();

        public int DebugGamesPlayed = 0;

        public SaveData() { }

        public static SaveData CreateNewSave()
        {
            return new SaveData { RandHash = CreateString(), CreatedTick = DateTime.Now.Ticks };
        }

        /// <summary>
        /// One shared instance, so repeated calls continue a single sequence instead of reseeding;
        /// the long-to-int cast keeps only the low 32 bits of the ticks.
        /// </summary>
        static System.Random rd = new System.Random((int)DateTime.Now.Ticks);
        internal static string CreateString(int stringLength = 16)
        {
            const string allowedChars = "ABCDEFGHJKLMNOPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz0123456789";
            char[] chars = new char[stringLength];

            // A length of 0 yields an empty string, and a negative length fails when the array is
            // allocated.
            for (int i = 0; i < stringLength; i++)
                chars[i] = allowedChars[rd.Next(0, allowedChars.Length)];

            return new string(chars);
        }

        /// <summary>
        /// Only the identity hash changes; CreatedTick and all progress are kept.
        /// </summary>
        public void NewHash()
        {
            RandHash = CreateString();
        }

        /// <summary>
        /// All three checks run before the dictionary is touched, so a bad argument leaves progress
        /// unchanged. Example: SetProgress("A","f1","l1") then SetProgress("A","f2","l3") leaves
        /// one entry for "A" holding f2 and l3, with its clearLevels list kept.
        /// </summary>
        public void SetProgress(string storypack, string folder, string level)
        {
            if (String.IsNullOrEmpty(storypack))
            {
                throw new Exception("storypack name cannot be null or empty");
            }

            if (String.IsNullOrEmpty(folder))
            {
                throw new Exception("folder name cannot be null or empty");
            }

            if (String.IsNullOrEmpty(level))
            {
                throw new Exception("level name cannot be null or empty");
            }

            if (!progress.ContainsKey(storypack))
            {
                progress.Add(storypack, new PackProgress(storypack));
            }

            progress[storypack].folder = folder;
            progress[storypack].level = level;
        }

        /// <summary>
        /// Returns null for a pack that has never been given progress, so callers must check.
        /// </summary>
        public PackProgress GetProgress(string storypack)
        {
            if (progress.ContainsKey(storypack))
            {
                return progress[storypack];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Exact, case-sensitive string comparison over the whole list.
        /// </summary>
        public bool IsPackCleared(string storypack)
        {
            foreach (var pack in clearPacks)
            {
                if (pack == storypack)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adding an already cleared pack is a no-op, keeping each name at most once.
        /// </summary>
        public void ClearPack(string storypack)
        {
            foreach (var pack in clearPacks)
            {
                if (pack == storypack)
                {
                    return;
                }
            }

            clearPacks.Add(storypack);
        }

        public void DeleteClearPacks()
        {
            clearPacks.Clear();
        }

        /// <summary>
        /// A missing pack name is ignored by Dictionary.Remove.
        /// </summary>
        public void DeleteProgress(string storypack)
        {
            progress.Remove(storypack);
        }

        public void SetAchievementStatus(string key, bool status)
        {
            if (AchievementStatus.ContainsKey(key))
                AchievementStatus[key] = status;
            else
                AchievementStatus.Add(key, status);
        }

        /// <summary>
        /// Reading has a side effect: an unknown key is stored as false before it is returned.
        /// </summary>
        public bool GetAchievementStatus(string key)
        {
            if (!AchievementStatus.ContainsKey(key))
                AchievementStatus.Add(key, false);
            return AchievementStatus[key];
        }
    }

    public class Sound
    {
        /// <summary>
        /// All three channels start at this level; nothing here clamps later values to a range.
        /// </summary>
        public static readonly float DefaultSoundLevel = 1.0f;

        float _bgm = DefaultSoundLevel;
        public float bgm {
            set {
                _bgm = value;
            }
            get {
                return _bgm;
            }
        }
        public float fx = DefaultSoundLevel;
        public float narration = DefaultSoundLevel;
    }

    public class PackProgress
    {
        public PackProgress(string packName)
        {
            this.packName = packName;
        }

        public string packName;
        /// <summary>
        /// Starts empty rather than null so a new entry can be read before SetProgress fills it.
        /// </summary>
        public string folder = String.Empty;
        public string level = String.Empty;
        public List<string> clearLevels = new List<string>();
    }
}
