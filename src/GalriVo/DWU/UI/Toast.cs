/*
 * Shows short messages one at a time in a panel that slides up from one panel height below its
 * resting position, holds for the message's time, then slides back down. Messages wait in
 * m_MessageQueue. The head entry is the one on screen and stays queued until its slide-down
 * finishes. It is then removed and its subject, if any, is signalled, and the next message starts
 * or the panel is deactivated. Start links queue additions so that only a message added to an
 * empty queue starts the cycle directly. Stop cancels the running animation, drops all queued
 * messages and hides the panel.
 */
using System;
using ValvaRel;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU.UI
{
    public class Toast : MonoBehaviour
    {
        [SerializeField]
        Text m_Text;

        public class ToastMessage
        {
            /// <summary>
            /// Set only by RxSaySomething; entries from SaySomething leave it null.
            /// </summary>
            public Subject<Unit> observer;
            public string message = string.Empty;
            /// <summary>
            /// Seconds the panel holds fully raised before sliding down.
            /// </summary>
            public float time = 1f;
        }

        static Toast _instance;
        public static Toast Instance { get { return _instance; } private set {_instance = value;}}

        ReactiveCollection<ToastMessage> m_MessageQueue = new ReactiveCollection<ToastMessage>();
        /// <summary>
        /// The running show sequence; disposing it cancels everything left in it, including the
        /// slide-down that advances the queue.
        /// </summary>
        IDisposable m_lastAnim = null;
        void OnEnable ()
        {
            // Instance points at the first Toast to be enabled; later ones do not replace it.
            if (_instance == null)
            {
                _instance = this;
            }
        }
        void Start ()
        {
            m_MessageQueue.ObserveAdd().Subscribe(x =>{
                // Count is 1 only when the queue was empty before this add. Otherwise a message is
                // already showing, and its slide-down completion reaches this one.
                if (m_MessageQueue.Count == 1)
                {
                    SayNext();
                }
            });

            // Starting inactive works because Observable.EveryUpdate runs on the UniRx main-thread
            // dispatcher, and PopUp reactivates the panel on its first frame.
            gameObject.SetActive(false);
        }

        

        public void SaySomething(string message, float time = 1f)
        {
            var newmessage = new ToastMessage();
            newmessage.message = message;
            newmessage.time = time;
            m_MessageQueue.Add(newmessage);
        }

        public IObservable<Unit> RxSaySomething(string message, float time = 1f)
        {   
            // The message is queued on subscription, once per subscription; the stream emits one
            // Unit and completes after that message has slid away.
            return Observable.Return(Unit.Default).SelectMany(_=>{
                var newmessage = new ToastMessage();
                newmessage.message = message;
                newmessage.time = time;
                newmessage.observer = new Subject<Unit>();
                m_MessageQueue.Add(newmessage);                
                return newmessage.observer.AsObservable();
            });
            
        }

        void SayNext()
        {
            if (m_lastAnim != null)
            {
                m_lastAnim.Dispose();
            }
            var current = m_MessageQueue [0];
            m_Text.text = m_MessageQueue [0].message;
            // Last waits for the slide-up to finish, so the hold of current.time seconds starts
            // with the panel fully raised.
            m_lastAnim = Observable.Return(Unit.Default)
                .SelectMany(_=>PopUp().Last())
                .Delay(TimeSpan.FromSeconds(current.time))
                .SelectMany(_=> PopDown())
                .Subscribe();
        }

        public void Stop()
        {
            if (m_lastAnim!=null)
            {
                m_lastAnim.Dispose();
                m_lastAnim = null;
            }
            m_MessageQueue.Clear();
            this.gameObject.SetActive(false);
        }

        IObservable<float> PopUp()
        {
            var start = -1f;
            // Starting at minus the panel height puts it just out of view below; for a panel 100
            // units high, y moves from -100 to 0 over 0.35 s.
            var starty = - GetComponent<RectTransform>().rect.height;
            var endy = 0;
            var duration = .35f;
            return Observable.EveryUpdate().Select(_=>{
                if (start < 0)
                {
                    start = Time.time;
                }
                gameObject.SetActive(true);
                return (Time.time - start) / duration;
            })
            .TakeWhile(t => t < 1f)
            .Do(t =>
            {
                var newy = Tweening.EaseInOutCubic(starty, endy, t);
                transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(transform.GetComponent<RectTransform>().anchoredPosition.x, newy);
            })
            .DoOnCompleted(()=>{
                transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(transform.GetComponent<RectTransform>().anchoredPosition.x, endy);
            });
        }

        IObservable<float> PopDown()
        {
            var start = -1f;
            var duration = .35f;
            var starty = 0; 
            var endy = - GetComponent<RectTransform>().rect.height;
            return Observable.EveryUpdate().Select(_=>{
                if (start < 0)
                {
                    start = Time.time;
                }                
                return (Time.time - start) / duration;
            })
            .TakeWhile(t => t < 1f)
            .Do(t =>
            {
                var newy = Tweening.EaseInOutCubic(starty, endy, t);
                transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(transform.GetComponent<RectTransform>().anchoredPosition.x, newy);
            })
            .DoOnCompleted(()=>{
                transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(transform.GetComponent<RectTransform>().anchoredPosition.x, endy);
                // Signals the finished head's subscriber before removing it, so the next message's
                // subject is not fired early.
                if (m_MessageQueue.Count > 0)
                {
                    if (m_MessageQueue[0].observer != null) {
                        m_MessageQueue[0].observer.OnNext(Unit.Default);
                        m_MessageQueue[0].observer.OnCompleted();
                        m_MessageQueue[0].observer.Dispose();
                        m_MessageQueue[0].observer = null;
                    }
                    m_MessageQueue.RemoveAt(0);
                }
                if (m_MessageQueue.Count > 0)
                {
                    SayNext();
                }
                else
                {
                    gameObject.SetActive(false);
                }

            });
        }

        /// <summary>
        /// Emits elapsed seconds, each delayed by one second, until more than a second has passed
        /// or a second message is waiting.
        /// </summary>
        IObservable<float> WaitForNext()
        {
            var start = -1f;
            var mintime = 1f;
            return Observable.EveryUpdate().Delay(TimeSpan.FromSeconds(1f))
                .Select(_=>{
                if (start < 0)
                {
                    start = Time.time;
                }                
                return Time.time - start;
            })
            .TakeWhile(t => t <= mintime && m_MessageQueue.Count <= 1);            
        }
    }
    
        
}
