// Stand-in for Unity's Component, Behaviour and MonoBehaviour, for running the game's scripts without the engine.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectInternal;

        public GameObject gameObject => gameObjectInternal;

        public Transform transform => gameObjectInternal.transformInternal;

        public string tag => gameObjectInternal.tag;

        // Called right after AddComponent, before Awake, for the stand-in's own components to set themselves up.
        internal virtual void OnAddedInternal()
        {
        }

        public T GetComponent<T>()
        {
            return gameObjectInternal.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObjectInternal.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObjectInternal.GetComponentInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObjectInternal.GetComponentInParent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObjectInternal.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObjectInternal.GetComponentsInChildren<T>(includeInactive);
        }

        public bool CompareTag(string tag)
        {
            return gameObjectInternal.CompareTag(tag);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledInternal = true;
        // Awake has run; OnEnable has run and OnDisable not since; Start has run.
        internal bool awoken, live, started;

        public bool enabled
        {
            get { return enabledInternal; }
            set
            {
                if (enabledInternal == value) return;
                enabledInternal = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabledInternal && gameObjectInternal.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        // Unity stops by name only the coroutines started by name, which the scripts never do.
        public void StopCoroutine(string methodName)
        {
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Invoke(this, methodName, time);
        }

        public void CancelInvoke()
        {
            Engine.CancelInvoke(this);
        }
    }
}
