/*
 * Replaces every gem on the board with a configured pattern. All existing gems are removed and
 * destroyed first, then one gem is built for every cell from the gems list, either of a given kind
 * or random. fx chooses the effects: whether destroyed gems fade out, and whether new gems drop in
 * from above, fade in or just appear. The fill always reports true once every build has finished.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU
{
    public class GFPattern : MonoBehaviour, IGameAttributeInterface, IGemBoardFillInterface
    {
        /// <summary>
        /// 0 means no fade-out and new gems appear directly; 1 means fade-out and a drop from six
        /// rows above; 2 means fade-out and a fade-in; any other value means fade-out and direct
        /// appearance.
        /// </summary>
        protected int fx = 1;

        /// <summary>
        /// Pattern of gem kinds, read through GridsConfig by column and row; a kind of 0 or below
        /// yields a random gem.
        /// </summary>
        protected List<int> gems;

        #region Attribute
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            // Parameter 0 is the pattern and parameter 1 the effect mode.
            attribute.InitParameter<List<int>>(AttributeConfig.PARAMETER_0, ref gems);
            attribute.InitParameter<int>(AttributeConfig.PARAMETER_1, ref fx);
            return Observable.ReturnUnit();
        }
        #endregion

        #region IGemBoardFillInterface

        IObservable<bool> IGemBoardFillInterface.FillGems()
        {
            var destroyObss = new List<IObservable<Unit>>();
            // Only gems that have a GemBase and that the board has not already marked as removed
            // are destroyed.
            GemBoard
            .GetInstance().gems.ForEach((GameObject gem) => {
                var destroyableComponent = gem.GetComponent<GemBase>();
                if (destroyableComponent != null && !GemBoard.GetInstance().isRemoved(gem))
                {
                    destroyObss.Add(DestroyGem(gem));
                }
            });

            var destroyAllObs = Observable.WhenAll(destroyObss);

            var gridsConfig = new GridsConfig<int>();
            gridsConfig.Set(gems, 0);

            var buildObss = new List<IObservable<Unit>>();
            // These observables only hold the build work for each cell; nothing is created until
            // they are subscribed.
            for (var col = 0; col < GemBoard.GetInstance().numCols; col++)
            {
                for (var row = 0; row < GemBoard.GetInstance().numRows; row++)
                {
                    var gemID = gridsConfig.Get(col, row);
                    buildObss.Add(BuildGem(gemID, col, row));
                }
            }
            var buildAllObs = Observable.WhenAll(buildObss);
            // Builds are subscribed inside SelectMany, so each cell is built only after all
            // destroy observables have completed.
            return destroyAllObs.SelectMany((Unit _) =>
            {
                return buildAllObs;
            })
                .Select((Unit _) =>
                {
                    return true;
                });
        }


        private IObservable<Unit> DestroyGem(GameObject gem)
        {
            // Defer keeps RemoveObj from running while ForEach is still walking the board's gem
            // list; removal happens on subscription.
            var obs =  Observable.Defer(() => {
                GemBoard.GetInstance().RemoveObj(gem);
                return Observable.ReturnUnit();
            });
            // When a fade is used, the gem is removed from the board first, then fades out, and
            // only then is destroyed.
            if (fx != 0)
            {
                obs = obs.SelectMany ((Unit _) => {
                    return gem.GetComponent<UITween> ().DoFade (0.3f, 0,iTween.EaseType.easeInQuad);
                });
            }
            obs = obs.SelectMany((Unit _) =>
            {
                return GemBoard.GetInstance().Destroy(gem);
            });
            return obs;
        }

        private IObservable<Unit> BuildGem(int gemID, int colIndex, int rowIndex)
        {
            // Only 1 and 2 pick an animated build; every other value builds directly.
            if (fx == 1)
            {
                return BuildGemWithMove(gemID, colIndex, rowIndex);
            }
            else if (fx == 2)
            {
                return BuildGemWithFade(gemID, colIndex, rowIndex);
            }
            else
            {
                return BuildGemWithDirect(gemID, colIndex, rowIndex);
            }
        }


        protected IObservable<Unit> BuildGemWithDirect(int gemID, int colIndex, int rowIndex)
        {
            return Observable.Defer(() =>
            {
                CreateGem(gemID, colIndex, rowIndex);
                return Observable.ReturnUnit();
            });
        }
        protected IObservable<Unit> BuildGemWithMove(int gemID, int colIndex, int rowIndex)
        {
            return Observable.ReturnUnit()
                .SelectMany((Unit _) =>
                {
                    // CreateGem places the gem six rows above its cell; the position is then set
                    // to the real cell, and the build waits on MoveBackAsObservable(0.6f).
                    var gem = CreateGem(gemID, colIndex, rowIndex - 6);
                    GemBoard.GetInstance().SetObjPosition(gem, colIndex,rowIndex);
                    return gem.GetComponent<GemMovement>().MoveBackAsObservable(0.6f);
                });
        }

        protected IObservable<Unit> BuildGemWithFade(int gemID, int colIndex, int rowIndex)
        {
            return Observable.ReturnUnit().SelectMany ((Unit _) => {
                var gem = CreateGem(gemID, colIndex, rowIndex);
                var canvasGroup = gem.GetComponent<CanvasGroup>();
                if(canvasGroup == null)
                {
                    canvasGroup = gem.AddComponent<CanvasGroup>();
                }
                // Alpha is forced to 0 so the gem starts invisible, and the 0.3 s fade brings it
                // to 1.
                gem.GetComponent<CanvasGroup>().alpha = 0.0f;
                return gem.GetComponent<UITween>().DoFade(0.3f, 1,iTween.EaseType.easeInQuad);
            });
        }

        protected GameObject CreateGem(int id, int colIndex, int rowIndex)
        {
            GameObject gem = null;
            // A kind above 0 builds that exact gem; a kind of 0 or below takes a random gem for
            // the cell.
            if (id > 0)
            {
                gem = GemBoard.GetInstance().BuildGem(id, colIndex, rowIndex);
            }
            else
            {
                gem = GemBoard.GetInstance().TakeRandomGem(colIndex, rowIndex);
            }
            GemBoard.GetInstance().SetObjPosition(gem, colIndex, rowIndex);
            return gem;
        }
        #endregion
    }
}
