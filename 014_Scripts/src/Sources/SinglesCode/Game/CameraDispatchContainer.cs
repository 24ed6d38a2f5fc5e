/*
 * Holds the transform that `CameraDispatcher` parents to instead of the camera itself.
 */
using UnityEngine;

public class CameraDispatchContainer : SMonoBehaviour
{
    public Transform container;
}
