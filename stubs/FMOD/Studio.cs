// Stand-in for FMOD Studio's API (namespace FMOD.Studio): event instances and buses hold their state (volume, mute, playback) and play nothing.
namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT
    }

    // State of one event instance. A handle stays valid until the instance is released and stopped.
    internal sealed class EventState
    {
        internal string path;
        internal float volume = 1f;
        internal PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
        internal bool released;
        internal bool valid = true;
    }

    // A handle, as in FMOD: a default EventInstance refers to no instance and every call on it fails.
    public struct EventInstance
    {
        internal EventState state;

        internal EventInstance(EventState state)
        {
            this.state = state;
        }

        private bool IsLive
        {
            get { return state != null && state.valid; }
        }

        public RESULT start()
        {
            if (!IsLive)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.playback = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        // Nothing fades here: the instance is stopped at once.
        public RESULT stop(STOP_MODE mode)
        {
            if (!IsLive)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.playback = PLAYBACK_STATE.STOPPED;
            if (state.released)
            {
                state.valid = false;
            }
            return RESULT.OK;
        }

        // Marks the instance to be freed: at once if stopped, otherwise when it stops.
        public RESULT release()
        {
            if (!IsLive)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.released = true;
            if (state.playback == PLAYBACK_STATE.STOPPED)
            {
                state.valid = false;
            }
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!IsLive)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE playbackState)
        {
            if (!IsLive)
            {
                playbackState = PLAYBACK_STATE.STOPPED;
                return RESULT.ERR_INVALID_HANDLE;
            }
            playbackState = state.playback;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            return IsLive ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    internal sealed class BusState
    {
        internal float volume = 1f;
        internal bool mute;
    }

    public struct Bus
    {
        internal BusState state;

        internal Bus(BusState state)
        {
            this.state = state;
        }

        public RESULT setMute(bool mute)
        {
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.mute = mute;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            if (state == null)
            {
                volume = 0f;
                return RESULT.ERR_INVALID_HANDLE;
            }
            volume = state.volume;
            return RESULT.OK;
        }
    }
}
