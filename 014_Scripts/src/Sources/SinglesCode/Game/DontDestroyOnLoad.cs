/*
 * Detaches the object to the scene root, keeping its world pose, and keeps it across scene loads.
 */
using UnityEngine;

public class DontDestroyOnLoad : SMonoBehaviour
{
    void Awake()
    {
        transform.SetParent(null, true);
        DontDestroyOnLoad(gameObject);
    }
}
