/*
 * Reparents the object under `target` when it wakes and applies the stored local position,
 * rotation and scale. It then destroys only this component. `Reset` seeds those stored values from
 * the transform's current local values.
 */
using UnityEngine;

public class MoveTransform : SMonoBehaviour
{
    public Transform target;

    public Vector3 localPosition;
    public Vector3 localRotation;
    public Vector3 localScale = Vector3.one;

    void Reset()
    {
        localPosition = transform.localPosition;
        localRotation = transform.localEulerAngles;
        localScale = transform.localScale;
    }

    void Awake()
    {
        // With no target the transform is left untouched, but the component is still destroyed.
        if(target != null)
        {
            transform.SetParent(target, false);
            transform.localPosition = localPosition;
            transform.localEulerAngles = localRotation;
            transform.localScale = localScale;
        }

        // self destroy!
        Destroy(this);
    }
}
