/*
 * Checks the wave-to-PCM converters on small wave files built in memory. It covers how samples are
 * cut to 8 and 4 bits, how 4-bit output packs two samples per byte, and how stereo channels are
 * chosen. It also checks that sample width, buffer size and short reads leave the bytes unchanged,
 * and that bad input raises WaveException.
 */
using System;
using System.IO;
using System.Text;
using WaveFiles;
using WiiMouseUtils.WiimotesPipedComm;
using Xunit;

public class WaveConversionTests
{
    /// <summary>
    /// A PCM wave file with a LIST chunk of odd size before its data, as many files have.
    /// </summary>
    private static byte[] Wave(int channels, int bits, uint rate, params int[] samples)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        int dataSize = samples.Length * bits / 8;
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size counts what follows it: 4 for WAVE, 24 for the fmt chunk, 12 for the
        // padded LIST chunk, 8 for the data header, the samples, and 8 for the id3 header.
        writer.Write(4 + 24 + 12 + 8 + dataSize + 8);
        writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)channels);
        writer.Write(rate);
        writer.Write(rate * (uint)(channels * bits / 8));
        writer.Write((short)(channels * bits / 8));
        writer.Write((short)bits);
        writer.Write(Encoding.ASCII.GetBytes("LIST"));
        // The odd LIST size 3 means the reader must also skip the pad byte, the fourth byte
        // written next; otherwise the next tag would start at that pad byte.
        writer.Write(3);
        writer.Write(new byte[] { 1, 2, 3, 0 });
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(dataSize);
        foreach (int sample in samples)
        {
            if (bits == 8)
                writer.Write((byte)sample);
            else
                writer.Write((short)sample);
        }
        // An empty id3 chunk follows the data, so a reader that ran past the data size would turn
        // these bytes into extra samples.
        writer.Write(Encoding.ASCII.GetBytes("id3 "));
        writer.Write(0);
        return stream.ToArray();
    }

    private static readonly byte[] Mono16 = Wave(1, 16, 8000, 0x1234, -0x1234, 0x7FFF, -0x8000);

    [Fact]
    public void ConvertsWaveTo8BitSignedPcm()
    {
        uint rate;
        MemoryStream pcm = WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(Mono16, 512, WiiMouseClient.ChannelMode.Mix, out rate);
        Assert.Equal(8000u, rate);
        // Each 16-bit value keeps its top byte, cut downwards: -0x1234 is 0xEDCC, which gives 0xED
        // rather than a rounded 0xEE, while 0x7FFF and -0x8000 give 0x7F and 0x80.
        Assert.Equal(new byte[] { 0x12, 0xED, 0x7F, 0x80 }, pcm.ToArray());
    }

    [Fact]
    public void ConvertsWaveTo4BitSignedPcm()
    {
        uint rate;
        MemoryStream pcm = WiiMouseClient.ConvertWaveFileTo4BitSignedPCM(Mono16, 512, WiiMouseClient.ChannelMode.Mix, out rate);
        Assert.Equal(8000u, rate);
        // The top nibbles 1, E, 7 and 8 are packed two per byte, with the earlier sample in the
        // high nibble.
        Assert.Equal(new byte[] { 0x1E, 0x78 }, pcm.ToArray());
    }

    [Fact]
    public void Converts8BitPcmTo4BitPcmDroppingAnOddLastByte()
    {
        MemoryStream pcm = WiiMouseClient.Convert8BitSignedPCMTo4BitSignedPCM(new byte[] { 0xA3, 0x5F, 0x12 });
        // The high nibbles A and 5 make 0xA5; the third byte has no partner and is left out.
        Assert.Equal(new byte[] { 0xA5 }, pcm.ToArray());
    }

    /// <summary>
    /// Hands out at most three bytes a read, as pipe and network streams may.
    /// </summary>
    private sealed class TrickleStream : MemoryStream
    {
        public TrickleStream(byte[] data) : base(data) { }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return base.Read(buffer, offset, Math.Min(count, 3));
        }
    }

    [Fact]
    public void Converts8BitPcmFromAStreamThatGivesShortReads()
    {
        byte[] data = { 0x10, 0x20, 0x30, 0x40, 0x50, 0x60, 0x70, 0x80, 0x90 };
        // Nine bytes arrive at most three per read into a buffer of 4, yet each pair still packs
        // together and the unpaired 0x90 is dropped.
        MemoryStream pcm = WiiMouseClient.Convert8BitSignedPCMTo4BitSignedPCM(new TrickleStream(data), 4, true);
        Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, pcm.ToArray());
    }

    [Fact]
    public void StereoModesPickLeftRightOrTheMean()
    {
        byte[] stereo = Wave(2, 16, 22050, 0x4000, 0x2000, -0x4000, 0x0000);
        uint rate;
        Assert.Equal(new byte[] { 0x40, 0xC0 }, WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(stereo, 512, WiiMouseClient.ChannelMode.Left, out rate).ToArray());
        Assert.Equal(new byte[] { 0x20, 0x00 }, WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(stereo, 512, WiiMouseClient.ChannelMode.Right, out rate).ToArray());
        // The frames are (0x4000, 0x2000) and (-0x4000, 0), so Mix gives 0x3000 and -0x2000, whose
        // top bytes are 0x30 and 0xE0.
        Assert.Equal(new byte[] { 0x30, 0xE0 }, WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(stereo, 512, WiiMouseClient.ChannelMode.Mix, out rate).ToArray());
    }

    [Fact]
    public void EightAndSixteenBitInputGiveTheSameTopBits()
    {
        int[] unsigned8 = { 0x00, 0x80, 0xFF, 0x93 };
        // Each 16-bit value holds the 8-bit sample's offset from 128 in its high byte and 0x55
        // below it; for example 0x93 becomes 0x1355, and the low byte must not reach the output.
        int[] signed16 = Array.ConvertAll(unsigned8, u => ((u - 128) << 8) | 0x55);
        uint rate;
        byte[] from8 = WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(Wave(1, 8, 11025, unsigned8), 512, WiiMouseClient.ChannelMode.Left, out rate).ToArray();
        byte[] from16 = WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(Wave(1, 16, 11025, signed16), 512, WiiMouseClient.ChannelMode.Left, out rate).ToArray();
        Assert.Equal(new byte[] { 0x80, 0x00, 0x7F, 0x13 }, from8);
        Assert.Equal(from8, from16);
    }

    [Fact]
    public void ABufferSmallerThanTheDataGivesTheSameBytesAsOneRound()
    {
        byte[] wave = Wave(1, 16, 8000, 0x1000, 0x2000, 0x3000, 0x4000, 0x5000, 0x6000, 0x7000);
        uint rate;
        // Rounds of four values, and of two for the 4-bit case, split the seven samples across
        // several reads, which must match one round of 512.
        Assert.Equal(WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(wave, 512, WiiMouseClient.ChannelMode.Mix, out rate).ToArray(),
            WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(wave, 4, WiiMouseClient.ChannelMode.Mix, out rate).ToArray());
        Assert.Equal(WiiMouseClient.ConvertWaveFileTo4BitSignedPCM(wave, 512, WiiMouseClient.ChannelMode.Mix, out rate).ToArray(),
            WiiMouseClient.ConvertWaveFileTo4BitSignedPCM(wave, 2, WiiMouseClient.ChannelMode.Mix, out rate).ToArray());
    }

    [Fact]
    public void InputThatIsNoPcmWaveRaisesWaveExceptionAndDisposesTheSource()
    {
        uint rate;
        MemoryStream text = new MemoryStream(Encoding.ASCII.GetBytes("This is no wave file."));
        Assert.Throws<WaveException>(() => WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(text, 512, true, WiiMouseClient.ChannelMode.Mix, out rate));
        // A disposed MemoryStream reports CanRead as false, so the call with true closed the
        // source even though the header check threw.
        Assert.False(text.CanRead);
        Assert.Throws<WaveException>(() => WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(Wave(1, 24, 8000, 0), 512, WiiMouseClient.ChannelMode.Mix, out rate));
        byte[] noData = Wave(1, 16, 8000);
        // Removing 16 bytes drops the empty data chunk's header and the id3 header, so the file
        // ends after the LIST chunk and no data chunk is found.
        Array.Resize(ref noData, noData.Length - 16);
        Assert.Throws<WaveException>(() => WiiMouseClient.ConvertWaveFileTo4BitSignedPCM(noData, 512, WiiMouseClient.ChannelMode.Mix, out rate));
    }
}
