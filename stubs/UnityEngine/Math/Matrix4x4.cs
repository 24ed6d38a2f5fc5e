// Stand-in for UnityEngine.Matrix4x4: a 4x4 transform matrix (four columns), computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        Vector4 m_Column0;
        Vector4 m_Column1;
        Vector4 m_Column2;
        Vector4 m_Column3;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m_Column0 = column0; m_Column1 = column1; m_Column2 = column2; m_Column3 = column3;
        }

        public static Matrix4x4 identity => new Matrix4x4(new Vector4(1f, 0f, 0f, 0f), new Vector4(0f, 1f, 0f, 0f), new Vector4(0f, 0f, 1f, 0f), new Vector4(0f, 0f, 0f, 1f));

        public Vector4 GetColumn(int index)
        {
            switch (index)
            {
                case 0: return m_Column0;
                case 1: return m_Column1;
                case 2: return m_Column2;
                case 3: return m_Column3;
                default: throw new IndexOutOfRangeException("Invalid column index!");
            }
        }

        public void SetColumn(int index, Vector4 column)
        {
            switch (index)
            {
                case 0: m_Column0 = column; break;
                case 1: m_Column1 = column; break;
                case 2: m_Column2 = column; break;
                case 3: m_Column3 = column; break;
                default: throw new IndexOutOfRangeException("Invalid column index!");
            }
        }

        public float this[int row, int column]
        {
            get => GetColumn(column)[row];
            set { var c = GetColumn(column); c[row] = value; SetColumn(column, c); }
        }

        /// <summary>Translation, then rotation, then scale, as Unity builds a transform's matrix.</summary>
        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Vector4 x = rotation * Vector3.right * scale.x, y = rotation * Vector3.up * scale.y, z = rotation * Vector3.forward * scale.z;
            return new Matrix4x4(x, y, z, new Vector4(position.x, position.y, position.z, 1f));
        }

        public Quaternion rotation => Quaternion.LookRotation(GetColumn(2), GetColumn(1));

        public Matrix4x4 inverse
        {
            get
            {
                // Gauss-Jordan elimination with partial pivoting.
                Matrix4x4 a = this, result = identity;
                for (int c = 0; c < 4; c++)
                {
                    int pivot = c;
                    for (int r = c + 1; r < 4; r++)
                        if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c])) pivot = r;
                    if (Math.Abs(a[pivot, c]) < 1E-12f) return new Matrix4x4();
                    for (int k = 0; k < 4; k++)
                    {
                        float t = a[c, k]; a[c, k] = a[pivot, k]; a[pivot, k] = t;
                        t = result[c, k]; result[c, k] = result[pivot, k]; result[pivot, k] = t;
                    }
                    float d = a[c, c];
                    for (int k = 0; k < 4; k++) { a[c, k] /= d; result[c, k] /= d; }
                    for (int r = 0; r < 4; r++)
                    {
                        if (r == c) continue;
                        float f = a[r, c];
                        for (int k = 0; k < 4; k++) { a[r, k] -= f * a[c, k]; result[r, k] -= f * result[c, k]; }
                    }
                }
                return result;
            }
        }

        public Vector3 MultiplyPoint(Vector3 point)
        {
            Vector4 v = m_Column0 * point.x + m_Column1 * point.y + m_Column2 * point.z + m_Column3;
            return v.w != 0f && v.w != 1f ? (Vector3)v * (1f / v.w) : (Vector3)v;
        }
        public Vector3 MultiplyPoint3x4(Vector3 point) => (Vector3)(m_Column0 * point.x + m_Column1 * point.y + m_Column2 * point.z + m_Column3);
        public Vector3 MultiplyVector(Vector3 vector) => (Vector3)(m_Column0 * vector.x + m_Column1 * vector.y + m_Column2 * vector.z);

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            var result = new Matrix4x4();
            for (int c = 0; c < 4; c++)
            {
                Vector4 col = rhs.GetColumn(c);
                result.SetColumn(c, lhs.m_Column0 * col.x + lhs.m_Column1 * col.y + lhs.m_Column2 * col.z + lhs.m_Column3 * col.w);
            }
            return result;
        }
    }
}
