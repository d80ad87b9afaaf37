using UnityEngine;
using System;
using System.Collections.Generic;
using FMOD;

namespace FMODUnity
{
    [Serializable]
    public class ParamRef
    {
        public string Name;
        public float Value;
    }

    /// <summary>
    /// Holds one-shot instances; the same instance may be added more than once.
    /// </summary>
    public class OneshotList
    {
        // List of one shot event instances, instruments might use the same event instance multiple times.
        List<FMOD.Studio.EventInstance> instances = new List<FMOD.Studio.EventInstance>();

        public void Add(FMOD.Studio.EventInstance instance)
        {
            instances.Add(instance);
        }

        public void Update(FMOD.ATTRIBUTES_3D attributes)
        {
            FMOD.Studio.PLAYBACK_STATE state;

            // Release and remove stopped events
            List<FMOD.Studio.EventInstance> released = instances.FindAll(x => { x.getPlaybackState(out state); return state == FMOD.Studio.PLAYBACK_STATE.STOPPED; });
            foreach (var instance in released)
            {
                instance.release();
            }
            instances.RemoveAll(x => !x.isValid());

            // Keep the rest up to date
            foreach (var instance in instances)
            {
                // Every live instance follows the same 3D position.
                instance.set3DAttributes(attributes);
            }
        }

        // Set the parameter value on all notes
        public void SetParameterValue(string name, float value)
        {
            foreach (var instance in instances)
            {
                instance.setParameterValue(name, value);
            }
        }

        public void StopAll(FMOD.Studio.STOP_MODE stopMode)
        {
            foreach (var instance in instances)
            {
                instance.stop(stopMode);
                // Each instance is released right after stopping, so the list must be cleared and
                // must not be reused.
                instance.release();
            }
            instances.Clear();
        }
    }
}
