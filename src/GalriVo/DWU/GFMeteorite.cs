/*
 * Fills the board in two passes: GFRandom.Fill(false) runs first, then a meteorite gem of a
 * configured kind is dropped into up to fillQty random columns whose top cell is empty.
 * MeteoriteFill picks the columns and runs the drops either one after another or all at once.
 * MeteoriteFillDown decides a single step, plays a hit when the fall stops or bends, moves the gem
 * and calls itself again until no step is left. When MeteoriteFill reports true, a finish ability
 * is cast before the fill reports true. The gem kind, abilities, count and mode all come from
 * Init's parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using GalriVo;


namespace GalriVo.DWU
{
    public class GFMeteorite : MonoBehaviour, IGameAttributeInterface, IGemBoardFillInterface
    {
        /// <summary>
        /// How many meteorites one fill may drop, capped by the number of columns whose row 0 is
        /// empty.
        /// </summary>
        protected int fillQty = 1;

        /// <summary>
        /// When true, drops run one after another and may move diagonally or sideways; when false,
        /// they all start together and only move straight down.
        /// </summary>
        protected bool slideMode = true;

        /// <summary>
        /// Kind of gem built for each meteorite, passed to GemBoard.BuildGem.
        /// </summary>
        protected int gemID;

        /// <summary>
        /// Ability cast with the meteorite as target each time its fall stops or bends.
        /// </summary>
        protected int hitAbility;

        /// <summary>
        /// Ability cast with no target once, after a fill in which MeteoriteFill reported true.
        /// </summary>
        protected int finishAbility;

        #region Attribute
        /// <summary>
        /// Reads parameters 0 to 4 into the gem kind, hit ability, finish ability, count and slide
        /// mode; the field initializers are the values these fields hold before this runs.
        /// </summary>
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {

            attribute.InitParameter<int>(AttributeConfig.PARAMETER_0, ref gemID);
            attribute.InitParameter<int>(AttributeConfig.PARAMETER_1, ref hitAbility);
            attribute.InitParameter<int>(AttributeConfig.PARAMETER_2, ref finishAbility);
            attribute.InitParameter<int>(AttributeConfig.PARAMETER_3, ref fillQty);
            attribute.InitParameter<bool>(AttributeConfig.PARAMETER_4, ref slideMode);
            return Observable.ReturnUnit();
        }
        #endregion

        #region IGemBoardFillInterface
        IObservable<bool> IGemBoardFillInterface.FillGems()
        {
            // The result of GFRandom.Fill(false) is ignored; only MeteoriteFill's result decides
            // whether the finish ability is cast and what is reported.
            return GFRandom
                .Fill(false)
                .SelectMany((bool _) =>
                {
                    return MeteoriteFill();
                })
                .SelectMany((bool hasFill) =>
                {
                    if (hasFill)
                    {
                        // The finish ability is cast and true is passed on only after the cast
                        // completes; on false the cast is skipped.
                        return AbilityManager.GetInstance()
                            .Cast(finishAbility, null)
                            .Select((Unit __) =>{
                                return hasFill;
                            });
                    }
                    return Observable.Return(hasFill);
                });
            
            
        }

        protected IObservable<bool> MeteoriteFill()
        {
            // Only columns whose row 0 is empty can take a meteorite, since each gem is built at
            // row -1 of that column and first steps down into row 0.
            var fillColIndexList = new List<int>();
            for (var colIndex = 0; colIndex < GemBoard.GetInstance().numCols; colIndex++)
            {
                var topGem = GemBoard.GetInstance().GetGem(colIndex, 0);
                if (topGem == null)
                {
                    fillColIndexList.Add(colIndex);
                }
            }
            // With no open column, nothing is delayed or animated and the fill reports false.
            if (fillColIndexList.Count == 0)
            {
                return Observable.Return(false);
            }

            // After a 0.3 s pause the columns are drawn; from here the result is always true, even
            // when a drop fails.
            return Observable.ReturnUnit()
                .Delay(TimeSpan.FromSeconds(0.3f))
                    .SelectMany(_ =>
                    {
                        var obss = new List<IObservable<Unit>>();
                        // Draws without repeats, since each picked column is removed from the
                        // list. With five open columns and fillQty 2, two distinct columns get a
                        // meteorite; with fillQty 8, all five do.
                        while (obss.Count < fillQty && fillColIndexList.Count > 0)
                        {
                            var randomIndex = UnityEngine.Random.Range(0, fillColIndexList.Count);
                            var pickedCol = fillColIndexList[randomIndex];
                            fillColIndexList.RemoveAt(randomIndex);
                            var obs = Observable
                                .Return(pickedCol)
                                .SelectMany(colIndex =>
                                {
                                    var gem = GemBoard.GetInstance().BuildGem(gemID, colIndex, -1);
                                    var fallEffect = EffectManager.GetInstance().Play("Prefabs/Effects/GemAct_FallDown", null);
                                    // This name lets MeteoriteFillDown find the effect under the
                                    // gem and stop it when the fall is interrupted.
                                    fallEffect.name = "FallEffect";
                                    fallEffect.transform.SetParent(gem.transform);
                                    fallEffect.transform.localPosition = Vector3.zero;
                                    return MeteoriteFillDown(gem);
                                });
                            obss.Add(obs);
                        }
                        // Concat subscribes to each drop only after the previous one completes, so
                        // in slide mode each meteorite is built and moved only once the one before
                        // has settled; WhenAll starts every drop at once.
                        if (slideMode)
                        {
                            // LastOrDefault reduces the sequence of drops to a single unit.
                            return Observable.Concat(obss).LastOrDefault();
                        }
                        else
                        {
                            return Observable.WhenAll(obss);
                        }
                    })
                .Catch((Exception err) =>
                    {
                        return Observable.ReturnUnit();
                    })
                .Select(_ =>
                    {
                        return true;
                    });
        }

        /// <summary>
        /// Moves a gem by one cell and recurses until it has nowhere to go. prevMoveCol and
        /// prevMoveRow hold the previous step's offset; the first call passes 0, 0, which rules out
        /// a hit on the first step.
        /// </summary>
        protected IObservable<Unit> MeteoriteFillDown(GameObject gem, int prevMoveCol = 0, int prevMoveRow = 0)
        {
            return Observable.Return(gem)
                .SelectMany((GameObject g) =>
                {

                    var gemBase = g.GetComponent<GemBase>();
                    // Each level adds its own GemBlockDisabler to the gem; a level that moves
                    // removes its own one only after all deeper steps have completed.
                    var disabler = g.AddComponent<GemBlockDisabler>();
                    disabler.Init();
                    var findWay = false;
                    var gemGrid = g.GetComponent<GemGrid>();
                    var fillColIndex = gemGrid.colIndex;
                    var fillRowIndex = gemGrid.rowIndex;
                    var currMoveCol = 0;
                    var currMoveRow = 0;
                    // Tries straight down, then down-right, then down-left, and takes the first
                    // target that is on the board and holds no gem. Outside slide mode only
                    // straight down is tried. A negative target row never occurs, because every
                    // offset here goes one row down from a row of at least -1.
                    for (var direction = 1; direction <= 3; direction++)
                    {
                        if ((!slideMode) && (direction > 1))
                        {
                            break;
                        }
                        int currColOffset = 0;
                        int currRowOffset = 0;

                        switch (direction)
                        {
                            case 1://Down
                                currColOffset = 0;
                                currRowOffset = 1;
                                break;
                            case 2://Down-Right
                                currColOffset = 1;
                                currRowOffset = 1;
                                break;
                            case 3://Down-Left
                                currColOffset = -1;
                                currRowOffset = 1;
                                break;
                        }
                        fillColIndex = gemGrid.colIndex + currColOffset;
                        fillRowIndex = gemGrid.rowIndex + currRowOffset;
                        // Off-board targets are skipped, so a gem in the last column never tries
                        // down-right.
                        if (fillColIndex < 0 || fillColIndex >= GemBoard.GetInstance().numCols || fillRowIndex >= GemBoard.GetInstance().numRows)
                        {
                            continue;
                        }
                        var targetGem = GemBoard.GetInstance().GetGem(fillColIndex, fillRowIndex);
                        if (targetGem == null)
                        {
                            findWay = true;
                            currMoveCol = currColOffset;
                            currMoveRow = currRowOffset;
                            break;
                        }
                    }
                    // When no downward cell is free, slide mode searches the gem's own row for the
                    // nearest column with an empty cell in the next row, with no gem in between;
                    // this needs a next row to exist.
                    var checkRowIndex = gemGrid.rowIndex + 1;
                    if (slideMode
                        && (!findWay)
                        && checkRowIndex < GemBoard.GetInstance().numRows)
                    {
                        GameObject tmpGem = null;
                        // 99 stands for "no gap found on this side". Each side keeps the nearest
                        // qualifying column.
                        int rightMinGemOffset = 99;
                        // Right scan: stops at the board edge or at the first gem in the current
                        // row, and records the distance to the first column whose cell below is
                        // empty.
                        var tmpChkCol = gemGrid.colIndex;
                        while (true)
                        {
                            tmpChkCol++;
                            if (tmpChkCol < 0 || tmpChkCol >= GemBoard.GetInstance().numCols)
                            {
                                break;
                            }
                            tmpGem = GemBoard.GetInstance().GetGem(tmpChkCol, gemGrid.rowIndex);
                            if (tmpGem != null)
                            {
                                break;
                            }
                            tmpGem = GemBoard.GetInstance().GetGem(tmpChkCol, checkRowIndex);
                            if (tmpGem == null)
                            {
                                rightMinGemOffset = tmpChkCol - gemGrid.colIndex;
                                break;
                            }
                        }
                        int leftMinGemOffset = 99;
                        // Left scan, mirroring the right one; its offset comes out negative.
                        tmpChkCol = gemGrid.colIndex;
                        while (true)
                        {
                            tmpChkCol--;
                            if (tmpChkCol < 0 || tmpChkCol >= GemBoard.GetInstance().numCols)
                            {
                                break;
                            }
                            tmpGem = GemBoard.GetInstance().GetGem(tmpChkCol, gemGrid.rowIndex);
                            if (tmpGem != null)
                            {
                                break;
                            }
                            tmpGem = GemBoard.GetInstance().GetGem(tmpChkCol, checkRowIndex);
                            if (tmpGem == null)
                            {
                                leftMinGemOffset = tmpChkCol - gemGrid.colIndex;
                                break;
                            }
                        }
                        // The nearer side wins, and the gem moves just one column toward it; the
                        // recursion repeats the search after every step. A left gap at -2 and a
                        // right one at 3 give 2 < 3, so the gem moves left. Equal distances such
                        // as -2 and 2 reach the last branch, where -2 < 2 again prefers left. When
                        // neither side found a gap, both are 99 and no branch sets findWay.
                        if (Math.Abs(leftMinGemOffset) < Math.Abs(rightMinGemOffset))
                        {
                            findWay = true;
                            fillColIndex = gemGrid.colIndex - 1;
                            fillRowIndex = gemGrid.rowIndex;
                            currMoveCol = -1;
                            currMoveRow = 0;
                        }
                        else if (Math.Abs(leftMinGemOffset) > Math.Abs(rightMinGemOffset))
                        {
                            findWay = true;
                            fillColIndex = gemGrid.colIndex + 1;
                            fillRowIndex = gemGrid.rowIndex;
                            currMoveCol = 1;
                            currMoveRow = 0;
                        }
                        else if (leftMinGemOffset < rightMinGemOffset)
                        {
                            findWay = true;
                            fillColIndex = gemGrid.colIndex - 1;
                            fillRowIndex = gemGrid.rowIndex;
                            currMoveCol = -1;
                            currMoveRow = 0;
                        }
                    }
                    var obs = Observable.ReturnUnit();
                    var playHit = false;
                    // A hit plays when a downward fall ends or turns sideways, when a straight
                    // fall turns diagonal, or when a diagonal fall switches direction. A previous
                    // step of (0,1) and a current one of (1,1) match the second case; (1,1)
                    // followed by (1,1) plays nothing.
                    if (prevMoveRow >= 1 && currMoveRow == 0)
                    {
                        playHit = true;
                    }
                    else if (prevMoveRow >= 1 && currMoveRow >= 1 && prevMoveCol == 0 && currMoveCol != 0)
                    {
                        playHit = true;
                    }
                    else if (prevMoveRow >= 1 && currMoveRow >= 1 && prevMoveCol != 0 && currMoveCol != 0 && prevMoveCol != currMoveCol)
                    {
                        playHit = true;
                    }
                    if (playHit)
                    {
                        obs = obs.Do((Unit x) =>
                            {
                                // This delayed stop of the fall effect is subscribed on its own
                                // and is not part of obs, so the shake does not wait for it.
                                Observable.Return(gem).Delay(TimeSpan.FromSeconds(0.2f))
                                    .Do((GameObject gg)=>{
                                        var fallEffect = gg.transform.Find("FallEffect");
                                        if (fallEffect != null)
                                        {
                                            EffectManager.GetInstance().StopForce(fallEffect.gameObject);
                                        }
                                    }).Subscribe();

                            })
                            .SelectMany((Unit _) =>
                            {
                                // The shake and the hit ability run in sequence, and any move
                                // below starts only after the ability's cast completes.
                                return gem.GetComponent<UITween>().DoShake(0.3f, 20, 5);
                            })
                            .SelectMany((Unit _) =>
                            {
                                return AbilityManager.GetInstance().Cast(hitAbility, gem);
                            });
                    }

                    if (findWay)
                    {
                        obs = obs.SelectMany((Unit _) =>
                            {
                                // The board position changes first, then the fill waits on the
                                // 0.05 s move.
                                GemBoard.GetInstance().SetObjPosition(gem, fillColIndex, fillRowIndex);
                                return gem.GetComponent<GemMovement>().MoveBackAsObservable(0.05f);
                            });
                    }
                    if (findWay)
                    {
                        obs = obs.SelectMany((Unit _) =>
                            {
                                // The recursion passes this step's offset as the previous one; the
                                // chain ends at the first level that finds no way.
                                return MeteoriteFillDown(gem, currMoveCol, currMoveRow);
                            })
                        .Do((Unit _) =>
                            {
                                disabler.Remove();
                            });
                    }
                    return obs;
                })
            .Catch((Exception err) =>
                {
                    return Observable.ReturnUnit();
                })
            .AsUnitObservable();
        }
        #endregion

    }
}
