// Stand-in for the Unity engine (UnityEngine): the player loop that Unity runs and the host drives.
// Engine is the host's handle: Frame/Run, the scene registry, OnApplicationPause and Reset. Time
// and SceneManager (UnityEngine.SceneManagement) are the scripts' view of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Time.deltaTime reads this, so it is fixed at 1/60 second in this stub, unlike Unity,
        /// where it is the measured duration of the last frame.
        /// </summary>
        public const float DeltaTime = 1f / 60f;
        internal const double Epsilon = 1e-5;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int pendingScene = -1;
        static long invokeCount;
        internal static double now;
        internal static long frameCount;

        class InvokeCall
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public long order;
        }

        // The build index of the scene loaded last, -1 before any.
        public static int Scene { get; private set; } = -1;

        // Host: the live objects, inactive ones and prefabs included, in creation order.
        public static GameObject[] Objects()
        {
            return objects.FindAll(go => !go.destroyed).ToArray();
        }

        // The builder makes the scene's objects; SceneManager.LoadScene(index) runs it.
        public static void RegisterScene(int index, Action build)
        {
            sceneBuilders[index] = build;
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / DeltaTime);
            for (int i = 0; i < frames; i++) Frame();
        }

        // One frame: Start for new scripts, FixedUpdate, OnMouseDown, Update, due invokes,
        // coroutines, LateUpdate (tweens), animation events, then the deferred destroys and a
        // requested scene load.
        public static void Frame()
        {
            frameCount++;
            now += DeltaTime;
            RunStarts();
            // FixedUpdate runs exactly once per frame here, unlike Unity, which calls it on its
            // own fixed timestep, so a frame may have none or several.
            Pass("FixedUpdate");
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit) SendMessage(hit.collider.owner, "OnMouseDown", null, false);
            }
            RunStarts();
            Pass("Update");
            RunInvokes();
            RunCoroutines();
            RunStarts();
            Pass("LateUpdate");
            foreach (Behaviour b in behaviours.ToArray())
                if (b is Animator animator && Alive(animator)) animator.Step(DeltaTime);
            EndOfFrame();
        }

        // The app goes to the background (true) or comes back (false).
        public static void ApplicationPause(bool paused)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.destroyed || !b.awoken || !(b is MonoBehaviour) || !b.owner.activeInHierarchy) continue;
                MethodInfo m = FindMethod(b.GetType(), "OnApplicationPause", 1);
                if (m != null) Call(m, b, new object[] { paused });
            }
        }

        // Forgets every object, invoke, coroutine and scene builder (no messages are sent), and
        // puts the clock and the input back to the start.
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            invokes.Clear();
            coroutines.Clear();
            sceneBuilders.Clear();
            pendingScene = -1;
            Scene = -1;
            now = 0;
            frameCount = 0;
            Input.Reset();
        }

        internal static void RequestScene(int index)
        {
            // An unregistered index throws here, unlike Unity, which logs an error that the scene
            // is not in the build settings and loads nothing.
            if (!sceneBuilders.ContainsKey(index)) throw new ArgumentException("No scene is registered for build index " + index);
            pendingScene = index;
        }

        static bool Alive(Behaviour b)
        {
            return !b.destroyed && b.enabled && b.owner.activeInHierarchy;
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (Behaviour b in behaviours.ToArray())
                {
                    if (b.started || !b.awoken || !Alive(b)) continue;
                    b.started = true;
                    any = true;
                    // A Start declared as returning IEnumerator is only called here, which builds
                    // the iterator without running its body, unlike Unity, which runs such a Start
                    // as a coroutine.
                    Send(b, "Start");
                }
            }
        }

        static void Pass(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.started && Alive(b)) Send(b, message);
        }

        static void EndOfFrame()
        {
            FlushDestroys();
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                foreach (GameObject go in objects.ToArray())
                    if (!go.destroyed && ReferenceEquals(go.transform.parentTransform, null) && !go.keepOnLoad) DestroyNow(go);
                FlushDestroys();
                Scene = index;
                sceneBuilders[index]();
            }
            objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            Input.EndFrame();
        }

        // ---- activation ----

        internal static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children) Collect(child.owner, list);
        }

        internal static List<Component> ActiveComponentsBelow(GameObject go)
        {
            var list = new List<Component>();
            if (!go.activeInHierarchy) return list;
            var gos = new List<GameObject>();
            Collect(go, gos);
            foreach (GameObject g in gos)
                if (g.activeInHierarchy) list.AddRange(g.components);
            return list;
        }

        // Applies a change of active flags or parents, then sends Awake/OnEnable to what became
        // active and OnDisable to what became inactive.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var gos = new List<GameObject>();
            Collect(root, gos);
            var was = gos.ConvertAll(g => g.activeInHierarchy);
            change();
            for (int i = 0; i < gos.Count; i++)
            {
                GameObject g = gos[i];
                if (g.destroyed || g.activeInHierarchy == was[i]) continue;
                bool nowActive = g.activeInHierarchy;
                foreach (Component c in g.components.ToArray())
                {
                    if (nowActive) Activate(c);
                    else Deactivate(c);
                }
            }
        }

        internal static void Wake(List<GameObject> gos)
        {
            foreach (GameObject g in gos)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray()) Activate(c);
        }

        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.owner.activeInHierarchy) Send(b, "OnEnable");
        }

        static void Deactivate(Component c)
        {
            if (!(c is Behaviour b) || !b.awoken) return;
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, b)) co.done = true;
            if (b.enabled) Send(b, "OnDisable");
        }

        // ---- destroying ----

        internal static void RequestDestroy(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed || pendingDestroy.Contains(o)) return;
            pendingDestroy.Add(o);
        }

        static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                var gos = new List<GameObject>();
                Collect(go, gos);
                foreach (GameObject g in gos)
                {
                    bool active = g.activeInHierarchy;
                    foreach (Component c in g.components.ToArray()) TearDown(c, active);
                }
                foreach (GameObject g in gos)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                Transform parent = go.transform.parentTransform;
                if (!ReferenceEquals(parent, null)) parent.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently ignored here, unlike Unity, which logs an
                // error saying to destroy the GameObject instead.
                if (c is Transform) return;
                TearDown(c, c.owner.activeInHierarchy);
                c.destroyed = true;
                c.owner.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void TearDown(Component c, bool active)
        {
            if (!(c is Behaviour b) || !b.awoken || b.destroyed) return;
            if (active && b.enabled) Send(b, "OnDisable");
            Send(b, "OnDestroy");
        }

        // ---- messages ----

        // A method found by name whatever its visibility, searching base classes too.
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters)
                    {
                        found = m;
                        break;
                    }
            methods[key] = found;
            return found;
        }

        static void Call(MethodInfo m, object target, object[] args)
        {
            m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static void Send(Component c, string message)
        {
            MethodInfo m = FindMethod(c.GetType(), message, 0);
            if (m != null) Call(m, c, null);
        }

        internal static void SendMessage(GameObject go, string method, object value, bool requireReceiver)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour)) continue;
                MethodInfo m = FindMethod(c.GetType(), method, 1) ?? FindMethod(c.GetType(), method, 0);
                if (m == null) continue;
                received = true;
                Call(m, c, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!received && requireReceiver) Debug.Error("SendMessage " + method + " has no receiver!");
        }

        // ---- invokes and coroutines ----

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add(new InvokeCall { target = target, method = method, due = now + delay, order = ++invokeCount });
        }

        static void RunInvokes()
        {
            List<InvokeCall> due = invokes.FindAll(i => i.due <= now + Epsilon);
            if (due.Count == 0) return;
            invokes.RemoveAll(i => i.due <= now + Epsilon);
            due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.order.CompareTo(b.order));
            foreach (InvokeCall call in due)
            {
                if (call.target == null) continue;
                MethodInfo m = FindMethod(call.target.GetType(), call.method, 0);
                if (m == null) Debug.Error("Trying to Invoke method: " + call.target.GetType().Name + "." + call.method + " couldn't be called.");
                else Call(m, call.target, null);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!owner.owner.activeInHierarchy)
            {
                Debug.Error("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, lastFrame = frameCount };
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.lastFrame == frameCount) continue;
                if (co.owner == null || !co.owner.owner.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if (co.resumeAt > now + Epsilon) continue;
                co.lastFrame = frameCount;
                co.resumeAt = 0;
                Step(co);
            }
            coroutines.RemoveAll(co => co.done);
        }

        // Runs the routine to its next yield: null waits a frame, WaitForSeconds its time.
        static void Step(Coroutine co)
        {
            if (!co.routine.MoveNext()) co.done = true;
            else if (co.routine.Current is WaitForSeconds wait) co.resumeAt = now + wait.seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get { return Engine.DeltaTime; }
        }

        // Seconds since the engine started, advanced by deltaTime at the start of each frame.
        public static float time
        {
            get { return (float)Engine.now; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // At the end of the frame every root object not marked DontDestroyOnLoad is destroyed and
        // the builder registered for the index (Engine.RegisterScene) makes the new scene.
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.RequestScene(sceneBuildIndex);
        }
    }
}
