// Stand-in for the two analytics plug-ins (ELNERENAnalytics, STFAnalytics): they print "[analytics] ..."
// for what they are told and send nothing. Written for this project.
using UnityEngine;

public static class ELNERENAnalytics
{
    public static void StartSession(string apiKey) { Engine.Write("[analytics] session started"); }
    public static void LogEvent(string name) { Engine.Write("[analytics] " + name); }
}

public static class STFAnalytics
{
    public static void LogEvent(string name) { Engine.Write("[analytics] " + name); }
    public static void OnAppPause() { Engine.Write("[analytics] app paused"); }
}
