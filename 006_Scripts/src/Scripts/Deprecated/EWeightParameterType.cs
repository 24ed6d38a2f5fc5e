/*
 * Selects which local transform channel ModelWeighter.Process interpolates.
 */
using UnityEngine;


namespace MIDERIX
{
    public enum EWeightParameterType
    {
        Position,
        Rotation,
        Scale,
    }
}
