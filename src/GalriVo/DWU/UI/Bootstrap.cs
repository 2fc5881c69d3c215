/*
 * Serves as one scene-wide entry point for three shared overlay widgets: a loading overlay, one
 * alert dialog and a toast. Awake stores the first instance in Instance and hooks Unity's log
 * callback, so any logged exception opens the alert with its stack trace. The Show alert methods
 * all reuse the same m_alert. Each one fills in its labels and callbacks, activates it, fades it
 * in through CanvasGroupUtil.Appear and posts an open event picked by AlertType, so a new call
 * replaces whatever the dialog is showing. The two conflict methods describe a local and a cloud
 * save in a localized message and pass the chosen one to a callback.
 */
using FrontEnd.DWU;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UniRx;



namespace GalriVo.DWU.UI
{
    public class Bootstrap : MonoBehaviour
    {
        /// <summary>
        /// AlertType only selects which open event PlayShowEvent posts; the dialog looks the same
        /// for all four values.
        /// </summary>
        public enum AlertType {Default, Warning, Error, Exception}
        
        /// <summary>
        /// Set once in Awake by the first Bootstrap to wake; later instances leave it pointing at
        /// the first.
        /// </summary>
        public static Bootstrap Instance {get; private set;}

        [SerializeField]
        LoadingOverlay m_loading;
        [SerializeField]
        FE_AlertDialog  m_alert;
        [SerializeField]
        Toast m_toast;

        /// <summary>
        /// Only the first instance subscribes to Application.logMessageReceived, so a second
        /// Bootstrap neither replaces Instance nor opens a second exception dialog.
        /// </summary>
        void Awake ()
        {
            if (Instance == null)
            {
                Instance = this;
                Application.logMessageReceived += HandleException;
            }
        }

        void HandleException (string message, string stackTrace, LogType type)
        {
            // Only LogType.Exception opens the dialog; errors, warnings and asserts logged through
            // Debug pass by without one.
            if (type == LogType.Exception)
            {
                ShowException (message, stackTrace);
            }
        }

        void Start ()
        {            
        }

        public void ShowMiniLoadingOverlay (bool visible)
        {
            // LoadingOverlay binds its GameObject to this property only after its GIF reports
            // ready; a value set earlier is kept and applied when that binding is made.
            m_loading.Visible.Value = visible;
        }

        public void ShowAlert (string title, string message, AlertType type, System.Action onConfirm = null)
        {
            m_alert.setupSingleButton (
                title,
                message,
                ()=>{
                    // The confirm button hides the dialog at once instead of fading it, and does
                    // so before onConfirm runs, so an alert opened from onConfirm stays visible.
                    m_alert.gameObject.SetActive (false);
                    if (onConfirm != null)
                    {
                        onConfirm ();    
                    }
                    
                },
                string.Empty
            );
            m_alert.gameObject.SetActive (true);
            CanvasGroupUtil.Appear (m_alert.GetComponent<CanvasGroup>());

            PlayShowEvent(type);            
        }

        /// <summary>
        /// With no buttons the dialog stays up until DismissAlert or another alert call changes it.
        /// </summary>
        public void ShowAlertNoButtons (string title, string message, AlertType type)
        {
            m_alert.setupNoButton (
                title,
                message,
                string.Empty
            );
            m_alert.gameObject.SetActive (true);
            CanvasGroupUtil.Appear (m_alert.GetComponent<CanvasGroup>());

            PlayShowEvent(type);            
        }

        public void ShowAlertWithCancel(string title, string message, AlertType type, System.Action<bool> onConfirm = null)
        {
            m_alert.setup (
                title,
                message,
                ()=>{
                    // Both buttons fade the dialog out with Disappear, which deactivates it when
                    // the 0.1 second fade ends; the first callback given to setup passes true and
                    // the second passes false.
                    CanvasGroupUtil.Disappear(m_alert.GetComponent<CanvasGroup>());
                    if ( onConfirm!=null)
                    {
                        onConfirm(true);
                    }
                    
                },
                ()=>{
                    CanvasGroupUtil.Disappear(m_alert.GetComponent<CanvasGroup>());
                    if ( onConfirm!=null)
                    {
                        onConfirm(false);
                    }
                }
            );
            m_alert.gameObject.SetActive (true);
            CanvasGroupUtil.Appear (m_alert.GetComponent<CanvasGroup>());

            PlayShowEvent(type);            
        }

