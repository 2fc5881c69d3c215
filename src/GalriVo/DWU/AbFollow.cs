/*
 * Moves the caster gem along the shortest A* path toward the nearest eligible target, by at most
 * step cells, and then casts a follow-up ability if it covered the whole path. Each target gets a
 * fresh node grid, where blocking gems are marked as obstacles unless moveBlock is set, and the
 * shortest path wins. The trimmed path becomes a chain of deferred observables, one per cell. Each
 * one places or swaps the caster on the board, animates it and touches the cell. A range indicator
 * is shown before the chain and hidden after it, and any error ends the chain without failing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AStar;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class AbFollow: MonoBehaviour, IGameAttributeInterface, IAbilityInterface
    {
        protected int step = 1;
        protected int abilityID = 0;
        protected bool moveBlock = false;

        /// <summary>
        /// Reads step, abilityID and moveBlock from parameters 0, 1 and 2 in that order.
        /// </summary>
        System.IObservable<UniRx.Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<int>(0, ref step);
            attribute.InitParameter<int>(1, ref abilityID);
            attribute.InitParameter<bool>(2, ref moveBlock);
            return null;
        }

        System.IObservable<UniRx.Unit> IAbilityInterface.Cast(GameObject caster, List<GameObject> targets)
        {
            if (caster == null || step == 0) return UniRx.Observable.ReturnUnit();

            // The start value of 999 and the strict less-than mean a path of 999 or more nodes is
            // never chosen. On equal lengths, the first target in the list wins.
            int pathMinLength = 999;
            GameObject followedTarget = null;
            ArrayList foundPath = null;
            foreach (var followTarget in targets)
            {
                // Boss gems are never followed, and only targets with a GemGrid have a cell to
                // path to.
                if (followTarget.GetComponent<GemBoss>() != null) continue;
                var gridComponent = followTarget.GetComponent<GemGrid>();
                if (gridComponent == null) continue;

                // The node grid is set up again from the board size for every target before that
                // target's obstacles are marked.
                NodeManager.instance.gridCellSize = 50;
                NodeManager.instance.numOfColumns = GemBoard.GetInstance().numCols;
                NodeManager.instance.numOfRows = GemBoard.GetInstance().numRows;
                NodeManager.instance.CreateNodes();

                // mark blocking gems as obstacles
                if (!moveBlock)
                {
                    for (int colIndex = 0; colIndex < GemBoard.GetInstance().numCols; colIndex++)
                    {
                        for (int rowIndex = 0; rowIndex < GemBoard.GetInstance().numRows; rowIndex++)
                        {
                            var intermediateGem = GemBoard.GetInstance().GetGem(colIndex, rowIndex);
                            if (intermediateGem == null) continue;
                            // The caster's and target's own cells stay open even if those gems
                            // block, because the path must start and end on them.
                            if (intermediateGem == caster) continue;
                            if (intermediateGem == followTarget) continue;
                            if (intermediateGem.GetComponent<GemBase>().block)
                            {
                                NodeManager.instance.nodes[colIndex, rowIndex].isObstacle = true;
                                continue;
                            }
                        }
                    }
                }

                Node startNode = NodeManager.instance.nodes[caster.GetComponent<GemGrid>().colIndex, caster.GetComponent<GemGrid>().rowIndex];
                Node endNode = NodeManager.instance.nodes[followTarget.GetComponent<GemGrid>().colIndex, followTarget.GetComponent<GemGrid>().rowIndex];

                ArrayList path = AStar.AStar.FindPath (startNode, endNode);
                if (path != null && path.Count < pathMinLength)
                {
                    followedTarget = followTarget;
                    foundPath = path;
                    pathMinLength = path.Count;
                }
            }

            if (foundPath == null || foundPath.Count == 0)
            {
                return UniRx.Observable.ReturnUnit();
            }
            else
            {
                foundPath.RemoveAt(0); // first position is the original caster's position

                // 如果目标不是空格，最后一项应该删掉，避免和目标重合
                if (followedTarget.name.IndexOf("#GRID#") < 0) foundPath.RemoveAt(foundPath.Count - 1);

                // 把移动的距离转换为智能指令（MoveBack + Swap + TouchGrid）
                List<IObservable<Unit>> tasks = new List<IObservable<Unit>>();
                // Example: a path of caster, A, B, target to a gem target is trimmed to A, B. With
                // step 1 only A becomes a task; with step 2 or more, both do.
                for (int pathIndex = 0; pathIndex < foundPath.Count; pathIndex++)
                {
                    if (pathIndex >= step) break; // 超过移动范围了

                    // The board lookup and change sit inside SelectMany, so each step reads and
                    // edits the board only when Concat subscribes to it, which is after the
                    // previous step's animation has finished.
                    IObservable<Unit> moveTask = Observable.Return(foundPath[pathIndex] as Node)
                    .SelectMany(node =>
                    {
                        float moveSpeed = 0.2f;
                        var colIndex = NodeManager.instance.GetNodeColumn(node.position);
                        var rowIndex = NodeManager.instance.GetNodeRow(node.position);
                        var switchGem = GemBoard.GetInstance().GetGem(colIndex, rowIndex);
                        IObservable<Unit> move = Observable.ReturnUnit().DelayFrame(1); // 一帧留给 MoveBack，等待 GemBoard.Update 中的 CheckValid 方法
                        if (switchGem == null)
                        {
                            // 移动的目标是空位置
                            GemBoard.GetInstance().SetObjPosition(caster, colIndex, rowIndex);
                            move = move.SelectMany(_ => {
                                return caster.GetComponent<GemMovement>().MoveBackAsObservable(moveSpeed);
                            });
                        }
                        else
                        {
                            // 移动的目标是非空位置
                            if (!moveBlock)
                            {
                                if (switchGem.GetComponent<GemBase>().block)
                                {
                                    // The error stops the rest of the chain, the ability cast
                                    // included, and is turned into a normal finish by the Catch
                                    // below, which hides the range indicator.
                                    return Observable.Throw<Unit>(new System.Exception()); // 中断，不再向下执行
                                }
                            }

                            GemBoard.GetInstance().SwapGem(switchGem, caster);

                            move = move.SelectMany(_ => {
                                return Observable.WhenAll(
                                    switchGem.GetComponent<GemMovement>().MoveBackAsObservable(moveSpeed),
                                    caster.GetComponent<GemMovement>().MoveBackAsObservable(moveSpeed)
                                );
                            });
                        }

                        move = move.SelectMany(_ => {
                            return GemBoard.GetInstance().TouchGrid(colIndex, rowIndex); // 每步移动触发一次空格
                        });

                        return move;
                    })
                    .AsUnitObservable();
                    tasks.Add(moveTask);
                }

                bool perform_the_move = false;
                // This is counted before the indicator tasks are added, so it is true only when
                // the whole trimmed path fits within step. Example: a trimmed path of 3 with step
                // 2 gives 2 tasks, so the caster moves but no ability is cast. A target right next
                // to the caster gives an empty path and 0 tasks, so the ability is cast without
                // any move.
                if (tasks.Count == foundPath.Count) perform_the_move = true;

                if (tasks.Count > 0)
                {
                    // This runs first in the chain, so it reads the caster's cell before any move,
                    // and it waits half a second before the first step starts.
                    IObservable<Unit> showRange = Observable.ReturnUnit()
                    .Do(_ => {
                        int colIndex = caster.GetComponent<GemGrid>().colIndex;
                        int rowIndex = caster.GetComponent<GemGrid>().rowIndex;
                        GemBoard.GetInstance().ResetGridIndicator();
                        // Adds every cell within Manhattan distance step of the caster by
                        // mirroring a quarter-diamond into four quadrants, so cells on the axes
                        // are added more than once. With step 2 this covers 13 distinct cells.
                        for (int x = 0; x <= step; x++)
                        {
                            for (int y = 0; y <= (step - x); y++)
                            {
                                GemBoard.GetInstance().AddGridIndicator(colIndex + x, rowIndex + y);
                                GemBoard.GetInstance().AddGridIndicator(colIndex - x, rowIndex + y);
                                GemBoard.GetInstance().AddGridIndicator(colIndex + x, rowIndex - y);
                                GemBoard.GetInstance().AddGridIndicator(colIndex - x, rowIndex - y);
                            }
                        }
                        GemBoard.GetInstance().ShowGridIndicator ("Prefabs/Effects/Perform_the_move");
                    })
                    .Delay (System.TimeSpan.FromSeconds (0.5f));
                    IObservable<Unit> hideRange = Observable.ReturnUnit ().Do (_ => {
                        GemBoard.GetInstance().HideGridIndicator();
                    });

                    // The resulting order is: show range, each move step, hide range, then the
                    // follow-up ability if one was added.
                    tasks.Insert(0, showRange);
                    tasks.Add(hideRange);
                }

                if (perform_the_move) {
                    tasks.Add (AbilityManager.GetInstance().Cast (abilityID, caster));
                }

                // Concat runs the tasks one after another, and LastOrDefault reduces them to a
                // single value on completion. The Catch hides the indicator because an error skips
                // hideRange.
                return Observable.Concat(tasks.ToArray())
                .LastOrDefault()
                .Catch((System.Exception _) => {
                    GemBoard.GetInstance().HideGridIndicator();
                    return Observable.ReturnUnit();
                })
                .AsUnitObservable();
            }
        }
    }
}
