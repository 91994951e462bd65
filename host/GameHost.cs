// The host does the Unity editor's and player's part: it registers the scenes, starts one, runs the frame
// loop and turns typed commands into input (see README.md for the commands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using pumpkin.display;
using UnityEngine;

namespace Host
{
    /// <summary>Marks a static method that builds the named scene.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class SceneAttribute : Attribute
    {
        public readonly string Name;
        public SceneAttribute(string name) { Name = name; }
    }

    public static class GameHost
    {
        public const string BootScene = "boot";

        /// <summary>Registers every [Scene] builder of this program with the engine.</summary>
        public static void RegisterScenes()
        {
            // Every static method of any visibility is scanned, and one method may carry several
            // names, as Level does with nine. A repeated name overwrites the earlier builder. Each
            // builder must take no arguments and return void, or CreateDelegate throws.
            foreach (Type t in typeof(GameHost).Assembly.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    foreach (SceneAttribute a in m.GetCustomAttributes<SceneAttribute>())
                        Engine.Scenes[a.Name] = (Action)Delegate.CreateDelegate(typeof(Action), m);
        }

        /// <summary>Starts the scene named in args (the boot scene by default) and runs the commands read from input.</summary>
        public static void Run(string[] args, TextReader input, TextWriter output)
        {
            Engine.Out = output;
            RegisterScenes();
            string scene = BootScene;
            // Without a --device argument the device model is "PC". A "--device" consumes the next
            // argument as the model. Any other argument becomes the scene name, and the last one
            // wins: {"lvl_tipper", "--device", "iPad"} starts lvl_tipper on "iPad".
            SystemInfo.deviceModel = "PC";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--device" && i + 1 < args.Length) SystemInfo.deviceModel = args[++i];
                else scene = args[i];
            }
            Engine.Start(scene);
            // One frame runs before any command is read, so the first command sees a scene that
            // has already updated once.
            Engine.Frame();
            string line;
            // Commands are read until input ends or the engine has quit, whichever comes first.
            while (!Engine.HasQuit && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with '#' are skipped without running a frame.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // A failing command only prints its message, and reading goes on with the next
                // line.
                try { Command(line, output); }
                catch (Exception e) { output.WriteLine("error: " + e.Message); }
            }
            Engine.Quit();
            output.Flush();
        }

        static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

