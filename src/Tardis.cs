/*
 * Drives a Panoply sequence from Update one step at a time, pausing between steps for a global
 * wait or, with a timeline, for per-step waits, gesture rates and Fabric audio events. After
 * PanoplyCore.IncrementStep, Update holds until the interpolated step reaches the target and, for
 * items marked waitForFabric, until Notify reports that the step's event ended. The flags
 * inProgress, isWaiting, hasWaited and fabricHasEnded carry state between frames and coroutines.
 * When the step limit is reached, panoplyEnded fires once and Update stops.
 */
using UnityEngine;
using System.Collections;
using Fabric;
using Miverix.Panoply;

public class Tardis : MonoBehaviour
{
	[SerializeField] bool switchOnDebug;
	[SerializeField] int startAtStep;

	[Tooltip ("Set this to automatically start the scene")]
	[SerializeField] bool auto;
	
	[Tooltip ("Set this to have the panels use a linear (constant) movement rate, i.e. no speedup/slowdown at start end")]
	[SerializeField] bool useLinearProgression;

    PanoplyController panoplyController;
	
	[Tooltip ("Set this to use the timeline array i.e. allows time and audio settings per step")]
	[SerializeField] bool useTimeLine;

	[Tooltip ("Number of steps before the scene ends and potentially calls another scene")]
	[SerializeField] int stepCount = 30;

	[Tooltip ("The scene we goto after this one ")]
	[SerializeField] string returnSceneName;
	
	[Tooltip ("Global time to wait per step, used before start of first step on linear progression")]
	[SerializeField] float waitTime = 1.0f;
	
	[Tooltip ("Global speed setting per step animation, i.e. the rate by which the panel movement is multiplied by")]
	[SerializeField] float gestureRate = 5.0f;
	
	[FabricEvent]
	public  string fabricAmbientEvent;
	
	[Tooltip ("Set individual timing and audio parameters for each panel step")]
	[SerializeField] TimelineItem[] timeLineItems;

	/// <summary>
	/// currentStepCount is the next step to play; lastStepCount is the step just started, whose
	/// Fabric event Notify matches.
	/// </summary>
	int currentStepCount;
	int lastStepCount;
	int targetStepCount;
	
	bool hasEnded;
	
	bool hasWaited;
	bool isWaiting;
	
	float deltaTime;

    public delegate void NotifyAction();
    public static event NotifyAction panoplyEnded;

    string debugPanoplyEventName = string.Empty;
    bool debugPanoplyWaiting = false;

    TardisSubtitler subtitler;

	/// <summary>
	/// Set false only when a waitForFabric event is posted, and back to true by Notify.
	/// </summary>
	bool fabricHasEnded = true;

    private bool inProgress = false;

	void Start()
	{
		panoplyController = FindObjectOfType<PanoplyController>();
		panoplyController.gestureRate = gestureRate;
		if (useLinearProgression)
		{
			panoplyController.setLinearProgression(true);
		}
		
		enabled = true;
		if (useLinearProgression)
		{
			panoplyController.setLinearProgression(true);
		}
		
		// The starting step counts toward the limit, so startAtStep 5 with stepCount 30 plays 25
		// steps.
		currentStepCount = startAtStep;

        subtitler = FindObjectOfType<TardisSubtitler>();
        if (subtitler != null)
        {
            subtitler.Say(string.Empty);
        }

		// The ambient event is posted without notification, so it never holds up a step.
		playFabricEvent(fabricAmbientEvent);
	}
	
	void stepChange(int oldStep, int newStep)
	{
		targetStepCount = newStep;
		currentStepCount++;
	}
	
