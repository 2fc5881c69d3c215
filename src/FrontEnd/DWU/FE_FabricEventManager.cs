using UnityEngine;
using System;
using System.Collections.Generic;
using Fabric;
using GalriVo.Utility;
using UniRx;
using Newtonsoft.Json;

namespace FrontEnd.DWU
{
    /// <summary>
    /// Maps front-end event ids to Fabric event names loaded from Config/fe_events.json, so screens
    /// post ids rather than raw Fabric names.
    /// </summary>
    public class FE_FabricEventManager
    {
        /// <summary>
        /// Used to determine if this script has already loaded
        /// </summary>
        private static bool didLoad = false;

        /// <summary>
        /// gameObject to listen to events from
        /// </summary>
        private static GameObject listener;

        /// <summary>
        /// Class which represents a cross-platform front-end event
        /// </summary>
        public class Event
        {
            public string id;
            public string post;
        }

        // list of events that will be populated by Init function
        private static List<Event> events = new List<Event>();

        // faster lookups for events (hydrated from the above list)
        private static Dictionary<string, Event> eventsDictionary = new Dictionary<string, Event>();

        /// <summary>
        /// Initializes the event manager by loading the JSON file describing the events and how to post them.
        /// </summary>
        /// <returns>Observable which can be subscribed to</returns>
        public static IObservable<Unit> Init()
        {
            // A second Init completes at once, so callers may call it freely without reloading the
            // file.
            if (didLoad)
            {
                return Observable.ReturnUnit();
            }

            return ObservableWWW.GetWWW(Path.ReadSystem("Config/fe_events.json"))
                .Do(www =>
                {
                    // load from the disk
                    events = JsonConvert.DeserializeObject<List<Event>>(www.text);

                    // add to a dictionary for fast lookups
                    for (int i = 0; i < events.Count; i++)
                    {
                        // Dictionary.Add throws on a duplicate id, so each id must appear only
                        // once in the JSON.
                        eventsDictionary.Add(events[i].id, events[i]);
                    }

                    didLoad = true;
                }).AsUnitObservable();
        }

        /// <summary>
        /// Returns the game object to listen for fabric events to.
        /// </summary>
        /// <returns>
        /// GameObject used to register events. Will return null if no fabric managers found.
        /// </returns>
        public static GameObject GetListener()
        {
            // The listener is cached. Because Unity's null check also catches destroyed objects, a
            // manager lost in a scene change is searched for again.
            if (listener == null)
            {
                // Find the first fabric manager on an active GameObject
                FabricManager[] managers = UnityEngine.Object.FindObjectsOfType(typeof(FabricManager)) as FabricManager[];

                if (managers == null || managers.Length == 0)
                {
                    Debug.LogWarning("could not find any fabric manager instances");
                    return null;
                }

                listener = managers[0].gameObject;
            }

            return listener;
        }

        /// <summary>
        /// Use this to post events instead of PostEvent, as it adds cross-platform support and consistency
        /// </summary>
        public static void Post(string feEvent)
        {
            // Post relies on the loaded table; PostEvent does not, and can be used before Init.
            if(!didLoad)
            {
                throw new System.Exception("Init not yet called.");
            }

            if(eventsDictionary.ContainsKey(feEvent))
            {
                EventManager.Instance.PostEvent(eventsDictionary[feEvent].post, GetListener());
            }
            else
            {
                // An unknown id only logs a warning, so a missing config entry never breaks the
                // flow.
                Debug.LogWarningFormat("could not find front-end event '{0}'. Please check fe_events.json", feEvent);
            }
        }


        //short cut of Fabric.EventManager.PostEvent()
        public static void PostEvent(string name)
        {
            // Sends the raw Fabric name with no lookup, for names such as "Stop/ALL" that are not
            // in the config.
            EventManager.Instance.PostEvent(name, GetListener());
        }
    }
}
