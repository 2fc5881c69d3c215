/*
 * Default localizer: setting a language does nothing and every key comes back as its text.
 */
using UnityEngine;

namespace Miverix.Panoply
{
	public class AbstractLocalizer : MonoBehaviour
	{
		public virtual void SetLanguage(string language)
		{
		}

		public virtual string GetLocalizedText(string key)
		{
			return key;
		}
	}
}
