/*
 * Scans each board row column by column for runs of three or more adjacent gems that carry the "h"
 * match rule and share a color with the run's first gem, adding those gems to the shared
 * OneMatchData. The scan sits inside a Do on Observable.Return, so it runs only when the returned
 * observable is subscribed. Init does nothing and completes at once.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using UniRx;
using GalriVo.Inverse;

namespace GalriVo.DWU
{
	public class GRHorizontal : MonoBehaviour, IGameAttributeInterface, IGemBoardMatchRuleInterface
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
					for (int r = 0; r < GemBoard.GetInstance().numRows; r++)
					{
						List<int> colors = new List<int>();
						List<GameObject> matchList = new List<GameObject>();

						for (int c = 0; c < GemBoard.GetInstance().numCols; c++)
						{
							// endMatch starts true, so an empty tile, a gem without the "h" rule
							// or a gem without GemBase closes the current run.
							bool endMatch = true;

							GemBase matchedGem = null;
							GameObject tileGO = GemBoard.GetInstance().GetGem(c, r);

							if (tileGO != null)
							{

								GemMatch gemMatch = tileGO.GetComponent<GemMatch>();

								if (gemMatch != null && gemMatch.HasMatchRule("h"))
								{
									GemBase gem = tileGO.GetComponent<GemBase>();
									if (gem != null)
									{
										matchedGem = gem;

										// On the last column endMatch stays true, so a run
										// reaching the board edge is still flushed.
										if (c < GemBoard.GetInstance().numCols - 1)
										{
											endMatch = false;
										}

										// colors keeps the first gem's palette and is never
										// narrowed: with colors {1,2}, next gems {2} then {1} both
										// join.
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
												endMatch = true;
											}

										}
									}
								}
							}

							if (endMatch)
							{
								// Runs shorter than three are dropped; AddGem skips gems already
								// added by another rule.
								if (matchList.Count >= 3)
								{
									matchList.ForEach(g =>
										{

									
											matchData.AddGem(g);
										});
								}
								matchList.Clear();
								colors.Clear();

								// The gem that broke the run starts the next run with its own
								// colors.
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
