/*
 * Abstract component whose subclasses implement GetLoc to turn an id into a string.
 */
using UnityEngine;

namespace ValvaRel {
	public abstract class Localizer : MonoBehaviour {
		public abstract string GetLoc(string id);
	}
}
