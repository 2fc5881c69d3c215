/*
 * Per-step timeline settings: Fabric event, whether to wait for it, wait time and gesture rate.
 */
using UnityEngine;
using Miverix.Panoply;
using Fabric;

[System.Serializable]
public class TimelineItem
{
	[FabricEvent]
	[SerializeField] public string fabricEvent;
    public bool waitForFabric = false;

	[SerializeField] public float waitTime = 1.0f;
	[SerializeField] public float gestureRate = 5.0f;
}
