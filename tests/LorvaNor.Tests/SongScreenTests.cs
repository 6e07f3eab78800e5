/*
 * Builds songs on the song screen. Loop chips tapped in viewName are appended to rows of audfull,
 * takes are recorded into audfull2, and RecorderService.audioDataMixFull is checked against sums
 * of loop and take samples. Playback is checked by reading the samples the speaker file gained
 * after a tap.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Widget;
using LorvaNor;
using Xunit;

public class SongScreenTests : AppTest
{
    [Fact]
    public void ChipAppendsItsLoopToTheRowAndTheSongPlaysIt()
    {
        OpenSongWithLoop();
        Host.Tap("viewName");
        AudioTracksView row = MainActivity.audioTracksViewFull[0];
        Assert.Equal(new[] { 0 }, RecorderService.selectedTracksGFull[0]);
        Assert.Equal((1, 50), (row.loopTrack.Count, row.totalWidth));
        short[] loop = Flat(RecorderService.audioData[0].audioData);
        Assert.Equal(loop, Flat(RecorderService.audioDataMixFull));
        Until(() => Host.Show("audfull").Contains("text A 10 50"));

        int start = Speaker().Length;
        Host.Tap("btnplay");
        Until(() => Speaker().Length >= start + loop.Length);
        // The song plays the loop from its first sample.
        Assert.Equal(loop, Speaker().Skip(start).Take(loop.Length));

        // Opened again, the screen shows each selected loop's chip once.
        Host.Back();
        Host.Tap("btnmusic");
        Assert.Single(MainActivity.audioTracksView2);
    }

    [Fact]
    public void RowsSumAndAMutedLoopKeepsItsLengthAsSilence()
    {
        OpenSongWithLoop();
        Host.Tap("viewName");
        Host.Tap("viewName");
        Host.Tap("btnloop");
        Assert.Equal(2, RecorderService.selectedTracksGFull.Count);
        Host.Tap("audfull", 1);
        Host.Tap("viewName");
        short[] loop = Flat(RecorderService.audioData[0].audioData);
        short[] doubled = loop.Select(s => (short)Math.Min(short.MaxValue, 2 * s)).ToArray();
        // Rows add with clamping. While both rows play the loop, each sample is doubled: 10000
        // becomes 20000, and 29999 clamps to 32767. After that, only row 0's second loop plays.
        Assert.Equal(doubled.Concat(loop), Flat(RecorderService.audioDataMixFull));

        // The second row is unselected past its loop, the first row's first loop selected and muted.
        Host.Tap("audfull", 1, 500);
        Host.Tap("audfull", 0, 10);
        Host.Tap("btnmute");
        Assert.True(MainActivity.audioTracksViewFull[0].loopTrack[0].mute);
        Assert.False(MainActivity.audioTracksViewFull[1].mute);
        // The muted loop adds silence but keeps its length. Row 1's loop fills the first part, row
        // 0's second loop fills the rest, and the mix stays two loops long.
        Assert.Equal(loop.Concat(loop), Flat(RecorderService.audioDataMixFull));
    }

    [Fact]
    public void TakesRecordContinueAndDeleteRenumbers()
    {
        Host.Tap("btnmusic");
        RecordTake(500);
        short[] take = Flat(RecorderService.audioDataFull[0].audioData);
        int recorded = take.Length - Size;
        // In a 500 ms take, every chunk but the last matches the mic from its start, and the last
        // chunk is zero.
        Assert.Equal(Mic(0, recorded), take.Take(recorded));
        Assert.All(take.Skip(recorded), s => Assert.Equal(0, s));
        Assert.Equal(take, Flat(RecorderService.audioDataMixFull));

        Host.Tap("audfull2");
        RecordTake(300);
        Assert.Single(RecorderService.audioDataFull);
        // With the take track selected, a new take lengthens that track rather than adding
        // another.
        Assert.True(Flat(RecorderService.audioDataFull[0].audioData).Length > take.Length);

        Host.Tap("audfull2");
        RecordTake(300);
        Assert.Equal(2, RecorderService.audioDataFull.Count);
        RecorderService.PannedAudioData second = RecorderService.audioDataFull[1];
        Activity screen = Host.Top;
        Host.Tap("audfull2", 0);
        Host.Tap("btndelete");
        Assert.Same(second, Assert.Single(RecorderService.audioDataFull));
        Assert.Equal((0, 0), (Assert.Single(MainActivity.audioTracksViewFull2).idxTrack, RecorderService.idxFull));
        // Deleting the first take moves the second to index 0 and rebuilds the screen.
        Assert.NotSame(screen, Host.Top);
        Assert.Equal("2", Host.Top.FindViewById<TextView>(Resource.Id.tvwtracknumberfull).Text);
        Assert.Equal(Flat(second.audioData), Flat(RecorderService.audioDataMixFull));
    }

    [Fact]
    public void RulerTapSetsThePositionAndPlayResumesAtThePausedCursor()
    {
        OpenSongWithLoop();
        Host.Tap("viewName");
        // 25 pixels are half a second: chunk 22050 / 4096 = 5.
        Host.Tap("timeticksfull", 0, 25);
        Assert.Equal((25, 25), (TimeTicksView.pos, RecorderService.sPos));
        int start = Speaker().Length;
        Host.Tap("btnplay");
        Until(() => Speaker().Length >= start + Size);
        Assert.Equal(RecorderService.audioDataMixFull[5], Speaker().Skip(start).Take(Size));

        Host.Tap("btnpause");
        Thread.Sleep(300);
        int paused = TimeTicksView.pos;
        // Pause leaves the cursor where playback stopped. The same pixel-to-chunk conversion gives
        // the resume chunk, e.g. 50 pixels gives 44100 * 0.25 * 4 = 44100 samples, which is chunk
        // 10.
        int chunk = (int)Math.Floor(Math.Floor(44100 * (paused / 200f) * 4) / Size);
        // A chunk at or past the loop's 11 wraps to chunk 0.
        chunk = chunk < LoopChunks ? chunk : 0;
        start = Speaker().Length;
        Host.Tap("btnplay");
        Until(() => Speaker().Length >= start + Size);
        Assert.Equal(RecorderService.audioDataMixFull[chunk], Speaker().Skip(start).Take(Size));

        Host.Tap("btnstop");
        // Stop ends song playback and puts the cursor and the ruler scroll back to 0.
        Assert.Equal((false, 0, 0), (RecorderService.IsPlayingFull, TimeTicksView.pos, TimeTicksView.scroll));
    }
}
