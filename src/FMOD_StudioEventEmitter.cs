/*
 * Component hidden from the Add Component menu that holds an FMODAsset, a path and a
 * start-on-awake flag, with no behaviour.
 */
using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

[AddComponentMenu("")]
public class FMOD_StudioEventEmitter : MonoBehaviour
{
    public FMODAsset asset;
    public string path = string.Empty;
    public bool startEventOnAwake = true;
}
