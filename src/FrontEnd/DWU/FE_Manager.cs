/*
 * Runs the front-end story-pack desk. Awake builds the pack list from StoryPackManager, and initUI
 * lays at most three story covers into a horizontal scroll snap, then picks one start-up action
 * from static FE_Model flags. Selecting, opening and closing covers all depend on
 * m_LastOpenedStoryPackIndex: selectStory sets it from the scroll page, and openCover accepts only
 * that index. Alert, unlocked and difficulty dialogs are created from prefabs under the canvas
 * when first needed and destroyed when hidden, while the pay and download modals are scene objects
 * that are faded in and out. Purchase and download events are subscribed in initUI and removed in
 * OnDestroy, and a purchase waits for the alert dialog to be active before it starts buying.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using GalriVo.DWU.UI;
using GalriVo.DWU.DLC;
using GalriVo.Utility;
using LevelAchievementManager = GalriVo.DWU.LevelAchievementManager;

namespace FrontEnd.DWU
{
    /// <summary>
    /// Runs as a scene singleton held in the static instance field; a second copy destroys its own
    /// GameObject in Awake.
    /// </summary>
    public class FE_Manager : MonoBehaviour
    {
        #region properties
        /// <summary>
        /// Parent for dialogs created at runtime and for the settings object; Awake fades in its
        /// CanvasGroup, so it must carry one.
        /// </summary>
        [SerializeField]
        private Transform m_Canvas;

        /// <summary>
        /// Holds the HorizontalScrollSnap that initUI adds each story cover to.
        /// </summary>
        [SerializeField]
        private Transform m_ScrollParent;

        /// <summary>
        /// Its child count is what the cover loops use as the number of covers, and each child
        /// position is read back as a pack index through GetStoryPackItemAtIndex.
        /// </summary>
        [SerializeField]
        private Transform m_ScrollContent;

        /// <summary>
        /// Instantiated once per shown pack and must carry an FE_StoryCover component.
        /// </summary>
        [SerializeField]
        private GameObject m_StoryCoverPrefab;

        /// <summary>
        /// Carries FE_DeskUI; selectStory switches its arrows and refreshes its text, and initUI
        /// activates it.
        /// </summary>
        [SerializeField]
        private Transform m_StaticDeskUI;

        /// <summary>
        /// Needs both a CanvasGroup for fading and an FE_StoryDetails component to be filled.
        /// </summary>
        [SerializeField]
        private Transform m_StoryDetails;

        /// <summary>
        /// Optional: both level-select methods check it for null before using it.
        /// </summary>
        [SerializeField]
        private GameObject m_LevelSelsetPage;

        /// <summary>
        /// Carries FE_Settings; initUI loads it from the active save and re-parents it under
        /// m_Canvas.
        /// </summary>
        [SerializeField]
        private GameObject m_SettingsGO;

        /// <summary>
        /// Only activated in initUI; nothing else here touches it.
        /// </summary>
        [SerializeField]
        private Transform m_SettingsButton;

        /// <summary>
        /// Needs a HorizontalScrollSnap whose children are FE_PayModal windows, plus a CanvasGroup
        /// for the fade.
        /// </summary>
        [SerializeField]
        private Transform m_PayModal;

        /// <summary>
        /// One copy per pay window; must carry FE_PayModal.
        /// </summary>
        [SerializeField]
        private GameObject m_PayModal_WindowPrefab;

        [SerializeField]
        private Transform m_PayModalScrollViewContent;

        /// <summary>
        /// Carries FE_StoryPackUI and a CanvasGroup; it is shown only while a cover is open.
        /// </summary>
        [SerializeField]
        private Transform m_StoryPackUI;

        /// <summary>
        /// Its StartingScreen serves as the current cover index for the unlocked-dialog and
        /// level-select paths.
        /// </summary>
        [SerializeField]
        private HorizontalScrollSnap m_ScrollSnapScript;

        /// <summary>
        /// Alert prefab; its copy is kept in m_AlertDialog and must carry FE_AlertDialog and a
        /// CanvasGroup.
        /// </summary>
        [SerializeField]
        private GameObject m_DialogAlertPrefab;

        /// <summary>
        /// Difficulty prefab; its copy must carry FE_Difficulty.
        /// </summary>
        [SerializeField]
        private GameObject m_DialogDifficultyPrefab;

        /// <summary>
        /// Unlocked prefab; its copy must carry FE_UnlockedDialog.
        /// </summary>
        [SerializeField]
        private GameObject m_DialogUnlockedPrefab;

        /// <summary>
        /// Reused rather than created; needs FE_DownloadModal and a CanvasGroup.
        /// </summary>
        [SerializeField]
        private GameObject m_DownloadModal;

        /// <summary>
        /// Exposed to other code only through MasterMixer.
        /// </summary>
        [SerializeField]
        private AudioMixer m_AudioMixer;

        // HOTFIX //
        [SerializeField][Tooltip("This will darken and brighten when cover is opened")]
        private Image m_DeskImage;
        // END HOTFIX //

        public Player thePlayer;

        /// <summary>
        /// Set by the first Awake; later copies see it taken and destroy themselves.
        /// </summary>
        public static FE_Manager instance = null;
        /// <summary>
        /// Stays empty until the observable built in Awake runs; position i holds the name of pack
        /// i, and every index-based lookup goes through this array.
        /// </summary>
        private string[] m_StoryPackOrder = new string[]{};
        /// <summary>
        /// Keyed by pack name and filled in step with m_StoryPackOrder; Dictionary.Add throws if
        /// two displayable packs share a name.
        /// </summary>
        private Dictionary<string, StoryPackItem> m_StoryPackItems = new Dictionary<string, StoryPackItem>();
        /// <summary>
        /// Starts at -1, meaning no pack is selected. Any call that passes it to
        /// GetStoryPackItemAtIndex before selectStory has run would throw, so the open, continue
        /// and download paths assume a page was selected first.
        /// </summary>
        private int m_LastOpenedStoryPackIndex = -1;

        /// <summary>
        /// Read from FE_Model.m_NextState when the UI is built; initUI resets it to Default when it
        /// finishes.
        /// </summary>
        public enum InitState
        {
            Default,
            PayModal,
            Settings
        }
        /// <summary>
        /// Static, so the flag outlives the scene; purchaseStoryPack sets it, and both purchase
        /// callbacks clear it.
        /// </summary>
        public static ShowDialog m_ShowDialog;
        #endregion

        /// <summary>
        /// Read-only in practice: the private setter has an empty body, so assigning to it has no
        /// effect.
        /// </summary>
        public AudioMixer MasterMixer
        {
            get
            {
                return m_AudioMixer;
            }

            private set { }
        }

        public enum ShowDialog
        {
            None,
            PurchaseStoryPack
        }

        /// <summary>
        /// Maps a position to a pack name and then to its item, so an index outside
        /// m_StoryPackOrder throws IndexOutOfRangeException.
        /// </summary>
        private StoryPackItem GetStoryPackItemAtIndex(int index)
        {
            return m_StoryPackItems[m_StoryPackOrder[index]];
        }

        /// <summary>
        /// Enforces the singleton first, so a duplicate never starts fades or pack loading.
        /// </summary>
        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // Without the level system, everything below is skipped: thePlayer stays null and no
            // packs or covers are built.
            if (GalriVo.DWU.LevelAndAchievementSystem.Instance == null)
            {
                return;
            }

            // do dissolver coroutine
            StartCoroutine(General.FadeIn(m_Canvas.GetComponent<CanvasGroup>()));

            // A new Player on each load, so the per-pack levels added below always start at zero.
            thePlayer = new Player();

            // Nothing in this Do block runs until the observable is subscribed, which is left to
            // Main.Init; pack parsing and initUI therefore wait on that call.
            var observable = Observable.ReturnUnit()
                .Do(_ =>
                {
                    // parse full story packs
                    m_StoryPackOrder = GalriVo.DWU.StoryPackManager.GetDisplayablePackNames();
                    // The loop index becomes the StoryPackItem's index, so item indexes match
                    // positions in m_StoryPackOrder.
                    for (int i = 0; i < m_StoryPackOrder.Length; i++)
                    {
                        // A blank name aborts the whole chain, so initUI is never reached.
                        if (String.IsNullOrEmpty(m_StoryPackOrder[i]))
                        {
                            throw new Exception("displayed pack name cannot be null or empty");
                        }

                        // get pack datas
                        GalriVo.DWU.StoryPack pack = GalriVo.DWU.StoryPackManager.GetPack(m_StoryPackOrder[i]);
                        // An unknown pack also aborts setup before any item for it is stored.
                        if (pack == null)
                        {
                            throw new Exception("pack name " + m_StoryPackOrder[i] + " was not found");
                        }

                        // Throws on a duplicate pack name, which also stops the chain.
                        m_StoryPackItems.Add(m_StoryPackOrder[i], new StoryPackItem(i, m_StoryPackOrder[i], pack));

                        // The progress dictionaries are keyed by the pack's locName, not its pack
                        // name; selectStory reads them by m_LocName, and a repeated locName makes
                        // Add throw.
                        int playerLevel = 0;
                        thePlayer.storyPackProgress.Add(pack.locName, playerLevel);
                        thePlayer.storyPackCurrentLevel.Add(pack.locName, playerLevel);
                    } // end of enumeration of m_StoryPackOrder

                    // finish parse story pack, init ui
                    initUI(FE_Model.m_NextState);
                });

            // Front-end music is posted for each value Main.Init emits.
            GalriVo.DWU.Main.Init(true, observable).Subscribe(_ =>
            {
                // Background music started here
                FE_FabricEventManager.Post("startFEMusic");
            });
        }

        /// <summary>
        /// Undoes the subscriptions made in initUI, so the handlers don't point at a destroyed
        /// manager.
        /// </summary>
        void OnDestroy()
        {
            // The events are static or outlive the scene: a destroyed manager must not answer them.
            FE_Settings.languageChanged -= languageChanged;
            GalriVo.DWU.Purchaser.PurchaseSuccessEvent -= PurchaseSuccess;
            GalriVo.DWU.Purchaser.PurchaseFailedEvent -= PurchaseFailed;
            // Only the HTTP pack downloader exposes DownloadFinishEvent; when the live downloader
            // is another type, nothing was subscribed, so there is nothing to remove.
            var dlc = GalriVo.DWU.DLC.DLCDownloader.GetInstance(GalriVo.DWU.DLC.DLCDownloader.Type.Live) as GalriVo.DWU.DLC.DLCHttpPackDownloader;
            if (dlc != null)
            {
                dlc.DownloadFinishEvent -= updatePayModal;
                dlc.DownloadFinishEvent -= hideDownloadModal;
            }
        }

        /// <summary>
        /// Builds the covers, settings and desk, applies the saved scroll page, runs one start-up
        /// action, then hooks the purchase and download events. Awake passes FE_Model.m_NextState
        /// in explicitly instead of relying on the default.
        /// </summary>
        void initUI(InitState state = InitState.Default)
        {
            // The pack buttons stay hidden until openCover shows them.
            m_StoryPackUI.gameObject.SetActive(false);
            m_ScrollParent.gameObject.SetActive(true);

            GameObject storyCover;
            // The loop index i is what each cover receives in Setup and what the tutorial and
            // count limits test.
            List<string> packNames = m_StoryPackItems.Keys.ToList();
            for (int i = 0; i < packNames.Count; i++)
            {
                // Bundles get no cover. Because continue skips the limit check below, a bundle at
                // index 1 lets the packs at 0 and 2 through, and the loop stops after index 2 with
                // two covers.
                if (m_StoryPackItems[packNames[i]].m_IsBundle)
                {
                    continue;
                }

                storyCover = Instantiate(m_StoryCoverPrefab);

                FE_StoryCover story = storyCover.GetComponent<FE_StoryCover>();
                bool isPackCleared = GalriVo.DWU.Main.ActiveSave.IsPackCleared(packNames[i]);
                // A cover counts as complete only if the pack is cleared and every achievement of
                // its stage is unlocked.
                bool allAchievementsUnlocked =
                    GalriVo.DWU.LevelAndAchievementSystem.Instance.IsAllAchievementUnlock(
                        m_StoryPackItems[packNames[i]].m_Stage);
                bool isComplete = isPackCleared && allAchievementsUnlocked;
                // The item keeps its cover script, which the reveal, open and close loops later
                // reach through GetStoryPackItemAtIndex.
                m_StoryPackItems[packNames[i]].m_CoverScript = story;
                story.Setup(i, m_StoryPackItems[packNames[i]], isComplete);
                m_ScrollParent.GetComponent<HorizontalScrollSnap>().AddChild(storyCover);

                // While the tutorial is running, only the first pack gets a cover.
                if (i == 0) // Tutorial Mode?
                {
                    if (GalriVo.DWU.StageManager.GetInstance().IsTutorialMode())
                    {
                        // Stop here. Don't add any further packs.
                        Debug.Log("Not adding additional packs -- did not finish tutorial.");
                        break;
                    }

                }
                // Stops once the cover for index 2 is added, so with no bundles the desk shows the
                // packs at 0, 1 and 2.
                if (i >= 2) {
                    // Show at most three story packs.
                    break;
                }
            }

            // Loads the settings panel from the active save, passed by ref.
            m_SettingsGO.GetComponent<FE_Settings>().initialisePlayerData(ref GalriVo.DWU.Main.ActiveSave);
            // Add listener to respond to language changed
            FE_Settings.languageChanged += languageChanged;

            // Settings GO's scale is changed from 1 to new value when instantiating to canvas; we have to correct the value.
            Vector3 initialFESettingsScale = m_SettingsGO.transform.localScale;
            m_SettingsGO.transform.SetParent(m_Canvas, false);
            m_SettingsGO.transform.localScale = initialFESettingsScale;

            m_StaticDeskUI.gameObject.SetActive(true);

            m_SettingsButton.gameObject.SetActive(true);

            // Reopens on the page saved in FE_Model. Since m_LastOpenedStoryPackIndex is still -1
            // at this point, selectStory never takes its early return here and always writes the
            // desk and FE_Model state.
            m_ScrollSnapScript.StartingScreen = FE_Model.m_SelectedStoryPackScrollSnapIndex;
            selectStory(m_ScrollSnapScript.StartingScreen);

            // These branches are checked in order, and only the first that matches runs: story
            // completed, level finished, tutorial, pay modal, and otherwise the cover reveal.
            if(FE_Model.m_Completed)
            {
                // If we won a story, pop up the congrad/sassy dialog
                showUnlockedModal();
            }
            else if(FE_Model.m_FinishedLevel)
            {
                // If we select levelsetpage from storydetails page, show level select modal
                ShowLevelSelectPage();
            }
            else if(GalriVo.DWU.StageManager.GetInstance().IsTutorialMode())
            {
                // If it's the first time in, auto force ourselves into the tutorial...
                Observable.ReturnUnit()
                    .Delay(TimeSpan.FromSeconds(1f))
                    .Do(_ =>
                    {
                        // ...after a slight delay for putting the game in focus.
                        openCover(0);
                    }).Subscribe();
            }
            else if (FE_Model.m_NextState == InitState.PayModal)
            {
                // From pay modal custom gameplay experience jump to here
                showPayModal(FE_Model.m_SelectedPayModalStoryPack);
            }
            else
            {
                // The reveal holds MoveInProgress for two seconds, and openCover refuses to run
                // until then.
                StartCoroutine(doDramaticCoverReveals());
            }

            // These are static purchase events; OnDestroy removes them, so only the live manager answers.
            GalriVo.DWU.Purchaser.PurchaseSuccessEvent += PurchaseSuccess;
            GalriVo.DWU.Purchaser.PurchaseFailedEvent += PurchaseFailed;

            // Change text string in pay modal after download success
            var dd = GalriVo.DWU.DLC.DLCDownloader.GetInstance(GalriVo.DWU.DLC.DLCDownloader.Type.Live);
            var dlc = dd as GalriVo.DWU.DLC.DLCHttpPackDownloader;
            if (dlc != null)
            {
                // Each finished download refreshes the matching pay window and then fades out the
                // download modal.
                dlc.DownloadFinishEvent += updatePayModal;
                dlc.DownloadFinishEvent += hideDownloadModal;
            }

            // Cleared so that the next front-end load starts in Default unless something sets the
            // state again.
            FE_Model.m_NextState = InitState.Default;
        }

        /// <summary>
        /// Lets other code check whether a story-pack purchase is in flight.
        /// </summary>
        public static bool IsShowPurchaseStoryPack()
        {
            return m_ShowDialog == ShowDialog.PurchaseStoryPack;
        }

        /// <summary>
        /// Rebuilds the pay-window children. If the pack's IAP code is null or empty, one window is
        /// built per pack and only the first is selected. Otherwise only the first pack whose IAP
        /// code matches gets a window, and the loop stops there.
        /// </summary>
        void setupPayModals(string packName = "")
        {
            // Activated before its children are rebuilt.
            m_PayModal.gameObject.SetActive(true);
            // delete all children..
            var pmHSS = m_PayModal.GetComponent<HorizontalScrollSnap>();
            GameObject[] payWindows;
            // RemoveAllChildren hands back the detached windows, which are then destroyed so none
            // pile up between openings.
            pmHSS.RemoveAllChildren(out payWindows);

            // delete!
            foreach (var gObject in payWindows)
            {
                Destroy(gObject);
            }

            // prepare the modals
            List<String> storyPacks = m_StoryPackItems.Keys.ToList();
            GameObject payWindow;

            // Looked up once; an empty packName takes whatever code the manager returns for it.
            string iapCode = GalriVo.DWU.StoryPackManager.GetIAPCodeForPack(packName);
            for (int i = 0; i < storyPacks.Count; i++)
            {
                // no purchase required, make sure we show all
                if (String.IsNullOrEmpty(iapCode))
                {
                    payWindow = Instantiate(m_PayModal_WindowPrefab);
                    payWindow.GetComponent<FE_PayModal>().setup(i, m_StoryPackItems[storyPacks[i]]);
                    // Only the first window starts selected.
                    payWindow.GetComponent<FE_PayModal>().makeSelectionActive(i == 0);

                    pmHSS.AddChild(payWindow);
                }
                else if(string.Compare(m_StoryPackItems[storyPacks[i]].m_PayDetails.m_IAPCode, iapCode) == 0)
                {
                    payWindow = Instantiate(m_PayModal_WindowPrefab);
                    payWindow.GetComponent<FE_PayModal>().setup(i, m_StoryPackItems[storyPacks[i]]);
                    payWindow.GetComponent<FE_PayModal>().makeSelectionActive(true);

                    pmHSS.AddChild(payWindow);
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the panel for the last opened pack. Activation and filling happen when the fade is
        /// subscribed, so the content is in place as the panel appears.
        /// </summary>
        public void showStoryDetails()
        {
            // Open = Story Details -- Go
            GalriVo.DWU.UI.CanvasGroupUtil.Appear(m_StoryDetails.GetComponent<CanvasGroup>())
                .DoOnSubscribe(() =>
                {
                    m_StoryDetails.gameObject.SetActive(true);
                    m_StoryDetails.gameObject.GetComponent<FE_StoryDetails>().populateStoryDetails(GetStoryPackItemAtIndex(m_LastOpenedStoryPackIndex));
                    FE_FabricEventManager.Post("openStoryDetails");
                })
                .Subscribe(); // fade in
        }

        /// <summary>
        /// Same as the overload above, but for an explicit pack index.
        /// </summary>
        public void showStoryDetails(int storyPackIndex)
        {
            GalriVo.DWU.UI.CanvasGroupUtil.Appear(m_StoryDetails.GetComponent<CanvasGroup>())
                .DoOnSubscribe(() =>
                {
                    m_StoryDetails.gameObject.SetActive(true);
                    m_StoryDetails.gameObject.GetComponent<FE_StoryDetails>().populateStoryDetails(GetStoryPackItemAtIndex(storyPackIndex));
                    FE_FabricEventManager.Post("openStoryDetails");
                })
                .Subscribe(); // fade in
        }

        /// <summary>
        /// Uses the page index that selectStory last saved in FE_Model.
        /// </summary>
        public void showStoryDetailsSelectPage()
        {
            showStoryDetails(FE_Model.m_SelectedStoryPackScrollSnapIndex);
        }

        /// <summary>
        /// The panel is deactivated only after the fade-out completes, so it stays visible while
        /// fading.
        /// </summary>
        public void hideStoryDetails()
        {
            // Close LevelSet Page = Story Details -- Stop
            GalriVo.DWU.UI.CanvasGroupUtil.Disappear(
                m_StoryDetails.GetComponent<CanvasGroup>())
                .DoOnSubscribe(() => { FE_FabricEventManager.Post("closeStoryDetails"); })
                .DoOnCompleted(() =>
                {
                    m_StoryDetails.gameObject.SetActive(false);
                })
                .Subscribe();
        }

        /// <summary>
        /// Activates the page and initialises its LevelAchievementManager for the last opened pack.
        /// </summary>
        public void ShowLevelSelect()
        {
            if (m_LevelSelsetPage != null) {
                m_LevelSelsetPage.SetActive(true);
                m_LevelSelsetPage.GetComponent<LevelAchievementManager>().Init(GetStoryPackItemAtIndex(m_LastOpenedStoryPackIndex));
            }
        }

        public void HideLevelSelect()
        {
            if (m_LevelSelsetPage != null) {
                m_LevelSelsetPage.SetActive(false);
            }
        }

        // ---------------------

        public void showPayModal(string packName = "")
        {
            // Mobile hides the scroll arrows; desktop shrinks the modal to 0.65 scale and shows
            // them.
            if (Application.isMobilePlatform)
            {
                m_PayModal.GetComponent<HorizontalScrollSnap>().PrevButton.SetActive(false);
                m_PayModal.GetComponent<HorizontalScrollSnap>().NextButton.SetActive(false);
            }
            else
            {
                m_PayModal.localScale = new Vector3(0.65f, 0.65f, 1.0f);

                m_PayModal.GetComponent<HorizontalScrollSnap>().PrevButton.SetActive(true);
                m_PayModal.GetComponent<HorizontalScrollSnap>().NextButton.SetActive(true);
            }

            // Windows are rebuilt first, then the selection pass below works on the new children.
            setupPayModals(packName);

            var allModals = m_PayModal.GetComponent<HorizontalScrollSnap>().ChildObjects;

            // With no pack named, the first window is highlighted.
            if (String.IsNullOrEmpty(packName))
            {
                for (int i = 0; i < allModals.Length; i++)
                {
                    allModals[i].GetComponent<FE_PayModal>().makeSelectionActive(i == 0);
                }
            }
            else
            {
                // Highlights the window whose IAP code equals the named pack's and starts the
                // scroll on it. For example, a match at child 1 sets StartingScreen to 1 and
                // deselects the rest.
                for (int i = 0; i < allModals.Length; i++)
                {
                    FE_PayModal payModal = allModals[i].GetComponent<FE_PayModal>();
                    var pack = GalriVo.DWU.StoryPackManager.GetPack(packName);
                    // An unknown pack name leaves every window deselected.
                    if (pack != null)
                    {
                        if (string.Compare(payModal.m_IAPCode, pack.payData.IAPCode) == 0)
                        {
                            payModal.makeSelectionActive(true);
                            m_PayModal.GetComponent<HorizontalScrollSnap>().StartingScreen = i;
                        }
                        else
                        {
                            payModal.makeSelectionActive(false);
                        }
                    }
                    else
                    {
                        payModal.makeSelectionActive(false);
                    }
                }
            }

            // do dissolver coroutine
            GalriVo.DWU.UI.CanvasGroupUtil.Appear(m_PayModal.GetComponent<CanvasGroup>())
                .DoOnSubscribe(() => 
                {
                    // The modal is activated as the fade starts, so the fade is visible.
                    m_PayModal.gameObject.SetActive(true);
                    FE_FabricEventManager.Post("openPayModalDialog");
                })
                .Subscribe();
        }

        /// <summary>
        /// Sound plays when the fade starts, and the modal is deactivated only after it finishes.
        /// </summary>
        public void hidePayModal()
        {
            // Close PayModal = Fade --%
            GalriVo.DWU.UI.CanvasGroupUtil.Disappear(m_PayModal.GetComponent<CanvasGroup>())
                .DoOnSubscribe(() => 
                {
                    FE_FabricEventManager.Post("closePayModalDialog");
                })
                .DoOnCompleted(() =>
                {
                    m_PayModal.gameObject.SetActive(false);
                })
                .Subscribe();
        }

        // Downloading index 0 is Stage 2 (it starts off the front page at Stage 1)
        public void downloadStoryPack(int storyPackIndex)
        {
            // An out-of-range index falls back to the purchasing-unavailable alert. Otherwise the
            // index is only range-checked; the download itself targets m_LastOpenedStoryPackIndex.
            if (m_StoryPackItems == null || storyPackIndex < 0 || storyPackIndex >= m_StoryPackItems.Count)
            {
                PurchaseFailed(PurchaseFailureReason.PurchasingUnavailable);
                return;
            }

            // Goes through the static singleton rather than this instance.
            instance.ShowDownloadModal();
        }

        /// <summary>
        /// Polls once per frame until m_AlertDialog is active, so the please-wait alert is on
        /// screen before BuyNonConsumable starts the store flow.
        /// </summary>
        public IEnumerator WaitforShowIAPAlert(string iapCode)
        {
            yield return new UnityEngine.WaitUntil(() => {
                var test = true;
                return m_AlertDialog.activeSelf == test;
            });
            GalriVo.DWU.Purchaser.Instance.BuyNonConsumable(iapCode);
        }

        // Purchasing index 0 is Stage 2 (it starts off the front page at Stage 1)
        public void purchaseStoryPack(int storyPackIndex)
        {
            // The please-wait alert is shown before validation. On an invalid index,
            // PurchaseFailed reuses the same alert object and swaps in the failure text.
            showIAPAlert(LocaleTable.GetInstance().LanguageForced("id_fe_iap_alert_start_purchase"));
            // Set before validation; both PurchaseFailed and PurchaseSuccess reset it to None.
            m_ShowDialog = ShowDialog.PurchaseStoryPack;

            if (m_StoryPackItems == null || storyPackIndex < 0 || storyPackIndex >= m_StoryPackItems.Count)
            {
                PurchaseFailed(PurchaseFailureReason.PurchasingUnavailable);
                return;
            }

            var storyPackItem = GetStoryPackItemAtIndex(storyPackIndex);
            // The pack's modal image is stored in a static field that the download modal reads.
            FE_DownloadModal.TextureOnStart = storyPackItem.m_PayDetails.m_ModalImage;

            // The IAP code comes from the pack data's payData, not from m_PayDetails.
            StartCoroutine(WaitforShowIAPAlert(storyPackItem.m_PackData.payData.IAPCode));
        }

        /// <summary>
        /// Created on first use and destroyed when hidden. Unity treats a destroyed object as equal
        /// to null, so the next show call creates a new one.
        /// </summary>
        GameObject m_UnlockedDialog;
        GameObject m_AlertDialog;
        GameObject m_DifficultyDialog;

        /// <summary>
        /// Keeps the prefab's own scale after parenting under m_Canvas.
        /// </summary>
        GameObject createUnlockedDialog()
        {
            GameObject newObj = Instantiate(m_DialogUnlockedPrefab);
            Vector3 initialScale = newObj.transform.localScale;
            newObj.transform.SetParent(m_Canvas, false);
            newObj.transform.localScale = initialScale; // initial value is incorrect(=1); we have to correct the value.
            return newObj;
        }

        /// <summary>
        /// Shows the pack-finished dialog for the page saved in FE_Model, using that index into the
        /// dictionary's key list. OK hides the dialog and opens the cover on the scroll snap's
        /// starting screen; the other button only hides it.
        /// </summary>
        void showUnlockedModal()
        {
            if (m_UnlockedDialog == null)
            {
                m_UnlockedDialog = createUnlockedDialog();
            }

            m_UnlockedDialog.gameObject.SetActive(true);

            // check the number of story packs
            List<string> packNames = m_StoryPackItems.Keys.ToList();
            string storyPack = packNames[FE_Model.m_SelectedStoryPackScrollSnapIndex];

            string title = LocaleTable.GetInstance().LanguageForced("id_fe_pack_finished_title");
            string message = LocaleTable.GetInstance().LanguageForced("id_fe_pack_finished_unlock_message");

            // show this story pack finished
            m_UnlockedDialog.GetComponent<FE_UnlockedDialog>().setup(m_StoryPackItems[storyPack], title, message, delegate() {
                // okay sub-funcs
                hideDifficultyDialog();
                openCover(m_ScrollSnapScript.StartingScreen);

            }, hideDifficultyDialog);

            // Cleared so the dialog appears once per completion.
            FE_Model.m_Completed = false;
        }

        /// <summary>
        /// Waits one frame, then opens the saved cover, shows level select and clears the flag.
        /// ShowLevelSelect runs whether or not openCover accepted.
        /// </summary>
        void ShowLevelSelectPage()
        {
            Observable.NextFrame().Do(_ =>
            {
                openCover(m_ScrollSnapScript.StartingScreen);
                ShowLevelSelect();
                FE_Model.m_FinishedLevel = false;
            }).Subscribe();
        }

        /// <summary>
        /// Despite its name, this hides and destroys m_UnlockedDialog.
        /// </summary>
        public void hideDifficultyDialog()
        {
            if (m_UnlockedDialog)
            {
                m_UnlockedDialog.gameObject.SetActive(false);
                GameObject.Destroy(m_UnlockedDialog);
            }
        }

        /// <summary>
        /// Same creation pattern as the other dialogs, for the alert prefab.
        /// </summary>
        GameObject createNewDialog()
        {
            GameObject newObj = Instantiate(m_DialogAlertPrefab);
            Vector3 initialScale = newObj.transform.localScale;
            newObj.transform.SetParent(m_Canvas, false);
            newObj.transform.localScale = initialScale; // initial value is incorrect(=1); we have to correct the value.
            return newObj;
        }

        /// <summary>
        /// Reuses one alert object. The title is always the please-wait text, the button hides the
        /// alert, and code is passed through to the dialog.
        /// </summary>
        public void showIAPAlert(string message, string code = "")
        {
            if (m_AlertDialog == null) // NOTE: The alert should only show one button, and that button should trigger a destroy event on the popup
            {
                m_AlertDialog = createNewDialog();
            }

           

            m_AlertDialog.gameObject.SetActive(true);
            m_AlertDialog.GetComponent<FE_AlertDialog>().setupSingleButton(LocaleTable.GetInstance().LanguageForced("id_fe_iap_alert_please_wait"), message, delegate () {
                // yes sub-funcs
                hideAlertDialog();
            }, code);
        }

        /// <summary>
        /// Before showing, marks the IAP code of the pack at m_LastOpenedStoryPackIndex as
        /// Downloaded in the purchaser. The button refreshes the pay windows and then hides the
        /// alert.
        /// </summary>
        public void showIAPSuccessAlert(string message, string storypack)
        {
            if (m_AlertDialog == null) // NOTE: The alert should only show one button, and that button should trigger a destroy event on the popup
            {
                m_AlertDialog = createNewDialog();
            }

            
            string iapCode = GalriVo.DWU.StoryPackManager.GetIAPCodeForPack(m_StoryPackOrder[m_LastOpenedStoryPackIndex]);
            GalriVo.DWU.Purchaser.Instance.SetPurchaseDLCStatus(iapCode, GalriVo.DWU.Purchaser.DLCState.Downloaded);

            m_AlertDialog.gameObject.SetActive(true);
            m_AlertDialog.GetComponent<FE_AlertDialog>().setupSingleButton(LocaleTable.GetInstance().LanguageForced("id_fe_iap_alert_please_wait"), message, delegate () {
                // yes sub-funcs
                updatePayModal();
                hideAlertDialog();
            });
        }

        /// <summary>
        /// Always returns true, so its guards in showNewGameAlert, continueGame and restartGame
        /// never stop anything.
        /// </summary>
        public bool canPlayGameCheck()
        {
            return true;
        }

        /// <summary>
        /// Confirming restarts the pack from scratch through restartGame; declining only closes the
        /// alert.
        /// </summary>
        public void showNewGameAlert()
        {
            if (!canPlayGameCheck())
            {
                return;
            }
            if (m_AlertDialog == null) // NOTE: The two dialogs can be the same object (they only call an action)
            {
                m_AlertDialog = createNewDialog();
            }


            m_AlertDialog.gameObject.SetActive(true);
            m_AlertDialog.GetComponent<FE_AlertDialog>().setup(LocaleTable.GetInstance().LanguageForced("id_fe_storypackui_new"), LocaleTable.GetInstance().LanguageForced("id_fe_story_new_game_message"), delegate () {
                // yes sub-funcs
                restartGame();
            }, delegate () {
                // no sub-funcs
                hideAlertDialog();
            });

            GalriVo.DWU.UI.CanvasGroupUtil.Appear(m_AlertDialog.GetComponent<CanvasGroup>())
                .DoOnSubscribe(()=>
                {
                    FE_FabricEventManager.Post("alertOpenWarning");
                })
                .Subscribe(); // dissolve effect
        }

        /// <summary>
        /// Confirming quits the application; declining closes the alert.
        /// </summary>
        public void showQuitAlert()
        {
            if (m_AlertDialog == null) // NOTE: The two dialogs can be the same object (they only call an action)
            {
                m_AlertDialog = createNewDialog();
            }


            m_AlertDialog.gameObject.SetActive(true);
            m_AlertDialog.GetComponent<FE_AlertDialog>().setup(LocaleTable.GetInstance().LanguageForced("id_fe_quit_title"), LocaleTable.GetInstance().LanguageForced("id_fe_quit_body"), delegate () {
                // yes sub-funcs
                Application.Quit();
            }, delegate () {
                // no sub-funcs
                hideAlertDialog();
            });

            GalriVo.DWU.UI.CanvasGroupUtil.Appear(m_AlertDialog.GetComponent<CanvasGroup>())
                .DoOnSubscribe(() =>
                {
                    FE_FabricEventManager.Post("alertOpenWarning");
                })
                .Subscribe(); // dissolve effect
        }

        /// <summary>
        /// Asks the stage manager whether the pack may be played, with three outcomes. If allowed,
        /// the loading scene loads. If not allowed and offline, an alert offers a retry that calls
        /// this method again. If not allowed and online, a priced alert leads into the pay flow.
        /// </summary>
        public void continueGame()
        {
            if (!canPlayGameCheck())
            {
                return;
            }

            // Continue = Story Details -- Go
            GalriVo.DWU.StageManager.GetInstance().IsPackProgressFreeOrPurchased(GetStoryPackItemAtIndex(m_LastOpenedStoryPackIndex))
                .Do(allow =>
                {
                    var packItem = GetStoryPackItemAtIndex(m_LastOpenedStoryPackIndex);
                    if (allow)
                    {
                        // Recorded before the scene loads, since the loading scene starts from
                        // this pack.
                        GalriVo.DWU.LevelAndAchievementSystem.Instance.FinalEnterStoryPack = m_LastOpenedStoryPackIndex;
                        GalriVo.DWU.StageManager.GetInstance().SetStoryPack(packItem);
                        SceneManager.LoadScene("FE_GameLoadingScreen");
                    }
                    else if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        var title = LocaleTable.GetInstance().LanguageForced("IAP_CONTINUE_OFFLINE_TITLE");
                        var message = LocaleTable.GetInstance().LanguageForced("IAP_CONTINUE_OFFLINE_MESSAGE");
                        var returnToFEButton = LocaleTable.GetInstance().LanguageForced("IAP_CONTINUE_OFFLINE_RETURN_TO_FE_BUTTON");
                        var retryButton = LocaleTable.GetInstance().LanguageForced("IAP_CONTINUE_OFFLINE_RETRY_BUTTON");
                        // The return button has a null action and only closes the alert; the retry
                        // button loops back here after 0.3 seconds.
                        GalriVo.DWU.UI.Bootstrap.Instance.ShowAlertWithButtonsAB(
                            title,
                            message,
                            GalriVo.DWU.UI.Bootstrap.AlertType.Default,
                            returnToFEButton, retryButton, null, 
                            delegate() 
                            {
                                // incase the DispatchMainThread fails, we have to delay just a lil bit.
                                Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(0.3f)).Do(__ => {
                                    continueGame();
                                }).Subscribe();
                            });
                    }
                    else
                    {
                        var title = LocaleTable.GetInstance().LanguageForced("IAP_CONTINUE_PAY_TITLE");
                        var message = LocaleTable.GetInstance().LanguageForced("IAP_CONTINUE_PAY_MESSAGE");
                        var price = GalriVo.DWU.Purchaser.Instance.GetProductLocalizedPriceWithID(packItem.m_PayDetails.m_IAPCode);
                        // The localized price fills the {0} slot of the message.
                        message = string.Format(message, price);
                        GalriVo.DWU.UI.Bootstrap.Instance.ShowAlertWithCancel(
                            title,
                            message, GalriVo.DWU.UI.Bootstrap.AlertType.Default,
                            delegate (bool confirm) 
                            {
                                if (confirm)
                                {
                                    continueGameToShowPay();
                                }
                            });
                    }
                }).Subscribe();
        }

        /// <summary>
        /// Waits 0.1 seconds, opens story details, then checks every 0.1 seconds until an
        /// FE_StoryDetails exists. First() stops the polling at the first hit, and that panel's pay
        /// modal is opened.
        /// </summary>
        protected void continueGameToShowPay()
        {
            Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(0.1f))
                .Do(_=>
                {
                    showStoryDetails();
                })
                .SelectMany(_ => 
                {
                    return Observable.Interval(TimeSpan.FromSeconds(0.1f))
                        .Select(__ => {
                            return FindObjectOfType<FE_StoryDetails>();
                        })
                        .Where(detail => detail != null)
                        .First();
                })
                .Do(detail => {
                    detail.showPayModal();
                })
                .Subscribe();
        }

        public void restartGame()
        {
            if (!canPlayGameCheck())
            {
                return;
            }

            // set next play state before clean the pack
            GalriVo.DWU.LevelAndAchievementSystem.Instance.FinalEnterStoryPack = m_LastOpenedStoryPackIndex;

            // Progress is deleted before continueGame checks access, so the pack stays reset even
            // if the check then declines or the device is offline.
            GalriVo.DWU.Main.ActiveSave.DeleteProgress(m_StoryPackOrder[m_LastOpenedStoryPackIndex]);
            continueGame();

        }

        /// <summary>
        /// Fades out, then deactivates and destroys the alert; afterwards m_AlertDialog compares as
        /// null, so the next alert creates a new one.
        /// </summary>
        public void hideAlertDialog()
        {
            if (m_AlertDialog)
            {
                GalriVo.DWU.UI.CanvasGroupUtil.Disappear(m_AlertDialog.GetComponent<CanvasGroup>())
                    .DoOnSubscribe(() => { FE_FabricEventManager.Post("alertClose"); })
                    .DoOnCompleted(() =>
                    {
                        m_AlertDialog.gameObject.SetActive(false);
                        GameObject.Destroy(m_AlertDialog);
                    })
                    .Subscribe();
            }
        }

        /// <summary>
        /// Same creation pattern as the other dialogs, for the difficulty prefab.
        /// </summary>
        GameObject createDifficultyDialog()
        {
            GameObject newObj = Instantiate(m_DialogDifficultyPrefab);
            Vector3 initialScale = newObj.transform.localScale;
            newObj.transform.SetParent(m_Canvas, false);
            newObj.transform.localScale = initialScale; // initial value is incorrect(=1); we have to correct the value.
            return newObj;
        }

        /// <summary>
        /// Fills the difficulty dialog for the last opened pack, creating it first if needed.
        /// </summary>
        public void showDifficultyModal()
        {
            if (m_DifficultyDialog == null)
            {
                m_DifficultyDialog = createDifficultyDialog();
            }

            m_DifficultyDialog.gameObject.SetActive(true);

            // show this story pack selected level
            m_DifficultyDialog.GetComponent<FE_Difficulty>().setup(GetStoryPackItemAtIndex(m_LastOpenedStoryPackIndex));
        }

        /// <summary>
        /// Destroys the dialog so the next show builds it again.
        /// </summary>
        public void hideDifficultyModal()
        {
            if (m_DifficultyDialog)
            {
                m_DifficultyDialog.gameObject.SetActive(false);
                GameObject.Destroy(m_DifficultyDialog);
            }
        }
        #region Sample

        // Reference : http://forum.unity3d.com/threads/how-do-i-tween-the-alpha-transparency-of-a-canvas-group.397575/#post-2637084
        public bool MoveInProgress { get; private set; }
        /// <summary>
        /// Set true when openCover succeeds and false when closeCover runs; neither method reads
        /// it.
        /// </summary>
        public bool CoverOpened { get; private set; }

        /// <summary>
        /// A non-null argument of another type throws InvalidCastException; null passes through the
        /// cast and nothing changes.
        /// </summary>
        public void SetAlphaCanvasGroup(float alpha, System.Object obj)
        {
            CanvasGroup canvasGroup = (CanvasGroup)obj;

            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
            }
        }

        #endregion Sample

        /// <summary>
        /// Starts a 1.3-second fade-in for every cover at once, then keeps MoveInProgress set for 2
        /// seconds so no cover can be opened mid-reveal.
        /// </summary>
        public IEnumerator doDramaticCoverReveals()
        {
            MoveInProgress = true;

            // fade-in all the story covers
            for (int i = 0; i < m_ScrollContent.childCount; ++i)
            {
                StartCoroutine(FadeAndSetActive(FadeDirection.In, GetStoryPackItemAtIndex(i).m_CoverScript.m_CanvasGroup, GetStoryPackItemAtIndex(i).m_CoverScript.gameObject, true, 1.3f));
            }

            yield return new WaitForSeconds(2.0f);

            MoveInProgress = false;
        }

        /// <summary>
        /// Opens the cover only if it is the selected page and no move is running, then returns
        /// true. It fades out the other covers, darkens the desk, slides the cover right and
        /// configures the pack buttons.
        /// </summary>
        public bool openCover(int storyPackIndex)
        {
            if (storyPackIndex != m_LastOpenedStoryPackIndex)
            {
                return false;
            }

            if (MoveInProgress)
            {
                return false;
            }

            m_LastOpenedStoryPackIndex = storyPackIndex;
            
            // disable other story covers
            for (int i = 0; i < m_ScrollContent.childCount; ++i)
            {
                StoryPackItem storyPack = GetStoryPackItemAtIndex(i);

                if (i != storyPackIndex)
                {
                    StartCoroutine(FadeAndSetActive(FadeDirection.Out, storyPack.m_CoverScript.m_CanvasGroup, storyPack.m_CoverScript.gameObject, false, 0.3f));
                }
            }

            StartCoroutine(LerpImageColor(m_DeskImage, new Color(0.5f, 0.5f, 0.5f), 0.3f)); // Darkens desk image when cover is opened

            // slide to right
            Transform t = GetStoryPackItemAtIndex(m_LastOpenedStoryPackIndex).m_CoverScript.transform;
            // Slides the cover 268 units right and sets its y and z to 0; closeCover slides it
            // back 268 units but keeps y and z.
            Vector3 newPosition = new Vector3(t.localPosition.x + 268, 0, 0);
            // smoothMove holds MoveInProgress for about 1.3 seconds, which blocks closeCover and
            // further openings until the slide ends.
            StartCoroutine(smoothMove(t, newPosition));

            m_StoryPackUI.gameObject.SetActive(true);

            // The pack's free-play flag feeds the button setup below.
            bool hasStoryPackFreePlay = m_StoryPackItems[m_StoryPackOrder[storyPackIndex]].m_PackData.isPlayable;

            bool HasPackBeenStarted = false;
            // A pack counts as started when saved progress exists for FE_Model.m_SelectedStoryPack
            // and its folder is not empty; selectStory sets that pack.
            if (GalriVo.DWU.Main.ActiveSave.GetProgress(FE_Model.m_SelectedStoryPack) != null)
            {
                if (!String.IsNullOrEmpty(GalriVo.DWU.Main.ActiveSave.GetProgress(FE_Model.m_SelectedStoryPack).folder))
                {
                    HasPackBeenStarted = true;
                }
            }

            if (GalriVo.DWU.StageManager.GetInstance().IsTutorialMode())
            {
                m_StoryPackUI.GetComponent<FE_StoryPackUI>().configureButtonsForTutorial(HasPackBeenStarted);
            }
            else if (HasPackBeenStarted)
            {
                // Any pack at index 3 or above is treated as not free to play, whatever its data
                // says.
                if(storyPackIndex >= 3)
                {
                    hasStoryPackFreePlay = false;
                }

                m_StoryPackUI.GetComponent<FE_StoryPackUI>().configureButtonsForContinue(hasStoryPackFreePlay);
            }
            else
            {
                if(storyPackIndex >= 3)
                {
                    hasStoryPackFreePlay = false;
                }

                m_StoryPackUI.GetComponent<FE_StoryPackUI>().configureButtonsForPlayFirstTime(hasStoryPackFreePlay);
            }

            // Level select is offered only for cleared packs.
            m_StoryPackUI.GetComponent<FE_StoryPackUI>().SetLevelSelectButtonActive(GalriVo.DWU.Main.ActiveSave.IsPackCleared(FE_Model.m_SelectedStoryPack));

            // TRANSITION EFFECT
            StartCoroutine(General.FadeIn(m_StoryPackUI.GetComponent<CanvasGroup>()));

            // OPEN COVER EFFECT
            GetStoryPackItemAtIndex(m_LastOpenedStoryPackIndex).m_CoverScript.m_AutoFlipScript.FlipRightPage();

            FE_FabricEventManager.Post("comicOpen");

            // Plays the pack's own opening stinger after the shared page sound.
            FE_FabricEventManager.PostEvent(GetStoryPackItemAtIndex(storyPackIndex).m_PackData.soundConfig.openCoverStingerEvent);

            CoverOpened = true;
            return true;
        }

        public int GetLastOpenedStoryPackIndex()
        {
            return m_LastOpenedStoryPackIndex;
        }

        /// <summary>
        /// Reverses openCover: it hides the pack UI, brightens the desk, closes and slides back the
        /// cover, and fades the other covers in. It does nothing while a move runs, or while the
        /// tutorial is on with the first pack open.
        /// </summary>
        public void closeCover()
        {
            if (MoveInProgress)
            {
                return;
            }

            if (GalriVo.DWU.StageManager.GetInstance().IsTutorialMode() && m_LastOpenedStoryPackIndex == 0)
                return;

            StartCoroutine(FadeAndSetActive(FadeDirection.Out, m_StoryPackUI.GetComponent<CanvasGroup>(), m_StoryPackUI.gameObject, false));
            StartCoroutine(LerpImageColor(m_DeskImage, Color.white, 0.3f)); // Brightens back to normal when story cover (book) is closed

            StoryPackItem storyPack = GetStoryPackItemAtIndex(m_LastOpenedStoryPackIndex);
            storyPack.m_CoverScript.closeCover();

            Transform t = storyPack.m_CoverScript.transform;
            // Moves back 268 units while keeping the current y and z.
            Vector3 newPosition = new Vector3(t.localPosition.x - 268, t.localPosition.y, t.localPosition.z);

            StartCoroutine(smoothMove(t, newPosition));

            // enable other story covers
            for (int i = 0; i < m_ScrollContent.childCount; ++i)
            {
                if (i == m_LastOpenedStoryPackIndex)
                {
                    continue;
                }
                StartCoroutine(FadeAndSetActive(FadeDirection.In, GetStoryPackItemAtIndex(i).m_CoverScript.m_CanvasGroup, GetStoryPackItemAtIndex(i).m_CoverScript.gameObject, true, 0.3f));
            }

            FE_FabricEventManager.Post("comicClose");

            CoverOpened = false;
        }

        /// <summary>
        /// Moves t toward destination over about 1.3 seconds and holds MoveInProgress meanwhile.
        /// Each frame lerps from the current position with a growing factor, which eases the motion
        /// out. At 60 frames per second, i grows about 0.0128 per frame, so the loop lasts about 78
        /// frames.
        /// </summary>
        IEnumerator smoothMove(Transform t, Vector3 destination)// Do not use frame as a linear interpolation!
        {
            MoveInProgress = true;

            const float time = 1.3f;
            const float rate = 1.0f / time;
            float i = 0f;
            while (i < 1f)
            {
                i += Time.deltaTime * rate;
                // Vector3.Lerp clamps its factor to 1, so the last frame lands exactly on
                // destination.
                t.localPosition = Vector3.Lerp(t.localPosition, destination, i);
                yield return null;  // Wait one frame
            }

            MoveInProgress = false;
        }

        /// <summary>
        /// Throws if no pack has been selected yet.
        /// </summary>
        public string selectedStoryPackLocName()
        {
            return GetStoryPackItemAtIndex(m_LastOpenedStoryPackIndex).m_LocName;
        }

        /// <summary>
        /// Called at startup and whenever the scroll page changes. It records the page in
        /// m_LastOpenedStoryPackIndex and FE_Model, updates the desk arrows, and refreshes the desk
        /// text with the pack's localized name and level.
        /// </summary>
        public void selectStory(int page)
        {
            if (m_LastOpenedStoryPackIndex == page)
            { // selectStory is also called from m_ScrollSnapScript.ChangePageAction
                return;
            }
            m_LastOpenedStoryPackIndex = page;
            // Page 0 turns off the right arrow. With three covers, page 2 turns off the left
            // arrow, and page 1 keeps both.
            if (page == 0)
            {
                m_StaticDeskUI.GetComponent<FE_DeskUI>().setRightArrow(false);
            }
            else
            {
                m_StaticDeskUI.GetComponent<FE_DeskUI>().setRightArrow(true);
            }

            if (page == (m_ScrollContent.childCount - 1))
            {
                m_StaticDeskUI.GetComponent<FE_DeskUI>().setLeftArrow(false);
            }
            else
            {
                m_StaticDeskUI.GetComponent<FE_DeskUI>().setLeftArrow(true);
            }

            // These FE_Model statics carry the chosen pack, scene and loading images over to the
            // loading and game scenes.
            FE_Model.m_SelectedStoryPackScrollSnapIndex = page;
            StoryPackItem storyPackItem = GetStoryPackItemAtIndex(page);
            FE_Model.m_SelectedStoryPack = m_StoryPackOrder[page];
            FE_Model.m_SelectedStoryGameScene = storyPackItem.m_GameScene;
            FE_Model.m_BackgroundImage = storyPackItem.m_LoadingScreenBackground;

            FE_Model.m_ForegroundImage = storyPackItem.m_Cover_1;

            // Throws KeyNotFoundException if Awake never added this locName.
            int playerLevel = thePlayer.storyPackProgress[storyPackItem.m_LocName];

            // The localized name arrives through an observable that ends when the desk UI is
            // destroyed, so the desk text may update after this method returns.
            LocaleTable.GetInstance().Language(storyPackItem.m_LocName).TakeUntilDestroy(m_StaticDeskUI).Subscribe(t =>
            {
                m_StaticDeskUI.GetComponent<FE_DeskUI>().updateDeskUI(page, playerLevel, t);
            });
        }

        public void playSelectStoryScrollSound()
        {
            FE_FabricEventManager.Post("comicScroll");
        }

        /// <summary>
        /// Fading in activates the object first, then raises alpha over duration; fading out lowers
        /// alpha, then sets the active state. For example, 0.15 seconds into a 0.3-second fade-in
        /// the alpha is 0.5. It is driven by Time.time, so it follows Time.timeScale.
        /// </summary>
        IEnumerator FadeAndSetActive(FadeDirection dir, CanvasGroup cg, GameObject objectToModifyActive, bool activateState, float duration = 1.0f)
        {
            float starttime = Time.time;
            if (dir == FadeDirection.In)
            {
                objectToModifyActive.SetActive(activateState); // Think about it: If we want to fade in, we need this to be visible so you can SEE the fade in first...
                while (Time.time - starttime < duration)
                {
                    cg.alpha = ((Time.time - starttime) / duration);
                    yield return null;
                }
            }
            else
            {
                while (Time.time - starttime < duration)
                {
                    cg.alpha = 1.0f - ((Time.time - starttime) / duration);
                    yield return null;
                }
                objectToModifyActive.SetActive(activateState); // Think about it: If we want to fade out, we need this to be hidden so you won't SEE the fade out...
            }
        }

        /// <summary>
        /// Blends from the image's current color to toColor over duration seconds, timed by
        /// Time.time.
        /// </summary>
        IEnumerator LerpImageColor(Image image, Color toColor, float duration)
        {
            var starttime = Time.time;
            var startcolor = image.color;
            while (Time.time - starttime < duration)
            {
                var col = Color.Lerp(startcolor, toColor, (Time.time - starttime) / duration);
                image.color = col;
                yield return null;
            }
        }

        public void ShowSettings()
        {
            m_SettingsGO.GetComponent<FE_Settings>().ShowSettings();
        }

        /// <summary>
        /// Subscribed to FE_Settings.languageChanged in initUI; it passes the new country to the
        /// locale table.
        /// </summary>
        public void languageChanged(LanguageCodes.Country countryCode)
        {
            LocaleTable.GetInstance().SetLanguageCountry(countryCode);

            Debug.Log("Switch to new language: " + countryCode);
        }

        /// <summary>
        /// Clears the in-flight flag before showing the success alert.
        /// </summary>
        public void PurchaseSuccess()
        {
            m_ShowDialog = ShowDialog.None;

            showIAPSuccessAlert(LocaleTable.GetInstance().LanguageForced("id_paymodal_purchase_successful"), FE_Model.m_SelectedPayModalStoryPack);
        }

        /// <summary>
        /// Clears the in-flight flag, then shows the alert with a localized message and code chosen
        /// by failure reason; unlisted reasons use the generic one.
        /// </summary>
        public void PurchaseFailed(PurchaseFailureReason reason)
        {
            m_ShowDialog = ShowDialog.None;

            switch (reason)
            {
                case PurchaseFailureReason.ProductUnavailable: showIAPAlert(LocaleTable.GetInstance().LanguageForced("id_paymodal_product_not_available"), "PUR-004"); break;
                case PurchaseFailureReason.PurchasingUnavailable: showIAPAlert(LocaleTable.GetInstance().LanguageForced("id_paymodal_purchasing_not_available"), "PUR-003"); break;
                case PurchaseFailureReason.UserCancelled: showIAPAlert(LocaleTable.GetInstance().LanguageForced("id_paymodal_purchase_cancelled"), "PUR-002"); break;
                default: showIAPAlert(LocaleTable.GetInstance().LanguageForced("id_paymodal_unhandled_reason"), "PUR-001"); break;
            }
        }

        /// <summary>
        /// Desktop only: highlights the window at the new page index and deselects the others.
        /// </summary>
        public void PayModalSelectionPageChanged(int index)
        {
            if (Application.isMobilePlatform)
            {
                return;
            }

            var allModals = m_PayModal.GetComponent<HorizontalScrollSnap>().ChildObjects;
            for (int i = 0; i < allModals.Length; i++)
            {
                allModals[i].GetComponent<FE_PayModal>().makeSelectionActive(i == index);
            }

            Debug.LogFormat("PayModalSelectionPageChanged:{0}", index);
        }

        /// <summary>
        /// Refreshes only the first pay window whose IAP code matches FE_Model.m_SelectedStoryPack.
        /// It does nothing if m_PayModal is missing.
        /// </summary>
        public void updatePayModal()
        {
            if (m_PayModal)
            {
                var allModals = m_PayModal.GetComponent<HorizontalScrollSnap>().ChildObjects;
                for (int i = 0; i < allModals.Length; i++)
                {
                    string iapCode = GalriVo.DWU.StoryPackManager.GetIAPCodeForPack(FE_Model.m_SelectedStoryPack);
                    if (string.Compare(allModals[i].GetComponent<FE_PayModal>().m_IAPCode, iapCode) == 0)
                    {
                        allModals[i].GetComponent<FE_PayModal>().updateModal();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// After the fade-out, sets the modal to Downloaded and deactivates it; it does nothing if
        /// the modal is missing.
        /// </summary>
        public void hideDownloadModal()
        {
            if (m_DownloadModal)
            {
                GalriVo.DWU.UI.CanvasGroupUtil.Disappear(m_DownloadModal.GetComponent<CanvasGroup>())
                    .DoOnCompleted(() =>
                    {
                        FE_DownloadModal downloadModal = m_DownloadModal.GetComponent<FE_DownloadModal>();
                        downloadModal.SetState(FE_DownloadModal.State.Downloaded);
                        m_DownloadModal.gameObject.SetActive(false);
                    })
                    .Subscribe(); // dissolve effect
            }
        }

        /// <summary>
        /// Once the fade-in completes, sets the modal to Starting, gives the HTTP downloader the
        /// selected pack and its stored purchase receipt, and runs the download coroutine with
        /// progress reported to the modal. A download exception becomes an error alert and does not
        /// propagate.
        /// </summary>
        public void ShowDownloadModal()
        {
            GalriVo.DWU.UI.CanvasGroupUtil.Appear(m_DownloadModal.GetComponent<CanvasGroup>())
                .DoOnCompleted(() =>
                {
                    Debug.Log("current select story pack:" + m_StoryPackOrder[m_LastOpenedStoryPackIndex]);

                    FE_DownloadModal downloadModal = m_DownloadModal.GetComponent<FE_DownloadModal>();
                    downloadModal.SetState(FE_DownloadModal.State.Starting);

                    var dd = GalriVo.DWU.DLC.DLCDownloader.GetInstance(GalriVo.DWU.DLC.DLCDownloader.Type.Live);

                    var dlc = dd as GalriVo.DWU.DLC.DLCHttpPackDownloader;

                    if (dlc != null)
                    {
                        // set the download storypack
                        dlc.SetStoryPack(m_StoryPackOrder[m_LastOpenedStoryPackIndex]);

                        string iapCode = GalriVo.DWU.StoryPackManager.GetIAPCodeForPack(m_StoryPackOrder[m_LastOpenedStoryPackIndex]);
                        string receipt = GalriVo.DWU.Purchaser.Instance.GetPurchaseDLCReceipt(iapCode);
                        // The receipt stored for the pack's IAP code is what the downloader
                        // receives through SetStoryPackReceipt.
                        string pwd = receipt; 
                        dlc.SetStoryPackReceipt(pwd);
                    }
                    else
                    {
                        Debug.Log("~~~~~ ShowDownloadModal -- (dd == null)");
                    }

                    // Observable.FromCoroutine wraps the downloader coroutine, so CatchIgnore and
                    // Subscribe can handle its failure and completion.
                    Observable.FromCoroutine(() => dd.StartDownload((total, current, p) =>
                    {
                        downloadModal.UpdateProgress(total, current, p);
                    }, () =>
                    {
                        Debug.Log("Startdownload completed!");
                    }), false)
                        .CatchIgnore((Exception err) =>
                        {
                            Debug.Log("StartDownload -- exception -- err:" + err);
                            var title = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_download_modal_failed_title");
                            var message = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_download_modal_failed_body");
                            GalriVo.DWU.UI.Bootstrap.Instance.ShowAlert(title, message,
                                GalriVo.DWU.UI.Bootstrap.AlertType.Error);
                        })
                        .Subscribe(_ => {}, () =>
                        {
                            Debug.Log("Show download modal completed");
                        });    
                })
                .Subscribe();
        }

        /// <summary>
        /// Reads the download modal's current state directly from its component.
        /// </summary>
        public FE_DownloadModal.State GetDownloadStatus()
        {
            return m_DownloadModal.GetComponent<FE_DownloadModal>().m_CurrentState;
        }
    }
}
