/*
 * Shows purchase details for one story pack and routes the modal's buttons back to FE_Manager.
 * setup fills the titles, image and description from a StoryPackItem and picks one of three button
 * layouts from the pack's purchase state. updateModal makes that choice again later, using the IAP
 * code and index that setup cached. makeSelectionActive fades the swipe arrows and close button,
 * and keeps the animation subscriptions so a later call or the finalizer can dispose them.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using UniRx;
using GalriVo.DWU;
using GalriVo.DWU.UI;
using GalriVo.Utility;

namespace FrontEnd.DWU 
{
	/// <summary>
	/// PayModal
	/// </summary>
	public class FE_PayModal : MonoBehaviour 
	{
		[SerializeField]
		private RawImage m_ModalImage;

		[SerializeField]
		private Text m_PurchaseTitle;

		[SerializeField]
		private Text m_StoryTitle;

		[SerializeField]
		private Text m_StoryPrice;

		[SerializeField]
		private Text m_Description;

		[SerializeField]
		private Text m_BuyButtonText;

		[SerializeField]
		private Text m_DetailsButtonText;

		[SerializeField]
		private Button m_DetailsButton;

		[SerializeField]
		private Button m_DownloadButton;

		[SerializeField]
		private Button m_ContinueButton;

		[SerializeField]
		private Button m_BuyButton;

		[SerializeField]
		private GameObject m_SwipeArrows;

		[SerializeField]
		private Button m_CloseButton;

		public string m_IAPCode { get; private set; }
		/// <summary>
		/// Stays -1 until setup runs; the download, purchase and details handlers pass it straight
		/// to FE_Manager.
		/// </summary>
		private int m_StoryPackIndex = -1;

		/// <summary>
		/// Subscriptions to the fades currently running; they are disposed before a new fade
		/// starts.
		/// </summary>
		private IDisposable m_ArrowAnim;
		private IDisposable m_CloseAnim;

		/// <summary>
		/// Setup the modal with details from StoryPackItem.
		/// </summary>
		public void setup(int storyPackIndex, StoryPackItem packItem)
		{
			m_StoryPackIndex = storyPackIndex;
			m_PurchaseTitle.text = LocaleTable.GetInstance ().LanguageForced ("id_paymodal_title");
			m_StoryTitle.text = LocaleTable.GetInstance ().LanguageForced (packItem.m_LocName);

			Purchaser.DLCState pstate = Purchaser.Instance.IsPurchased (packItem.m_PayDetails.m_IAPCode);
			// Purchased and Downloading share one layout: only the Download button is shown, with
			// the already-purchased text in place of a price.
			if (pstate == Purchaser.DLCState.Purchased || pstate == Purchaser.DLCState.Downloading) 
			{
				m_StoryPrice.text = LocaleTable.GetInstance().LanguageForced("id_paymodal_already_purchased");
					
				m_BuyButton.gameObject.SetActive(false);
				m_DownloadButton.gameObject.SetActive(true);
				m_ContinueButton.gameObject.SetActive(false);
			}

			else
			if(pstate == Purchaser.DLCState.Downloaded)
			{
				m_StoryPrice.text = LocaleTable.GetInstance().LanguageForced("id_paymodal_already_purchased");

				m_BuyButton.gameObject.SetActive(false);
				m_DownloadButton.gameObject.SetActive(false);
				m_ContinueButton.gameObject.SetActive(true);
			}

			else
			{
				// Any other state counts as not bought: the store's localized price is shown, or
				// the no-price text when the store returns null or empty.
				m_StoryPrice.text = Purchaser.Instance.GetProductLocalizedPriceWithID(packItem.m_PayDetails.m_IAPCode);
				Debug.LogFormat("setup pack index:{0}, pack item:{1}, price:{2}", storyPackIndex, packItem.m_PayDetails.m_IAPCode, m_StoryPrice.text);

				if (string.IsNullOrEmpty (m_StoryPrice.text)) 
				{
					m_StoryPrice.text = LocaleTable.GetInstance ().LanguageForced ("id_paymodal_no_price_details");
				}

				// The buy label comes from an observable, so it is set when the subscription
				// delivers the text, not read once like the other strings.
				LocaleTable.GetInstance ().Language ("id_paymodal_story_buy_button").Subscribe (t => {
					m_BuyButtonText.text = t;
				});

				m_DownloadButton.gameObject.SetActive(false);
				m_ContinueButton.gameObject.SetActive(false);
				m_BuyButton.gameObject.SetActive(true);
			}

			m_ModalImage.texture = packItem.m_PayDetails.m_ModalImage;
			m_Description.text = LocaleTable.GetInstance ().LanguageForced (packItem.m_PayDetails.m_LocPurchaseOverview);
			// Cached so updateModal can query the purchase state again without the StoryPackItem.
			m_IAPCode = packItem.m_PayDetails.m_IAPCode;

			m_DetailsButtonText.text = LocaleTable.GetInstance ().LanguageForced ("id_paymodal_story_details_button");
			// Bundles get no details button.
			if (packItem.m_IsBundle)
			{
				m_DetailsButton.gameObject.SetActive (false);
			}
		}


		/// <summary>
		/// Updates the modal to respond to purchases/downloads
		/// </summary>
		public void updateModal()
		{
			// Uses the same three-way layout as setup, keyed by the cached m_IAPCode, so setup
			// must have run first; call it after a purchase or download changes the state.
			Purchaser.DLCState pstate = Purchaser.Instance.IsPurchased (m_IAPCode);
			if (pstate == Purchaser.DLCState.Purchased || pstate == Purchaser.DLCState.Downloading) 
			{
				m_StoryPrice.text = LocaleTable.GetInstance().LanguageForced("id_paymodal_already_purchased");

				m_BuyButton.gameObject.SetActive(false);
				m_DownloadButton.gameObject.SetActive(true);
				m_ContinueButton.gameObject.SetActive(false);
			}

			else
			if(pstate == Purchaser.DLCState.Downloaded)
			{
				m_StoryPrice.text = LocaleTable.GetInstance().LanguageForced("id_paymodal_already_purchased");

				m_BuyButton.gameObject.SetActive(false);
				m_DownloadButton.gameObject.SetActive(false);
				m_ContinueButton.gameObject.SetActive(true);
			}

			else
			{
				m_StoryPrice.text = Purchaser.Instance.GetProductLocalizedPriceWithID(m_IAPCode);
				Debug.LogFormat("setup pack index:{0}, pack item:{1}, price:{2}", m_StoryPackIndex, m_IAPCode, m_StoryPrice.text);

				if (string.IsNullOrEmpty (m_StoryPrice.text)) 
				{
					m_StoryPrice.text = LocaleTable.GetInstance ().LanguageForced ("id_paymodal_no_price_details");
				}

				LocaleTable.GetInstance ().Language ("id_paymodal_story_buy_button").Subscribe (t => {
					m_BuyButtonText.text = t;
				});

				m_DownloadButton.gameObject.SetActive(false);
				m_ContinueButton.gameObject.SetActive(false);
				m_BuyButton.gameObject.SetActive(true);
			}
		}

		public void closeModal()
		{
			FE_Manager.instance.hidePayModal ();
		}

		public void closeModalAndGotoThisStoryDetails()
		{
			// Opens the details view for this same pack before hiding the pay modal.
			FE_Manager.instance.showStoryDetails (m_StoryPackIndex);
			FE_Manager.instance.hidePayModal ();
		}

		public void downloadStoryPack()
		{
			FE_Manager.instance.downloadStoryPack (m_StoryPackIndex);
		}

		public void purchaseStoryPack()
		{
			FE_Manager.instance.purchaseStoryPack (m_StoryPackIndex);
		}

		public void continueStoryPack()
		{
			FE_Manager.instance.continueGame ();
		}

		/// <summary>
		/// Disposes any animation subscriptions still held when the object is finalized.
		/// </summary>
		~FE_PayModal()
		{
			if (m_ArrowAnim != null) m_ArrowAnim.Dispose ();
			if (m_CloseAnim != null) m_CloseAnim.Dispose ();
		}

		public void makeSelectionActive(bool active)
		{
			// Disposing first stops the previous fades, so they don't keep driving the same
			// CanvasGroups alongside the new ones.
			if (m_ArrowAnim != null) m_ArrowAnim.Dispose ();
			if (m_CloseAnim != null) m_CloseAnim.Dispose ();

			Debug.LogFormat ("makeSelectionActive index {0}, active {1}", m_StoryPackIndex, active);

			// On mobile the active flag is ignored: the arrows and close button always fade in and
			// the close button is enabled.
			if (Application.isMobilePlatform) 
			{
				m_ArrowAnim = m_SwipeArrows.GetComponent<CanvasGroup> ().Appear ().Subscribe ();
				m_CloseAnim = m_CloseButton.GetComponent<CanvasGroup> ().Appear ().Subscribe ();
				m_CloseButton.gameObject.SetActive (true);
				m_CloseButton.interactable = true;
			}
			else
			{
				// On other platforms, an active modal hides its swipe arrows and offers the close
				// button. An inactive one shows the arrows, fades the close button out and makes
				// it non-interactable so it can't be pressed.
				if(active)
				{
					m_ArrowAnim = m_SwipeArrows.GetComponent<CanvasGroup> ().Disappear ().Subscribe ();
					m_CloseAnim = m_CloseButton.GetComponent<CanvasGroup> ().Appear ().Subscribe ();
					m_CloseButton.gameObject.SetActive (true);
					m_CloseButton.interactable = true;
				}
				else
				{
					m_ArrowAnim = m_SwipeArrows.GetComponent<CanvasGroup> ().Appear ().Subscribe ();
					m_CloseAnim = m_CloseButton.GetComponent<CanvasGroup> ().Disappear ().Subscribe ();
					m_CloseButton.interactable = false;
				}
			}
		}
	}
}
