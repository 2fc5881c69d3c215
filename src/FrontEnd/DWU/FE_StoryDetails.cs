/*
 * Rebuilds the story details list for a pack. It clears the old rows, then adds one header row and
 * one row for each contributor. Each row is instantiated from a prefab, set up by its own
 * component and parented under the scroll content. The list is then scrolled back to the top.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FrontEnd.DWU
{
	public class FE_StoryDetails : MonoBehaviour 
	{
		[SerializeField] private GameObject m_StoryDetailHeader;
		[SerializeField] private GameObject m_StoryDetailContributor;
		[SerializeField] private Transform m_StoryDetailScrollViewContent;

		public void populateStoryDetails(StoryPackItem packItem)
		{
			foreach(Transform child in m_StoryDetailScrollViewContent)
			{
				// Destroy takes effect at the end of the frame, so the old rows still exist while
				// the new ones are being added.
				Destroy(child.gameObject);
			}

			GameObject tempObject;
			Vector3 defaultScale;

			tempObject = Instantiate(m_StoryDetailHeader);
			FE_StoryDetails_Header headerScript = tempObject.GetComponent<FE_StoryDetails_Header>();
			headerScript.setup(packItem.m_PackKey, packItem.m_StoryDetails, packItem.m_PayDetails);
			// SetParent keeps world scale by default, which changes localScale, so the prefab's
			// own scale is saved here and restored after parenting.
			defaultScale = tempObject.transform.localScale;
			tempObject.transform.SetParent(m_StoryDetailScrollViewContent);
			tempObject.transform.localScale = defaultScale;

			foreach(StoryDetailContributor storyContributor in packItem.m_StoryDetails.m_Contributors)
			{
				tempObject = Instantiate(m_StoryDetailContributor);
				FE_StoryDetails_Contributor contributorScript = tempObject.GetComponent<FE_StoryDetails_Contributor>();
				contributorScript.setup(storyContributor);
				defaultScale = tempObject.transform.localScale;
				tempObject.transform.SetParent(m_StoryDetailScrollViewContent);
				tempObject.transform.localScale = defaultScale;
            }


			// 1 is the top of the scroll view.
			GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1f;
		}

		public void showPayModal()
		{
			// Passes an empty pack key, unlike the header's buy button, which passes its stored
			// key.
			FE_Manager.instance.showPayModal(string.Empty);
		}
	}
}
