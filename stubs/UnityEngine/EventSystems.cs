// Stand-in for Unity's UnityEngine.EventSystems, for running the game's scripts without the engine.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        // Enabled event systems in the order they were enabled; the last one is current.
        internal static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        // Set by the host: whether the pointer is over a UI object (IsPointerOverGameObject).
        internal static bool pointerOverUI;

        // Set by the host: the UI objects under the pointer, front first (RaycastAll).
        internal static List<GameObject> hoveredObjects;

        public static EventSystem current
        {
            get
            {
                for (int i = enabledSystems.Count - 1; i >= 0; i--)
                {
                    EventSystem system = enabledSystems[i];
                    if (system != null)
                    {
                        return system;
                    }
                    enabledSystems.RemoveAt(i);
                }
                return null;
            }
        }

        /// <summary>
        /// This returns only the flag the host set, whatever pointer is asked about. Unity asks the
        /// input module whether that pointer is over a UI object.
        /// </summary>
        public bool IsPointerOverGameObject()
        {
            return pointerOverUI;
        }

        /// <summary>
        /// The pointer position in eventData is ignored. The results are hoveredObjects in the
        /// host's order, with only gameObject filled in. Unity raycasts at that position through
        /// every raycaster and also fills distance, module and the other fields.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (hoveredObjects == null)
            {
                return;
            }
            foreach (GameObject go in hoveredObjects)
            {
                if (go != null)
                {
                    raycastResults.Add(new RaycastResult { gameObject = go });
                }
            }
        }

        private void OnEnable()
        {
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
        }

        private void OnDisable()
        {
            enabledSystems.Remove(this);
        }

        internal static void ResetState()
        {
            enabledSystems.Clear();
            pointerOverUI = false;
            hoveredObjects = null;
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        internal EventSystem eventSystem;

        internal BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; internal set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerClick = 4
    }

    // Hovering or clicking it (the host calls the IPointer* handlers) runs the entries of that event type.
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public TriggerEvent callback = new TriggerEvent();
        }

        private List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get
            {
                if (m_Delegates == null)
                {
                    m_Delegates = new List<Entry>();
                }
                return m_Delegates;
            }
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerEnter, eventData);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerExit, eventData);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerClick, eventData);
        }

        internal void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry != null && entry.eventID == id && entry.callback != null)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }
    }
}
