using System.Collections;
using UnityEngine;

/// <summary>
/// The base of the AlvoVel scripts.
/// </summary>
public class SMonoBehaviour : MonoBehaviour
{
    public RectTransform rectTransform => transform as RectTransform;

    /// <summary>Stops the coroutine in the slot, if any, and starts the routine in its place.</summary>
    public void RestartCoroutine(ref Coroutine slot, System.Collections.IEnumerator routine)
    {
        TryStopCoroutine(ref slot);
        slot = StartCoroutine(routine);
    }

    /// <summary>Stops the coroutine in the slot, if any, and empties the slot.</summary>
    public void TryStopCoroutine(ref Coroutine slot)
    {
        if (slot != null) StopCoroutine(slot);
        slot = null;
    }
}
