/*
 * Picks target cells or gems from the gem board for an ability cast. Search draws board cells in
 * random order, taking required cells first (placed relative to the caster's cell when the caster
 * is on the board). It then filters candidates by allowed and ignored flags, can keep only those
 * that match the most allowed flags, and trims the result to the configured quantity.
 * IndicatorMode lets required cells through without filtering and skips the trim.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace GalriVo.DWU
{
    /// <summary>
    /// Selection settings, read from attribute parameter 0.
    /// </summary>
    public class PickGemsData
    {
        /// <summary>
        /// Upper bound on targets kept; when more are found only the last qty remain, and 0 keeps
        /// none.
        /// </summary>
        public int qty;
        public int size = 6;
        /// <summary>
        /// When set outside IndicatorMode, cells with no gem or with a GemDummy gem are skipped.
        /// </summary>
        public bool skipEmpty = true;
        /// <summary>
        /// Required cells; when any are given, only these cells are considered, in random order,
        /// and the search stops at the first draw that is not one of them.
        /// </summary>
        public List<GridData> grids;
        public List<string> allows;
        public List<string> ignores;
        /// <summary>
        /// Reference cell for grids: with a caster on the board, each required cell is shifted by
        /// its offset from this cell, measured from the caster's cell.
        /// </summary>
        public GridData baseGrid;
        /// <summary>
        /// Keep only candidates that match the greatest number of allowed flags.
        /// </summary>
        public bool maxFlag;
        /// <summary>
        /// Target the grid cell object itself instead of the gem on it.
        /// </summary>
        public bool gridMode;
    }

    public class AcPickGems : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
    {
        protected PickGemsData data;

        /// <summary>
        /// When true, required cells skip flag filtering and the final qty trim does not run.
        /// </summary>
        public bool IndicatorMode;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter(0, ref this.data);
            
            return Observable.ReturnUnit();
        }

        IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
        {
            return Observable.ReturnUnit();
        }

        IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
        {
            if( data == null )
            {
                return Observable.Return(new List<GameObject>());
            }

            var targetMaxFlagCount = 0;
            var targetFlagCount = 0;
            // Each chosen cell is removed from this list, so each cell is drawn at most once.
            var remainGrids = GemBoard.GetInstance().grids;
            var targets = new List<GameObject>();
            var baseGrid = data.baseGrid;

            var mapMode = false;
            var baseCurrentX = 0;
            var baseCurrentY = 0;
            // A caster standing on a GemGrid switches required cells to caster-relative
            // coordinates.
            if( !mapMode && caster != null )
            {
                var casterGemGrid = caster.GetComponent<GemGrid>();
                if( casterGemGrid != null )
                {
                    mapMode = true;
                    baseCurrentX = casterGemGrid.colIndex;
                    baseCurrentY = casterGemGrid.rowIndex;
                }
            }
            var gridMap = new Dictionary<GameObject, int>();

            var remainRequire = new List<GridData>(data.grids.ToArray());
            var hasGridRequire = remainRequire.Count > 0;

            while(remainGrids.Count > 0)
            {
                var choice = UnityEngine.Random.Range(0, remainGrids.Count);
                var isRequired = false;
                // Draws required cells at random until one maps onto a cell still in remainGrids;
                // positions that are off the board or already used are dropped, and if none match,
                // isRequired ends false and the random choice stands.
                while(remainRequire.Count > 0)
                {
                    isRequired = true;

                    var pick = UnityEngine.Random.Range(0, remainRequire.Count);
                    int x = remainRequire[pick].colIndex;
                    int y = remainRequire[pick].rowIndex;

                    if(baseGrid != null && mapMode)
                    {
                        // Example: baseGrid at (2,3) and the caster at column 5, row 1 map the
                        // requirement (3,3) to x = 5 + 1 = 6, y = 1 + 0 = 1.
                        x = baseCurrentX + (x - baseGrid.colIndex);
                        y = baseCurrentY + (y - baseGrid.rowIndex);
                    }

                    remainRequire.RemoveAt(pick);

                    if(x < 0 || x >= GemBoard.GetInstance().numCols || y < 0 || y >= GemBoard.GetInstance().numRows)
                    {
                        isRequired = false;
                        continue;
                    }

                    var found = false;
                    for(var i = 0; i < remainGrids.Count; i++)
                    {
                        if(remainGrids[i].GetComponent<GemGrid>().colIndex == x && remainGrids[i].GetComponent<GemGrid>().rowIndex == y)
                        {
                            found = true;
                            choice = i;
                            break;
                        }
                    }

                    if(found) break;

                    isRequired = false;
                    continue;
                }

                var choiceGridRender = remainGrids[choice];
                var choiceGrid = remainGrids[choice].GetComponent<GemGrid>();
                remainGrids.RemoveAt(choice);

                // With required cells configured, the first draw that is not required ends the
                // search, so only required cells can become targets.
                if(hasGridRequire && !isRequired) break;

                GameObject candidate = null;

                if(data.gridMode)
                {
                    candidate = choiceGridRender;
                }
                else
                {
                    candidate = choiceGrid.main;
                    if(!IndicatorMode && data.skipEmpty)
                    {
                        // Outside IndicatorMode, empty cells are skipped here; in IndicatorMode
                        // they fall through so the cell itself can be marked.
                        if(candidate == null) continue;
                        if(candidate.GetComponent<GemDummy>() != null) continue;
                    }
                }

                // A cell with no gem falls back to the cell object.
                if(candidate == null)
                    candidate = choiceGridRender;

                if( (IndicatorMode && !isRequired) || !IndicatorMode )
                {
                    GameFlags candidateFlags = null;
                    if(candidate != null)
                    {
                        candidateFlags = candidate.GetComponent<GameFlags>();
                    }

                    // When an allow list exists, a candidate without flags is rejected.
                    if( (candidateFlags == null || candidateFlags.NoFlags())
                        && (data.allows != null && data.allows.Count > 0))
                    {
                        continue;
                    }

                    // Reset for each candidate; it stays 0 when there is no allow list, so maxFlag
                    // then neither rejects nor clears anything.
                    targetFlagCount = 0;
                    if(candidateFlags != null && data.allows != null && data.allows.Count > 0)
                    {
                        var hasAllow = false;
                        for(var i = 0; i < data.allows.Count; i++)
                        {
                            if(candidateFlags.HasFlag(data.allows[i]))
                            {
                                hasAllow = true;
                                targetFlagCount++;
                            }
                        }

                        if(!hasAllow) continue;
                    }

                    // Example: A matching 1 allowed flag clears the empty list and raises the bar
                    // to 1; B matching 2 clears A and raises it to 2; C matching 1 is now rejected
                    // here.
                    if( !IndicatorMode && data.maxFlag && (targetFlagCount < targetMaxFlagCount))
                    {
                        continue;
                    }

                    if(candidateFlags != null && data.ignores != null && data.ignores.Count > 0)
                    {
                        var hasIgnore = false;
                        for(var i = 0; i < data.ignores.Count; i++)
                        {
                            if(candidateFlags.HasFlag(data.ignores[i]))
                            {
                                hasIgnore = true;
                                break;
                            }
                        }

                        if(hasIgnore) continue;
                    }

                    var hasTarget = false;
                    foreach(var picked in targets)
                    {
                        if(picked == candidate)
                        {
                            hasTarget = true;
                            break;
                        }
                    }

                    // A candidate already in targets is not added a second time.
                    if(hasTarget) continue;

                    if( !IndicatorMode && data.maxFlag && (targetFlagCount > targetMaxFlagCount))
                    {
                        targets.Clear();
                        targetMaxFlagCount = targetFlagCount;
                    }
                }

                // In IndicatorMode, required cells reach this point with no flag, duplicate or
                // maxFlag checks.
                targets.Add(candidate);
            }

            if(!IndicatorMode && targets.Count > data.qty)
            {
                // Drops from the front and keeps the most recently added; for example, 8 targets
                // with qty 3 lose the first 5.
                targets.RemoveRange(0, targets.Count - data.qty);
            }

            return Observable.Return(targets);
        }

        protected bool CompareHasOneFlags(List<string> flags1, List<string> flags2)
        {
            return true;
        }

    }
}
