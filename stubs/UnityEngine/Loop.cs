// Stand-in for the Unity player loop and its services: frame messages, coroutines, Invoke,
// Destroy, scenes from registered builders, Resources, Time, Input, Application, Debug, PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime : YieldInstruction { internal float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public class WaitForFixedUpdate : YieldInstruction { }
    public class AsyncOperation : YieldInstruction { public virtual bool isDone { get; internal set; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int yieldFrame;
        internal bool stopped, done;
    }

    /// <summary>The frame loop: runs the Unity messages in their order, in real time or by a given step.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> World = new List<GameObject>();
        /// <summary>While true, new GameObjects are assets (prefabs) that live outside any scene.</summary>
        public static bool BuildingAsset;
        public static bool QuitRequested { get; internal set; }
        public static int Frame { get; private set; }
        static int deferDepth;
        internal static bool Deferring => deferDepth > 0;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<string> reported = new HashSet<string>();
        static float fixedAccumulator;

        sealed class DeferScope : IDisposable { public void Dispose() => deferDepth--; }
        internal static IDisposable Defer() { deferDepth++; return new DeferScope(); }

        internal static void Register(GameObject go) { go.inWorld = true; World.Add(go); }

        /// <summary>Drops every object, scene and timer: a fresh player, for tests.</summary>
        public static void Reset()
        {
            foreach (GameObject go in World.ToArray()) DestroyNow(go);
            World.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); reported.Clear();
            QuitRequested = false; fixedAccumulator = 0; deferDepth = 0;
            Time.Reset(); SceneManager.ResetState(); Input.Clear(); GUI.Clear();
        }

        internal static void Activate(GameObject go)
        {
            if (Deferring || !go.inWorld || !go.activeInHierarchy) return;
            foreach (Transform t in go.transform.SelfAndDescendants())
                if (t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.components.ToArray()) Wake(c);
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || !mb || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.enabled && !mb.onEnableCalled && mb && mb.gameObject.activeInHierarchy) { mb.onEnableCalled = true; Send(mb, "OnEnable"); }
        }

        internal static void Deactivate(GameObject go)
        {
            if (Deferring) return;
            foreach (Transform t in go.transform.SelfAndDescendants())
                foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    mb.StopAllCoroutines();
                    if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                }
        }

        internal static void SetEnabled(MonoBehaviour mb, bool value)
        {
            if (value) Wake(mb);
            else if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (found != null) break;
            }
            return messageCache[(type, name)] = found;
        }

        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMessage(mb.GetType(), message);
            if (m == null) return;
            try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Report(mb.GetType().Name + "." + message, e.InnerException); }
        }

        static void Report(string where, Exception e)
        {
            // Each distinct combination of place, exception type and message is logged only once
            // until Reset. Unity logs an exception again every time it is thrown.
            string key = where + ":" + e.GetType().Name + ":" + e.Message;
            if (reported.Add(key)) Debug.LogError(e.GetType().Name + ": " + e.Message + " (in " + where + ")\n" + e.StackTrace);
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (GameObject go in World.ToArray())
                if (go.activeInHierarchy)
                    foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                        if (mb && mb.enabled && mb.awoken && mb.gameObject.activeInHierarchy) yield return mb;
        }

        static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, message);
        }

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Step(float deltaTime)
        {
            Frame++;
            Input.BeginFrame();
            Time.Advance(deltaTime);
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.started && mb) { mb.started = true; Send(mb, "Start"); }
            fixedAccumulator += deltaTime * Time.timeScale;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                ResumeCoroutines(true);
            }
            SendAll("Update");
            ResumeCoroutines(false);
            RunInvokes();
            SendAll("LateUpdate");
            GUI.BeginPass();
            SendAll("OnGUI");
            GUI.EndPass();
            EndOfFrame();
        }

        /// <summary>Runs frames in real time (about 60 a second) until Application.Quit or the callback says stop.</summary>
        public static void Run(Func<bool> afterFrame)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                Step((float)Math.Min(now - last, 0.1));
                last = now;
                if (afterFrame != null && !afterFrame()) break;
                int sleep = (int)(16 - (clock.Elapsed.TotalSeconds - now) * 1000);
                if (sleep > 0) System.Threading.Thread.Sleep(sleep);
            }
        }

        static void EndOfFrame()
        {
            foreach (var entry in destroyQueue.Where(d => d.due <= Time.time).ToList())
            {
                destroyQueue.Remove(entry);
                DestroyNow(entry.obj);
            }
            SceneManager.ProcessPendingLoad();
        }

        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (Transform t in go.transform.SelfAndDescendants().Reverse().ToList())
                {
                    foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>())
                        if (mb.awoken) Send(mb, "OnDestroy");
                    foreach (Component c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                    World.Remove(t.gameObject);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            owner.coroutines.Add(c);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.stopped)
            {
                if (c.stack.Count == 0) { Finish(c); return; }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(c.owner.GetType().Name + " coroutine", e); Finish(c); return; }
                if (!moved) { c.stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitFor = current;
                c.yieldFrame = Frame;
                if (current is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
                if (current is WaitForSecondsRealtime wr) c.resumeAt = Time.realtimeSinceStartup + wr.seconds;
                return;
            }
        }

        static void Finish(Coroutine c) { c.done = true; c.owner.coroutines.Remove(c); coroutines.Remove(c); }

        static void ResumeCoroutines(bool fixedStep)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.stopped || c.done) { coroutines.Remove(c); continue; }
                if (!c.owner) { c.stopped = true; coroutines.Remove(c); continue; }
                if (fixedStep != c.waitFor is WaitForFixedUpdate) continue;
                bool ready;
                switch (c.waitFor)
                {
                    case WaitForSeconds _: ready = Time.time >= c.resumeAt; break;
                    case WaitForSecondsRealtime _: ready = Time.realtimeSinceStartup >= c.resumeAt; break;
                    case Coroutine other: ready = other.done || other.stopped; break;
                    case AsyncOperation op: ready = op.isDone; break;
                    case WaitForFixedUpdate _: ready = true; break;
                    default: ready = Frame > c.yieldFrame; break;
                }
                if (ready) Advance(c);
            }
        }

        internal static void ScheduleInvoke(MonoBehaviour mb, string method, float time) => invokes.Add((mb, method, Time.time + time));

        static void RunInvokes()
        {
            foreach (var entry in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(entry);
                if (entry.mb) Send(entry.mb, entry.method);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => EngineLoop.Frame;
        internal static void Advance(float dt)
        {
            // realtimeSinceStartup grows by the step handed to Step rather than by wall-clock
            // time, so a test that steps 1 second per frame sees 1 real second pass. In Unity this
            // value reads the real clock.
            unscaledDeltaTime = dt; deltaTime = dt * timeScale;
            time += deltaTime; unscaledTime += dt; realtimeSinceStartup += dt;
        }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0; timeScale = 1; }
    }

    /// <summary>Assets the start registers under their Resources paths.</summary>
    public static class Resources
    {
        static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();
        public static void Register(string path, Object asset) { asset.name = Path.GetFileName(path); assets.Add((path, asset)); }
        public static Object Load(string path) => assets.FirstOrDefault(a => a.path == path).asset;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object[] LoadAll(string path) => assets.Where(a => a.path.StartsWith(path + "/")).Select(a => a.asset).ToArray();
    }

    public static class Application
    {
        static string dataPath;
        public static bool isBatchMode => Environment.GetCommandLineArgs().Any(a => string.Equals(a, "-batchmode", StringComparison.OrdinalIgnoreCase));
        public static bool runInBackground { get; set; }
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static bool isPlaying => true;
        /// <summary>
        /// Unity's Application.Quit writes no log line, but this stub logs one. It then only sets
        /// QuitRequested, which Run checks before the next frame.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); EngineLoop.QuitRequested = true; }
        public static string persistentDataPath
        {
            // This defaults to a GameData folder under the local application data folder, created
            // on demand, and it can be set. In Unity this property is read-only, and its path
            // comes from the company and product names.
            get => dataPath ?? (dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GameData"));
            set => dataPath = value;
        }
        public static event Action<string, string, LogType> logMessageReceived;
        /// <summary>
        /// The stack trace argument is always an empty string here, while Unity passes the trace.
        /// </summary>
        internal static void Log(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Whether log lines are also written to the console.</summary>
        public static bool echo = true;
        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            if (echo) Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.Log(text, type);
        }
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception e) => Write(e, LogType.Exception);
    }

    /// <summary>Keys and buttons are pressed from outside (console or test) for one frame.</summary>
    public static class Input
    {
        static HashSet<string> pending = new HashSet<string>(), held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        /// <summary>
        /// A press lasts one frame: BeginFrame moves pending names into held and down, so GetKey is
        /// true for that frame only and GetButtonUp reports the name on the frame after. In Unity a
        /// key stays held until it is released.
        /// </summary>
        public static void Press(string keyOrButton) => pending.Add(keyOrButton.ToLowerInvariant());
        internal static void Clear() { pending.Clear(); held.Clear(); down.Clear(); up.Clear(); }
        internal static void BeginFrame()
        {
            up = new HashSet<string>(held.Except(pending));
            held = new HashSet<string>(pending);
            down = new HashSet<string>(pending);
            pending.Clear();
        }
        static string K(KeyCode k) => k.ToString().ToLowerInvariant();
        public static bool GetKeyDown(KeyCode k) => down.Contains(K(k));
        public static bool GetKey(KeyCode k) => held.Contains(K(k));
        public static bool GetButtonDown(string b) => down.Contains(b.ToLowerInvariant());
        public static bool GetButton(string b) => held.Contains(b.ToLowerInvariant());
        public static bool GetButtonUp(string b) => up.Contains(b.ToLowerInvariant());
        public static bool GetMouseButtonDown(int b) => down.Contains("mouse" + b);
        public static float GetAxis(string axis)
        {
            switch (axis)
            {
                // This returns only -1, 0 or 1 from the W, A, S and D keys, with no smoothing, and
                // any other axis name gives 0. Unity's GetAxis eases toward the value using the
                // input manager's settings.
                case "Horizontal": return (held.Contains("d") ? 1 : 0) - (held.Contains("a") ? 1 : 0);
                case "Vertical": return (held.Contains("w") ? 1 : 0) - (held.Contains("s") ? 1 : 0);
                default: return 0f;
            }
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// These are settable and default to 1280 by 720. In Unity, Screen.width and Screen.height
        /// are read-only and report the real window size.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    /// <summary>Preferences kept as key=value lines in a plain text file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static Dictionary<string, string> Read()
        {
            var d = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) d[line.Substring(0, i)] = line.Substring(i + 1);
                }
            return d;
        }
        /// <summary>
        /// Each Set rereads and rewrites the whole file at once, so values reach disk without any
        /// Save call, and this stub has no Save. Unity writes them to disk on PlayerPrefs.Save or
        /// on quit.
        /// </summary>
        static void Set(string key, string value)
        {
            var d = Read();
            d[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, d.Select(p => p.Key + "=" + p.Value));
        }
        public static void SetFloat(string key, float value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key, string def = "") => Read().TryGetValue(key, out string v) ? v : def;
        public static float GetFloat(string key, float def = 0f) => float.TryParse(GetString(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : def;
        public static int GetInt(string key, int def = 0) => int.TryParse(GetString(key), out int i) ? i : def;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int index;
        internal int loadId;
        public string name => index >= 0 && index < SceneManager.buildList.Count ? SceneManager.buildList[index].name : "";
        public int buildIndex => index;
        public bool isLoaded => loadId != 0;
    }

    public enum LoadSceneMode { Single, Additive }

    /// <summary>Scenes are made by builders the start registers, in build order.</summary>
    public static class SceneManager
    {
        internal static readonly List<(string name, Action build)> buildList = new List<(string, Action)>();
        static Scene active = new Scene { index = -1 };
        static int pending = -1, loads;
        static AsyncOperation pendingOp;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Adds a scene to the build list; the builder creates its objects.</summary>
        public static void AddToBuild(string name, Action build) => buildList.Add((name, build));
        internal static void ResetState() { active = new Scene { index = -1 }; pending = -1; pendingOp = null; }

        public static int sceneCountInBuildSettings => buildList.Count;
        public static int sceneCount => active.isLoaded ? 1 : 0;
        public static Scene GetActiveScene() => active;
        /// <summary>
        /// This ignores the index and returns the active scene. Unity throws for an index outside
        /// the loaded scenes.
        /// </summary>
        public static Scene GetSceneAt(int i) => active;

        public static void LoadScene(int index) { LoadSceneAsync(index); }
        public static void LoadScene(string name) { LoadSceneAsync(name); }
        public static AsyncOperation LoadSceneAsync(string name)
        {
            int index = buildList.FindIndex(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase) || s.name == Path.GetFileNameWithoutExtension(name));
            if (index < 0) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings."); return new AsyncOperation { isDone = true }; }
            return LoadSceneAsync(index);
        }
        public static AsyncOperation LoadSceneAsync(int index)
        {
            // The index is not range-checked here, so a bad index only fails when
            // ProcessPendingLoad reads buildList at the end of the frame. Unity logs an error at
            // the call itself.
            pending = index;
            pendingOp = new AsyncOperation();
            return pendingOp;
        }

        internal static void ProcessPendingLoad()
        {
            if (pending < 0) return;
            int index = pending; AsyncOperation op = pendingOp;
            pending = -1; pendingOp = null;
            foreach (GameObject go in EngineLoop.World.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
                EngineLoop.DestroyNow(go);
            active = new Scene { index = index, loadId = ++loads };
            var before = new HashSet<GameObject>(EngineLoop.World);
            using (EngineLoop.Defer()) buildList[index].build();
            foreach (GameObject go in EngineLoop.World.Where(g => !before.Contains(g) && g.transform.parent == null).ToList())
                EngineLoop.Activate(go);
            op.isDone = true;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
