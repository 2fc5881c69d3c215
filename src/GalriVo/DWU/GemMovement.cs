/*
 * Tweens a gem back to its board slot and picks a neighbouring gem to step toward a target cell.
 * Both jobs read the gem's GemGrid column and row. They then ask the GemBoard found on a parent
 * either for the slot position or for the gem at an offset. GetNextGem builds on GetNearGems,
 * which builds on AddNearGemToList: direction flags become cell offsets, the offsets become
 * candidate gems, and one candidate is chosen at random.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU {
    public class GemMovement : MonoBehaviour {
        /// <summary>
        /// Fire-and-forget form of MoveBackAsObservable: the empty subscription starts the tween
        /// and ignores what it emits.
        /// </summary>
        public void MoveBack(float time = 0.1f) {
            MoveBackAsObservable(time).Subscribe((_) => {
            });
        }
        public IObservable<Unit> MoveBackAsObservable(float time = 0.1f) {
            int colIndex = GetComponent<GemGrid>().colIndex;
            int rowIndex = GetComponent<GemGrid>().rowIndex;
            GemBoard gemBoard = gameObject.GetComponentInParent<GemBoard>();
            // The tween goes to the board position of whatever indices the GemGrid holds at call
            // time, over 0.1 by default with linear easing.
            Vector2 position = gemBoard.GetGemPosition(colIndex, rowIndex);
            return GetComponent<UITween>().DoMove(time, position.x, position.y, iTween.EaseType.linear);
        }
        public GameObject GetNextGem(int toColIndex, int toRowIndex, GemDirection direction) {
            List<GameObject> nearGems = GetNearGems(direction);
            int index;

            if (nearGems.Count == 0) {
                return null;
            }

            // Pass one finds the smallest Manhattan distance from any neighbour to the target
            // cell, blocked neighbours included. Example: gem at (2,2), target (4,2), Right and
            // RightBottom set. (3,2) scores 1 and (3,3) scores 2, so the minimum is 1.
            int minDistance = 999;
            for (index = 0; index < nearGems.Count; index++) {
                int distance = Math.Abs(nearGems[index].GetComponent<GemGrid>().colIndex - toColIndex)
                             + Math.Abs(nearGems[index].GetComponent<GemGrid>().rowIndex - toRowIndex);
                if (minDistance > distance) {
                    minDistance = distance;
                }
            }

            // Pass two removes, in place, neighbours farther than the minimum and blocked ones,
            // and index advances only when nothing is removed. Because the minimum also counted
            // blocked gems, null is returned when every nearest neighbour is blocked.
            for (index = 0; index < nearGems.Count; ) {
                int distance = Math.Abs(nearGems[index].GetComponent<GemGrid>().colIndex - toColIndex)
                             + Math.Abs(nearGems[index].GetComponent<GemGrid>().rowIndex - toRowIndex);
                if (distance > minDistance || nearGems[index].GetComponent<GemBase>().block) {
                    nearGems.RemoveAt(index);
                }
                else {
                    index++;
                }
            }

            if (nearGems.Count == 0) {
                return null;
            }
            else {
                // Ties are broken at random; int Range excludes its upper bound, so the index is
                // always within the list.
                int nextIndex = UnityEngine.Random.Range(0, nearGems.Count);
                return nearGems[nextIndex];
            }
        }
        /// <summary>
        /// Offsets are (column, row): the Top flags use row -1 and the Bottom flags row +1. The
        /// list is built top row, middle row, bottom row, each left to right.
        /// </summary>
        public List<GameObject> GetNearGems(GemDirection direction) {
            List<GameObject> list = new List<GameObject>();
            if ((GemDirection.LeftTop & direction) != 0) {
                AddNearGemToList(-1, -1, list);
            }
            if ((GemDirection.Top & direction) != 0) {
                AddNearGemToList(0, -1, list);
            }
            if ((GemDirection.RightTop & direction) != 0) {
                AddNearGemToList(1, -1, list);
            }

            if ((GemDirection.Left & direction) != 0) {
                AddNearGemToList(-1, 0, list);
            }
            if ((GemDirection.Right & direction) != 0) {
                AddNearGemToList(1, 0, list);
            }

            if ((GemDirection.LeftBottom & direction) != 0) {
                AddNearGemToList(-1, 1, list);
            }
            if ((GemDirection.Bottom & direction) != 0) {
                AddNearGemToList(0, 1, list);
            }
            if ((GemDirection.RightBottom & direction) != 0) {
                AddNearGemToList(1, 1, list);
            }            
            return list;
        }

        protected void AddNearGemToList(int shiftColCount, int shiftRowCount, List<GameObject> gems) {
            GemBoard gemBoard = gameObject.GetComponentInParent<GemBoard>();
            GemGrid gemGrid = GetComponent<GemGrid>();
            GameObject nearGem = gemBoard.GetGem(gemGrid.colIndex + shiftColCount, gemGrid.rowIndex + shiftRowCount);
            // Cells where the board returns null are skipped, so the list holds only real gems.
            if (nearGem != null) {
                gems.Add(nearGem);
            }
        }
    }
}