        static void Command(string line, TextWriter output)
        {
            // The verb runs up to the first space. rest is the trimmed remainder, or "" when there
            // is no space.
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "wait":
                    // Seconds become a rounded frame count. If Time.deltaTime is 0.02, "wait 0.5"
                    // runs 25 frames.
                    Frames((int)Math.Round(float.Parse(rest, CultureInfo.InvariantCulture) / Time.deltaTime));
                    break;
                case "tap":
                    // A tap presses in one frame and releases in the next, so it costs two frames.
                    // "down" leaves the button held until "up".
                    Point(Target(rest));
                    Input.SetButton(true); Frames(1);
                    Input.SetButton(false); Frames(1);
                    break;
                case "down":
                    Point(Target(rest));
                    Input.SetButton(true); Frames(1);
                    break;
                case "move":
                    Vector2 from = Pointer(), to = Target(rest);
                    // The move goes in five equal steps, one frame each, and the last lands
                    // exactly on the target. From (0,0) to (100,50) it visits (20,10), (40,20) and
                    // so on up to (100,50).
                    for (int i = 1; i <= 5; i++) { Point(from + (to - from) * (i / 5f)); Frames(1); }
                    break;
                case "up":
                    Input.SetButton(false); Frames(1);
                    break;
                case "key":
                    // Enum.Parse needs an exact KeyCode name. An unknown name throws and is
                    // reported as an error line.
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest);
                    Input.SetKey(key, true); Frames(1);
                    Input.SetKey(key, false); Frames(1);
                    break;
                case "pause":
                    Engine.Pause();
                    break;
                case "button":
                    GUILayout.pendingClick = rest; Frames(1);
                    break;
                case "dump":
                    Stage stage = MovieClipOverlayCameraBehaviour.instance?.stage;
                    // With no argument the dump starts at the stage. If there is no overlay
                    // instance, the stage is null and this throws.
                    DisplayObject root = rest == "" ? stage : Find(rest);
                    if (root == null) throw new ArgumentException("nothing named " + rest);
                    Dump(root, 0, output);
                    break;
                case "objects":
                    foreach (GameObject go in Engine.Objects) output.WriteLine(Describe(go));
                    break;
                case "gui":
                    foreach (string row in GUILayout.Drawn) output.WriteLine(row);
                    break;
                default:
                    throw new ArgumentException("unknown command " + verb);
            }
        }

        /// <summary>
        /// Stage y grows down from the top while Input.mousePosition y grows up from the bottom.
        /// Point and Pointer flip y, so each undoes the other: with Screen.height 768, stage y 100
        /// is mouse y 668.
        /// </summary>
        static Vector2 Pointer() { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }
        static void Point(Vector2 stagePoint) { Input.mousePosition = new Vector3(stagePoint.x, Screen.height - stagePoint.y, 0); }

        /// <summary>A display object's name (or a/b path) to the centre of its bounds, or "X Y" stage pixels.</summary>
        static Vector2 Target(string target)
        {
            string[] parts = target.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Exactly two numbers are taken as stage pixels. Any other text is looked up as a name
            // or path.
            if (parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                return new Vector2(x, y);
            DisplayObject o = Find(target) ?? throw new ArgumentException("nothing named " + target);
            // An object with no bounds is targeted at its own origin, converted to stage
            // coordinates.
            if (!o.GlobalBounds(out Vector2 min, out Vector2 max)) return o.localToGlobal(Vector2.zero);
            return (min + max) / 2;
        }

        /// <summary>Depth-first from the stage, first match; "a/b" finds b under a.</summary>
        public static DisplayObject Find(string path)
        {
            DisplayObject at = MovieClipOverlayCameraBehaviour.instance?.stage;
            foreach (string name in path.Split('/'))
            {
                // Each path segment is searched anywhere below the previous match, not only among
                // its direct children.
                at = FindUnder(at as DisplayObjectContainer, name);
                if (at == null) return null;
            }
            return at;
        }

        static DisplayObject FindUnder(DisplayObjectContainer c, string name)
        {
            if (c == null) return null;
            for (int i = 0; i < c.numChildren; i++)
            {
                DisplayObject d = c.getChildAt(i);
                // The search is pre-order: a child is matched, then its whole subtree is searched,
                // before the next sibling is tried.
                if (d.name == name) return d;
                DisplayObject found = FindUnder(d as DisplayObjectContainer, name);
                if (found != null) return found;
            }
            return null;
        }

        static void Dump(DisplayObject o, int depth, TextWriter output)
        {
            MovieClip m = o as MovieClip;
            string frame = m == null ? "-" : m.currentFrame + "/" + m.totalFrames;
            // Each row is indented two spaces per depth and gives name, frame as current/total
            // ("-" for non-clips), label, x and y to at most one decimal, and visibility.
            output.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}{1} {2} {3} {4:0.#} {5:0.#} {6}",
                new string(' ', depth * 2), o.name ?? "(unnamed)", frame, m?.currentLabel ?? "-", o.x, o.y, o.visible ? "visible" : "hidden"));
            if (o is DisplayObjectContainer c)
                for (int i = 0; i < c.numChildren; i++) Dump(c.getChildAt(i), depth + 1, output);
        }

        static string Describe(GameObject go)
        {
            Transform t = go.transform;
            string text = string.Format(CultureInfo.InvariantCulture, "{0} {1} [{2}] pos {3} rot {4}", go.name,
                go.activeInHierarchy ? "active" : "inactive",
                string.Join(", ", go.GetComponents<Component>().Select(c => c.GetType().Name)), t.position, t.eulerAngles);
            Mesh mesh = go.GetComponent<MeshFilter>()?.sharedMesh;
            // This counts six triangle indices per quad, as refreshMesh writes them. Only drawn
            // quads are counted, not spare allocated ones.
            if (mesh != null) text += " quads " + mesh.triangles.Length / 6;
            return text;
        }
    }
}
