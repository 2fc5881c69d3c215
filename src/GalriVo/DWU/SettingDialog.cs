/*
 * Shows a modal settings panel and turns the player's button choice into a game status. Open
 * builds an observable that does nothing until subscribed. It fills the localized texts and
 * animates the panel in. It then listens to four buttons at once, sending replay and quit through
 * a confirmation dialog and the disabled quit button through a notice. When a choice is accepted,
 * the panel hides and reports retry or exit; the global back button stays off while the panel is
 * active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace GalriVo.DWU
{
	public class SettingDialog : MonoBehaviour
	{
		[SerializeField]
		private Button QuitButton;
		[SerializeField]
		private Button QuitDisabledButton;
		[SerializeField]
		private Button ReplayButton;
		[SerializeField]
		private Text PackTitle;
		[SerializeField]
		private Text ObjectiveTitle;
		[SerializeField]
		private Image ObjectImage;
		[SerializeField]
		private Text Description;
		[SerializeField]
		private Button CloseButton;

		/// <summary>
		/// The sequence completes after the first accepted choice; each button press before that
		/// still plays its own sound.
		/// </summary>
		public IObservable<Unit> Open(string packTitle, string objTitle, string objMessage)
		{
			IObservable<Unit>result = Observable.ReturnUnit()
				.Do(_ => 
				{
					PackTitle.text = Utility.LocaleTable.GetInstance().LanguageForced(packTitle);
					ObjectiveTitle.text = Utility.LocaleTable.GetInstance().LanguageForced(objTitle);
					Description.text = Utility.LocaleTable.GetInstance().LanguageForced(objMessage);

					SoundManager.GetInstance().Play("ui/fePanelOpen");

					// Exactly one quit button is visible: the real one outside tutorial mode, the
					// disabled one inside it.
					QuitButton.gameObject.SetActive(!StageManager.GetInstance().IsTutorialMode());
					QuitDisabledButton.gameObject.SetActive(StageManager.GetInstance().IsTutorialMode());
					transform.gameObject.SetActive(true);
				})
				.SelectMany(_ => ShowFX())
				.SelectMany(_ => Observable.Merge(
					ReplayButton
						.OnClickAsObservable()
						.Do(__ => 
						{ 
							SoundManager.GetInstance().Play("ui/feSelect");
						})
						.Select(__ => 1),
					QuitButton
						.OnClickAsObservable()
						.Do(__ => 
						{ 
							SoundManager.GetInstance().Play("ui/feBack");
						})
						.Select(__ => 2),
					CloseButton
						.OnClickAsObservable()
						.Do(__ => 
						{ 
							SoundManager.GetInstance().Play("ui/fePanelClosed");
						})
						.Select(__ => 0),
					QuitDisabledButton
						.OnClickAsObservable()
						.Do(__ => 
						{ 
							SoundManager.GetInstance().Play("ui/feBack");
						})
						.Select(__ => 3)
					)
				)
				.SelectMany(v => 
				{
					// Codes are 0 close, 1 replay, 2 quit, 3 not accepted. A declined confirmation
					// maps to 3, so replay followed by cancel gives 3 and the panel keeps waiting
					// for the next click.
					if (v == 1)
					{
						// The panel hides while the other dialog is shown and reactivates once
						// that dialog answers.
						transform.gameObject.SetActive(false);
						return GameWorld.Find("DialogUI/ConfirmCancelDialog").GetComponent<ConfirmCancelDialog>().Open("REPLAY_BOARD_TITLE", "REPLAY_BOARD_MESSAGE", "SETTINGS_CANCEL_BUTTON", "SETTINGS_REPLAY_BUTTON")
							.Select(r => 
							{
								transform.gameObject.SetActive(true);
								return r ? v : 3;
							});
					}
					else if (v == 2)
					{
						transform.gameObject.SetActive(false);
						return GameWorld.Find("DialogUI/ConfirmCancelDialog").GetComponent<ConfirmCancelDialog>().Open("QUIT_GAME_TITLE", "QUIT_GAME_MESSAGE", "SETTINGS_CANCEL_BUTTON", "SETTINGS_QUIT_BUTTON")
							.Select(r => 
							{
								transform.gameObject.SetActive(true);
								return r ? v : 3;
							});
					}
					else if (v == 3)
					{
						transform.gameObject.SetActive(false);
						return GameWorld.Find("DialogUI/ConfirmDialog").GetComponent<ConfirmDialog>().Open(string.Empty, "TUTORIAL_NOT_COMPLETE_MESSAGE")
							.Select(__ => 
							{
								transform.gameObject.SetActive(true);
								return 3;
							});
					}

					// Close passes straight through; the filter below drops every 3, so only 0, 1
					// or 2 can end the sequence.
					return Observable.Return(v);

				})
				.Where(v => v < 3)
				.FirstOrDefault()
				.Do(_ => 
				{
					transform.gameObject.SetActive(false);
				})
				.Do(mode => 
				{
					// Close only hides the panel; retry and exit are sent after the panel has been
					// hidden.
					if (mode == 1)
					{
						DevGameplayMenu.GetInstance().SendGameStatus(GameStatus.GS_RETRY);
					}
					else if (mode == 2)
					{
						DevGameplayMenu.GetInstance().SendGameStatus(GameStatus.GS_EXIT);
					}
				})
				
				.AsUnitObservable()
			;

			return result;
		}
		// Use this for initialization
		void Start () 
		{
		
		}
		
		// Update is called once per frame
		void Update () 
		{
		
		}

		/// <summary>
		/// The back button goes off while visible and back on when hidden, which also happens each
		/// time the panel steps aside for a confirmation dialog.
		/// </summary>
		void OnEnable()
		{
			BackButton.Instance.EnableBackButton(false);
		}

		void OnDisable()
		{
			BackButton.Instance.EnableBackButton(true);

		}

		protected IObservable<Unit> ShowFX()
		{
			// Deferred so that missing tween and canvas group components are added at subscription
			// time. The panel starts invisible at zero scale, then fade and scale tweens run
			// together, and the sequence continues once both finish.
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

		public void SetImage(Sprite sprite)
		{
			// A null sprite hides the image rather than showing it empty.
			if(sprite == null)
			{
				ObjectImage.gameObject.SetActive(false);
			}
			else
			{
				ObjectImage.sprite = sprite;
				ObjectImage.gameObject.SetActive(true);	
			}
		}
	}
}