	/// <summary>
	/// Sizes come from the screen height by integer division: at 1080 pixels the font is 43 and the
	/// label rect is 21 pixels tall.
	/// </summary>
	void OnGUI()
	{
		if (!switchOnDebug)
		{
			return;
		}

		int screenWidth = Screen.width; // Getting the screen width
		int screenHeight = Screen.height; // Getting the screen height

		GUIStyle guiStyle = new GUIStyle();
		Rect screenPosition = new Rect (0, 0, screenWidth, (screenHeight*2)/100);
		guiStyle.alignment = TextAnchor.UpperLeft;
		guiStyle.fontSize = (screenHeight*2)/50;
		guiStyle.normal.textColor = new Color (1f, 0f, 0f, 1f);

		string text = "\r\nStarting Step: " + currentStepCount;
        text += "\r\n" + debugPanoplyEventName;
        if (debugPanoplyWaiting)
        {
            text += " (waiting for fabric to end) ";
        }

		if (hasEnded)
		{
			text += "\r\nPanoply Ended";
		}

		GUI.backgroundColor = Color.black;
		GUI.Label (screenPosition, text, guiStyle);

	}
	
	void Update()
	{   

		if (hasEnded)
		{
			return;
		}

		// With a timeline the step count is timeLineItems.Length; without one, it is stepCount.
		if (useTimeLine && currentStepCount >= timeLineItems.Length  ||
		    !useTimeLine && currentStepCount >= stepCount)
		{

			// Ending waits while the last step's awaited audio is still playing; the bounds check
			// keeps lastStepCount inside the array.
			if(useTimeLine && lastStepCount < timeLineItems.Length && timeLineItems[lastStepCount].waitForFabric && !fabricHasEnded){
				return;
			}

			// After this, every Update returns at the top, so the event fires once.
			hasEnded = true;

            if (Tardis.panoplyEnded != null)
            {
                Tardis.panoplyEnded();
            }

            return;
		}

       

        // justWait also sets inProgress, and this branch can clear it once the steps match, so
        // isWaiting is what actually holds a timeline wait.
        if(inProgress){
            if(PanoplyCore.interpolatedStep == PanoplyCore.targetStep){
                if(useTimeLine && lastStepCount < timeLineItems.Length && timeLineItems[lastStepCount].waitForFabric && !fabricHasEnded){
                    return;
                }
                inProgress = false;
            }
            return;
        }

		if (useTimeLine)
		{   
            //isWaiting - only used waitTime
			if (isWaiting)
			{
				return;
			}

			// A rate of zero or less keeps the current rate, which may be one an earlier item set.
			if(timeLineItems[currentStepCount].gestureRate > 0.0f){
				panoplyController.gestureRate = timeLineItems[currentStepCount].gestureRate;
			}

			// The first pass starts the wait and returns; after justWait sets hasWaited, a later
			// frame skips this and goes on to the audio and the step.
			if (timeLineItems[currentStepCount].waitTime > 0.0f &&
			    !hasWaited)
			{
                StartCoroutine(justWait(timeLineItems[currentStepCount].waitTime));
				return;
			}
            
            if (timeLineItems[currentStepCount].fabricEvent != null &&
                    timeLineItems[currentStepCount].fabricEvent.Length > 0 &&  
                    string.Compare("_UnSet_", timeLineItems[currentStepCount].fabricEvent) != 0 
                ){

				// Cleared before posting so that both the inProgress check and the end check hold
				// until Notify sets it back.
				if(timeLineItems[currentStepCount].waitForFabric)
					fabricHasEnded = false;
                
                playFabricEvent(timeLineItems[currentStepCount].fabricEvent,
	            	timeLineItems[currentStepCount].waitForFabric);
                //we want the filename
                toastSubtitle(timeLineItems[currentStepCount].fabricEvent);
			}
			
			// The step advances while its audio plays; waiting for the audio happens afterwards in
			// the inProgress branch.
			nextPanoplyStep();
		}
		else
		{
			// inProgress stays false during the wait, so isWaiting keeps this to one coroutine.
			if (isWaiting)
			{
				return;
			}
			// For example, waitTime 1 and stepCount 30 take at least 30 seconds, plus the
			// animation time of each step.
			StartCoroutine(stepAfterWait(waitTime));
		}
	}

