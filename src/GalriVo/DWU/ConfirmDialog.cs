/*
 * Shows a one-button notice dialog and emits a single Unit once OK is clicked, then hides itself.
 * The flow is the same as the two-button dialog: fill the texts, activate, pop in through ShowFX,
 * wait for the click. While the panel is active, OnEnable and OnDisable keep the back button
 * disabled.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GalriVo.Utility;

namespace GalriVo.DWU {
    public class ConfirmDialog : MonoBehaviour {
    	[SerializeField] private Button m_OkButton;
    	[SerializeField] private Text Title;
    	[SerializeField] private Text Message;
    	[SerializeField] private Image SideImage;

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
        /// Title and message always go through the locale lookup, with no check that the key
        /// exists. A null or empty title hides the title object. Nothing happens until the result
        /// is subscribed to, and FirstOrDefault ends it after the first OK click.
        /// </summary>
        public IObservable<Unit> Open(string title, string message) {
            return Observable.ReturnUnit()
                .Do(_ => {
                    if(string.IsNullOrEmpty(title)){
                        Title.gameObject.SetActive(false);
                    }else{
                        Title.gameObject.SetActive(true);
                        Title.text = LocaleTable.GetInstance().LanguageForced(title);
                    }

                    Message.text = LocaleTable.GetInstance().LanguageForced(message);

                    transform.gameObject.SetActive(true);
                    SoundManager.GetInstance().Play("ui/fePanelOpen");
                })
                .SelectMany(_ => ShowFX())
                .SelectMany(_ => 
                    Observable.Merge(
                        m_OkButton.OnClickAsObservable().Do(__ => SoundManager.GetInstance().Play("ui/feSelect"))
                    )
                )
                .FirstOrDefault()
                .Do(_ => {transform.gameObject.SetActive(false);});
        }

    	/// <summary>
    	/// Runs at subscription time: it adds UITween and CanvasGroup if they are missing, resets
    	/// alpha and scale to zero, and emits once both the fade and the scale tweens end.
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
