/*
 * Shows a modal two-button dialog and reports the player's choice as a bool through a cold
 * observable. Open fills the texts, activates the panel, runs ShowFX's pop-in and then waits for a
 * button click: true for confirm, false for cancel. Activating and hiding the panel fire OnEnable
 * and OnDisable, which keep the back button disabled while the dialog is visible.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GalriVo.Utility;

namespace GalriVo.DWU {
    public class ConfirmCancelDialog : MonoBehaviour {
    	[SerializeField] private Button m_ConfirmButton;
    	[SerializeField] private Button m_CancelButton;
    	[SerializeField] private Text Title;
    	[SerializeField] private Text Message;

        void Start(){
        }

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
        /// Nothing runs until the result is subscribed to. Title and message go through the locale
        /// lookup only when the table has the key, so plain text passes through unchanged; button
        /// labels are always looked up. A null or empty title hides the title object.
        /// </summary>
        public IObservable<bool> Open(string title, string message, string cancel, string confirm) {
            // FirstOrDefault keeps only the first click, so the sequence emits once, hides the
            // panel and completes.
            return Observable.ReturnUnit()
                .Do(_ => {
                    if(string.IsNullOrEmpty(title)){
                        Title.gameObject.SetActive(false);
                    }else{
                        Title.gameObject.SetActive(true);
                        if(LocaleTable.GetInstance().HasString(title)){
                            Title.text = LocaleTable.GetInstance().LanguageForced(title);
                        }else{
                            Title.text = title;
                        }
                    }
                    
                    if(LocaleTable.GetInstance().HasString(message)){
                        Message.text = LocaleTable.GetInstance().LanguageForced(message);
                    }else{
                        Message.text = message;
                    }
                    transform.gameObject.SetActive(true);
                    m_ConfirmButton.GetComponentInChildren<Text>().text = LocaleTable.GetInstance().LanguageForced(confirm);
                    m_CancelButton.GetComponentInChildren<Text>().text = LocaleTable.GetInstance().LanguageForced(cancel);
                    SoundManager.GetInstance().Play("ui/fePanelOpen");
                })
                .SelectMany(_ => ShowFX())
    			.SelectMany(_ => Observable.Merge(m_ConfirmButton.OnClickAsObservable().Do(__ => SoundManager.GetInstance().Play("ui/feSelect")).Select(__ => true),m_CancelButton.OnClickAsObservable().Do(__ => SoundManager.GetInstance().Play("ui/fePanelClosed")).Select(__ => false)))
    			.FirstOrDefault()
    			.Do(_ => {transform.gameObject.SetActive(false);});
    	}

    	/// <summary>
    	/// Defer moves the component checks and the reset to subscription time, so each open starts
    	/// from alpha 0 and zero scale. WhenAll emits once both tweens have finished.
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
