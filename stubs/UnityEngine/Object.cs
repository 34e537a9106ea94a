// Stand-in for the engine's object model (UnityEngine): objects, game objects, components and
// transforms, with the members that the game's scripts call. Not the engine: Engine.cs runs it.
// A child's world position is its parent's plus its local position; rotation and scale are its own.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int sNextId;

        private int mId = ++sNextId;
        private string mName = string.Empty;
        // Destroy marks an object; at the end of the frame it is gone and compares equal to null.
        internal bool mDestroying;
        internal bool mDestroyed;

        public virtual string name { get { return mName; } set { mName = value; } }

        public int GetInstanceID() { return mId; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.mDestroyed;
            bool bNull = (object)b == null || b.mDestroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override bool Equals(object o) { return ReferenceEquals(this, o); }

        public override int GetHashCode() { return mId; }

        public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, Quaternion.identity); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Instantiate(original, position, rotation);
        }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }

        /// <summary>The first component of the type on an active object of the level.</summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Engine.Objects)
                foreach (Component c in go.mComponents)
                    if (type.IsInstanceOfType(c) && !c.mDestroying)
                        return c;
            return null;
        }

        internal virtual Object Copy()
        {
            Object o = (Object)MemberwiseClone();
            o.mId = ++sNextId;
            return o;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActive = true;
        internal bool mPrefab;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.mGameObject = this;
            mComponents.Add(t);
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)mComponents[0]; } }
        public GameObject gameObject { get { return this; } }

        /// <summary>Each object has its own flag: a child of an inactive object stays as it is.</summary>
        public bool active
        {
            get { return mActive; }
            set
            {
                if (value == mActive)
                    return;
                mActive = value;
                if (value)
                    Engine.Activated(new GameObject[] { this });
            }
        }

        public void SetActiveRecursively(bool state)
        {
            List<GameObject> changed = new List<GameObject>();
            foreach (GameObject go in transform.Tree())
            {
                if (go.mActive != state)
                {
                    go.mActive = state;
                    changed.Add(go);
                }
            }
            if (state)
                Engine.Activated(changed);
        }

        /// <summary>
        /// Compares the whole name only; Unity also accepts a path such as parent/child, which this
        /// stub matches only if an object's name holds that text.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.Objects)
                if (go.name == name)
                    return go;
            return null;
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents)
                if (type.IsInstanceOfType(c) && !c.mDestroyed)
                    return c;
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.mGameObject = this;
            mComponents.Add(c);
            Engine.Added(c);
            return c;
        }

        /// <summary>Calls the method of that name, public or not, on every script of this object.</summary>
        public void SendMessage(string methodName) { Send(methodName, null, false); }

        public void SendMessage(string methodName, object value) { Send(methodName, value, true); }

        private void Send(string methodName, object value, bool hasValue)
        {
            bool received = false;
            foreach (Component c in mComponents.ToArray())
                received |= c is MonoBehaviour && Engine.Call(c, methodName, value, hasValue);
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }
        public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject.transform; } }

        public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }

        public T GetComponent<T>() where T : Component { return mGameObject.GetComponent<T>(); }

        public T GetComponentInChildren<T>() where T : Component
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>This object's and its descendants' components of the type, on active objects only.</summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject go in transform.Tree())
                if (go.mActive)
                    foreach (Component c in go.mComponents)
                        if (c is T && !c.mDestroyed)
                            found.Add((T)c);
            return found.ToArray();
        }

        public AudioSource audio { get { return mGameObject.audio; } }
        public GUIText guiText { get { return mGameObject.guiText; } }
        public GUITexture guiTexture { get { return mGameObject.guiTexture; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub: setting it does not call OnEnable or OnDisable as Unity
        /// does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken;
        internal bool mStarted;
        internal List<IEnumerator> mCoroutines = new List<IEnumerator>();

        /// <summary>Runs the routine up to its first yield now, and one step a frame after that.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Returns nothing, while Unity returns a Coroutine that can be yielded on or stopped.
            if (routine.MoveNext())
                mCoroutines.Add(routine);
        }

        internal override Object Copy()
        {
            MonoBehaviour b = (MonoBehaviour)base.Copy();
            b.mAwoken = b.mStarted = false;
            b.mCoroutines = new List<IEnumerator>();
            return b;
        }
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        private Transform mParent;
        private readonly List<Transform> mChildren = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; }
        public Vector3 localScale { get; set; }

        public Transform()
        {
            rotation = Quaternion.identity;
            localScale = Vector3.one;
        }

        public Vector3 position
        {
            get { return mParent != null ? mParent.position + localPosition : localPosition; }
            set { localPosition = mParent != null ? value - mParent.position : value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        /// <summary>Setting the parent keeps the world position.</summary>
        public Transform parent
        {
            get { return mParent; }
            set
            {
                Vector3 world = position;
                SetParent(value);
                position = world;
            }
        }

        /// <summary>Moves this transform under another, keeping the local position.</summary>
        internal void SetParent(Transform value)
        {
            if ((object)mParent != null)
                mParent.mChildren.Remove(this);
            mParent = value;
            if ((object)value != null)
                value.mChildren.Add(this);
        }

        public int childCount { get { return mChildren.Count; } }

        public Transform GetChild(int index) { return mChildren[index]; }

        /// <summary>
        /// Matches a direct child's name only, while Unity also accepts a path here.
        /// </summary>
        public Transform FindChild(string name)
        {
            foreach (Transform child in mChildren)
                if (child.name == name)
                    return child;
            return null;
        }

        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

        /// <summary>This object and all below it, parents first.</summary>
        internal IEnumerable<GameObject> Tree()
        {
            yield return gameObject;
            foreach (Transform child in mChildren.ToArray())
                foreach (GameObject go in child.Tree())
                    yield return go;
        }

        public void Translate(float x, float y, float z) { Translate(x, y, z, Space.Self); }

        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Vector3 v = new Vector3(x, y, z);
            position += relativeTo == Space.World ? v : rotation * v;
        }
    }
}
