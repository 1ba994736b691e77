using System;
using System.Runtime.InteropServices;

/// <summary>
/// Copies the pipe's message structures to and from unmanaged memory.
/// </summary>
internal static class MarshalHelper
{
    /// <summary>
    /// Returns a new unmanaged copy of the structure; the caller frees it with Marshal.FreeHGlobal.
    /// </summary>
    internal static IntPtr MarshalObjectToIntPtr(object value)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(value));
        Marshal.StructureToPtr(value, buffer, false);
        return buffer;
    }

    internal static object MarshalIntPtrToObject(IntPtr buffer, Type type)
    {
        return Marshal.PtrToStructure(buffer, type);
    }

    /// <summary>
    /// Returns the structure's bytes as they cross the pipe.
    /// </summary>
    internal static byte[] MarshalObjectToBytes(object value)
    {
        byte[] bytes = new byte[Marshal.SizeOf(value)];
        IntPtr buffer = MarshalObjectToIntPtr(value);
        Marshal.Copy(buffer, bytes, 0, bytes.Length);
        Marshal.FreeHGlobal(buffer);
        return bytes;
    }
}
