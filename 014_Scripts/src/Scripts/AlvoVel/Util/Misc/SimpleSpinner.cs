/*
 * Rotates the object in discrete jumps, like a loading spinner.
 */
using UnityEngine;

namespace AlvoVel
{
    public class SimpleSpinner : MonoBehaviour
    {
        public Vector3 axis = Vector3.forward;
        public int rotateCount = 12;
        public float speed = 1.0f;

        void Update()
        {
            // With speed 1 and 12 steps, it makes 12 jumps a second, each -30 degrees around axis.
            int step = (int)(Time.time * speed * rotateCount) % rotateCount;
            transform.localRotation = Quaternion.Euler(axis * step * (-360f / rotateCount));
        }
    }
}
