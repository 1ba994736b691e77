/*
 * Declares kernel32 entry points for opening files and named pipes, waiting for a pipe client, and
 * allocating, writing, zeroing and freeing memory, including memory in another process named by a
 * handle.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

internal static class NativeMethods
{
    /// <summary>
    /// SetLastError lets callers read the Win32 error through Marshal.GetLastWin32Error after a
    /// failed call, and the returned SafeFileHandle reports failure through IsInvalid.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true)]
    internal static extern SafeFileHandle CreateFile(String lpFileName, UInt32 dwDesiredAccess,
                           UInt32 dwShareMode, IntPtr lpSecurityAttributes,
                           UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes,
                           IntPtr hTemplateFile);

    [DllImport("Kernel32.dll", EntryPoint = "RtlZeroMemory")]
    internal static extern void RtlZeroMemory(IntPtr Destination, Int32 Length);

    [DllImport("kernel32.dll", EntryPoint = "CreateNamedPipe", SetLastError = true)]
    internal static extern SafeFileHandle CreateNamedPipe(String lpName, uint dwOpenMode,
        uint dwPipeMode, uint nMaxInstances,
        uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut,
        IntPtr pipeSecurityDescriptor);

    /// <summary>
    /// Returns nonzero on success, and with a zero lpOverlapped it blocks until a client connects.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "ConnectNamedPipe", SetLastError = true)]
    internal static extern int ConnectNamedPipe(SafeFileHandle hNamedPipe, IntPtr lpOverlapped);

    /// <summary>
    /// Returns a pseudo-handle for the calling process that can be passed as hProcess below and
    /// needs no closing.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess")]
    internal static extern IntPtr GetCurrentProcess();

    /// <summary>
    /// Returns IntPtr.Zero on failure. The block is in the process that hProcess names.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "VirtualAllocEx", SetLastError = true)]
    internal static extern IntPtr VirtualAllocEx(IntPtr hProcess, IntPtr lpAddress, UIntPtr dwSize,
        UInt32 flAllocationType, UInt32 flProtect);

    /// <summary>
    /// With MEM_RELEASE, dwSize must be zero and lpAddress must be the base that VirtualAllocEx
    /// returned.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "VirtualFreeEx", SetLastError = true)]
    internal static extern bool VirtualFreeEx(IntPtr hProcess, IntPtr lpAddress, UIntPtr dwSize, UInt32 dwFreeType);

    [DllImport("kernel32.dll", EntryPoint = "WriteProcessMemory", SetLastError = true)]
    internal static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer,
        UIntPtr nSize, out UIntPtr lpNumberOfBytesWritten);
}
