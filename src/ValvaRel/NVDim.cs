/*
 * Node command that tints actor images on the stage's actor layer. Gray marks them dimmed and
 * white restores them. The serialized dimType picks everyone or the custom toDim and toUndim
 * lists. For the custom choice it dims first and then undims, so an object in both lists ends up
 * white. Tinting happens synchronously, and RxRun then reports success at once.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace ValvaRel {
	/// <summary>
	/// Add an NVDim node to downlight/'dim' all the currently displayed characters/actors on stage.
	/// </summary>
	public class NVDim : NVBase, INVCommand {
		public enum DimType {
			DimEveryone,
			UndimEveryone,
			CustomSelection
		}
		[SerializeField] DimType dimType;
		private float DimDuration;
		private float UndimDuration;
		[SerializeField] private List<GameObject> toDim = new List<GameObject>();
		[SerializeField] private List<GameObject> toUndim = new List<GameObject>();

		public IObservable<bool> RxRun() {
			switch (dimType) {
				case DimType.DimEveryone:
					PerformDimming(null, true);
					break;
				case DimType.UndimEveryone:
					PerformDimming(null, false);
					break;
				case DimType.CustomSelection:
					if (toDim != null && toDim.Count > 0) {
						// Skipped when the list is null or empty, because PerformDimming treats
						// that as "every actor".
						PerformDimming(NVStageHandler.GetActors(toDim), true);
					}

					if (toUndim != null && toUndim.Count > 0) {
						PerformDimming(NVStageHandler.GetActors(toUndim), false);
					}
					break;
			}
			return Observable.Return(true);
		}

		private void PerformDimming(List<GameObject> objs, bool dim) {
			// For a root canvas named Canvas, this gives "Canvas/SDERoot/stage/actor".
			var stageLayerName = string.Format("{0}/SDERoot/stage/{1}",
				NVRunner.Instance.RootCanvasName, StageLayer.Actor.ToString().ToLower());
			var stageLayer = SDEUtility.Find(stageLayerName);
			if (stageLayer == null) {
				// A missing actor layer is an error rather than a silent no-op.
				throw new NullReferenceException(string.Format("'{0}' layer not found", stageLayerName));
			} else {
				for (int i = 0; i < stageLayer.transform.childCount; i++) {
					var child = stageLayer.transform.GetChild(i).gameObject;
					// Only the child's inner "Image" object is tinted, and children without one
					// are skipped.
					var child_inner_img_go = SDEUtility.Find(child, "Image");
					var child_inner_img = child_inner_img_go != null ? child_inner_img_go.GetComponent<Image>() : null;
					if (child_inner_img == null) {
						continue;
					}

					// A null or empty list applies the tint to every actor on the layer.
					if (objs == null || objs.Count <= 0) {
						child_inner_img.color = dim ? Color.gray : Color.white;
					} else {
						for (int j = 0; j < objs.Count; j++) {
							// Matches by object name, so every stage child with a listed name is
							// tinted, including duplicates.
							if (string.Compare(child.gameObject.name, objs[j].gameObject.name) == 0) {
								child_inner_img.color = dim ? Color.gray : Color.white;
							}
						}
					}
				}
			}
		}


		public string Name() {
			return "NVDim";
		}

		public string StageName {
			get { return ActorName; }
		}
	}
}
