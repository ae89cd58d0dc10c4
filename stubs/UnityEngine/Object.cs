// Stand-in for the Unity engine: objects, game objects, components and transforms, with plain
// real behaviour (hierarchy, activation, cloning, messages) and no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs Unity's object model in one process, and Destroy acts at once where Unity waits until
    /// the end of the frame: a destroyed component leaves its object's component list and gets
    /// OnDestroy during the call. Unlike Unity, Object has no == overload, so only the bool
    /// conversion treats a destroyed object as missing, and a destroyed object still compares
    /// unequal to null.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        /// <summary>Clones a game object, or the game object of a component, with its children.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = source.CloneInto(null, map);
            foreach (var pair in map)
            {
                if (pair.Value is Component c) Engine.RemapFields(c, map);
            }
            clone.name = source.name + "(Clone)";
            if (clone.activeInHierarchy) Engine.Activate(clone);
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c && c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Engine.Send(c, "OnDestroy");
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                var c = go.components.OfType<T>().FirstOrDefault();
                if (c != null) return c;
            }
            return null;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        internal bool inScene;

        public string tag = "Untagged";

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            inScene = !Engine.BuildingPrefab;
            AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
            if (inScene) Engine.Register(this);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>Activating wakes the components that become active (Awake once, then OnEnable).</summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value && activeInHierarchy) Engine.Activate(this);
            if (!value) Engine.Deactivate();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (inScene && activeInHierarchy && !Engine.Loading) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => c.GetType().Name == type);
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>
        /// Any tag string is accepted here, and one that no object carries gives an empty array,
        /// whereas Unity throws for a tag not defined in the project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        public void SendMessage(string methodName, params object[] args)
        {
            foreach (var c in components.ToList()) Engine.Send(c, methodName, args);
        }

        internal GameObject CloneInto(Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name, transform.GetType()) { tag = tag, active = active };
            map[this] = clone;
            map[transform] = clone.transform;
            clone.transform.position = transform.position;
            clone.transform.localScale = transform.localScale;
            clone.transform.eulerAngles = transform.eulerAngles;
            clone.transform.parent = parent;
            foreach (var c in components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType());
                Engine.CopyFields(c, cc);
                cc.gameObject = clone;
                clone.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in transform) child.gameObject.CloneInto(clone.transform, map);
            return clone;
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
            destroyed = true;
            foreach (var c in components.ToList())
            {
                c.destroyed = true;
                Engine.Send(c, "OnDestroy");
            }
            transform.parent = null;
            Engine.Unregister(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(string type)
        {
            return gameObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        internal bool awake, started;

        public bool enabled
        {
            get { return isEnabled; }
            // Setting false sends no OnDisable here, unlike Unity, which calls OnDisable when a
            // behaviour is disabled.
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (value && awake && gameObject.activeInHierarchy) Engine.Send(this, "OnEnable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public NetworkView networkView
        {
            get { return GetComponent<NetworkView>(); }
        }

        /// <summary>Runs the routine up to its first yield at once, then goes on in the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.InvokeRepeating(this, methodName, time, repeatRate);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;
        private Vector3 worldPosition;

        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 eulerAngles;

        /// <summary>
        /// Position is stored per transform and never follows the parent, so moving a parent leaves
        /// its children's positions unchanged, unlike Unity.
        /// </summary>
        public Vector3 position
        {
            get { return worldPosition; }
            set { worldPosition = value; }
        }

        public Vector3 lossyScale
        {
            get { return parent == null ? localScale : Vector3.Scale(localScale, parent.lossyScale); }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
            }
        }

        public void SetParent(Transform newParent)
        {
            parent = newParent;
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void DetachChildren()
        {
            foreach (var child in children.ToList()) child.parent = null;
        }

        /// <summary>
        /// Rotate adds the angles component by component, without Unity's quaternion rotation in
        /// local space or its wrapping of the angles into 0 to 360 degrees.
        /// </summary>
        public void Rotate(Vector3 eulers)
        {
            eulerAngles = eulerAngles + eulers;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }
}
