/*
 * Shows the defeat dialog and reports which of three buttons was pressed as an int: 1 for quit, 2
 * for retry, 3 for skip. Open optionally loads a side image from Resources, fills the title and
 * message through SetTitle and SetMessage, pops the panel in with ShowFX, and completes after the
 * first click, hiding the panel. OnEnable and OnDisable disable the back button while the dialog
 * is shown.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GalriVo.Utility;

namespace GalriVo.DWU {
    public class DefeatedDialog : MonoBehaviour {
    	[SerializeField] private Button m_QuitButton;
    	[SerializeField] private Button m_RetryButton;
    	[SerializeField] private Button m_SkipButton;
    	[SerializeField] private Text Title;
    	[SerializeField] private Text Message;
    	[SerializeField] private Image SideImage;

    	private Subject<int> closeSubject = new Subject<int>(); 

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
        /// The text is always passed through the locale lookup. Open calls this, and because it is
        /// public it can also change the title while the dialog is open.
        /// </summary>
        public void SetTitle(string textID){
            Title.text = LocaleTable.GetInstance().LanguageForced(textID);
        }

        public void SetMessage(string textID){
            Message.text = LocaleTable.GetInstance().LanguageForced(textID);
        }

        /// <summary>
        /// The side image is hidden when imagePath is null or empty, or when the load returns null.
        /// In that case a wrong path just drops the picture. The skip button is shown only when
        /// withSkip is true, so code 3 can only come from a click when skip was requested. Only the
        /// first click counts.
        /// </summary>
        public IObservable<int> Open(string titleID, string messageID, bool withSkip, string imagePath = null) {
            return Observable.ReturnUnit()
                .Do(_ => {
                    var sprite = string.IsNullOrEmpty(imagePath) ? null : Resources.Load<Sprite>(imagePath);
                    SideImage.gameObject.SetActive(sprite != null);
                    SideImage.sprite = sprite;
                    SetTitle(titleID);
                    SetMessage(messageID);
                    transform.gameObject.SetActive(true);
                    m_SkipButton.gameObject.SetActive(withSkip);
                    SoundManager.GetInstance().Play("ui/fePanelOpen");
                })
                .SelectMany(_ => ShowFX())
                .SelectMany(_ => 
                    Observable.Merge(m_QuitButton.OnClickAsObservable().Do(__ => SoundManager.GetInstance().Play("ui/feSelect")).Select(__ => 1), 
                        m_RetryButton.OnClickAsObservable().Do(__ => SoundManager.GetInstance().Play("ui/feSelect")).Select(__ => 2),
                        m_SkipButton.OnClickAsObservable().Do(__ => SoundManager.GetInstance().Play("ui/feSelect")).Select(__ => 3)
                    )
                )
                .FirstOrDefault()
                .Do(_ => {transform.gameObject.SetActive(false);});
        }

    	/// <summary>
    	/// Adds UITween and CanvasGroup on demand at subscription time. It resets alpha and scale
    	/// to zero and emits once both tweens finish.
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
    }
}
