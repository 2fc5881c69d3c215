using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace ValvaRel
{
    public class GlobalSpeechBubble : MonoBehaviour
    {
        [SerializeField] private Image bubble;
        [SerializeField] private Text text;
        [SerializeField] private Image tailR = null;
        [SerializeField] private Image tailRM = null;
        [SerializeField] private Image tailM = null;
        [SerializeField] private Image tailLM = null;
        [SerializeField] private Image tailL = null;

        [SerializeField] private float DegOffset = -90;

        [SerializeField] private Vector2[] bubblePoints = {};
        [SerializeField] private PolygonCollider2D bubbleCollider;

        [SerializeField] private float TailLerp = 0.2f;
        
        private Image[] activeTails;

        private RectTransform _rt;
        [SerializeField] private Vector2 _talkerPos = Vector2.zero;


        public void Start()
        {
            gameObject.SetActive(false);
        }
        

        /// <summary>
        /// call me to pop a speech bubble over a talker.
        /// will "others" are surrounding NPCs that are becoming part
        /// of the conversation.  pass a blank array of GameObject if
        /// no others are needed
        /// </summary>
        /// <param name="talker">the game object that is talking</param>
        /// <param name="others">others involved in the speaking</param>
        public IObservable<Unit> RxDoPopup(GameObject talker, GameObject[] others)
        {
            bubble.color = new Color(1,1,1,0);
            text.text =  string.Empty;

            // others must not be null; pass an empty array.
            List<GameObject> temp = new List<GameObject>(others.Length + 1);

            temp.Add(talker);
            temp.AddRange(others);

            activeTails = ClaimTails(temp.ToArray());
            
          

            foreach (var tail in activeTails)
            {
                // Tails start with the bubble's transparent color so both fade in together.
                tail.color = bubble.color;
            }
             
            float _popupduration = 0.4f;
            float dist = 80;
            
            var _dest = transform.position;
            var _start = transform.position;

            _start.y -= dist;

            var h = new Hashtable();
            h.Add("bubble", bubble);
            // Nothing runs until subscribed; the Delay makes it emit only after the 0.4 s pop-in,
            // so text can follow.
            return Observable.ReturnUnit().Do(_ =>
            {
                iTween.MoveFrom(bubble.gameObject, iTween.Hash("time",_popupduration,  "y", _start.y, "easetype", iTween.EaseType.easeOutBack));
                // iTween calls UpdateBubbleAlpha by name, so renaming it breaks the fade.
                iTween.ValueTo(this.gameObject, iTween.Hash("from", 0, "to", 1, "time", _popupduration, "onupdate", "UpdateBubbleAlpha", "easetype", iTween.EaseType.linear));
                FrontEnd.DWU.FE_FabricEventManager.Post("sdeBubbleAppear");
                this.gameObject.SetActive(true);
            }).Delay(TimeSpan.FromSeconds(_popupduration)).AsUnitObservable();

        }


        public void UpdateBubbleAlpha(float alpha)
        {
            Color c = bubble.color;
            c.a = alpha;
            bubble.color = c;
            
            foreach (var tail in activeTails)
            {
                tail.color = c;
            }
        }

        
        
        
        
        /// <summary>
        /// Do ticker text. types toSay into the bubble text a few characters
        /// per tick, the typed part in black and the rest in white, and shows
        /// the whole text in black when done.
        /// </summary>
        public IObservable<Unit> RxDoTickerText(float updateRate, int charsPerTick, string toSay)
        {
            return Observable
                .Interval(TimeSpan.FromMilliseconds(updateRate))
                .TakeWhile(f => f*charsPerTick < toSay.Length)
                .Do(f =>
                {
                    text.text = f*charsPerTick >= toSay.Length
                        ? toSay
                        : string.Format("<color=#000000>{0}</color><color=#ffffff>{1}</color>", toSay.Substring(0, (int) (f*charsPerTick)), toSay.Substring((int) (f*charsPerTick)));
                })
                .DoOnCompleted(() =>
                {
                    // Completion always shows the full text in black.
                    text.text = string.Format("<color=#000000>{0}</color>", toSay);
                })
                .AsUnitObservable();

        }
        
        
        
        /// <summary>
        /// draw/ assign the tails to the talkers.
        /// </summary>
        public Image[] ClaimTails(GameObject[] talkers)
        {
            // Index order matters: the talker gets tailL, then others left to right; more than
            // four others get no tail.
            List<Image> tails = new List<Image>() {tailL, tailLM, tailM, tailRM, tailR};
            
            //shut down all tails first
            for (int i = 0; i < tails.Count; i++)
            {
                // Hiding every tail ends earlier follow streams, whose completion hides the
                // bubble; the popup re-activates it afterwards.
                tails[i].gameObject.SetActive(false);
            }

            List<Image> claimed = new List<Image>();
            for (int i = 0; i < talkers.Length; i++)
            {
                if (i >= tails.Count)
                {
                    break;
                }
                
                //init pos
                PointTail(tails[i], talkers[i].GetComponentInChildren<Image>(), false);
                claimed.Add(tails[i]);
                
                var tail = tails[i];
                var talker = talkers[i];

                bool firsttime = true;
                // Follows the target every frame until the talker is destroyed or the tail
                // disabled, then hides the whole bubble.
                Observable.EveryUpdate()
                    .TakeUntilDestroy(talker)
                    .TakeUntilDisable(tail)
                    .Do(_ =>
                    {
                        PointTail(tail, talker.GetComponentInChildren<Image>(), !firsttime);
                        firsttime = false;
                    })
                    .DoOnCompleted(() =>
                    {
                        this.gameObject.SetActive(false);
                    })
                    .Subscribe();

            }

            return claimed.ToArray();
        }


        /// <summary>
        /// Places the tail where a line from the target's focus point toward the bubble first
        /// touches a 2D collider, and turns it to face along that line.
        /// </summary>
        private void PointTail(Image tail, Image target, bool useLerp)
        {
            //get the focusCenter of the target
            var v = new Vector3[4];
            target.rectTransform.GetWorldCorners(v);

            Vector2 talkerPos = target.rectTransform.position;
            
            // Focus point is 20% down from the top of the target's world rect at its pivot x: top
            // 100, bottom 0 gives y 80.
            talkerPos = new Vector2(talkerPos.x, v[2].y -(v[2].y - v[0].y)*0.2f) ; //get focus point for tail on target
			_talkerPos = talkerPos;

			//Find the closest point to where we are from a bubblePoint , AS PERCEIVED BY THE TALKER!
			var sourcepoint = GetClosestbubblePointSource(talkerPos);


            //do a raycast YES IT'S EXPENSIVE, no i'm not sorry.  this is not the only expensive raycast. i'm in charge.
            _rt = target.rectTransform;
            // Returns the first 2D collider on the line, so it must be the bubble's collider for
            // the tail to sit on its edge; with none on the line the tail stays as it was.
            var hit = Physics2D.Linecast(talkerPos, sourcepoint);


            if (hit.collider != null)
            {
                if (useLerp)
                {
                    Vector3 center = Vector3.zero;
                    // Moves TailLerp of the remaining distance each frame, so 0.2 closes 20% per
                    // frame; speed depends on frame rate.
                    center.x = Mathf.Lerp(tail.gameObject.transform.position.x, hit.point.x, TailLerp);
                    center.y = Mathf.Lerp(tail.gameObject.transform.position.y, hit.point.y, TailLerp);
                    tail.gameObject.transform.position = center;
                }
                else
                {
                    tail.gameObject.transform.position = hit.point;
                }

                //set the angle of the tail
                var dir = hit.point - talkerPos;

                // Atan2 is measured from +x; DegOffset matches the sprite's rest direction, so
                // with -90 a tail whose line runs straight right gets -90°.
                var angle = DegOffset + Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                tail.transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));

                //show.
                tail.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// find the vector2 spawn point on the balloon that is closest to player - usually where the tail should be pointing to.  uses sqr mag so relatively cheap
        /// </summary>
        private Vector2 GetClosestbubblePointSource(Vector2 talkerPos)
        {
            if (bubblePoints == null || bubblePoints.Length == 0)
            {
                return bubbleCollider.bounds.center;
            }

            Vector2 _bubbleCenter = new Vector2(bubbleCollider.bounds.center.x,bubbleCollider.bounds.center.y);
            // Squared distances skip the root; a point farther than about 1000 units (√999999) is
            // never picked and the collider center is used instead.
            float closestDist = 999999;
            int closestIdx = -1;
            for (int i = 0; i < bubblePoints.Length; i++)
            {
                // bubblePoints are offsets from the collider's world bounds center.
                Vector2 spawnpoint = bubblePoints[i] + _bubbleCenter;
                Vector2 dir = spawnpoint - talkerPos;
                if (dir.sqrMagnitude < closestDist)
                {
                    closestDist = dir.sqrMagnitude;
                    closestIdx = i;
                }
            }

            if (closestIdx == -1)
            {
                return bubbleCollider.bounds.center;
            }

            return bubblePoints[closestIdx] + _bubbleCenter;


        }

    }
    
    
}
