/*
 * Drives a row of character portraits for either the player or the enemy side of a battle UI. Init
 * collects the scene's numbered portrait objects as fixed slots and adds one hidden extra slot
 * behind them. SetCharacter fills the slots with sprites taken from the current wave onward.
 * PlayNextCharacter slides each portrait forward one slot and then rotates which object belongs to
 * which slot. Cast and DoDamagedFX play effects on the front portrait, slot 0. Every public method
 * except Init indexes slot 0, so Init must have found at least one object first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU {
    public class CharacterController : MonoBehaviour {
        /// <summary>
        /// The three-entry image window built by the last SetCharacter call; PlayNextCharacter
        /// compares against it to decide whether a slide animation still matches what is shown.
        /// </summary>
        protected List<string> prevImageQueue;

        /// <summary>
        /// One slot: position and scale are the slot's home layout captured by Init, while obj is
        /// whichever portrait object currently sits in it and changes after each rotation.
        /// </summary>
        protected class Character {
            public GameObject obj;
            public Vector2 position = Vector3.zero;
            public Vector3 scale = Vector3.one;
        }

        /// <summary>
        /// Slot 0 is the front portrait; higher indices sit further back, and the final entry is
        /// the hidden extra slot added by Init.
        /// </summary>
        protected List<Character> characters = new List<Character>();
        
        protected bool playerMode = true;

        /// <summary>
        /// The current wave index, reset from GemBoard by SetupCharacterImages, used as the start
        /// of the image window.
        /// </summary>
        protected int characterImagesIndex = 0;

        protected GameObject abilityCharacter;

        protected List<string> characterImages = new List<string>();

        void Awake() {
        }

        /// <summary>
        /// Searches for name1, name2, ... until a name is missing, so numbering must start at 1
        /// with no gaps; every found object starts hidden.
        /// </summary>
        public void Init(string name, bool playerMode) {
            this.playerMode = playerMode;
            if (playerMode)
                this.abilityCharacter = GameWorld.Find("UI/RoleSkill_Player");
            else
                this.abilityCharacter = GameWorld.Find("UI/RoleSkill_Enemy");
            int cindex = 1;
            while (true) {
                GameObject obj = GameObject.Find(name + cindex);
                if (obj == null) break;
                Character character = new Character();
                character.obj = obj;
                character.obj.GetComponent<CanvasGroup>().alpha = 0;
                character.position = obj.GetComponent<RectTransform>().anchoredPosition;
                character.scale = obj.transform.localScale;
                characters.Add(character);
                cindex ++;
            }
            
            // Clones the last portrait as an extra back slot that is never made visible by
            // SetCharacter. The old front object is rotated into it after a slide.
            if (characters.Count > 0) {
                Character lastCharacter = characters[characters.Count - 1];
                GameObject newCharacterObj = Instantiate(lastCharacter.obj);
                newCharacterObj.name = name + cindex;
                newCharacterObj.transform.SetParent(this.gameObject.transform);
                newCharacterObj.GetComponent<CanvasGroup>().alpha = 0;
                Character newCharacter = new Character();
                newCharacter.obj = newCharacterObj;
                newCharacter.obj.GetComponent<CanvasGroup>().alpha = 0;
                // The extra slot sits 100 units above the last slot and, given two or more slots,
                // 0.6 of their horizontal spacing further along: last x 200 and previous x 100
                // give dx 60 and x 260.
                float dx = 0;
                float dy = 100;
                if (characters.Count >= 2) {
                    dx = (characters[characters.Count - 1].position.x - characters[characters.Count - 2].position.x) * 0.6f;
                }
                newCharacter.position = new Vector2(lastCharacter.position.x + dx, lastCharacter.position.y + dy);
                newCharacter.scale = lastCharacter.scale;
                characters.Add(newCharacter);
            }
        }
                
        // Cast Ability
        public IObservable<Unit> Cast(IObservable<Unit> processOBS = null) {
            // Starting from a deferred Unit keeps slot lookup and sprite loading from happening
            // until subscription.
            return Observable.ReturnUnit()
            .SelectMany((Unit x) => {
                GameObject frontObj = characters[0].obj;
                GameObject characterObj = null;
                if (frontObj != null && frontObj.activeInHierarchy) {
                    characterObj = frontObj;
                }
                IObservable<Unit> effObs = Observable.ReturnUnit();
                if (characterObj != null) {
                    // Load Image
                    Sprite loadedSprite = Resources.Load<Sprite>(characterImages[characterImagesIndex] + "_S");
                    if (loadedSprite == null)
                        loadedSprite = Resources.Load<Sprite>(characterImages[characterImagesIndex]);
                    if (loadedSprite != null) {
                        // Find Effect Object
                        Animator anim = abilityCharacter.GetComponent<Animator>();
                        for (int i = 0; i < abilityCharacter.transform.childCount; i ++) {
                            GameObject child = abilityCharacter.transform.GetChild(i).gameObject;
                            // Only children whose names begin with "Top" receive the front
                            // portrait's sprite.
                            if (child.name.IndexOf("Top") == 0) {
                                Image img = child.GetComponent<Image>();
                                if (img != null)
                                    img.sprite = loadedSprite;
                            }
                        }

                        // The animator sits on abilityCharacter itself, so this shows the ability
                        // object for three seconds and then hides it.
                        effObs = Observable.Return(anim)
                        .SelectMany((_anim) => {
                            _anim.gameObject.SetActive(true);
                            return Observable.ReturnUnit().Delay(System.TimeSpan.FromSeconds(3))
                                .Do(__ => {
                                    _anim.gameObject.SetActive(false);
                                });
                        });
                    }
                }

                return effObs.Select(_ => characterObj);
            })
            .SelectMany((characterObj) => {
                if (processOBS != null) {
                    return processOBS.Select(_ => characterObj);
                }
                return Observable.Return(characterObj);
            })
            .Finally(() => {
                abilityCharacter.SetActive(false);
            })
            .AsUnitObservable();
        }

        public IObservable<Unit> DoDamagedFX() {
            return Observable.ReturnUnit()
            .SelectMany((_) => {
                GameObject frontObj = characters[0].obj;
                if (frontObj != null && frontObj.activeInHierarchy) {
                    Image image = frontObj.GetComponent<Image>();

                    // Shake and blink run together and WhenAll finishes once both are done.
                    var shakeObs = frontObj.GetComponent<UITween>().DoShake(0.3f, 20f, 5f).AsUnitObservable();
                    // Each pass shows red for 0.1 seconds then white for 0.05 seconds; Take(2)
                    // stops after two passes and LastOrDefault emits a single value at the end.
                    var blinkObs = Observable.ReturnUnit()
                    .Do(__ => {
                        image.color = 
                             Color.red;
                    })
                    .Delay(System.TimeSpan.FromSeconds(0.1f))
                    .Do(__ => {
                        image.color = 
                        Color.white;
                    })
                    .Delay(System.TimeSpan.FromSeconds(0.05f))
                    .Repeat()
                    .Take(2)
                    .LastOrDefault().AsUnitObservable();

                    return Observable.WhenAll(new IObservable<Unit>[]{shakeObs, blinkObs});
                }

                // If the front object is missing or inactive there is no effect and the observable
                // completes at once.
                return Observable.ReturnUnit();
            });
        }

        public string GetMainCharacterPath() {
            return characterImages[characterImagesIndex];
        }

        /// <summary>
        /// Builds one image path per wave; a wave with no player or enemy config for this side
        /// yields an empty string, so list indices keep matching wave indices.
        /// </summary>
        protected void SetupCharacterImages() {
            characterImages.Clear();
            foreach (WaveConfig waveConfig in StageManager.GetInstance().GemBoardConfig.waves) {
                string image = string.Empty;
                if (playerMode && waveConfig.player != null) {
                    image = waveConfig.player.image;
                }
                else if (!playerMode && waveConfig.enemy != null) {
                    image = waveConfig.enemy.image;
                }
                characterImages.Add(image);
            }
            characterImagesIndex = GemBoard.GetInstance().currentWaveIndex.Value;
            // Stops running tweens and clears a red damage tint before slots are repositioned.
            ResetStatus();
        }

        public void ResetStatus() {
            foreach (Character character in characters) {
                character.obj.GetComponent<UITween>().Stop();
                character.obj.GetComponent<Image>().color = Color.white;
            }
        }

        public IObservable<Unit> SetCharacter(bool visible = true) {
            // Defer delays reading the wave state until subscription, so it sees the wave index
            // current at that time.
            return Observable.Defer(() => {
                SetupCharacterImages();
                List<string> prevImages = new List<string>();
                // Takes three image paths from the current wave on. An entry becomes empty past
                // the list's end, after an empty entry, or when it repeats the one before it.
                // Paths a, a, b give a, empty, empty, because once one entry is empty all later
                // ones are too.
                for (int i = characterImagesIndex + 3, index = characterImagesIndex; index < i; index++) {
                    if (index >= characterImages.Count ||
                        //  去重
                        (prevImages.Count != 0 && (prevImages[prevImages.Count - 1] == string.Empty || prevImages[prevImages.Count - 1] == characterImages[index]))) {
                        prevImages.Add(string.Empty);
                    }
                    else {
                        prevImages.Add(characterImages[index]);
                    }
                }
                this.prevImageQueue = new List<string>(prevImages.ToArray());
                for (int i = 0; i < characters.Count; i++) {
                    Character character = characters[i];
                    // Front slot gets the highest sorting order so it draws over the slots behind
                    // it.
                    character.obj.GetComponent<Canvas>().sortingOrder = characters.Count - i;
                    character.obj.transform.localScale = character.scale;
                    character.obj.transform.localPosition = new Vector3(character.position.x, character.position.y, 0);
                    Sprite sprite = null;
                    if (!string.IsNullOrEmpty(prevImages[i])) {
                        sprite = Resources.Load<Sprite>(prevImages[i]);
                    }
                    float newAlpha = 0;
                    // The last slot stays hidden even when it has a sprite; it only serves as the
                    // back position a portrait cycles into.
                    if (sprite != null && visible && i < characters.Count - 1)
                        newAlpha = 1;
                    if (character.obj.GetComponent<CanvasGroup>().alpha != newAlpha)
                        character.obj.GetComponent<CanvasGroup>().alpha = newAlpha;
                    Image image = character.obj.GetComponent<Image>();
                    // Skips reassigning when the loaded sprite has the same name as the shown one.
                    if (sprite == null || image.sprite == null || image.sprite.name != sprite.name) {
                        image.sprite = sprite;
                    }
                }

                return Observable.ReturnUnit();
            });
        }

        public IObservable<Unit> PlayNextCharacter() {
            float time = 0.5f;
            // Reloads image paths so characterImagesIndex reflects the wave just reached.
            SetupCharacterImages();
            
            // 检查状态是否和当前状态一致
            if (this.prevImageQueue != null) {
                List<string> prevImages = new List<string>();
                for (int i = characterImagesIndex + 3, index = characterImagesIndex; index < i; index++) {
                    if (index >= characterImages.Count ||
                        //  去重
                        (prevImages.Count != 0 && (prevImages[prevImages.Count - 1] == string.Empty || prevImages[prevImages.Count - 1] == characterImages[index]))) {
                        prevImages.Add(string.Empty);
                    }
                    else {
                        prevImages.Add(characterImages[index]);
                    }
                }
                bool needForceSetup = false;
                // Since the window has three entries this compares only the new front image with
                // the old second slot. If they differ, the slide would show the wrong portrait, so
                // the slots are simply refilled without animation. On the first call there is no
                // stored window and the check is skipped.
                for (int i = 0; i < prevImages.Count - 2; i ++) {
                    if (prevImages[i] != this.prevImageQueue[i + 1]) {
                        needForceSetup = true;
                        break;
                    }
                }
                
                if (needForceSetup)
                    return SetCharacter(true);
            }

            return Observable.ReturnUnit().SelectMany(_ => {
                List<IObservable<Unit>> obsList = new List<IObservable<Unit>>();
            
                for (int i = 0; i < characters.Count; i ++) {
                    IObservable<Unit> obs = Observable.Return(i)
                    .SelectMany((int index) => {
                        List<IObservable<Unit>> subList = new List<IObservable<Unit>>();
                        Character character = characters[index];
                        Character nextCharacter = null;

                        bool isLast = index == characters.Count - 1;

                        if (isLast) {
                            nextCharacter = characters[0];
                        }
                        else {
                            nextCharacter = characters[index + 1];
                        }

                        // The front object cannot move to the last slot visibly, so it keeps
                        // moving away by one slot spacing while fading out. Slots at x 0 and 100
                        // give dx -100, ending at x -100.
                        if (isLast) {
                            // 最后一张图先偏移再移动到最前
                            // 计算偏移
                            float dx = 0;
                            if (characters.Count >= 2) {
                                dx = characters[0].position.x - characters[1].position.x;
                            }
                            subList.Add(characters[0].obj.GetComponent<UITween>().DoMove(time, characters[0].position.x + dx, characters[0].position.y, iTween.EaseType.easeInQuad));
                            subList.Add(characters[0].obj.GetComponent<UITween>().DoFade(time, 0, iTween.EaseType.easeInQuad));
                        }
                        else {
                            // Each back portrait takes over the position and scale of the slot in
                            // front of it.
                            subList.Add(nextCharacter.obj.GetComponent<UITween>().DoMove(time, characters[index].position.x, characters[index].position.y, iTween.EaseType.easeInQuad));
                            subList.Add(nextCharacter.obj.GetComponent<UITween>().DoScale(time, characters[index].scale.x, characters[index].scale.y, iTween.EaseType.easeInQuad));

                            // 透明度变化
                            if (nextCharacter.obj.GetComponent<Image>().sprite != null && nextCharacter.obj.GetComponent<CanvasGroup>().alpha == 0) {
                                subList.Add(nextCharacter.obj.GetComponent<UITween>().DoFade(time, 1, iTween.EaseType.easeInQuad));
                            }
                        }

                        return Observable.WhenAll(subList);
                    });

                    obsList.Add(obs);
                }

                return Observable.WhenAll(obsList)
                .Do(__ => {
                    GameObject head = characters[0].obj;
                    for (int i = 0; i < characters.Count; i ++) {
                        if (i == characters.Count - 1) {
                            characters[i].obj = head;
                        }
                        else {
                            characters[i].obj = characters[i + 1].obj;
                        }
                    }
                })
                .SelectMany(__ => {
                    // Snaps every object to its new slot's home layout, puts the old front object
                    // in the hidden back slot and loads sprites for the next window.
                    return SetCharacter(true);
                });
            });
        }

        public void Hide() {
            characters.ForEach((Character character) => {
                character.obj.GetComponent<CanvasGroup>().alpha = 0;
            });
        }
    }
}
