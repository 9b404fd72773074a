// Stand-in for Unity's UnityEngine.EventSystems.ExecuteEvents: sends an event to the handlers on an object or up its parents.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ICancelHandler> cancelHandler
        {
            get { return (handler, eventData) => handler.OnCancel(eventData); }
        }

        /// <summary>
        /// Unity makes all these handler properties public; here only cancelHandler is.
        /// </summary>
        internal static EventFunction<IPointerEnterHandler> pointerEnterHandler
        {
            // A wrong event-data type gives an InvalidCastException from the cast, where Unity's
            // check throws an ArgumentException.
            get { return (handler, eventData) => handler.OnPointerEnter((PointerEventData)eventData); }
        }

        internal static EventFunction<IPointerExitHandler> pointerExitHandler
        {
            get { return (handler, eventData) => handler.OnPointerExit((PointerEventData)eventData); }
        }

        internal static EventFunction<IPointerDownHandler> pointerDownHandler
        {
            get { return (handler, eventData) => handler.OnPointerDown((PointerEventData)eventData); }
        }

        internal static EventFunction<IPointerUpHandler> pointerUpHandler
        {
            get { return (handler, eventData) => handler.OnPointerUp((PointerEventData)eventData); }
        }

        internal static EventFunction<IPointerClickHandler> pointerClickHandler
        {
            get { return (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData); }
        }

        internal static EventFunction<ISubmitHandler> submitHandler
        {
            get { return (handler, eventData) => handler.OnSubmit(eventData); }
        }

        internal static EventFunction<IMoveHandler> moveHandler
        {
            get { return (handler, eventData) => handler.OnMove((AxisEventData)eventData); }
        }

        internal static EventFunction<ISelectHandler> selectHandler
        {
            get { return (handler, eventData) => handler.OnSelect(eventData); }
        }

        internal static EventFunction<IDeselectHandler> deselectHandler
        {
            get { return (handler, eventData) => handler.OnDeselect(eventData); }
        }

        /// <summary>
        /// Unlike Unity, an exception from a handler is not caught and logged here: it stops the
        /// remaining handlers and reaches the caller.
        /// </summary>
        internal static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                functor(handler, eventData);
            }
            return handlers.Count > 0;
        }

        // The object's handlers of the event that are on and in an active object.
        private static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            List<T> handlers = new List<T>();
            foreach (Component component in target.components)
            {
                if (component is T handler)
                {
                    Behaviour behaviour = component as Behaviour;
                    if (behaviour == null || behaviour.isActiveAndEnabled)
                    {
                        handlers.Add(handler);
                    }
                }
            }
            return handlers;
        }

        // The object or its nearest parent that handles the event.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            Transform t = root == null ? null : root.transform;
            while (t != null)
            {
                if (Execute(t.gameObject, eventData, callbackFunction))
                {
                    return t.gameObject;
                }
                t = t.parent;
            }
            return null;
        }
    }
}
