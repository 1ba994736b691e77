using System;
using System.Collections.Generic;

/// <summary>
/// Blocks of memory in the process whose handle the server's version message brings, or in this
/// process when that handle is 0. Dispose frees the blocks that the buffer still holds.
/// </summary>
internal sealed class NativeBuffer : IDisposable
{
    private const uint MEM_COMMIT = 0x1000;
    private const uint MEM_RESERVE = 0x2000;
    private const uint MEM_RELEASE = 0x8000;
    private const uint PAGE_READWRITE = 0x04;

    private readonly IntPtr process;
    private readonly List<IntPtr> blocks = new List<IntPtr>();

    internal NativeBuffer(uint processHandle)
    {
        process = (processHandle == 0) ? NativeMethods.GetCurrentProcess() : new IntPtr(processHandle);
    }

    /// <summary>
    /// Returns a block of the given size in the process, or IntPtr.Zero when it cannot be had.
    /// </summary>
    internal IntPtr Allocate(uint size)
    {
        IntPtr block = NativeMethods.VirtualAllocEx(process, IntPtr.Zero, new UIntPtr(size), MEM_COMMIT | MEM_RESERVE, PAGE_READWRITE);
        if (block != IntPtr.Zero)
        {
            blocks.Add(block);
        }
        return block;
    }

    internal void CopyToUnmanaged(IntPtr block, byte[] data)
    {
        UIntPtr written;
        NativeMethods.WriteProcessMemory(process, block, data, new UIntPtr((uint)data.Length), out written);
    }

    /// <summary>
    /// Gives up the hold on the block, so that Dispose leaves it to whoever receives its pointer.
    /// </summary>
    internal void Detach(IntPtr block)
    {
        blocks.Remove(block);
    }

    public void Dispose()
    {
        foreach (IntPtr block in blocks)
        {
            NativeMethods.VirtualFreeEx(process, block, UIntPtr.Zero, MEM_RELEASE);
        }
        blocks.Clear();
    }
}
