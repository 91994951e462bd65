// Stand-in for uniSWF's tweener (pumpkin.tweener): tweens the named numeric properties of an object over
// "time" seconds with the named transition, side by side, and calls OnComplete once at the end.
// Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace pumpkin.tweener
{
    public class TweenerObj
    {
        public delegate void Callback();
        public delegate void CallbackWithArgument(object arg);

        internal object target;
        internal float time, elapsed, delay;
        internal string transition = "linear";
        internal readonly Dictionary<string, float> to = new Dictionary<string, float>();
        internal Dictionary<string, float> from;
        Callback done;
        CallbackWithArgument doneWithArg;
        object arg;

        public TweenerObj OnComplete(Callback callback) { done = callback; return this; }
        public TweenerObj OnComplete(CallbackWithArgument callback, object argument) { doneWithArg = callback; arg = argument; return this; }

        static MemberInfo Member(Type t, string name)
        {
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return (MemberInfo)t.GetProperty(name, f) ?? t.GetField(name, f);
        }
        float Get(string p)
        {
            MemberInfo m = Member(target.GetType(), p);
            return Convert.ToSingle(m is PropertyInfo pi ? pi.GetValue(target) : ((FieldInfo)m).GetValue(target));
        }
        void Set(string p, float v)
        {
            MemberInfo m = Member(target.GetType(), p);
            if (m is PropertyInfo pi) pi.SetValue(target, Convert.ChangeType(v, pi.PropertyType));
            else ((FieldInfo)m).SetValue(target, Convert.ChangeType(v, ((FieldInfo)m).FieldType));
        }

        /// <summary>Moves the tween on; true when it has ended.</summary>
        internal bool Step(float dt)
        {
            if (delay > 0) { delay -= dt; return false; }
            if (from == null)
            {
                from = new Dictionary<string, float>();
                foreach (string p in to.Keys) from[p] = Get(p);
            }
            elapsed += dt;
            float t = time <= 0 ? 1 : Math.Min(1, elapsed / time);
            float k = Ease.Apply(transition, t);
            foreach (var kv in to) Set(kv.Key, t >= 1 ? kv.Value : from[kv.Key] + (kv.Value - from[kv.Key]) * k);
            return t >= 1;
        }

        internal void Complete()
        {
            try
            {
                done?.Invoke();
                doneWithArg?.Invoke(arg);
            }
            catch (Exception e) { UnityEngine.Engine.Report(e); }
        }
    }

    public class Tweener
    {
        public enum TransitionType { linear, easeInSine, easeOutSine, easeInOutSine, easeOutBounce }

        static readonly List<TweenerObj> tweens = new List<TweenerObj>();

        public static Hashtable Hash(params object[] args)
        {
            Hashtable h = new Hashtable();
            for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
            return h;
        }

        public static TweenerObj addTween(object target, Hashtable args)
        {
            TweenerObj t = new TweenerObj { target = target };
            foreach (DictionaryEntry e in args)
            {
                string key = e.Key.ToString();
                if (key == "time") t.time = Convert.ToSingle(e.Value, CultureInfo.InvariantCulture);
                else if (key == "delay") t.delay = Convert.ToSingle(e.Value, CultureInfo.InvariantCulture);
                else if (key == "transition") t.transition = e.Value.ToString();
                else t.to[key] = Convert.ToSingle(e.Value, CultureInfo.InvariantCulture);
            }
            tweens.Add(t);
            return t;
        }

        public static void removeTweens(object target) { tweens.RemoveAll(t => t.target == target); }
        public static void removeAllTweens() { tweens.Clear(); }

        /// <summary>Moves every tween on by dt; the ended ones get their final values, then their callbacks, in add order.</summary>
        public static void Step(float dt)
        {
            foreach (TweenerObj t in tweens.ToArray())
            {
                if (!tweens.Contains(t)) continue;
                if (t.Step(dt)) { tweens.Remove(t); t.Complete(); }
            }
        }
    }

    static class Ease
    {
        internal static float Apply(string name, float t)
        {
            switch (name)
            {
                case "easeInSine": return 1 - (float)Math.Cos(t * Math.PI / 2);
                case "easeOutSine": return (float)Math.Sin(t * Math.PI / 2);
                case "easeInOutSine": return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
                case "easeOutBounce":
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + .75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + .9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + .984375f;
                default: return t;
            }
        }
    }
}
