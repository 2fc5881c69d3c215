/*
 * Shows an objective panel with a pack title, objective title, description and optional image. It
 * emits one Unit when the player presses either Next or Close. Open fills the texts, activates the
 * panel, pops it in through ShowFX and hides it after the first click; the two buttons differ only
 * in the sound they play. The image is set separately: GetObjectiveImage loads a sprite by
 * resource name, and SetImage shows it or hides the image slot for null. OnEnable and OnDisable
 * keep the back button disabled while the panel is visible.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GalriVo.Utility;

namespace GalriVo.DWU {
    public class ObjectiveDialog : MonoBehaviour {
        [SerializeField] private Button NextButton;
        [SerializeField] private Text PackTitle;
        [SerializeField] private Text ObjectiveTitle;
        [SerializeField] private Image ObjectImage;
        [SerializeField] private Text Description;
        [SerializeField] private Button CloseButton;

        /// <summary>
        /// All three texts always go through the locale lookup. Open never touches the image, so
        /// the panel shows whatever the last SetImage call left. Nothing runs until the result is
        /// subscribed to, and FirstOrDefault ends it after the first click on either button.
        /// </summary>
        public IObservable<Unit> Open(string packTitle,string objTitle, string objMessage) {
            var modalClosed = Observable.ReturnUnit()
                .Do(_ => {
                    PackTitle.text = LocaleTable.GetInstance().LanguageForced(packTitle);
                    ObjectiveTitle.text = LocaleTable.GetInstance().LanguageForced(objTitle);
                    Description.text = LocaleTable.GetInstance().LanguageForced(objMessage);
                    transform.gameObject.SetActive(true);
                    SoundManager.GetInstance().Play("ui/fePanelOpen");
                })
                .SelectMany(_ => ShowFX())
                .SelectMany(_ => Observable.Merge(NextButton.OnClickAsObservable().Do(__ => SoundManager.GetInstance().Play("ui/feSelect")),
                    CloseButton.OnClickAsObservable().Do(__ => SoundManager.GetInstance().Play("ui/fePanelClosed"))))
                .FirstOrDefault()
                .Do(_ => {transform.gameObject.SetActive(false);})
                .AsUnitObservable();
            return modalClosed;
        }
        
        // Use this for initialization
        void Start(){

        }
        
        // Update is called once per frame
        void Update(){

        }

        private void OnEnable()
        {
            BackButton.Instance.EnableBackButton(false);
        }

        private void OnDisable()
        {
            BackButton.Instance.EnableBackButton(true);
        }

        /// <summary>
        /// Runs at subscription time: it adds any missing UITween and CanvasGroup, starts from
        /// alpha 0 and zero scale, and emits once both tweens complete.
        /// </summary>
        protected IObservable<Unit> ShowFX()
        {
            return Observable.Defer(() => {
                    if (GetComponent<UITween>() == null)
                    {
                        gameObject.AddComponent<UITween>();
                    }
                    if (GetComponent<CanvasGroup>() == null)
                    {
                        gameObject.AddComponent<CanvasGroup>();
                    }
                    GetComponent<CanvasGroup>().alpha = 0;
                    gameObject.transform.localScale = Vector3.zero;
                    return Observable.ReturnUnit();
                })
                .SelectMany(_ => 
                    Observable.WhenAll(
                        GetComponent<UITween>().DoFade(0.3f, 1, iTween.EaseType.easeInQuad),
                        GetComponent<UITween>().DoScale(0.3f, 1, 1, iTween.EaseType.easeOutBack)
                    )
                );
        }

        public void SetImage(Sprite img){
            if(img == null){
                ObjectImage.gameObject.SetActive(false);
            }else{
                ObjectImage.gameObject.SetActive(true);
                ObjectImage.sprite = img;
            }
        }

        /// <summary>
        /// Returns null for a null or empty name, and also whenever Resources.Load finds no sprite.
        /// Passing that null to SetImage hides the image slot.
        /// </summary>
        public static Sprite GetObjectiveImage(string resourceName)
        {
            Sprite img = null;
            if (!string.IsNullOrEmpty (resourceName)) {
                img = Resources.Load<Sprite> (resourceName);
            }

            return img;
        }
    }
}
