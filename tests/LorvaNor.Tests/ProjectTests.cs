/*
 * Saves, opens and exports projects, checking that state read back from files matches what the
 * taps built. Saved state is checked only after a restart, so everything compared there came from
 * disk.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Com.Applovin.Mediation.Ads;
using LorvaNor;
using LorvaNor.Core;
using Xunit;

public class ProjectTests : AppTest
{
    [Fact]
    public void SongSavedAndOpenedGivesTheSameMixAndScreen()
    {
        OpenSongWithLoop();
        Host.Tap("viewName");
        Host.Tap("viewName");
        // Chips are 50 pixels wide, so x 60 selects the second of the row's two loops, which is
        // then muted.
        Host.Tap("audfull", 0, 60);
        Host.Tap("btnmute");
        RecordTake(300);
        Host.Tap("btnpanleft");
        Host.Tap("audfull2");
        Host.Tap("btnpanleft");
        short[] mix = Flat(RecorderService.audioDataMixFull);
        Host.Tap("btnsave");

        Restart();
        Host.Tap("btnmusic");
        Host.Tap("btnopen");
        Assert.IsType<MainMusicActivity>(Host.Top);
        Assert.Equal(mix, Flat(RecorderService.audioDataMixFull));
        AudioTracksView row = Assert.Single(MainActivity.audioTracksViewFull);
        Assert.Equal(new[] { false, true }, row.loopTrack.Select(l => l.mute));
        Assert.Equal(100, row.totalWidth);
        // The take was selected and panned left one chunk before saving, so it opens with idxIni
        // 4096.
        Assert.Equal(Size, RecorderService.audioDataFull[0].idxIni);
        Assert.Equal("A", Assert.Single(MainActivity.audioTracksView).mLetter);
        Assert.Single(MainActivity.audioTracksView2);
        Until(() => Host.Show("viewName").Contains("text A"));
        Assert.DoesNotContain("NaN", Host.Show("viewName"));
        Assert.Equal((0, 0), (RecorderService.idx, RecorderService.idxFull));
        // The muted second chip is drawn in gray from x 50 to 98.
        Until(() => Host.Show("audfull").Contains("rect 50 10 98 190 Gray"));
    }

    [Fact]
    public void LoopsFileOpensWithAnEmptySongAndNoFileChangesNothing()
    {
        Activity screen = Host.Top;
        Host.Tap("btnopen");
        // With no saved file, open keeps the same screen and adds no loops.
        Assert.Same(screen, Host.Top);
        Assert.Empty(RecorderService.audioData);

        RecordLoop();
        Host.Tap("aud");
        Host.Tap("btnsave");
        short[] mix = Flat(RecorderService.audioDataMix);
        Restart();
        Host.Tap("btnmusic");
        Host.Back();
        Host.Tap("btnopen");
        Assert.Equal(mix, Flat(RecorderService.audioDataMix));
        Assert.True(Assert.Single(MainActivity.audioTracksView).selected);
        // A loops file brings back the loops and their selection but leaves the song empty.
        Assert.Empty(RecorderService.selectedTracksGFull);
        Assert.Empty(MainActivity.audioTracksViewFull);
        Assert.Same(MainActivity.audioTracksView[0], Host.Top.FindViewById<AudioTracksView>(Resource.Id.aud));
    }

    [Fact]
    public void ExportWritesTheSongAndShowsTheAd()
    {
        MaxInterstitialAd.Fill = true;
        Restart();
        Host.Tap("btnmusic");
        Host.Tap("btnexport");
        // An empty song writes no file, yet the ad is still shown once.
        Assert.False(File.Exists(ProjectFile.ExportFile));
        Assert.Equal(1, MaxInterstitialAd.Shown);

        RecordTake(300);
        Host.Tap("btnexport");
        short[] mix = Flat(RecorderService.audioDataMixFull);
        byte[] wav = File.ReadAllBytes(ProjectFile.ExportFile);
        Assert.Equal(Header(mix.Length * 2), wav.Take(44));
        // After the 44-byte header made by Header, the file holds the mix samples, read back with
        // BitConverter from byte 44 onward.
        Assert.Equal(mix, Enumerable.Range(0, mix.Length).Select(i => BitConverter.ToInt16(wav, 44 + 2 * i)));
        // The ad loaded again after it closed.
        Assert.Equal(2, MaxInterstitialAd.Shown);
    }
}
