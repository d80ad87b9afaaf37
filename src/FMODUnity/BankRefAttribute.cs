/*
 * Empty PropertyAttribute marker; Unity pairs such attributes with custom property drawers.
 */
using UnityEngine;

namespace FMODUnity
{
    public class BankRefAttribute: PropertyAttribute
    {
    }
}
