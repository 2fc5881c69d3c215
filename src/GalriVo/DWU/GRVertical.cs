/*
 * Scans each board column in increasing row order for runs of three or more adjacent gems that
 * carry the "v" match rule and share at least one color with the run's first gem, and adds every
 * gem of such a run to the shared OneMatchData. The scan sits inside a Do on Observable.Return, so
 * nothing is read from GemBoard until the returned observable is subscribed. Init does nothing and
 * completes at once.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using UniRx;
using GalriVo.Inverse;

namespace GalriVo.DWU
{
	public class GRVertical : MonoBehaviour, IGameAttributeInterface, IGemBoardMatchRuleInterface
	{
		
		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			return Observable.ReturnUnit();
		}

		IObservable<Unit> IGemBoardMatchRuleInterface.DoMatch(OneMatchData data)
		{
			
			return 
				Observable.Return(data)
					.Do(matchData =>
						{
							for (int c = 0; c < GemBoard.GetInstance().numCols; c++)
							{
								List<int> colors = new List<int>();
								List<GameObject> matchList = new List<GameObject>();
								
								for (int r = 0; r < GemBoard.GetInstance().numRows; r++)
								{
									// endMatch starts true, so an empty tile, a gem without the
									// "v" rule or a gem without GemBase closes the current run.
									bool endMatch = true;
									
									GemBase matchedGem = null;
									GameObject tileGO = GemBoard.GetInstance().GetGem(c, r);
									
									if (tileGO != null)
									{

										GemMatch gemMatch = tileGO.GetComponent<GemMatch>();

										if (gemMatch != null && gemMatch.HasMatchRule("v"))
										{
											
											GemBase gem = tileGO.GetComponent<GemBase>();
											if (gem != null)
											{
												matchedGem = gem;
												
												// On the last row endMatch stays true, so a run
												// touching the board edge is still flushed in the
												// same step.
												if (r < GemBoard.GetInstance().numRows - 1)
												{
													endMatch = false;
												}
												
												// colors keeps the first gem's palette and is never
												// narrowed: first gem {1,2}, then {2}, then {1}
												// gives a run of three.
												if (colors.Count == 0)
												{
													gem.colors.ForEach(color =>
													                   {
														colors.Add(color);
													});
													matchList.Add(tileGO);
												}
												else
												{
													bool found = false;
													foreach(int color in colors)
													{
														if (gem.HasColor(color))
														{
															found = true;
															break;
														}
													}
													if (found)
													{
														matchList.Add(tileGO);
													}
													else
													{
														// A gem sharing no color closes the run here and
														// then starts a new one below.
														endMatch = true;
													}
													
												}
											}
										}
									}
									
									if (endMatch)
									{
										// Example: four matching gems then a mismatch gives count
										// 4, so all four are added; AddGem skips gems already
										// found by another rule.
										if (matchList.Count >= 3)
										{
											matchList.ForEach(g =>
											                  {											          
    											matchData.AddGem(g);
											});
										}
										matchList.Clear();
										colors.Clear();
										
										if (matchedGem != null)
										{
											matchList.Add(matchedGem.gameObject);
											colors = new List<int>(matchedGem.colors.ToArray());
										}
									}
								}
							}
						})
					
					.AsUnitObservable();
		}
	}
}
