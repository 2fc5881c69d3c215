/*
 * Places a boss piece that covers several board cells and drops it onto the board. Init reads the
 * anchor cell and the size from the attribute config, and checks and places the area through Set
 * and IsValid. It then creates a placeholder piece for every covered cell, passing this object to
 * each, and runs the summon animation that clears whatever else sat under the boss. The dummys
 * list is shared state: Set moves its entries cell by cell, and IsMine reads it so that checking
 * and clearing skip the boss's own pieces. colIndex and rowIndex are read from the GemGrid
 * component on every access.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UniRx;

namespace GalriVo.DWU
{
    public class GemBoss : MonoBehaviour , IGameAttributeInterface, IGameStatusAtDestroy
    {
        /// <summary>
        /// Size of the covered area in cells, counted from the anchor, which is the lowest column
        /// and row index. A 2x3 boss at (4,1) spans columns 4–5 and rows 1–3.
        /// </summary>
        public int numCols = 1;
        public int numRows = 1;
        /// <summary>
        /// Placeholder pieces in column-major order. Entry k is always paired with the k-th cell
        /// that Set visits.
        /// </summary>
        protected List<GameObject> dummys = new List<GameObject>();

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            GridData grid = null;
            // Parameter 0 is the anchor cell. Parameters 1 and 2 replace the default 1x1 size.
            attribute.InitParameter<GridData>(0, ref grid);
            attribute.InitParameter<int>(1, ref numCols);
            attribute.InitParameter<int>(2, ref numRows);

            // Set must succeed before anything is created. With no grid, or with a rejected area,
            // nothing is placed or summoned and Init ends with a single Unit. Since dummys is
            // still empty here, this first call positions only the boss object itself.
            if (grid != null && Set(grid.colIndex, grid.rowIndex))
            {
                // Cells are visited column-major. A 2x2 boss at (3,4) visits (3,4), (3,5), (4,4)
                // and (4,5), the same order Set uses, so each dummy goes back to the cell it was
                // made for.
                for (int col = colIndex; col < colIndex + numCols; col++)
                {
                    for (int row = rowIndex; row < rowIndex + numRows; row++)
                    {
                        // Each creation is subscribed straight away, and its object is appended to
                        // dummys when it emits.
                        GemBoard.GetInstance().CreateDummyGem(col, row, gameObject).Do(obj =>
                        {
                            dummys.Add(obj);
                        }).Subscribe();
                    }
                }
                // Placing the boss again moves the dummies added so far into their cells beside
                // the boss.
                Set(grid.colIndex, grid.rowIndex);
                return SummonGemBoss();
            }

            return Observable.ReturnUnit();
        }

        IObservable<Unit> IGameStatusAtDestroy.Trigger(GameObject obj)
        {
            // Reacts only to the boss's own destruction. For any other object it completes at once
            // with a single Unit.
            if (obj == gameObject)
            {
                return Observable.Defer(() =>
                {
                    List<IObservable<Unit>> observables = new List<IObservable<Unit>>();
                    
                    return Observable.WhenAll(observables);
                });
            }
            return Observable.ReturnUnit();
        }

        public int colIndex
        {
            get
            {
                return GetComponent<GemGrid>().colIndex;
            }
            set { }
        }

        public int rowIndex
        {
            get
            {
                return GetComponent<GemGrid>().rowIndex;
            }
            set { }
        }

        /// <summary>
        /// Returns false without moving anything when IsValid rejects the area. Otherwise it places
        /// the boss at the anchor, then walks the area column-major and gives the k-th dummy the
        /// k-th cell. Cells beyond the number of existing dummies are skipped, so with an empty
        /// list only the boss moves.
        /// </summary>
        public bool Set(int colIndex, int rowIndex)
        {
            if (!IsValid(colIndex, rowIndex))
            {
                return false;
            }
            GemBoard.GetInstance().SetObjPosition(gameObject, colIndex, rowIndex);
            int index = 0;
            for (int col = colIndex; col < colIndex+numCols; col++)
            {
                for (int row = rowIndex; row < rowIndex+numRows; row++)
                {
                    if (index < dummys.Count)
                    {
                        GemBoard.GetInstance().SetObjPosition(dummys[index], col, row);
                        index++;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Any cell off the board fails the whole area, and so does a cell held by a dummy of
        /// another piece. Empty cells, non-dummy pieces and this boss's own pieces are fine.
        /// </summary>
        public bool IsValid(int colIndex, int rowIndex)
        {
            for (int col = colIndex; col < colIndex + numCols; col++)
            {
                for (int row = rowIndex; row < rowIndex + numRows; row++)
                {
                    // A single cell off the board rejects the whole area. A 2-wide boss anchored
                    // at column 5 on a 6-column board fails on column 6.
                    if (col < 0 || row < 0 || col >= GemBoard.GetInstance().numCols || row >= GemBoard.GetInstance().numRows)
                    {
                        return false;
                    }
                    GameObject obj = GemBoard.GetInstance().GetGem(col, row);
                    if (obj == null)
                    {
                        continue;
                    }
                    if (obj.GetComponent<GemDummy>() == null)
                    {
                        continue;
                    }
                    else if (IsMine(obj))
                    {
                        continue;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares references, so it is true only for this boss object or one of its own dummies,
        /// never for another boss's dummy.
        /// </summary>
        public bool IsMine(GameObject obj)
        {
            if (obj == gameObject)
            {
                return true;
            }
            foreach(GameObject d in dummys)
            {
            	if (obj == d)
	            {
	                return true;
	            }
            }
            return false;
        }

        /// <summary>
        /// Drop-in sequence: size the boss, fall from above, shake, then clear every piece
        /// beneath it that is not its own.
        /// </summary>
        protected IObservable<Unit> SummonGemBoss()
        {
            // Runs in three stages, and each stage starts only after the previous tween completes.
            // All the work sits inside the lambdas, so nothing moves until the result is
            // subscribed.
            return Observable.ReturnUnit()
                .SelectMany(_ => {
                    GemGrid gridComp = GetComponent<GemGrid>();
                    CanvasGroup canvas = gameObject.GetComponent<CanvasGroup>();
                    

                    // The size covers the cells plus the gaps between them. With gap 10, gem width
                    // 100 and numCols 2, the width is 10*1 + 100*2 = 210.
                    float width = GemBoard.GetInstance().gemGap * (numCols - 1) + GemBoard.GetInstance().GetGemSize().x * numCols;
                    float height = GemBoard.GetInstance().gemGap * (numRows - 1) + GemBoard.GetInstance().GetGemSize().y * numRows;
                    GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);

                    Vector2 posA = GemBoard.GetInstance().GetGemPosition(gridComp.colIndex, gridComp.rowIndex);
                    Vector2 posB = GemBoard.GetInstance().GetGemPosition(gridComp.colIndex+numCols-1, gridComp.rowIndex+numRows-1);
                    
                    // Midpoint between the first and last covered cell positions, which is the
                    // centre of the area.
                    Vector2 posSet = new Vector2(posA.x + (posB.x-posA.x) / 2, posA.y + (posB.y-posA.y) / 2);
                    
                    // The start point sits straight above the target at a fixed distance built
                    // from the gap and the gem height, so the boss falls vertically for 0.8s with
                    // ease-in.
                    float yMove = GemBoard.GetInstance().gemGap * 7 + GemBoard.GetInstance().GetGemSize().y * 8;
                    
                    Vector2 posFirst = new Vector2(posSet.x, posSet.y + yMove);

                    gameObject.transform.localPosition = new Vector3(posFirst.x, posFirst.y);
                    
                    return GetComponent<UITween>().DoMove(0.8f, posSet.x, posSet.y, iTween.EaseType.easeInQuad);
                })
                .SelectMany(_ => {
                    return GetComponent<UITween>().DoShake(0.3f, 20, 5);
                })
                .SelectMany(_ => {
                    // Every foreign piece gets its own chain. WhenAll runs them together, so this
                    // stage ends only after each of those pieces is gone.
                    List<IObservable<Unit>> observables = new List<IObservable<Unit>>();

                    for (int col = colIndex; col < colIndex + numCols; col++)
                    {
                        for (int row = rowIndex; row < rowIndex + numRows; row++)
                        {
                            List<GameObject> objs = GemBoard.GetInstance().GetGems(col, row);
                            foreach (GameObject obj in objs)
                            {
                                // The boss and the dummies that stand for it are kept.
                                if (IsMine(obj))
                                {
                                    continue;
                                }
                                // For each piece, in order: run its IGameStatusAtDestroy handlers
                                // one after another, fade it to transparent over 0.3s, take it off
                                // the board, run the IGameStatusAtDestroyDone handlers, then
                                // destroy it.
                                IObservable<Unit> clear = Observable.Return(obj)
                                    .SelectMany(o => {
                                        return GameRxUtil.DoRxComponentsBySequence<IGameStatusAtDestroy, Unit>(GameObjectType.ALL, "Trigger", new System.Object[] { o }, o)
                                            .Select(__ => {
                                                return o;
                                            });
                                    }).Where(o => {
                                        return o != null;
                                    }).SelectMany(o => {
                                        return o.GetComponent<UITween>().DoFade(0.3f, 0, iTween.EaseType.easeInQuad).Select(__ => {
                                            return o;
                                        });
                                    }).Do(o => {
                                        GemBoard.GetInstance().RemoveObj(o);
                                    }).SelectMany(o => {
                                        return GameRxUtil.DoRxComponentsBySequence<IGameStatusAtDestroyDone, Unit>(GameObjectType.ALL, "Trigger", new System.Object[] { o }, null)
                                            .Select(__ => {
                                                return o;
                                            });
                                    }).SelectMany(o => {
                                        return GemBoard.GetInstance().Destroy(o);
                                    }).AsUnitObservable();
                                observables.Add(clear);
                            }
                        }
                    }

                    return Observable.WhenAll(observables);
                });
        }
    }
}
