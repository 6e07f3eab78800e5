/*
 * Draws a time ruler on a SurfaceView from a background thread, in one of two modes chosen by
 * which Initialize overload runs. Mode 0 redraws without pause: it draws tick lines and dots
 * across the width and a green line that sweeps the width once every DURATION milliseconds, and it
 * keeps a countdown in remainingTime. Mode 1, the full loop, redraws only when the static
 * forceDraw flag is set. It draws labels every 250 pixels shifted by the static scroll, plus a
 * green playback line at pos. On a mode-1 view a held drag scrolls the ruler and the full-loop
 * track views together, and a short tap moves playback. The surface callbacks stop the thread
 * before the surface goes and start a new one when a surface returns.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Math = System.Math;
using Thread = System.Threading.Thread;
 
namespace LorvaNor
{
    public class TimeTicksView : SurfaceView, ISurfaceHolderCallback
    {
        /// <summary>
        /// Milliseconds for one sweep of the mode-0 line across the width; also the value
        /// remainingTime is reset to.
        /// </summary>
        public static int DURATION = 4000;
        /// <summary>
        /// The draw loop runs while this is true; SurfaceDestroyed or the owning activity clears it
        /// to end the thread.
        /// </summary>
        public bool IsDrawing { get; set; }

        private int mCanvasWidth, mCanvasHeight, mCanvasHeightDiv2, mCanvasWidthDiv4, mCanvasWidthDiv8, mCanvasWidthDiv24;

        private Paint mCanvasBoundsPaint, mLinePaint1, mLinePaint2, mLinePaint3, mLinePaint4;
        private Paint mPointPaint, mSecondsPaint;

        /// <summary>
        /// Countdown in milliseconds, changed only under lock on this view inside DrawTimeTicks.
        /// </summary>
        public int remainingTime = DURATION;
        private readonly Rect textBounds = new Rect();
        /// <summary>
        /// Time of the previous mode-0 frame, used to measure how far the line moves.
        /// </summary>
        private DateTime timeAnt;
        /// <summary>
        /// Drawing mode: 0 from the three-argument Initialize, 1 from the full-loop overload.
        /// </summary>
        public int kind;
        /// <summary>
        /// Spacing of the mode-1 labels, which count 0, 5, 10 and so on.
        /// </summary>
        private const int width5sec = 250;
        public static float lineX = 0;//horizontal position of green line from 0 to mCanvasWidth
        /// <summary>
        /// Static, so the flag is shared by every instance; a mode-1 thread clears it after taking
        /// a canvas.
        /// </summary>
        public static bool forceDraw = false;
        /// <summary>
        /// Static pixel offset of the full-loop ruler, moved in step with AudioTracksView.scroll by
        /// OnTouchEvent.
        /// </summary>
        public static int scroll = 0;
        /// <summary>
        /// -1 means no previous finger position is known.
        /// </summary>
        private static float oldX = -1;
        private static DateTime dateTimeDown;
        /// <summary>
        /// A touch held longer than this many milliseconds becomes a drag; one released within it
        /// is a tap.
        /// </summary>
        public static int THR_MILI = 400;
        private static bool isDown = false;
        /// <summary>
        /// X position of the playback line in scrolled content coordinates.
        /// </summary>
        public static int pos = 0;
        private Thread threadDraw;

        public TimeTicksView(Context context) : base(context)
        {
            // Places the surface above the window, so the ruler is not hidden behind other views.
            SetZOrderOnTop(true);
            // Registers this view so the Surface* callbacks below receive lifecycle events.
            Holder.AddCallback(this);
        }

        public TimeTicksView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetZOrderOnTop(true);
            Holder.AddCallback(this);
        }

        public void Initialize(Context context, int width, int height)
        {
            // The derived widths use integer division, so a width of 1080 gives 270, 135 and 45;
            // the canvas height is fixed at 100 pixels.
            mCanvasWidth = width;
            mCanvasWidthDiv4 = mCanvasWidth / 4;
            mCanvasWidthDiv8 = mCanvasWidth / 8;
            mCanvasWidthDiv24 = mCanvasWidth / 24;
            mCanvasHeight = 100;
            mCanvasBoundsPaint = new Paint();
            mCanvasBoundsPaint.AntiAlias = true;
            mCanvasBoundsPaint.Color = Color.Yellow;
            mCanvasBoundsPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            mCanvasBoundsPaint.StrokeWidth = 1;
            mCanvasHeightDiv2 = mCanvasHeight / 2;
            mLinePaint1 = new Paint();
            mLinePaint1.AntiAlias = true;
            mLinePaint1.Color = Color.WhiteSmoke;
            mLinePaint1.SetStyle(Android.Graphics.Paint.Style.Stroke);
            mLinePaint1.StrokeWidth = 1;
            mLinePaint2 = new Paint();
            mLinePaint2.AntiAlias = true;
            mLinePaint2.Color = Color.WhiteSmoke;
            mLinePaint2.SetStyle(Android.Graphics.Paint.Style.Stroke);
            mLinePaint2.StrokeWidth = .8f;
            mLinePaint3 = new Paint();
            mLinePaint3.AntiAlias = true;
            mLinePaint3.Color = Color.Green;
            mLinePaint3.SetStyle(Android.Graphics.Paint.Style.Stroke);
            mLinePaint3.StrokeWidth = 1.5f;
            mPointPaint = new Paint();
            mPointPaint.AntiAlias = true;
            mPointPaint.Color = Color.WhiteSmoke;
            mPointPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            mPointPaint.StrokeWidth = 2.5f;
            kind = 0;

            // The thread starts last, so paints and sizes are ready before its first frame.
            threadDraw = new Thread(new ThreadStart(ThreadDraw));
            threadDraw.Start();
        }

        //full loop
        public void Initialize(Context context, int width, int height, bool b)
        {
            // Full-loop setup uses a 150-pixel canvas, a thicker green line paint and a 50-pixel
            // text paint for the labels; the bool argument only selects this overload.
            mCanvasWidth = width;
            mCanvasWidthDiv4 = mCanvasWidth / 4;
            mCanvasWidthDiv8 = mCanvasWidth / 8;
            mCanvasWidthDiv24 = mCanvasWidth / 24;
            mCanvasHeight = 150;
            mCanvasBoundsPaint = new Paint();
            mCanvasBoundsPaint.AntiAlias = true;
            mCanvasBoundsPaint.Color = Color.Yellow;
            mCanvasBoundsPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            mCanvasBoundsPaint.StrokeWidth = 1;
            mCanvasHeightDiv2 = mCanvasHeight / 2;
            mLinePaint4 = new Paint();
            mLinePaint4.AntiAlias = true;
            mLinePaint4.Color = Color.Green;
            mLinePaint4.SetStyle(Android.Graphics.Paint.Style.Stroke);
            mLinePaint4.StrokeWidth = 2.5f;
            mPointPaint = new Paint();
            mPointPaint.AntiAlias = true;
            mPointPaint.Color = Color.WhiteSmoke;
            mPointPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            mPointPaint.StrokeWidth = 2.5f;
            mSecondsPaint = new Paint();
            mSecondsPaint.AntiAlias = true;
            mSecondsPaint.Color = Color.Green;
            mSecondsPaint.SetStyle(Android.Graphics.Paint.Style.FillAndStroke);
            mSecondsPaint.StrokeWidth = 1;
            mSecondsPaint.TextAlign = Paint.Align.Left;
            mSecondsPaint.TextSize = 50;
            kind = 1;

            threadDraw = new Thread(new ThreadStart(ThreadDraw));
            threadDraw.Start();
        }

        private void ThreadDraw()
        {
            // Starting the clock here keeps the first frame's elapsed time near zero, so the line
            // does not jump.
            timeAnt = System.DateTime.Now;
            IsDrawing = true;

            while (IsDrawing)
            {
                // Nothing is drawn while MainActivity.isPaused is set; the loop keeps checking
                // until it clears.
                if (!MainActivity.isPaused)
                {
                    try
                    {
                        Canvas canvas;

                        if (kind == 0)
                        {

                            // LockCanvas returns null when the surface is not available; continue
                            // retries on the next pass.
                            canvas = Holder.LockCanvas();
                            if (canvas == null)
                                continue;
                            canvas.DrawColor(Color.Black);
                            // DrawTimeTicks also advances lineX and remainingTime, so mode-0
                            // timing moves only as frames are drawn.
                            DrawTimeTicks(canvas);

                            canvas.DrawLine(0,
                               mCanvasHeight,
                               mCanvasWidth,
                               mCanvasHeight,
                               mCanvasBoundsPaint);
                            // Every canvas taken is posted: SurfaceDestroyed waits for this
                            // thread, so the surface is still there.
                            Holder.UnlockCanvasAndPost(canvas);
                        }
                        else
                        {
                            // Mode 1 paints only on request, so a still ruler costs no drawing.
                            if (forceDraw)
                            {
                                canvas = Holder.LockCanvas();
                                if (canvas == null)
                                    continue;
                                // The flag is cleared only after a canvas was obtained, so a
                                // request is not lost when LockCanvas returns null.
                                forceDraw = false;
                                canvas.DrawColor(Color.Black);
                                canvas.Save();
                                // Shifting left by scroll and drawing up to mCanvasWidth + scroll
                                // fills the visible area: with scroll 300 on width 1080, content x
                                // 0 to 1380 is drawn and 300 to 1380 shows.
                                canvas.Translate(-scroll, 0);//scroll
                                int i = 0;
                                while (i <= mCanvasWidth + scroll)
                                {
                                    canvas.DrawPoint(i, mCanvasHeightDiv2, mPointPaint);
                                    i += mCanvasWidthDiv24;
                                }
                                int j = 0;
                                for (i = 0; i <= mCanvasWidth + scroll; i += width5sec)
                                {
                                    string text = "" + j;
                                    mSecondsPaint.GetTextBounds(text, 0, text.Length, textBounds);
                                    // ExactCenterY of the text bounds lies above the baseline, so
                                    // subtracting it centers each label vertically on the middle
                                    // of the canvas.
                                    canvas.DrawText(text, i + 1, mCanvasHeightDiv2 - textBounds.ExactCenterY(), mSecondsPaint);
                                    j += 5;
                                }
                                // Drawn inside the translation, so pos is in content coordinates
                                // and moves with scrolling.
                                canvas.DrawLine(pos, 2,
                                     pos,
                                     mCanvasHeight - 2,
                                     mLinePaint4);
                                // Restoring before the border keeps the bottom line fixed while
                                // the content scrolls.
                                canvas.Restore();
                                canvas.DrawLine(0,
                                  mCanvasHeight,
                                  mCanvasWidth,
                                  mCanvasHeight,
                                  mCanvasBoundsPaint);
                                Holder.UnlockCanvasAndPost(canvas);
                            }
                        }

                    }
                    catch (System.Exception e)
                    {
                        // Any drawing error is printed, and the loop goes on to the next pass.
                        System.Console.WriteLine(e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// With width 1080, long lines fall at 0, 270, 540, 810 and 1080, shorter lines at 135,
        /// 405, 675 and 945, and dots at the other multiples of 45.
        /// </summary>
        private void DrawTimeTicks(Canvas canvas)
        {
            int i = 0;
            while (i <= mCanvasWidth)
            {
                canvas.DrawLine(i, 5,
                    i,
                    mCanvasHeight - 5,
                    mLinePaint1);
                i += mCanvasWidthDiv4;
            }
            i = mCanvasWidthDiv8;
            while (i <= mCanvasWidth)
            {
                canvas.DrawLine(i, 15,
                    i,
                    mCanvasHeight - 15,
                    mLinePaint2);
                i += mCanvasWidthDiv4;
            }
            i = mCanvasWidthDiv24;
            while (i <= mCanvasWidth)
            {
                // Dots are skipped where they would land on a multiple of the eighth width, which
                // in the example is every line position.
                if (i % mCanvasWidthDiv8 != 0)
                {
                    canvas.DrawPoint(i, mCanvasHeightDiv2, mPointPaint);
                }
                i += mCanvasWidthDiv24;
            }
            canvas.DrawLine(lineX, 2,
                           lineX,
                           mCanvasHeight - 2,
                           mLinePaint3);

            // Elapsed time since the previous frame sets how far the line moves.
            var x = System.DateTime.Now - timeAnt;
            int elapsedTime = (int)x.TotalMilliseconds;
            if (!AudioTracksView.WillRecord && !RecorderService.IsRecording)
            {
                lineX += (mCanvasWidth * elapsedTime) / (float)DURATION;
                // On passing the right edge the line wraps by one width and the countdown restarts
                // at DURATION.
                if (lineX > mCanvasWidth)
                {
                    lineX -= mCanvasWidth;
                    remainingTime = DURATION;
                }
                lock (this)
                {
                    remainingTime -= elapsedTime;
                    // If the countdown goes below zero, it restarts at DURATION.
                    if (remainingTime < 0)
                    {
                        remainingTime = DURATION;
                    }
                }
            }
            else
            {
                lock (this)
                {
                    // While recording or about to record, the line stays still and the remaining
                    // time comes from its position: at lineX 250 on width 1000, (750 × 4000) /
                    // 1000 = 3000 ms.
                    remainingTime = (int)Math.Floor((mCanvasWidth - lineX) * DURATION / mCanvasWidth);
                    if (remainingTime < 0)
                    {
                        remainingTime = DURATION;
                    }
                }
            }
            // Stored at the end, so the next frame measures only the time since this one.
            timeAnt = DateTime.Now;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Touches are swallowed without effect while a full recording runs.
            if (RecorderService.IsRecordingFull)
                return true;
            // Stops parent scroll views from taking over the gesture, so a horizontal drag reaches
            // this view.
            Parent.RequestDisallowInterceptTouchEvent(true);
            if (e.Action == MotionEventActions.Down || e.Action == MotionEventActions.Move)
            {
                float x = e.GetX();//position of the finger
                // The first Down or Move of a gesture stores the start time used to tell a tap
                // from a drag.
                if (!isDown)
                {
                    isDown = true;
                    dateTimeDown = DateTime.Now;
                }
                else
                {
                    // Only in mode 1, and only after THR_MILI milliseconds, does finger movement
                    // scroll.
                    if ((DateTime.Now - dateTimeDown).TotalMilliseconds > THR_MILI && kind == 1)
                    {
                        //move
                        if (oldX == -1)
                        {
                            oldX = x;
                        }
                        else if (x != oldX)
                        {
                            // Delta is the finger movement reversed, so dragging right by 30
                            // pixels gives -30 and scrolls back toward the start.
                            int delta = (int)(x - oldX) * -1;
                            //find the totalWidth
                            int w = 0;
                            // The scroll limit is the largest totalWidth across both lists of
                            // full-loop track views.
                            foreach (AudioTracksView atf in MainActivity.audioTracksViewFull)
                            {
                                if (atf.totalWidth > w)
                                {
                                    w = atf.totalWidth;
                                }
                            }
                            foreach (AudioTracksView atf in MainActivity.audioTracksViewFull2)
                            {
                                if (atf.totalWidth > w)
                                {
                                    w = atf.totalWidth;
                                }
                            }
                            // A move that would leave 0 to w is dropped whole, not clamped: with
                            // scroll 10 and delta -30 nothing changes.
                            if (scroll + delta >= 0 && scroll + delta <= w)
                            {
                                scroll += delta;
                                forceDraw = true;
                                // The track views scroll by the same delta and are asked to
                                // repaint, keeping them aligned with the ruler.
                                AudioTracksView.scroll += delta;
                                foreach (AudioTracksView atf in MainActivity.audioTracksViewFull)
                                {
                                    atf.forceDraw = true;
                                }
                                foreach (AudioTracksView atf in MainActivity.audioTracksViewFull2)
                                {
                                    atf.forceDraw = true;
                                }
                            }
                        }
                    }
                }
                // Every Down or Move stores the latest x, which a later Up uses as the tap
                // position.
                oldX = x;
            }
            else if (e.Action == MotionEventActions.Up)
            {
                if (isDown)
                {
                    // A release within THR_MILI on a mode-1 view counts as a tap that moves
                    // playback.
                    if ((DateTime.Now - dateTimeDown).TotalMilliseconds <= THR_MILI && kind == 1)
                    {
                        // The tap position is made absolute by adding scroll: with scroll 300 and
                        // a tap at 120.4, p is 421.
                        int p = scroll + (int)Math.Ceiling(oldX);//renew position
                        RecorderService.PositionPlayback(p);
                        pos = p;
                        forceDraw = true;
                    }
                    isDown = false;
                }
                // Clearing oldX makes the next drag start fresh instead of jumping by the distance
                // from the last gesture.
                oldX = -1;
            }
            return true;
        }

        /// <summary>
        /// Size changes need no handling, since sizes come from Initialize.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height)
        {
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // Setting both flags lets a restarted mode-1 thread paint a first frame on the new
            // surface.
            IsDrawing = true;
            forceDraw = true;
            // The draw thread ended with the old surface, so a new surface gets a new one.
            if (threadDraw != null && !threadDraw.IsAlive)
            {
                threadDraw = new Thread(new ThreadStart(ThreadDraw));
                threadDraw.Start();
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
