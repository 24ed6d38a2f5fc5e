/*
 * Tracker that places the transform at an offset relative to a camera, following only the enabled
 * axes. It can also copy the camera's full rotation or only its heading, combined with a fixed
 * rotation offset.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraPositionTracker : AbsTracker
{
    [Space]
    public Camera _target;
    public bool _trackX = true;
    public bool _trackY = true;
    public bool _trackZ = true;
    public Vector3 localPosition;

    [Space]
    public bool useRotation = true;
    public Vector3 rotationOffset;
    public bool useOnlyHeading = false;
    Quaternion _rotationOffset;

    protected override void OnEnable()
    {
        // The offset quaternion is rebuilt on enable, start and validation, because `OnReposition`
        // reads only this cached value.
        _rotationOffset = Quaternion.Euler(rotationOffset);
        base.OnEnable();
    }

    protected override void Start()
    {
        base.Start();
        _rotationOffset = Quaternion.Euler(rotationOffset);
    }

    void OnValidate()
    {
        // Inspector edits rerun `Start`, which also resolves the next tracker again.
        Start();
    }

    public override void OnReposition()
    {
        // Falls back to `Camera.main`; with neither camera available, nothing moves.
        var cam = _target != null ? _target : Camera.main;
        if (cam == null) return;

        var camTr = cam.transform;
        var camPos = camTr.position;
        var myPos = transform.position;

        if (useRotation)
        {
            if (useOnlyHeading)
            {
                // The result of `ToHeadingRotation` replaces the camera rotation both for placing
                // the offset and for the final rotation.
                var rot = camTr.rotation.ToHeadingRotation();
                transform.SetPositionAndRotation(
                    AddPosition(myPos, camPos + (rot * localPosition)),
                    rot * _rotationOffset);
            }
            else
            {
                transform.SetPositionAndRotation(
                    AddPosition(myPos, camPos + (camTr.rotation * localPosition)),
                    camTr.rotation * _rotationOffset);
            }
        }
        else
        {
            transform.position = AddPosition(myPos, camPos + localPosition);
        }
    }

    /// <summary>
    /// Copies only the tracked axes from the new position; for example, with `_trackY` off the
    /// object keeps its own height.
    /// </summary>
    Vector3 AddPosition(Vector3 origin, Vector3 changed)
    {
        if (_trackX) origin.x = changed.x;
        if (_trackY) origin.y = changed.y;
        if (_trackZ) origin.z = changed.z;
        return origin;
    }
}
