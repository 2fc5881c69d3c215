/*
 * Button handlers for audio. One loads a manager prefab that survives scene loads, one toggles a
 * voice prefab, and the rest post named events only after the manager is loaded.
 */
using UnityEngine;
using Fabric;
using UnityEngine.UI;

public class SeedFabricAudioTest : MonoBehaviour {
    [SerializeField] Button btnLoadFabric;

    GameObject fabricManager;

    GameObject voDalek01;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void LoadFabricManager()
    {
        // Loads only once. The button is then disabled, and DontDestroyOnLoad keeps the manager
        // across scene changes.
        if (fabricManager == null) {
            fabricManager = Instantiate(Resources.Load<GameObject>("Prefabs/Audio/PF_FabricMAnager"));
            DontDestroyOnLoad(fabricManager);
            btnLoadFabric.interactable = false;
        }
    }

    public void LoadVODalek01()
    {
        // Each call toggles: it instantiates the prefab when absent, and destroys and clears it
        // when present.
        if(voDalek01 == null)
        {
            voDalek01 = Instantiate(Resources.Load<GameObject>("Prefabs/Audio/PF_VO_01Dalek"));
        }
        else
        {
            Destroy(voDalek01);
            voDalek01 = null;
        }
    }

    public void TriggerDalek01()
    {
        // Events are posted only after this component has loaded the manager.
        if (fabricManager != null ) { 
        EventManager.Instance.PostEvent("vo/Bella/3and4/SC01/01", EventAction.PlaySound);
        }
    }

    public void TriggerAMB01()
    {
        if (fabricManager != null)
        {
            EventManager.Instance.PostEvent("s1/scene1/sfx1");
        }
    }

    public void StopAll()
    {
        if (fabricManager != null)
        {
            EventManager.Instance.PostEvent("Stop/ALL");
        }
    }
}