        public void ShowAlertWithButtonsAB(string title, string message, AlertType type, string buttonAText, string buttonBText, Action actionA, Action actionB)
        {
            // actionA belongs to the button labelled buttonAText and actionB to buttonBText; a
            // null action makes its button only fade the dialog out.
            m_alert.setupButtonAB(title, message, buttonAText, buttonBText, 
            ()=>{
                    CanvasGroupUtil.Disappear(m_alert.GetComponent<CanvasGroup>());
                    if ( actionA!=null)
                    {
                        actionA();
                    }
                    
                },
                ()=>{
                    CanvasGroupUtil.Disappear(m_alert.GetComponent<CanvasGroup>());
                    if ( actionB!=null)
                    {
                        actionB();
                    }
                },
                string.Empty
            );
            m_alert.gameObject.SetActive (true);
            CanvasGroupUtil.Appear (m_alert.GetComponent<CanvasGroup>());

            PlayShowEvent(type);  
        }

        public void ShowException (string message, string stackTrace)
        {
            // Message and stack trace are joined by a newline, so "Boom" and "at X.Y()" become
            // "Boom\nat X.Y()". The close button hides the dialog without a fade and runs no
            // callback.
            m_alert.setupSingleButton (
                "EXCEPTION THROWN",
                string.Format("{0}\n{1}", message, stackTrace),
                ()=>{
                    m_alert.gameObject.SetActive (false);
                },
                string.Empty
            );
            m_alert.gameObject.SetActive (true);
            CanvasGroupUtil.Appear (m_alert.GetComponent<CanvasGroup>());

            PlayShowEvent(AlertType.Exception);
        }

        public void DismissAlert()
        {
            // The activeSelf check skips the fade when nothing is shown; Disappear deactivates the
            // dialog itself when the fade ends.
            if (m_alert!=null && m_alert.gameObject.activeSelf)
            {                
                CanvasGroupUtil.Disappear (m_alert.GetComponent<CanvasGroup>());
            }
        }

        private void PlayShowEvent(AlertType type)
        {
            // Default, and any value outside the named cases, falls through to alertOpenDefault.
            switch (type)
            {
                case AlertType.Error: FE_FabricEventManager.Post("alertOpenError"); break;
                case AlertType.Exception: FE_FabricEventManager.Post("alertOpenException"); break;
                case AlertType.Warning: FE_FabricEventManager.Post("alertOpenWarning"); break;
                default: FE_FabricEventManager.Post("alertOpenDefault"); break;
            }
        }

        public void ShowToast (string message)
        {
            // Queued with the toast's default 1 second hold; it appears at once only if no other
            // toast is queued.
            Debug.Log("TOASTING:" + message);
            m_toast.SaySomething (message);
        }

        public IObservable<Unit> RxShowToast(string message, float time)
        {
            // The returned stream adds the message to the queue on each subscription and emits
            // once after that toast has slid away; a message dropped by StopToast never emits.
            return m_toast.RxSaySomething(message, time);
        }

        public void StopToast()
        {
            m_toast.Stop();
        }

        public IObservable<Unit> RxPopupAlert(string title, string message, AlertType type)
        {
            // Return followed by Do defers the work. Nothing is shown until the stream is
            // subscribed, each subscription shows the alert again, and the single Unit arrives at
            // once without waiting for the dialog to close.
            return Observable.Return(Unit.Default)
            .Do(_=>
            {
                ShowAlertNoButtons(title, message, type);
            }).AsUnitObservable();
        }

        public IObservable<Unit> RxDismissAlert()
        {
            return Observable.Return(Unit.Default)
            .Do(_=>
            {
                DismissAlert();
            }).AsUnitObservable();
        }

