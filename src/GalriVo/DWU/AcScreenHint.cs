/*
 * Shows, updates or removes a named sprite hint under the HintUI container when cast. Attribute
 * init reads seven parameters in order. The cast looks up "HintUI/HINT#" plus the hint name, then
 * creates or updates it when visible, or destroys it when not visible.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU
{
    public class AcScreenHint : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
    {
        protected string hintName = "Default";
        protected bool visible = true;
        protected string resource;
        protected string attachObjectName;
        protected float scale = 1.0f;
        protected int offsetX = 0;
        protected int offsetY = 0;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter(0, ref hintName);
            attribute.InitParameter(1, ref visible);
            attribute.InitParameter(2, ref resource);
            attribute.InitParameter(3, ref attachObjectName);
            attribute.InitParameter(4, ref scale);
            attribute.InitParameter(5, ref offsetX);
            attribute.InitParameter(6, ref offsetY);

            return Observable.ReturnUnit();
        }

        IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
        {
            // Deferred so the lookups and the sprite load happen when the cast is subscribed, not
            // when Init is called.
            return Observable.Defer(() => {
                var hint = GameWorld.Find("HintUI/HINT#" + hintName);

                if(visible) {
                    // create
                    var container = GameWorld.Find("HintUI");
                    var resSprite = Resources.Load<Sprite>(resource);

                    // If the sprite cannot be loaded, nothing changes; an existing hint stays as
                    // it was.
                    if(resSprite != null) {
                        // An existing hint with the same name is reused, and only its sprite,
                        // order, scale and position are updated.
                        if(hint == null) {
                            hint = new GameObject("HINT#" + hintName, typeof(RectTransform));
                            hint.AddComponent<CanvasGroup>();
                            hint.AddComponent<UITween>();
                            hint.transform.SetParent(container.transform);
                            // Sized to the sprite's pixel rect and anchored at the parent's
                            // centre.
                            hint.GetComponent<RectTransform>().sizeDelta = new Vector2(resSprite.rect.width, resSprite.rect.height);
                            hint.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
                            hint.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
                        }
                        // make it bottom of HintUI
                        hint.transform.SetAsFirstSibling();

                        var image = hint.GetComponent<Image>();
                        if(image == null) {
                            image = hint.AddComponent<Image>();
                        }
                        image.sprite = resSprite;

                        // scale
                        hint.transform.localScale = new Vector3(scale, scale, 1);

                        var attachObject = GameWorld.Find(attachObjectName);

                        // With no attach object found, the hint is placed at the world origin.
                        var position = Vector3.zero;
                        if(attachObject != null) {
                            position = new Vector3(attachObject.transform.position.x, attachObject.transform.position.y, attachObject.transform.position.z);
                        }
                        hint.transform.position = position;

                        // Offsets are added after placement, in anchored units, so they shift the
                        // hint away from the attach object's position.
                        var pos = hint.GetComponent<RectTransform>().anchoredPosition;
                        pos.x += offsetX;
                        pos.y += offsetY;
                        hint.GetComponent<RectTransform>().anchoredPosition = pos;
                    }
                } else if(visible == false && hint != null) {
                    // destroy
                    UnityEngine.Object.Destroy(hint);
                }

                return Observable.ReturnUnit();
            });
        }

        IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
        {
            // This cast selects no targets and yields a single null list.
            return Observable.Return((List<GameObject>)null);
        }
    }
}
