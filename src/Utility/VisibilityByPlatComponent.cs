/*
 * At Start, picks the object lists for the running platform and applies them. Objects in the
 * Active list are enabled, and their CanvasGroup is reset to alpha 1 and made interactable.
 * Objects in the Inactive list are disabled. Objects in the Invisible list stay active but get
 * alpha 0 and lose interactivity. The editor counts as its desktop platform, and an unmatched
 * platform such as Linux leaves everything unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Utility
{
    public class VisibilityByPlatComponent : MonoBehaviour
    {
        /// <summary>
        /// Each platform has the same three lists, and only the current platform's lists are read.
        /// </summary>
        [SerializeField]
        private List<GameObject> m_ActiveIOS = new List<GameObject>();
        [SerializeField]
        private List<GameObject> m_InactiveIOS = new List<GameObject>();
        [SerializeField]
        [Tooltip("Set the CanvasGroup of GameObject to 0")]
        private List<GameObject> m_InvisibleIOS = new List<GameObject>();

        [SerializeField]
        private List<GameObject> m_ActiveAndroid = new List<GameObject>();
        [SerializeField]
        private List<GameObject> m_InactiveAndroid = new List<GameObject>();
        [SerializeField]
        [Tooltip("Set the CanvasGroup of GameObject to 0")]
        private List<GameObject> m_InvisibleAndroid = new List<GameObject>();

        [SerializeField]
        private List<GameObject> m_ActivePC = new List<GameObject>();
        [SerializeField]
        private List<GameObject> m_InactivePC = new List<GameObject>();
        [SerializeField]
        [Tooltip("Set the CanvasGroup of GameObject to 0")]
        private List<GameObject> m_InvisiblePC = new List<GameObject>();

        [SerializeField]
        private List<GameObject> m_ActiveOSX = new List<GameObject>();
        [SerializeField]
        private List<GameObject> m_InactiveOSX = new List<GameObject>();
        [SerializeField]
        [Tooltip("Set the CanvasGroup of GameObject to 0")]
        private List<GameObject> m_InvisibleOSX = new List<GameObject>();

        private void SetCGAlpha(List<GameObject> list, float alpha, bool interactable)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                SetCGAlpha(list[i].gameObject, alpha, interactable);
            }
        }

        /// <summary>
        /// Objects without a CanvasGroup are left as they are; none is added.
        /// </summary>
        private void SetCGAlpha(GameObject go, float alpha, bool interactable)
        {
            CanvasGroup cg = go.GetComponent<CanvasGroup>();
            if (cg != null)
            {
                cg.alpha = alpha;
                cg.interactable = interactable;
            }
        }

        private void SetActive(List<GameObject> list, bool active)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                list[i].SetActive(active);

                //Invisibility default behaviore
                if (active == true)
                {
                    // An activated object is also made fully visible and interactable, which
                    // undoes any earlier invisibility.
                    SetCGAlpha(list[i].gameObject, 1f, true);
                }
            }
        }

        void Start()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                SetActive(m_ActiveIOS, true);
                SetActive(m_InactiveIOS, false);

                // Invisibility is applied after activation, so an object in both the Active and
                // Invisible lists ends at alpha 0.
                SetCGAlpha(m_InvisibleIOS, 0f, false);
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                SetActive(m_ActiveAndroid, true);
                SetActive(m_InactiveAndroid, false);

                SetCGAlpha(m_InvisibleAndroid, 0f, false);
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                // This branch covers both the macOS player and the Unity editor running on macOS.
                SetActive(m_ActiveOSX, true);
                SetActive(m_InactiveOSX, false);

                SetCGAlpha(m_InvisibleOSX, 0f, false);
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                // This branch covers both the Windows player and the Unity editor running on
                // Windows.
                SetActive(m_ActivePC, true);
                SetActive(m_InactivePC, false);

                SetCGAlpha(m_InvisiblePC, 0f, false);
            }
        }
    }
}
