// Stand-in for Unity's input devices and controls (InputControl, InputDevice, Pointer, Mouse, Vector2Control), the InputSystem's onAnyButtonPress (and a control press, which switches the players' control scheme to its device's and triggers the actions bound to it) and the Utilities' ReadOnlyArray and Observable.Call: no real devices; the mouse always exists and rests where the player points it (at (0, 0) until then).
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

        // Stand-in only: the player presses and releases the device control at this path
        // ("<Keyboard>/k"). As PlayerInput's automatic switch does, each player's control scheme
        // becomes the device's ("Gamepad" for the pad, the keyboard's for a key or the mouse). A
        // started interactive rebinding takes the press; otherwise a mouse press goes to the UI
        // input module, and each action of the players' actions that a binding puts on the control
        // is triggered. Any button press is seen.
        public static void PressControl(string path)
        {
            foreach (PlayerInput player in Object.FindObjectsOfType<PlayerInput>())
            {
                player.currentControlScheme = path.StartsWith("<Gamepad>") ? "Gamepad" : "Mouse And Keyboard";
            }
            bool taken = InputActionRebindingExtensions.RebindingOperation.ControlPressed(path);
            AnyButtonPressed();
            if (taken)
            {
                return;
            }
            if (path.StartsWith("<Mouse>"))
            {
                foreach (UI.InputSystemUIInputModule module in Object.FindObjectsOfType<UI.InputSystemUIInputModule>())
                {
                    module.MousePressed();
                }
            }
            foreach (PlayerInput player in Object.FindObjectsOfType<PlayerInput>())
            {
                foreach (InputAction action in new List<InputAction>(player.actions.actions.Values))
                {
                    if (action.bindingList.Exists(binding => binding.effectivePath == path))
                    {
                        action.Trigger();
                    }
                }
            }
        }

        // Stand-in only: the player points the mouse at this screen position.
        public static void MovePointer(Vector2 position)
        {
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
