// Stand-in for Unity's player services: Time, Application, Input, Screen, SystemInfo, Resources, Debug.
// Written for this project; the host drives them.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        /// <summary>
        /// Unlike Unity, where this is real time since startup, here it is the same simulated time
        /// as Time.time.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static int frameCount { get; private set; }
        public static float deltaTime
        {
            // A fixed step of 1/targetFrameRate, or 1/30 when that is unset, unlike Unity, which
            // measures each frame's real duration.
            get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); }
        }
        internal static void Reset() { time = 0; frameCount = 0; }
        internal static void Advance()
        {
            frameCount++;
            if (frameCount > 1) time += deltaTime;
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static string loadedLevelName { get; internal set; }
        public static bool isPlaying { get { return true; } }
        public static void LoadLevel(string name) { Engine.LoadLevel(name); }
        /// <summary>
        /// Unity closes the player here; this stub only writes a line and raises a flag.
        /// </summary>
        public static void Quit() { Engine.Write("[quit]"); Engine.quitRequested = true; }
        public static void OpenURL(string url) { Engine.Write("[url] " + url); }
    }

    public enum KeyCode { None, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Space, Return, Mouse0 }

    public static class Input
    {
        /// <summary>Set by the host: the pointer in screen pixels (origin bottom-left) and the button.</summary>
        public static Vector3 mousePosition;
        static bool button, wasButton;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), wasKeys = new HashSet<KeyCode>();
        static bool nextButton;
        static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();

        public static void SetButton(bool down) { nextButton = down; }
        public static void SetKey(KeyCode key, bool down) { if (down) nextKeys.Add(key); else nextKeys.Remove(key); }

        internal static void Reset()
        {
            button = wasButton = nextButton = false;
            keys.Clear(); wasKeys.Clear(); nextKeys.Clear();
            mousePosition = Vector3.zero;
        }
        internal static void BeginFrame()
        {
            wasButton = button; button = nextButton;
            wasKeys.Clear(); wasKeys.UnionWith(keys);
            keys.Clear(); keys.UnionWith(nextKeys);
        }

        /// <summary>
        /// Unity also reports buttons 1 and 2; here any button but 0 always gives false.
        /// </summary>
        public static bool GetMouseButtonDown(int b) { return b == 0 && button && !wasButton; }
        public static bool GetMouseButtonUp(int b) { return b == 0 && !button && wasButton; }
        public static bool GetKeyDown(KeyCode k) { return keys.Contains(k) && !wasKeys.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return !keys.Contains(k) && wasKeys.Contains(k); }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        public static int width = 1024, height = 768;
        static ScreenOrientation current = ScreenOrientation.LandscapeLeft;
        internal static void Reset() { current = ScreenOrientation.LandscapeLeft; }
        public static ScreenOrientation orientation
        {
            get { return current; }
            set { current = value; Engine.Write("[orientation] " + value); }
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel = "PC";
    }

    public static class Resources
    {
        /// <summary>The folder of the placeholder art: Resources/ beside the program.</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string PathOf(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(path);
            foreach (string f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name) return f;
            return null;
        }

        public static Object Load(string path)
        {
            string file = PathOf(path);
            if (file == null) return null;
            string name = Path.GetFileNameWithoutExtension(path);
            switch (Path.GetExtension(file))
            {
                // Unity loads the asset's data; here sound and image files give empty objects with
                // only the name set.
                case ".wav": case ".mp3": case ".ogg": return new AudioClip { name = name };
                case ".png": case ".jpg": return new Texture2D(1, 1) { name = name };
                default: return new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
        }
        public static void UnloadUnusedAssets() { }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Write(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Log(message); }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(byte[] data) { this.data = data; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }
}
