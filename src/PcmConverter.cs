/*
 * Packs byte streams and decoded wave samples into 8-bit or 4-bit form and returns a memory stream
 * rewound to the start. PackNibbles does the byte packing, with PackBytes and PackStream wrapping
 * it: the high nibbles of each pair of input bytes are joined into one output byte. The Decode
 * methods read a wave header through WaveFile, pull samples in blocks of bufferSize, and keep only
 * the top 8 or top 4 bits of each value. The byte-array forms wrap the stream forms and dispose of
 * the stream they create.
 */
using System.IO;
using WaveFiles;

internal static class PcmConverter
{
    
    internal static void PackNibbles(Stream source, Stream destination, int bufferSize, bool disposeSource)
    {
        byte[] input = new byte[bufferSize];
        byte[] output = new byte[(bufferSize / 2)];
        int read;
        int count = 0;
        try
        {
            do
            {
                // Reading goes on until the end of the stream, so a short read does not cut it
                // short. A byte left without a partner is kept at the start for the next round.
                read = source.Read(input, count, (bufferSize - count));
                count = (count + read);
                
                // With an odd count the last byte has no partner yet; at the end it is dropped.
                for (
                int index = 0; (index < (count - 1)); index = (index + 2))
                {
                    // For example, input bytes 0xAB and 0xCD become 0xAC.
                    output[(index >> 1)] = ((byte)(((input[index] & 240) | ((input[(index + 1)] & 240) >> 4))));
                }
                // For example, a count of 7 writes 3 bytes and carries the seventh input byte
                // over.
                destination.Write(output, 0, (count / 2));
                if (((count & 1) == 1))
                {
                    input[0] = input[(count - 1)];
                }
                // count stays 1 when a byte was carried over, so the next read fills in after it;
                // otherwise it returns to 0.
                count = (count & 1);
            }
            while ((read > 0));
        }
        finally
        {
            // Only the source may be disposed here, and only when asked, even if a read or write
            // throws. The destination stays open.
            if (disposeSource)
            {
                source.Dispose();
            }
        }
    }
    
    internal static MemoryStream PackBytes(byte[] data)
    {
        MemoryStream source = new MemoryStream(data);
        return PcmConverter.PackStream(source, 512, true);
    }
    
    internal static MemoryStream PackStream(Stream source, int bufferSize, bool disposeSource)
    {
        // The starting capacity is half of the bytes left after the current position, which is the
        // packed size. Length and Position need a seekable source.
        MemoryStream result = new MemoryStream(((int)(((source.Length - source.Position) 
                            / 2L))));
        PcmConverter.PackNibbles(source, result, bufferSize, disposeSource);
        // Rewinding lets the caller read the packed data from the start.
        result.Seek(0L, SeekOrigin.Begin);
        return result;
    }
    
    internal static MemoryStream DecodeBytes(byte[] data, int bufferSize, WaveFile.ChannelMixMode mode, out uint sampleRate)
    {
        MemoryStream source = new MemoryStream(data);
        return PcmConverter.DecodeStream(source, bufferSize, true, mode, out sampleRate);
    }
    
    internal static MemoryStream DecodeNibbleBytes(byte[] data, int bufferSize, WaveFile.ChannelMixMode mode, out uint sampleRate)
    {
        MemoryStream source = new MemoryStream(data);
        return PcmConverter.DecodeNibbleStream(source, bufferSize, true, mode, out sampleRate);
    }
    
    internal static MemoryStream DecodeStream(Stream source, int bufferSize, bool disposeSource, WaveFile.ChannelMixMode mode, out uint sampleRate)
    {
        try
        {
            // When disposeSource is set, the source is disposed even if reading the header or
            // samples throws.
            WaveFile reader = new WaveFile(source);
            sampleRate = reader.ReadHeader();
            // One output byte per sample value, so the sample count serves as the starting
            // capacity.
            MemoryStream result = new MemoryStream(((int)(reader.GetSampleCount())));
            int[] values = null;
            int read;
            do
            {
                read = reader.ReadSamples(bufferSize, ref values, mode);
                
                for (
                int index = 0; (index < read); index++)
                {
                    // Shifting right by 24 keeps the top 8 bits with the sign. For example,
                    // 0x7F000000 gives 0x7F, and 0xFF000000 gives -1, written as 0xFF.
                    result.WriteByte(((byte)((values[index] >> 24))));
                }
            }
            while ((read == bufferSize));
            result.Seek(0L, SeekOrigin.Begin);
            return result;
        }
        finally
        {
            if (disposeSource)
            {
                source.Dispose();
            }
        }
    }
    
    internal static MemoryStream DecodeNibbleStream(Stream source, int bufferSize, bool disposeSource, WaveFile.ChannelMixMode mode, out uint sampleRate)
    {
        try
        {
            WaveFile reader = new WaveFile(source);
            sampleRate = reader.ReadHeader();
            MemoryStream result = new MemoryStream((((int)(reader.GetSampleCount())) / 2));
            int[] values = null;
            int read;
            do
            {
                read = reader.ReadSamples(bufferSize, ref values, mode);
                
                // The masks remove the sign bits that the arithmetic shifts bring in. For example,
                // values 0x30000000 and 0x50000000 give 0x35, and 0xF0000000 alone gives 0xF0.
                for (
                int index = 0; (index < read); index = (index + 2))
                {
                    // Takes the top nibble of two successive values to form one byte; with an odd
                    // read count the last value is paired with zero.
                    result.WriteByte(((byte)((((values[index] >> 24) 
                                    & 240) | (((((index + 1) < read) ? values[(index + 1)] : 0) 
                                    >> 28) 
                                    & 15)))));
                }
            }
            while ((read == bufferSize));
            result.Seek(0L, SeekOrigin.Begin);
            return result;
        }
        finally
        {
            if (disposeSource)
            {
                source.Dispose();
            }
        }
    }
}
