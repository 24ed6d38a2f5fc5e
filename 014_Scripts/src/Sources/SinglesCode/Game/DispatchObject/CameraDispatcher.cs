/*
 * Moves this object under a camera at a fixed local pose and can return it to its original parent.
 * The camera is `targetCamera`, else `Camera.main`, or that camera's `CameraDispatchContainer`
 * target. `Start` records the original parent and transform data and sets `IsInit`; dispatch and
 * detach do nothing before that. `Update` dispatches while undispatched and otherwise tries to
 * detach. Detach succeeds only with `disableCheck` when the original parent is inactive in the
 * hierarchy. Disabling the component schedules a detach one frame later.
 */
using System.Collections;
using UnityEngine;
using AlvoVel;

[ExecuteInEditMode]
public class CameraDispatcher : SMonoBehaviour
{
    public Vector3 localPosition;
    public Vector3 localRotation;

    public bool disableCheck;

    public Camera targetCamera;

    protected Transform originalParent;
    protected TransformData originalTransformData;

    public bool IsDispatched { get; private set; }
    public bool IsInit { get; private set; }

    protected virtual void Start()
    {
        originalTransformData = transform.GetTransformData();
        originalParent = transform.parent;
        // With no parent, the object's own transform is recorded, so the original-parent checks
        // below still pass.
        if (!originalParent)
            originalParent = transform;

        IsInit = true;
    }

    protected virtual void OnDisable()
    {
        if (originalParent)
        {
            CoroutineHelper.Start(DetachNextFrame());
        }
    }

    IEnumerator DetachNextFrame()
    {
        yield return null;
        // Re-checks after the wait, since this object or the parent may have been destroyed in
        // that frame.
        if (this && originalParent)
        {
            IsDispatched = false;
            DetachTarget();
        }
    }

    protected virtual void Update()
    {
        if (IsDispatched)
        {
            DetachTarget();
        }
        else
        {
            DispatchTarget();
        }
    }

    public virtual bool DetachTarget()
    {
        if (IsInit == false)
            return false;

        // If the original parent has been destroyed, this object is destroyed instead.
        if (!originalParent)
        {
            Destroy(gameObject);
            return true;
        }

        // Returns home only when `disableCheck` is set and the original parent is inactive;
        // otherwise it stays dispatched and reports false.
        if (disableCheck && !originalParent.gameObject.activeInHierarchy)
        {
            transform.SetParent(originalParent);
            originalTransformData.CopyTo(transform);

            IsDispatched = false;

            return true;
        }
        return false;
    }
    public virtual bool DispatchTarget()
    {
        if (IsInit == false)
            return false;

        var camera = targetCamera;
        if (!camera)
            camera = Camera.main;

        if (!camera)
            return false;

        var parent = camera.transform;

        var container = parent.GetComponent<CameraDispatchContainer>();
        if (container != null)
        {
            parent = container.container;
        }

        // `worldPositionStays` false, then the local pose is taken from the fields.
        transform.SetParent(parent, false);
        transform.localPosition = localPosition;
        transform.localEulerAngles = localRotation;

        IsDispatched = true;
        return true;
    }
}
