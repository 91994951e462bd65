// Stand-in for uniSWF's display list (pumpkin.display): DisplayObject, DisplayObjectContainer, MovieClip
// built from the blank placeholder art, Stage, and the camera behaviour that runs them each frame.
// Written for this project from the sources' calls; nothing is drawn.
using System;
using System.Collections.Generic;
using pumpkin.events;
using UnityEngine;

namespace pumpkin.display
{
    public class DisplayObject : EventDispatcher
    {
        public string name;
        public float x, y, rotation, alpha = 1, scaleX = 1, scaleY = 1;
        public bool visible = true, mouseEnabled = true;
        public DisplayObjectContainer parent { get; internal set; }
        /// <summary>The placeholder rectangle of the object's own graphics, if it has one.</summary>
        internal bool hasRect;
        internal float rectLeft, rectTop, rectWidth, rectHeight;

        public Stage stage
        {
            get { DisplayObject o = this; while (o.parent != null) o = o.parent; return o as Stage; }
        }

        public virtual DisplayObject getChildByName(string name) { return null; }

        /// <summary>A point in this object's space to its parent's.</summary>
        internal Vector2 ToParent(Vector2 p)
        {
            double r = rotation * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
            float px = p.x * scaleX, py = p.y * scaleY;
            return new Vector2((float)(c * px - s * py) + x, (float)(s * px + c * py) + y);
        }
        internal Vector2 FromParent(Vector2 p)
        {
            double r = -rotation * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
            float px = p.x - x, py = p.y - y;
            return new Vector2((float)(c * px - s * py) / scaleX, (float)(s * px + c * py) / scaleY);
        }
        public Vector2 localToGlobal(Vector2 p)
        {
            for (DisplayObject o = this; o != null; o = o.parent) p = o.ToParent(p);
            return p;
        }
        public Vector2 globalToLocal(Vector2 p)
        {
            List<DisplayObject> chain = new List<DisplayObject>();
            for (DisplayObject o = this; o != null; o = o.parent) chain.Add(o);
            for (int i = chain.Count - 1; i >= 0; i--) p = chain[i].FromParent(p);
            return p;
        }

        public float mouseX { get { return globalToLocal(MovieClipOverlayCameraBehaviour.Pointer).x; } }
        public float mouseY { get { return globalToLocal(MovieClipOverlayCameraBehaviour.Pointer).y; } }

        /// <summary>Bounds of the own rectangle and the visible children, in this object's space.</summary>
        internal virtual bool LocalBounds(out float minX, out float minY, out float maxX, out float maxY)
        {
            minX = rectLeft; minY = rectTop; maxX = rectLeft + rectWidth; maxY = rectTop + rectHeight;
            return hasRect;
        }
        bool ParentBounds(out float minX, out float minY, out float maxX, out float maxY)
        {
            minX = minY = float.MaxValue; maxX = maxY = float.MinValue;
            if (!LocalBounds(out float l, out float t, out float r, out float b)) return false;
            foreach (Vector2 corner in new[] { new Vector2(l, t), new Vector2(r, t), new Vector2(l, b), new Vector2(r, b) })
            {
                Vector2 p = ToParent(corner);
                minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y); maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y);
            }
            return true;
        }
        internal static void Grow(DisplayObject child, ref bool any, ref float minX, ref float minY, ref float maxX, ref float maxY)
        {
            if (!child.visible || !child.ParentBounds(out float l, out float t, out float r, out float b)) return;
            if (!any) { minX = l; minY = t; maxX = r; maxY = b; any = true; return; }
            minX = Math.Min(minX, l); minY = Math.Min(minY, t); maxX = Math.Max(maxX, r); maxY = Math.Max(maxY, b);
        }

        public float width
        {
            get { return ParentBounds(out float l, out _, out float r, out _) ? r - l : 0; }
            set { float w = width; if (w != 0) scaleX *= value / w; }
        }
        public float height
        {
            get { return ParentBounds(out _, out float t, out _, out float b) ? b - t : 0; }
            set { float h = height; if (h != 0) scaleY *= value / h; }
        }

        /// <summary>The bounds' corners on the stage.</summary>
        internal bool GlobalBounds(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
            if (!LocalBounds(out float l, out float t, out float r, out float b)) return false;
            min = new Vector2(float.MaxValue, float.MaxValue); max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector2 corner in new[] { new Vector2(l, t), new Vector2(r, t), new Vector2(l, b), new Vector2(r, b) })
            {
                Vector2 p = localToGlobal(corner);
                min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y)); max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
            }
            return true;
        }

        /// <summary>Whether the stage point falls in this object's own rectangle.</summary>
        internal bool HitsOwnRect(Vector2 global)
        {
            if (!hasRect) return false;
            Vector2 p = globalToLocal(global);
            return p.x >= rectLeft && p.x <= rectLeft + rectWidth && p.y >= rectTop && p.y <= rectTop + rectHeight;
        }
    }

    public class DisplayObjectContainer : DisplayObject
    {
        internal readonly List<DisplayObject> children = new List<DisplayObject>();
        public bool mouseChildrenEnabled = true;

        public int numChildren { get { return children.Count; } }

        public DisplayObject addChild(DisplayObject child) { return addChildAt(child, children.Count + (child.parent == this ? -1 : 0)); }
        public DisplayObject addChildAt(DisplayObject child, int index)
        {
            if (child.parent != null) child.parent.Detach(child);
            index = Math.Max(0, Math.Min(index, children.Count));
            children.Insert(index, child);
            child.parent = this;
            return child;
        }
        internal virtual void Detach(DisplayObject child)
        {
            children.Remove(child);
            child.parent = null;
        }
        public DisplayObject removeChild(DisplayObject child)
        {
            if (child != null && child.parent == this) Detach(child);
            return child;
        }
        public void removeAllChildren() { foreach (DisplayObject c in children.ToArray()) Detach(c); }
        public DisplayObject getChildAt(int index) { return index >= 0 && index < children.Count ? children[index] : null; }
        public void setChildIndex(DisplayObject child, int index)
        {
            if (child.parent != this) return;
            children.Remove(child);
            children.Insert(Math.Max(0, Math.Min(index, children.Count)), child);
        }
        public override DisplayObject getChildByName(string name)
        {
            foreach (DisplayObject c in children) if (c.name == name) return c;
            return null;
        }

        internal override bool LocalBounds(out float minX, out float minY, out float maxX, out float maxY)
        {
            bool any = base.LocalBounds(out minX, out minY, out maxX, out maxY);
            foreach (DisplayObject c in children) Grow(c, ref any, ref minX, ref minY, ref maxX, ref maxY);
            return any;
        }

        /// <summary>The topmost visible, mouse-enabled object under the stage point.</summary>
        internal DisplayObject HitTest(Vector2 global)
        {
            for (int i = children.Count - 1; i >= 0; i--)
            {
                DisplayObject c = children[i];
                if (!c.visible || !c.mouseEnabled) continue;
                DisplayObject hit = c is DisplayObjectContainer cc ? cc.HitTest(global) : (c.HitsOwnRect(global) ? c : null);
                if (hit != null) return mouseChildrenEnabled ? hit : this;
            }
            return HitsOwnRect(global) ? this : null;
        }
    }

    public class Stage : DisplayObjectContainer
    {
        public int stageWidth { get { return Screen.width; } }
        public int stageHeight { get { return Screen.height; } }
    }
}
