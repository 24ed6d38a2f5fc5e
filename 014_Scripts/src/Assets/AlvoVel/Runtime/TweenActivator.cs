/*
 * Struct tween callback whose OnTweenComplete sets the stored GameObject active or inactive, using
 * the flag given at construction.
 */
using AlvoVel.TweenAction;
using UnityEngine;

public struct TweenActivator : ITweenComplete, ITweenCallback
{
    private GameObject obj;
    private bool active;

    public TweenActivator(GameObject obj, bool active)
    {
        this.obj = obj;
        this.active = active;
    }

    public void OnTweenComplete(STweenState state)
    {
        obj.SetActive(active);
    }
}
