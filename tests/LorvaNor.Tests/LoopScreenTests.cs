/*
 * Drives the loop screen through taps and drags sent to Host, then checks the static state of
 * RecorderService, MainActivity and the views, along with the samples written to the speaker file.
 * Every test records from the mic that AppTest sets up, so expected samples can be rebuilt with
 * Mic and Flat.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Com.Applovin.Mediation.Ads;
using LorvaNor;
using Xunit;

public class LoopScreenTests : AppTest
{
    [Fact]
    public void StartOpensTheLoopScreenRunsTheServiceAndRetriesTheAd()
    {
        Assert.IsType<MainActivity>(Host.Top);
        Assert.True(RecorderService.IsRunning);
        Until(() => Host.Show("timeticks").Contains("line 0 100 1080 100 Yellow"));
        // The 2.3 s wait outlasts the first delay of 2000 ms, so two delays are expected by then:
        // 2000, then double that, 4000.
        Thread.Sleep(2300);
        Assert.Equal(new long[] { 2000, 4000 }, Handler.Delays.Take(2));
        // Nothing loaded: nothing is shown.
        PRILALIOInterstitialAd.ShowAd();
        Assert.Equal(0, MaxInterstitialAd.Shown);
    }

    [Fact]
    public void RecordedLoopHoldsTheMicAndPlaysRepeated()
    {
        RecordLoop();
        AudioTracksView loop = MainActivity.audioTracksView[0];
        Assert.Equal(("A", 240, false), (loop.mLetter, loop.bpm, AudioTracksView.WillRecord));
        Assert.Same(loop, RecorderService.audioTracksView);
        short[] data = Flat(RecorderService.audioData[0].audioData);
        Assert.Equal(LoopChunks * Size, data.Length);
        // Of the 11 chunks (45056 samples), the first ten (40960 samples) match the mic ramp from
        // its start, and the last chunk stays zero.
        Assert.Equal(Mic(0, (LoopChunks - 1) * Size), data.Take((LoopChunks - 1) * Size));
        Assert.All(data.Skip((LoopChunks - 1) * Size), s => Assert.Equal(0, s));
        Assert.Equal(LoopChunks, loop.Buffer2DrawF.Count);

        Until(() => Speaker().Length >= 2 * data.Length);
        short[] speaker = Speaker();
        // Playback repeats the loop with no gap, so the speaker's first 90112 samples are the loop
        // twice.
        Assert.Equal(data.Concat(data), speaker.Take(2 * data.Length));
    }

    [Fact]
    public void TwoLoopsMixAsASaturatingSum()
    {
        RecordLoop();
        RecordLoop();
        Assert.Equal("B", MainActivity.audioTracksView[1].mLetter);
        short[] first = Flat(RecorderService.audioData[0].audioData);
        short[] second = Flat(RecorderService.audioData[1].audioData);
        // The second loop starts at 10000, the value the mic gives after its first 45056 samples.
        Assert.Equal(10000, second[0]);
        short[] expected = first.Zip(second, (a, b) => (short)Math.Min(short.MaxValue, a + b)).ToArray();
        // Sums clamp at 32767. A ramp value of 29999 plus 10000 is 39999, so the mix must reach
        // short.MaxValue.
        Assert.Contains(short.MaxValue, expected);
        Assert.Equal(expected, Flat(RecorderService.audioDataMix));
    }

    [Fact]
    public void PanMovesOnlySelectedLoopsByChunkOrDragAndClamps()
    {
        RecordLoop();
        RecordLoop();
        short[][] chunks = RecorderService.audioDataMix.Select(c => c.ToArray()).ToArray();
        Host.Tap("btnpanleft");
        // With no loop selected, panning leaves every mix chunk as it was.
        Assert.Equal(chunks, RecorderService.audioDataMix);

        Host.Tap("aud", 0);
        AudioTracksView loop = MainActivity.audioTracksView[0];
        Assert.True(loop.selected);
        Host.Tap("btnpanleft");
        Assert.Equal((Size, -100f), (RecorderService.audioData[0].idxIni, loop.pan));
        // Moved one chunk left, loop 0 now starts at its chunk 1. Mix chunk 0 is that chunk plus
        // the second loop's 10000, clamped.
        Assert.Equal(RecorderService.audioData[0].audioData[1].Select(s => (short)Math.Min(short.MaxValue, s + 10000)), RecorderService.audioDataMix[0]);

        // A drag: 100 pixels, one chunk's width, to the right.
        Host.Drag("aud", 0, 400, 500);
        Assert.Equal((0, 0f), (RecorderService.audioData[0].idxIni, loop.pan));

        // Past the loop's length only the share up to its end is applied.
        float applied = RecorderService.PanLeft(0, true, 20, 1, 0);
        // Asked for 20 from position 0, the loop stops at its own 11 chunks, so idxIni is 45056
        // and the returned share is 11 / 20 = 0.55.
        Assert.Equal(LoopChunks * Size, RecorderService.audioData[0].idxIni);
        Assert.Equal(LoopChunks / 20f, applied, 3);
    }

    [Fact]
    public void PlayPauseAndStopTheLoops()
    {
        RecordLoop();
        Until(() => Speaker().Length > 0);
        Host.Tap("btnstop");
        Assert.False(RecorderService.IsPlaying);
        Thread.Sleep(300);
        int stopped = Speaker().Length;
        Thread.Sleep(300);
        // Two lengths read 300 ms apart are equal, so nothing reaches the speaker after stop.
        Assert.Equal(stopped, Speaker().Length);

        Host.Tap("btnplay");
        Until(() => Speaker().Length > stopped);
        Host.Tap("btnpause");
        Assert.False(RecorderService.IsPlaying);
    }

    [Fact]
    public void SongScreenOpensAndBackRestoresTheLoopScreen()
    {
        Activity loopScreen = Host.Top;
        Host.Tap("btnmusic");
        Assert.IsType<MainMusicActivity>(Host.Top);
        // Opening the song screen sets the current activity and the save and open sources to 1.
        Assert.Equal((1, 1, 1), (MainActivity.currentActivity, MainActivity.saveSource, MainActivity.openSource));

        Host.Back();
        Assert.Same(loopScreen, Host.Top);
        // The ruler's surface comes back with the screen, and the ruler draws on it again.
        string frame = Host.Show("timeticks");
        Until(() => Host.Show("timeticks") != frame);
        // Back resets them to 0 and the pan source to Loop, and MainActivity.btnRecord again holds
        // the loop screen's own button.
        Assert.Equal((0, (int)MainActivity.PanSource.Loop, 0, 0),
            (MainActivity.currentActivity, MainActivity.panSource, MainActivity.saveSource, MainActivity.openSource));
        Assert.Same(loopScreen.FindViewById<Android.Widget.ImageButton>(Resource.Id.btnrecord), MainActivity.btnRecord);
    }
}
