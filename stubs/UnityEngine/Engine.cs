// Stand-in for the engine's loop (UnityEngine): not the engine, but the part of it that a start
// needs to build a level, run frames and hand in input. It sends the engine's messages by name:
// Awake and OnEnable when the level loads, on Instantiate and on activation; Start before a
// script's first Update; then each frame physics, mouse messages, Update, coroutines and OnGUI.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> sObjects = new List<GameObject>();
        private static readonly List<Object> sDoomed = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
        private static Action sBuild;
        private static bool sLoading;
        private static GameObject sMouseTarget;
        private static GameObject sHovered;

        internal static string sLevelName;
        internal static string sPendingLevel;
        internal static bool sGuiClick;

        /// <summary>What GUILayout.Label drew in the last frame.</summary>
        public static readonly List<string> Labels = new List<string>();

        /// <summary>Builds a level with the given code, and again each time Application.LoadLevel asks.</summary>
        public static void LoadLevel(string name, Action build)
        {
            sLevelName = name;
            sBuild = build;
            Load();
        }

        private static void Load()
        {
            foreach (GameObject go in sObjects.ToArray())
                Kill(go);
            sDoomed.Clear();
            sMouseTarget = sHovered = null;
            sPendingLevel = null;
            sLoading = true;
            sBuild();
            sLoading = false;
            Activated(sObjects.ToArray());
        }

        /// <summary>Marks an object built with the level as a prefab: it and all below it stay out of the level.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.mPrefab = true;
            return go;
        }

        /// <summary>The active objects of the level.</summary>
        public static List<GameObject> Objects
        {
            get
            {
                List<GameObject> live = new List<GameObject>();
                foreach (GameObject go in sObjects)
                    if (go.mActive && InLevel(go))
                        live.Add(go);
                return live;
            }
        }

        /// <summary>Puts the mouse on an object (or on nothing, with null) from the next frame on.</summary>
        public static void MouseOn(GameObject target) { sMouseTarget = target; }

        /// <summary>The next GUILayout.Button drawn reports a click.</summary>
        public static void ClickGUIButton() { sGuiClick = true; }

        public static void Run(float seconds)
        {
            for (int frames = Mathf.RoundToInt(seconds / Time.deltaTime); frames > 0; frames--)
                Frame();
        }

        public static void Frame()
        {
            Time.time += Time.deltaTime;

            foreach (MonoBehaviour b in Scripts())
                if (!b.mStarted && b.mAwoken && Live(b))
                {
                    b.mStarted = true;
                    Call(b, "Start", null, false);
                }

            Physics();
            MouseMessages();

            foreach (MonoBehaviour b in Scripts())
                if (b.mStarted && Live(b))
                    Call(b, "Update", null, false);

            // Each live coroutine advances one step every frame, whatever it yielded; unlike
            // Unity, a wait object such as WaitForSeconds does not delay it.
            foreach (MonoBehaviour b in Scripts())
                foreach (System.Collections.IEnumerator routine in b.mCoroutines.ToArray())
                    if (Live(b) && !routine.MoveNext())
                        b.mCoroutines.Remove(routine);

            Labels.Clear();
            foreach (MonoBehaviour b in Scripts())
                if (b.mStarted && Live(b))
                    Call(b, "OnGUI", null, false);
            sGuiClick = false;

            foreach (GameObject go in Objects)
                foreach (Component c in go.mComponents)
                    if (c is AudioSource)
                        ((AudioSource)c).Advance(Time.deltaTime);

            Input.EndFrame();
            foreach (Object o in sDoomed.ToArray())
                Kill(o);
            sDoomed.Clear();
            if (sPendingLevel != null)
                Load();
        }

        private static void Physics()
        {
            Terrain ground = (Terrain)Object.FindObjectOfType(typeof(Terrain));
            foreach (GameObject go in Objects)
            {
                Rigidbody body = go.GetComponent<Rigidbody>();
                if (body == null || body.isKinematic)
                    continue;
                body.velocity += new Vector3(0, -9.81f, 0) * Time.deltaTime;
                go.transform.position += body.velocity * Time.deltaTime;
                go.transform.eulerAngles += body.angularVelocity * Mathf.Rad2Deg * Time.deltaTime;
                // OnCollisionEnter is sent on every frame the body stays at or below the terrain,
                // unlike Unity, which sends it once when contact begins.
                if (ground != null && go.transform.position.y <= ground.SampleHeight(go.transform.position))
                    Send(go, "OnCollisionEnter", new Collision());
            }
        }

        private static void MouseMessages()
        {
            GameObject target = sMouseTarget != null && sMouseTarget.mActive && InLevel(sMouseTarget) ? sMouseTarget : null;
            if (target != sHovered)
            {
                if (sHovered != null)
                    Send(sHovered, "OnMouseExit", null);
                sHovered = target;
                if (target != null)
                    Send(target, "OnMouseEnter", null);
            }
            if (target == null)
                return;
            if (Input.GetMouseButtonDown(0))
                Send(target, "OnMouseDown", null);
            Send(target, "OnMouseOver", null);
        }

        private static void Send(GameObject go, string method, object arg)
        {
            foreach (Component c in go.mComponents.ToArray())
                if (c is MonoBehaviour && Live((MonoBehaviour)c))
                    Call(c, method, arg, arg != null);
        }

        private static bool Live(MonoBehaviour b)
        {
            return b.enabled && !b.mDestroying && !b.mDestroyed && b.gameObject.mActive && InLevel(b.gameObject);
        }

        private static List<MonoBehaviour> Scripts()
        {
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (GameObject go in Objects)
                foreach (Component c in go.mComponents)
                    if (c is MonoBehaviour && Live((MonoBehaviour)c))
                        scripts.Add((MonoBehaviour)c);
            return scripts;
        }

        private static bool InLevel(GameObject go)
        {
            if (go.mDestroyed)
                return false;
            Transform t = go.transform;
            while ((object)t.parent != null)
                t = t.parent;
            return !t.gameObject.mPrefab;
        }

        /// <summary>Calls a method by name, public or not, with the argument where it takes one.</summary>
        internal static bool Call(Component target, string method, object arg, bool hasArg)
        {
            MethodInfo info = FindMethod(target.GetType(), method);
            if (info == null)
                return false;
            object[] args = info.GetParameters().Length == 0 ? null : new object[] { hasArg ? arg : null };
            try
            {
                info.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        private static MethodInfo FindMethod(Type type, string method)
        {
            string key = type.FullName + "." + method;
            MethodInfo info;
            if (sMethods.TryGetValue(key, out info))
                return info;
            for (Type t = type; info == null && t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.GetParameters().Length <= 1)
                        info = m;
            sMethods[key] = info;
            return info;
        }

        internal static void Register(GameObject go) { sObjects.Add(go); }

        /// <summary>Awake, once, then OnEnable, for the scripts of objects that became active in the level.</summary>
        internal static void Activated(IEnumerable<GameObject> objects)
        {
            if (sLoading)
                return;
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
                if (go.mActive && InLevel(go))
                    foreach (Component c in go.mComponents)
                        if (c is MonoBehaviour)
                            scripts.Add((MonoBehaviour)c);
            foreach (MonoBehaviour b in scripts)
                if (!b.mAwoken)
                {
                    b.mAwoken = true;
                    Call(b, "Awake", null, false);
                }
            foreach (MonoBehaviour b in scripts)
                if (b.enabled)
                    Call(b, "OnEnable", null, false);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour && !sLoading && c.gameObject.mActive && InLevel(c.gameObject))
            {
                MonoBehaviour b = (MonoBehaviour)c;
                b.mAwoken = true;
                Call(b, "Awake", null, false);
                Call(b, "OnEnable", null, false);
            }
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion rotation)
        {
            GameObject source = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (Object o in map.Values)
                if (o is Component && !(o is Transform))
                    Remap(o, map);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            Activated(new List<GameObject>(copy.transform.Tree()));
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.mActive = source.mActive;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.mComponents)
            {
                if (c is Transform || c.mDestroying)
                    continue;
                Component cc = (Component)c.Copy();
                cc.mGameObject = copy;
                copy.mComponents.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        /// <summary>Points a copied script's fields, arrays too, at the copies of what they pointed to.</summary>
        private static void Remap(Object copy, Dictionary<Object, Object> map)
        {
            for (Type t = copy.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(copy);
                    Object target;
                    if (value is Object && map.TryGetValue((Object)value, out target))
                        f.SetValue(copy, target);
                    else if (value is Array)
                    {
                        Array array = (Array)((Array)value).Clone();
                        for (int i = 0; i < array.Length; i++)
                            if (array.GetValue(i) is Object && map.TryGetValue((Object)array.GetValue(i), out target))
                                array.SetValue(target, i);
                        f.SetValue(copy, array);
                    }
                }
        }

        internal static void Destroy(Object obj)
        {
            if ((object)obj == null)
                return;
            obj.mDestroying = true;
            sDoomed.Add(obj);
        }

        private static void Kill(Object obj)
        {
            obj.mDestroying = obj.mDestroyed = true;
            if (obj is Component)
            {
                ((Component)obj).gameObject.mComponents.Remove((Component)obj);
                return;
            }
            GameObject go = (GameObject)obj;
            foreach (GameObject below in go.transform.Tree())
            {
                below.mDestroyed = true;
                foreach (Component c in below.mComponents)
                    c.mDestroyed = true;
                sObjects.Remove(below);
            }
            go.transform.SetParent(null);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>Fixed: every frame lasts a fiftieth of a second.</summary>
        public static float deltaTime { get { return 0.02f; } }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1024 × 768 screen, unlike Unity, which reports the real window size.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
    }

    public enum KeyCode { LeftArrow, RightArrow, UpArrow, DownArrow, PageUp, PageDown, LeftControl, RightControl }

    /// <summary>The input of the frame; the Set methods are the start's, to hand input in.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
        private static readonly bool[] sHeld = new bool[3];
        private static readonly bool[] sDown = new bool[3];
        private static readonly bool[] sUp = new bool[3];
        private static float sWheel;

        /// <summary>
        /// Always the screen centre, unlike Unity, which reports the real pointer; the object under
        /// the mouse is set separately through Engine.MouseOn.
        /// </summary>
        public static Vector3 mousePosition { get; } = new Vector3(Screen.width / 2, Screen.height / 2, 0);

        public static bool GetKey(KeyCode key) { return sKeys.Contains(key); }
        public static bool GetMouseButton(int button) { return sHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return sDown[button]; }
        public static bool GetMouseButtonUp(int button) { return sUp[button]; }
        /// <summary>
        /// Only "Mouse ScrollWheel" reads non-zero, and every other axis reads 0; in Unity, a
        /// configured axis such as "Horizontal" reports its input.
        /// </summary>
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? sWheel : 0; }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
                sKeys.Add(key);
            else
                sKeys.Remove(key);
        }

        public static void SetMouseButton(int button, bool held)
        {
            if (held != sHeld[button])
                (held ? sDown : sUp)[button] = true;
            sHeld[button] = held;
        }

        /// <summary>Turns the wheel for the next frame.</summary>
        public static void Scroll(float delta) { sWheel += delta; }

        internal static void EndFrame()
        {
            Array.Clear(sDown, 0, 3);
            Array.Clear(sUp, 0, 3);
            sWheel = 0;
        }
    }

    public static class Application
    {
        public static string loadedLevelName { get { return Engine.sLevelName; } }

        /// <summary>The level is built anew at the end of the frame.</summary>
        public static void LoadLevel(string name) { Engine.sPendingLevel = name; }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to the standard error stream, not to an editor console.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    public static class LayerMask
    {
        private static readonly List<string> sNames = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "" };

        /// <summary>The built-in layers, then each new name gets the next user layer.</summary>
        public static int NameToLayer(string layerName)
        {
            // An unknown name is added and given the next index, unlike Unity, where NameToLayer
            // returns -1 for a layer that is not defined.
            if (!sNames.Contains(layerName))
                sNames.Add(layerName);
            return sNames.IndexOf(layerName);
        }
    }

    public class ExecuteInEditMode : Attribute { }
}
