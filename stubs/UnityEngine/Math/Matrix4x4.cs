// Stand-in for Unity's UnityEngine.Matrix4x4: only the members this game calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        float[] m; // row-major; null is all zeros; copied on write so the struct keeps value semantics

        public float this[int row, int column]
        {
            get { return m == null ? 0f : m[row * 4 + column]; }
            set
            {
                m = m == null ? new float[16] : (float[])m.Clone();
                m[row * 4 + column] = value;
            }
        }

        public static Matrix4x4 identity
        {
            get { var r = new Matrix4x4(); for (int i = 0; i < 4; i++) r[i, i] = 1f; return r; }
        }

        // Perspective projection as Unity builds it (OpenGL convention).
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            var r = new Matrix4x4();
            float f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad / 2f);
            r[0, 0] = f / aspect; r[1, 1] = f; r[2, 2] = (zFar + zNear) / (zNear - zFar);
            r[2, 3] = 2f * zFar * zNear / (zNear - zFar); r[3, 2] = -1f; r[3, 3] = 0f;
            return r;
        }
    }
}
