using System.Runtime.InteropServices;

namespace Math3D
{
    /// <summary>
    /// A 4x4 matrix of floats, M11 to M44 in row order: the layout of WiimotesData.Matrix4F, which
    /// ToObject copies into it byte for byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Matrix4F
    {
        #region Variable Declarations.
        internal float M11, M12, M13, M14;
        internal float M21, M22, M23, M24;
        internal float M31, M32, M33, M34;
        internal float M41, M42, M43, M44;
        #endregion

        /// <summary>
        /// The matrix times the column vector v, W included.
        /// </summary>
        internal static Vector4F Transform(Matrix4F m, Vector4F v)
        {
            return new Vector4F(
                m.M11 * v.GetX() + m.M12 * v.GetY() + m.M13 * v.GetZ() + m.M14 * v.GetW(),
                m.M21 * v.GetX() + m.M22 * v.GetY() + m.M23 * v.GetZ() + m.M24 * v.GetW(),
                m.M31 * v.GetX() + m.M32 * v.GetY() + m.M33 * v.GetZ() + m.M34 * v.GetW(),
                m.M41 * v.GetX() + m.M42 * v.GetY() + m.M43 * v.GetZ() + m.M44 * v.GetW());
        }
    }
}
