/*
 * Stand-in for the Unity engine's UI, event and event-system types, with only the members that
 * src/ calls: a pointer click is sent to the components of an active object that handle it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public bool raycastTarget = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        event UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call) => calls += call;

        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, while Unity keeps it on the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerClick = 4,
    }

    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        public List<Entry> triggers = new List<Entry>();

        public class Entry
        {
            public EventTriggerType eventID;
            public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            foreach (var entry in triggers.Where(entry => entry.eventID == EventTriggerType.PointerClick))
            {
                entry.callback.Invoke(eventData);
            }
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler =
            (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData);

        /// <summary>
        /// Calls functor on each component of an active target that implements T; true if any did.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            var handlers = target.activeInHierarchy ? target.components.OfType<T>().ToArray() : new T[0];
            foreach (var handler in handlers)
            {
                // An exception from a handler propagates here and stops the remaining handlers,
                // unlike Unity, which logs it and goes on to the next one.
                functor(handler, eventData);
            }
            return handlers.Length > 0;
        }
    }
}
