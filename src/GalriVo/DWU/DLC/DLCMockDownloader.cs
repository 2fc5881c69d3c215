/*
 * Simulates the DLC downloader without any network: GetToken yields mock-token, RequestFiles makes
 * 3 to 9 random .bin names, and DownloadFile fakes progress over several delayed steps.
 * StartDownload therefore runs the same token, list, sequential download and onComplete sequence,
 * with only timing and progress to observe.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Newtonsoft.Json;
using GalriVo.Utility;


namespace GalriVo.DWU.DLC {
    public class DLCMockDownloader:MonoBehaviour, IDLCDownloader {


        public DLCMockDownloader() {
        }

        public System.Collections.IEnumerator StartDownload(Action<int, int, float> progress, Action onComplete) {
            var treq = new TokenRequest();
            treq.PackID = "this-is-a-pack";
            treq.Platform = "ios";
            treq.Store = "apple";
            treq.Version = "1.0";
            var o = GetToken(treq).ToYieldInstruction();
            yield return o;
            string token = string.Empty;
            if (o.HasResult) {
                token = o.Result;
            }
            var rf = RequestFiles(token, treq).ToYieldInstruction();
            yield return rf;
            string[] files = null;
            if (rf.HasResult) {
                files = rf.Result;
            }
            for (int i = 0; i < files.Length; i++) {
                var dl = DownloadFile(token, files[i], (float p) => {
                     progress(files.Length, i, p);
                }).ToYieldInstruction();
                yield return dl;
                if (dl.HasResult) {
                    Debug.Log("Received download result: " + dl.Result.Length);
                }
            }

            if (onComplete!=null)
                onComplete();
        }

        public IObservable<byte[]> DownloadFile(string token, string filename, Action<float> progress = null) {
            // pct lives outside the chain, so each repetition adds to the same running total.
            var pct = 0f;

            // The delay length is drawn once when the chain is built, so every step of one
            // download waits the same 0.3 to 0.9 seconds. progress is called before TakeWhile, so
            // the last report can pass 1: steps of 0.2, 0.25, 0.3, 0.2 and 0.2 report up to 1.15.
            return Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(UnityEngine.Random.Range(0.3f, 0.9f))).Select((_) => {
                pct += UnityEngine.Random.Range(0.1f, 0.3f);
                if (progress != null) {
                    progress(pct);
                }
                return pct;
            }).TakeWhile((p) => { return p < 1f; }).RepeatSafe().Select((_)=> {
                return new byte[]{};
            });
        }

        public IObservable<string> GetToken(TokenRequest request) {
          
            return Observable.ReturnUnit().Select((_)=> {return "mock-token";});
        }

        public IObservable<string[]> RequestFiles(string validToken, TokenRequest request) {
            var N = UnityEngine.Random.Range(3, 10);
            string[] files = new string[N];
            for (int i = 0; i<N; i++) {
                files[i] = SaveData.CreateString(8) + ".bin";    
            }
            return Observable.ReturnUnit().Select((_)=> { return files;});
        }
            
    

    }
}
