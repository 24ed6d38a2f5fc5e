/*
 * Keeps an obsolete name that passes its constructor argument unchanged to AverageCalcVector3.
 */
using UnityEngine;

namespace AlvoVel
{
	[System.Obsolete("Please use AverageCalcVector3.")]
	public class Vector3Calculator : AverageCalcVector3
	{
	    public Vector3Calculator(int count) : base(count)
	    {
	    }
	}
}
