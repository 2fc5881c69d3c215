/*
 * Shows a victory panel with a localized title, a localized message and an optional side image,
 * and animates it in. It completes on the first confirm click, hiding itself, and the global back
 * button stays off while it is visible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace GalriVo.DWU
{
	/// <summary>
	/// Victory dialog.
	/// </summary>
	public class VictoryDialog : MonoBehaviour
	{
		[SerializeField]
		private Button ButtonConfirm;

		[SerializeField]
		private Text Title;

		[SerializeField]
		private Text Message;

		[SerializeField]
		private Image SideImage;

		// Use this for initialization
		void Start () 
		{
		
		}
		
		// Update is called once per frame
		void Update () 
		{
		
		}

		void OnEnable()
		{
			BackButton.Instance.EnableBackButton(false);
		}

		void OnDisable()
		{
			BackButton.Instance.EnableBackButton(true);

		}

		public void SetTitle(string t)
		{
			// The displayed title is the locale table's result for t, not t itself.
			Title.text = Utility.LocaleTable.GetInstance().LanguageForced(t);
		}

		public void SetMessage(string t)
		{
			Message.text = Utility.LocaleTable.GetInstance().LanguageForced(t);
		}

		public IObservable<Unit> Open(string title, string message, string imagePath = null)
		{
			return Observable.ReturnUnit()
				.Do(_ => 
				{
					// When no sprite loads from the path, the side image is hidden.
					Sprite sprite = Resources.Load<Sprite>(imagePath);
					SideImage.gameObject.SetActive(sprite != null);
					SideImage.sprite = sprite;
					SetTitle(title);
					SetMessage(message);
					transform.gameObject.SetActive(true);
					SoundManager.GetInstance().Play("ui/fePanelOpen");
				})
				.SelectMany(_ => ShowFX())
				.SelectMany(_ => ButtonConfirm.OnClickAsObservable())
				.FirstOrDefault()
				.Do(_ => 
				{
					// This runs after the first confirm click only, and later clicks do nothing
					// because the sequence has already completed.
					transform.gameObject.SetActive(false);
				})
				.AsUnitObservable()
			;
		}

		protected IObservable<Unit> ShowFX()
		{
			// Missing components are added at subscription time, and the panel is reset to
			// invisible at zero scale. Fade and scale tweens then run together, and the sequence
			// continues once both finish.
			return Observable.Defer(()=>
				{
					if(!this.GetComponent<UITween>())
					{
						this.gameObject.AddComponent<UITween>();
					}
					if(!this.GetComponent<CanvasGroup>())
					{
						this.gameObject.AddComponent<CanvasGroup>();
					}
					this.GetComponent<CanvasGroup>().alpha = 0f;
					this.gameObject.transform.localScale = Vector3.zero;
					return Observable.ReturnUnit();
				})
				.SelectMany (_ => 
					Observable.WhenAll(
						this.GetComponent<UITween> ().DoFade (0.3f, 1f, iTween.EaseType.easeInQuad), 
						this.GetComponent<UITween> ().DoScale (0.3f, 1f, 1f, iTween.EaseType.easeOutBack)
					)
			);
			
		}
	}
}
