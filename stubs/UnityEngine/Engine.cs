// Stand-in for the Unity engine's player loop: object registry, messages, frames and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every GameObject in one creation-ordered list and drives them through Step. Each frame
    /// runs Start for newly live scripts, then FixedUpdate, Update, coroutines, Invoke timers and
    /// LateUpdate, then end-of-frame coroutines. Queued destroys and a pending scene switch come
    /// last. Messages are found by reflection and cached per type and name, and an exception from
    /// one is added to exceptions while the frame goes on.
    /// </summary>
    internal static class Engine
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<string> sceneNames = new List<string>();
        internal static string ActiveSceneName = "";
        internal static string pendingScene;
        internal static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static readonly List<Exception> exceptions = new List<Exception>();

        private class InvokeTimer
        {
            internal MonoBehaviour target;
            internal string method;
            internal float due;
        }

        internal static void Reset(string scene)
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
            }
            objects.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingOperations.Clear();
            pendingScene = null;
            exceptions.Clear();
            sceneNames.Clear();
            ActiveSceneName = scene ?? "";
            SceneFor(ActiveSceneName);
            SceneManager.ResetState();
        }

        internal static Scene SceneFor(string name)
        {
            int index = -1;
            if (name != DontDestroyScene)
            {
                index = sceneNames.IndexOf(name);
                if (index < 0) { sceneNames.Add(name); index = sceneNames.Count - 1; }
            }
            return new Scene(name, index);
        }

        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (GameObject o in objects)
            {
                if (o == go) return i;
                if (o.transform.parent == null) i++;
            }
            return -1;
        }

        internal static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) { yield return g; continue; }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && c is T t) yield return t;
                }
            }
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (methods.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
                }
            }
            methods[key] = found;
            return found;
        }

        internal static void Call(Component target, string name, object arg = null)
        {
            if (!(target is MonoBehaviour mb) || target.destroyed) return;
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return;
            try
            {
                object[] args = m.GetParameters().Length == 1 ? new[] { arg } : null;
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // Update and Awake included, which Unity refuses to run as coroutines.
                if (m.Invoke(target, args) is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
            }
        }

        internal static void Report(Exception e)
        {
            exceptions.Add(e);
            Console.WriteLine("[Exception] " + e);
        }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || c.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabledInternal && !b.live && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                Call(b, "OnEnable");
            }
        }

        private static void Disable(Component c)
        {
            if (c is Behaviour b && b.live)
            {
                b.live = false;
                Call(b, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go);
            else Deactivate(go);
        }

        private static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Awaken(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf && go.activeInHierarchy) Activate(child.gameObject);
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Disable(c);
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObjectInternal == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabledInternal) Awaken(b);
            else Disable(b);
        }

        // ---- component setup ----

        internal static bool IsUiType(Type type)
        {
            string ns = type.Namespace ?? "";
            return ns == "UnityEngine.UI" || ns == "TMPro" || type == typeof(Canvas) || type == typeof(CanvasGroup);
        }

        internal static void MakeRectTransform(GameObject go)
        {
            Transform old = go.transformInternal;
            RectTransform rect = new RectTransform();
            rect.gameObjectInternal = go;
            old.CopyPlacementTo(rect);
            rect.parentInternal = old.parentInternal;
            rect.children = old.children;
            foreach (Transform child in rect.children) child.parentInternal = rect;
            if (old.parentInternal != null)
            {
                List<Transform> siblings = old.parentInternal.children;
                siblings[siblings.IndexOf(old)] = rect;
            }
            go.components[go.components.IndexOf(old)] = rect;
            go.transformInternal = rect;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        internal static IEnumerable<FieldInfo> Fields(Type type, Type stop)
        {
            for (Type t = type; t != null && t != stop; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
            }
        }

        // Unity deserializes a script's serialized strings, arrays, lists and serializable classes as empty, never null.
        internal static void InitSerializedFields(object target)
        {
            if (target.GetType().Assembly == typeof(Engine).Assembly) return;
            foreach (FieldInfo f in Fields(target.GetType(), typeof(MonoBehaviour)))
            {
                if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                object value = EmptyValue(f.FieldType);
                if (value != null) f.SetValue(target, value);
            }
        }

        private static object EmptyValue(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsValueType) return null;
            if (t.IsSerializable || typeof(Events.UnityEventBase).IsAssignableFrom(t))
            {
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
                object v = Activator.CreateInstance(t, true);
                if (!typeof(Events.UnityEventBase).IsAssignableFrom(t)) InitSerializedFields(v);
                return v;
            }
            return null;
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                Transform p = go.transform.parent;
                if (p != null) p.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform destroys its whole GameObject here, unlike Unity, which
                // refuses and logs an error.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                Disable(c);
                if (c is Behaviour b && b.awoken) Call(c, "OnDestroy");
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.awoken) Call(c, "OnDestroy");
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == owner) co.done = true;
            }
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    co.done = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.Wait(current);
                return;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed) { co.done = true; continue; }
                if (co.Ready(endOfFrame)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Invoke(MonoBehaviour target, string method, float time)
        {
            invokes.Add(new InvokeTimer { target = target, method = method, due = Time.time + time });
        }

        internal static void CancelInvoke(MonoBehaviour target)
        {
            invokes.RemoveAll(timer => ReferenceEquals(timer.target, target));
        }

        private static void RunInvokes()
        {
            foreach (InvokeTimer timer in invokes.ToArray())
            {
                if (timer.target.destroyed) { invokes.Remove(timer); continue; }
                if (Time.time < timer.due) continue;
                invokes.Remove(timer);
                Call(timer.target, timer.method);
            }
        }

        // ---- the frame ----

        private static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        private static int Order(Behaviour b)
        {
            Type type = b.GetType();
            if (!orders.TryGetValue(type, out int order))
            {
                DefaultExecutionOrder attr = type.GetCustomAttribute<DefaultExecutionOrder>(true);
                orders[type] = order = attr == null ? 0 : attr.order;
            }
            return order;
        }

        // The live scripts in creation order, stably sorted by DefaultExecutionOrder.
        private static List<Behaviour> LiveBehaviours()
        {
            List<Behaviour> list = new List<Behaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour b && b.live) list.Add(b);
                }
            }
            return list.OrderBy(Order).ToList();
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (Behaviour b in LiveBehaviours())
                {
                    if (b.started || !b.live || b.destroyed) continue;
                    b.started = true;
                    any = true;
                    Call(b, "Start");
                }
                if (!any) return;
            }
        }

        private static void Broadcast(string message)
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (b.started && b.live && !b.destroyed) Call(b, message);
            }
        }

        internal static void Step(float dt)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            RunStarts();
            if (Input.GetMouseButtonDown(0)) Physics2D.MouseDownInternal();
            // FixedUpdate runs exactly once per frame with the frame's delta, and not at all when
            // the delta is zero, unlike Unity, which runs it zero or more times per frame at a
            // fixed step.
            if (Time.deltaTime > 0f)
            {
                Broadcast("FixedUpdate");
                Physics2D.StepInternal(Time.deltaTime);
            }
            Broadcast("Update");
            Video.VideoPlayer.TickAll();
            RunCoroutines(false);
            RunInvokes();
            Animator.StepInternal();
            Broadcast("LateUpdate");
            RunCoroutines(true);
            EndOfFrame();
            Input.EndFrame();
        }

        private static void EndOfFrame()
        {
            for (int guard = 0; destroyQueue.Count > 0 && guard < 10; guard++)
            {
                Object[] queue = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
            // A scene switch here only destroys the old root objects outside DontDestroyOnLoad,
            // renames the active scene and completes every pending operation at once. This step
            // builds none of the new scene's contents, which Unity would load from the scene
            // itself.
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.destroyed && go.transform.parent == null && go.sceneName != DontDestroyScene) DestroyNow(go);
                }
                ActiveSceneName = scene;
                foreach (AsyncOperation op in pendingOperations) op.isDoneInternal = true;
                pendingOperations.Clear();
                SceneManager.RaiseLoaded(SceneFor(scene));
            }
        }

        internal static void ApplicationFocus(bool focused)
        {
            foreach (Behaviour b in LiveBehaviours()) Call(b, "OnApplicationFocus", focused);
        }
    }
}
