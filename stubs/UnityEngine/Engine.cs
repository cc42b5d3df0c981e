// Stand-in for Unity's player loop: message order, coroutines, Invoke, Instantiate's copy, Destroy, scene loads and the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class Messages
        {
            /// <summary>
            /// Only these messages are looked up, so others Unity sends, such as OnDestroy,
            /// OnTriggerExit or OnCollisionEnter, never reach a script here.
            /// </summary>
            internal MethodInfo awake, onEnable, start, fixedUpdate, update, lateUpdate, onDisable, onTriggerEnter, onApplicationPause, onApplicationQuit, onGUI;
        }

        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal const float FixedStep = 0.02f;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static bool building;
        internal static int frame;
        internal static int errors;
        static int suspended;
        static double fixedTime;
        static string pendingScene;
        static bool anyDestroyed;
        static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        static List<Tuple<MonoBehaviour, string, double>> invokes = new List<Tuple<MonoBehaviour, string, double>>();
        static List<KeyValuePair<int, Action>> later = new List<KeyValuePair<int, Action>>();
        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>Drops the whole world, kept objects too, and every stand-in's state.</summary>
        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); startQueue.Clear(); coroutines.Clear(); destroyQueue.Clear(); invokes.Clear(); later.Clear();
            frame = 0; errors = 0; fixedTime = 0; pendingScene = null; building = false; suspended = 0;
            Time.Reset();
            Physics.Reset();
            PlayerPrefs.Reset();
            Input.Reset();
            GUI.texts.Clear();
            Application.Reset();
            Camera.all.Clear();
            RenderSettings.fog = false;
            QualitySettings.vSyncCount = 0;
            foreach (Action reset in resets) reset();
        }

        /// <summary>Stand-ins outside the engine register here what Reset must clear.</summary>
        internal static readonly List<Action> resets = new List<Action>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, Members);
                if (m != null) return m;
            }
            return null;
        }

        static Messages MessagesOf(Type type)
        {
            if (!messageCache.TryGetValue(type, out Messages m))
            {
                m = new Messages
                {
                    awake = FindMethod(type, "Awake"), onEnable = FindMethod(type, "OnEnable"), start = FindMethod(type, "Start"),
                    fixedUpdate = FindMethod(type, "FixedUpdate"), update = FindMethod(type, "Update"), lateUpdate = FindMethod(type, "LateUpdate"),
                    onDisable = FindMethod(type, "OnDisable"), onTriggerEnter = FindMethod(type, "OnTriggerEnter"),
                    onApplicationPause = FindMethod(type, "OnApplicationPause"), onApplicationQuit = FindMethod(type, "OnApplicationQuit"),
                    onGUI = FindMethod(type, "OnGUI"),
                };
                messageCache[type] = m;
            }
            return m;
        }

        static Action Bind(MonoBehaviour mb, MethodInfo m)
        {
            return m == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.messages = MessagesOf(mb.GetType());
                mb.update = Bind(mb, mb.messages.update);
                mb.fixedUpdate = Bind(mb, mb.messages.fixedUpdate);
                mb.lateUpdate = Bind(mb, mb.messages.lateUpdate);
                mb.onGUI = Bind(mb, mb.messages.onGUI);
                behaviours.Add(mb);
            }
            else if (c is Collider col) Physics.colliders.Add(col);
            else if (c is Rigidbody rb) Physics.bodies.Add(rb);
            else if (c is Camera cam) Camera.all.Add(cam);
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            errors++;
            Console.WriteLine("[exception] " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        internal static object Call(MonoBehaviour mb, MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(mb, args.Length == 0 ? null : args); }
            catch (Exception e) { LogException(e); return null; }
        }

        static void Call(Action a)
        {
            try { a(); }
            catch (Exception e) { LogException(e); }
        }

        /// <summary>Sends Awake, OnEnable and OnDisable as the object's state now asks, as Unity does.</summary>
        internal static void Sync(MonoBehaviour mb)
        {
            if (building || suspended > 0 || mb.destroyed) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, mb.messages.awake);
                active = !mb.destroyed && mb.gameObject.activeInHierarchy;
            }
            bool live = active && mb.enabled;
            if (live && !mb.live)
            {
                mb.live = true;
                Call(mb, mb.messages.onEnable);
                if (!mb.started && !mb.queued) { mb.queued = true; startQueue.Add(mb); }
            }
            else if (!live) Disable(mb, !active);
        }

        /// <summary>OnDisable if it was live; an inactive or destroyed object's coroutines stop too.</summary>
        static void Disable(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb.live) { mb.live = false; Call(mb, mb.messages.onDisable); }
            if (stopCoroutines) mb.StopAllCoroutines();
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb) Sync(mb);
            foreach (Transform child in go.transform.children.ToArray())
                SyncTree(child.gameObject);
        }

        /// <summary>Runs the Awakes and OnEnables held while a scene was built, in creation order.</summary>
        static void Flush()
        {
            building = false;
            foreach (MonoBehaviour mb in behaviours.ToArray()) Sync(mb);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            owner.routines.Add(c);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e)
            {
                c.done = true;
                LogException(e);
                return;
            }
            c.wait = c.routine.Current;
            c.frame = frame;
            if (c.wait is WaitForSeconds w) c.resumeAt = Time.now + w.seconds;
            else if (c.wait is WaitForSecondsRealtime r) c.resumeAt = Time.now + r.seconds;
        }

        static bool Ready(Coroutine c)
        {
            // Realtime waits run on the same game clock as scaled waits here; in Unity
            // WaitForSecondsRealtime ignores Time.timeScale.
            if (c.wait is WaitForSeconds || c.wait is WaitForSecondsRealtime) return Time.now >= c.resumeAt - 1e-4;
            if (c.wait is WaitForEndOfFrame) return false;
            if (frame <= c.frame) return false;
            // Any other yielded value, a nested Coroutine or IEnumerator included, resumes one
            // frame later here, whereas Unity waits for a nested coroutine to finish.
            return !(c.wait is WaitUntil u) || u.predicate();
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            int count = coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done) continue;
                bool ready;
                try { ready = endOfFrame ? c.wait is WaitForEndOfFrame : Ready(c); }
                catch (Exception e) { LogException(e); c.done = true; continue; }
                if (ready) Step(c);
            }
        }

        internal static void Invoke(MonoBehaviour mb, string methodName, float time)
        {
            invokes.Add(Tuple.Create(mb, methodName, Time.now + time));
        }

        /// <summary>Runs the action in the next frame, as a service's answer arrives.</summary>
        internal static void NextFrame(Action action)
        {
            later.Add(new KeyValuePair<int, Action>(frame, action));
        }

        static void RunInvokes()
        {
            foreach (var call in later.ToArray())
            {
                if (call.Key >= frame) continue;
                later.Remove(call);
                Call(call.Value);
            }

            foreach (var inv in invokes.ToArray())
            {
                if (Time.now < inv.Item3 - 1e-4) continue;
                invokes.Remove(inv);
                if (inv.Item1 != null) Call(inv.Item1, FindMethod(inv.Item1.GetType(), inv.Item2));
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.now + delay));
        }

        static void RunDestroys()
        {
            if (destroyQueue.Count == 0) return;
            foreach (var d in destroyQueue.ToArray())
            {
                if (Time.now < d.Value - 1e-4) continue;
                destroyQueue.Remove(d);
                DestroyNow(d.Key);
            }
        }

        /// <summary>
        /// No OnDestroy is sent here, unlike Unity, which calls it on each script of a destroyed
        /// object that had been active.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            anyDestroyed = true;
            if (obj is GameObject go)
            {
                Disable(go);
                go.transform.SetParent(null);
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) Disable(mb, true);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Disable(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb) Disable(mb, true);
            foreach (Transform child in go.transform.children.ToArray()) Disable(child.gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        internal static void LoadScene(string name) { pendingScene = name; }

        /// <summary>Destroys every root not kept by DontDestroyOnLoad and runs the named scene's builder.</summary>
        internal static void Load(string name)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keep) DestroyNow(go);
            Compact();
            Console.WriteLine("[scene] " + name);
            building = true;
            // An unknown scene name throws KeyNotFoundException here; Unity logs an error instead.
            try { scenes[name](); }
            finally { building = false; }
            Physics.dirty = true;
            Flush();
            RunDestroys();
            Compact();
        }

        static void Compact()
        {
            if (!anyDestroyed) return;
            anyDestroyed = false;
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => i.Item1.destroyed);
        }

        /// <summary>One frame of the player loop, time moving by 1/targetFrameRate.</summary>
        internal static void Frame()
        {
            frame++;
            // Each frame lasts exactly 1/targetFrameRate, or 1/30 s when it is unset, rather than
            // the real elapsed time Unity measures; at 60 every frame adds about 0.0167 s.
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
            float dt = 1f / rate;
            Time.now += dt;
            // deltaTime gets the unscaled step too, unlike Unity, where it is multiplied by
            // Time.timeScale.
            Time.deltaTime = Time.unscaledDeltaTime = dt;

            while (startQueue.Count > 0)
            {
                MonoBehaviour[] queue = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in queue)
                {
                    mb.queued = false;
                    if (mb.destroyed || !mb.live || mb.started) continue;
                    mb.started = true;
                    if (Call(mb, mb.messages.start) is IEnumerator routine) StartCoroutine(mb, routine, null);
                }
            }

            while (fixedTime + FixedStep <= Time.now + 1e-6)
            {
                fixedTime += FixedStep;
                Time.deltaTime = FixedStep;
                Each(b => b.fixedUpdate);
                Physics.Simulate(FixedStep);
            }
            Time.deltaTime = dt;

            Each(b => b.update);
            ResumeCoroutines(false);
            RunInvokes();
            Each(b => b.lateUpdate);
            GUI.texts.Clear();
            // OnGUI runs once per frame here; Unity may call it several times a frame, once per
            // GUI event such as layout and repaint.
            Each(b => b.onGUI);
            ResumeCoroutines(true);
            RunDestroys();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                Load(name);
            }
            Compact();
            coroutines.RemoveAll(c => c.done);
        }

        static void Each(Func<MonoBehaviour, Action> message)
        {
            int count = behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (!mb.live || !mb.started) continue;
                Action a = message(mb);
                if (a != null) Call(a);
            }
        }

        internal static void Run(float seconds)
        {
            double end = Time.now + seconds - 1e-4;
            while (Time.now < end && !Application.quitting) Frame();
        }

        /// <summary>Sends a message with its arguments to every live script, as OnApplicationPause and OnApplicationQuit go.</summary>
        internal static void Send(Func<Messages, MethodInfo> message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.live) Call(mb, message(mb.messages), args);
        }

        internal static void SendTrigger(GameObject go, Collider other)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.live && mb.messages.onTriggerEnter != null) Call(mb, mb.messages.onTriggerEnter, other);
        }

        /// <summary>Instantiate: copies the hierarchy with every serialized field; references into it point into the copy.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            suspended++;
            GameObject copy;
            try
            {
                copy = CloneObject(original, parent, map);
                foreach (var pair in map)
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
            }
            finally { suspended--; }
            SyncTree(copy);
            return copy;
        }

        static GameObject CloneObject(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { layer = original.layer, self = original.self };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                var dup = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(dup);
                map[c] = dup;
            }
            foreach (Transform child in original.transform.children)
                CloneObject(child.gameObject, copy.transform, map);
            return copy;
        }

        static List<FieldInfo> SerializedFields(Type type)
        {
            if (!fieldCache.TryGetValue(type, out List<FieldInfo> list))
            {
                list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Members))
                        if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                            list.Add(f);
                fieldCache[type] = list;
            }
            return list;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            // Delegates are shared with the copy here, while Unity does not serialize delegate
            // fields, so an instantiated copy would keep only what its constructor sets.
            if (t.IsValueType || value is string || value is Delegate) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = Activator.CreateInstance(t, true);
                CopyFields(value, copy, map);
                return copy;
            }
            // A public field of a type that is neither [Serializable] nor handled above, a
            // Dictionary for example, is shared by reference here; Unity does not serialize it, so
            // the copy keeps its own initial value.
            return value;
        }
    }
}
