/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace AlvoVel.Astar
{
    public class AstarCharacterWalker : MonoBehaviour
    {

    }
}
