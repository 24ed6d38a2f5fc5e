/*
 * Empty MonoBehaviour subclass that declares no members of its own.
 */
using UnityEngine;

namespace Seltevel
{
    public class LocalizeIgnore : MonoBehaviour { }
}
