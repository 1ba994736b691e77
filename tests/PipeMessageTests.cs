/*
 * Checks that a TypeRegistry filled by WiimotesData.RegisterMessageTypes decodes a frame made of a
 * 4-byte type id followed by a marshalled structure. It also checks that a pipe matrix copied into
 * Math3D.Matrix4F multiplies vectors row by row.
 */
using System;
using Math3D;
using WiiMouseUtils.WiimotesPipedComm;
using Xunit;

public class PipeMessageTests
{
    [Fact]
    public void DecodesARegisteredFrameAndRefusesAnUnknownId()
    {
        TypeRegistry registry = new TypeRegistry();
        WiimotesData.RegisterMessageTypes(registry);
        WiimotesData.WiimoteData data = new WiimotesData.WiimoteData();
        data.ID = 3;
        data.BatteryLevel = 40f;
        data.WiimoteButtonA = true;
        data.NunchukStickX = -0.5f;
        data.ClassicControllerR = 0.25f;
        byte[] payload = MarshalHelper.MarshalObjectToBytes(data);
        byte[] frame = new byte[4 + payload.Length];
        // Type id 103 fills the frame's first four bytes in BitConverter's byte order, and the
        // payload starts at offset 4.
        BitConverter.GetBytes(103u).CopyTo(frame, 0);
        payload.CopyTo(frame, 4);
        // The server puts MotionPlusYaw at byte 102, right after the one-byte MotionPlusIsCalibrating.
        BitConverter.GetBytes(12.5f).CopyTo(frame, 4 + 102);

        object value;
        Type type;
        uint pipeId;
        Assert.True(registry.TryDecode(frame, frame.Length, out value, out type, out pipeId));
        Assert.Equal(typeof(WiimotesData.WiimoteData), type);
        WiimotesData.WiimoteData decoded = (WiimotesData.WiimoteData)value;
        Assert.Equal(3, decoded.ID);
        Assert.Equal(40f, decoded.BatteryLevel);
        Assert.True(decoded.WiimoteButtonA);
        Assert.False(decoded.WiimoteButtonB);
        // MotionPlusYaw is never set on data, so 12.5 can come only from the bytes written at
        // payload offset 102.
        Assert.Equal(12.5f, decoded.MotionPlusYaw);
        Assert.Equal(-0.5f, decoded.NunchukStickX);
        Assert.Equal(0.25f, decoded.ClassicControllerR);

        // TryDecode fails on an unknown id but still reports the id it read through pipeId.
        BitConverter.GetBytes(999u).CopyTo(frame, 0);
        Assert.False(registry.TryDecode(frame, frame.Length, out value, out type, out pipeId));
        Assert.Equal(999u, pipeId);
    }

    [Fact]
    public void APipeMatrixTransformsVectorsInRowOrder()
    {
        WiimotesData.Matrix4F rotation = new WiimotesData.Matrix4F();
        rotation.M12 = 1;
        rotation.M14 = 2;
        rotation.M21 = -1;
        rotation.M33 = 1;
        rotation.M44 = 1;
        Matrix4F matrix = (Matrix4F)WiimotesData.Matrix4F.ToObject(rotation, typeof(Matrix4F));
        // With W = 1, row one gives 0*1 + 1*2 + 0*3 + 2*1 = 4 and row two gives -1*1 = -1. Reading
        // the fields column by column would give -2 instead.
        Assert.Equal(new Vector4F(4, -1, 3, 1), Matrix4F.Transform(matrix, new Vector4F(1, 2, 3, 1)));
    }
}
