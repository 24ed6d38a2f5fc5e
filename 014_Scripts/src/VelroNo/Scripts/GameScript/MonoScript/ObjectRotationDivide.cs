/*
 * Rotates in discrete steps of 360/divideCount degrees, taking a step whenever enough angle has
 * built up at `angle` degrees per second.
 */
using UnityEngine;


[AddComponentMenu("SF/Self/Object Rotation Divide")]
public class ObjectRotationDivide : MonoBehaviour
{
    public Vector3 axis = Vector3.up;

    [Tooltip("1초당 회전량 (360도 기준)")]
    public float angle = 90.0f;
    public bool resetOnEnable = true;

    public int divideCount = 12;
    float accumulateLimit;
    float accumulated;

    private Quaternion startupRotation = Quaternion.identity;

    void Awake()
    {
        // Example: `divideCount` 12 gives 30-degree steps; at 90 degrees per second a step comes
        // about every third of a second.
        accumulateLimit = (360f / divideCount);
        // Unlike `ObjectRotation`, the world rotation is stored and restored here.
        startupRotation = transform.rotation;
    }

    void OnEnable()
    {
        if(resetOnEnable)
        {
            transform.rotation = startupRotation;
        }
    }

    void LateUpdate()
    {
        // At most one step is taken per frame and any excess carries over; the sign of `angle`
        // picks the direction.
        accumulated += Mathf.Abs(angle) * Time.deltaTime;
        if(accumulated >= accumulateLimit)
        {
            accumulated -= accumulateLimit;
            if (angle > 0)
                transform.Rotate(axis, accumulateLimit, Space.Self);
            else
                transform.Rotate(axis, -accumulateLimit, Space.Self);
        }
    }


}
