using System;

namespace Math3D
{
    /// <summary>
    /// Thrown by Vector4F.Parse when the text does not have the form that ToString writes.
    /// </summary>
    internal class InvalidFormatException : Exception
    {
        internal InvalidFormatException(string message)
            : base(message)
        {
        }
    }
}
