// Stand-in for Unity's GameObject, for running the game's scripts without the engine.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformInternal;
        internal bool activeSelfInternal = true;
        internal bool isAsset;
        internal string sceneName;
        internal int layer;
        private string tagValue = "Untagged";

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transformInternal = rect ? new RectTransform() : new Transform();
            transformInternal.gameObjectInternal = this;
            this.components.Add(transformInternal);
            sceneName = Engine.ActiveSceneName;
            Engine.objects.Add(this);
            foreach (Type t in components)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
            }
        }

        // Used by cloning: an object that is not yet registered with the scene.
        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            transformInternal = transform;
            transformInternal.gameObjectInternal = this;
            components.Add(transformInternal);
        }

        public GameObject gameObject => this;

        public Transform transform => transformInternal;

        public Scene scene
        {
            get
            {
                Transform root = transformInternal;
                while (root.parent != null) root = root.parent;
                return Engine.SceneFor(root.gameObject.sceneName);
            }
        }

        public bool activeSelf => activeSelfInternal;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset || !activeSelfInternal) return false;
                Transform p = transformInternal.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public string tag
        {
            get { return tagValue; }
            // Any string is taken here, and null becomes Untagged. Unity throws for a tag that is
            // not defined in the project.
            set { tagValue = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            return tagValue == tag;
        }

        public void SetActive(bool value)
        {
            if (activeSelfInternal == value) return;
            bool was = activeInHierarchy;
            activeSelfInternal = value;
            Engine.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in req.types)
                {
                    if (needed != null && GetComponentByType(needed) == null) AddComponent(needed);
                }
            }
            if (Engine.IsUiType(type) && !(transformInternal is RectTransform)) Engine.MakeRectTransform(this);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectInternal = this;
            Engine.InitSerializedFields(c);
            components.Add(c);
            c.OnAddedInternal();
            if (activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        // Calls a message by name on every script of this object, disabled ones too, as Unity does for physics messages.
        internal void Send(string method, object arg)
        {
            foreach (Component c in components.ToArray()) Engine.Call(c, method, arg);
        }

        internal Component GetComponentByType(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t) return t;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in EnumerateInChildren<T>(includeInactive)) return t;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return new List<T>(EnumerateInChildren<T>(includeInactive)).ToArray();
        }

        internal IEnumerable<T> EnumerateInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in components.ToArray())
            {
                if (!c.destroyed && c is T t) yield return t;
            }
            foreach (Transform child in transformInternal.children.ToArray())
            {
                foreach (T t in child.gameObject.EnumerateInChildren<T>(includeInactive)) yield return t;
            }
        }

        /// <summary>
        /// Inactive objects on the way up are searched too. Unity's GetComponentInParent without
        /// includeInactive returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformInternal; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null && !(found is Object o && IsNull(o))) return found;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.destroyed || go.name != first || !go.activeInHierarchy) continue;
                if (rooted && go.transform.parent != null) continue;
                if (slash < 0) return go;
                Transform found = go.transform.Find(path.Substring(slash + 1));
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag that is not defined, or null, just gives an empty array here. Unity throws when
        /// the tag is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.destroyed && go.activeInHierarchy && go.CompareTag(tag)) found.Add(go);
            }
            return found.ToArray();
        }
    }
}
