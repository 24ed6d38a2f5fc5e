/*
 * Keeps inactive clones of `original` in a stack under this transform. `Take` hands one out and
 * `Release` returns it.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool : SMonoBehaviour
{
    public GameObject original;
    public int initCount = 1;
    public int increaseCount = 1;

    Stack<GameObject> pools = new Stack<GameObject>();

    void Awake()
    {
        original.SetActive(false);
    }

    public GameObject Take()
    {
        // Destroyed objects compare false and are dropped from the stack here.
        while (pools.Count > 0)
        {
            var go = pools.Pop();
            if (go)
            {
                go.SetActive(true);
                go.SendMessage("OnPoolTake", this);
                return go;
            }
        }

        // With nothing usable left, one clone is made and the call recurses, so the new clone is
        // popped, activated and sent `OnPoolTake`.
        pools.Push(Instantiate(original.gameObject, transform));
        return Take();
    }

    public void Release(GameObject go)
    {
        if (go != null)
        {
            // `SendMessage` with default options logs an error when no component on the object
            // handles `OnPoolRelease`.
            go.SendMessage("OnPoolRelease");
            go.transform.SetParent(transform, false);
            go.SetActive(false);

            pools.Push(go);
        }
    }
}
