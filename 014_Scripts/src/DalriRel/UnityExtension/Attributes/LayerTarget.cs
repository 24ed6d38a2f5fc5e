/*
 * Serializable int wrapper with implicit conversions both ways, so it passes anywhere an int fits.
 */
using System;
using UnityEngine;

[Serializable]
public struct LayerTarget
{
    public int value;

    public static implicit operator int(LayerTarget mask)
    {
        return mask.value;
    }
    public static implicit operator LayerTarget(int intVal)
    {
        LayerTarget mask;
        mask.value = intVal;
        return mask;
    }
}
