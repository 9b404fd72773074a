// Stand-in for Unity's input devices and controls (InputControl, InputDevice, Pointer, Mouse, Vector2Control), the InputSystem's onAnyButtonPress (and a control pressed, held or moved, which switches the players' control scheme to its device's and actuates the actions bound to it; a mouse button's press and release also go to the UI input module) and the Utilities' ReadOnlyArray and Observable.Call: no real devices; the mouse always exists and rests where the player points it (at (0, 0) until then).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
    }

    public abstract class InputDevice : InputControl
    {
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();
    }

    public static class InputSystem
    {
        private static readonly AnyButtonPress anyButtonPress = new AnyButtonPress();

        public static IObservable<InputControl> onAnyButtonPress
        {
            get { return anyButtonPress; }
        }

        // The controls held or moved from rest (SetControl), by path.
        private static readonly Dictionary<string, object> controls = new Dictionary<string, object>();

        // Stand-in only: the player presses and releases the device control at this path
        // ("<Keyboard>/k"), switching the control scheme as SetControl does. A started interactive
        // rebinding takes the press; otherwise the control is held and let go again (SetControl).
        // Any button press is seen.
        public static void PressControl(string path)
        {
            SwitchScheme(path);
            bool taken = InputActionRebindingExtensions.RebindingOperation.ControlPressed(path);
            AnyButtonPressed();
            if (taken)
            {
                return;
            }
            SetControl(path, 1f);
            SetControl(path, 0f);
        }

        // Stand-in only: the device control at this path takes this value until the next: a key
        // or button held (1f) or let go (0f), a stick tilted (a Vector2) or let go (Vector2.zero).
        // As PlayerInput's automatic switch does, each player's control scheme becomes the
        // device's ("Gamepad" for the pad, the keyboard's for a key or the mouse). Each action of
        // the players' actions that a binding puts on the control takes the value; one whose
        // composite has it as a part (a 2D vector's up, down, left and right) takes the sum of the
        // directions of its parts held, at most 1 long. A mouse button's press and release then go
        // to the UI input module.
        public static void SetControl(string path, object value)
        {
            SwitchScheme(path);
            controls[path] = value;
            foreach (PlayerInput player in Object.FindObjectsOfType<PlayerInput>())
            {
                foreach (InputAction action in new List<InputAction>(player.actions.actions.Values))
                {
                    if (action.bindingList.Exists(binding => binding.effectivePath == path && binding.isPartOfComposite))
                    {
                        Vector2 sum = Vector2.zero;
                        foreach (InputBinding part in action.bindingList.FindAll(binding =>
                            binding.isPartOfComposite && controls.TryGetValue(binding.effectivePath, out object held) && held is float pressed && pressed > 0f))
                        {
                            sum += part.name == "up" ? new Vector2(0f, 1f) : part.name == "down" ? new Vector2(0f, -1f) : part.name == "left" ? new Vector2(-1f, 0f) : new Vector2(1f, 0f);
                        }
                        action.Trigger(sum.magnitude > 1f ? sum.normalized : sum);
                    }
                    else if (action.bindingList.Exists(binding => binding.effectivePath == path))
                    {
                        action.Trigger(value);
                    }
                }
            }
            if (path == "<Mouse>/leftButton" || path == "<Mouse>/rightButton")
            {
                foreach (UI.InputSystemUIInputModule module in Object.FindObjectsOfType<UI.InputSystemUIInputModule>())
                {
                    module.MouseButton(path == "<Mouse>/leftButton" ? EventSystems.PointerEventData.InputButton.Left : EventSystems.PointerEventData.InputButton.Right, (float)value > 0f);
                }
            }
        }

        private static void SwitchScheme(string path)
        {
            foreach (PlayerInput player in Object.FindObjectsOfType<PlayerInput>())
            {
                player.currentControlScheme = path.StartsWith("<Gamepad>") ? "Gamepad" : "Mouse And Keyboard";
            }
        }

        // Stand-in only: the player points the mouse at this screen position. As PlayerInput's
        // automatic switch does for a device in use, each player's control scheme becomes the mouse's.
        public static void MovePointer(Vector2 position)
        {
            SwitchScheme("<Mouse>/position");
            Mouse.current.position.value = position;
        }

        internal static void AnyButtonPressed()
        {
            foreach (IObserver<InputControl> observer in anyButtonPress.observers.ToArray())
            {
                observer.OnNext(null);
            }
        }

        private sealed class AnyButtonPress : IObservable<InputControl>
        {
            internal readonly List<IObserver<InputControl>> observers = new List<IObserver<InputControl>>();

            public IDisposable Subscribe(IObserver<InputControl> observer)
            {
                observers.Add(observer);
                return new Subscription(() => observers.Remove(observer));
            }
        }

        private sealed class Subscription : IDisposable
        {
            private readonly Action remove;

            internal Subscription(Action remove)
            {
                this.remove = remove;
            }

            public void Dispose()
            {
                remove();
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl
    {
        internal Vector2 value;

        public Vector2 ReadValue()
        {
            return value;
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] array;

        internal ReadOnlyArray(TValue[] array)
        {
            this.array = array;
        }

        public int Count
        {
            get { return array == null ? 0 : array.Length; }
        }

        public TValue this[int index]
        {
            get { return array[index]; }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class Observable
    {
        public static IDisposable Call<TValue>(this IObservable<TValue> source, Action<TValue> action)
        {
            return source.Subscribe(new CallObserver<TValue>(action));
        }

        private sealed class CallObserver<TValue> : IObserver<TValue>
        {
            private readonly Action<TValue> action;

            internal CallObserver(Action<TValue> action)
            {
                this.action = action;
            }

            public void OnNext(TValue value)
            {
                action(value);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
