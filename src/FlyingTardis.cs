/*
 * Makes an object wander around its starting local position: every UpdateRate seconds it picks a
 * new random point, and each frame it eases toward that point with SmoothDamp.
 */
using UnityEngine;

public class FlyingTardis : MonoBehaviour {
	// Randoms movement
	float _t;
	public float distance = 100f;
	public float UpdateRate = 1f; // Update every second
	private Vector3 target;
	private Vector3 newTarget;
	
	// Movement
	public float smoothTime = 0.3F;
	private Vector3 _startPos;
	private Vector3 velocity = Vector3.zero;
	
	void Start () {	
		_t = UpdateRate;
		_startPos = transform.localPosition;
	}

	void Update () {		
		_t -= Time.deltaTime;
		
		if(_t < 0f)
		{
			newTarget = Random.onUnitSphere;
			// A unit-sphere point scaled on all axes lies exactly distance away, e.g. 100 units
			// from the start with the default.
			newTarget.Scale(new Vector3(distance, distance, distance));
			_t = UpdateRate;
		}
		
		target = Vector3.SmoothDamp(target, newTarget, ref velocity, smoothTime);
		transform.localPosition = _startPos + target;
	}
}