        /// <summary>
        /// Builds one comma-separated summary over every defined pack. A cleared pack adds its
        /// localized name and the completed text. An uncleared pack with at least one cleared level
        /// adds its name and the level count formatted into CLOUD_CONFLICT_CHAPTERS_COMPLETED. Any
        /// other pack adds nothing. For pack A cleared, pack B with 3 levels and pack C untouched,
        /// the result is "A &lt;completed&gt;, B &lt;3 chapters&gt;"; with no progress it is empty.
        /// </summary>
        protected string GetSaveProgressMessage(SaveData save)
        {
            var packids = StoryPackManager.GetAllDefinedPackNames(); // get all packs
            var progress = string.Empty;
            // Find local progress
            for (int i = 0; i < packids.Length; i++)
            {
                var pack = StoryPackManager.GetPack(packids[i]);
                var packprogress = string.Empty;
                var packprogressdata = save.GetProgress(packids[i]);
                var localizedPackName = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced(pack.locName);
                if (save.IsPackCleared(packids[i]))
                {
                    // player has cleared this pack
                    packprogress += localizedPackName + " " + GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_PACK_COMPLETED");                    
                }
                else if (packprogressdata!=null && packprogressdata.clearLevels.Count>0)
                {
                    packprogress += localizedPackName + " " + string.Format(GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_CHAPTERS_COMPLETED"), packprogressdata.clearLevels.Count);
                }

                if (!string.IsNullOrEmpty(packprogress))
                {
                    // The separator is added only after earlier text, so skipped packs leave no
                    // leading or doubled commas.
                    if (!string.IsNullOrEmpty(progress))
                    {
                        progress += ", ";
                    }
                    progress += packprogress;
                }
            }
            return progress;
        }

        public void MakeRandomToast()
        {
            // Time.frameCount makes consecutive test toasts distinguishable.
            m_toast.SaySomething("this is a random toast! " + Time.frameCount);
        }

        public void ResolveSaveConflict(SaveData saveA, SaveData saveB, System.Action<SaveData> onResolveWithChosen)
        {
            // The callback is checked before any dialog work; ResolveLoadConflict instead accepts
            // null.
            if (onResolveWithChosen == null) throw new NullReferenceException();

            var message = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_SAVE_MESSAGE");
            // The localized template takes four arguments: {0} and {1} are the first save's time
            // and progress, and {2} and {3} are the second save's. LastModifiedTick is read as
            // DateTime ticks and formatted in the current culture.
            message = string.Format(message, 
                new DateTime(saveA.LastModifiedTick).ToString(), 
                GetSaveProgressMessage(saveA),
                new DateTime(saveB.LastModifiedTick).ToString(),
                GetSaveProgressMessage(saveB));

            // The A button resolves with saveA and the B button with saveB. Unlike the Show
            // methods, this method posts no open event.
            m_alert.setupButtonAB (
                GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_SAVE_TITLE"),
                message,
                GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_SAVE_LOCAL_BUTTON"),
                GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_SAVE_CLOUD_BUTTON"),
                ()=>{
                    CanvasGroupUtil.Disappear(m_alert.GetComponent<CanvasGroup>());
                    Debug.Log("local save chosen");
                    onResolveWithChosen(saveA);                    
                },
                ()=>{
                    CanvasGroupUtil.Disappear(m_alert.GetComponent<CanvasGroup>());
                    onResolveWithChosen(saveB);                   
                    Debug.Log("cloud save chosen");                    
                },
                string.Empty);
            m_alert.gameObject.SetActive(true);
            CanvasGroupUtil.Appear (m_alert.GetComponent<CanvasGroup>());            
        }

        public void ResolveLoadConflict(SaveData saveA, SaveData saveB, System.Action<SaveData> onResolveWithChosen)
        {
            // Same layout as ResolveSaveConflict but with the load strings; with a null callback
            // the buttons only close the dialog.
            var message = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_LOAD_MESSAGE");
            message = string.Format(message, 
                new DateTime(saveA.LastModifiedTick).ToString(), 
                GetSaveProgressMessage(saveA),
                new DateTime(saveB.LastModifiedTick).ToString(),
                GetSaveProgressMessage(saveB));

            m_alert.setupButtonAB (
                GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_LOAD_TITLE"),
                message,
                GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_LOAD_LOCAL_BUTTON"),
                GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("CLOUD_CONFLICT_LOAD_CLOUD_BUTTON"),
                ()=>{
                    CanvasGroupUtil.Disappear(m_alert.GetComponent<CanvasGroup>());
                    Debug.Log("load local chosen");
                    if (onResolveWithChosen!=null)
                    {
                        onResolveWithChosen(saveA);
                    }
                    
                },
                ()=>{
                    CanvasGroupUtil.Disappear(m_alert.GetComponent<CanvasGroup>());
                    Debug.Log("load cloud chosen");
                    if (onResolveWithChosen!=null)
                    {
                        onResolveWithChosen(saveB);
                    }
                    
                },
                string.Empty);
            m_alert.gameObject.SetActive(true);
            CanvasGroupUtil.Appear (m_alert.GetComponent<CanvasGroup>());
        }
        
    }
}
