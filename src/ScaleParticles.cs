/*
 * Records each child particle system's start size, plus its renderer's length and velocity scales,
 * in Awake. Set then scales them all along with the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScaleParticles : MonoBehaviour {

	/// <summary>
	/// A flat list: for each system, its start size, then lengthScale and velocityScale if it has a
	/// renderer. Set reads the list back in the same order, so the systems and renderers must match
	/// those found in Awake.
	/// </summary>
	private List<float> initialSizes = new List<float>();

	void Awake (){
		var systems = gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(var system in systems){
			//store initial sizes
			initialSizes.Add(system.startSize);
			var renderer = system.GetComponent<ParticleSystemRenderer>();
			if(renderer){
				initialSizes.Add(renderer.lengthScale);
				initialSizes.Add(renderer.velocityScale);
			}
		}
	}
	
	public void Set(float scaleSize){
		gameObject.transform.localScale = new Vector3(scaleSize, scaleSize, scaleSize);
		var i = 0;
		var systems = gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems){
			// Values scale from the ones stored in Awake and do not compound across calls. For
			// example, an initial size of 0.5 with Set(2) gives 1.
			system.startSize = initialSizes[i++]*gameObject.transform.localScale.x;
			var renderer = system.GetComponent<ParticleSystemRenderer>();
			if(renderer){
				renderer.lengthScale = initialSizes[i++]*gameObject.transform.localScale.x;
				renderer.velocityScale = initialSizes[i++]*gameObject.transform.localScale.x;
			}
		}
	}

}
