// Stand-in for the FMOD Studio engine's API: no audio, each object keeps what it is told as plain public state.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public struct ATTRIBUTES_3D
    {
        public Vector3 position;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED
    }

    public class EventInstance
    {
        public string Path;
        public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
        public bool Released;
        public Dictionary<string, float> Parameters = new Dictionary<string, float>();
        public ATTRIBUTES_3D Attributes;

        public EventInstance(string path)
        {
            Path = path;
        }

        public void start()
        {
            State = PLAYBACK_STATE.PLAYING;
        }

        /// <summary>
        /// The stub goes straight to STOPPED whatever the mode. In FMOD, ALLOWFADEOUT passes
        /// through STOPPING while the fade plays, and this enum has no STOPPING.
        /// </summary>
        public void stop(STOP_MODE mode)
        {
            State = PLAYBACK_STATE.STOPPED;
        }

        public void release()
        {
            Released = true;
        }

        public bool isValid()
        {
            return !Released;
        }

        public void setParameterValue(string name, float value)
        {
            Parameters[name] = value;
        }

        public void getPlaybackState(out PLAYBACK_STATE state)
        {
            state = State;
        }

        public void set3DAttributes(FMOD.ATTRIBUTES_3D attributes)
        {
            Attributes = attributes;
        }
    }

    public class Bus
    {
        public float FaderLevel = 1f;
        public bool Mute;
        public bool Paused;

        public void setFaderLevel(float level)
        {
            FaderLevel = level;
        }

        public void getFaderLevel(out float level)
        {
            level = FaderLevel;
        }

        public void setMute(bool mute)
        {
            Mute = mute;
        }

        public void setPaused(bool paused)
        {
            Paused = paused;
        }
    }
}
