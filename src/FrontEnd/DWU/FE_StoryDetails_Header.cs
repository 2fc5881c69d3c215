/*
 * Fills the story details header with the cover, title and synopsis, and remembers the pack key
 * for the buy button. The button is labelled with the store's localized price for the pack's IAP
 * code. A fixed placeholder is shown when that price is null or empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;


namespace FrontEnd.DWU
{
	public class FE_StoryDetails_Header : MonoBehaviour 
	{
		[SerializeField] private Image m_Cover;
		[SerializeField] private Text m_Title;
		[SerializeField] private Text m_Synopsis;
		[SerializeField] private Text m_BuyButtonLabel;
		private string m_PackKey;
		public void setup(string packKey, StoryDetails storyDetails, PayDetails payDetails)
		{
			m_Cover.sprite = storyDetails.m_StoryDetailCover;
			// Title and synopsis are assigned as stored, without going through the locale table.
			m_Title.text = storyDetails.m_LocStoryDetailTitle;
			m_Synopsis.text = storyDetails.m_LocStoryDetailSynopsis;

			m_PackKey = packKey;

			string productLocalizedPrice = GalriVo.DWU.Purchaser.Instance.GetProductLocalizedPriceWithID(payDetails.m_IAPCode);
			if(string.IsNullOrEmpty(productLocalizedPrice))
			{
				m_BuyButtonLabel.text = "MISSING PRICE";
			}
			else
			{
				m_BuyButtonLabel.text = productLocalizedPrice;
			}
		}

		public void showPayModal()
		{
			// Uses the key stored by setup, so setup must have run first.
			FE_Manager.instance.showPayModal(m_PackKey);
		}
	}
}
