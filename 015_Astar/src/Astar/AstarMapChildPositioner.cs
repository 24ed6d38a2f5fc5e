/*
 * Declares an empty component class with no members of its own.
 */
using UnityEngine;
using AlvoVel.Astar;

public class AstarMapChildPositioner : SMonoBehaviour
{
}
