using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.IO.Pipes;

/// <summary>
/// The client end of a message-mode named pipe: each read gives one whole message, and each
/// write sends its buffers as one message. The handle stays the caller's to close.
/// </summary>
internal sealed class PipeReportStream : IDisposable
{
    private readonly NamedPipeClientStream pipe;

    private readonly byte[] buffer;

    private bool open = true;

    /// <param name="handle">The pipe handle that CreateFile opened.</param>
    /// <param name="bufferSize">The size of one read; a longer message takes several.</param>
    /// <param name="isAsync">True when the handle was opened with FILE_FLAG_OVERLAPPED.</param>
    internal PipeReportStream(SafeFileHandle handle, int bufferSize, bool isAsync)
    {
        buffer = new byte[bufferSize];
        pipe = new NamedPipeClientStream(PipeDirection.InOut, isAsync, true, new SafePipeHandle(handle.DangerousGetHandle(), false));
        pipe.ReadMode = PipeTransmissionMode.Message;
    }

    /// <summary>
    /// Reads one message; returns false once the pipe has closed.
    /// </summary>
    internal bool ReadReport(out byte[] report)
    {
        MemoryStream message = new MemoryStream();
        do
        {
            int read = pipe.Read(buffer, 0, buffer.Length);
            if (read == 0 && !pipe.IsConnected)
            {
                report = null;
                return false;
            }
            message.Write(buffer, 0, read);
        }
        while (!pipe.IsMessageComplete);
        report = message.ToArray();
        return true;
    }

    /// <summary>
    /// Writes the buffers as one message; returns whether it was written.
    /// </summary>
    internal bool WriteReports(byte[][] buffers)
    {
        MemoryStream message = new MemoryStream();
        foreach (byte[] part in buffers)
        {
            message.Write(part, 0, part.Length);
        }
        try
        {
            lock (pipe)
            {
                if (!open)
                {
                    return false;
                }
                pipe.Write(message.GetBuffer(), 0, (int)message.Length);
                pipe.Flush();
            }
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Ends writing: later WriteReports calls return false.
    /// </summary>
    internal void Shutdown()
    {
        lock (pipe)
        {
            open = false;
        }
    }

    public void Dispose()
    {
        pipe.Dispose();
    }
}
