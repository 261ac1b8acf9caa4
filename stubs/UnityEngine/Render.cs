// Stand-in for the Unity engine's rendering, animation, audio, IMGUI, UI, post-processing and
// navigation parts. Nothing is drawn or played; IMGUI writes the lines it draws to a text screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public class Light : Behaviour
    {
        public float range = 10f;
        public float intensity = 1f;
    }

    public class Texture : Object { public int width = 1, height = 1; }
    public class Texture2D : Texture { public Texture2D(int width, int height) { this.width = width; this.height = height; } }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Material() { }
        public Material(Material source) { CopyPropertiesFromMaterial(source); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetTexture(string property, Texture t) => textures[property] = t;
        public Texture GetTexture(string property) => textures.TryGetValue(property, out Texture t) ? t : null;
        public void CopyPropertiesFromMaterial(Material m)
        {
            textures.Clear();
            foreach (var p in m.textures) textures[p.Key] = p.Value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        bool instanced;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        /// <summary>Like the engine, the first read gives this renderer its own copies.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced) { sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray(); instanced = true; }
                return sharedMaterials;
            }
            set { sharedMaterials = value; instanced = true; }
        }
        public Material material { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true once Play is called in this stub, and there is no Stop; in Unity it
        /// turns false when a non-looping system finishes.
        /// </summary>
        public void Play() { isPlaying = true; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        /// <summary>
        /// The trigger stays set until it is overwritten here; in Unity, a transition that consumes
        /// a trigger resets it.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
    }

    public class AudioClip : Object { public float length; }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        public AudioClip lastPlayed { get; private set; }
        /// <summary>
        /// isPlaying never goes back to false here; in Unity it turns false when a non-looping clip
        /// reaches its end.
        /// </summary>
        public void Play() { isPlaying = true; lastPlayed = clip; }
        /// <summary>
        /// volumeScale is ignored here, while Unity scales the one-shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale) { lastPlayed = c; }
    }

    public class AudioListener : Behaviour { public static float volume = 1f; }

    public static class ScreenCapture
    {
        /// <summary>Writes a black PNG of the screen's size to the path.</summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            // The file is written at once here; Unity writes the capture only after the current
            // frame has rendered.
            int w = Screen.width * Math.Max(1, superSize), h = Screen.height * Math.Max(1, superSize);
            using (var file = File.Create(filename))
            {
                file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
                var header = new MemoryStream();
                WriteInt(header, w); WriteInt(header, h);
                header.Write(new byte[] { 8, 2, 0, 0, 0 });
                Chunk(file, "IHDR", header.ToArray());
                var data = new MemoryStream();
                using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
                    for (int y = 0; y < h; y++) z.Write(new byte[1 + w * 3]);
                Chunk(file, "IDAT", data.ToArray());
                Chunk(file, "IEND", new byte[0]);
            }
        }
        static void WriteInt(Stream s, int v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteInt(s, data.Length);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes); s.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeBytes.Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(s, (int)~crc);
        }
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; fontSize = other.fontSize; }
    }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle(), label = new GUIStyle(), window = new GUIStyle(), button = new GUIStyle();
    }

    public class GUILayoutOption { }

    /// <summary>Immediate-mode GUI: each OnGUI pass writes its text lines to ScreenText; Click queues a button press.</summary>
    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        static List<string> lines = new List<string>();
        static List<string> row;
        static int rowDepth;
        static string queuedClick;
        public static string ScreenText { get; private set; } = "";
        public static void Click(string label) => queuedClick = label;
        internal static void Clear() { ScreenText = ""; queuedClick = null; }
        internal static void BeginPass() { lines = new List<string>(); rowDepth = 0; }
        internal static void EndPass() { ScreenText = string.Join("\n", lines); queuedClick = null; }
        internal static void BeginRow() { if (rowDepth++ == 0) row = new List<string>(); }
        internal static void EndRow() { if (--rowDepth == 0 && row.Count > 0) lines.Add(string.Join("  ", row)); }
        internal static void Emit(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (rowDepth > 0) row.Add(text); else lines.Add(text);
        }
        internal static bool Press(string label)
        {
            Emit("[" + label + "]");
            if (queuedClick != label) return false;
            queuedClick = null;
            return true;
        }
        /// <summary>
        /// Position and style are ignored, so only the text reaches ScreenText, whereas Unity draws
        /// it in the given rectangle.
        /// </summary>
        public static void Box(Rect position, string text, GUIStyle style = null) => Emit(text);
        public static void Label(Rect position, string text, GUIStyle style = null) => Emit(text);
        public static bool Button(Rect position, string text) => Press(text);
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style = null) { }
        public static void EndArea() { }
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Emit(text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Press(text);
        public static void BeginHorizontal(params GUILayoutOption[] options) => GUI.BeginRow();
        public static void BeginHorizontal(string style, params GUILayoutOption[] options) => GUI.BeginRow();
        public static void EndHorizontal() => GUI.EndRow();
        public static void FlexibleSpace() { }
        /// <summary>
        /// Returns the position unchanged, whereas Unity returns it updated by the user's
        /// scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// value is a plain field that is not clamped to minValue and maxValue, unlike Unity's Slider,
    /// which clamps it.
    /// </summary>
    public class Slider : MonoBehaviour { public float value; public float minValue; public float maxValue = 1f; }
    public class Toggle : MonoBehaviour { public bool isOn; }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class BoolParameter { public bool value; }
    public class PostProcessEffectSettings : ScriptableObject { public BoolParameter enabled = new BoolParameter { value = true }; }
    public class AmbientOcclusion : PostProcessEffectSettings { }
    public class MotionBlur : PostProcessEffectSettings { }
    public class ColorGrading : PostProcessEffectSettings { }
    public class Bloom : PostProcessEffectSettings { }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        public T AddSettings<T>() where T : PostProcessEffectSettings, new() { var s = new T(); settings.Add(s); return s; }
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
    }

    public class PostProcessVolume : MonoBehaviour { public PostProcessProfile profile; }
}

namespace UnityEngine.AI
{
    public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }
    public enum NavMeshObstacleShape { Capsule, Box }

    /// <summary>Bakes by gathering the live colliders on its layers; nothing is pathed.</summary>
    public class NavMeshSurface : MonoBehaviour
    {
        public NavMeshCollectGeometry useGeometry;
        public LayerMask layerMask = -1;
        public Collider[] bakedSources { get; private set; } = new Collider[0];
        public void BuildNavMesh()
        {
            // useGeometry is ignored here: colliders are gathered even when it is set to
            // RenderMeshes, which in Unity collects render meshes.
            bakedSources = Physics.Live().Where(c => !c.isTrigger && (layerMask.value & (1 << c.gameObject.layer)) != 0).ToArray();
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public bool carving;
        public bool carveOnlyStationary = true;
        public NavMeshObstacleShape shape;
        public Vector3 size = Vector3.one;
        public Vector3 center;
    }

    public class NavMeshAgent : Behaviour
    {
        public bool isStopped;
        public void ResetPath() { }
    }
}