    /// <summary>
    /// hasWaited stays set until nextPanoplyStep clears it, so each item's waitTime runs once.
    /// </summary>
    private IEnumerator justWait(float wait){
        isWaiting = true;
        inProgress = true;
        yield return new WaitForSeconds(wait);
        inProgress = false;
        hasWaited = true;
        isWaiting = false;
    }

	private IEnumerator stepAfterWait(float wait)
	{
		isWaiting = true;
		//wait up 
		yield return new WaitForSeconds(wait);
		isWaiting = false;
		
		nextPanoplyStep();
	}
	
	private void nextPanoplyStep()
	{
		inProgress = true;
        hasWaited = false;
		isWaiting = false;

		// Recorded before the increment, so the fabric checks and Notify look at the item just
		// played.
		lastStepCount = currentStepCount;

		PanoplyCore.IncrementStep();

		currentStepCount++;
	}


    /// <summary>
    /// Called through PostEventNotify only for waitForFabric events; an end, last cue or stop of
    /// the current step's event releases the wait.
    /// </summary>
    public void Notify(EventNotificationType type, string eventName, object info, GameObject gameObject)
    {
        if (info != null)
        {
            if (type == EventNotificationType.COMMAND_COMPLETED)
            {
                Fabric.Component compInfo = info as Fabric.Component;

                if (compInfo != null)
                {
                    Debug.Log("Info: " + compInfo.name);
                }
            }
            else if (type == EventNotificationType.SYNC_POINT)
            {
                MarkerNotficationData m = info as MarkerNotficationData;

                if (m != null)
                {
                    Debug.Log("Offset: " + m._offset + " - Label: " + m._label);
                }
            }
            else if ((type == EventNotificationType.EVENT_END) ||
                (type == EventNotificationType.EVENT_LAST_CUE) ||
                (type == EventNotificationType.EVENT_STOP))
            {
                // Endings of other events are ignored here, so they do not release the current
                // step's wait.
                if(eventName == (timeLineItems[lastStepCount].fabricEvent)){
                    fabricHasEnded = true;

                    debugPanoplyEventName = string.Empty;
                    debugPanoplyWaiting = false;
                }

                MarkerNotficationData m = info as MarkerNotficationData;
                if (m != null)
                {
                    Debug.Log("EVENT HAS FINISHED: " + m._offset + " - Label: " + m._label);
                }
            }
        }
    }



    private void playFabricEvent(string eventName, bool waitOnEvent = false)
    {
        
        // Set even when nothing is posted, so the overlay shows the last name requested.
        debugPanoplyEventName = eventName;
        debugPanoplyWaiting = waitOnEvent;

        if (EventManager.Instance != null && !string.IsNullOrEmpty(eventName) && eventName != "_UnSet_")
        {

            if (waitOnEvent)
            {
                EventManager.Instance.PostEventNotify(eventName, Notify);
            }
            else
            {
                EventManager.Instance.PostEvent(eventName);
            }

        }
    }

    //assuming the event name is the path to the audio file used in the event
    //toast the assocated subtitles to the game
    private void toastSubtitle(string eventName)
    {
        if (!TardisSubtitler.EnableSubtitles)
        {
            return;
        }

        
        // Only names beginning with "vo/" are looked up, and the event name itself is the
        // LocaleTable key.
        if (subtitler != null && eventName.StartsWith ("vo/") )
        {
            string subs = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced(eventName);
            // A result starting with "UNKNOWN ID" counts as missing text and hides the subtitle.
            if (!subs.StartsWith("UNKNOWN ID"))
            {
                subtitler.gameObject.SetActive(true);
                subtitler.Say(subs);
            }
            else
            {
                subtitler.gameObject.SetActive(false);
                subtitler.Say(string.Empty);
            }
        }
    }
}
