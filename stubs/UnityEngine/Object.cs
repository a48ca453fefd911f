// Stand-in for the Unity engine (4.x API): objects, game objects, components and transforms.
// Plain state kept and handed back; the frame loop that drives it is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // == follows Unity: a destroyed object equals null
    public class Object
    {
        public string name;
        internal bool destroyed, dying;

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Only GameObjects can be cloned here, and anything else fails the cast with
        /// InvalidCastException; Unity's Instantiate also copies a component or any other object.
        /// </summary>
        public static Object Instantiate(Object original) => Engine.Clone((GameObject)original, null, Quaternion.identity);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone((GameObject)original, position, rotation);
        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object obj) => Engine.Keep(obj);
    }
#pragma warning restore CS0660, CS0661

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public bool isStatic;
        internal bool active = true, asset, kept;
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            Engine.Register(this);
            transform = AddComponent<Transform>();
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            if (value) Engine.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        /// <summary>Host surface: attaches a component made with its fields already set.</summary>
        public Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return null;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            if (!activeInHierarchy) return null;
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            var all = new List<T>();
            Collect(all, includeInactive);
            return all.ToArray();
        }

        void Collect<T>(List<T> all, bool includeInactive) where T : Component
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T t && !c.destroyed) all.Add(t);
            foreach (Transform child in transform.children) child.gameObject.Collect(all, includeInactive);
        }

        /// <summary>
        /// Matches the whole name only; Unity's Find also accepts a path such as "Parent/Child" to
        /// reach a nested object.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.objects)
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public Renderer renderer => GetComponent<Renderer>();
        public Light light => GetComponent<Light>();
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Renderer renderer => GetComponent<Renderer>();
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Coroutine { }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component
    {
        /// <summary>
        /// There is no localScale, so every object has scale one; Unity's Transform carries a scale
        /// into position and localToWorldMatrix.
        /// </summary>
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>Setting the parent keeps the world pose.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    /// <summary>
    /// The attribute stores nothing and AddComponent never reads it, so no required component is
    /// added; Unity adds the listed components when the script is attached.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
