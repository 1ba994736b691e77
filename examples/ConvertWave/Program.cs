/*
 * Converts the WAV file named by the single argument to 8-bit and 4-bit signed PCM, averaging a
 * stereo file's two channels, and writes the results beside it as .pcm8 and .pcm4. Exit code 2
 * means a wrong argument count, 1 a WaveException from the converter, and 0 success.
 */
using System;
using System.IO;
using WaveFiles;
using WiiMouseUtils.WiimotesPipedComm;

/// <summary>
/// Converts a WAV file to 8-bit and 4-bit signed PCM, written beside it as .pcm8 and .pcm4.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: ConvertWave.exe FILE.wav");
            return 2;
        }
        try
        {
            uint sampleRate;
            // Each conversion opens the file anew and reads its header, so the second call sets
            // sampleRate to the same value. The tests show that the 4096 buffer size does not
            // change the output bytes.
            MemoryStream pcm8 = WiiMouseClient.ConvertWaveFileTo8BitSignedPCM(File.OpenRead(args[0]), 4096, true, WiiMouseClient.ChannelMode.Mix, out sampleRate);
            MemoryStream pcm4 = WiiMouseClient.ConvertWaveFileTo4BitSignedPCM(File.OpenRead(args[0]), 4096, true, WiiMouseClient.ChannelMode.Mix, out sampleRate);
            File.WriteAllBytes(Path.ChangeExtension(args[0], ".pcm8"), pcm8.ToArray());
            File.WriteAllBytes(Path.ChangeExtension(args[0], ".pcm4"), pcm4.ToArray());
            Console.WriteLine("sample rate: {0} Hz, 8-bit: {1} bytes, 4-bit: {2} bytes", sampleRate, pcm8.Length, pcm4.Length);
            return 0;
        }
        catch (WaveException e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}
