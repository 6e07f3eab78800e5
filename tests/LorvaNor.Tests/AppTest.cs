using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Media;
using Com.Applovin.Mediation.Ads;
using LorvaNor;
using Xunit;

// The app's state is static, as in its one process on a phone: one app runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the app as the launcher does, in a files folder of its own, with one-second loops. The
/// microphone hears a ramp (sample i is i % 30000) for one loop, then 10000 for one loop.
/// </summary>
public abstract class AppTest : IDisposable
{
    protected const int Size = 4096, LoopChunks = 11;
    protected readonly string dir = Directory.CreateTempSubdirectory("lorvanor").FullName;

    protected AppTest()
    {
        Environment.SetEnvironmentVariable("HOME", dir);
        TimeTicksView.DURATION = 1000;
        short[] mic = Mic(0, 2 * LoopChunks * Size);
        byte[] data = new byte[mic.Length * 2];
        Buffer.BlockCopy(mic, 0, data, 0, data.Length);
        File.WriteAllBytes(Path.Combine(dir, "mic.wav"), Header(data.Length).Concat(data).ToArray());
        AudioRecord.InputFile = Path.Combine(dir, "mic.wav");
        AudioTrack.OutputFile = Path.Combine(dir, "speaker.wav");
        MaxInterstitialAd.Fill = false;
        MaxInterstitialAd.Shown = 0;
        Host.Start(typeof(MainActivity));
    }

    public void Dispose()
    {
        Quit();
        Directory.Delete(dir, true);
    }

    /// <summary>The app ends as its process would, and starts again with the same files.</summary>
    protected void Restart()
    {
        Quit();
        Host.Start(typeof(MainActivity));
    }

    private static void Quit()
    {
        Host.Shutdown();
        // The service's threads stop within a chunk once nothing records or plays.
        for (int i = 0; i < 2; i++)
        {
            RecorderService.IsRecording = RecorderService.IsRecordingFull = false;
            RecorderService.IsPlaying = RecorderService.IsPlayingFull = false;
            Thread.Sleep(300);
        }
        RecorderService.audioData.Clear();
        RecorderService.audioDataFull.Clear();
        RecorderService.selectedTracksG = new List<int>();
        RecorderService.selectedTracksGFull.Clear();
        RecorderService.audioDataMix.Clear();
        RecorderService.audioDataMixFull.Clear();
        RecorderService.InterruptPlaybackFull = false;
        MainActivity.audioTracksView.Clear();
        MainActivity.audioTracksView2.Clear();
        MainActivity.audioTracksViewFull.Clear();
        MainActivity.audioTracksViewFull2.Clear();
        AudioTracksView.WillRecord = false;
        AudioTracksView.scroll = TimeTicksView.scroll = TimeTicksView.pos = 0;
    }

    protected static byte[] Header(int bytes)
    {
        MemoryStream header = new MemoryStream();
        BinaryWriter w = new BinaryWriter(header);
        w.Write("RIFF".ToCharArray());
        w.Write(36 + bytes);
        w.Write("WAVEfmt ".ToCharArray());
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(44100);
        w.Write(88200);
        w.Write((short)2);
        w.Write((short)16);
        w.Write("data".ToCharArray());
        w.Write(bytes);
        return header.ToArray();
    }

    protected static short[] Mic(int from, int count) =>
        Enumerable.Range(from, count).Select(i => (short)(i < LoopChunks * Size ? i % 30000 : 10000)).ToArray();

    protected static short[] Flat(IEnumerable<short[]> chunks) => chunks.SelectMany(c => c).ToArray();

    /// <summary>The samples the speaker has played so far.</summary>
    protected short[] Speaker()
    {
        using FileStream f = new FileStream(Path.Combine(dir, "speaker.wav"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        byte[] wav = new byte[f.Length];
        f.ReadExactly(wav);
        short[] samples = new short[(wav.Length - 44) / 2];
        Buffer.BlockCopy(wav, 44, samples, 0, samples.Length * 2);
        return samples;
    }

    protected static void Until(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(20);
        }
    }

    /// <summary>Records a loop with the record button and waits for its end.</summary>
    protected static void RecordLoop()
    {
        Host.Tap("btnrecord");
        Until(() => !RecorderService.IsRecording);
    }

    /// <summary>From the loop screen: one loop, selected and stopped, then the song screen.</summary>
    protected static void OpenSongWithLoop()
    {
        RecordLoop();
        Host.Tap("aud");
        Host.Tap("btnstop");
        Host.Tap("btnmusic");
    }

    /// <summary>Presses record on the song screen, waits, and presses it again.</summary>
    protected static void RecordTake(int ms)
    {
        Host.Tap("btnrecord");
        Thread.Sleep(ms);
        Host.Tap("btnrecord");
        Thread.Sleep(400);
    }
}
