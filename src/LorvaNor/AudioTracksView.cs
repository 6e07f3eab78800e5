using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using LorvaNor.Core;
using Thread = System.Threading.Thread;

namespace LorvaNor
{
    /// <summary>
    /// Draws one track on its own thread: a loop on the loop screen, a loop's name chip, a song row
    /// of loops laid end to end, or a take recorded over the song.
    /// </summary>
    public class AudioTracksView : SurfaceView, ISurfaceHolderCallback
    {
        private const int LOOP = 0, CHIP = 1, ROW = 2, TAKE = 4;

        /// <summary>
        /// Shared by the song rows and takes, and kept equal to TimeTicksView.scroll.
        /// </summary>
        public static int scroll = 0;
        public static bool WillRecord = false;
        public static int numTracksFull = 0, numTracksFull2 = 0, numTracksLayout = 0;

        public bool IsDrawing { get; set; }
        public bool forceDraw, selected, mute;
        public int bpm, idxTrack, totalWidth, mCanvasWidth, deltaPanFull;
        /// <summary>
        /// pan is in pixels; samplesPerPixelFull is the song screen's scale; the waveform's axis
        /// runs at canvasHeightDiv2.
        /// </summary>
        public float pan, samplesPerPixel, samplesPerPixelFull, canvasHeightDiv2;
        public string mLetter;
        /// <summary>
        /// One peak a chunk, from 0 to 1.
        /// </summary>
        public List<float> Buffer2DrawF = new List<float>();
        public List<LoopTrack> loopTrack = new List<LoopTrack>();

        private int kind, mCanvasHeight;
        private float scaleX = 1, oldX;
        private DateTime dateTimeDown;
        private Thread threadDraw;
        private Paint mWavePaint, mMutePaint, mLetterPaint, mSelectedPaint;

        public AudioTracksView(Context context) : base(context)
        {
            Holder.AddCallback(this);
        }

        public AudioTracksView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Holder.AddCallback(this);
        }

        //loop on the loop screen, filling the width
        public void Initialize(Context context, int width, int height, int idxTrack, string letter, int bpm, int sample)
        {
            SetLoop(width, idxTrack, letter, bpm, sample);
            Start(LOOP, width, height);
        }

        /// <summary>
        /// A loop's letter, tempo and scale, without drawing it: a loop read from a file.
        /// </summary>
        public void SetLoop(int width, int idxTrack, string letter, int bpm, int sample)
        {
            this.idxTrack = idxTrack;
            mLetter = letter;
            this.bpm = bpm;
            mCanvasWidth = width;
            // bpm counts 4 beats a loop, so a loop lasts 240 / bpm seconds.
            samplesPerPixel = sample * 240f / bpm / width;
        }

        //name chip of a loop, drawn as the loop scaled to the chip's width
        public void Initialize(Context context, int width, int height, int loopCanvasWidth, int loopCanvasHeightDiv2,
            int view, int idxTrack, Activity activity, int sample, HorizontalScrollView scrollView)
        {
            this.idxTrack = idxTrack;
            scaleX = width / (float)loopCanvasWidth;
            Start(CHIP, width, height);
        }

        //song row
        public void Initialize(Context context, int width, int height, int canvasWidth, int canvasHeight, bool full,
            ScrollView scrollView, int sample)
        {
            idxTrack = numTracksFull++;
            numTracksLayout++;
            Start(ROW, canvasWidth, canvasHeight);
        }

        //take
        public void Initialize(Context context, int canvasWidth, int height, TimeTicksView timeTicksView, TextView tvwTrackNumber,
            int view, ScrollView scrollView, bool full, bool take, int sample)
        {
            idxTrack = numTracksFull2++;
            numTracksLayout++;
            tvwTrackNumber.Text = numTracksLayout.ToString();
            // 200 pixels are 4 seconds, as on the song ruler.
            samplesPerPixelFull = sample / 50f;
            deltaPanFull = (int)Math.Round(RecorderService.size / samplesPerPixelFull);
            Start(TAKE, canvasWidth, height);
        }

        private void Start(int kind, int width, int height)
        {
            this.kind = kind;
            mCanvasWidth = width;
            mCanvasHeight = height;
            canvasHeightDiv2 = height / 2f;
            mWavePaint = NewPaint(Color.Green);
            mMutePaint = NewPaint(Color.Gray);
            mLetterPaint = NewPaint(Color.White);
            mLetterPaint.TextSize = 40;
            mSelectedPaint = NewPaint(Color.Red);
            mSelectedPaint.SetStyle(Paint.Style.Stroke);
            mSelectedPaint.StrokeWidth = 4;

            StartDrawing();
        }

        private void StartDrawing()
        {
            IsDrawing = true;
            threadDraw = new Thread(ThreadDraw);
            threadDraw.Start();
        }

        private static Paint NewPaint(Color color)
        {
            Paint paint = new Paint();
            paint.AntiAlias = true;
            paint.Color = color;
            paint.StrokeWidth = 2;
            return paint;
        }

        /// <summary>
        /// Width in pixels of a loop in a song row, the same as its name chip.
        /// </summary>
        public static int LoopWidth(int loop)
        {
            return (int)Math.Floor((float)(200 * 60) / MainActivity.audioTracksView[loop].bpm);
        }

        /// <summary>
        /// Keeps the peak of a chunk just recorded (view 0 a loop, 4 a take) and redraws.
        /// </summary>
        public void DrawBuffer(short[] buffer, int view, bool append)
        {
            int peak = 0;
            foreach (short s in buffer)
            {
                peak = Math.Max(peak, Math.Abs((int)s));
            }
            Buffer2DrawF.Add(peak / 32768f);
            if (view == LOOP)
            {
                WillRecord = false;
            }
            forceDraw = true;
        }

