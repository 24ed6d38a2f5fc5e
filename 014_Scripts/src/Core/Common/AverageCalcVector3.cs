using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// The average of the last vectors pushed, up to the capacity (a ring buffer: the oldest drops out when full).
    /// </summary>
    public class AverageCalcVector3
    {
        readonly Vector3[] m_Values;
        int m_Next;
        int m_Count;

        public AverageCalcVector3(int capacity)
        {
            m_Values = new Vector3[capacity > 0 ? capacity : 1];
        }

        public void Clear()
        {
            m_Next = 0;
            m_Count = 0;
        }

        public void Push(Vector3 value)
        {
            m_Values[m_Next] = value;
            m_Next = (m_Next + 1) % m_Values.Length;
            if (m_Count < m_Values.Length)
                m_Count++;
        }

        public Vector3 Average()
        {
            if (m_Count == 0)
                return Vector3.zero;
            var sum = Vector3.zero;
            for (int i = 0; i < m_Count; i++)
                sum += m_Values[i];
            return sum / m_Count;
        }
    }
}
