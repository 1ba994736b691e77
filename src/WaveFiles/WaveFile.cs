using System;
using System.IO;
using System.Text;

namespace WaveFiles
{
    /// <summary>
    /// Reads the samples of an uncompressed PCM wave file with 8-bit (unsigned) or 16-bit
    /// (signed) samples, mono or stereo.
    /// </summary>
    internal class WaveFile
    {
        /// <summary>
        /// Which channel of a stereo file is read; a mono file gives its one channel whatever
        /// the mode.
        /// </summary>
        internal enum ChannelMixMode
        {
            Left = 0,
            Right = 1,
            Mix = 2
        }

        private readonly BinaryReader reader;
        private int channels;
        private int bitsPerSample;
        private int blockAlign;
        private uint frameCount;
        private uint framesLeft;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stream">The wave file, read from its current position; it is not
        /// disposed here.</param>
        internal WaveFile(Stream stream)
        {
            reader = new BinaryReader(stream);
        }

        /// <summary>
        /// Reads the RIFF/WAVE header and the chunks up to the sample data.
        /// </summary>
        /// <returns>The sample rate in hertz.</returns>
        internal uint ReadHeader()
        {
            try
            {
                if (ReadTag() != "RIFF")
                    throw new WaveException("The file is not a RIFF file.");
                reader.ReadUInt32();
                if (ReadTag() != "WAVE")
                    throw new WaveException("The RIFF file is not a WAVE file.");
                uint sampleRate = 0;
                while (true)
                {
                    string tag = ReadTag();
                    if (tag == null)
                        throw new WaveException("The wave file has no data chunk.");
                    uint size = reader.ReadUInt32();
                    if (tag == "fmt ")
                    {
                        if (reader.ReadUInt16() != 1)
                            throw new WaveException("The wave data is not uncompressed PCM.");
                        channels = reader.ReadUInt16();
                        sampleRate = reader.ReadUInt32();
                        reader.ReadUInt32();
                        blockAlign = reader.ReadUInt16();
                        bitsPerSample = reader.ReadUInt16();
                        if (channels != 1 && channels != 2)
                            throw new WaveException("The wave file has " + channels + " channels; only mono and stereo are read.");
                        if (bitsPerSample != 8 && bitsPerSample != 16)
                            throw new WaveException("The wave file has " + bitsPerSample + "-bit samples; only 8-bit and 16-bit are read.");
                        Skip(size - 16);
                    }
                    else if (tag == "data")
                    {
                        if (blockAlign == 0)
                            throw new WaveException("The wave file has no format chunk before its data.");
                        frameCount = size / (uint)blockAlign;
                        framesLeft = frameCount;
                        return sampleRate;
                    }
                    else
                    {
                        Skip(size);
                    }
                }
            }
            catch (EndOfStreamException)
            {
                throw new WaveException("The wave file ends inside its header.");
            }
        }

        /// <summary>
        /// Gets the number of sample frames in the data.
        /// </summary>
        internal uint GetSampleCount()
        {
            return frameCount;
        }

        /// <summary>
        /// Reads up to count frames, one value a frame, scaled to the full int range.
        /// </summary>
        /// <param name="count">The most frames to read.</param>
        /// <param name="values">Receives the values; made with count entries when null.</param>
        /// <param name="mode">The channel to read, or the mean of both for Mix.</param>
        /// <returns>The number of frames read, 0 at the end of the data.</returns>
        internal int ReadSamples(int count, ref int[] values, ChannelMixMode mode)
        {
            if (values == null)
                values = new int[count];
            byte[] data = reader.ReadBytes((int)Math.Min((uint)count, framesLeft) * blockAlign);
            int frames = data.Length / blockAlign;
            framesLeft -= (uint)frames;
            for (int i = 0; i < frames; i++)
            {
                int left = ReadSample(data, i * blockAlign);
                int right = (channels == 2) ? ReadSample(data, i * blockAlign + bitsPerSample / 8) : left;
                if (mode == ChannelMixMode.Left)
                    values[i] = left;
                else if (mode == ChannelMixMode.Right)
                    values[i] = right;
                else
                    values[i] = (int)(((long)left + right) / 2);
            }
            return frames;
        }

        /// <summary>
        /// 8-bit samples are unsigned around 128 and 16-bit ones signed; both are moved to the top
        /// bits of an int.
        /// </summary>
        private int ReadSample(byte[] data, int offset)
        {
            if (bitsPerSample == 8)
                return (data[offset] - 128) << 24;
            return BitConverter.ToInt16(data, offset) << 16;
        }

        /// <summary>
        /// Reads a four-letter chunk tag; null at the end of the stream.
        /// </summary>
        private string ReadTag()
        {
            byte[] tag = reader.ReadBytes(4);
            return (tag.Length == 4) ? Encoding.ASCII.GetString(tag) : null;
        }

        /// <summary>
        /// Passes over the rest of a chunk and its pad byte when its size is odd.
        /// </summary>
        private void Skip(uint size)
        {
            long length = size + (size & 1);
            if (reader.BaseStream.CanSeek)
                reader.BaseStream.Seek(length, SeekOrigin.Current);
            else
                reader.ReadBytes((int)length);
        }
    }
}
