/*
 * Fills a UI Text with the localized string for m_LocID. It sets the text once, or, when
 * m_Observable is set, keeps updating it from a LocaleTable stream.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using GalriVo;

namespace GalriVo.Utility{
	public class SeedLocText : MonoBehaviour {

		[SerializeField] public Text m_Text;
		[SerializeField] public string m_LocID;
		[SerializeField] bool m_Observable;

		protected IDisposable disposable;

		void Start(){
			Refresh();
		}

		protected void Refresh(){

			Text text = (m_Text == null) ? GetComponent<Text>() : m_Text;

			if(text == null){
				throw new Exception("missing UnityEngine.UI.Text component");
			}

			// The earlier subscription is disposed, so after SetLocID changes the ID the old
			// stream no longer writes to the text.
			if(disposable != null){
				disposable.Dispose();
				disposable = null;
			}

			if(m_Observable){
				// TakeUntilDestroy ends the subscription when the text's object is destroyed.
				disposable = LocaleTable.GetInstance().Language(m_LocID).TakeUntilDestroy(text).Subscribe( m=>{
					text.text=m;
				});
			}else{
				text.text = LocaleTable.GetInstance().LanguageForced(m_LocID);
			}

		}

		public void SetLocID( string locID ){
			m_LocID = locID;
			Refresh();
		}
    }
}
