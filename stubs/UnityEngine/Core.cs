// Stand-in for the Unity engine (objects, hierarchy, components, lifecycle, Instantiate and the
// host's frame loop), used to build and run the scripts under Mono.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object
            => (T)Scene.Instantiate(original, null, false, Vector3.zero);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Scene.Instantiate(original, parent, false, Vector3.zero);

        /// <summary>
        /// The rotation argument is ignored here and the copy gets no rotation at all, unlike
        /// Unity, which applies the rotation to the new object's transform.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Scene.Instantiate(original, parent, true, position);

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Scene.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj) Scene.DestroyNow(obj);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool isSceneRoot;

        public GameObject() : this("New Game Object") { }

        /// <summary>A new root object of the scene, active.</summary>
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            // Every object made here gets a RectTransform, while Unity gives an object made this
            // way a plain Transform.
            Attach(new RectTransform());
            if (inScene) Scene.AddRoot(this);
        }

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active) return false;
                Transform parent = transform.parentTransform;
                return ReferenceEquals(parent, null) ? isSceneRoot : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) Scene.Activate(this);
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (activeInHierarchy) Scene.CallAwake(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t) return t;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Scene.CollectInChildren(this, found, true, includeInactive);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Scene.CollectInChildren(this, found, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            // This walks every ancestor whether active or not, while Unity's GetComponentInParent
            // by default skips components on inactive objects.
            for (Transform t = transform; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>An active object of the scene by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            bool fromRoot = name.StartsWith("/");
            foreach (GameObject go in Scene.ActiveObjects())
            {
                Transform t = go.transform;
                int i = parts.Length - 1;
                while (i >= 0 && !ReferenceEquals(t, null) && t.gameObject.name == parts[i])
                {
                    t = t.parentTransform;
                    i--;
                }
                if (i < 0 && (!fromRoot || ReferenceEquals(t, null))) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Scene.ActiveObjects().Where(go => go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;
        internal bool started;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        /// <summary>Called on a copy made by Instantiate once every serialized field is copied.</summary>
        internal virtual void AfterCopy() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isActiveAndEnabled => m_Enabled && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = this, routine = routine };
            Scene.Step(coroutine);
            if (!coroutine.done) Scene.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Scene.coroutines)
                if (co.owner == this) co.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int frame;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        /// <summary>
        /// Private in this stub, though lossyScale is public in Unity.
        /// </summary>
        Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_LocalScale;
                for (Transform t = parentTransform; !ReferenceEquals(t, null); t = t.parentTransform)
                    s = new Vector3(s.x * t.m_LocalScale.x, s.y * t.m_LocalScale.y, s.z * t.m_LocalScale.z);
                return s;
            }
        }

        /// <summary>World position: the parents' local positions, each scaled by its parents' scale (no rotation).</summary>
        public Vector3 position
        {
            get
            {
                if (ReferenceEquals(parentTransform, null)) return m_LocalPosition;
                Vector3 s = parentTransform.lossyScale;
                return parentTransform.position + new Vector3(m_LocalPosition.x * s.x, m_LocalPosition.y * s.y, m_LocalPosition.z * s.z);
            }
            set
            {
                if (ReferenceEquals(parentTransform, null)) { m_LocalPosition = value; return; }
                Vector3 s = parentTransform.lossyScale;
                Vector3 d = value - parentTransform.position;
                m_LocalPosition = new Vector3(Divide(d.x, s.x), Divide(d.y, s.y), Divide(d.z, s.z));
            }
        }

        static float Divide(float a, float b) => b == 0 ? 0 : a / b;

        public Transform parent => parentTransform;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform)) return;
            Vector3 worldPosition = position;
            Vector3 worldScale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            if (!ReferenceEquals(parentTransform, null)) parentTransform.children.Remove(this);
            else Scene.RemoveRoot(gameObject);
            parentTransform = parent;
            if (!ReferenceEquals(parent, null)) parent.children.Add(this);
            else Scene.AddRoot(gameObject);
            if (worldPositionStays)
            {
                Vector3 s = ReferenceEquals(parent, null) ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(Divide(worldScale.x, s.x), Divide(worldScale.y, s.y), Divide(worldScale.z, s.z));
                position = worldPosition;
            }
            if (!was && gameObject.activeInHierarchy) Scene.Activate(gameObject);
        }

        /// <summary>A descendant by name or by a path of names separated by '/', inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; !ReferenceEquals(t, null); t = t.parentTransform)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        /// <summary>Enumerates the direct children.</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }
    }

    /// <summary>What the start (the host) does: run frames, press the mouse, register prefabs, quit.</summary>
    public static class Host
    {
        public static bool QuitRequested { get; internal set; }

        /// <summary>One frame: Start, Update, coroutines, pending destroys; then the one-frame mouse flags clear.</summary>
        public static void RunFrame()
        {
            Scene.frame++;
            Scene.RunStarts();
            Scene.RunUpdates();
            Scene.RunCoroutines();
            Scene.RunPendingDestroys();
            Input.EndFrame();
        }

        /// <summary>As on quitting: OnDestroy on every live component; the scene is then empty.</summary>
        public static void Quit() => Scene.Clear();

        public static void MouseMove(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);
        public static void MouseDown() => Input.Press(true);
        public static void MouseUp() => Input.Press(false);

        /// <summary>Takes root (built inactive) out of the scene; Resources.Load(path) returns it and copies are active.</summary>
        public static void RegisterPrefab(string path, GameObject root)
        {
            if (ReferenceEquals(root.transform.parentTransform, null)) Scene.RemoveRoot(root);
            root.active = true;
            Resources.prefabs[path] = root;
        }
    }

    /// <summary>The scene: its root objects, the lifecycle calls, coroutines and pending destroys.</summary>
    static class Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static void AddRoot(GameObject go)
        {
            roots.Add(go);
            go.isSceneRoot = true;
        }

        internal static void RemoveRoot(GameObject go)
        {
            roots.Remove(go);
            go.isSceneRoot = false;
        }

        /// <summary>Active objects of the scene in hierarchy order.</summary>
        internal static List<GameObject> ActiveObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject root in roots.ToArray())
                AddActive(root, list);
            return list;
        }

        static void AddActive(GameObject go, List<GameObject> list)
        {
            if (!go.active || go.destroyed) return;
            list.Add(go);
            foreach (Transform child in go.transform.children)
                AddActive(child.gameObject, list);
        }

        /// <summary>The object itself (whatever its state) and its active descendants, or all of them.</summary>
        internal static void CollectInChildren<T>(GameObject go, List<T> found, bool firstOnly, bool includeInactive = false)
        {
            foreach (Component c in go.components)
            {
                if (!c.destroyed && c is T t)
                {
                    found.Add(t);
                    if (firstOnly) return;
                }
            }
            foreach (Transform child in go.transform.children)
            {
                if ((!child.gameObject.active && !includeInactive) || child.destroyed) continue;
                CollectInChildren(child.gameObject, found, firstOnly, includeInactive);
                if (firstOnly && found.Count > 0) return;
            }
        }

        static MethodInfo Method(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methods.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                // These four are the only messages this stub ever looks up and calls. OnEnable,
                // OnDisable, LateUpdate and the other Unity messages never run, and SetActive or a
                // change of enabled calls nothing but a first Awake.
                foreach (string n in new[] { "Awake", "Start", "Update", "OnDestroy" })
                {
                    for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        MethodInfo m = t.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        if (m != null) { byName[n] = m; break; }
                    }
                }
                methods[type] = byName;
            }
            MethodInfo found;
            byName.TryGetValue(name, out found);
            return found;
        }

        /// <summary>Calls a lifecycle method; an exception is logged and the frame goes on, as in Unity.</summary>
        static void Call(Component c, string name)
        {
            if (!(c is MonoBehaviour)) return;
            MethodInfo m = Method(c.GetType(), name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, null);
                if (result is IEnumerator routine) ((MonoBehaviour)c).StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void CallAwake(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            Call(c, "Awake");
        }

        /// <summary>Awake for every component of go and its active descendants that never woke (go just became active).</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                CallAwake(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in ActiveObjects())
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb && !c.destroyed && mb.enabled) list.Add(mb);
            return list;
        }

        internal static void RunStarts()
        {
            while (true)
            {
                List<MonoBehaviour> pending = ActiveBehaviours().Where(mb => !mb.started).ToList();
                if (pending.Count == 0) return;
                foreach (MonoBehaviour mb in pending)
                {
                    if (mb.started || !mb.isActiveAndEnabled || mb.destroyed) continue;
                    CallAwake(mb);
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
        }

        internal static void RunUpdates()
        {
            foreach (MonoBehaviour mb in ActiveBehaviours())
            {
                if (!mb.started || !mb.isActiveAndEnabled || mb.destroyed) continue;
                Call(mb, "Update");
            }
        }

        internal static void Step(Coroutine co)
        {
            co.frame = frame;
            try
            {
                if (!co.routine.MoveNext())
                {
                    co.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                co.done = true;
                return;
            }
            // Only WaitForSeconds delays a coroutine here. Any other yielded value resumes it on
            // the next frame, including null, a nested IEnumerator, a Coroutine or
            // WaitForEndOfFrame, whereas Unity waits until a nested routine or Coroutine has
            // finished.
            var wait = co.routine.Current as WaitForSeconds;
            co.resumeAt = wait != null ? Time.time + wait.seconds : 0;
        }

        internal static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.frame < frame && Time.time >= co.resumeAt) Step(co);
            }
            coroutines.RemoveAll(co => co.done);
        }

        internal static void RunPendingDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in list) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            // A Transform passed here is passed over without a message, where Unity logs an error
            // that a transform cannot be destroyed.
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                AddAll(go, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c.awoken && !c.destroyed) Call(c, "OnDestroy");
                Transform parent = go.transform.parentTransform;
                if (!ReferenceEquals(parent, null)) parent.children.Remove(go.transform);
                else RemoveRoot(go);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
            }
            else if (obj is Component component && !(obj is Transform))
            {
                if (component.awoken) Call(component, "OnDestroy");
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
        }

        static void AddAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children)
                AddAll(child.gameObject, list);
        }

        internal static void Clear()
        {
            foreach (GameObject root in roots.ToArray()) DestroyNow(root);
            roots.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool setPosition, Vector3 position)
        {
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component c) CopyFields(c, pair.Value, c.GetType(), map);
            foreach (Object o in map.Values)
                if (o is Component c) c.AfterCopy();
            if (!ReferenceEquals(parent, null))
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            else AddRoot(copy);
            if (setPosition) copy.transform.position = position;
            if (copy.activeInHierarchy) Activate(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false) { tag = source.tag, active = source.active };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        /// <summary>Copies the fields Unity serializes: public or [SerializeField], of a serializable type.</summary>
        static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!Serializable(f.FieldType)) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map));
                }
            }
        }

        static bool Serializable(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 && SerializableElement(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return SerializableElement(type.GetGenericArguments()[0]);
            return SerializableElement(type);
        }

        static bool SerializableElement(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(type)) return true;
            if (type.Assembly == typeof(Object).Assembly) return type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false);
            if (type.Assembly == typeof(object).Assembly || type.IsAbstract || type.IsInterface || type.IsGenericType) return false;
            return type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type);
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            // A null field stays null in the copy here. Unity's serializer cannot hold null for an
            // array or a serializable plain class, so in Unity the copy gets an empty array or a
            // new instance instead.
            if (value == null) return null;
            if (value is Object o)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), element, map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                Type element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, element, map));
                return copy;
            }
            if (type.IsValueType || type == typeof(string)) return value;
            // A serializable plain class (UnityEvents included): a new instance holding copies of its
            // serialized fields; listeners added at run time are not serialized, so they are not copied.
            object instance = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, instance, value.GetType(), map);
            return instance;
        }
    }
}
