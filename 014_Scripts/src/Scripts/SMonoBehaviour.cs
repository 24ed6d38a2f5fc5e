using UnityEngine;

/// <summary>
/// The base of the AlvoVel scripts.
/// </summary>
public class SMonoBehaviour : MonoBehaviour
{
    public RectTransform rectTransform => transform as RectTransform;
}
