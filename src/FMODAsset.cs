/*
 * ScriptableObject asset that stores an event path and an id string.
 */
using UnityEngine;

public class FMODAsset : ScriptableObject
{
    public string path;
    public string id;
}
