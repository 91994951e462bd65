// Stand-in for uniSWF's MovieClipOverlayCameraBehaviour (pumpkin.display): it owns the stage and, each
// frame before the game's Updates, dispatches the mouse events, steps the timelines, then the tweens.
// Written for this project.
using System.Collections.Generic;
using pumpkin.events;
using pumpkin.tweener;
using UnityEngine;

namespace pumpkin.display
{
    public class MovieClipOverlayCameraBehaviour : MonoBehaviour
    {
        public static MovieClipOverlayCameraBehaviour instance;
        public Stage stage = new Stage();
        DisplayObject pressed, over;

        /// <summary>The pointer on the stage: pixels, origin top-left.</summary>
        public static Vector2 Pointer { get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); } }

        void Awake() { instance = this; stage = new Stage(); }
        void OnEnable() { Engine.BeforeUpdates += Step; }
        void OnDisable() { Engine.BeforeUpdates -= Step; }

        void Step()
        {
            Mouse();
            List<MovieClip> clips = new List<MovieClip>();
            Collect(stage, clips);
            foreach (MovieClip c in clips) c.Advance();
            Tweener.Step(Time.deltaTime);
        }

        static void Collect(DisplayObjectContainer c, List<MovieClip> into)
        {
            foreach (DisplayObject d in c.children.ToArray())
            {
                if (d is MovieClip m) into.Add(m);
                if (d is DisplayObjectContainer cc) Collect(cc, into);
            }
        }

        void Mouse()
        {
            DisplayObject target = stage.HitTest(Pointer);
            if (target != over)
            {
                if (over != null) Send(over, MouseEvent.MOUSE_LEAVE, false);
                over = target;
                if (target != null) Send(target, MouseEvent.MOUSE_ENTER, false);
            }
            if (Input.GetMouseButtonDown(0))
            {
                pressed = target;
                if (target != null) Send(target, MouseEvent.MOUSE_DOWN, true);
            }
            if (Input.GetMouseButtonUp(0))
            {
                if (target != null) Send(target, MouseEvent.MOUSE_UP, true);
                if (target != null && target == pressed) Send(target, MouseEvent.CLICK, true);
                pressed = null;
            }
        }

        static void Send(DisplayObject target, string type, bool bubbles)
        {
            MouseEvent e = new MouseEvent(type) { target = target, stageX = Pointer.x, stageY = Pointer.y };
            List<DisplayObject> path = new List<DisplayObject>();
            for (DisplayObject o = target; o != null; o = bubbles ? o.parent : null) path.Add(o);
            foreach (DisplayObject o in path) o.dispatchEvent(e);
        }
    }
}
