/*
 * Fills an unlock dialog with a pack's cover sprite, a title and a message, and wires its buttons
 * to confirm and cancel actions supplied by the caller. Closing goes through FE_Manager.
 */
using GalriVo.DWU.UI;
using GalriVo.Utility;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FrontEnd.DWU
{
    public class FE_UnlockedDialog : MonoBehaviour
    {
        [SerializeField] private Transform m_Cover = null;
        [SerializeField] private Text m_Title = null;
        [SerializeField] private Text m_Message = null;
        [SerializeField] private Button m_CancelButton = null;
        [SerializeField] private Button m_ConfirmButton = null;
        
        public void setup(StoryPackItem storyPackItem, string title, string message, Action confirm, Action cancel)
        {
            m_Cover.GetComponent<Image>().sprite = storyPackItem.m_Cover_2;
            m_Title.text = title;
            m_Message.text = message;
            // Listeners are added, not replaced, so after each further setup call on the same
            // dialog one click also runs every earlier action.
            m_ConfirmButton.onClick.AddListener(() => { confirm(); });
            m_CancelButton.onClick.AddListener(() => { cancel(); });
        }

        public void closeModal()
        {
            FE_Manager.instance.hideAlertDialog();
        }
    }
}
