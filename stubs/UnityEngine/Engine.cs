// Stand-in for the Unity engine: the frame loop that the host drives. Scenes are registered by
// the host under their build index; each frame runs Start, Update, network messages, coroutines,
// repeating invokes and 2D triggers, then a pending level load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait;
            public int frame;
            public float until;
            public Coroutine handle = new Coroutine();
        }

        private class Repeating
        {
            public MonoBehaviour owner;
            public string method;
            public float next, rate;
        }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly List<Repeating> repeating = new List<Repeating>();
        private static HashSet<(CircleCollider2D, CircleCollider2D)> touching = new HashSet<(CircleCollider2D, CircleCollider2D)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Scene builders by build index (the Scenes enum), registered by the host.</summary>
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        /// <summary>Exceptions thrown by the game's scripts; the engine logs them and goes on, as Unity does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        public static int FrameCount { get; private set; }
        public static int LoadedLevel { get; private set; } = -1;
        /// <summary>The frame at whose end the scene was loaded: its Start runs in the next one.</summary>
        public static int LoadedFrame { get; private set; }
        public static bool QuitRequested { get; internal set; }
        internal static int? pendingLevel;
        internal static bool Loading;
        public static bool BuildingPrefab { get; private set; }

        /// <summary>Builds an asset outside the scene: it is never woken, and Instantiate clones it into the scene.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            BuildingPrefab = true;
            try { return build(); }
            finally { BuildingPrefab = false; }
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(o => !o.destroyed).ToList();
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            objects.Remove(go);
        }

        /// <summary>Destroys the scene's objects and builds the scene registered under the index.</summary>
        public static void LoadScene(int index)
        {
            ClearScene();
            LoadedLevel = index;
            LoadedFrame = FrameCount;
            Loading = true;
            try { if (Scenes.TryGetValue(index, out Action build)) build(); }
            finally { Loading = false; }
            foreach (var go in objects.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToList()) Wake(c);
            }
        }

        /// <summary>Destroys the scene's objects with their coroutines, invokes, touching colliders and pending load.</summary>
        private static void ClearScene()
        {
            pendingLevel = null;
            foreach (var go in objects.ToList()) go.DestroyTree();
            routines.Clear();
            repeating.Clear();
            touching.Clear();
        }

        /// <summary>Clears the scene and every piece of engine state, for a fresh run.</summary>
        public static void Reset()
        {
            ClearScene();
            Errors.Clear();
            LoadedLevel = -1;
            QuitRequested = false;
            FrameCount = 0;
            Time.time = 0;
            Time.deltaTime = 0;
            Network.Reset();
            PlayerPrefs.Load(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE"));
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            FrameCount++;

            bool started;
            do
            {
                started = false;
                foreach (var b in Behaviours().Where(b => b.awake && !b.started))
                {
                    if (b.destroyed || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                    b.started = true;
                    started = true;
                    Send(b, "Start");
                }
            } while (started);

            foreach (var b in Behaviours().Where(b => b.started))
            {
                if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Send(b, "Update");
            }

            if (pendingLevel == null) Network.Poll();

            foreach (var r in routines.ToList())
            {
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
                else if (Ready(r)) Step(r);
            }

            foreach (var rep in repeating.ToList())
            {
                if (!rep.owner) repeating.Remove(rep);
                else if (Time.time >= rep.next && rep.owner.gameObject.activeInHierarchy)
                {
                    rep.next += rep.rate;
                    Send(rep.owner, rep.method);
                }
            }

            Triggers();

            if (pendingLevel != null) LoadScene(pendingLevel.Value);
        }

        private static List<Behaviour> Behaviours()
        {
            return objects.ToList().SelectMany(o => o.components.OfType<Behaviour>()).ToList();
        }

        /// <summary>Sends OnTriggerEnter2D and OnTriggerExit2D when two active circles start or stop overlapping.</summary>
        private static void Triggers()
        {
            // Unity sends trigger messages only for colliders marked as triggers with a
            // Rigidbody2D involved, handles every collider shape, and does so in the physics step.
            // This stub pairs any two enabled circles whose centres are closer than their summed
            // radii, and does so after the coroutines and repeating invokes.
            var colliders = objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<CircleCollider2D>()).Where(c => c.enabled).ToList();
            var now = new HashSet<(CircleCollider2D, CircleCollider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                Vector3 a = colliders[i].transform.position;
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Vector3 b = colliders[j].transform.position;
                    float dx = a.x - b.x, dy = a.y - b.y, r = colliders[i].radius + colliders[j].radius;
                    if (dx * dx + dy * dy < r * r) now.Add((colliders[i], colliders[j]));
                }
            }
            var before = touching;
            touching = now;
            foreach (var pair in now.Where(p => !before.Contains(p)).ToList())
            {
                pair.Item1.gameObject.SendMessage("OnTriggerEnter2D", pair.Item2);
                pair.Item2.gameObject.SendMessage("OnTriggerEnter2D", pair.Item1);
            }
            foreach (var pair in before.Where(p => !now.Contains(p) && colliders.Contains(p.Item1) && colliders.Contains(p.Item2)))
            {
                pair.Item1.gameObject.SendMessage("OnTriggerExit2D", pair.Item2);
                pair.Item2.gameObject.SendMessage("OnTriggerExit2D", pair.Item1);
            }
        }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awake)
            {
                b.awake = true;
                Send(b, "Awake");
            }
            if (b.enabled) Send(b, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (!go.inScene || Loading) return;
            foreach (var c in go.components.ToList()) Wake(c);
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf) Activate(child.gameObject);
            }
        }

        internal static void Deactivate()
        {
            routines.RemoveAll(r => !r.owner.gameObject.activeInHierarchy);
        }

        /// <summary>Calls a message method (public or not) of that name on the component, if it has one.</summary>
        public static bool Send(Component c, string method, params object[] args)
        {
            MethodInfo m = FindMethod(c.GetType(), method, args.Length);
            if (m == null) return false;
            try
            {
                m.Invoke(c, args);
            }
            catch (Exception e)
            {
                Exception error = e is TargetInvocationException ? e.InnerException : e;
                Errors.Add(error);
                Console.Error.WriteLine(error);
            }
            return true;
        }

        internal static MethodInfo FindMethod(Type type, string method, int argCount)
        {
            var key = (type, method, argCount);
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == argCount);
                }
                methods[key] = m;
            }
            return m;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner };
            r.stack.Push(routine);
            Step(r);
            if (!r.handle.done) routines.Add(r);
            return r.handle;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            routines.RemoveAll(r => r.owner == owner);
        }

        internal static void InvokeRepeating(MonoBehaviour owner, string method, float time, float rate)
        {
            repeating.Add(new Repeating { owner = owner, method = method, next = Time.time + time, rate = rate });
        }

        private static bool Ready(Routine r)
        {
            switch (r.wait)
            {
                case WaitForSeconds _: return Time.time >= r.until;
                case WWW w: return w.isDone;
                case Coroutine c: return c.done;
                default: return FrameCount > r.frame;
            }
        }

        private static void Step(Routine r)
        {
            while (r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Errors.Add(e);
                    Console.Error.WriteLine(e);
                    r.stack.Clear();
                    break;
                }
                if (!moved)
                {
                    r.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                r.wait = top.Current;
                r.frame = FrameCount;
                if (r.wait is WaitForSeconds ws) r.until = Time.time + ws.seconds;
                return;
            }
            r.handle.done = true;
            routines.Remove(r);
        }

        private static readonly Type[] engineTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && !engineTypes.Contains(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
            }
        }

        /// <summary>Copies a component's fields into its clone; events get listeners of their own.</summary>
        internal static void CopyFields(Component source, Component target)
        {
            // Unity's Instantiate copies only serialized fields; this stub copies every instance
            // field the script's classes declare, private and non-serialized ones included.
            foreach (var f in Fields(source.GetType()))
            {
                object value = f.GetValue(source);
                // Unity's clone keeps an event's persistent listeners; here the clone gets an
                // empty event of the same type instead.
                if (value is UI.UnityEvent) value = Activator.CreateInstance(value.GetType());
                f.SetValue(target, value);
            }
            if (source is Behaviour b) ((Behaviour)target).enabled = b.enabled;
        }

        /// <summary>Points a clone's references to objects inside the cloned hierarchy at their clones.</summary>
        internal static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(c.GetType()))
            {
                // Unity also remaps references held in serialized arrays and lists; this stub
                // remaps only fields that hold an object directly.
                if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public class Coroutine : YieldInstruction
    {
        internal bool done;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
