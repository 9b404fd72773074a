// Stand-in for Unity's animation types (Animator, RuntimeAnimatorController, AnimatorStateInfo, AnimatorClipInfo, AnimationClip, AnimationEvent, StateMachineBehaviour): parameters and the played state are held; nothing is animated, but a clip that plays fires its events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private State held;
        // The animators whose clip is playing, evaluated each frame after the scripts' Update.
        private static readonly List<Animator> playing = new List<Animator>();

        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // Parameters and the played state; a copy made by Instantiate (which shares this object) starts afresh, as in Unity.
        private sealed class State
        {
            internal object owner;
            internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
            internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
            internal readonly Dictionary<string, int> ints = new Dictionary<string, int>();
            internal readonly HashSet<string> triggers = new HashSet<string>();
            internal string stateName;
            internal int stateHash;
            internal AnimationClip clip;
            internal float clipTime;
        }

        private State state
        {
            get
            {
                if (held == null || !ReferenceEquals(held.owner, this))
                {
                    held = new State { owner = this };
                }
                return held;
            }
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name ?? "")
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }

        public void SetFloat(string name, float value)
        {
            state.floats[name] = value;
        }

        public float GetFloat(string name)
        {
            state.floats.TryGetValue(name, out float value);
            return value;
        }

        public void SetBool(string name, bool value)
        {
            state.bools[name] = value;
        }

        public void SetInteger(string name, int value)
        {
            bool had = state.ints.TryGetValue(name, out int previous);
            state.ints[name] = value;
            // The controller's parameter taking a new value enters the state of that value (as a
            // transition from Any State does), which plays its clip from the start.
            RuntimeAnimatorController controller = runtimeAnimatorController;
            if (controller != null && name == controller.Parameter && (!had || previous != value))
            {
                controller.States.TryGetValue(value, out AnimationClip clip);
                state.clip = clip;
                state.clipTime = 0f;
                state.stateName = clip == null ? null : clip.name;
                if (clip != null && !playing.Contains(this))
                {
                    playing.Add(this);
                }
            }
        }

        public int GetInteger(string name)
        {
            state.ints.TryGetValue(name, out int value);
            return value;
        }

        public void SetTrigger(string name)
        {
            state.triggers.Add(name);
        }

        public void Play(string stateName)
        {
            state.stateName = stateName;
            state.stateHash = StringToHash(stateName);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (stateNameHash != 0 && stateNameHash != state.stateHash)
            {
                state.stateName = null;
                state.stateHash = stateNameHash;
            }
        }

        public int GetLayerIndex(string layerName)
        {
            return layerName == "Base Layer" ? 0 : -1;
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (layerIndex != 0 || state.stateName == null)
            {
                return new AnimatorClipInfo[0];
            }
            if (state.clip != null)
            {
                return new[] { new AnimatorClipInfo(state.clip) };
            }
            AnimationClip clip = new AnimationClip();
            clip.name = state.stateName;
            return new[] { new AnimatorClipInfo(clip) };
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        // (Not Unity's API: its engine does this.) Each active animator's clip moves on by the
        // frame's scaled time, and each event that it passes calls its function on the animator's
        // object.
        internal static void RunFrame()
        {
            foreach (Animator animator in playing.ToArray())
            {
                State played = animator.held;
                if (animator == null || played == null || !ReferenceEquals(played.owner, animator) || played.clip == null)
                {
                    playing.Remove(animator);
                    continue;
                }
                if (!animator.isActiveAndEnabled)
                {
                    continue;
                }
                float from = played.clipTime;
                played.clipTime += Time.deltaTime * animator.speed;
                foreach (AnimationEvent e in played.clip.events)
                {
                    if (e.time >= from && e.time < played.clipTime)
                    {
                        animator.Send(e);
                    }
                }
            }
        }

        internal static void ResetAll()
        {
            playing.Clear();
        }

        // As Unity sends an event: the function of that name on each behaviour of the object, given
        // the event's int where it takes one.
        private void Send(AnimationEvent e)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo method = behaviour.GetType().GetMethod(e.functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null)
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] arguments = parameters.Length == 0 ? null : new[] { parameters[0].ParameterType.IsEnum ? Enum.ToObject(parameters[0].ParameterType, e.intParameter) : (object)e.intParameter };
                try
                {
                    method.Invoke(behaviour, arguments);
                }
                catch (TargetInvocationException x)
                {
                    EngineLoop.Report(x.InnerException ?? x);
                }
            }
        }
    }

    // The controller that an animator plays. Unity's holds a state machine; this one holds (not
    // Unity's) the int parameter whose value picks the state and the clip that each value's state
    // plays.
    public class RuntimeAnimatorController : Object
    {
        public string Parameter { get; set; }
        public Dictionary<int, AnimationClip> States { get; set; } = new Dictionary<int, AnimationClip>();
    }

    public struct AnimatorStateInfo
    {
    }

    public struct AnimatorClipInfo
    {
        private readonly AnimationClip heldClip;

        internal AnimatorClipInfo(AnimationClip clip)
        {
            heldClip = clip;
        }

        public AnimationClip clip
        {
            get { return heldClip; }
        }
    }

    public class AnimationClip : Object
    {
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        public void SampleAnimation(GameObject go, float time)
        {
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public int intParameter { get; set; }
        public float time { get; set; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
