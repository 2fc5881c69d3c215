using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GalriVo.Utility;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU
{
    /// <summary>
    /// The story-pack catalogue, read from a JSON file in the streaming assets:
    /// { "display": [pack names in display order], "packs": { name: StoryPack, ... } }.
    /// </summary>
    public static class StoryPackManager
    {
        private class Catalogue
        {
            public List<string> display = new List<string>();
            public Dictionary<string, StoryPack> packs = new Dictionary<string, StoryPack>();
        }

        private static Catalogue catalogue = new Catalogue();

        public static IObservable<bool> LoadFromFile(string fileName)
        {
            return ObservableWWW.GetWWW(Path.ReadSystem(fileName))
                .Select(www =>
                {
                    catalogue = JsonConvert.DeserializeObject<Catalogue>(www.text);
                    return true;
                });
        }

        /// <summary>
        /// Null for an unknown or empty name.
        /// </summary>
        public static StoryPack GetPack(string packName)
        {
            StoryPack pack;
            if (!catalogue.packs.TryGetValue(packName, out pack))
            {
                return null;
            }
            return pack;
        }

        public static string[] GetAllDefinedPackNames()
        {
            return catalogue.packs.Keys.ToArray();
        }

        /// <summary>
        /// The packs the home desk shows, in order; bundles among them get no cover.
        /// </summary>
        public static string[] GetDisplayablePackNames()
        {
            return catalogue.display.ToArray();
        }

        public static string GetIAPCodeForPack(string packName)
        {
            StoryPack pack = GetPack(packName);
            return pack == null ? null : pack.payData.IAPCode;
        }

        /// <summary>
        /// A new list of the packs whose files a download of this pack fetches: the pack, then the
        /// packs a bundle holds.
        /// </summary>
        public static List<string> GetDownloadPackNames(string packName)
        {
            List<string> names = new List<string> { packName };
            StoryPack pack = GetPack(packName);
            if (pack != null && pack.packs != null)
            {
                names.AddRange(pack.packs);
            }
            return names;
        }
    }

    public class StoryPack
    {
        public string locName;
        public bool isBundle;
        /// <summary>The packs a bundle holds.</summary>
        public List<string> packs = new List<string>();
        public string startScene;
        public List<string> covers = new List<string>();
        public List<string> coversInside = new List<string>();
        public string loadingScreenBackground;
        public string loadingScreenForeground;
        /// <summary>The stage folder under Stages/.</summary>
        public string stage;
        /// <summary>How many levels, from the first, are free to play.</summary>
        public int free;
        public bool isPlayable;
        public StoryPackPayData payData = new StoryPackPayData();
        public StoryPackDetails storyDetails = new StoryPackDetails();
        public List<StoryPackContributor> contributors = new List<StoryPackContributor>();
        public StoryPackSoundConfig soundConfig = new StoryPackSoundConfig();
    }

    public class StoryPackPayData
    {
        public string IAPCode;
        public string locPurchaseOverview;
        public string paymodalImage;
    }

    public class StoryPackDetails
    {
        public string locSynopsis;
        public string coverImage;
    }

    public class StoryPackContributor
    {
        public string locContributorName;
        public string locContributorTitle;
        public string locContributorDescription;
        public string contributorImage;
    }

    public class StoryPackSoundConfig
    {
        public string openCoverStingerEvent;
        public List<string> fabricPrefabs = new List<string>();
    }
}
