/*
 * Component hidden from the Add Component menu, holding only plugin path strings.
 */
using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

[AddComponentMenu("")]
public class FMOD_Listener : MonoBehaviour
{
    public string[] pluginPaths = new string[0];
}
