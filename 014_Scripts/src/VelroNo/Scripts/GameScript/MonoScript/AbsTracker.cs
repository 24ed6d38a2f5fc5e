/*
 * Base for components that reposition their transform, either once or every `LateUpdate`, and then
 * pass the call on to an optional next tracker. `Start` resolves `_next` to an `ITracker`,
 * optionally disables it so only this chain drives it, and runs its `Start` at once.
 * `_checkFrameCount` skips `LateUpdate` when `Reposition` already ran this frame. `_updateLimit`
 * caps repositions until `ResetUpdateCount`, which `OnEnable` calls.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class AbsTracker : SMonoBehaviour, ITracker
{
    public Object _next;
    public bool _once;
    public bool _checkFrameCount;
    public int _updateLimit;
    public bool _disableToNext = true;

    ITracker _nextTracker;

    int processFrame;
    int updatedFrame;

    public abstract void OnReposition();

    protected virtual void OnEnable()
    {
        ResetUpdateCount();
        if (_once)
            Reposition();
    }

    protected virtual void Start()
    {
        if (_next is ITracker)
            _nextTracker = (ITracker)_next;
        else if (_next is GameObject)
            _nextTracker = ((GameObject)_next).GetComponent<ITracker>();

        // Disabling the next tracker stops its own `LateUpdate`, leaving it moved only through
        // this chain.
        if (_disableToNext && _nextTracker is MonoBehaviour)
            ((MonoBehaviour)_nextTracker).enabled = false;

        if (_nextTracker is AbsTracker)
        {
            // 바로 초기화 처리한다!
            ((AbsTracker)_nextTracker).Start();
        }

        if (_once)
            Reposition();
    }

    protected virtual void LateUpdate()
    {
        if (!_once)
        {
            if (_checkFrameCount && processFrame == Time.frameCount)
                return;

            // Example: `_updateLimit` 3 repositions on the first three `LateUpdate`s after enable;
            // zero or less means no limit.
            if (_updateLimit > 0 && ++updatedFrame > _updateLimit)
                return;

            Reposition();
        }
    }

    public void Reposition()
    {
        if (_checkFrameCount)
            processFrame = Time.frameCount;

        OnReposition();

        if (_nextTracker != null)
            _nextTracker.Reposition();
    }

    public void ResetUpdateCount()
    {
        updatedFrame = 0;
    }
}
