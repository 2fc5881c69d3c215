/*
 * Creates a self-destroying two-button dialog from a prefab and reports its opening and closing
 * through hot subjects. The static Open instantiates the prefab, and that runs Awake at once.
 * Awake starts the pop-in tween and wires Button1 and Button2: a click plays a sound, runs
 * CloseDialog and then pushes 1 or 2 to afterClosed. Open then centres the instance, sets its
 * localized texts and parents it under the object named BootStrapCanvas. Subscribe to afterOpened
 * and afterClosed right after Open returns, because Subjects do not replay past events.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GalriVo.Utility;

namespace GalriVo.DWU {
    public class GameDialog : MonoBehaviour
    {
        protected IDisposable d1;
        protected IDisposable d2;
        protected IDisposable d3;
        protected IDisposable d4;
        protected Subject<Unit> openSubject;
        protected Subject<int> closeSubject;

        /// <summary>
        /// Texts are matched by the exact object name of each LocaleText child. Any other child
        /// keeps its prefab text. Because the parenting passes false for worldPositionStays, the
        /// zero local position and the one-tenth scale set here apply relative to the canvas.
        /// </summary>
        public static GameDialog Open(string title, string message, string button1,
        string button2)
        {
            var prefab = (GameObject) Resources.Load("Prefabs/UI/GameDialog");
            GameObject instance = GameObject.Instantiate(prefab);

            instance.transform.localScale = Vector3.one;
            var anchorPos = new Vector2(0.5f, 0.5f);
            instance.GetComponent<RectTransform>().anchorMin = anchorPos;
            instance.GetComponent<RectTransform>().anchorMax = anchorPos;
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = new Vector3(.1f, .1f, .1f);

            var texts = instance.GetComponentsInChildren<LocaleText>();
            foreach(LocaleText text in texts){
                if(text.gameObject.name == "Message"){
                    text.SetLocaleID(message);
                }
                if(text.gameObject.name == "Title"){
                    text.SetLocaleID(title);
                }
                if(text.gameObject.name == "ButtonText1"){
                    text.SetLocaleID(button1);
                }
                if(text.gameObject.name == "ButtonText2"){
                    text.SetLocaleID(button2);
                }
            }
            
            instance.transform.SetParent(GameObject.Find("BootStrapCanvas").transform, false);
            instance.GetComponent<CanvasGroup>().alpha = 0;

            return instance.GetComponent<GameDialog>();
        }

        /// <summary>
        /// Awake runs inside Instantiate, before Open sets alpha 0, so the open tween starts at
        /// once. Buttons are found by name among this dialog's own children.
        /// </summary>
        private void Awake()
        {
            openSubject = new Subject<Unit>();
            closeSubject = new Subject<int>();

            OpenDialog().Subscribe(_ => {
                openSubject.OnNext(Unit.Default);
            });

            // The true argument also searches inactive children. SelectMany starts a separate
            // CloseDialog for each click. closeSubject is fed only after that close animation
            // completes.
            Array.Find(gameObject.GetComponentsInChildren<Button>(true), b => b.name == "Button1")
                .OnClickAsObservable().Do(_ => SoundManager.GetInstance().Play("ui/feSelect"))
                .SelectMany(_ => CloseDialog())
                .Subscribe(_ => {
                    closeSubject.OnNext(1);
                });

            Array.Find(gameObject.GetComponentsInChildren<Button>(true), b => b.name == "Button2")
                .OnClickAsObservable().Do(_ => SoundManager.GetInstance().Play("ui/feBack"))
                .SelectMany(_ => CloseDialog())
                .Subscribe(_ => {
                    closeSubject.OnNext(2);
                });
        }

        // ダイアログの表示演出が終了したタイミングを通知
        public IObservable<Unit> afterOpened {
            get {
                return openSubject.AsObservable();
            }
            set {

            }
        }

        // ダイアログの終了演出が終了し　ボタンが選択されたタイミングを通知
        public IObservable<int> afterClosed {
            get {
                return closeSubject.AsObservable();
            }
            set {
            }
        }

        // ダイアログアニメーション
        protected IObservable<Unit> OpenDialog()
        {
            var scale = GetComponent<UITween>().DoScale(0.3f, 1.0f, 1.0f, iTween.EaseType.easeOutBack);
            var fade = GetComponent<UITween>().DoFade(0.3f, 1.0f, iTween.EaseType.easeInQuad);
            return Observable.WhenAll(scale, fade);//全部終わったら通知
        }

        /// <summary>
        /// Tweens the scale toward 0.1 and the alpha to 0, then destroys the whole dialog object,
        /// so each instance serves only one choice.
        /// </summary>
        protected IObservable<Unit> CloseDialog()
        {
            var scale = GetComponent<UITween>().DoScale(0.3f, 0.10f, 0.10f, iTween.EaseType.easeInBack);
            var fade = GetComponent<UITween>().DoFade(0.3f, 0.0f, iTween.EaseType.easeInQuad);

            return Observable.WhenAll(scale, fade)
                .Do(_ => {
                // Unity's Destroy takes effect at the end of the frame. The Subscribe that pushes
                // the button number therefore still runs after this.
                Destroy(gameObject);
            });
        }
    }

}
