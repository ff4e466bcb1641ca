// Stand-in for the Unity engine (UnityEngine): Loop, the host-facing frame driver (messages, coroutines, destroys), and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Does Unity's player loop; only the host and tests call it.</summary>
    public static class Loop
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static bool Started;

        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static readonly HashSet<MethodInfo> WithArgument = new HashSet<MethodInfo>();

        public static bool IsQuit { get; private set; }

        /// <summary>Destroys everything silently; time 0, timeScale 1, input cleared, log callback cleared, Random seeded, PlayerPrefs reloaded.</summary>
        public static void Reset(int seed)
        {
            foreach (GameObject go in Objects)
            {
                go._destroyed = true;
                foreach (Component c in go._components) c._destroyed = true;
            }
            Objects.Clear();
            Behaviours.Clear();
            PendingStart.Clear();
            PendingDestroy.Clear();
            Coroutines.Clear();
            Physics.Clear();
            Started = false;
            IsQuit = false;
            Time.Clear();
            Input.Clear();
            GUI.Clear();
            Application.Clear();
            Random.InitState(seed);
            PlayerPrefs.Load();
        }

        /// <summary>Awake then OnEnable for every component of every object active in the hierarchy, in creation order.</summary>
        public static void StartScene()
        {
            Started = true;
            foreach (GameObject go in Objects.ToArray())
            {
                foreach (Component c in go._components.ToArray())
                {
                    if (go.activeInHierarchy) Activate(c);
                }
            }
        }

        /// <summary>One frame: Start, fixed steps (FixedUpdate, physics), Update, coroutines, OnGUI, destroys.</summary>
        public static void Frame()
        {
            if (IsQuit) return;
            // Unity measures how long each frame really took. Here, every frame advances real time
            // by exactly FrameTime and scaled time by FrameTime × timeScale. With the default 0.02
            // fixed step, six frames reach about 0.1 s and run five fixed steps, one in each of
            // frames 2 to 6 and none in frame 1.
            Time.BeginFrame();
            RunStarts();
            while (Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1E-9)
            {
                Time._fixedTime += Time.fixedDeltaTime;
                Time._inFixedStep = true;
                SendToStarted("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time._inFixedStep = false;
            }
            SendToStarted("Update");
            RunCoroutines();
            GUILayout.Labels.Clear();
            // OnGUI is sent once per frame here, whereas Unity calls it at least twice per frame,
            // once for a layout event and once for a repaint. So Labels holds the labels of a
            // single pass.
            SendToStarted("OnGUI");
            RunDestroys();
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            // The number of frames is seconds / FrameTime, rounded. For example, Run(1f) runs 60
            // frames, and Run(0.01f) rounds 0.6 up to one frame. The loop stops early once Quit
            // has run.
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames && !IsQuit; i++) Frame();
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (mb._awoken && !mb._destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnApplicationPause", paused);
            }
        }

        public static void Quit()
        {
            if (IsQuit) return;
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (mb._awoken && !mb._destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnApplicationQuit");
            }
            PlayerPrefs.Save();
            IsQuit = true;
        }

        #region Messages

        private static Type ArgumentType(string message)
        {
            if (message.StartsWith("OnTrigger")) return typeof(Collider);
            if (message.StartsWith("OnCollision")) return typeof(Collision);
            return message == "OnApplicationPause" ? typeof(bool) : null;
        }

        /// <summary>Most-derived declaration of the message (private or public), with the argument or without.</summary>
        private static MethodInfo FindMethod(Type type, string message)
        {
            Dictionary<string, MethodInfo> cache;
            if (!Methods.TryGetValue(type, out cache)) Methods[type] = cache = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            if (cache.TryGetValue(message, out m)) return m;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type argType = ArgumentType(message);
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (argType != null) m = t.GetMethod(message, flags, null, new[] { argType }, null);
                if (m == null) m = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
            }
            if (m != null && m.GetParameters().Length == 1) WithArgument.Add(m);
            return cache[message] = m;
        }

        /// <summary>Calls the message by reflection; an exception is logged (LogType.Exception) like Unity does.</summary>
        internal static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), message);
            if (m == null) return;
            try
            {
                m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, arg == null || !WithArgument.Contains(m) ? null : new[] { arg }, null);
            }
            catch (Exception e)
            {
                Debug.Write(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
            }
        }

        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (mb._started && mb._enabledSent && !mb._destroyed) Send(mb, message);
            }
        }

        private static void RunStarts()
        {
            while (PendingStart.Count > 0)
            {
                var ready = PendingStart.FindAll(mb => mb._destroyed || mb._enabledSent);
                if (ready.Count == 0) return;
                PendingStart.RemoveAll(mb => mb._destroyed || mb._enabledSent);
                foreach (MonoBehaviour mb in ready)
                {
                    if (mb._destroyed || mb._started) continue;
                    mb._started = true;
                    Send(mb, "Start");
                }
            }
        }

        #endregion // Messages

        #region Activation

        /// <summary>Awake (once) and OnEnable for a component of an object that is active in the hierarchy.</summary>
        internal static void Activate(Component c)
        {
            var mb = c as MonoBehaviour;
            if ((object)mb == null || mb._destroyed) return;
            if (!mb._awoken)
            {
                mb._awoken = true;
                Behaviours.Add(mb);
                PendingStart.Add(mb);
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb._enabledSent && !mb._destroyed && mb.gameObject.activeInHierarchy)
            {
                mb._enabledSent = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(Component c)
        {
            var mb = c as MonoBehaviour;
            if ((object)mb == null || !mb._enabledSent) return;
            mb._enabledSent = false;
            StopCoroutines(mb);
            Send(mb, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            // Before StartScene, activation changes send no OnEnable or OnDisable here, unlike
            // Unity, where SetActive sends them at once. StartScene later activates whatever is
            // active at that point.
            if (!Started || go.activeInHierarchy == wasActive) return;
            if (wasActive) DeactivateTree(go);
            else ActivateTree(go);
        }

        private static void ActivateTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (go.activeInHierarchy) Activate(c);
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf && child.gameObject.activeInHierarchy) ActivateTree(child.gameObject);
            }
        }

        private static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray()) Deactivate(c);
            foreach (Transform child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf) DeactivateTree(child.gameObject);
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!Started || !mb._awoken || mb._destroyed) return;
            if (mb.enabled) Activate(mb);
            else if (mb._enabledSent)
            {
                mb._enabledSent = false;
                Send(mb, "OnDisable");
            }
        }

        #endregion // Activation

        #region Coroutines

        /// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
        internal static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c._routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Write(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
                more = false;
            }
            if (!more || c._done)
            {
                c._done = true;
                return;
            }
            object current = c._routine.Current;
            c._frame = Time.frameCount;
            c._awaited = null;
            c._resumeAt = 0;
            var wait = current as WaitForSeconds;
            if (wait != null) c._resumeAt = Time._time + wait._seconds;
            var nested = current as IEnumerator;
            if (nested != null) c._awaited = c._owner.StartCoroutine(nested);
            var co = current as Coroutine;
            if (co != null) c._awaited = co;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c._done || c._owner._destroyed || c._frame >= Time.frameCount) continue;
                if (c._awaited != null && !c._awaited._done) continue;
                if (Time._time + 1E-9 < c._resumeAt) continue;
                Step(c);
            }
            Coroutines.RemoveAll(c => c._done || c._owner._destroyed);
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in Coroutines)
            {
                if (ReferenceEquals(c._owner, mb)) c._done = true;
            }
        }

        #endregion // Coroutines

        #region Destroy

        private static void RunDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] batch = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    if (o._destroyed) continue;
                    var go = o as GameObject;
                    if ((object)go != null) DestroyGameObject(go);
                    else DestroyComponent((Component)o);
                }
            }
            Objects.RemoveAll(go => go._destroyed);
            Behaviours.RemoveAll(mb => mb._destroyed);
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) DeactivateTree(go);
            go.transform.SetParentRaw(null);
            DestroyTree(go);
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray()) DestroyComponent(c);
            foreach (Transform child in go.transform._children.ToArray()) DestroyTree(child.gameObject);
            go._destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            var mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                Deactivate(mb);
                StopCoroutines(mb);
                if (mb._awoken) Send(mb, "OnDestroy");
            }
            c._destroyed = true;
            c.OnDestroyed();
            if (!(c is Transform)) RemoveRef(c.gameObject._components, c);
        }

        /// <summary>List.Remove by reference (Object.Equals treats all destroyed objects as equal, like Unity).</summary>
        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        #endregion // Destroy
    }

    public static class Time
    {
        internal static double _time;
        internal static double _fixedTime;
        internal static double _realtime;
        internal static bool _inFixedStep;
        internal static int frameCount;
        private static float _deltaTime;

        /// <summary>Scaled frame time; fixedDeltaTime inside FixedUpdate and physics messages.</summary>
        public static float deltaTime { get { return _inFixedStep ? fixedDeltaTime : _deltaTime; } }
        public static float fixedDeltaTime { get; set; }
        public static float timeScale { get; set; }
        public static float time { get { return (float)(_inFixedStep ? _fixedTime : _time); } }
        /// <summary>
        /// This advances only by FrameTime in each Frame, not by the wall clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)_realtime; } }

        static Time() { Clear(); }

        internal static void Clear()
        {
            _time = _fixedTime = _realtime = 0;
            _deltaTime = 0f;
            _inFixedStep = false;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            _realtime += Loop.FrameTime;
            _deltaTime = Loop.FrameTime * timeScale;
            _time += _deltaTime;
        }
    }
}
