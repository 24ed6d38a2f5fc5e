using System.Collections;
using UnityEngine;

/// <summary>
/// The base of the AlvoVel scripts.
/// </summary>
public class SMonoBehaviour : MonoBehaviour
{
    public RectTransform rectTransform => transform as RectTransform;

    /// <summary>Stops the coroutine held in the handle, if any, and starts the routine in its place.</summary>
    protected void RestartCoroutine(ref Coroutine coroutine, IEnumerator routine)
    {
        TryStopCoroutine(ref coroutine);
        coroutine = StartCoroutine(routine);
    }

    /// <summary>Stops the coroutine held in the handle, if any, and clears the handle.</summary>
    protected void TryStopCoroutine(ref Coroutine coroutine)
    {
        if (coroutine != null) StopCoroutine(coroutine);
        coroutine = null;
    }
}
