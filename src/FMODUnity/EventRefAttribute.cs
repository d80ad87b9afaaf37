/*
 * Memberless PropertyAttribute marker that a Unity custom property drawer can be matched to.
 */
using UnityEngine;

namespace FMODUnity
{
    public class EventRefAttribute : PropertyAttribute
    {
    }
}
