// Stand-in for Unity's InputActionRebindingExtensions (binding overrides, saved and loaded as JSON of the override paths; interactive rebinding that takes the next control pressed (InputSystem.PressControl) unless cancelled) and InputControlPath's readable names.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            InputBinding binding = action.bindingList[bindingIndex];
            binding.overridePath = path;
            action.bindingList[bindingIndex] = binding;
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            ApplyBindingOverride(action, bindingIndex, null);
        }

        public static void RemoveAllBindingOverrides(this InputActionAsset actions)
        {
            foreach (InputAction action in actions.actions.Values)
            {
                for (int i = 0; i < action.bindingList.Count; i++)
                {
                    RemoveBindingOverride(action, i);
                }
            }
        }

        // {"bindings": [{"action": name, "index": binding index, "path": override path}, ...]}
        public static string SaveBindingOverridesAsJson(this InputActionAsset actions)
        {
            // Each entry names its action and the binding's index in it, unlike Unity, which names
            // the binding by its id and also saves interaction and processor overrides.
            JArray list = new JArray();
            foreach (InputAction action in actions.actions.Values)
            {
                for (int i = 0; i < action.bindingList.Count; i++)
                {
                    if (action.bindingList[i].overridePath != null)
                    {
                        list.Add(new JObject
                        {
                            ["action"] = action.name,
                            ["index"] = i,
                            ["path"] = action.bindingList[i].overridePath
                        });
                    }
                }
            }
            return new JObject { ["bindings"] = list }.ToString();
        }

        public static void LoadBindingOverridesFromJson(this InputActionAsset actions, string json)
        {
            // Existing overrides are always cleared first, as Unity does by default; Unity also
            // lets the caller keep them.
            RemoveAllBindingOverrides(actions);
            JObject saved = JObject.Parse(json);
            if (!(saved["bindings"] is JArray list))
            {
                return;
            }
            foreach (JToken item in list)
            {
                InputAction action = actions.FindAction((string)item["action"]);
                int index = (int)item["index"];
                if (index >= 0 && index < action.bindingList.Count)
                {
                    ApplyBindingOverride(action, index, (string)item["path"]);
                }
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex)
        {
            return new RebindingOperation(action, bindingIndex);
        }

        public sealed class RebindingOperation : IDisposable
        {
            // The operations waiting for a control.
            private static readonly List<RebindingOperation> waiting = new List<RebindingOperation>();
            public InputAction action { get; }
            private readonly int bindingIndex;
            private readonly List<string> excluded = new List<string>();
            private Action<RebindingOperation> onComplete;
            private Action<RebindingOperation> onCancel;
            private float waitForAnother;
            private bool started;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                this.bindingIndex = bindingIndex;
            }

            // The first control pressed that is not excluded becomes the binding's override; true if one took it.
            internal static bool ControlPressed(string path)
            {
                bool taken = false;
                foreach (RebindingOperation operation in waiting.ToArray())
                {
                    if (operation.started && !operation.excluded.Contains(path))
                    {
                        operation.started = false;
                        waiting.Remove(operation);
                        operation.action.ApplyBindingOverride(operation.bindingIndex, path);
                        operation.onComplete?.Invoke(operation);
                        taken = true;
                    }
                }
                return taken;
            }

            public RebindingOperation WithControlsExcluding(string path)
            {
                // An excluded path must equal the pressed path exactly here, while Unity matches
                // excluded paths as control path patterns.
                excluded.Add(path);
                return this;
            }

            public RebindingOperation OnMatchWaitForAnother(float seconds)
            {
                // The seconds are stored but never read, so a match completes at once, unlike
                // Unity, which waits that long for a better match first.
                waitForAnother = seconds;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                onCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                started = true;
                waiting.Add(this);
                return this;
            }

            public void Cancel()
            {
                waiting.Remove(this);
                if (started)
                {
                    started = false;
                    onCancel?.Invoke(this);
                }
            }

            public void Dispose()
            {
                waiting.Remove(this);
                started = false;
            }
        }
    }

    public static class InputControlPath
    {
        [Flags]
        public enum HumanReadableStringOptions
        {
            OmitDevice = 1 << 1
        }

        // "<Keyboard>/leftShift" -> "Left Shift", "<Gamepad>/dpad/up" -> "D-Pad/Up" (with " [Keyboard]" unless OmitDevice).
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string device = null;
            string controls = path;
            if (path.StartsWith("<") && path.IndexOf('>') > 0)
            {
                device = path.Substring(1, path.IndexOf('>') - 1);
                controls = path.Substring(path.IndexOf('>') + 1).TrimStart('/');
            }
            List<string> parts = new List<string>();
            foreach (string part in controls.Split('/'))
            {
                parts.Add(Words(part));
            }
            string result = string.Join("/", parts);
            if (device != null && (options & HumanReadableStringOptions.OmitDevice) == 0)
            {
                result += " [" + device + "]";
            }
            return result;
        }

        /// <summary>
        /// Names come from splitting the path's camel case, not from the device layouts' display
        /// names as in Unity, so some may differ.
        /// </summary>
        private static string Words(string name)
        {
            if (name == "dpad")
            {
                return "D-Pad";
            }
            StringBuilder words = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0 && (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(name[i - 1]))))
                {
                    words.Append(' ');
                }
                words.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return words.ToString();
        }
    }
}
