/*
 * Shows a localized string in the first Text found on this object or its children. Awake
 * subscribes to the LocaleTable stream for localeID, and each emitted string is stored and
 * rendered with parameters as String.Format arguments. SetLocaleID swaps that subscription for a
 * new ID, and SetParameter changes one argument and re-renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace GalriVo.Utility {
    
    public class LocaleText : MonoBehaviour {

        public string localeID = "INVALID_LOCALE";
		protected string localeText = "INVALID_LOCALE";
        public string[] parameters = new string[0];
		
		protected IDisposable disposable;

        public LocaleText() {
        }
		
		private void Awake() {
		  // Like SetLocaleID, this subscription ends with the object; SetLocaleID or a failed
		  // refresh also disposes it.
		  disposable = LocaleTable.GetInstance().Language(localeID).TakeUntilDestroy ( this.gameObject )
		    .Do( text => {
		      localeText = text;
		      RefreshUI();
		  } )
		  .Subscribe();
		}
		
		public void SetLocaleID (string id) {
			
		  if ( disposable != null )
		  {
		    disposable.Dispose();
		    disposable = null;
		  }
		  localeID = id;
		  disposable = LocaleTable.GetInstance().Language(localeID).TakeUntilDestroy ( this.gameObject )
		    .Do( text => {
		      localeText = text;
		      RefreshUI();
		  } )
		  .Subscribe();
		}

		protected void RefreshUI()
		{
		  try
		  {
		    Text uiText = gameObject.GetComponentInChildren<Text>();
		    if ( uiText != null ) {
					string finalText = localeText;
					// A format failure, such as a {2} placeholder with only two parameters, falls
					// back to the unformatted text.
					try {
		      	finalText = String.Format(localeText, parameters);
					}
					catch ( Exception ) {
					}
		      uiText.text = finalText;
		    }
		  }
		  catch ( Exception )
		  {
		    if ( disposable != null )
		    {
		      disposable.Dispose();
		      disposable = null;
		    }
		  }
		}

		protected string ProcLocaleText() {
		  return localeText;
		}
        
        public void SetParameter( int index, System.Object value ) {
          // Pads with empty strings up to index: index 3 on a one-element array gives four entries
          // before the value is stored.
          if ( index >= parameters.Length ) {
            List<string> arrayParams = new List<string>( parameters );
            while ( index >= arrayParams.Count )
              arrayParams.Add(string.Empty);
            parameters = arrayParams.ToArray();
          }
          parameters[index] = value.ToString();
          RefreshUI();
        }
    }
}
