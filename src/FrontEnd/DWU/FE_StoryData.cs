/*
 * Builds the front end's in-memory view of story pack data and holds shared UI helpers.
 * StoryPackItem wraps one StoryPack and loads its cover, inner-cover and loading-screen sprites
 * from Resources. It also creates a StoryDetails and a PayDetails: StoryDetails resolves the
 * localized title and synopsis and builds one StoryDetailContributor per contributor, and
 * PayDetails holds the purchase data. General supplies coroutines that fade CanvasGroups and
 * renderer materials one step each frame, and Player keeps per-pack progress dictionaries.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using UnityEngine;
using GalriVo.Utility;
using GalriVo.DWU;
using UniRx;

namespace FrontEnd.DWU
{
    public class StoryPackItem
    {
        public FE_StoryCover m_CoverScript;

        /// <summary>
        /// Only packKey is checked; a null pack fails at its first member access, and covers and
        /// coversInside each need at least two entries or indexing throws.
        /// </summary>
        public StoryPackItem(int packOrder, string packKey, StoryPack pack)
        {
            if (string.IsNullOrEmpty(packKey))
            {
                throw new System.Exception("packkey cannot be null or empty");
            }

            m_PackOrder = packOrder;
            m_PackKey = packKey;

            m_PackData = pack;
            m_LocName = pack.locName;
            m_IsBundle = pack.isBundle;
            m_GameScene = pack.startScene;

            // Load Cover1-3 images
            m_Cover_1 = m_Cover_3 = Resources.Load<Sprite>(Path.Combine(FE_Constants.FE_PATH_COVERS, m_PackData.covers[0]));
            // Resources.Load returns null instead of throwing when no asset exists at the combined
            // path, so a wrong file name only shows up later as a missing sprite.
            m_Cover_2 = Resources.Load<Sprite>(Path.Combine(FE_Constants.FE_PATH_COVERS, m_PackData.covers[1]));

            // Load cover inner images
            m_CoverInner1 = Resources.Load<Sprite>(Path.Combine(FE_Constants.FE_PATH_INNERCOVERS, m_PackData.coversInside[0]));
            m_CoverInner2 = Resources.Load<Sprite>(Path.Combine(FE_Constants.FE_PATH_INNERCOVERS, m_PackData.coversInside[1]));

            // load Loading images
            m_LoadingScreenBackground = Resources.Load<Sprite>(Path.Combine(FE_Constants.FE_PATH_LOADINGSCREENS, m_PackData.loadingScreenBackground));
            m_LoadingScreenForeground = Resources.Load<Sprite>(Path.Combine(FE_Constants.FE_PATH_LOADINGSCREENS, m_PackData.loadingScreenForeground));

            // StoryDetail data
            m_StoryDetails = new StoryDetails(pack);

            m_Stage = pack.stage;
            m_Free = pack.free;

            // Pay data 
            m_PayDetails = new PayDetails(packKey, pack);
        }

        public StoryPack m_PackData { get; private set; } // StoryPack data file
        public int m_PackOrder { get; private set; } // Story Pack order
        public string m_PackKey { get; private set; } // Story Pack name
        public string m_LocName { get; private set; } // Localized key
        public string m_GameScene { get; private set; } // Starting Scene for StoryPack
        public Sprite m_Cover_1 { get; private set; } // Cover image for first level
        public Sprite m_Cover_2 { get; private set; } // Cover image for second level
        public Sprite m_Cover_3 { get; private set; } // Cover image for third level
        public Sprite m_CoverInner1 { get; private set; } // Cover inner image for first level
        public Sprite m_CoverInner2 { get; private set; } // Cover inner image for second level
        public Sprite m_LoadingScreenBackground { get; private set; } // Loading screen background image
        public Sprite m_LoadingScreenForeground { get; private set; } // Loading screen foreground image
        public string m_Stage { get; private set; } // The Stage where StoryPack is located
        public int m_Free { get; private set; } // If StoryPack is free to play
        public bool m_IsBundle { get; private set; } // If StoryPack is a bundle
        public StoryDetails m_StoryDetails { get; private set; } // StoryPack details
        public PayDetails m_PayDetails { get; private set; } // StoryPack pay data
    }

    /// <summary>
    /// Copies the pack's purchase fields and loads the pay modal image as a Texture2D, not a
    /// Sprite, from the pay modals folder.
    /// </summary>
    public class PayDetails
    {
        public PayDetails(string packKey, StoryPack packData)
        {
            m_IAPCode = packData.payData.IAPCode;
            m_LocPurchaseOverview = packData.payData.locPurchaseOverview;
            m_ModalImage = Resources.Load<Texture2D>(Path.Combine(FE_Constants.FE_PATH_PAYMODALS, packData.payData.paymodalImage));
            m_PackKey = packKey;
        }

        public string m_IAPCode;
        public string m_LocPurchaseOverview;
        public Texture2D m_ModalImage;
        public string m_PackKey;
    }

    public class StoryDetails
    {
        public StoryDetails(StoryPack packData)
        {
            // Both strings are assigned inside the subscriptions, so they stay null until the
            // locale observable emits a value.
            LocaleTable.GetInstance().Language(packData.locName).Subscribe(t => { m_LocStoryDetailTitle = t; });
            LocaleTable.GetInstance().Language(packData.storyDetails.locSynopsis).Subscribe(t => { m_LocStoryDetailSynopsis = t; });

            // The path is built by plain concatenation, unlike the Path.Combine calls in
            // StoryPackItem, so no separator is inserted between folder and file name.
            var path = FE_Constants.FE_PATH_COVERS + packData.storyDetails.coverImage;
            m_StoryDetailCover = Resources.Load<Sprite>(path);

            m_Contributors = new List<StoryDetailContributor>();
            // A null contributors collection throws here; an empty one gives an empty list.
            foreach (var contributorData in packData.contributors)
            {
                m_Contributors.Add(new StoryDetailContributor(contributorData));
            }
        }

        public string m_LocStoryDetailTitle { get; private set; }
        public string m_LocStoryDetailSynopsis { get; private set; }
        public Sprite m_StoryDetailCover { get; private set; }
        public List<StoryDetailContributor> m_Contributors { get; private set; }
    }

    public class StoryDetailContributor
    {
        public StoryDetailContributor(StoryPackContributor contributor)
        {
            m_LocName = contributor.locContributorName;
            m_LocTitle = contributor.locContributorTitle;
            m_LocDescription = contributor.locContributorDescription;

            // Uses the same concatenated path form as the story detail cover.
            var path = FE_Constants.FE_PATH_CONTRIBUTORS + contributor.contributorImage;
            m_Photo = Resources.Load<Sprite>(path);
        }

        public string m_LocName { get; private set; }
        public string m_LocTitle { get; private set; }
        public string m_LocDescription { get; private set; }
        public Sprite m_Photo { get; private set; }
    }

    public static class General
    {
        /// <summary>
        /// Each frame, alpha moves by deltaTime / rate, so rate is the number of seconds a full
        /// 0-to-1 change takes; with rate 1 at 60 fps, alpha moves about 0.017 per frame.
        /// </summary>
        public static IEnumerator FadeCanvasGroup(CanvasGroup cg, FadeDirection dir, float fadeTo = 0.0f, float rate = 1.0f)
        {

            if (dir == FadeDirection.Out)
            {
                while (cg.alpha > fadeTo)
                {
                    cg.alpha -= Time.deltaTime / rate;
                    yield return null;
                }
                cg.alpha = 0.0f;
            }
            else
            {
                while (cg.alpha < fadeTo)
                {
                    cg.alpha += Time.deltaTime / rate;
                    yield return null;
                }
                cg.alpha = 1.0f;
            }
        }

        /// <summary>
        /// Fades the alpha of r.material.color by deltaTime / rate per frame, like FadeCanvasGroup;
        /// the colour is read back from the material each frame, so other channels changed in the
        /// meantime are kept.
        /// </summary>
        public static IEnumerator fadeSprite(Renderer r, FadeDirection dir, float fadeTo = 0.0f, float rate = 1.0f)
        {
            Color theColor = r.material.color;

            if (dir == FadeDirection.Out)
            {
                while (r.material.color.a > fadeTo)
                {
                    theColor = r.material.color;
                    theColor.a -= Time.deltaTime / rate;
                    r.material.color = theColor;
                    yield return null;
                }
                // After fading out, alpha is set to fadeTo.
                theColor.a = fadeTo;
                r.material.color = theColor;
            }
            else
            {
                // Fading in starts from fully transparent and climbs until alpha is at least
                // fadeTo, keeping whatever value the last step produced.
                theColor.a = 0.0f;
                r.material.color = theColor;
                while (r.material.color.a < fadeTo)
                {
                    theColor = r.material.color;
                    theColor.a += Time.deltaTime / rate;
                    r.material.color = theColor;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Always restarts from 0 and takes about one second; the loop ends on the first frame that
        /// alpha reaches 1.
        /// </summary>
        public static IEnumerator FadeIn(CanvasGroup cg)
        {
            cg.alpha = 0.0f;
            float time = 1.0f;
            while (cg.alpha < 1.0f)
            {
                cg.alpha += Time.deltaTime / time;
                yield return null;
            }
        }

        /// <summary>
        /// Always restarts from 1; speed scales each step, so speed 2 finishes in about half a
        /// second.
        /// </summary>
        public static IEnumerator FadeOut(CanvasGroup cg, float speed = 1.0f)
        {
            cg.alpha = 1.0f;
            float time = 1.0f;
            while (cg.alpha > 0.0f)
            {
                cg.alpha -= Time.deltaTime / time * speed;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Holds per-pack progress keyed by the pack's localized name, as FE_Difficulty reads it:
    /// storyPackProgress gives the number of unlocked levels and storyPackCurrentLevel the player's
    /// current level.
    /// </summary>
    public class Player
    {
        public float music { get; private set; }
        public float fx { get; private set; }
        public float narration { get; private set; }

        public Dictionary<string, int> storyPackProgress;
        public Dictionary<string, int> storyPackCurrentLevel;

        /// <summary>
        /// Both dictionaries start empty, so indexer lookups throw until entries are added.
        /// </summary>
        public Player()
        {
            storyPackProgress = new Dictionary<string, int>();
            storyPackCurrentLevel = new Dictionary<string, int>();
        }

        public void setFXVolume(float f)
        {
        }

        public void setNarrationVolume(float f)
        {
        }
    }
}
