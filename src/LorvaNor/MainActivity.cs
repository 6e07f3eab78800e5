/*
 * Runs the loop screen and holds the static state and click handlers that the song screen also
 * uses. OnCreate sets the shared screen width and sample rate, starts the recorder service on a
 * first launch, binds the buttons, and rebuilds loop views from audioTracksView after Open or
 * Recreate. The handlers mostly set RecorderService flags and lists, toggle view selection and
 * mute, and ask for a remix or a redraw. currentActivity, panSource, saveSource and openSource are
 * statics that tell each handler which screen's lists to act on.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Applovin.Sdk;
using LorvaNor.Core;

namespace LorvaNor
{
    /// <summary>
    /// The loop screen. It also holds the statics and the button handlers that the song screen
    /// (MainMusicActivity) shares.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Activity
    {
        /// <summary>
        /// Stored as ints in currentActivity and panSource.
        /// </summary>
        public enum CurrentActivity { MainActivity, MainMusicActivity }
        public enum PanSource { Loop, Full }

        public static ImageButton btnRecord, btnPlay, btnPause, btnStop, btnPanLeft, btnPanRight, btnSaveProject,
            btnOpenProject, btnMusic, btnLoop, btnDeleteFull, btnExportProject, btnMute;
        public static TimeTicksView timeTicksViewFull;
        // loops, their name chips on the song screen, song rows and takes
        public static List<AudioTracksView> audioTracksView = new List<AudioTracksView>();
        public static List<AudioTracksView> audioTracksView2 = new List<AudioTracksView>();
        public static List<AudioTracksView> audioTracksViewFull = new List<AudioTracksView>();
        public static List<AudioTracksView> audioTracksViewFull2 = new List<AudioTracksView>();
        /// <summary>
        /// mWidth is the full display width in pixels. saveSource and openSource are 1 for the song
        /// file and 0 for the loops file.
        /// </summary>
        public static int mWidth, currentActivity, panSource, saveSource, openSource;
        public static int sample = 44100;
        /// <summary>
        /// While true, every AudioTracksView draw thread idles instead of drawing.
        /// </summary>
        public static bool isPaused;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The song screen lays itself out after this call.
            if (savedInstanceState != null && savedInstanceState.GetBoolean("MainMusicActivity"))
            {
                return;
            }

            DisplayMetrics displaymetrics = new DisplayMetrics();
            this.WindowManager.DefaultDisplay.GetRealMetrics(displaymetrics);
            // GetRealMetrics reports the whole display, so loops fill the screen width.
            mWidth = displaymetrics.WidthPixels;
            RecorderService.sample = sample;
            // The views treat size as samples per chunk. At 44100 Hz the take scale is 882 samples
            // a pixel, so one chunk there is about 4.6 pixels wide.
            RecorderService.size = 4096;
            // A recreated screen finds the service and the ad SDK already started.
            if (savedInstanceState == null)
            {
                StartService(new Intent(this, typeof(RecorderService)));
                AppLovinSdk.GetInstance(this).InitializeSdk(new SdkInitializationListener(this));
            }

            SetContentView(Resource.Layout.activity_main);
            BindLoopScreen();
            btnRecord.Click += BtnRecordOnClick;
            btnPlay.Click += BtnPlayOnClick;
            btnPause.Click += BtnPauseOnClick;
            btnStop.Click += BtnStopOnClick;
            btnPanLeft.Click += BtnPanLeftOnClick;
            btnPanRight.Click += BtnPanRightOnClick;
            btnSaveProject.Click += BtnSaveProjectOnClick;
            btnOpenProject.Click += BtnOpenProjectOnClick;
            btnMusic.Click += BtnMusicOnClick;

            TimeTicksView timeTicksView = FindViewById<TimeTicksView>(Resource.Id.timeticks);
            timeTicksView.Initialize(this.ApplicationContext, mWidth, 100);

            // After Open the loops are in the list already; each gets a row of this screen.
            for (int j = 0; j < audioTracksView.Count; j++)
            {
                AudioTracksView at = audioTracksView[j];
                // The old view may be a detached one from Open, or one from the screen being
                // recreated. A new inflated view takes its place.
                AudioTracksView loopView = AddLoopView();
                loopView.selected = at.selected;
                loopView.pan = at.pan;
                // The list is shared by reference, so the peaks are not rebuilt.
                loopView.Buffer2DrawF = at.Buffer2DrawF;
                loopView.Initialize(ApplicationContext, mWidth, 200, j, at.mLetter, at.bpm, sample);
                // Lets a draw thread the old view still runs end its loop.
                at.IsDrawing = false;
                // Replacing the entry keeps index j meaning the same loop.
                audioTracksView[j] = loopView;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            isPaused = false;
            // Back from the song screen, the shared statics point at this screen again.
            if (GetType() == typeof(MainActivity) && currentActivity != (int)CurrentActivity.MainActivity)
            {
                BindLoopScreen();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            isPaused = true;
        }

        private void BindLoopScreen()
        {
            currentActivity = (int)CurrentActivity.MainActivity;
            panSource = (int)PanSource.Loop;
            saveSource = 0;
            openSource = 0;
            btnRecord = FindViewById<ImageButton>(Resource.Id.btnrecord);
            btnPlay = FindViewById<ImageButton>(Resource.Id.btnplay);
            btnPause = FindViewById<ImageButton>(Resource.Id.btnpause);
            btnStop = FindViewById<ImageButton>(Resource.Id.btnstop);
            btnPanLeft = FindViewById<ImageButton>(Resource.Id.btnpanleft);
            btnPanRight = FindViewById<ImageButton>(Resource.Id.btnpanright);
            btnSaveProject = FindViewById<ImageButton>(Resource.Id.btnsave);
            btnOpenProject = FindViewById<ImageButton>(Resource.Id.btnopen);
            btnMusic = FindViewById<ImageButton>(Resource.Id.btnmusic);
        }

        private AudioTracksView AddLoopView()
        {
            LayoutInflater inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);
            View view = inflater.Inflate(Resource.Layout.view_track, null);
            FindViewById<LinearLayout>(Resource.Id.layTracks).AddView(view);
            return view.FindViewById<AudioTracksView>(Resource.Id.aud);
        }

        public void BtnRecordOnClick(object sender, EventArgs e)
        {
            // WillRecord stays true from this tap until DrawBuffer stores the new loop's first
            // chunk, so a second tap before then cannot start a second loop.
            if (RecorderService.IsRecording || AudioTracksView.WillRecord)
            {
                return;
            }
            AudioTracksView loopView = AddLoopView();
            int n = audioTracksView.Count;
            // Loops are lettered by position: the first is "A", the third "C". The tempo is four
            // beats per DURATION milliseconds; a DURATION of 2000 would give 240000 / 2000 = 120.
            loopView.Initialize(ApplicationContext, mWidth, 200, n, ((char)('A' + n)).ToString(), 4 * 60000 / TimeTicksView.DURATION, sample);
            audioTracksView.Add(loopView);
            // RecorderService is pointed at the new view before the recording flag is raised.
            RecorderService.audioTracksView = loopView;
            AudioTracksView.WillRecord = true;
            RecorderService.IsRecording = true;
        }

        public void BtnPlayOnClick(object sender, EventArgs e)
        {
            // Play starts only when the loop mix holds at least one chunk.
            if (RecorderService.audioDataMix.Count > 0)
            {
                RecorderService.IsPlaying = true;
            }
        }

        public void BtnPauseOnClick(object sender, EventArgs e)
        {
            // The same button stops the loop player or the song player, depending on the screen
            // shown.
            if (currentActivity == (int)CurrentActivity.MainActivity)
            {
                RecorderService.IsPlaying = false;
            }
            else
            {
                RecorderService.IsPlayingFull = false;
            }
        }

        public void BtnStopOnClick(object sender, EventArgs e)
        {
            if (currentActivity == (int)CurrentActivity.MainActivity)
            {
                RecorderService.IsPlaying = false;
                return;
            }
            RecorderService.IsPlayingFull = false;
            TimeTicksView.pos = 0;
            TimeTicksView.scroll = 0;
            // Both scroll fields are reset together because rows and takes are drawn against
            // AudioTracksView.scroll, which is kept equal to the ruler's.
            AudioTracksView.scroll = 0;
            TimeTicksView.forceDraw = true;
            RedrawSong();
        }

        private static void RedrawSong()
        {
            foreach (AudioTracksView atv in audioTracksViewFull)
            {
                atv.forceDraw = true;
            }
            foreach (AudioTracksView atv in audioTracksViewFull2)
            {
                atv.forceDraw = true;
            }
        }

        public void BtnPanLeftOnClick(object sender, EventArgs e)
        {
            PanSelected(true);
        }

        public void BtnPanRightOnClick(object sender, EventArgs e)
        {
            PanSelected(false);
        }

        private static void PanSelected(bool left)
        {
            // panSource picks the loop screen's loops or the song's takes. Rows are never panned
            // here.
            foreach (AudioTracksView atv in panSource == (int)PanSource.Loop ? audioTracksView : audioTracksViewFull2)
            {
                if (atv.selected)
                {
                    // drag = false pans by one whole chunk, so amount is unused.
                    atv.Pan(left, false, 0);
                }
            }
        }

        public void BtnMusicOnClick(object sender, EventArgs e)
        {
            StartActivity(typeof(MainMusicActivity));
        }

        public void BtnSaveProjectOnClick(object sender, EventArgs e)
        {
            ProjectFile.Save(saveSource == 1);
        }

        public void BtnOpenProjectOnClick(object sender, EventArgs e)
        {
            if (ProjectFile.Open(openSource == 1, this))
            {
                // Recreate runs OnCreate again, which lays out the loops that Open left in
                // audioTracksView.
                Recreate();
            }
        }

        public void BtnExportProjectOnClick(object sender, EventArgs e)
        {
            ProjectFile.Export();
            PRILALIOInterstitialAd.ShowAd();
        }

        public void BtnLoopOnClick(object sender, EventArgs e)
        {
            // As the song screen's OnCreate does on first entry; rows stay above the takes.
            LayoutInflater inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);
            View view = inflater.Inflate(Resource.Layout.view_trackfull, null);
            // Inserting at the row count places the new row after the last row and before the
            // first take.
            FindViewById<LinearLayout>(Resource.Id.layTracksFull).AddView(view, audioTracksViewFull.Count);
            AudioTracksView audioTracksView = view.FindViewById<AudioTracksView>(Resource.Id.audfull);
            audioTracksView.forceDraw = true;
            // Initialize takes the row's idxTrack from numTracksFull, which indexes
            // selectedTracksGFull. The empty list added next is its loop list.
            audioTracksView.Initialize(ApplicationContext, 200, 200, mWidth, 200, true, FindViewById<ScrollView>(Resource.Id.svtracks3), sample);
            audioTracksViewFull.Add(audioTracksView);
            RecorderService.selectedTracksGFull.Add(new List<int>());
        }

        public void BtnRecordFullOnClick(object sender, EventArgs e)
        {
            // A second tap while recording stops it.
            if (RecorderService.IsRecordingFull)
            {
                RecorderService.IsRecordingFull = false;
                return;
            }
            // A selected take is recorded on; otherwise a new take is added.
            AudioTracksView take = audioTracksViewFull2.Find(t => t.selected);
            if (take != null)
            {
                // idxFullAux tells RecorderService which existing take to record on; -1 below
                // means a new take.
                RecorderService.idxFullAux = take.idxTrack;
            }
            else
            {
                LayoutInflater inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);
                View view = inflater.Inflate(Resource.Layout.view_trackfull2, null);
                FindViewById<LinearLayout>(Resource.Id.layTracksFull).AddView(view);
                take = view.FindViewById<AudioTracksView>(Resource.Id.audfull2);
                take.forceDraw = true;
                take.Initialize(ApplicationContext, mWidth, 200, timeTicksViewFull, view.FindViewById<TextView>(Resource.Id.tvwtracknumberfull),
                    0, FindViewById<ScrollView>(Resource.Id.svtracks3), true, true, sample);
                audioTracksViewFull2.Add(take);
                RecorderService.idxFullAux = -1;
            }
            RecorderService.audioTracksViewFull = take;
            RecorderService.IsRecordingFull = true;
        }

        public void BtnPlayFullOnClick(object sender, EventArgs e)
        {
            // Playback is moved to the ruler's cursor before it starts, so play resumes where the
            // song was stopped or left.
            RecorderService.PositionPlayback(TimeTicksView.pos);
            RecorderService.IsPlayingFull = true;
        }

        public void BtnMute2OnClick(object sender, EventArgs e)
        {
            // A row's selected loops are muted, or the whole row when none of its loops is selected.
            foreach (AudioTracksView row in audioTracksViewFull)
            {
                // Example: a row with loops A and B where only B is selected toggles B alone. A
                // selected row with no selected loops toggles the whole row.
                bool loopSelected = false;
                foreach (LoopTrack lt in row.loopTrack)
                {
                    if (lt.selected)
                    {
                        lt.mute = !lt.mute;
                        loopSelected = true;
                    }
                }
                if (row.selected && !loopSelected)
                {
                    row.mute = !row.mute;
                }
            }
            foreach (AudioTracksView take in audioTracksViewFull2)
            {
                if (take.selected)
                {
                    take.mute = !take.mute;
                }
            }
            RedrawSong();
            // A remix follows so the song's sound matches the new mute flags.
            RecorderService.MixTracksFull();
        }

        public void BtnDeleteFullOnClick(object sender, EventArgs e)
        {
            // The loop runs backwards so RemoveAt does not shift entries not yet checked. Take i
            // and audioDataFull[i] are removed together.
            for (int i = audioTracksViewFull2.Count - 1; i >= 0; i--)
            {
                if (audioTracksViewFull2[i].selected)
                {
                    audioTracksViewFull2.RemoveAt(i);
                    RecorderService.audioDataFull.RemoveAt(i);
                }
            }
            // The mixer finds takes by idxTrack, so the later takes move up.
            for (int i = 0; i < audioTracksViewFull2.Count; i++)
            {
                audioTracksViewFull2[i].idxTrack = i;
            }
            RecorderService.idxFull = RecorderService.audioDataFull.Count - 1;
            foreach (AudioTracksView row in audioTracksViewFull)
            {
                List<int> loops = RecorderService.selectedTracksGFull[row.idxTrack];
                for (int k = row.loopTrack.Count - 1; k >= 0; k--)
                {
                    // loopTrack[k] and loops[k] are removed together to keep them parallel.
                    // totalWidth shrinks by the loop's width: at 120 bpm, floor(12000 / 120) = 100
                    // pixels.
                    if (row.loopTrack[k].selected)
                    {
                        row.totalWidth -= AudioTracksView.LoopWidth(loops[k]);
                        row.loopTrack.RemoveAt(k);
                        loops.RemoveAt(k);
                    }
                }
            }
            RecorderService.MixTracksFull();
            // Rows themselves are never deleted here, only the selected loops inside them.
            // Recreate lays out the screen again without the removed views.
            Recreate();
        }
    }
}
