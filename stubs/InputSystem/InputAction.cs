// Stand-in for Unity's InputAction, InputActionType, InputBinding (a composite's too) and InputActionAsset: named actions that hold bindings (with overrides) and raise started/performed/canceled when a control bound to them moves (InputSystem.SetControl).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value
    }

    public struct InputBinding
    {
        internal string path;
        internal string overridePath;

        public string name { get; internal set; }

        public string groups { get; internal set; }

        public string effectivePath
        {
            get { return overridePath ?? path; }
        }

        public bool isComposite { get; internal set; }

        public bool isPartOfComposite { get; internal set; }
    }

    public sealed class InputAction
    {
        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        /// <summary>
        /// Actions start enabled in this stub. Unity's actions stay disabled until Enable is
        /// called.
        /// </summary>
        private bool enabled = true;
        private bool inProgress;
        private object current;

        internal InputAction(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public InputActionType type
        {
            // This is fixed at Value whatever the setup. In Unity the type comes from the action's
            // definition.
            get { return InputActionType.Value; }
        }

        public ReadOnlyArray<InputBinding> bindings
        {
            get { return new ReadOnlyArray<InputBinding>(bindingList.ToArray()); }
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public TValue ReadValue<TValue>()
        {
            return CallbackContext.Convert<TValue>(current);
        }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
            if (inProgress)
            {
                inProgress = false;
                current = null;
                canceled?.Invoke(new CallbackContext(null));
            }
        }

        // The binding setup that the actions asset holds in Unity (InputActionSetupExtensions.AddBinding there).
        public void AddBinding(string path, string groups = null)
        {
            bindingList.Add(new InputBinding { path = path, groups = groups });
        }

        // As AddBinding, a composite ("2DVector") whose parts With adds after it.
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            bindingList.Add(new InputBinding { path = composite, groups = string.Empty, isComposite = true });
            return new CompositeSyntax(this);
        }

        // The action's control moves to value (InputSystem.SetControl). A value at rest (0, Vector2.zero, false)
        // cancels the action if it was in progress; any other value starts it (if not yet in progress) and performs it.
        internal void Trigger(object value)
        {
            if (!enabled)
            {
                return;
            }
            Type valueType = value.GetType();
            if (valueType.IsValueType && value.Equals(Activator.CreateInstance(valueType)))
            {
                if (inProgress)
                {
                    inProgress = false;
                    current = null;
                    canceled?.Invoke(new CallbackContext(value));
                }
                return;
            }
            current = value;
            InputSystem.AnyButtonPressed();
            if (!inProgress)
            {
                inProgress = true;
                started?.Invoke(new CallbackContext(value));
            }
            performed?.Invoke(new CallbackContext(value));
        }

        public struct CompositeSyntax
        {
            private readonly InputAction action;

            internal CompositeSyntax(InputAction action)
            {
                this.action = action;
            }

            public CompositeSyntax With(string name, string binding, string groups = null)
            {
                action.bindingList.Add(new InputBinding { name = name, path = binding, groups = groups, isPartOfComposite = true });
                return this;
            }
        }

        public struct CallbackContext
        {
            private readonly object value;

            internal CallbackContext(object value)
            {
                this.value = value;
            }

            public TValue ReadValue<TValue>()
            {
                return Convert<TValue>(value);
            }

            internal static TValue Convert<TValue>(object value)
            {
                if (value is TValue same)
                {
                    return same;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)))
                {
                    return (TValue)System.Convert.ChangeType(value, typeof(TValue), CultureInfo.InvariantCulture);
                }
                // This stub gives default for a value it cannot convert. Unity's ReadValue throws
                // an InvalidOperationException when the requested type does not match the
                // control's value type.
                return default(TValue);
            }
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly Dictionary<string, InputAction> actions = new Dictionary<string, InputAction>();

        public InputAction this[string actionNameOrId]
        {
            get { return FindAction(actionNameOrId); }
        }

        // An action is created the first time it is looked up, so the code's wiring always finds it.
        public InputAction FindAction(string actionNameOrId)
        {
            // Unity's FindAction returns null for a name the asset does not hold, and its indexer
            // throws.
            if (!actions.TryGetValue(actionNameOrId, out InputAction action))
            {
                action = new InputAction(actionNameOrId);
                actions[actionNameOrId] = action;
            }
            return action;
        }
    }
}
