/*
 * Calls PanoplyCore.IncrementStep when RxRun is called, before any subscription, and returns a
 * sequence that yields true at once.
 */
using System;
using Miverix.Panoply;
using UnityEngine;
using UniRx;
namespace ValvaRel
{
    public class NVPanoplyNext : NVBase, INVCommand
    {
        public NVPanoplyNext(){
        }

        public string StageName
        {
            get { return ActorName; }
        }

        public string Name()
        {
            return "NVPanoplyNext";
        }

        public void Run()
        {
        }

        public IObservable<bool> RxRun()
        {
            PanoplyCore.IncrementStep();
            return Observable.Return(true);
        }
    }
}
