/*
 * Changes the scene background sprite on two stacked layers found by name, with no transition, a
 * fade out then in, or a crossfade. Attribute init reads the resource path and mode and works out
 * which layer is showing. DoChange then loads the sprite and runs the chosen effect. Set wraps
 * this for callers outside an ability: it builds a temporary object, initializes the attribute on
 * it, runs the change and destroys the object once the change emits.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GalriVo.Utility;
using System.Linq;

namespace GalriVo.DWU
{
    // Change background with optional transition effect

    public class AcBackground : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
    {
        /// <summary>
        /// After Init, bg1 is the layer treated as currently visible, and bg2 is the layer the
        /// fades bring in.
        /// </summary>
        protected GameObject bg1;
        protected GameObject bg2;

        protected string resourcePath = "Sprites/Background/default";
        /// <summary>
        /// 0 switches the sprite directly, 1 fades out and then in, and any other value crossfades.
        /// </summary>
        protected int transitionMode;

        public static IObservable<Unit> Set(string resourcePath, int transitionMode= 0)
        {
            var gameObject = new GameObject();
            // If the component is not present after init, nothing changes, but the temporary
            // object is still destroyed when the stream emits.
            return gameObject.DoRxInitAttribute(new AttributeConfig("AcBackground", resourcePath, transitionMode)).SelectMany(_ => {
                var ab = gameObject.GetComponent<AcBackground>();
                if (ab != null)
                {
                    return ab.DoChange();
                }
                return Observable.ReturnUnit();
            }).Do(_ => UnityEngine.Object.Destroy(gameObject));
        }

        #region implemented abstract members of AttributeInterface

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter(0, ref resourcePath);
            attribute.InitParameter(1, ref transitionMode);

            bg1 = GameObject.Find("SceneBackground1");
            bg2 = GameObject.Find("SceneBackground2");

            // A fully transparent bg1 means an earlier fade left bg2 showing, so the roles swap.
            // Each Init reads this again, which keeps the two layers alternating correctly across
            // repeated changes.
            if (bg1.GetComponent<CanvasGroup>().alpha == 0)
            {
                var tmp = bg1;
                bg1 = bg2;
                bg2 = tmp;
            }

            return Observable.ReturnUnit();
        }

        #endregion

        #region implemented abstract members of AbilityInterface

        IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
        {
            return DoChange();
        }

        IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
        {
            return Observable.Return((null as List<GameObject>));
        }

        #endregion
        public IObservable<Unit> DoChange()
        {

            // Select runs on subscription. A null sprite result means there is nothing to change.
            return Observable.ReturnUnit().Select(_ => {
                var image = bg1.GetComponent<Image>();
                if (image == null)
                {
                    return null as Sprite;
                }

                var fileName = resourcePath;
                // The current sprite's name is compared with the part after the last slash. For
                // example, Sprites/Background/default gives default, so asking for the background
                // already shown skips both the load and the effect.
                var idx = resourcePath.LastIndexOf("/");
                if (idx >= 0)
                {
                    fileName = resourcePath.Substring(idx + 1);

                }

                if (image.sprite != null && fileName == image.sprite.name)
                {
                    return null as Sprite;
                }
                // A failed load also yields null, and the stream then completes without an effect.
                var sprite = Resources.Load<Sprite>(resourcePath);
                return sprite;
            }).SelectMany(sprite => {
                if (sprite != null)
                {
                    if (transitionMode == 0)
                    {
                        return FxDirect(sprite);
                    }
                    else if (transitionMode == 1)
                    {
                        return FxOutThenIn(sprite);
                    }
                    else
                    {
                        return FxInAndOut(sprite);
                    }
                }
                return Observable.ReturnUnit();
            })
            .AsUnitObservable();
        }

        /// <summary>
        /// Only bg1's sprite is replaced, so neither layer's visibility changes.
        /// </summary>
        protected IObservable<Unit> FxDirect(Sprite sprite)
        {
            // bg1 with no sprite yet takes the new one too.
            if (sprite != null && (bg1.GetComponent<Image>().sprite == null || bg1.GetComponent<Image>().sprite.name != sprite.name))
            {
                bg1.GetComponent<Image>().sprite = sprite;
            }
            return Observable.ReturnUnit();
        }

	    protected IObservable<Unit> FxOutThenIn(Sprite sprite)
	    {
            // bg2 gets the new sprite only after bg1's fade has finished, so the two fades run
            // back to back.
            return bg1.GetComponent<UITween>().DoFade(0.3f, 0f, iTween.EaseType.easeInQuad).SelectMany(_ => {
                bg2.GetComponent<Image>().sprite = sprite;
                return bg2.GetComponent<UITween>().DoFade(0.3f, 1f, iTween.EaseType.easeInQuad);
            });
	    }

	    protected IObservable<Unit> FxInAndOut(Sprite sprite)
	    {
            // Defer holds the sprite assignment until subscription. Both fades then start
            // together, and the stream emits when both have finished.
            return Observable.Defer(() => {
                bg2.GetComponent<Image>().sprite = sprite;
                return Observable.WhenAll(bg1.GetComponent<UITween>().DoFade(0.3f, 0f, iTween.EaseType.easeInQuad), bg2.GetComponent<UITween>().DoFade(0.3f, 1f, iTween.EaseType.easeInQuad));
            });
	    }
    }
}
