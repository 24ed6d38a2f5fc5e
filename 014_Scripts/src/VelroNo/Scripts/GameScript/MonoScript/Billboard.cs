/*
 * Tracker that turns the transform to face away from the main camera, then applies an extra Euler
 * offset.
 */
using UnityEngine;

[AddComponentMenu("SF/Tracker/Billboard")]
public class Billboard : AbsTracker
{
    [Space]
    public Vector3 offset;

    public override void OnReposition()
    {
        transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position) * Quaternion.Euler(offset);
    }
}
