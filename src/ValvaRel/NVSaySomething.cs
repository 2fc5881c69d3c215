/*
 * Runs one scripted dialog line as an observable that completes once the line has been shown and
 * any wait or tap has finished. NVSaySomething builds a list of steps, possibly including the
 * talker spotlight, a bubble pop-up, a character ticker, a timed wait, a tap prompt and bubble
 * hiding, and runs them one after another with Concat, so each step must complete before the next
 * starts. It picks one of three paths: plain dialog when there is no talker, the V1_1 global
 * speech bubble path, or the older path that can also use per-actor bubbles. Actors are located
 * under the canvas path "<root>/SDERoot/stage/actor", and talker stage names are matched against
 * the child object names there. NVScale is a separate command that tweens one stage object's scale
 * over a fixed duration.
 */
namespace ValvaRel
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    using UniRx;

    /// <summary>
    /// Both RxRun paths end with Concat().Last(), so subscribers see a single true after the whole
    /// line has played.
    /// </summary>
    public class NVSaySomething : NVBase, INVCommand
    {
        /// <summary>
        /// Selects between the older RxRun path and RxRunV1_1; V1_1 is taken only when a talker is
        /// also set.
        /// </summary>
        public enum Version
        {
            V1_0,
            V1_1
        }
        /// <summary>
        /// New instances default to this version through the initialiser on the version field.
        /// </summary>
        public static readonly NVSaySomething.Version CurrentVersion = NVSaySomething.Version.V1_1;

        [SerializeField]
        private bool useNewVersion;
        [SerializeField]
        private Version version = CurrentVersion;

        [SerializeField]
        public float delay = 300f;
        [SerializeField]
        public int NumChars = 10;
        [SerializeField]
        private string DisplayName;
        [SerializeField]
        private string toSay;
        [SerializeField]
        private int Wait;
        [SerializeField]
        private GameObject WhoIsTalking;
        [SerializeField]
        private AudioClip SoundAudioClip;
        [SerializeField]
        public string BubbleType;
        [SerializeField]
        private string BubbleSide;
        [SerializeField]
        private string BubbleLevel;
        [SerializeField]
        private GameObject WaitForTap;
        [SerializeField]
        private bool DoNotBringToFront;

        [SerializeField]
        private bool IsGlobalSpeechBubble = true;

        public enum SpeechRate
        {
            Normal = 0,
            Fast,
            Instant,
            Custom
        }
        [SerializeField]
        private SpeechRate speechRate = SpeechRate.Normal;

        public enum SpeechBubbleType
        {
            GlobalRegularSpeech = 0,
            LocalActorNormal = 100,
            LocalActorThought = 101,
            Custom = 1000
        }
        [SerializeField]
        private SpeechBubbleType speechBubbleType = SpeechBubbleType.GlobalRegularSpeech;

        [SerializeField]
        private bool keepAlive = false;

        /// <summary>
        /// Preset timings as (milliseconds per tick, characters per tick). Instant reveals 999999
        /// characters per tick with no delay, so any realistic line appears on the first reveal.
        /// </summary>
        private readonly Dictionary<SpeechRate, SpeechRateConfig> speechRateConfigurations = new Dictionary<SpeechRate, SpeechRateConfig>() {
            { SpeechRate.Normal, new SpeechRateConfig() { Delay = 5f, NumChars = 1} },
            { SpeechRate.Fast, new SpeechRateConfig() { Delay = 5f, NumChars = 3} },
            { SpeechRate.Instant, new SpeechRateConfig() { Delay = 0f, NumChars = 999999} }
        };
        private class SpeechRateConfig
        {
            public float Delay { get; set; }
            public int NumChars { get; set; }
        }

        /// <summary>
        /// Collects subscriptions handed over through MustDispose.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();

        // Support for Multiple Talkers in GSB
        [SerializeField]
        private List<GameObject> OtherGSBTalkers = new List<GameObject>();

        /// <summary>
        /// Identifies the command by its type plus the raw (unlocalised) text key.
        /// </summary>
        public string Name()
        {
            return "NVSaySomething:" + toSay;
        }

        /// <summary>
        /// Used by other commands to find this object on stage, as RxRun does with WhoIsTalking's
        /// StageName.
        /// </summary>
        public string StageName { get { return ActorName; } }

        /// <summary>
        /// Builds the steps eagerly, applying the spotlight, draw order, scale tweens and bubble
        /// activation at call time, but the returned observable only steps through the list when
        /// subscribed.
        /// </summary>
        public IObservable<bool> RxRun()
        {
            // V1_1 ignores IsGlobalSpeechBubble, BubbleType, BubbleSide, BubbleLevel and
            // SoundAudioClip; only the fields read in RxRunV1_1 matter there. A line with no
            // talker shows plain dialog in either version.
            if (version == Version.V1_1 && WhoIsTalking != null)
            {
                return RxRunV1_1();
            }

            // Plain dialog ignores every bubble, talker and speechRate setting.
            if (WhoIsTalking == null) //just show dialog
            {
                return RxRunGlobalText();
            }
            else
            {
                // The spotlight and scale tweens cover the main talker plus OtherGSBTalkers, while
                // BringToFront moves only the main talker.
                SpotlightOnTalker(GetAllTalkers());

                string stageName = WhoIsTalking.GetComponent<INVCommand>().StageName;
                if (!DoNotBringToFront)
                {
                    BringToFront(stageName);
                }
                ScaleTalkers(GetAllTalkers());

                //check for voice sound
                List<IObservable<bool>> _oList = new List<IObservable<bool>>();
                if (SoundAudioClip != null)
                {
                    var _play = Observable.Start(
                        delegate
                        {
                            NVRunner.Instance.audioSource.clip = SoundAudioClip;
                            NVRunner.Instance.audioSource.Play();
                        }
                        , Scheduler.MainThread);

                    _oList.Add(_play.Select(_ => true));
                }
                // The talker's own bubbles are hidden in both modes; with a local bubble,
                // SetActiveBubble turns the root back on.
                GameObject bubbleroot = GetBubblesRoot(WhoIsTalking.GetComponent<INVCommand>().StageName);
                HideAllBubbles(bubbleroot);

                var _tosay = NVRunner.Instance.GetLocString(toSay);
                GameObject gsb = GetGlobalSpeechBubbleRoot();
                float rate = delay;
                int chars = NumChars;
                // A preset overrides delay/NumChars. For example, Fast gives a 5 ms tick with 3
                // characters, while Custom, which is absent from the dictionary, keeps the
                // serialized values.
                SpeechRateConfig config;
                if (speechRateConfigurations.TryGetValue(speechRate, out config))
                {
                    rate = config.Delay;
                    chars = config.NumChars;
                }

                if (IsGlobalSpeechBubble)
                {
                    _oList.Add(RxRunGlobalSpeechBubblePopup());

                    _oList.Add(RxBuildGSBText(rate, chars, _tosay));
                }
                else
                {
                    // Activates the matching type/side/level bubble and clears its text before the
                    // pop-up fades it in from alpha 0.
                    Text _text = SetActiveBubble(bubbleroot, BubbleType, BubbleSide, BubbleLevel);
                    _text.text = string.Empty;

                    Image _image = _text.transform.parent.GetComponent<Image>();
                    _image.color = new Color(_image.color.r, _image.color.g, _image.color.b, 0);

                    _oList.Add(RxRunPopup(bubbleroot, _image, _text).Select(_ => true));

                    _oList.Add(RxRunTextTicker(rate, chars, _tosay, _text).Select(_ => true));
                }

                if (Wait > 0)
                {
                    _oList.Add(Observable.Timer(TimeSpan.FromMilliseconds(Wait)).Select(_ => true));
                }

                if (WaitForTap != null)
                {
                    _oList.Add(RxBuildWaitForTap(WaitForTap));
                }

                // Added last to the list; its action hides both the talker's bubble root and the
                // global speech bubble.
                var _done = Observable.Start(delegate { bubbleroot.SetActive(false); gsb.SetActive(false); }, Scheduler.MainThread)
                    .Select(_ => true);
                _oList.Add(_done);

                // Concat subscribes to each step only after the previous one completes. Last then
                // emits the final step's value once everything is done.
                return _oList.ToArray().Concat().Last();
            }
        }

        /// <summary>
        /// Only the GlobalRegularSpeech case adds steps; in that case the order is draw order,
        /// spotlight, scaling, bubble pop-up, ticker, wait, tap and finally the bubble's keepAlive
        /// state.
        /// </summary>
        public IObservable<bool> RxRunV1_1()
        {
            List<IObservable<bool>> _oList = new List<IObservable<bool>>();

            SpeechRateConfig config;
            // Unlike the older path, Custom falls back to the Normal preset here, so delay and
            // NumChars are not read.
            GetSpeechRateConfig(speechRate, out config);

            // Setting the active state to keepAlive hides the bubble unless this line should leave
            // it up.
            var _deactivateBubble = Observable.Start(
                () => { GetGlobalSpeechBubbleRoot().SetActive(keepAlive); }, Scheduler.MainThread)
                .Select(_ => true);

            switch (speechBubbleType)
            {
                case SpeechBubbleType.GlobalRegularSpeech:
                    if (!DoNotBringToFront)
                    {
                        BringToFront(WhoIsTalking.GetComponent<INVCommand>().StageName);
                    }
                    List<string> talkers = GetAllTalkers();
                    SpotlightOnTalker(talkers);
                    ScaleTalkers(talkers);
                    _oList.Add(RxRunGlobalSpeechBubblePopup());
                    _oList.Add(RxBuildGSBText(config.Delay, config.NumChars, NVRunner.Instance.GetLocString(toSay)));
                    // RxBuildWait and RxBuildWaitForTap return an immediate true when there is
                    // nothing to wait for, so they can be added unconditionally.
                    _oList.Add(RxBuildWait(Wait));
                    _oList.Add(RxBuildWaitForTap(WaitForTap));
                    _oList.Add(_deactivateBubble);
                    break;
            }

            return _oList.ToArray().Concat().Last();
        }

        /// <summary>
        /// Returns the preset for the rate, or the Normal preset for any rate missing from the
        /// dictionary (Custom).
        /// </summary>
        private void GetSpeechRateConfig(SpeechRate rate, out SpeechRateConfig config)
        {
            if (!speechRateConfigurations.TryGetValue(rate, out config))
            {
                config = speechRateConfigurations[SpeechRate.Normal];
            }
        }

        /// <summary>
        /// Returns a step that completes after one press of the prompt's button, or completes at
        /// once when there is no prefab.
        /// </summary>
        private IObservable<bool> RxBuildWaitForTap(GameObject tapPrefab)
        {
            if (tapPrefab == null)
            {
                return Observable.Return(true);
            }
            // The prompt is created and parented to the overlay layer when the step is built, but
            // stays inactive until subscription reaches it.
            GameObject _tapGO = GameObject.Instantiate(tapPrefab);
            _tapGO.SetActive(false);
            NVStageHandler.AddToLayer("overlay", _tapGO);

            GameObject clickgo = null;
            // Mobile shows the child "TapButton" and desktop shows "ClickButton"; the other one is
            // hidden, and only the shown one's clicks are listened to.
            if (Application.isMobilePlatform)
            {
                clickgo = SDEUtility.Find(_tapGO, "TapButton");
                clickgo.SetActive(true);

                SDEUtility.Find(_tapGO, "ClickButton").SetActive(false);
            }
            else
            {
                SDEUtility.Find(_tapGO, "TapButton").SetActive(false);

                clickgo = SDEUtility.Find(_tapGO, "ClickButton");
                clickgo.SetActive(true);
            }

            // A button's click stream never completes by itself. Destroying the prompt in the
            // Select destroys clickgo, and TakeUntilDestroy then completes the stream, which lets
            // Concat move on.
            return clickgo.GetComponent<Button>()
                .OnClickAsObservable()
                .TakeUntilDestroy(clickgo)
                .DoOnSubscribe(() => { _tapGO.SetActive(true); })
                .DoOnCompleted(() => { })
                .Select(_ => 
                {
                    GameObject waitGO = NVStageHandler.RemoveFromLayer("overlay", _tapGO.name);
                    GameObject.Destroy(waitGO);
                    return true;
                });
        }

        /// <summary>
        /// A non-positive value yields an immediate true, so Concat continues without a pause.
        /// </summary>
        private IObservable<bool> RxBuildWait(float delay)
        {
            if(delay <= 0)
            {
                return Observable.Return(true);
            }
            var _timer = Observable.Timer(TimeSpan.FromMilliseconds(Wait));
            var _done = _timer.Select(_ => true);
            return _done;
        }

        /// <summary>
        /// Takes ownership of the subscription by adding it to disposables and always reports true.
        /// </summary>
        public override bool MustDispose(IDisposable d)
        {
            disposables.Add(d);
            return true;
        }

        /// <summary>
        /// Tints every actor grey and then white for each listed talker. Stage names are split on
        /// '/' and segment [1] is compared to the actor's object name, so "x/Bob" matches the child
        /// "Bob", and a name without '/' throws.
        /// </summary>
        private void SpotlightOnTalker(List<string> talkers)
        {
            if(talkers.Count == 0)
            {
                return;
            }

            // Greying everyone first means actors left over as talkers from a previous line are
            // dimmed again.
            SpotlightOnEveryone(Color.grey);
            GameObject _stageans = SDEUtility.Find(NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + StageLayer.Actor.ToString().ToLower());
            if (_stageans == null)
            {
                throw new System.NullReferenceException();
            }

            for (int i = 0; i < _stageans.transform.childCount; i++)
            {
                GameObject _actor = _stageans.transform.GetChild(i).gameObject;
                GameObject _image = SDEUtility.Find(_actor, "Image");
                // Actors without an "Image" child or Image component are skipped here.
                Image _imageComponent = (_image != null) ? _image.GetComponent<Image>() : null;
                if (_imageComponent == null)
                {
                    continue;
                }

                for (int j = 0; j < talkers.Count; j++)
                {
                    if (string.Compare(_actor.name, talkers[j].Split('/')[1]) == 0)
                    {
                        _imageComponent.color = Color.white;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies one tint to each actor's "Image" child under the actor layer.
        /// </summary>
        private void SpotlightOnEveryone(Color color)
        {
            GameObject _stageans = SDEUtility.Find(NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + StageLayer.Actor.ToString().ToLower());
            if (_stageans == null)
            {
                throw new System.NullReferenceException();
            }

            for (int i = 0; i < _stageans.transform.childCount; i++)
            {
                GameObject _actor = _stageans.transform.GetChild(i).gameObject;
                Image _image = SDEUtility.Find(_actor, "Image").GetComponent<Image>();
                _image.color = color;
            }
        }

        /// <summary>
        /// Starts a tween for every actor: talkers grow to 1.1 and everyone else shrinks to 0.95.
        /// Talkers are matched with the same '/' segment rule as SpotlightOnTalker.
        /// </summary>
        private void ScaleTalkers(List<string> talkers)
        {
            GameObject _stageans = SDEUtility.Find(NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + StageLayer.Actor.ToString().ToLower());
            if (_stageans == null)
            {
                throw new System.NullReferenceException();
            }

            for (int i = 0; i < _stageans.transform.childCount; i++)
            {
                GameObject _actor = _stageans.transform.GetChild(i).gameObject;
                bool _isTalker = false;
                for (int j = 0; j < talkers.Count; j++)
                {
                    if (string.Compare(_actor.name, talkers[j].Split('/')[1]) == 0)
                    {
                        _isTalker = true;
                        break;
                    }
                }

                // Subscribed and not returned, so the tweens run alongside the rest of the line
                // and the line does not wait for them.
                RxBuildScaler(_actor, _isTalker).Subscribe();
            }
        }

        private GameObject GetActorImageObj(string stageName)
        {
            GameObject _stageans = SDEUtility.Find(NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + StageLayer.Actor.ToString().ToLower());
            if (_stageans == null)
            {
                throw new System.NullReferenceException();
            }
            return SDEUtility.Find(_stageans, string.Format("{0}/Image", stageName));
        }

        private GameObject GetBubblesRoot(string stageName)
        {
            GameObject _stageans = SDEUtility.Find(NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + StageLayer.Actor.ToString().ToLower());
            if (_stageans == null)
            {
                throw new System.NullReferenceException();
            }
            return SDEUtility.Find(_stageans, string.Format("{0}/bubbles", stageName));
        }

        private GameObject GetActor(string stageName)
        {
            string _path = NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + StageLayer.Actor.ToString().ToLower() + "/" + stageName;
            return SDEUtility.Find(_path);
        }

        /// <summary>
        /// Walks root/type/side/level by child name, activating the matching branch and
        /// deactivating its siblings. It returns the Text under the matching level, or null.
        /// </summary>
        private Text SetActiveBubble(GameObject root, string type, string side, string level)
        {
            Text _text = null;
            for (int i = 0; i < root.transform.childCount; i++)
            {
                GameObject _go = root.transform.GetChild(i).gameObject;
                if (string.Compare(_go.name, type) == 0)
                {
                    _go.SetActive(true);
                    for (int j = 0; j < _go.transform.childCount; j++)
                    {
                        GameObject _side = _go.transform.GetChild(j).gameObject;
                        if (string.Compare(_side.name, side) == 0)
                        {
                            for (int k = 0; k < _side.transform.childCount; k++)
                            {
                                // Sides whose names match are only turned on here, inside the
                                // level loop, so a matching side with no levels stays as it was.
                                _side.SetActive(true);
                                GameObject _level = _side.transform.GetChild(k).gameObject;
                                if (string.Compare(_level.name, level) == 0)
                                {
                                    _level.SetActive(true);
                                    _text = SDEUtility.Find(_level, "Text").GetComponent<Text>();
                                    _text.text = string.Empty;
                                }
                                else
                                {
                                    _level.SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            _side.SetActive(false);
                        }
                    }
                }
                else
                {
                    _go.SetActive(false);
                }
            }

            // The whole bubble root stays hidden unless a matching level with text was found.
            root.SetActive(_text != null);

            return _text;
        }

        private void HideAllBubbles(GameObject bubbleRoot)
        {
            bubbleRoot.SetActive(false);
        }

        /// <summary>
        /// Slides the bubble up into place over 0.5 s while fading it in, then snaps it to its
        /// exact start position and full white on completion.
        /// </summary>
        private IObservable<float> RxRunPopup(GameObject go, Image bubble, Text text, string tailrootpath = "", string visibletail = "")
        {
            go.SetActive(true);
            bubble.color = new Color(1f, 1f, 1f, 0f);
            text.text = string.Empty;

            float _popupduration = 0.5f;
            float _popupheight = 80f;

            // The start time is taken on the first update after subscription, so the animation
            // begins when Concat reaches this step, not when it was built.
            float _popupstart = -1.0f;
            Vector3 _start = go.transform.position;

            // With the default empty tail path, what is found depends on SDEUtility.Find, and a
            // null result skips the tail loop.
            var tailrootgo = SDEUtility.Find(go, tailrootpath);

            var _f = Observable.EveryUpdate()
                .Select(_ =>
                {
                    if (_popupstart < 0.0f)
                    {
                        _popupstart = Time.time;
                    }
                    return (Time.time - _popupstart);
                })
                .TakeWhile((time) => { return time < _popupduration; })
                .Select((time) => { return time / _popupduration; })
                .Do((time) =>
                {
                    // t runs from 0 to 1, and the offset eases from -80 up to 0. For example, at
                    // 0.25 s t is 0.5 and the bubble sits partway up from 80 units below its
                    // start.
                    float s = Tweening.EaseOutBack(-1 * _popupheight, 0, time);
                    Vector3 _pos = go.transform.position;

                    _pos.y = _start.y + s;
                    go.transform.position = _pos;

                    Color color = bubble.color;
                    // Alpha is elapsed/duration, which is the same value as t, so the bubble is
                    // fully opaque when the slide ends.
                    color.a = (Time.time - _popupstart) / _popupduration;
                    bubble.color = color;

                    var invisiblecolor = new Color(1f, 1f, 1f, 0f);
                    // Only the tail named visibletail fades in with the bubble; every other tail
                    // image is kept transparent.
                    for (int i = 0; tailrootgo != null && i < tailrootgo.transform.childCount; i++)
                    {
                        var tailgo = tailrootgo.transform.GetChild(i);
                        var tailimage = tailgo.GetComponent<Image>();
                        if (tailimage == null)
                        {
                            continue;
                        }
                        if (string.Compare(tailgo.name, visibletail) == 0)
                        {
                            tailimage.color = color;
                            continue;
                        }

                        tailimage.color = invisiblecolor;
                    }
                });

            // Frames land at uneven times, so the last tick can stop short of t = 1. The
            // completion handler sets the exact final position and colour.
            _f = _f.DoOnCompleted(() =>
            {
                go.transform.position = _start;
                bubble.color = Color.white;
            });

            return _f;
        }

        /// <summary>
        /// Reveals tosay in chunks: tick f shows the first f*numchars characters. For "Hello" with
        /// 2 per tick, ticks 0, 1 and 2 show "", "He" and "Hell", tick 3 stops because 6 &gt;= 5,
        /// and completion shows "Hello".
        /// </summary>
        private IObservable<long> RxRunTextTicker(float tickrate, int numchars, string tosay, Text textco)
        {
            var d = Observable.Interval(TimeSpan.FromMilliseconds(tickrate));

            // This stops the ticker once a tick would reach the full length, so the branch in the
            // Do that shows all of tosay never runs. The completion handler writes the full text.
            d = d.TakeWhile(f => f * numchars < tosay.Length);

            d = d.Do(f =>
            {
                // The cast to int is safe only while f*numchars is below tosay.Length, which the
                // TakeWhile guarantees.
                var s = (f * numchars) >= tosay.Length ? tosay : tosay.Substring(0, (int)(f * numchars));
                textco.text = s;
            });

            d = d.DoOnCompleted(() => { textco.text = tosay; });

            return d;
        }

        /// <summary>
        /// Moves the matching actor to the last sibling so it draws over the others. The talker
        /// name uses the same '/' segment [1] rule; null or empty names are ignored.
        /// </summary>
        private void BringToFront(string talker)
        {
            if (string.IsNullOrEmpty(talker))
            {
                return;
            }

            GameObject _stageans = SDEUtility.Find(NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + StageLayer.Actor.ToString().ToLower());
            if (_stageans == null)
            {
                throw new System.NullReferenceException();
            }

            for (int i = 0; i < _stageans.transform.childCount; i++)
            {
                GameObject _caller = _stageans.transform.GetChild(i).gameObject;
                if (string.Compare(_caller.name, talker.Split('/')[1]) == 0)
                {
                    _caller.transform.SetAsLastSibling();
                }
            }
        }

        /// <summary>
        /// Eases the target's x and y scale from its current value toward 1.1 (talker) or 0.95
        /// (others) over 0.35 s, with z fixed at 1. It emits once when t reaches 1.
        /// </summary>
        private IObservable<float> RxBuildScaler(GameObject target, bool isUp)
        {
            float _starttime = -1.0f;
            float _duration = 0.35f;

            float talkscale = 1.1f;
            float normalscale = 0.95f;

            Vector3 cs = target.transform.localScale;

            return Observable.EveryUpdate().TakeUntilDestroy(target)
                .Select(_ =>
                {
                    // The start time is taken at the first frame after subscription, as in
                    // RxRunPopup.
                    if (_starttime < 0.0f) { _starttime = Time.time; }
                    return (Time.time - _starttime) / _duration;  
                })
                .Select(t => 
                {
                    if(isUp)
                    {
                        Vector3 scale = new Vector3();
                        scale.x = Tweening.EaseOutSine(cs.x, talkscale, t);
                        scale.y = Tweening.EaseOutSine(cs.y, talkscale, t);
                        scale.z = 1;
                        target.transform.localScale = scale;
                    }
                    else
                    {
                        Vector3 scale = new Vector3();
                        scale.x = Tweening.EaseOutSine(cs.x, normalscale, t);
                        scale.y = Tweening.EaseOutSine(cs.y, normalscale, t);
                        scale.z = 1;
                        target.transform.localScale = scale;
                    }
                    return t;
                })
                .Where(t => t >= 1.0f)
                .FirstOrDefault()
                .DoOnCompleted(() => { });
        }

        /// <summary>
        /// Uses the global dialog box with the serialized delay, NumChars and DisplayName. The
        /// ticker, optional wait, optional tap and hiding of the box run in that order.
        /// </summary>
        private IObservable<bool> RxRunGlobalText()
        {
            var _tosay = NVRunner.Instance.GetLocString(toSay);
            List<IObservable<bool>> _runlist = new List<IObservable<bool>>();
            _runlist.Add(RxBuildGlobalDialogTicker(delay, NumChars, _tosay));

            if (Wait > 0)
            {
                var _timer = Observable.Timer(TimeSpan.FromMilliseconds(Wait));
                var _done = _timer.Select(_ => true);
                _runlist.Add(_done);
            }
            if (WaitForTap != null)
            {
                _runlist.Add(RxBuildWaitForTap(WaitForTap));
            }

            _runlist.Add(RxHideGlobalDialog());

            return _runlist.ToArray().Concat().Last();
        }

        /// <summary>
        /// GlobalDialogBox.Say does the ticking; each of its values is mapped to true so it fits
        /// the bool step list.
        /// </summary>
        private IObservable<bool> RxBuildGlobalDialogTicker(float updateRate, int charsPerTick, string toSay)
        {
            GameObject gb = SDEUtility.Find("SDECanvas/SDERoot/Resources/global-dialog-box");
            GlobalDialogBox dialog = gb.GetComponent<GlobalDialogBox>();

            return dialog.Say(updateRate, charsPerTick, toSay, DisplayName)
                .Select(_ => true);
        }

        /// <summary>
        /// The hide step is always added last in RxRunGlobalText, so the box is closed after every
        /// plain line.
        /// </summary>
        private IObservable<bool> RxHideGlobalDialog()
        {
            GameObject gb = SDEUtility.Find("SDECanvas/SDERoot/Resources/global-dialog-box");
            GlobalDialogBox dialog = gb.GetComponent<GlobalDialogBox>();

            return dialog.Hide()
                .Select(_ => true);
        }

        /// <summary>
        /// Ticker for the shared global speech bubble, with the rate and chunk size chosen by the
        /// caller.
        /// </summary>
        private IObservable<bool> RxBuildGSBText(float updateRate, int charsPerTick, string toSay)
        {
            GameObject gb = SDEUtility.Find("SDECanvas/SDERoot/Resources/global-speech-bubble");
            GlobalSpeechBubble gsb = gb.GetComponent<GlobalSpeechBubble>();

            return gsb.RxDoTickerText(updateRate, charsPerTick, toSay)
                .Select(_ => true);
        }

        private GameObject GetGlobalSpeechBubbleRoot()
        {
            return SDEUtility.Find("SDECanvas/SDERoot/Resources/global-speech-bubble");
        }

        /// <summary>
        /// Resolves the main talker and each of OtherGSBTalkers from its StageName and passes them
        /// to the global speech bubble's pop-up.
        /// </summary>
        private IObservable<bool> RxRunGlobalSpeechBubblePopup()
        {
            GameObject talkerGo = SDEUtility.Find(WhoIsTalking.GetComponent<INVCommand>().StageName);

            List<GameObject> otherTalkers = new List<GameObject>(OtherGSBTalkers.Count);
            for (int i = 0; i < OtherGSBTalkers.Count; ++i)
            {
                GameObject otherTalkerGo = SDEUtility.Find(OtherGSBTalkers[i].GetComponent<INVCommand>().StageName);
                otherTalkers.Add(otherTalkerGo);
            }

            GameObject gb = SDEUtility.Find("SDECanvas/SDERoot/Resources/global-speech-bubble");
            GlobalSpeechBubble gsb = gb.GetComponent<GlobalSpeechBubble>();

            return gsb.RxDoPopup(talkerGo, otherTalkers.ToArray())
                .Select(_ => true);
        }

        /// <summary>
        /// The main talker always comes first, followed by OtherGSBTalkers in list order;
        /// duplicates are kept.
        /// </summary>
        private List<string> GetAllTalkers()
        {
            List<string> _ans = new List<string>();
            var _mainTalker = WhoIsTalking.GetComponent<INVCommand>().StageName;
            _ans.Add(_mainTalker);

            foreach (var ot in OtherGSBTalkers)
            {
                _ans.Add(ot.GetComponent<INVCommand>().StageName);
            }

            return _ans;
        }
    }

    /// <summary>
    /// Tweens a stage object's scale from a start value to a target over Duration seconds, per
    /// enabled axis, and completes with true.
    /// </summary>
    public class NVScale : NVBase, INVCommand
    {
        [SerializeField]
        private float Duration = 2.0f;
        [SerializeField]
        private Vector3 StartScale = Vector3.one;
        [SerializeField]
        private Vector3 Scale = new Vector3(2, 2, 2);

        [SerializeField]
        private GameObject ScaleWho;

        [SerializeField]
        private bool ScaleX = true;
        [SerializeField]
        private bool ScaleY = true;
        [SerializeField]
        private bool ScaleZ = true;

        [SerializeField]
        private bool UseStartScale;

        [SerializeField]
        private bool IsRelative;

        /// <summary>
        /// The start scale is resolved on each RxRun call, from StartScale or from the target's
        /// current scale.
        /// </summary>
        private Vector3 _startScale = Vector3.zero;

        /// <summary>
        /// Set in RxRun, so elapsed time counts from when RxRun is called, not from subscription.
        /// </summary>
        private float _startTime;
        private GameObject _targetGO;

        public IObservable<bool> RxRun()
        {
            // Because timing starts here, a late subscriber joins the tween partway through, or
            // sees it finish on its first frame.
            _startTime = Time.time;

            // The target is found by ScaleWho's StageName directly under the stage root, and RxRun
            // throws if nothing is there.
            var _path = string.Format("{0}/SDERoot/stage/{1}", NVRunner.Instance.RootCanvasName,
                ScaleWho.GetComponent<INVCommand>().StageName);
            var _targetGameObject = SDEUtility.Find(_path);
            if (_targetGameObject == null)
            {
                throw new System.NullReferenceException();
            }

            _targetGO = _targetGameObject;

            if (UseStartScale)
            {
                _startScale = StartScale;
            }
            else
            {
                _startScale = _targetGO.transform.localScale;
            }

            // A relative Scale is a factor of the start scale: 2 times a start of 1.5 gives 3. The
            // serialized field is left as it is, so a further run does not compound it.
            Vector3 _scale = Scale;
            if (IsRelative)
            {
                _scale.x = Scale.x * _startScale.x;
                _scale.y = Scale.y * _startScale.y;
                _scale.z = Scale.z * _startScale.z;
            }
            // Each frame sets the scale from elapsed/Duration. For example, with Duration 2, the
            // tween is at 0.5 after 1 s. The stream ends on the first frame at or past Duration.
            // If the target is destroyed first, FirstOrDefault emits its default, so the command
            // still completes with true.
            return Observable.EveryUpdate().TakeUntilDestroy(_targetGO)
                .Select(_ => Time.time - _startTime)
                .Select((sa, sb) => 
                {
                    Vector3 scale = Vector3.zero;
                    // A disabled axis stays at the start scale rather than the target's current
                    // value.
                    scale.x = (ScaleX) ? Tweening.EaseOutSine(_startScale.x, _scale.x, sa / Duration) : _startScale.x;
                    scale.y = (ScaleY) ? Tweening.EaseOutSine(_startScale.y, _scale.y, sa / Duration) : _startScale.y;
                    scale.z = (ScaleZ) ? Tweening.EaseOutSine(_startScale.z, _scale.z, sa / Duration) : _startScale.z;

                    _targetGO.transform.localScale = scale;

                    return sa;
                })
                .Where(t => t >= Duration)
                .FirstOrDefault()
                .DoOnCompleted(() => { })
                .Select(_ => true);
        }

        /// <summary>
        /// A fixed name that does not include the target or the scale.
        /// </summary>
        public string Name()
        {
            return "NVScale";
        }

        public string StageName { get { return ActorName; } }
    }
}
