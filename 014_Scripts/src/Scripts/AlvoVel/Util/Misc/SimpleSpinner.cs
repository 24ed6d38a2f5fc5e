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
            int num = (int)(Time.time * speed * rotateCount) % rotateCount;
            transform.localRotation = Quaternion.Euler(axis * num * (-360f / rotateCount));
        }
    }
}
