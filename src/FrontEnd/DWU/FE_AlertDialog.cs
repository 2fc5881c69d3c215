/*
 * Drives a reusable modal alert whose layout depends on which setup method is called: confirm plus
 * cancel, one dismiss button, two labelled A/B buttons, or no buttons. Each setup method fills in
 * the title, message and error code and shows only the buttons of its layout. It also clears the
 * old listeners on those buttons before adding new ones, so reusing the dialog never stacks
 * earlier callbacks. Every button click posts the "buttonClick" Fabric event before running the
 * caller's action, and the back button stays disabled while the dialog is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FrontEnd.DWU
{
    public class FE_AlertDialog : MonoBehaviour
    {
        [SerializeField] private Text m_Title;
        [SerializeField] private Text m_Message;
        [SerializeField] private Text m_ErrorCode;
        [SerializeField] private Button m_CancelButton;
        [SerializeField] private Button m_ConfirmButton;
        [SerializeField] private Button m_SingleDismissButton;
        [SerializeField] private Button m_RetryButton;
        [SerializeField] private Button m_ButtonA;
        [SerializeField] private Button m_ButtonB;
        
        private void OnEnable()
        {
            // disable the UI nav from dismissing alert dialog
            BackButton.Instance.EnableBackButton(false);
        }

        private void OnDisable()
        {
            // re-enable the UI nav once the alert dialog is gone
            BackButton.Instance.EnableBackButton(true);
        }

        /// <summary>
        /// The confirm and cancel delegates only run on click, so a null one fails then with a
        /// NullReferenceException, not here; this layout always clears the error code.
        /// </summary>
        public void setup(string title, string message, System.Action confirm, System.Action cancel)
        {
            m_Title.text = title;
            m_Message.text = message;
            setupErrorCode(string.Empty);

            m_ConfirmButton.onClick.RemoveAllListeners();
            m_CancelButton.onClick.RemoveAllListeners();

            m_ConfirmButton.onClick.AddListener(() => {
                playButtonClickSound();
                confirm();
            });

            m_CancelButton.onClick.AddListener(() => {
                playButtonClickSound();
                cancel();
            });

            m_ConfirmButton.gameObject.SetActive(true);
            m_CancelButton.gameObject.SetActive(true);
            m_ButtonA.gameObject.SetActive(false);
            m_ButtonB.gameObject.SetActive(false);
            m_SingleDismissButton.gameObject.SetActive(false);
        }

        private void playButtonClickSound()
        {
            FE_FabricEventManager.Post("buttonClick");
        }

        /// <summary>
        /// Listeners are cleared only on the single dismiss button, the one button this layout
        /// shows; code defaults to empty, which hides the error code line.
        /// </summary>
        public void setupSingleButton(string title, string message, System.Action confirm, string code = "")
        {
            m_Title.text = title;
            m_Message.text = message;
            setupErrorCode(code);

            m_CancelButton.gameObject.SetActive(false);
            m_ConfirmButton.gameObject.SetActive(false);
            m_ButtonA.gameObject.SetActive(false);
            m_ButtonB.gameObject.SetActive(false);
            m_SingleDismissButton.gameObject.SetActive(true);

            m_SingleDismissButton.onClick.RemoveAllListeners();

            m_SingleDismissButton.onClick.AddListener(() => {
                FE_FabricEventManager.Post("buttonClick");
                confirm();
            });

        }

        /// <summary>
        /// No listeners are changed here; with every button hidden, the dialog can only be closed
        /// from outside, for example through closeModal.
        /// </summary>
        public void setupNoButton(string title, string message, string code = "")
        {
            m_Title.text = title;
            m_Message.text = message;
            setupErrorCode(code);

            m_CancelButton.gameObject.SetActive(false);
            m_ConfirmButton.gameObject.SetActive(false);
            m_SingleDismissButton.gameObject.SetActive(false);
            m_ButtonA.gameObject.SetActive(false);
            m_ButtonB.gameObject.SetActive(false);
        }

        public void setupButtonAB(string title, string message, string buttonAText, string buttonBText, System.Action actionA, System.Action actionB, string code = "")
        {
            m_Title.text = title;
            m_Message.text = message;
            setupErrorCode(code);
            // GetComponentInChildren also searches the button itself and returns the first Text
            // found, so each button needs a Text in its hierarchy or the .text assignment throws.
            m_ButtonA.GetComponentInChildren<Text>().text = buttonAText;
            m_ButtonB.GetComponentInChildren<Text>().text = buttonBText;
            
            m_CancelButton.gameObject.SetActive(false);
            m_ConfirmButton.gameObject.SetActive(false);
            m_SingleDismissButton.gameObject.SetActive(false);
            m_ButtonA.gameObject.SetActive(true);
            m_ButtonB.gameObject.SetActive(true);
            m_ButtonA.onClick.RemoveAllListeners();
            m_ButtonB.onClick.RemoveAllListeners();

            m_ButtonA.onClick.AddListener(
                () => {
                    FE_FabricEventManager.Post("buttonClick");
                    actionA();
                });

            m_ButtonB.onClick.AddListener(
                () => {

                    FE_FabricEventManager.Post("buttonClick");
                    actionB();
                });

        }

        /// <summary>
        /// Null or empty hides and blanks the error label; anything else is wrapped, so "E42" is
        /// shown as "Code (E42)".
        /// </summary>
        public void setupErrorCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                m_ErrorCode.text = string.Empty;
                m_ErrorCode.gameObject.SetActive(false);
            }
            else
            {
                m_ErrorCode.gameObject.SetActive(true);
                m_ErrorCode.text = string.Format("Code ({0})", code);
            }
        }

        /// <summary>
        /// Closing is handed to FE_Manager.hideAlertDialog; if that disables this object, OnDisable
        /// re-enables the back button.
        /// </summary>
        public void closeModal()
        {
            FE_Manager.instance.hideAlertDialog();
        }
    }
}
