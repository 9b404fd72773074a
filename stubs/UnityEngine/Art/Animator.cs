// Stand-in for Unity's animation types (Animator, AnimatorStateInfo, AnimatorClipInfo, AnimationClip, AnimationEvent, StateMachineBehaviour): parameters and the played state are held; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private State held;

        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }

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
            state.ints[name] = value;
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
            AnimationClip clip = new AnimationClip();
            clip.name = state.stateName;
            return new[] { new AnimatorClipInfo(clip) };
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }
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
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
