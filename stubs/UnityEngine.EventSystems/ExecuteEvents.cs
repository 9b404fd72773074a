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

        internal static EventFunction<IPointerEnterHandler> pointerEnterHandler
        {
            get { return (handler, eventData) => handler.OnPointerEnter((PointerEventData)eventData); }
        }

        internal static EventFunction<IPointerExitHandler> pointerExitHandler
        {
            get { return (handler, eventData) => handler.OnPointerExit((PointerEventData)eventData); }
        }

        internal static EventFunction<ISubmitHandler> submitHandler
        {
            get { return (handler, eventData) => handler.OnSubmit(eventData); }
        }

        internal static EventFunction<ISelectHandler> selectHandler
        {
            get { return (handler, eventData) => handler.OnSelect(eventData); }
        }

        internal static EventFunction<IDeselectHandler> deselectHandler
        {
            get { return (handler, eventData) => handler.OnDeselect(eventData); }
        }

        internal static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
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
            foreach (T handler in handlers)
            {
                functor(handler, eventData);
            }
            return handlers.Count > 0;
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
