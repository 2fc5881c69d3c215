/*
 * Backs test buttons for the DLCHttpDownloader on the same GameObject. One downloads a fixed file
 * with a fixed token string and shows the bytes as UTF-8 text or the error message; the other
 * requests a token and shows ok with the token, or empty.
 */
using UnityEngine;
using System;

using UniRx;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace GalriVo.DWU.DLC.Test {
    public class DLCTester : MonoBehaviour {

        [SerializeField]
        Text m_Status;
        [SerializeField]
        Text m_Token;
        [SerializeField]
        Text m_Progress;

        // Use this for initialization
        void Start() {
        
        }

        // Update is called once per frame
        void Update() {
        
        }

        public void OnDownloadClicked() {
            var d = GetComponent<DLCHttpDownloader>();

            d.DownloadFile("this-should-be-token", "filename").Subscribe((s)=> {
                m_Status.text = System.Text.Encoding.UTF8.GetString(s);
            }, (ex)=> {
                m_Status.text = ex.Message;
            });
        }
        public void OnTokenClicked() {
            var d = GetComponent<DLCHttpDownloader>();

            var  treq = new TokenRequest();
            // The TokenRequest is left unset, so every JSON field that GetToken sends is null.
            d.GetToken(treq).Subscribe((s)=> {
                m_Status.text = "ok";
                m_Token.text = string.IsNullOrEmpty(s) ? "empty" : s;
            }, (ex)=> {
                m_Status.text = ex.ToString();
            });
        }
    }
}
