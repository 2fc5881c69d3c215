/*
 * On Start, writes the localized string for m_LocID into m_Text once; m_Text must be assigned.
 */
using UnityEngine;
using TMPro;
using GalriVo.Utility;

public class SeedLocTMPro : MonoBehaviour {

	[SerializeField] TextMeshProUGUI m_Text;
	[SerializeField] string m_LocID;

	// Use this for initialization
	void Start () {

		m_Text.text = LocaleTable.GetInstance().LanguageForced(m_LocID);
	}
}
