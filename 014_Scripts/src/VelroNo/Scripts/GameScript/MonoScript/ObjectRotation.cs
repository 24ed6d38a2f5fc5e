/*
 * Spins the transform about a local axis at `angle` degrees per second. When `resetOnEnable` is
 * set, each enable restores the local rotation captured in `Awake`.
 */
using UnityEngine;


[AddComponentMenu("SF/Self/Object Rotation")]
public class ObjectRotation : MonoBehaviour
{
    public Vector3 axis = Vector3.up;

    [Tooltip("1초당 회전량 (360도 기준)")]
    public float angle = 90.0f;
    public bool resetOnEnable = true;

    private Quaternion startupRotation = Quaternion.identity;

    void Awake()
    {
        startupRotation = transform.localRotation;
    }

    void OnEnable()
    {
        if(resetOnEnable)
        {
            transform.localRotation = startupRotation;
        }
    }

    void LateUpdate()
    {
        transform.Rotate(axis, angle * Time.deltaTime, Space.Self);
    }


}
