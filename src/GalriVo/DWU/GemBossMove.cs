/*
 * Moves a boss piece across the board one cell at a time during its phase. Init reads the target
 * flags, the step count and the max-match mode, then returns NotifyOnMyPhase.Init for this object.
 * Trigger plays a cast effect and then chains the walks in order. Each walk finds the closest cell
 * whose main piece carries the flags and steps one cell toward it. It then destroys every foreign
 * piece in the newly covered area and repositions the boss through GemBoss.Set.
 * GetWalkPositionByRandom is a separate picker that remembers its last choice in prevGrid.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using UniRx;

namespace GalriVo.DWU
{
	public class GemBossMove : MonoBehaviour, IGameAttributeInterface, IGameStatusAtMyPhase
	{
		/// <summary>
		/// Flag names that a target's GameFlags must carry. A null or empty list means no walk ever
		/// finds a target.
		/// </summary>
		protected List<string> flags;
		/// <summary>
		/// When true, only the cells matching the most flags stay candidates. When false, any cell
		/// matching at least one flag does.
		/// </summary>
		protected bool maxFlag;
		/// <summary>
		/// Number of one-cell moves per phase. Zero or less means only the cast effect plays.
		/// </summary>
		protected int step = 1;
		
		/// <summary>
		/// Last position returned by GetWalkPositionByRandom. (-1,-1) means none, since no real
		/// cell has that position.
		/// </summary>
		protected GridData prevGrid = new GridData(-1, -1);

		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter<List<string>>(0, ref flags);
			attribute.InitParameter<int>(1, ref step);
			attribute.InitParameter<bool>(2, ref maxFlag);

			return NotifyOnMyPhase.Init(gameObject);
		}

		IObservable<Unit> IGameStatusAtMyPhase.Trigger()
	    {
	        IObservable<Unit> observable = Observable.ReturnUnit();

	        observable = observable.SelectMany(_ => {
	        	GameCastEffect castEffect = GetComponent<GameCastEffect>();
                if (castEffect == null)
                {
                    castEffect = gameObject.AddComponent<GameCastEffect>();
                }
                return castEffect.Cast(gameObject);
            });

            // Walk is called inside the lambda rather than up front, so each step reads the board
            // after the previous step has finished. A walk that finds no target completes without
            // a value, so the remaining steps do not run.
            for (int i = 0; i < step; i++)
            {
            	observable = observable.SelectMany(_ => {
		            return Walk();
		        });
            }

	 		return observable;
	    }

		protected IObservable<Unit> Walk()
		{
			// Without a GemBoss there is no area to move, so the walk ends at once with one Unit.
			if (GetComponent<GemBoss>() == null)
			{
				return Observable.ReturnUnit();
			}

			return GetWalkPositionByFlags()
				.Where(grid => grid != null)
				.DelayFrame(1)
				.SelectMany(grid => {
					GemBoss gemBoss = GetComponent<GemBoss>();
					float amount = 20f;
					float xMove = 0;
					float yMove = 0;
					
					// Bump direction toward the target. Rows map to decreasing y, so a larger
					// target row gives a negative y. A target one column to the right bumps by
					// (+20, 0).
					if (grid.colIndex > gemBoss.colIndex)
					{
						xMove = amount;
					}
					else if (grid.colIndex < gemBoss.colIndex)
					{
						xMove = -amount;
					}
					if (grid.rowIndex > gemBoss.rowIndex)
					{
						yMove = -amount;
					}
					else if (grid.rowIndex < gemBoss.rowIndex)
					{
						yMove = amount;
					}

					Vector3 originPosition = transform.localPosition;

					return Observable.ReturnUnit()
						.Do(_ => {
							// Stops any running tween so the bump starts from where the boss is
							// now.
							GetComponent<UITween>().Stop();
						})
						.SelectMany(_ => {
							return gameObject.GetComponent<UITween>().DoMove(0.1f, originPosition.x + xMove, originPosition.y + yMove, iTween.EaseType.easeOutCirc);
						})
						.Do(_ => {
							// The return tween is subscribed but not awaited, so clearing the
							// target area starts while the boss springs back.
							gameObject.GetComponent<UITween>().DoMove(0.1f, originPosition.x, originPosition.y, iTween.EaseType.easeInCirc).Subscribe();
						})
						.Select(_ => {
							return grid;
						});
				})
				.SelectMany(grid => {
					List<IObservable<Unit>> observables = new List<IObservable<Unit>>();

					GemBoss gemBoss = GetComponent<GemBoss>();
					// The target area overlaps the current one except for one new row or column.
					// IsMine keeps the boss and its dummies from being destroyed there.
					for (int col = grid.colIndex; col < grid.colIndex + gemBoss.numCols; col++)
	                {
	                    for (int row = grid.rowIndex; row < grid.rowIndex + gemBoss.numRows; row++)
	                    {
	                        List<GameObject> gems = GemBoard.GetInstance().GetGems(col, row);
	                        foreach (GameObject gem in gems)
	                        {
	                        	if (gem != null && !gemBoss.IsMine(gem))
                                {

                                    IObservable<Unit> observable = Observable.Return(gem)
                                    	.SelectMany(o => {
		                                    return GameRxUtil.DoRxComponentsBySequence<IGameStatusAtDestroy, Unit>(GameObjectType.ALL, "Trigger", new System.Object[] { o }, o)
		                                .Select(__ => {
		                                    return o;
		                                });
                                    })
                                    .SelectMany(o => {
                                    	// Each foreign piece runs its destroy handlers in order
                                    	// and then dies. WhenAll waits for every piece before the
                                    	// boss moves.
                                    	return AbDestroy.Die(gem);
                                    });

                                    observables.Add(observable);
                                }
	                        }
	                    }
	                }
	                return observables.WhenAll()
	                	.Select(_ => {
	                		return grid;
	                	});
				})
				.SelectMany(grid => {
					GemBoss gemBoss = GetComponent<GemBoss>();
					// The result of Set is not checked. If the area is rejected, the boss keeps
					// its cells and the tween below slides it to the centre of its current area.
					gemBoss.Set(grid.colIndex, grid.rowIndex);

					Vector2 posA = GemBoard.GetInstance().GetGemPosition(gemBoss.colIndex, gemBoss.rowIndex);
					Vector2 posB = GemBoard.GetInstance().GetGemPosition(gemBoss.colIndex+gemBoss.numCols-1, gemBoss.rowIndex+gemBoss.numRows-1);
					Vector2 posSet = new Vector2(posA.x + (posB.x-posA.x) / 2, posA.y + (posB.y-posA.y) / 2);
					
					return GetComponent<UITween>().DoMove(0.3f, posSet.x, posSet.y, iTween.EaseType.easeInQuad);
				});
		
		}

		/// <summary>
		/// Emits at most one neighbouring anchor cell. It filters the board's cells by flags, picks
		/// the one closest to the boss, then steps one cell toward it along a single axis. It emits
		/// null when no flags are set, and nothing when no cell qualifies or when the chosen cell
		/// lies within the boss's columns and rows.
		/// </summary>
		protected IObservable<GridData> GetWalkPositionByFlags()
		{
			if (flags == null || flags.Count == 0)
			{
				return Observable.Return<GridData>(null);
			}

			return Observable.ReturnUnit()
                	.Select(_ => {
	                	int maxFlags = 0;
                		// Filters the copy that the board's grids property builds on each read.
                		List<GameObject> grids = GemBoard.GetInstance().grids;
    					// The index advances only when a cell is kept. After a removal, the next
    					// cell has moved into the same index, so the loop checks that index again.
    					for (int i = 0; i < grids.Count; )
	                    {
	                    	GemGrid gridComponent = grids[i].GetComponent<GemGrid>();
	                    	GameObject obj = gridComponent.main;
	                    	// Cells with no main piece, or whose main piece has no GameFlags, are
	                    	// never candidates.
	                    	if (obj == null)
	                    	{
	                    		grids.RemoveAt(i);
	                    		continue;
	                    	}
	                    	GameFlags gameFlags = obj.GetComponent<GameFlags>();
	                    	if (gameFlags == null && flags.Count > 0)
	                    	{
	                    		grids.RemoveAt(i);
	                    		continue;
	                    	}
                    		int matchCount = 0;
	                    	if (gameFlags != null)
	                    	{
	                    		foreach (string flag in flags)
	                    		{
	                    			if (gameFlags.HasFlag(flag))
	                    			{
	                    				matchCount ++;
	                    			}
	                    		}
	                    	}	                    	

	                    	// In max mode the list holds only the cells with the best count seen
	                    	// so far. A higher count drops everything before i and resets i to 0,
	                    	// which leaves the current cell at index 0. Counts [1,2,0,3] end as
	                    	// [3]. Since maxFlags starts at 0, every flagged cell stays when none
	                    	// matches any flag.
	                    	if (maxFlag)
	                    	{
	                    		if (matchCount < maxFlags)
		                    	{
		                    		grids.RemoveAt(i);
		                    		continue;
		                    	}
		                    	else if (matchCount > maxFlags)
		                    	{
		                    		maxFlags = matchCount;
		                    		if (i > 0)
		                    		{
		                    			grids.RemoveRange(0, i);
		                    			i = 0;
		                    		}
		                    	}	
	                    	}
	                    	else
	                    	{
		                    	if (matchCount == 0)
		                    	{
		                    		grids.RemoveAt(i);
		                    		continue;
		                    	}
	                    	}
	                        		                        
	                        i ++;
	                    }
	                    return grids;
	                })
	                .Select(grids => {
	                	if (grids.Count > 0)
				        {
				        	GemBoss gemBoss = GetComponent<GemBoss>();
				        	Vector2 posA = GemBoard.GetInstance().GetGemPosition(gemBoss.colIndex, gemBoss.rowIndex);
							Vector2 posB = GemBoard.GetInstance().GetGemPosition(gemBoss.colIndex+gemBoss.numCols-1, gemBoss.rowIndex+gemBoss.numRows-1);						
							Vector2 posSet = new Vector2(posA.x + (posB.x-posA.x) / 2, posA.y + (posB.y-posA.y) / 2);
				        	GameObject closestGrid = null;
				        	// The comparison is strict, so on a tie the earlier cell in list order
				        	// wins.
				        	float distance = 999999;
				        	foreach (GameObject grid in grids)
		                    {
		                    	GemGrid gridComponent = grid.GetComponent<GemGrid>();
		                    	Vector2 posTarget = GemBoard.GetInstance().GetGemPosition(gridComponent.colIndex, gridComponent.rowIndex);
		                    	// Distance runs from the centre of the boss's area to the
		                    	// candidate cell's position.
		                    	float d = Vector2.Distance(posSet, posTarget);
		                    	if (d < distance)
		                    	{
		                    		distance = d;
		                    		closestGrid = grid;
		                    	}
		                    }
		                    return closestGrid;
				        }
				        return null;
	                })
	                .Where(grid => {
	                	return grid != null;
	                })
	                .SelectMany(grid => {
	                	GemGrid gridComponent = grid.GetComponent<GemGrid>();
	                	int xMove = 0;
	                	int yMove = 0;
	                	GemBoss gemBoss = GetComponent<GemBoss>();
	                	// An axis gets -1 or +1 only when the target lies outside the area's
	                	// column or row span. Inside that span, the axis stays 0.
	                	if (gridComponent.colIndex < gemBoss.colIndex)
	                	{
	                		xMove = -1;
	                	}
	                	else if (gridComponent.colIndex > gemBoss.colIndex + gemBoss.numCols - 1)
	                	{
	                		xMove = 1;
	                	}
	                	if (gridComponent.rowIndex < gemBoss.rowIndex)
	                	{
	                		yMove = -1;
	                	}
	                	else if (gridComponent.rowIndex > gemBoss.rowIndex + gemBoss.numRows - 1)
	                	{
	                		yMove = 1;
	                	}
	                	int colIndex = gemBoss.colIndex;
	                	int rowIndex = gemBoss.rowIndex;
	                	if ((xMove != 0 || yMove != 0))
	                	{
	                		// A diagonal target moves on one axis chosen at random. For a 2x2 boss
	                		// at (3,3) and target (6,1): column 6 > 4 gives +1 and row 1 < 3 gives
	                		// -1, so the result is (4,3) or (3,2).
	                		if (xMove != 0 && yMove != 0)
		                	{
		                		int pickAxis = Random.Range(0, 2);
		                		if (pickAxis == 0)
		                		{
		                			xMove = 0;
		                		}
		                		else
		                		{
		                			yMove = 0;
		                		}
		                	}
		                	if (xMove != 0)
		                	{
		                		colIndex += xMove; 
		                	}
		                	else if (yMove != 0)
		                	{
		                		rowIndex += yMove; 
		                	}
		                }
		                
						// No movement means the target lies under the boss already. Null is
						// emitted, and Walk filters it out.
						if (gemBoss.colIndex == colIndex && gemBoss.rowIndex == rowIndex)
		                {
		                	return Observable.Return<GridData>(null);
		                }
		                return Observable.Return<GridData>(new GridData(colIndex, rowIndex));
	                });
		}

		/// <summary>
		/// Picks one of the four neighbouring anchor positions at random, dropping the one equal to
		/// prevGrid and any that IsValid rejects. When no candidate is left, prevGrid is reset and
		/// nothing is emitted. Otherwise the chosen cell is stored in prevGrid.
		/// </summary>
		protected IObservable<GridData> GetWalkPositionByRandom()
		{
			return Observable.ReturnUnit()
                	.Select(_ => {
	                	GemBoss gemBoss = GetComponent<GemBoss>();
	                	List<GridData> grids = new List<GridData>();
	                	grids.Add(new GridData(gemBoss.colIndex-1, gemBoss.rowIndex));
	                	grids.Add(new GridData(gemBoss.colIndex+1, gemBoss.rowIndex));
	                	grids.Add(new GridData(gemBoss.colIndex, gemBoss.rowIndex-1));
	                	grids.Add(new GridData(gemBoss.colIndex, gemBoss.rowIndex+1));
	                	for (int i = 0; i < grids.Count; )
	                    {
	                        if (grids[i].colIndex == prevGrid.colIndex && grids[i].rowIndex == prevGrid.rowIndex)
	                        {
	                        	grids.RemoveAt(i);
	                        }
	                        else if (!gemBoss.IsValid(grids[i].colIndex, grids[i].rowIndex))
	                        {
	                        	grids.RemoveAt(i);
	                        }
	                        else
	                        {
	                        	i ++;
	                        }	                        
	                    }
	                    if (grids.Count == 0)
	                    {
	                    	prevGrid.colIndex = -1;
	                    	prevGrid.rowIndex = -1;
	                        return null;
	                    }
	                    // Random.Range with ints excludes the upper bound, so each remaining
	                    // candidate can be chosen and the index stays in range.
	                    return grids[Random.Range(0, grids.Count)];
	                })
	                .Where(grid => {
	                	return grid != null;
	                })
	                .Do(grid => {
	                	prevGrid = grid;
	                });
		}
	}
}
