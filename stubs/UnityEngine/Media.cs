// Stand-in for Unity's audio, rendering and immediate-mode GUI types. Sound is printed as "[sound] CLIP";
// nothing is drawn. Written for this project.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Placeholder clips are silent: length 0.</summary>
        public float length { get { return 0; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        bool playing;
        public bool isPlaying { get { return playing && clip != null && (loop || clip.length > 0); } }
        public void Play()
        {
            playing = true;
            if (clip != null) Engine.Write("[sound] " + clip.name);
        }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }
        public void PlayOneShot(AudioClip c) { if (c != null) Engine.Write("[sound] " + c.name); }
    }

    public class Texture : Object { public int width, height; }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Material() { }
        public Material(Material source) { name = source.name; foreach (var kv in source.textures) textures[kv.Key] = kv.Value; }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Texture GetTexture(string property) { textures.TryGetValue(property, out Texture t); return t; }
        public void SetTexture(string property, Texture t) { textures[property] = t; }
    }

    public class Renderer : Component
    {
        Material shared;
        bool ownCopy;
        public bool enabled = true;
        public Material sharedMaterial { get { return shared; } set { shared = value; ownCopy = false; } }
        /// <summary>As in Unity, the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (shared != null && !ownCopy) { shared = new Material(shared) { name = shared.name + " (Instance)" }; ownCopy = true; }
                return shared;
            }
            set { shared = value; ownCopy = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        Mesh current;
        public Mesh sharedMesh { get { return current; } set { current = value; } }
        public Mesh mesh { get { return current ?? (current = new Mesh()); } set { current = value; } }
    }

    public class Camera : Behaviour
    {
    }

    /// <summary>The immediate-mode GUI: it records what OnGUI draws; the host clicks a button by its text.</summary>
    public static class GUILayout
    {
        static readonly List<string> rows = new List<string>();
        static StringBuilder row;
        static List<string> lastFrame = new List<string>();
        /// <summary>Text of the button to report as clicked during the next OnGUI.</summary>
        public static string pendingClick;
        static string clicking;

        /// <summary>The rows that the last OnGUI drew: labels as text, buttons as [text].</summary>
        public static IReadOnlyList<string> Drawn { get { return lastFrame; } }

        internal static void BeginFrame() { rows.Clear(); row = null; clicking = pendingClick; pendingClick = null; }
        internal static void EndFrame() { lastFrame = new List<string>(rows); }

        static void Add(string item)
        {
            if (row != null) row.Append(row.Length > 0 ? " | " : "").Append(item);
            else rows.Add(item);
        }
        public static void BeginHorizontal(params GUILayoutOption[] options) { row = new StringBuilder(); }
        public static void EndHorizontal() { if (row != null) rows.Add(row.ToString()); row = null; }
        public static void Label(string text, params GUILayoutOption[] options) { Add(text); }
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Add("[" + text + "]");
            return clicking == text;
        }
    }

    public class GUILayoutOption { }
}
