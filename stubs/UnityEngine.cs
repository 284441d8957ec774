// Stand-in for the Unity engine's core (UnityEngine): objects, the scene hierarchy and the frame
// loop. Not Unity: only what CWPlus and the stand-in game call, plus Engine, Input.Press/Release and
// Mouse delta, the host-side controls with which the example and the tests run frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        internal static readonly List<Object> All = new List<Object>();
        internal bool destroyed, persistent;

        public Object() { All.Add(this); }

        /// <summary>
        /// Each object keeps its own name here, so a component's name is not its GameObject's name
        /// as it is in Unity.
        /// </summary>
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // Unity's null check: a destroyed object equals null.
        private static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Returns just the name, where Unity adds the type in brackets.
        /// </summary>
        public override string ToString() => name;

        /// <summary>
        /// Only flags the object given. A component passed here therefore does not keep its
        /// GameObject through LoadScene, unlike Unity, which keeps the component's GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => target.persistent = true;

        public static T FindObjectOfType<T>() where T : Object =>
            All.OfType<T>().FirstOrDefault(o => !(o is Component c) || c.gameObject.activeInHierarchy);

        // Removed at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (!Dead(obj)) Engine.Doomed.Add(obj);
        }

        /// <summary>
        /// No OnDisable or OnDestroy message is sent to the destroyed behaviours here, unlike
        /// Unity.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (Dead(obj)) return;
            if (obj is GameObject g)
            {
                for (var i = g.transform.childCount - 1; i >= 0; i--) DestroyImmediate(g.transform.GetChild(i).gameObject);
                g.transform.parent?.children.Remove(g.transform);
                foreach (var c in g.comps) Kill(c);
            }
            else if (obj is Component c) c.gameObject.comps.Remove(c);
            Kill(obj);
        }

        private static void Kill(Object o)
        {
            o.destroyed = true;
            All.Remove(o);
        }

        // Clones the hierarchy with its components; references into the original point at the copy.
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace = false)
        {
            var map = new Dictionary<Object, Object>();
            // The copy of the root keeps the original's name, where Unity appends (Clone) to it.
            var copy = Copy(original, map);
            foreach (var o in map.Values)
                for (var t = o.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(o) is Object v && map.TryGetValue(v, out var n)) f.SetValue(o, n);
            var world = original.transform.position;
            copy.transform.SetParent(parent, false);
            if (instantiateInWorldSpace) copy.transform.position = world;
            return copy;
        }

        private static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)g.MemberwiseClone();
            All.Add(copy);
            map[g] = copy;
            copy.comps = new List<Component>();
            foreach (var c in g.comps)
            {
                var n = (Component)c.MemberwiseClone();
                All.Add(n);
                n.awake = false;
                copy.comps.Add(n);
                map[c] = n;
            }
            var tr = (Transform)map[g.transform];
            tr.children = new List<Transform>();
            foreach (var child in g.transform.children)
            {
                Copy(child.gameObject, map);
                tr.children.Add((Transform)map[child]);
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            comps.Add(transform);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType);
            c.gameObject = this;
            comps.Add(c);
            Engine.Wake(this);
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(comps.OfType<T>());
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        internal bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        private Transform _parent;
        internal List<Transform> children = new List<Transform>();
        protected Vector3 local;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public virtual Vector3 localPosition { get => local; set => local = value; }
        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Quaternion rotation => _parent == null ? localRotation : _parent.rotation * localRotation;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var world = position;
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.Wake(gameObject);
        }

        public Transform GetChild(int index) => children[index];

        // A path of child names separated by '/'.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) t = t?.children.FirstOrDefault(c => c.gameObject.name == part);
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var l = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent == null ? l : _parent.TransformPoint(l);
        }

        public Vector3 InverseTransformPoint(Vector3 p) =>
            InverseTransformVector(p - position);

        public Vector3 InverseTransformVector(Vector3 v)
        {
            var q = Quaternion.Inverse(localRotation) * (_parent == null ? v : _parent.InverseTransformVector(v));
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }
    }

    // The rect follows the anchors, sizeDelta and pivot within the parent's rect; a Canvas spans the
    // screen, its origin at the bottom-left corner, so canvas space is screen pixels.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100f, 100f), anchoredPosition;

        private Rect ParentRect =>
            parent != null && parent.GetComponent<Canvas>() != null ? new Rect(0f, 0f, Screen.width, Screen.height)
            : parent is RectTransform r ? r.rect : default;

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 Anchor => ParentRect.min + Vector2.Scale(anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot), ParentRect.size);

        public override Vector3 localPosition
        {
            get => new Vector3(Anchor.x + anchoredPosition.x, Anchor.y + anchoredPosition.y, local.z);
            set
            {
                anchoredPosition = new Vector2(value.x, value.y) - Anchor;
                local.z = value.z;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + Vector2.Scale(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
            }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            unscaledTime += dt;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed fields here, where Unity reports the current window's size through read-only
        /// properties.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    // Host side: the engine's player loop.
    public static class Engine
    {
        internal static readonly List<Object> Doomed = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        public static GameObject[] Objects => Object.All.OfType<GameObject>().ToArray();

        // Advances Time, wakes what became active, updates every active behaviour, then destroys
        // what Destroy was given.
        public static void Frame(float deltaTime = 1f / 60f)
        {
            // Unlike Unity's player loop, only Awake and Update are ever sent; no Start,
            // LateUpdate, OnEnable or OnDisable message is sent. There is no timeScale either.
            Time.Advance(deltaTime);
            Input.NextFrame();
            foreach (var g in Objects) if (g.transform.parent == null) Wake(g);
            foreach (var b in Object.All.OfType<MonoBehaviour>().ToArray())
                if (!b.destroyed && b.awake && b.gameObject.activeInHierarchy) Send(b, "Update");
            foreach (var o in Doomed.ToArray()) Object.DestroyImmediate(o);
            Doomed.Clear();
            InputSystem.Mouse.current.delta.value = Vector2.zero;
        }

        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (var i = 0; i < count; i++) Frame(deltaTime);
        }

        // A new scene: every root object not kept by DontDestroyOnLoad goes.
        public static void LoadScene()
        {
            foreach (var g in Objects) if (g.transform.parent == null && !g.persistent) Object.DestroyImmediate(g);
        }

        internal static void Wake(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.comps.ToArray())
                if (!c.awake)
                {
                    c.awake = true;
                    if (c is MonoBehaviour) Send(c, "Awake");
                }
            foreach (var child in g.transform.children.ToArray()) Wake(child.gameObject);
        }

        private static void Send(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!Messages.TryGetValue(key, out var m))
                Messages[key] = m = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            // An exception thrown by a message comes out of Frame here and ends the frame, where
            // Unity logs it and goes on with the other behaviours.
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
