// Stand-in for FMOD's Unity integration (namespace FMODUnity): instances and buses are made on request from any path; there are no banks and nothing is heard.
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        private static readonly Dictionary<string, BusState> buses = new Dictionary<string, BusState>();

        public static EventInstance CreateInstance(string path)
        {
            return new EventInstance(new EventState { path = path });
        }

        // The same path gives the same bus, so a volume set through one handle is read through another.
        public static Bus GetBus(string path)
        {
            BusState state;
            if (!buses.TryGetValue(path, out state))
            {
                state = new BusState();
                buses[path] = state;
            }
            return new Bus(state);
        }
    }

    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(GameObject go)
        {
            return new ATTRIBUTES_3D();
        }

        public static ATTRIBUTES_3D To3DAttributes(Transform transform)
        {
            return new ATTRIBUTES_3D();
        }

        public static ATTRIBUTES_3D To3DAttributes(Vector3 position)
        {
            return new ATTRIBUTES_3D();
        }
    }

    public class ParamRef
    {
        public float Value;
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public string Event;
        public bool AllowFadeout = true;
        public ParamRef[] Params = new ParamRef[0];

        private EventInstance instance;

        public EventInstance EventInstance
        {
            get { return instance; }
        }

        // As in FMOD: an emitter with no event does nothing; otherwise it makes an instance if it has none and starts it.
        public void Play()
        {
            if (string.IsNullOrEmpty(Event))
            {
                return;
            }
            if (instance.state == null || !instance.state.valid)
            {
                instance = RuntimeManager.CreateInstance(Event);
            }
            instance.start();
        }

        // Stops and releases the instance and lets go of its handle; a fade-out makes no difference without sound.
        public void Stop()
        {
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance = default(EventInstance);
        }
    }
}