        /// <summary>
        /// Pans a loop or a take by one chunk, or by the pixels a drag moved; the view follows by
        /// the share of the move that RecorderService applied.
        /// </summary>
        public void Pan(bool left, bool drag, int amount)
        {
            int view = kind == TAKE ? TAKE : LOOP;
            int deltaPan = kind == TAKE ? deltaPanFull : (int)(RecorderService.size / samplesPerPixel);
            float applied = left ? RecorderService.PanLeft(idxTrack, drag, amount, deltaPan, view)
                : RecorderService.PanRight(idxTrack, drag, amount, deltaPan, view);
            pan += (left ? -applied : applied) * (drag ? amount : deltaPan);
            forceDraw = true;
        }

        private void ThreadDraw()
        {
            while (IsDrawing)
            {
                if (!forceDraw || MainActivity.isPaused)
                {
                    Thread.Sleep(16);
                    continue;
                }
                try
                {
                    Canvas canvas = Holder.LockCanvas();
                    if (canvas == null)
                        continue;
                    forceDraw = false;
                    canvas.DrawColor(Color.Black);
                    canvas.Save();
                    if (kind == ROW)
                    {
                        DrawRow(canvas);
                    }
                    else
                    {
                        DrawWave(canvas);
                    }
                    canvas.Restore();
                    if (selected)
                    {
                        canvas.DrawRect(0, 0, mCanvasWidth, mCanvasHeight, mSelectedPaint);
                    }
                    // Every canvas taken is posted: SurfaceDestroyed waits for this thread.
                    Holder.UnlockCanvasAndPost(canvas);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
            }
        }

        private void DrawWave(Canvas canvas)
        {
            float step;
            if (kind == TAKE)
            {
                canvas.Translate(pan - scroll, 0);
                step = RecorderService.size / samplesPerPixelFull;
            }
            else
            {
                canvas.Translate(pan * scaleX, 0);
                step = RecorderService.size / samplesPerPixel * scaleX;
            }
            Paint paint = mute ? mMutePaint : mWavePaint;
            for (int i = 0; i < Buffer2DrawF.Count; i++)
            {
                float peak = Buffer2DrawF[i] * canvasHeightDiv2;
                canvas.DrawLine(i * step, canvasHeightDiv2 - peak, i * step, canvasHeightDiv2 + peak, paint);
            }
            if (mLetter != null)
            {
                canvas.DrawText(mLetter, 10, 50, mLetterPaint);
            }
        }

        private void DrawRow(Canvas canvas)
        {
            canvas.Translate(-scroll, 0);
            List<int> loops = RecorderService.selectedTracksGFull[idxTrack];
            int x = 0;
            for (int k = 0; k < loopTrack.Count; k++)
            {
                int w = LoopWidth(loops[k]);
                canvas.DrawRect(x, 10, x + w - 2, mCanvasHeight - 10, mute || loopTrack[k].mute ? mMutePaint : mWavePaint);
                if (loopTrack[k].selected)
                {
                    canvas.DrawRect(x, 10, x + w - 2, mCanvasHeight - 10, mSelectedPaint);
                }
                canvas.DrawText(MainActivity.audioTracksView[loops[k]].mLetter, x + 10, 50, mLetterPaint);
                x += w;
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            float x = e.GetX();
            bool held = (DateTime.Now - dateTimeDown).TotalMilliseconds > TimeTicksView.THR_MILI;
            if (e.Action == MotionEventActions.Down)
            {
                dateTimeDown = DateTime.Now;
                oldX = x;
            }
            else if (e.Action == MotionEventActions.Move)
            {
                // A held press pans loops and takes as the finger moves; finger left pans left.
                if (held && x != oldX && (kind == LOOP || kind == TAKE))
                {
                    Pan(x < oldX, true, (int)Math.Abs(x - oldX));
                    oldX = x;
                }
            }
            else if (e.Action == MotionEventActions.Up && !held)
            {
                Tap(x);
            }
            return true;
        }

        private void Tap(float x)
        {
            if (kind == CHIP)
            {
                AddToRows();
                return;
            }
            if (kind == ROW)
            {
                // The loop under the finger, else the row past its last loop.
                List<int> loops = RecorderService.selectedTracksGFull[idxTrack];
                int end = 0;
                for (int k = 0; k < loopTrack.Count; k++)
                {
                    end += LoopWidth(loops[k]);
                    if (x + scroll < end)
                    {
                        loopTrack[k].selected = !loopTrack[k].selected;
                        forceDraw = true;
                        return;
                    }
                }
            }
            selected = !selected;
            forceDraw = true;
        }

        /// <summary>
        /// Appends this chip's loop to each selected row, or to the first row when none is.
        /// </summary>
        private void AddToRows()
        {
            List<AudioTracksView> rows = MainActivity.audioTracksViewFull.FindAll(r => r.selected);
            if (rows.Count == 0)
            {
                rows.Add(MainActivity.audioTracksViewFull[0]);
            }
            foreach (AudioTracksView row in rows)
            {
                RecorderService.selectedTracksGFull[row.idxTrack].Add(idxTrack);
                row.loopTrack.Add(new LoopTrack());
                row.totalWidth += mCanvasWidth;
                row.forceDraw = true;
            }
            RecorderService.MixTracksFull();
        }

        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height)
        {
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            forceDraw = true;
            // The draw thread ended with the old surface, so a new surface gets a new one.
            if (threadDraw != null && !threadDraw.IsAlive)
            {
                StartDrawing();
            }
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            IsDrawing = false;
            // The surface goes when this returns, so the draw thread first ends its frame.
            threadDraw?.Join();
        }
    }
}
