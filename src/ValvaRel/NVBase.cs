/*
 * Base component for stage nodes, holding the actor name and target stage layer.
 */
using System;
using UnityEngine;

namespace ValvaRel {
	[Serializable]
	public class NVBase : MonoBehaviour {
		/// <summary>
		/// NVDim lowercases Actor to build a path segment under stage.
		/// </summary>
		public enum StageLayer {
			// Render Layers for stage-type objects
			Background,
			Foreground,
			Overlay,
			Actor
		}

		[SerializeField] public string ActorName;
		[SerializeField] public StageLayer Layer;

		public virtual bool MustDispose(IDisposable d) {
			return false;
		}
	}
}
