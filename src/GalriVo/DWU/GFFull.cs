/*
 * Fills every empty cell on the board with a random gem that fades in. Each cell whose GemGrid has
 * no main gem gets one. The board is scanned only when the result is subscribed, and the gems are
 * taken later, when WhenAll subscribes to the collected fades. The result is true once all fades
 * finish, or false at once if no cell was empty.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU {
	public class GFFull: MonoBehaviour, IGameAttributeInterface, IGemBoardFillInterface {
		protected int fx = 1;

		protected List<int> gems;

		public GFFull () {}

		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
			return Observable.ReturnUnit();
		}

		/// <summary>
		/// Returns false without animation when every cell already holds a gem.
		/// </summary>
		IObservable<bool> IGemBoardFillInterface.FillGems() {
			return Observable.ReturnUnit().SelectMany ((Unit x) => {
				var obss = new List<IObservable<Unit>>();
				for (var col = 0; col < GemBoard.GetInstance().numCols; col++) {
					for (var row = 0; row < GemBoard.GetInstance().numRows; row++) {
						var grid = GemBoard.GetInstance().GetGrid(col, row);
						if (grid.GetComponent<GemGrid>().main == null) {
							var obs = Observable.Return(grid.GetComponent<GemGrid>()).SelectMany((GemGrid g) => {
								var gem = GemBoard.GetInstance().TakeRandomGem(g.colIndex, g.rowIndex);
								GemBoard.GetInstance().SetObjPosition(gem, g.colIndex,g.rowIndex);
								var canvasGroup = gem.GetComponent<CanvasGroup>();
								if (canvasGroup == null) {
									canvasGroup = gem.AddComponent<CanvasGroup>();
								}
								// Alpha is forced to 0 so the gem starts invisible, and the 0.3 s
								// fade brings it to 1.
								gem.GetComponent<CanvasGroup>().alpha = 0.0f;
								return gem.GetComponent<UITween>().DoFade(0.3f, 1,iTween.EaseType.easeInQuad);
							});
							obss.Add(obs);
						}
					}	
				}
				if (obss.Count > 0) {
					return Observable.WhenAll(obss).Select((Unit _)=>{ return true; });
				} else {
					return Observable.Return(false);
				}
			});
		}

	}
}
