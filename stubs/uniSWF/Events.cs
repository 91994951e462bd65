// Stand-in for uniSWF's event classes (pumpkin.events): CEvent, MouseEvent and the dispatcher that the
// display objects extend. Written for this project from the sources' calls.
using System.Collections.Generic;

namespace pumpkin.events
{
    public delegate void EventCallback(CEvent e);

    public class CEvent
    {
        public string type;
        public object target;
        public object currentTarget;
        public CEvent(string type) { this.type = type; }
    }

    public class MouseEvent : CEvent
    {
        public const string MOUSE_DOWN = "mouseDown", MOUSE_UP = "mouseUp", CLICK = "click",
            MOUSE_ENTER = "mouseEnter", MOUSE_LEAVE = "mouseLeave";
        public float stageX, stageY;
        public MouseEvent(string type) : base(type) { }
    }

    public class EventDispatcher
    {
        readonly List<KeyValuePair<string, EventCallback>> listeners = new List<KeyValuePair<string, EventCallback>>();

        /// <summary>Adds the listener once: a second add of the same type and method is dropped.</summary>
        public void addEventListener(string type, EventCallback listener)
        {
            foreach (var l in listeners) if (l.Key == type && l.Value.Equals(listener)) return;
            listeners.Add(new KeyValuePair<string, EventCallback>(type, listener));
        }
        public void removeEventListener(string type, EventCallback listener)
        {
            listeners.RemoveAll(l => l.Key == type && l.Value.Equals(listener));
        }
        public void removeAllEventListeners(string type) { listeners.RemoveAll(l => l.Key == type); }

        /// <summary>Calls this object's listeners for the event, with currentTarget set to this object.</summary>
        public void dispatchEvent(CEvent e)
        {
            if (e.target == null) e.target = this;
            e.currentTarget = this;
            foreach (var l in listeners.ToArray())
                if (l.Key == e.type && listeners.Contains(l))
                {
                    try { l.Value(e); }
                    catch (System.Exception ex) { UnityEngine.Engine.Report(ex); }
                    e.currentTarget = this;
                }
        }
    }
}
