/*
 * Sets up the full-loop music screen. It puts a flag in the saved-state bundle, then hands that
 * bundle to the base activity. It binds the toolbar image buttons to click handlers and publishes
 * them through static fields of MainActivity, along with the screen, pan, save and open settings.
 * It builds a full-loop time ruler sized from the real display and stops the ruler from any
 * earlier opening. It then rebuilds three groups of track views from MainActivity's static lists:
 * a chip for each selected track, the full-loop rows (one blank row if there are none), and the
 * second kind of full rows. Each new view copies its state from the old one, which stops drawing
 * and is replaced in its list.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Essentials;
using Android.Views;
using Android.Widget;
using LorvaNor.Core;
using System;
using Android.Util;
using System.Collections.Generic;
using static LorvaNor.MainActivity;

namespace LorvaNor
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainMusicActivity : MainActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            //in MainMusicActivity show full loop
            if (savedInstanceState == null)
            {
                // On a first launch the bundle is null, so an empty one is made to carry the flag,
                // and the base OnCreate gets a non-null bundle here.
                savedInstanceState = new Bundle();
            }
            // The flag is written before base.OnCreate, so it is already in the bundle the base
            // class receives.
            savedInstanceState.PutBoolean("MainMusicActivity", true);

            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // The layout must be set before the FindViewById calls below, or each lookup returns
            // null and the click hookups throw.
            SetContentView(Resource.Layout.activity_main_music);

            MainActivity.currentActivity = (int)CurrentActivity.MainMusicActivity;
            MainActivity.panSource = (int)PanSource.Full;
            MainActivity.btnPanLeft = FindViewById<ImageButton>(Resource.Id.btnpanleft);
            MainActivity.btnPanLeft.Click += BtnPanLeftOnClick;
            MainActivity.btnPanRight = FindViewById<ImageButton>(Resource.Id.btnpanright);
            MainActivity.btnPanRight.Click += BtnPanRightOnClick;
            MainActivity.btnLoop = FindViewById<ImageButton>(Resource.Id.btnloop);
            MainActivity.btnLoop.Click += BtnLoopOnClick;
            MainActivity.btnRecord = FindViewById<ImageButton>(Resource.Id.btnrecord);
            MainActivity.btnRecord.Click += BtnRecordFullOnClick;
            MainActivity.btnPlay = FindViewById<ImageButton>(Resource.Id.btnplay);
            MainActivity.btnPlay.Click += BtnPlayFullOnClick;
            MainActivity.btnPause = FindViewById<ImageButton>(Resource.Id.btnpause);
            MainActivity.btnPause.Click += BtnPauseOnClick;
            MainActivity.btnStop = FindViewById<ImageButton>(Resource.Id.btnstop);
            MainActivity.btnStop.Click += BtnStopOnClick;
            MainActivity.btnDeleteFull = FindViewById<ImageButton>(Resource.Id.btndelete);
            MainActivity.btnDeleteFull.Click += BtnDeleteFullOnClick;
            MainActivity.btnExportProject = FindViewById<ImageButton>(Resource.Id.btnexport);
            MainActivity.btnExportProject.Click += BtnExportProjectOnClick;
            MainActivity.btnSaveProject = FindViewById<ImageButton>(Resource.Id.btnsave);
            MainActivity.saveSource = 1;
            MainActivity.btnSaveProject.Click += BtnSaveProjectOnClick;
            MainActivity.btnOpenProject = FindViewById<ImageButton>(Resource.Id.btnopen);
            MainActivity.openSource = 1;
            MainActivity.btnOpenProject.Click += BtnOpenProjectOnClick;
            MainActivity.btnMute = FindViewById<ImageButton>(Resource.Id.btnmute);
            MainActivity.btnMute.Click += BtnMute2OnClick;

            DisplayMetrics displaymetrics = new DisplayMetrics();
            // GetRealMetrics reports the whole display size, including areas taken by system bars,
            // so the ruler is laid out for the full physical width.
            this.WindowManager.DefaultDisplay.GetRealMetrics(displaymetrics);
            TimeTicksView timeTicksViewFull = FindViewById<TimeTicksView>(Resource.Id.timeticksfull);
            // The full-loop ruler paints only when this static flag is set, so setting it before
            // Initialize makes the new draw thread paint a first frame at once.
            TimeTicksView.forceDraw = true;
            // The trailing true picks the full-loop overload, which draws on a 150-pixel-high
            // canvas whatever height is passed and starts its own drawing thread.
            timeTicksViewFull.Initialize(this.ApplicationContext, displaymetrics.WidthPixels, displaymetrics.HeightPixels, true);
            // The ruler from an earlier opening of this screen ends its draw loop before the
            // static points at the new one; the static is null on the first opening.
            if (MainActivity.timeTicksViewFull != null)
            {
                MainActivity.timeTicksViewFull.IsDrawing = false;
            }
            MainActivity.timeTicksViewFull = timeTicksViewFull;

            LayoutInflater inflater = (LayoutInflater)GetSystemService(Android.Content.Context.LayoutInflaterService);
            LinearLayout layoutNames = FindViewById<LinearLayout>(Resource.Id.layNames2);
            layoutNames.RemoveAllViews();
            // The chips of an earlier opening of this screen stop drawing and make way for these.
            foreach (AudioTracksView at in MainActivity.audioTracksView2)
            {
                at.IsDrawing = false;
            }
            MainActivity.audioTracksView2.Clear();
            foreach (AudioTracksView at in MainActivity.audioTracksView)
            {
                // Only selected tracks get a chip in the names row.
                if (at.selected)
                {
                    View nameView = inflater.Inflate(Resource.Layout.view_name, null);
                    layoutNames.AddView(nameView);
                    AudioTracksView audioTracksView = nameView.FindViewById<AudioTracksView>(Resource.Id.viewName);
                    int width = 200;
                    // Chip width falls as tempo rises: at 120 bpm it is floor(12000 / 120) = 100
                    // pixels, and at 90 bpm it is floor(133.3) = 133.
                    int w = (int)System.Math.Floor((float)(width * 60) / at.bpm);
                    audioTracksView.LayoutParameters.Width = w;
                    audioTracksView.Buffer2DrawF = at.Buffer2DrawF;
                    audioTracksView.mLetter = at.mLetter;
                    audioTracksView.pan = at.pan;
                    audioTracksView.samplesPerPixel = at.samplesPerPixel;
                    audioTracksView.forceDraw = true;
                    HorizontalScrollView h = FindViewById<HorizontalScrollView>(Resource.Id.svtracks2);
                    // The height argument is the source's half canvas height rounded up, so 37.5
                    // becomes 38.
                    audioTracksView.Initialize(this.ApplicationContext, w, 100, at.mCanvasWidth, (int)System.Math.Ceiling(at.canvasHeightDiv2),
                        0, at.idxTrack, this, sample, h);
                    MainActivity.audioTracksView2.Add(audioTracksView);
                }
            }

            LinearLayout layoutTracks = FindViewById<LinearLayout>(Resource.Id.layTracksFull);
            layoutTracks.RemoveAllViews();
            ScrollView svTracksFull = FindViewById<ScrollView>(Resource.Id.svtracks3);
            // These static counters are reset before any row is created, so values from an earlier
            // opening do not carry over.
            AudioTracksView.numTracksFull = 0;
            AudioTracksView.numTracksFull2 = 0;
            AudioTracksView.numTracksLayout = 0;
            // With no full-loop rows yet, one blank row is created and an empty selection list is
            // added for it in RecorderService.
            if (MainActivity.audioTracksViewFull.Count == 0)
            {
                View view = inflater.Inflate(Resource.Layout.view_trackfull, null);
                layoutTracks.AddView(view);
                AudioTracksView audioTracksView = view.FindViewById<AudioTracksView>(Resource.Id.audfull);
                audioTracksView.forceDraw = true;
                audioTracksView.Initialize(ApplicationContext, 200, 200, MainActivity.mWidth, 200, true, svTracksFull, sample);
                MainActivity.audioTracksViewFull.Add(audioTracksView);
                RecorderService.selectedTracksGFull.Add(new List<int>());
            }
            else
            {

                // Otherwise each stored row is rebuilt at the same index, copying loop track,
                // selection, mute, total width and samples per pixel; the old view stops drawing
                // only after its replacement is initialized.
                for (int j = 0; j < MainActivity.audioTracksViewFull.Count; j++)
                {
                    AudioTracksView at = MainActivity.audioTracksViewFull[j];

                    View view = inflater.Inflate(Resource.Layout.view_trackfull, null);
                    layoutTracks.AddView(view);
                    AudioTracksView audioTracksView = view.FindViewById<AudioTracksView>(Resource.Id.audfull);
                    audioTracksView.loopTrack = at.loopTrack;
                    audioTracksView.selected = at.selected;
                    audioTracksView.mute = at.mute;
                    audioTracksView.totalWidth = at.totalWidth;
                    audioTracksView.samplesPerPixel = at.samplesPerPixel;
                    audioTracksView.forceDraw = true;
                    audioTracksView.Initialize(ApplicationContext, 200, 200, MainActivity.mWidth, 200, true, svTracksFull, sample);
                    at.IsDrawing = false;
                    MainActivity.audioTracksViewFull[j] = audioTracksView;
                }
            }

            // Rows of the second kind go into the same layout after the rows above, so they appear
            // below them, each with its own track-number label.
            for (int j = 0; j < MainActivity.audioTracksViewFull2.Count; j++)
            {
                AudioTracksView at = MainActivity.audioTracksViewFull2[j];

                View view = inflater.Inflate(Resource.Layout.view_trackfull2, null);
                layoutTracks.AddView(view);
                AudioTracksView audioTracksView = view.FindViewById<AudioTracksView>(Resource.Id.audfull2);
                TextView tvwTrackNumber = view.FindViewById<TextView>(Resource.Id.tvwtracknumberfull);
                audioTracksView.pan = at.pan;
                audioTracksView.selected = at.selected;
                audioTracksView.mute = at.mute;
                audioTracksView.totalWidth = at.totalWidth;
                audioTracksView.Buffer2DrawF = at.Buffer2DrawF;
                audioTracksView.samplesPerPixelFull = at.samplesPerPixelFull;
                audioTracksView.deltaPanFull = at.deltaPanFull;
                audioTracksView.forceDraw = true;
                // MainActivity.timeTicksViewFull was replaced earlier in this method, so these
                // rows get the new ruler and not the stopped one.
                audioTracksView.Initialize(ApplicationContext, MainActivity.mWidth, 200, MainActivity.timeTicksViewFull, tvwTrackNumber,
                    0, svTracksFull, true, true, sample);
                at.IsDrawing = false;
                MainActivity.audioTracksViewFull2[j] = audioTracksView;
            }
        }
    }
}
