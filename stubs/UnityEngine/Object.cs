// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject): plain and deterministic; Unity is not rebuilt. The frames are run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool destroyed;

        public virtual string name { get; set; }

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => _id;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed;
            bool yNull = ReferenceEquals(y, null) || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => o != null;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>
        /// The object is destroyed at once and t is ignored; Unity waits t seconds and, even with
        /// 0, holds the destruction until after the current Update loop, so code that runs after
        /// Destroy in Unity still sees the object.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.DestroyComponent();
            else obj.destroyed = true;
        }

        /// <summary>
        /// Empty body; Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Only components on active GameObjects are searched, so a GameObject or ScriptableObject
        /// type gives nothing here, though Unity finds those too.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        public static Object FindObjectOfType(Type type) =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = (T)Cloner.Clone(original, parent);
            var t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            transform = new Transform();
            Attach(transform);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in All.Where(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]))
                {
                    var found = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return All.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        internal void SetActiveSilently(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
                }
            }
            var component = type == typeof(Transform) ? transform : (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (activeInHierarchy) EngineLoop.Activate(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            if (!components.Contains(component)) components.Add(component);
            if (component is MonoBehaviour mb) EngineLoop.Register(mb);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Descendants(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal static IEnumerable<GameObject> Descendants(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
            {
                foreach (var g in Descendants(child.gameObject)) yield return g;
            }
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf || destroyed) return;
            var before = Descendants(this).Where(g => g.activeInHierarchy).ToList();
            _activeSelf = value;
            if (value)
            {
                foreach (var g in Descendants(this).Where(g => g.activeInHierarchy).ToList())
                {
                    foreach (var c in g.components.ToList()) EngineLoop.Activate(c);
                }
            }
            else
            {
                foreach (var g in before)
                {
                    foreach (var c in g.components.ToList()) EngineLoop.Deactivate(c);
                }
            }
        }

        /// <summary>
        /// The options are not passed on, so RequireReceiver has no effect here; in Unity a message
        /// that no component receives then logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var mb in components.OfType<MonoBehaviour>().ToList())
            {
                EngineLoop.Send(mb, methodName, value);
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        internal void DestroyTree()
        {
            foreach (var g in Descendants(this).Reverse().ToList())
            {
                bool wasActive = g.activeInHierarchy;
                // As in Unity, an object being destroyed is no longer found (e.g. from OnDestroy).
                All.Remove(g);
                foreach (var c in g.components.ToList())
                {
                    if (wasActive) EngineLoop.Deactivate(c);
                    EngineLoop.Destroyed(c);
                    c.destroyed = true;
                }
                g.destroyed = true;
            }
            transform.SetParentInternal(null);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        public GameObject gameObject { get => _gameObject; internal set => _gameObject = value; }
        public Transform transform => _gameObject?.transform;

        public override string name { get => gameObject?.name; set { if (gameObject != null) gameObject.name = value; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);

        internal void DestroyComponent()
        {
            // Destroying a Transform takes its whole GameObject down here; Unity refuses and logs
            // an error instead.
            if (this is Transform)
            {
                gameObject.DestroyTree();
                return;
            }
            if (gameObject.activeInHierarchy) EngineLoop.Deactivate(this);
            EngineLoop.Destroyed(this);
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && this is MonoBehaviour mb && EngineLoop.IsAwake(mb))
                {
                    EngineLoop.Send(mb, value ? "OnEnable" : "OnDisable", null);
                }
            }
        }

        internal void SetEnabledSilently(bool value) => _enabled = value;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(this, routine, null);

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, null, routine);

        public void StopAllCoroutines() => EngineLoop.StopCoroutine(this, null, null);


    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            EngineLoop.Send(so, "Awake", null);
            EngineLoop.Send(so, "OnEnable", null);
            return so;
        }
    }

    /// <summary>Instantiate: clones a GameObject with its components and children, or a ScriptableObject,
    /// copying serialized fields and pointing references inside the cloned hierarchy at the clones.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var sourceObject = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(sourceObject, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            root.name = sourceObject.name + "(Clone)";
            root.transform.SetParentInternal(parent);
            root.transform.localPosition = sourceObject.transform.localPosition;
            root.transform.localRotation = sourceObject.transform.localRotation;
            bool active = root.activeSelf;
            if (active && root.activeInHierarchy)
            {
                foreach (var g in GameObject.Descendants(root).Where(g => g.activeInHierarchy).ToList())
                {
                    foreach (var c in g.components.ToList()) EngineLoop.Activate(c);
                }
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { layer = source.layer };
            clone.SetActiveSilently(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(copy);
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParentInternal(clone.transform);
                childClone.transform.localPosition = child.localPosition;
                childClone.transform.localRotation = child.localRotation;
            }
            return clone;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                    // Public fields marked System.NonSerialized are still copied here; Unity's
                    // Instantiate leaves them out.
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    field.SetValue(target, Remap(field.GetValue(source), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Other values, such as instances of [Serializable] classes, are shared with the
            // original rather than copied; Unity's Instantiate gives the clone its own copy of
            // each.
            return value;
        }
    }
}
