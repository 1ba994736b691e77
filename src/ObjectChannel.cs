/*
 * Frames objects and raw byte blocks over a pipe client by putting a 4-byte pipe ID in front of
 * each payload, and turns incoming frames back into objects or byte blocks for subscribers.
 * Incoming data goes from OnDataReceived to HandleIncomingBytes. There, TypeRegistry uses the
 * leading ID to decide whether a registered struct type can be rebuilt; if not, the payload after
 * the header is passed on as bytes. Sending runs the other way: the registry maps the object's
 * type to its ID, MarshalHelper turns the object into bytes, and SendFrame writes the header and
 * the payload. ID 0 is reserved and carries plain Send and SendString data. A separate helper XORs
 * a byte array in place with a keyed, data-dependent mask stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Handlers are kept as multicast delegates and changed under the instance lock. Events are raised
/// on the thread that received the data, or run through the sync control when one is set.
/// </summary>
internal sealed class ObjectChannel : PipeClient
{
    internal delegate void ObjectReceivedHandler(ObjectChannel sender, Type type, object value);
    
    private ObjectChannel.ObjectReceivedHandler objectReceived;
    
    internal delegate void BytesReceivedHandler(ObjectChannel sender, uint pipeId, byte[] data);
    
    private ObjectChannel.BytesReceivedHandler bytesReceived;
    
    /// <summary>
    /// Callers get this registry through GetTypeRegistry, so the types they register there decide
    /// which incoming IDs are decoded as objects and which outgoing objects can be sent.
    /// </summary>
    protected TypeRegistry typeRegistry = new TypeRegistry();
    
    /// <summary>
    /// The base gets four bytes more than bufferSize, the size of the pipe ID header that goes in
    /// front of every payload.
    /// </summary>
    internal ObjectChannel(string pipeName, int bufferSize, Control syncControl) : base(pipeName, (bufferSize + 4), syncControl)
    {
    }
    
    /// <summary>
    /// The Synchronized attribute locks on the instance, so concurrent adds and removes cannot lose
    /// a handler while the delegate is rebuilt. Removing a handler that was never added leaves the
    /// list unchanged.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    internal void AddObjectReceivedHandler(ObjectChannel.ObjectReceivedHandler handler)
    {
        objectReceived = (objectReceived + handler);
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    internal void RemoveObjectReceivedHandler(ObjectChannel.ObjectReceivedHandler handler)
    {
        objectReceived = (objectReceived - handler);
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    internal void AddBytesReceivedHandler(ObjectChannel.BytesReceivedHandler handler)
    {
        bytesReceived = (bytesReceived + handler);
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    internal void RemoveBytesReceivedHandler(ObjectChannel.BytesReceivedHandler handler)
    {
        bytesReceived = (bytesReceived - handler);
    }
    
    protected void RaiseObjectReceived(Type type, object value)
    {
        // Read once, so a handler removed on another thread meanwhile cannot leave it null.
        ObjectChannel.ObjectReceivedHandler handler = objectReceived;
        if ((handler != null))
        {
            // Without a sync control the handlers run on the receiving thread. Otherwise Invoke
            // runs them on the control's thread and blocks until they return.
            if ((SyncControl == null))
            {
                handler(this, type, value);
            }
            else
            {
                SyncControl.Invoke(new ObjectChannel.ObjectReceivedHandler(handler), new object[] {
                            this,
                            type,
                            value});
            }
        }
    }
    
    protected void RaiseBytesReceived(uint pipeId, byte[] data)
    {
        ObjectChannel.BytesReceivedHandler handler = bytesReceived;
        if ((handler != null))
        {
            if ((SyncControl == null))
            {
                handler(this, pipeId, data);
            }
            else
            {
                SyncControl.Invoke(new ObjectChannel.BytesReceivedHandler(handler), new object[] {
                            this,
                            pipeId,
                            data});
            }
        }
    }
    
    /// <summary>
    /// Decoding and raising the events happens before the base implementation is called.
    /// </summary>
    protected override void OnDataReceived(byte[] data, int length)
    {
        HandleIncomingBytes(data, length);
        base.OnDataReceived(data, length);
    }
    
    protected void LogMessage(string message)
    {
    }
    
    protected void HandleIncomingBytes(byte[] data, int length)
    {
        // When no one listens for objects or bytes, the frame is not decoded at all.
        if (((objectReceived != null) 
                    || (bytesReceived != null)))
        {
            object value;
            Type type;
            uint pipeId;
            // TryDecode sets pipeId from the first four bytes even when it fails, so the else
            // branch can still report and forward the ID that arrived.
            if (typeRegistry.TryDecode(data, length, out value, out type, out pipeId))
            {
                this.LogMessage(("Myo struct of type: " + type.ToString()));
                this.RaiseObjectReceived(type, value);
            }
            else
            {
                // A frame of exactly four bytes holds only a header. A longer frame has its header
                // removed and the rest passed on; for example, a 10-byte frame gives a 6-byte
                // array.
                if ((length > 4))
                {
                    this.LogMessage(("Myo bytes with pipeid " + pipeId.ToString()));
                    this.RaiseBytesReceived(pipeId, TypeRegistry.StripHeader(data, length));
                }
                else
                {
                    this.LogMessage("Myo byte with no contents");
                }
            }
        }
    }
    
    /// <summary>
    /// Only types registered in the type registry can be sent; any other type throws instead of
    /// being sent without an ID. The result of SendFrame is ignored here.
    /// </summary>
    internal void SendObject(object value)
    {
        this.LogMessage(("Sending byte data for object type: " + value.GetType().ToString()));
        uint pipeId;
        if (typeRegistry.TryGetId(value, out pipeId))
        {
            byte[] bytes = MarshalHelper.MarshalObjectToBytes(value);
            this.SendFrame(pipeId, bytes, bytes.Length);
        }
        else
        {
            throw new Exception("Error sending data object.");
        }
    }
    
    internal bool SendFrame(uint pipeId, byte[] data, int length)
    {
        // Returns false without writing when not connected. BitConverter writes the ID in the
        // machine's byte order; for example, ID 3 on a little-endian machine becomes 03 00 00 00,
        // passed to WriteReports ahead of the payload.
        if (IsConnected())
        {
            byte[] header = BitConverter.GetBytes(pipeId);
            // Only the first length bytes are sent; a copy is made when the array is longer.
            Array.Resize(ref data, length);
            return this.Connection.WriteReports(new byte[][] {
                        header,
                        data});
        }
        return false;
    }
    
    internal override bool Send(byte[] data, int length)
    {
        // Raw sends use ID 0, which Register refuses. On receipt TryDecode therefore finds no type
        // for them, and they arrive through the bytes event.
        return this.SendFrame(0, data, length);
    }
    
    internal override bool SendString(string text)
    {
        // With the default fallback, ASCIIEncoding turns characters outside the 7-bit range into
        // question marks. Text whose encoded length exceeds GetBufferSize throws instead of being
        // sent.
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(text);
        if ((bytes.Length > this.GetBufferSize()))
        {
            throw new ReportLengthException();
        }
        return this.SendFrame(0, bytes, bytes.Length);
    }
    
    internal TypeRegistry GetTypeRegistry()
    {
        return this.typeRegistry;
    }
}

/// <summary>
/// Holds two dictionaries that mirror each other, ID to type and type to ID, so the pairing stays
/// one to one. Every method that removes or adds an entry in one map does the same in the other.
/// </summary>
internal sealed class TypeRegistry
{
    protected Dictionary<uint, Type> typeById = new Dictionary<uint, Type>();
    
    protected Dictionary<Type, uint> idByType = new Dictionary<Type, uint>();
    
    internal TypeRegistry()
    {
    }
    
    /// <summary>
    /// For example, length 10 copies data[4] to data[9] into a new 6-byte array. Length 4 gives an
    /// empty array, and a length below 4 makes the array size negative, which throws.
    /// </summary>
    internal static byte[] StripHeader(byte[] data, int length)
    {
        byte[] result = new byte[(length - 4)];
        Array.Copy(data, 4, result, 0, (length - 4));
        return result;
    }
    
    /// <summary>
    /// For example, after Register(5, A), Register(5, B) removes A, and Register(6, B) then removes
    /// ID 5, leaving only 6 paired with B.
    /// </summary>
    internal void Register(uint pipeId, Type type)
    {
        if ((pipeId != 0))
        {
            // Re-registering first drops any older pairing of the ID or the type, so neither map
            // keeps an entry that the other no longer matches.
            this.UnregisterById(pipeId);
            this.UnregisterByType(type);
            this.typeById[pipeId] = type;
            this.idByType[type] = pipeId;
        }
        else
        {
            throw new Exception("PipeID 0 is reserved for internal use. Use a number greater than 0 instead.");
        }
    }
    
    internal bool UnregisterById(uint pipeId)
    {
        if (this.typeById.ContainsKey(pipeId))
        {
            this.idByType.Remove(this.typeById[pipeId]);
            this.typeById.Remove(pipeId);
            return true;
        }
        return false;
    }
    
    internal bool UnregisterByType(Type type)
    {
        if (this.idByType.ContainsKey(type))
        {
            this.typeById.Remove(this.idByType[type]);
            this.idByType.Remove(type);
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Removes the entry only when the type is currently paired with that exact ID. A mismatched
    /// pair leaves both maps as they were and returns false.
    /// </summary>
    internal bool UnregisterPair(uint pipeId, Type type)
    {
        if ((this.idByType.ContainsKey(type) && (this.idByType[type] == pipeId)))
        {
            this.typeById.Remove(this.idByType[type]);
            this.idByType.Remove(type);
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// For a registered ID, copies at most the struct's unmanaged size from the payload into
    /// unmanaged memory and lets MarshalHelper rebuild the object. Payload bytes beyond that size
    /// are ignored. For example, a 12-byte struct and a 10-byte frame copy 6 bytes and leave the
    /// other 6 zero.
    /// </summary>
    internal bool TryDecode(byte[] data, int length, out object value, out Type type, out uint pipeId)
    {
        pipeId = BitConverter.ToUInt32(data, 0);
        value = null;
        if (this.typeById.TryGetValue(pipeId, out type))
        {
            int copyLength = ((Marshal.SizeOf(type) > (length - 4)) 
                        ? (length - 4) 
                        : Marshal.SizeOf(type));
            int size = Marshal.SizeOf(type);
            // The unmanaged buffer is freed in finally, even if marshalling throws.
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // Zeroing is needed only when the payload does not fill the buffer, because
                // otherwise the copy overwrites every byte.
                if ((copyLength < size))
                {
                    NativeMethods.RtlZeroMemory(buffer, size);
                }
                Marshal.Copy(data, 4, buffer, copyLength);
                value = MarshalHelper.MarshalIntPtrToObject(buffer, type);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Matches on the exact runtime type, so a subclass of a registered type is not found. A null
    /// value throws from GetType.
    /// </summary>
    internal bool TryGetId(object value, out uint pipeId)
    {
        return this.idByType.TryGetValue(value.GetType(), out pipeId);
    }
}

/// <summary>
/// XORs each byte in place with key byte 1, the previous input byte plus 3, and a mask from a
/// pseudo-random generator; the array passed in is both changed and returned. Key bytes 0 to 2 are
/// read, so the key needs at least three bytes.
/// </summary>
internal static class StreamCipher
{
    public static byte[] ApplyCipher(byte[] keyBytes, byte[] data)
    {
        byte key = keyBytes[1];
        int length = data.Length;
        // The starting byte depends on the data length. For example, with 5 bytes and key byte 1
        // equal to 0 it is 16 ^ 7 = 23, so the same key masks arrays of different lengths
        // differently.
        byte previous = ((byte)(((length + 11) 
                        ^ (key + 7))));
        // The seed joins key bytes 0 and 2 into a 16-bit value and adds the starting byte shifted
        // left by 3.
        uint state = ((keyBytes[0] 
                    | ((uint)(keyBytes[2]) << 8)) 
                    + ((uint)(previous) << 3));
        ushort random = 0;
        for (int index = 0; (index < length); index++)
        {
            // One linear congruential step serves two bytes: bits 16 to 31 of the state are kept,
            // the low byte masks the even index and the high byte masks the next one. The multiply
            // wraps modulo 2^32 in the default unchecked context.
            if (((index & 1) == 0))
            {
                state = (state * 214013);
                state = (state + 2531011);
                random = ((ushort)((state >> 16)));
            }
            byte mask = ((byte)(random));
            random = ((ushort)((random >> 8)));
            byte original = data[index];
            data[index] = ((byte)(((((original 
                                    ^ key) 
                                    ^ (previous + 3)) 
                                    ^ mask))));
            // The chain carries the input byte as it was before masking.
            previous = original;
        }
        return data;
    }
}
