// Stand-in for the iTween plug-in: Hash, MoveBy, RotateBy and Stop, doing the real work for the members
// the sample scripts call (eased, looping, delayed). Written for this project from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>iTween's default duration of a tween, in seconds.</summary>
    const float DefaultTime = 1f;

    static readonly List<iTween> running = new List<iTween>();
    Vector3 amount, start;
    bool rotate, pingPong, loop, backwards;
    float time = DefaultTime, delay, elapsed;
    string easeType = "easeOutExpo";

    public static Hashtable Hash(params object[] args)
    {
        Hashtable h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, false); }

    /// <summary>Amounts are in full turns (0.25 = 90 degrees).</summary>
    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, true); }

    public static void Stop()
    {
        foreach (iTween t in running.ToArray()) Destroy(t);
        running.Clear();
    }

    static float Get(Hashtable args, string key, float fallback)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    static void Launch(GameObject target, Hashtable args, bool rotate)
    {
        iTween t = target.AddComponent<iTween>();
        t.rotate = rotate;
        t.amount = new Vector3(Get(args, "x", 0), Get(args, "y", 0), Get(args, "z", 0)) * (rotate ? 360 : 1);
        t.time = Get(args, "time", DefaultTime);
        t.delay = Get(args, "delay", 0);
        if (args.ContainsKey("easeType")) t.easeType = args["easeType"].ToString();
        string loopType = args.ContainsKey("loopType") ? args["loopType"].ToString() : "none";
        t.pingPong = loopType == "pingPong";
        t.loop = loopType == "loop";
        running.Add(t);
    }

    void Start() { start = rotate ? transform.localEulerAngles : transform.localPosition; }

    void Update()
    {
        if (delay > 0) { delay -= Time.deltaTime; return; }
        elapsed += Time.deltaTime;
        float t = Math.Min(1, elapsed / time);
        float k = Ease(easeType, backwards ? 1 - t : t);
        Vector3 v = start + amount * k;
        if (rotate) transform.localEulerAngles = v; else transform.localPosition = v;
        if (t < 1) return;
        if (pingPong) { backwards = !backwards; elapsed = 0; }
        else if (loop) elapsed = 0;
        else { running.Remove(this); Destroy(this); }
    }

    static float Ease(string type, float t)
    {
        switch (type)
        {
            case "linear": return t;
            case "easeInOutExpo":
                if (t <= 0 || t >= 1) return t;
                return t < .5f ? (float)Math.Pow(2, 20 * t - 10) / 2 : (2 - (float)Math.Pow(2, -20 * t + 10)) / 2;
            case "easeInOutBack":
                const double c = 1.70158 * 1.525;
                return (float)(t < .5 ? Math.Pow(2 * t, 2) * ((c + 1) * 2 * t - c) / 2
                                      : (Math.Pow(2 * t - 2, 2) * ((c + 1) * (t * 2 - 2) + c) + 2) / 2);
            default: return 1 - (float)Math.Pow(2, -10 * t);
        }
    }
}
