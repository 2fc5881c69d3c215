/*
 * Replaces one stage actor with a fresh instance of a prefab, playing an exit animation on the old
 * actor and an entrance animation on the new one at the same time. RxRun finds the outgoing actor
 * through the stage name of the SwitchWith command, spawns the replacement hidden at the same
 * local position and hands it the old name, then picks one out effect and one in effect from the
 * two style enums. Each effect is a per-frame stream that tweens position, y rotation or image
 * alpha from elapsed time, and out effects destroy their actor on completion.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using System;

namespace ValvaRel {
    public class NVSwitchActor : NVBase, INVCommand {

        /// <summary>
        /// Exit effects: slide 50 units left or right while fading, move 50 units up on y while
        /// fading, or turn to 180 degrees on y while fading.
        /// </summary>
        public enum SwitchOutStyle {
            Left,
            Right,
            Drop,
            FlipHorizontal
        }

        /// <summary>
        /// Entrance effects: Left starts 50 units left of the final position, Right 50 units right,
        /// Hop 50 units lower, and FlipHorizontal turned 180 degrees on y.
        /// </summary>
        public enum SwitchInStyle {
            Left,
            Right,
            Hop,
            FlipHorizontal,
        }

        public string StageName { get { return ActorName; } }

        [SerializeField]
        GameObject ActorPrefab;

        [SerializeField]
        GameObject SwitchWith;

        [SerializeField]
        float Duration;

        [SerializeField]
        SwitchOutStyle switchOut;

        [SerializeField]
        SwitchInStyle switchIn;


        public string Name() { return "NVSwitchActor"; }

        GameObject _targetGO; // Actor that switches in
        GameObject _switchOutGO; // Actor that switches out
        Vector3 _finalLocalPos;
        Vector3 _switchInPos;

        public IObservable<bool> RxRun() {

            // get the Actor to switch out
            var switchOutName = SwitchWith.GetComponent<INVCommand>().StageName;
            // SwitchWith needs an INVCommand whose StageName resolves to an object; Find returns
            // null otherwise and the renaming below dereferences it.
            _switchOutGO = SDEUtility.Find(switchOutName);

            // create a new actor and add to image layer
            _targetGO = GameObject.Instantiate(ActorPrefab);
            // Stays inactive until its entrance effect has applied the first pose and alpha.
            _targetGO.SetActive(false);
            // Handing over the name and prefixing the old actor's name lets later lookups by that
            // name reach the replacement instead.
            _targetGO.gameObject.name = _switchOutGO.name;
            _switchOutGO.name = "_switchout_" + _switchOutGO.name;
            _finalLocalPos = _switchOutGO.transform.localPosition;

            NVStageHandler.AddToLayer(NVBase.StageLayer.Actor.ToString().ToLower(), _targetGO);
            _targetGO.transform.localPosition = _switchOutGO.transform.localPosition;


            // create the effects
            var effects = new List<IObservable<bool>>();
            switch(switchOut) {
                case SwitchOutStyle.Left:
                    effects.Add(OutLR(_switchOutGO, _finalLocalPos, -50f, Duration));
                    break;
                case SwitchOutStyle.Right:
                    effects.Add(OutLR(_switchOutGO, _finalLocalPos, 50f, Duration));
                    break;
                case SwitchOutStyle.Drop:
                    effects.Add(DropOut(_switchOutGO, _finalLocalPos, Duration));
                    break;
                case SwitchOutStyle.FlipHorizontal:
                    effects.Add(FlipOutHorizontal(_switchOutGO, Duration));
                    break;
                default:
                    effects.Add(DropOut(_switchOutGO, _finalLocalPos, Duration));
                    break;
            }

            // Right passes -50, so InLR starts at x + 50; Left passes 50 and starts at x - 50.
            switch(switchIn) {
                case SwitchInStyle.Right:
                    effects.Add(InLR(_targetGO, _finalLocalPos, -50f, Duration));
                    break;
                case SwitchInStyle.Left:
                    effects.Add(InLR(_targetGO, _finalLocalPos, 50f, Duration));
                    break;

                case SwitchInStyle.Hop:
                    effects.Add(HopIn(_targetGO, _finalLocalPos, Duration));
                    break;

                case SwitchInStyle.FlipHorizontal:
                    effects.Add(FlipInHorizontal(_targetGO, Duration));
                    break;

                default:
                    effects.Add(HopIn(_targetGO, _finalLocalPos, Duration));
                    break;
            }

            // WhenAll waits for both effects to complete, and its array result becomes a single
            // true.
            return effects.WhenAll().Select(_ => true);
        }


        /// <summary>
        /// Slides go by amt on x with a cubic ease-out while fading its Image child out, then
        /// destroys it; start.x 100 with amt -50 ends at 50.
        /// </summary>
        IObservable<bool> OutLR(GameObject go, Vector3 start, float amt, float duration) {

            var end = start;
            end.x += amt;

            // Start time is captured on the first frame after subscription, so timing begins when
            // RxRun's result is subscribed, not when it is built.
            var st = -1.0f;
            // If go is destroyed elsewhere, TakeUntilDestroy ends the frame stream and
            // FirstOrDefault still emits, so the effect completes.
            return Observable.EveryUpdate()
                .TakeUntilDestroy(go)
                .Select(_ => {
                    if (st < 0) { st = Time.time; }
                    return Time.time - st;
                })
                .Select(t => t / duration)
                .Select(t => {
                    // This runs before the t > 1 filter, so the final frame tweens with t just
                    // past 1; the completion handler then snaps to the exact end.
                    go.transform.localPosition = new Vector3(
                        Tweening.EaseOutCubic(start.x, end.x, t),
                        Tweening.EaseOutCubic(start.y, end.y, t),
                        Tweening.EaseOutCubic(start.z, end.z, t)
                        );
                    // Looked up on every frame; go needs a child named Image with an Image
                    // component.
                    var img = SDEUtility.Find(go, "Image").GetComponent<UnityEngine.UI.Image>();
                    var color = img.color;
                    color.a = Tweening.EaseOutCubic(1f, 0f, t);
                    img.color = color;
                    return t;
                })
                .Where(t => t > 1f)
                .FirstOrDefault()
                .DoOnCompleted(() => {
                    go.transform.localPosition = end;
                    GameObject.Destroy(go);
                })
                .Select(_ => true);
        }

        /// <summary>
        /// Moves go from end minus amt on x to end with a cubic ease-out while fading its Image in;
        /// the object is kept and snapped to end.
        /// </summary>
        IObservable<bool> InLR(GameObject go, Vector3 end, float amt, float duration) {

            var start = end;
            start.x -= amt;

            var st = -1.0f;
            return Observable.EveryUpdate()
                .Select(_ => {
                    if (st < 0) { st = Time.time; }
                    return Time.time - st;
                })
                .Select(t => t / duration)
                .Select(t => {
                    go.transform.localPosition = new Vector3(
                        Tweening.EaseOutCubic(start.x, end.x, t),
                        Tweening.EaseOutCubic(start.y, end.y, t),
                        Tweening.EaseOutCubic(start.z, end.z, t)
                        );
                    var img = SDEUtility.Find(go, "Image").GetComponent<UnityEngine.UI.Image>();
                    var color = img.color;
                    color.a = Tweening.EaseOutCubic(0f, 1f, t);
                    img.color = color;
                    // Activated only after the first frame's pose and alpha are set, so it appears
                    // at its start position with that alpha already applied.
                    if (!go.activeSelf) {
                        go.SetActive(true);
                    }
                    return t;
                })
                .Where(t => t > 1f)
                .FirstOrDefault()
                .DoOnCompleted(() => {
                    go.transform.localPosition = end;
                })
                .Select(_ => true);
        }


        /// <summary>
        /// Moves go 50 units up on y with a back ease-in while fading it with a cubic curve, then
        /// destroys it.
        /// </summary>
        IObservable<bool> DropOut(GameObject go, Vector3 start, float duration) {
            var end = start;
            end.y += 50;

            var st = -1.0f;
            return Observable.EveryUpdate()
                .TakeUntilDestroy(go)
                .Select(_ => {
                    if (st < 0) { st = Time.time; }
                    return Time.time - st;
                })
                .Select(time => time / duration)
                .Select(t => {
                    go.transform.localPosition = new Vector3(
                        Tweening.EaseInBack(start.x, end.x, t),
                        Tweening.EaseInBack(start.y, end.y, t),
                        Tweening.EaseInBack(start.z, end.z, t)
                        );
                    var img = SDEUtility.Find(go, "Image").GetComponent<UnityEngine.UI.Image>();
                    var color = img.color;
                    color.a = Tweening.EaseOutCubic(1f, 0f, t);
                    img.color = color;
                    return t;
                })
                .Where(t => t > 1f)
                .FirstOrDefault()
                .DoOnCompleted(() => {
                    go.transform.localPosition = end;
                    GameObject.Destroy(go);
                })
                .Select(_ => true);
        }

        /// <summary>
        /// Raises go from 50 units below end with a back ease-out, fading it in and activating it
        /// on the first frame.
        /// </summary>
        IObservable<bool> HopIn(GameObject go, Vector3 end, float duration) {

            var start = end;
            start.y -= 50;

            var st = -1.0f;
            return Observable.EveryUpdate()
                .Select(_ => {
                    if (st < 0) { st = Time.time; }
                    return Time.time - st;
                })
                .Select(time => time / duration)
                .Select(t => {
                    go.transform.localPosition = new Vector3(
                        Tweening.EaseOutBack(start.x, end.x, t),
                        Tweening.EaseOutBack(start.y, end.y, t),
                        Tweening.EaseOutBack(start.z, end.z, t)
                        );
                    var img = SDEUtility.Find(go, "Image").GetComponent<UnityEngine.UI.Image>();
                    var color = img.color;
                    color.a = Tweening.EaseOutCubic(0f, 1f, t);
                    img.color = color;
                    if (!go.activeSelf) {
                        go.SetActive(true);
                    }
                    return t;
                })
                .Where(t => t > 1f)
                .FirstOrDefault()
                .DoOnCompleted(() => {
                    go.transform.localPosition = end;
                })
                .Select(_ => true);
        }

        /// <summary>
        /// Turns go on y from 0 to 180 degrees with a quadratic ease-out, fades its image over the
        /// first half, then clears the image and destroys go.
        /// </summary>
        IObservable<bool> FlipOutHorizontal(GameObject go, float duration) {

            var st = -1.0f;
            // Resolved once when the effect is built, so the Image child must already exist when
            // RxRun runs.
            var img = SDEUtility.Find(go, "Image").GetComponent<UnityEngine.UI.Image>();
            return Observable.EveryUpdate()
                .TakeUntilDestroy(go)
                .Select(_ => {
                    if (st < 0) { st = Time.time; }
                    return Time.time - st;
                })
                .Select(time => time / duration)
                .Select(time => {
                    var cur = go.transform.localRotation;
                    var end = go.transform.localRotation;
                    // The y euler angle is set absolutely, so any earlier y rotation is dropped
                    // while x and z are kept.
                    end.eulerAngles = new Vector3(end.eulerAngles.x, Tweening.EaseOutQuad(0f, 180f, time), end.eulerAngles.z);
                    go.transform.localRotation = end;
                    var color = img.color;
                    // Doubling time ends the fade halfway: time 0.25 feeds 0.5, and from time 0.5
                    // on it clamps to 1, so alpha stays 0 for the rest of the turn.
                    color.a = Tweening.EaseOutQuad(1f, 0f, Mathf.Clamp01(time * 2));
                    img.color = color;
                    return time;
                })
                .Where(t => t > 1f)
                .FirstOrDefault()
                .DoOnCompleted(() => {
                    img.color = Color.clear;
                    GameObject.Destroy(go);
                })
                .Select(_ => true);

        }
        /// <summary>
        /// Turns go on y from 180 back to 0 degrees while fading its image in with a quadratic
        /// ease-in over the whole duration, activating it on the first frame.
        /// </summary>
        IObservable<bool> FlipInHorizontal(GameObject go, float duration) {
            var st = -1.0f;
            var img = SDEUtility.Find(go, "Image").GetComponent<UnityEngine.UI.Image>();
            return Observable.EveryUpdate()
                .TakeUntilDestroy(go)
                .Select(_ => {
                    if (st < 0) { st = Time.time; }
                    return Time.time - st;
                })
                .Select(time => time / duration)
                .Select(time => {
                    var cur = go.transform.localRotation;
                    var end = go.transform.localRotation;
                    end.eulerAngles = new Vector3(end.eulerAngles.x, Tweening.EaseOutQuad(180f, 0f, time), end.eulerAngles.z);
                    go.transform.localRotation = end;
                    var color = img.color;
                    color.a = Tweening.EaseInQuad(0f, 1f, time);
                    img.color = color;
                    if (!go.activeSelf) {
                        go.SetActive(true);
                    }
                    return time;
                })
                .Where(t => t > 1f)
                .FirstOrDefault()
                .DoOnCompleted(() => {
                    // Leaves the image opaque white, overwriting any tint it had.
                    img.color = Color.white;
                })
                .Select(_ => true);
        }
    }
}
