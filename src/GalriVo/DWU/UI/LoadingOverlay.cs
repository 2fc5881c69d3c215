/*
 * Shows a small loading panel whose visibility follows the Visible property. Awake hides the
 * TARDIS group, the text and the tab background, and fetches the localized label. The visibility
 * binding and a half-second ticker are created only after the GIF player reports ready. Each tick
 * while visible shows the panel, advances the dots and starts a stopped GIF; while hidden it
 * pauses a playing one. The back button is disabled while the overlay is enabled.
 */
using System;
using GalriVo.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using OldMoatGames;
namespace GalriVo.DWU.UI
{
    public class LoadingOverlay : MonoBehaviour
    {
        [SerializeField]
        Text m_Text;
        [SerializeField]
        Image m_Bg;

        [SerializeField]
        AnimatedGifPlayer m_Gif;

        [SerializeField]
        CanvasGroup m_TARDIS;

        [SerializeField]
        Image m_TabBG;

        [SerializeField]
        [Tooltip("Localization string to use.")]
        public string DesiredLoctext = "id_fe_loading_mini_overlay";
        string DesiredText = "Loading";
        /// <summary>
        /// Four entries with a tick every 0.5 s give one full dot cycle every 2 seconds.
        /// </summary>
        static readonly string[] ellipses = { "", " . ", " . .", " . . ." };
        public ReactiveProperty<bool> Visible = new ReactiveProperty<bool>();

        void OnEnable()
        {
            BackButton.Instance.EnableBackButton(false);
        }

        void OnDisable()
        {
            BackButton.Instance.EnableBackButton(true);
        }

        void Awake ()
        {
            setTardisVisible(false);
            if (!string.IsNullOrEmpty(DesiredLoctext))
            {
                LocaleTable.GetInstance().Language(DesiredLoctext).TakeUntilDestroy(m_Text).Subscribe(m =>{
                    // A result equal to the key means no translation was found, so the label is
                    // left blank instead of showing the key.
                    if (string.Compare(DesiredLoctext, m) == 0)
                    {
                        DesiredText = string.Empty;
                    }
                    else
                    {
                        DesiredText = m;
                    }
                    m_Text.text = DesiredText;
                });
            }
        }

        void Start ()
        {
            m_Gif.OnReady += this.onReadyAction;
        }

        void onReadyAction ()
        {
            // The current value is applied as soon as this subscribes, so a Visible value set
            // before the GIF was ready takes effect here.
            Visible.Subscribe (b => gameObject.SetActive (b)).AddTo (this);

            var index = 0;
            Observable.Interval (TimeSpan.FromSeconds (.5f))
                .Subscribe (_ => {
                    if (Visible.Value)
                    {
                        setTardisVisible(true);
                        m_Text.text = DesiredText + ellipses [index];
                        if (m_Gif != null && m_Gif.State == GifPlayerState.Stopped)
                        {
                            m_Gif.enabled = true;
                            m_Gif.Play();
                        }
                    }
                    else
                    {
                        if (m_Gif != null && m_Gif.State == GifPlayerState.Playing)
                        {
                            m_Gif.Pause();
                            m_Gif.enabled = false;
                        }
                    }
                    
                    // The index wraps from 3 back to 0.
                    index = (index + 1) % ellipses.Length;
                }).AddTo (this);
            // Unhooked after the first call, so the binding and ticker are set up only once.
            m_Gif.OnReady -= this.onReadyAction;
            
        }

        void setTardisVisible(bool visible)
        {
            m_TARDIS.alpha = visible ? 1f : 0f;
            m_Text.gameObject.SetActive(visible);
            m_TabBG.gameObject.SetActive(visible);
        }
    }
}
