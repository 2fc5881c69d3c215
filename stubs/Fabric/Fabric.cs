// Stand-in for the Fabric audio middleware: no sound is played. The EventManager (made by the FabricManager on its
// object) logs every posted event and keeps each played event for a fixed length, calling its notify callback with
// EventStart when posted and EventFinish when it ends (after EventLength seconds of frames, or when stopped).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
    public enum EventAction { PlaySound, StopSound, PauseSound }

    /// <summary>EVENT_END is the same notification as EventFinish.</summary>
    public enum EventNotificationType { EventStart, EventFinish, COMMAND_COMPLETED, SYNC_POINT, EVENT_LAST_CUE, EVENT_STOP, EVENT_END = EventFinish }

    public delegate void OnEventNotify(EventNotificationType type, string eventName, object info, GameObject gameObject);

    /// <summary>Marks a string field as holding a Fabric event name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FabricEventAttribute : Attribute { }

    /// <summary>Data of a marker reached in a playing sound.</summary>
    public class MarkerNotficationData
    {
        public float _offset;
        public string _label;
    }

    /// <summary>A part of the Fabric hierarchy that plays events.</summary>
    public class Component : MonoBehaviour { }

    /// <summary>The root of the Fabric hierarchy; it plays every event, through the EventManager it adds beside itself.</summary>
    public class FabricManager : Component
    {
        void Awake()
        {
            if (GetComponent<EventManager>() == null) gameObject.AddComponent<EventManager>();
        }
    }

    public class EventManager : MonoBehaviour
    {
        /// <summary>How long every event plays, in seconds.</summary>
        public const float EventLength = 1f;

        class Playing { public string Name; public GameObject Parent; public OnEventNotify Notify; public float Left; public bool Paused; }

        static EventManager s_Instance;
        readonly List<Playing> m_Playing = new List<Playing>();

        /// <summary>The manager of the first FabricManager loaded, or null while none is.</summary>
        public static EventManager Instance { get { return s_Instance; } }

        void Awake() { if (s_Instance == null) s_Instance = this; }
        void OnDestroy() { if (s_Instance == this) s_Instance = null; }

        public bool PostEvent(string eventName) { return PostEventNotify(eventName, EventAction.PlaySound, null, null, null); }
        public bool PostEvent(string eventName, GameObject parentGameObject) { return PostEventNotify(eventName, EventAction.PlaySound, null, parentGameObject, null); }
        public bool PostEvent(string eventName, EventAction eventAction) { return PostEventNotify(eventName, eventAction, null, null, null); }
        public bool PostEventNotify(string eventName, OnEventNotify notify) { return PostEventNotify(eventName, EventAction.PlaySound, null, null, notify); }
        public bool PostEventNotify(string eventName, GameObject parentGameObject, OnEventNotify notify) { return PostEventNotify(eventName, EventAction.PlaySound, null, parentGameObject, notify); }

        /// <summary>Plays the event, or stops or pauses its playing instances. False for an empty name.</summary>
        public bool PostEventNotify(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject, OnEventNotify notify)
        {
            if (string.IsNullOrEmpty(eventName)) return false;
            Debug.Log("Fabric event " + eventAction + ": " + eventName + (parentGameObject != null ? " on " + parentGameObject.name : ""));
            if (eventAction == EventAction.PlaySound)
            {
                Playing p = new Playing { Name = eventName, Parent = parentGameObject, Notify = notify, Left = EventLength };
                m_Playing.Add(p);
                if (notify != null) notify(EventNotificationType.EventStart, eventName, GetComponent<Component>(), parentGameObject);
                return true;
            }
            foreach (Playing p in m_Playing.FindAll(e => e.Name == eventName))
            {
                if (eventAction == EventAction.PauseSound) p.Paused = true;
                else Finish(p);
            }
            return true;
        }

        void Update()
        {
            foreach (Playing p in m_Playing.ToArray())
            {
                if (p.Paused) continue;
                p.Left -= Time.deltaTime;
                if (p.Left <= 0f) Finish(p);
            }
        }

        void Finish(Playing p)
        {
            if (!m_Playing.Remove(p)) return;
            if (p.Notify != null) p.Notify(EventNotificationType.EventFinish, p.Name, GetComponent<Component>(), p.Parent);
        }
    }
}
