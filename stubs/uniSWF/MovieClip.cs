// Stand-in for uniSWF's MovieClip (pumpkin.display) and the swf loading behind it (pumpkin.swf): a clip
// is built from the blank placeholder Resources/flas/F.swf.xml (timelines, labels, named children,
// rectangles; no graphics) and plays one timeline frame per engine frame. Written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using pumpkin.events;
using pumpkin.swf;
using UnityEngine;

namespace pumpkin.display
{
    public class MovieClip : DisplayObjectContainer
    {
        public delegate void FrameCallback(CEvent e);

        class Placement
        {
            public DisplayObject child;
            public bool[] onFrame;
            public bool detached;
        }

        readonly List<Placement> timeline = new List<Placement>();
        readonly SortedDictionary<int, string> labels = new SortedDictionary<int, string>();
        readonly Dictionary<int, FrameCallback> scripts = new Dictionary<int, FrameCallback>();
        readonly string symbolName;
        int frame = 1, frames = 1;
        bool playing;
        public bool looping = true;

        public MovieClip() { }

        /// <summary>Builds the clip from "flas/F.swf:Symbol" and starts it on frame 1.</summary>
        public MovieClip(string linkage)
        {
            int colon = linkage.LastIndexOf(':');
            string swf = linkage.Substring(0, colon);
            symbolName = linkage.Substring(colon + 1);
            Build(MovieClipPlayer.Symbol(swf, symbolName), swf);
        }

        MovieClip(XmlElement symbol, string swf) { symbolName = symbol.GetAttribute("name"); Build(symbol, swf); }

        static float Num(XmlElement e, string attr, float fallback)
        {
            string v = e.GetAttribute(attr);
            return v == "" ? fallback : float.Parse(v, CultureInfo.InvariantCulture);
        }

        void Build(XmlElement symbol, string swf)
        {
            frames = (int)Num(symbol, "frames", 1);
            if (symbol.HasAttribute("width"))
            {
                hasRect = true;
                rectWidth = Num(symbol, "width", 0); rectHeight = Num(symbol, "height", 0);
                rectLeft = Num(symbol, "left", 0); rectTop = Num(symbol, "top", 0);
            }
            foreach (XmlNode n in symbol.ChildNodes)
            {
                if (!(n is XmlElement e)) continue;
                if (e.Name == "label") labels[(int)Num(e, "frame", 1)] = e.GetAttribute("name");
                if (e.Name != "child") continue;
                MovieClip child = e.HasAttribute("symbol") ? new MovieClip(MovieClipPlayer.Symbol(swf, e.GetAttribute("symbol")), swf) : new MovieClip();
                child.name = e.GetAttribute("name");
                child.x = Num(e, "x", 0); child.y = Num(e, "y", 0);
                child.scaleX = Num(e, "scaleX", 1); child.scaleY = Num(e, "scaleY", 1);
                child.rotation = Num(e, "rotation", 0);
                child.alpha = Num(e, "alpha", 1);
                child.visible = e.GetAttribute("visible") != "false";
                Placement p = new Placement { child = child, onFrame = new bool[frames + 1] };
                string spans = e.HasAttribute("frames") ? e.GetAttribute("frames") : "1-" + frames;
                foreach (string span in spans.Split(','))
                {
                    string[] ends = span.Split('-');
                    int from = int.Parse(ends[0]), to = int.Parse(ends[ends.Length - 1]);
                    for (int f = Math.Max(1, from); f <= Math.Min(frames, to); f++) p.onFrame[f] = true;
                }
                timeline.Add(p);
            }
            playing = frames > 1;
            ShowFrame();
        }

        /// <summary>Puts the timeline children of the current frame in the display list, in depth order.</summary>
        void ShowFrame()
        {
            DisplayObject below = null;
            foreach (Placement p in timeline)
            {
                bool want = p.onFrame[frame] && !p.detached;
                if (want && p.child.parent != this)
                {
                    int at = below == null ? 0 : children.IndexOf(below) + 1;
                    children.Insert(at, p.child);
                    p.child.parent = this;
                }
                else if (!want && p.child.parent == this && !p.detached)
                {
                    children.Remove(p.child);
                    p.child.parent = null;
                }
                if (p.child.parent == this) below = p.child;
            }
        }

        internal override void Detach(DisplayObject child)
        {
            foreach (Placement p in timeline) if (p.child == child) p.detached = true;
            base.Detach(child);
        }

        void Enter(int target)
        {
            target = Math.Max(1, Math.Min(frames, target));
            if (target == frame) return;
            frame = target;
            ShowFrame();
            if (scripts.TryGetValue(frame, out FrameCallback f))
            {
                try { f(new CEvent("enterFrame") { target = this, currentTarget = this }); }
                catch (Exception e) { Engine.Report(e); }
            }
        }

        int FrameOf(string label)
        {
            foreach (var kv in labels) if (kv.Value == label) return kv.Key;
            return -1;
        }

        public int currentFrame { get { return frame; } }
        public int totalFrames { get { return frames; } }
        public int getCurrentFrame() { return frame; }
        public int getTotalFrames() { return frames; }
        public string getSymbolName() { return symbolName; }
        public bool isPlaying { get { return playing; } }

        /// <summary>The label of the current frame, or of the nearest labelled frame before it.</summary>
        public string currentLabel
        {
            get
            {
                string found = null;
                foreach (var kv in labels) if (kv.Key <= frame) found = kv.Value;
                return found;
            }
        }

        public void play() { playing = true; }
        public void stop() { playing = false; }
        public void stopAll()
        {
            playing = false;
            foreach (DisplayObject c in children) (c as MovieClip)?.stopAll();
        }
        public void gotoAndStop(int f) { playing = false; Enter(f); }
        public void gotoAndPlay(int f) { playing = true; Enter(f); }
        public void gotoAndStop(string label) { int f = FrameOf(label); if (f > 0) gotoAndStop(f); }
        public void gotoAndPlay(string label) { int f = FrameOf(label); if (f > 0) gotoAndPlay(f); }
        public void setFrame(int f) { Enter(f); }
        public void setFrameLabel(string label) { int f = FrameOf(label); if (f > 0) Enter(f); }
        public void addFrameScript(int f, FrameCallback callback) { scripts[f] = callback; }

        /// <summary>One timeline frame on: wraps to 1 at the end, or stops on the last frame if not looping.</summary>
        internal void Advance()
        {
            if (!playing) return;
            if (frame >= frames)
            {
                if (looping) Enter(1); else playing = false;
                return;
            }
            Enter(frame + 1);
            if (!looping && frame >= frames) playing = false;
        }
    }
}

namespace pumpkin.swf
{
    public class MovieClipPlayer
    {
        static readonly Dictionary<string, XmlDocument> loaded = new Dictionary<string, XmlDocument>();

        /// <summary>The symbol's element in the swf's placeholder art.</summary>
        internal static XmlElement Symbol(string swf, string symbol)
        {
            if (!loaded.TryGetValue(swf, out XmlDocument doc))
            {
                string file = Path.Combine(Resources.Root, swf + ".xml");
                if (!File.Exists(file)) throw new FileNotFoundException("No placeholder art for " + swf, file);
                doc = new XmlDocument();
                doc.Load(file);
                loaded[swf] = doc;
            }
            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("symbol"))
                if (e.GetAttribute("name") == symbol) return e;
            throw new ArgumentException("Symbol " + symbol + " not found in " + swf);
        }

        public static void unloadSwf(string linkage) { loaded.Remove(linkage.Split(':')[0]); }
    }
}
