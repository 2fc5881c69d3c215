/*
 * Hooks a click sound onto the Button on the same GameObject, choosing once in Start which Fabric
 * call each click posts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FrontEnd.DWU
{
    public class FE_ButtonAudioTrigger : MonoBehaviour
    {
        [SerializeField] [Tooltip("ID of mapped event from fe_events.json file")]
        private string OnClickUIEvent;

        [SerializeField] [Tooltip("Fabric Event")]
        private string OnClickFabricEvent;

        private Button m_Button;

        private void Start()
        {
            m_Button = GetComponent<Button>();
       
            if (m_Button != null)
            {
                // OnClickUIEvent wins when both ids are set and goes through
                // FE_FabricEventManager.Post, while OnClickFabricEvent uses PostEvent; with
                // neither set, no listener is added and only a warning is logged.
                if(!string.IsNullOrEmpty(OnClickUIEvent))
                {
                    m_Button.onClick.AddListener(() => { FE_FabricEventManager.Post(OnClickUIEvent); });
                }
                else if (!string.IsNullOrEmpty(OnClickFabricEvent))
                {
                    m_Button.onClick.AddListener(() => { FE_FabricEventManager.PostEvent(OnClickFabricEvent); });
                }
                else
                {
                    Debug.LogWarning("missing event ids on FE_UIAudioTriggers");
                }
            }
            else
            {
                Debug.LogWarning("missing button component on FE_UIAudioTriggers");
            }
        }
    }
    
}
