/*
 * Posts a Fabric audio event by name and, if asked, shows a localised subtitle keyed by the same
 * name, then completes at once without waiting for the sound. The event is sent to the GameObject
 * of the first FabricManager found, which is kept in a static field shared by all instances.
 */
using UnityEngine;
using Fabric;
using UniRx;
using System;

namespace ValvaRel
{
    public class NVFabricTrigger : NVBase, INVCommand
    {
        [SerializeField]
        string EventName;

        [SerializeField]
        bool UseSubtitler;

        string SubtitleText = string.Empty;

        public NVFabricTrigger()
        {
        }

        static GameObject audioListener;

        public IObservable<bool> RxRun()
        {
            // If no manager is found, the field stays null and the search is repeated on the next
            // run.
            if (audioListener == null)
            {
                FabricManager[] fms = UnityEngine.Object.FindObjectsOfType(typeof(FabricManager)) as FabricManager[];
                if (fms != null && fms.Length > 0)
                {
                    audioListener = fms[0].gameObject;
                }
            }
            return Observable
                .ReturnUnit()
                .Do(_ =>
                {
                    if (UseSubtitler)
                    {
                        // Posting with OnFabricNotify lets Fabric call back so the subtitle can be
                        // cleared.
                        EventManager.Instance.PostEventNotify(EventName, audioListener, OnFabricNotify);
                        SubtitleText = NVRunner.Instance.GetLocString(EventName);
                        NVRunner.Instance.Subtitler.Say(SubtitleText);
                    }
                    else
                    {
                        EventManager.Instance.PostEvent(EventName, audioListener);
                    }
                })
                .Select(_ => { return true; })
            ;
        }

        public string Name()
        {
            return "NVFabricTrigger";
        }

        public string StageName
        {
            get { return ActorName; }
        }

        public void OnFabricNotify( Fabric.EventNotificationType type, string eventName, object info, GameObject gameObject)
        {
            // Clears only if the current subtitle is still this command's text, so a newer line is
            // not wiped.
            if( NVRunner.Instance.Subtitler.IsAlreadySaying( SubtitleText))
            {
                NVRunner.Instance.Subtitler.Say( string.Empty);                
            }
        }

    }
}
