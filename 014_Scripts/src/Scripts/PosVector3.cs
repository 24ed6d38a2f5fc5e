/*
 * Holds either a fixed position or a Transform to follow. Position reads the Transform's live
 * world or local position whenever one is set.
 */
using UnityEngine;

public class PosVector3
{
    Vector3 position;
    Transform target;
    bool useLocal;
    public void Set(Vector3 pos)
    {
        position = pos;
        target = null;
    }
    public void Set(Transform target, bool useLocal = false)
    {
        this.target = target;
        this.useLocal = useLocal;
    }

    public Vector3 Position
    {
        get
        {
            // Unity's overloaded != treats a destroyed Transform as null, so this falls back to
            // the stored position.
            return target != null ? (useLocal ? target.localPosition : target.position) : position;
        }
    }
}
