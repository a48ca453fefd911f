// Stand-in for the Unity engine (4.x API): the frame loop, scene loading, coroutines, instantiation,
// time, input, application, player prefs and the static settings. The host drives Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Collider> colliders = new List<Collider>();
        static List<Routine> routines = new List<Routine>();
        static List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static string pendingLevel;
        static bool holdAwake;
        static int frame;
        static float time;

        /// <summary>While set, new objects are prefabs: never awake, updated, found, hit or unloaded.</summary>
        public static bool makingAssets;
        public static bool quit;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Live components of the current scene, in creation order.</summary>
        public static IEnumerable<T> All<T>() where T : Component
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed)
                    foreach (Component c in go.components.ToArray())
                        if (c is T t && !c.destroyed) yield return t;
        }

        internal static void Register(GameObject go)
        {
            if (makingAssets) go.asset = true;
            else objects.Add(go);
        }

        internal static void Added(Component c)
        {
            if (c.gameObject.asset) return;
            if (c is Collider col) colliders.Add(col);
            if (c is MonoBehaviour b)
            {
                behaviours.Add(b);
                if (!holdAwake && c.gameObject.activeInHierarchy) Awake(b);
            }
        }

        static void Awake(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            Call(b, "Awake");
        }

        static void AwakeOwn(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b) Awake(b);
        }

        internal static void AwakeTree(GameObject go)
        {
            if (holdAwake || go.asset || !go.activeInHierarchy) return;
            AwakeOwn(go);
            foreach (Transform child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        static void Call(Component target, string method, params object[] args)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo m))
                methods[(type, method)] = m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && !b.dying && !b.gameObject.dying && b.awoken && b.enabled && b.gameObject.activeInHierarchy;

        /// <summary>One frame: triggers, Start, Update, coroutines, LateUpdate, destroys, a level load, input cleared.</summary>
        public static void Step(float deltaTime)
        {
            frame++;
            time += deltaTime;
            Time.deltaTime = deltaTime;
            Time.timeSinceLevelLoad += deltaTime;
            MonoBehaviour[] now = behaviours.ToArray();
            Triggers();
            foreach (MonoBehaviour b in now)
                if (Live(b) && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in now)
                if (Live(b) && b.started) Call(b, "Update");
            foreach (Routine r in routines.ToArray())
                if (r.owner.destroyed || r.owner.gameObject.destroyed) routines.Remove(r);
                else if (frame > r.frame && time >= r.until && !Advance(r)) routines.Remove(r);
            foreach (MonoBehaviour b in now)
                if (Live(b) && b.started) Call(b, "LateUpdate");
            Destroys();
            if (pendingLevel != null) Load();
            Input.EndFrame();
        }

        class Routine { public MonoBehaviour owner; public IEnumerator it; public int frame; public float until; }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator it)
        {
            var r = new Routine { owner = owner, it = it };
            if (Advance(r)) routines.Add(r);
            return new Coroutine();
        }

        static bool Advance(Routine r)
        {
            try
            {
                if (!r.it.MoveNext()) return false;
            }
            catch (Exception e) { Console.Error.WriteLine(e); return false; }
            r.frame = frame;
            // Only WaitForSeconds delays a coroutine in this stub; every other yielded value,
            // including the Coroutine from a nested StartCoroutine, resumes it on the next frame,
            // whereas Unity waits for a nested coroutine to finish.
            r.until = r.it.Current is WaitForSeconds w ? time + w.seconds - 1e-4f : 0f;
            return true;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            if (t <= 0f) obj.dying = true;
            doomed.Add(new KeyValuePair<Object, float>(obj, time + t - 1e-4f));
        }

        static void Destroys()
        {
            List<KeyValuePair<Object, float>> due = doomed.FindAll(d => d.Value <= time);
            doomed.RemoveAll(d => d.Value <= time);
            foreach (var d in due) DestroyNow(d.Key);
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            obj.destroyed = true;
            if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                return;
            }
            var go = (GameObject)obj;
            foreach (Component part in go.components) part.destroyed = true;
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            go.transform.parent?.children.Remove(go.transform);
        }

        internal static void Keep(Object obj)
        {
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            go.kept = true;
        }

        static bool Kept(GameObject go) => go.kept || (go.transform.parent != null && Kept(go.transform.parent.gameObject));

        internal static void LoadLevel(string name)
        {
            pendingLevel = name;
            Application.isLoadingLevel = true;
        }

        static void Load()
        {
            string name = pendingLevel;
            pendingLevel = null;
            foreach (GameObject go in objects.ToArray())
                if (!Kept(go)) DestroyNow(go);
            Destroys();
            Application.loadedLevelName = name;
            int first = objects.Count;
            holdAwake = true;
            try { scenes[name](); }
            finally { holdAwake = false; }
            GameObject[] made = objects.GetRange(first, objects.Count - first).ToArray();
            foreach (GameObject go in made)
                if (go.activeInHierarchy) AwakeOwn(go);
            Destroys();
            Time.timeSinceLevelLoad = 0f;
            Application.isLoadingLevel = false;
        }

        /// <summary>Copies a hierarchy the way Unity's Instantiate does.</summary>
        internal static GameObject Clone(GameObject original, Vector3? position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            bool making = makingAssets, held = holdAwake;
            makingAssets = false;
            holdAwake = true;
            GameObject copy = CopyTree(original, null, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position ?? original.transform.position;
            copy.transform.rotation = position.HasValue ? rotation : original.transform.rotation;
            makingAssets = making;
            holdAwake = held;
            AwakeTree(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject from, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(from.name) { tag = from.tag, layer = from.layer, isStatic = from.isStatic, active = from.active };
            map[from] = go;
            map[from.transform] = go.transform;
            go.transform.parent = parent;
            go.transform.localPosition = from.transform.localPosition;
            go.transform.localRotation = from.transform.localRotation;
            foreach (Component c in from.components)
                if (!(c is Transform)) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (Transform child in from.transform.children) CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Component from, Object to, Dictionary<Object, Object> map)
        {
            // Only public fields are copied; Unity's Instantiate also copies private fields marked
            // SerializeField.
            foreach (FieldInfo f in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object v = f.GetValue(from);
                if (v == null || v is string || v is ValueType) f.SetValue(to, v);
                else if (v is Object o) f.SetValue(to, map.TryGetValue(o, out Object m) ? m : o);
                else if (v is Array a)
                {
                    Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) n.SetValue(Mapped(a.GetValue(i), map), i);
                    f.SetValue(to, n);
                }
                else if (v is IList list)
                {
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list) n.Add(Mapped(item, map));
                    f.SetValue(to, n);
                }
                else if (v is AnimationCurve curve) f.SetValue(to, new AnimationCurve(curve.keys));
            }
        }

        static object Mapped(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out Object m) ? m : v;

        /// <summary>
        /// Only trigger colliders paired with CharacterControllers are tested, by box overlap, and
        /// OnTriggerExit is never called; Unity also reports triggers touched by rigidbodies and
        /// calls OnTriggerExit when contact ends.
        /// </summary>
        static void Triggers()
        {
            var now = new HashSet<(Collider, Collider)>();
            List<Collider> live = colliders.FindAll(c => !c.destroyed && c.gameObject.activeInHierarchy);
            List<Collider> controllers = live.FindAll(c => c is CharacterController);
            foreach (Collider t in live)
            {
                if (!t.isTrigger || !t.Box(out Vector3 tMin, out Vector3 tMax)) continue;
                foreach (Collider c in controllers)
                {
                    if (!c.Box(out Vector3 cMin, out Vector3 cMax)) continue;
                    if (tMin.x > cMax.x || cMin.x > tMax.x || tMin.y > cMax.y || cMin.y > tMax.y || tMin.z > cMax.z || cMin.z > tMax.z) continue;
                    now.Add((t, c));
                    bool enter = !touching.Contains((t, c));
                    foreach (var (self, other) in new[] { (t, c), (c, t) })
                        foreach (Component b in self.gameObject.components.ToArray())
                            if (b is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                            {
                                if (enter) Call(mb, "OnTriggerEnter", other);
                                Call(mb, "OnTriggerStay", other);
                            }
                }
            }
            touching = now;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeSinceLevelLoad;
    }

    public enum KeyCode { A, D, E, N, O, Q, Y, Space, Tab }

    public static class Input
    {
        static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static HashSet<int> buttons = new HashSet<int>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttons.Contains(button);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static void ResetInputAxes()
        {
            keys.Clear();
            buttons.Clear();
            axes.Clear();
        }

        // Host surface: a key or button is down for the next frame only; an axis holds until set again.
        public static void Press(KeyCode key) => keys.Add(key);
        public static void PressMouse(int button) => buttons.Add(button);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame()
        {
            keys.Clear();
            buttons.Clear();
        }
    }

    public static class Application
    {
        public static string persistentDataPath = "";
        public static bool isLoadingLevel;
        public static string loadedLevelName = "";
        public static void LoadLevel(string name) => Engine.LoadLevel(name);
        /// <summary>
        /// Sets a flag that stops the host's frames and its command loop; in Unity this closes the
        /// player.
        /// </summary>
        public static void Quit() => Engine.quit = true;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints = new Dictionary<string, int>();
        /// <summary>
        /// Only ints are supported, and they are kept in memory for the life of the process; Unity
        /// also stores floats and strings, and writes prefs to disk.
        /// </summary>
        public static int GetInt(string key) => ints.TryGetValue(key, out int v) ? v : 0;
        public static void SetInt(string key, int value) => ints[key] = value;
        public static void DeleteAll() => ints.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        /// <summary>
        /// Draws nothing; in Unity this draws the line in the editor's Scene view, as Gizmos draws
        /// there too.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class QualitySettings
    {
        static int level = 3;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static float fogStartDistance;
        public static float fogEndDistance = 300f;
    }
}
