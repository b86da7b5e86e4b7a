// Stand-in for the Unity engine (UnityEngine): Animator, standing in for the animation clips too.
// The host gives an animator its clip events (trigger, time, method); a trigger starts the clip and
// each event is sent to the object's scripts (SendMessage) when its time has passed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [Serializable]
        internal class ClipEvent
        {
            public string trigger;
            public float time;
            public string method;
        }

        class PendingEvent
        {
            public string trigger;
            public string method;
            public float remaining;
        }

        [SerializeField] List<ClipEvent> clipEvents = new List<ClipEvent>();
        readonly List<PendingEvent> pending = new List<PendingEvent>();

        // Host: an event of the clip that the trigger starts; a null trigger is the default
        // state's clip, started each time the animator becomes active. Clones keep the events.
        public void AddClipEvent(string trigger, float time, string method)
        {
            clipEvents.Add(new ClipEvent { trigger = trigger ?? "", time = time, method = method });
        }

        // Starts (or restarts) the trigger's clip.
        public void SetTrigger(string name)
        {
            Begin(name);
        }

        // Switches to the state: running clips stop without their remaining events.
        public void Play(string stateName, int layer, float normalizedTime)
        {
            pending.Clear();
        }

        public void StopPlayback()
        {
            pending.Clear();
        }

        void OnEnable()
        {
            Begin("");
        }

        void OnDisable()
        {
            pending.Clear();
        }

        void Begin(string trigger)
        {
            pending.RemoveAll(p => p.trigger == trigger);
            foreach (ClipEvent e in clipEvents)
                if (e.trigger == trigger) pending.Add(new PendingEvent { trigger = trigger, method = e.method, remaining = e.time });
        }

        internal void Step(float deltaTime)
        {
            foreach (PendingEvent p in pending) p.remaining -= deltaTime;
            List<PendingEvent> due = pending.Where(p => p.remaining <= Engine.Epsilon).OrderBy(p => p.remaining).ToList();
            pending.RemoveAll(due.Contains);
            foreach (PendingEvent p in due)
                if (!destroyed) Engine.SendMessage(owner, p.method, null, true);
        }
    }
}
