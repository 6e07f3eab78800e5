/*
 * Records microphone audio and plays mixes back from an Android service whose state is all static,
 * so the UI classes read and set it directly. OnCreate starts two threads once. ProcessAudio fills
 * PannedAudioData chunk lists: fixed-length loops in audioData or free-length takes in
 * audioDataFull. PlayListener writes the mixed chunks to an AudioTrack, pass after pass. The
 * public Is* flags steer both threads, which poll them in tight loops until OnDestroy clears
 * IsRunning. MixTracks and MixTracksFull rebuild the mixes after each recording or pan, holding
 * the same type lock that the play thread takes when it copies a chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Media;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace LorvaNor
{
    /// <summary>
    /// Every member that holds state is static, so the two worker threads, the views and
    /// MainActivity share one copy no matter which service instance exists.
    /// </summary>
    [Service]
    public class RecorderService : Service
    {
        /// <summary>
        /// Views that ProcessAudio draws incoming buffers into: the first for the loop being
        /// recorded, the second for the take being recorded in full mode.
        /// </summary>
        public static AudioTracksView audioTracksView, audioTracksViewFull;
        /// <summary>
        /// sample is the rate in Hz for both recorder and track; size is the number of samples per
        /// chunk, used for every Read and as each chunk's length; sPos is the seek position in
        /// pixels; loopLength is in samples; idx and idxFull index the loop and take being
        /// recorded; idxFullAux, when not -1, names an existing take that full-mode recording
        /// appends to instead of starting a new one.
        /// </summary>
        public static int sample, size, sPos, loopLength, idx, idxFull, idxFullAux;
        /// <summary>
        /// Both worker threads loop while this is true; OnCreate sets it, so a later OnCreate
        /// starts no further threads, and OnDestroy clears it to end them.
        /// </summary>
        public static bool IsRunning { get; set; }
        /// <summary>
        /// True while a loop is being recorded; ProcessAudio clears it itself once the loop reaches
        /// loopLength.
        /// </summary>
        public static bool IsRecording { get; set; }
        /// <summary>
        /// True while a full-mode take is recorded; it also keeps the play thread from moving the
        /// ruler, since the recorder moves it then.
        /// </summary>
        public static bool IsRecordingFull { get; set; }
        /// <summary>
        /// Loop playback: while set, the play thread writes audioDataMix pass after pass, and it
        /// takes priority over IsPlayingFull.
        /// </summary>
        public static bool IsPlaying { get; set; }
        /// <summary>
        /// Timeline playback of audioDataMixFull, used only when IsPlaying is false.
        /// </summary>
        public static bool IsPlayingFull { get; set; }
        /// <summary>
        /// Loop mix as chunks of size samples, rebuilt by MixTracks and read one copied chunk at a
        /// time by the play thread.
        /// </summary>
        public static List<short[]> audioDataMix = new List<short[]>();
        /// <summary>
        /// Timeline mix rebuilt by MixTracksFull: loop rows laid end to end and summed, with takes
        /// summed from its start.
        /// </summary>
        public static List<short[]> audioDataMixFull = new List<short[]>();
        /// <summary>
        /// Seek request: PositionPlayback sets it, the play thread breaks off its write loop on it
        /// and clears it when it restarts from sPos, and the recorder spins until that has
        /// happened.
        /// </summary>
        public static bool InterruptPlaybackFull = false;
        /// <summary>
        /// Two thirds of MainActivity.mWidth in pixels, the point past which the views scroll to
        /// follow playback or recording; -1 until first use. For a width of 1080 it is 1080 - 360 =
        /// 720.
        /// </summary>
        private static int mWidth23 = -1;

        /// <summary>
        /// One recording as a list of chunks, plus a window in samples that the mixers play.
        /// </summary>
        public class PannedAudioData
        {
            /// <summary>
            /// Chunks in recording order; the length of chunk 0 is the unit for every index
            /// conversion, so the list must not be empty when mixed or panned.
            /// </summary>
            public List<short[]> audioData;
            /// <summary>
            /// Window start in samples from the start of chunk 0; panning can make it negative or
            /// larger than the data, and the mixers fill such ranges with silence.
            /// </summary>
            public int idxIni;
            /// <summary>
            /// Window end in samples; recording adds size for each stored chunk, so it starts equal
            /// to the data length.
            /// </summary>
            public int idxFim;
        }

        /// <summary>
        /// Loops, one entry per loop-mode recording; idx is the newest.
        /// </summary>
        public static List<PannedAudioData> audioData = new List<PannedAudioData>();
        /// <summary>
        /// Full-mode takes, matched by position with MainActivity.audioTracksViewFull2 in
        /// MixTracksFull.
        /// </summary>
        public static List<PannedAudioData> audioDataFull = new List<PannedAudioData>();
        /// <summary>
        /// Indices into audioData that MixTracks combines; ProcessAudio appends each finished loop,
        /// and MixTracks replaces the list with its argument.
        /// </summary>
        public static List<int> selectedTracksG = new List<int>();
        /// <summary>
        /// One list of audioData indices per row of MainActivity.audioTracksViewFull; MixTracksFull
        /// plays each row's loops one after another.
        /// </summary>
        public static List<List<int>> selectedTracksGFull = new List<List<int>>();

        /// <summary>
        /// Returns null, so the service can be started but not bound.
        /// </summary>
        public override Android.OS.IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Starts the recorder and player threads only if IsRunning is still false, so a repeated
        /// OnCreate does not open a second AudioRecord or AudioTrack.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            if (!IsRunning)
            {
                IsRunning = true;

                // Each thread runs until IsRunning turns false, then leaves its loop and releases
                // the audio object it opened.
                var thread1 = new System.Threading.Thread(new System.Threading.ThreadStart(RecordListener));
                thread1.Start();

                var thread2 = new System.Threading.Thread(new System.Threading.ThreadStart(PlayListener));
                thread2.Start();
            }
        }

        /// <summary>
        /// Entry point of the recording thread; all of its work is in ProcessAudio.
        /// </summary>
        public void RecordListener()
        {
            ProcessAudio();
        }

        /// <summary>
        /// Play thread: opens one streaming AudioTrack for mono 16-bit PCM at sample Hz and keeps
        /// it for the thread's life. Each pass of the outer loop plays the whole loop mix, or the
        /// timeline from its start position, then stops the track, so the next pass starts over
        /// from the beginning.
        /// </summary>
        public void PlayListener()
        {
            var audioTrack = new AudioTrack(
                new AudioAttributes.Builder().SetUsage(AudioUsageKind.Media).SetContentType(AudioContentType.Music).Build(),
                new AudioFormat.Builder().SetChannelMask(ChannelOut.Mono).SetEncoding(Android.Media.Encoding.Pcm16bit).SetSampleRate(sample).Build(),
                size, AudioTrackMode.Stream, 0
            );

            if (audioTrack == null)
            {
                System.Console.WriteLine("PRILALIO2.2: audioTrack == null!!!");
                return;
            }

            var state2 = audioTrack.State;

            // A track that fails to initialize is released and the thread exits, after which the
            // playback flags have no effect.
            if (state2 != AudioTrackState.Initialized)
            {
                audioTrack.Release();
                System.Console.WriteLine("PRILALIO3.2: state2 == {0}!!!", state2);
                return;
            }

            // Last ruler pixel reported in timeline playback; -1 at the start of a pass, so the
            // first chunk only sets it and does not scroll.
            int auxPos = -1;

            while (IsRunning)
            {
                // Idle: stops a playing track and polls again without sleeping.
                if (!IsPlaying && !IsPlayingFull)
                {
                    if (audioTrack.PlayState == PlayState.Playing) audioTrack.Stop();
                    continue;
                }

                // A new pass begins only from the Stopped state, which the Stop at the end of each
                // pass restores.
                if (audioTrack.PlayState != PlayState.Stopped) continue;

                audioTrack.Play();

                if (IsPlaying)
                {
                    // The count is reread on every step, so a remix during a pass is picked up
                    // from the current chunk index on.
                    for (int i = 0; i < audioDataMix.Count; i++)
                    {
                        short[] aux;

                        // A copy is taken under the mixers' lock (they are synchronized), so that a
                        // remix on another thread, which clears and rebuilds audioDataMix, can
                        // neither shrink it before the read nor change the buffer during Write.
                        lock (typeof(RecorderService))
                        {
                            if (i >= audioDataMix.Count) break;
                            aux = audioDataMix[i].ToArray();
                        }

                        // Checking after the copy lets a stop end the pass before the next chunk
                        // is written.
                        if (!IsPlaying) break;

                        audioTrack.Write(aux, 0, aux.Length);
                        audioTrack.Flush();
                    }
                }
                else
                {
                    // idxTS is pixels per 4 seconds (200, so 50 pixels a second); totalAux counts
                    // samples played and pos is the first chunk to play.
                    int idxTS = 200, totalAux = 0, pos = 0;

                    if (mWidth23 == -1) mWidth23 = MainActivity.mWidth - (MainActivity.mWidth / 3);

                    // A seek converts sPos from pixels to a chunk index. For sPos 100 at 44100 Hz
                    // with 4096-sample chunks: 100 / 200 * 4 = 2 s, 88200 samples, chunk
                    // floor(88200 / 4096) = 21, while totalAux keeps the exact 88200 for the
                    // ruler.
                    if (InterruptPlaybackFull)
                    {
                        InterruptPlaybackFull = false;
                        
                        float realData = (sPos / (float)idxTS) * 4;

                        totalAux = (int)Math.Floor(sample * realData);
                        pos = (int)Math.Floor(totalAux / (float)size);

                        // A seek past the end of the mix plays from the start instead.
                        if (pos >= audioDataMixFull.Count)
                        {
                            pos = 0;
                            totalAux = 0;
                        }
                        else if (sPos - TimeTicksView.scroll > mWidth23)
                        {
                            // Scrolls so the seek point sits at two thirds of the width; with
                            // mWidth23 720, scroll 0 and sPos 900, both views scroll by 180.
                            int diff = sPos - TimeTicksView.scroll - mWidth23;

                            if (diff > 0)
                            {
                                TimeTicksView.scroll += diff;
                                AudioTracksView.scroll += diff;
                            }
                        }
                    }

                    // Plays from the chosen chunk to the end, rereading the count on each step
                    // like the loop branch.
                    for (int i = pos; i < audioDataMixFull.Count; i++)
                    {
                        short[] aux;

                        // Read under the mixers' lock, as for the loop mix above.
                        lock (typeof(RecorderService))
                        {
                            if (i >= audioDataMixFull.Count) break;
                            aux = audioDataMixFull[i].ToArray();
                        }

                        // A new seek or a stop abandons the pass; the outer loop then restarts
                        // from sPos or idles.
                        if (!IsPlayingFull || InterruptPlaybackFull) break;

                        audioTrack.Write(aux, 0, aux.Length);
                        audioTrack.Flush();

                        // While a take is recorded the recorder drives the ruler and scroll, so
                        // playback leaves them alone.
                        if (!IsRecordingFull)
                        {
                            totalAux += aux.Length;

                            // Converts samples played into a ruler pixel: 88200 samples at 44100
                            // Hz is 2 s, and 200 * 2 / 4 = 100 pixels.
                            float realTime = totalAux / (float)sample;

                            TimeTicksView.pos = (int)Math.Floor((idxTS * realTime) / 4);
                            if (auxPos == -1) auxPos = TimeTicksView.pos;

                            // Past two thirds of the width, the views scroll by the pixels gained
                            // since the last chunk, so the cursor keeps its place on screen, and
                            // both lists of track views are redrawn.
                            if (TimeTicksView.pos > mWidth23)
                            {
                                int diff = TimeTicksView.pos - auxPos;

                                if (diff > 0)
                                {
                                    TimeTicksView.scroll += diff;
                                    TimeTicksView.forceDraw = true;
                                    AudioTracksView.scroll += diff;

                                    foreach (AudioTracksView atv in MainActivity.audioTracksViewFull)
                                    {
                                        atv.forceDraw = true;
                                    }
                                    foreach (AudioTracksView atv in MainActivity.audioTracksViewFull2)
                                    {
                                        atv.forceDraw = true;
                                    }
                                }
                                else
                                {
                                    TimeTicksView.forceDraw = true;
                                }
                            }
                            else if (TimeTicksView.scroll != 0)
                            {
                                // Back within the first two thirds, as after a pass wraps to chunk
                                // 0, the scroll returns to 0 to show the start.
                                TimeTicksView.scroll = 0;
                                TimeTicksView.forceDraw = true;
                                AudioTracksView.scroll = 0;

                                foreach (AudioTracksView atv in MainActivity.audioTracksViewFull)
                                {
                                    atv.forceDraw = true;
                                }
                                foreach (AudioTracksView atv in MainActivity.audioTracksViewFull2)
                                {
                                    atv.forceDraw = true;
                                }
                            }
                            else
                            {
                                TimeTicksView.forceDraw = true;
                            }

                            // Remembers this pixel so the next chunk scrolls only by the
                            // difference.
                            auxPos = TimeTicksView.pos;
                        }
                    }
                    
                    // Resets the pixel marker so the next pass, possibly from a new seek, starts
                    // without a jump.
                    auxPos = -1;
                }

                // Stopping here is what lets the next pass through the Stopped check.
                audioTrack.Stop();
            }

            if (audioTrack != null)
            {
                if (audioTrack.PlayState == PlayState.Playing) audioTrack.Stop();

                audioTrack.Release();
            }
        }

        /// <summary>
        /// Seeks timeline playback to pixel pos: stores it in sPos and sets InterruptPlaybackFull,
        /// which the play thread turns into a chunk index. When full playback is off it also
        /// scrolls the views so pos sits at two thirds of the width and redraws them; during
        /// playback the play thread does that scroll itself.
        /// </summary>
        public static void PositionPlayback(int pos)
        {
            if (mWidth23 == -1) mWidth23 = MainActivity.mWidth - (MainActivity.mWidth / 3);

            sPos = pos;

            if (!IsPlayingFull && sPos - TimeTicksView.scroll > mWidth23)
            {
                int diff = sPos - TimeTicksView.scroll - mWidth23;

                if (diff > 0)
                {
                    TimeTicksView.scroll += diff;
                    TimeTicksView.forceDraw = true;
                    AudioTracksView.scroll += diff;

                    foreach (AudioTracksView atv in MainActivity.audioTracksViewFull)
                    {
                        atv.forceDraw = true;
                    }
                    foreach (AudioTracksView atv in MainActivity.audioTracksViewFull2)
                    {
                        atv.forceDraw = true;
                    }
                }
            }

            InterruptPlaybackFull = true;
        }

        /// <summary>
        /// Clearing IsRunning ends both loops; each thread then stops and releases its AudioRecord
        /// or AudioTrack.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            IsRunning = false;
        }

        /// <summary>
        /// Moves a recording's window later into its data, by one chunk or, when drag is true, by
        /// amount / deltaPan of a chunk, then remixes. view 4 selects a take in audioDataFull,
        /// whose end does not move; any other view moves both ends of a loop. Returns the fraction
        /// of the requested move that the clamp allowed, 1 when none was needed.
        /// </summary>
        public static float PanLeft(int idx, bool drag, int amount, int deltaPan, int view)
        {
            PannedAudioData auxPAD;

            if (view != 4) auxPAD = audioData[idx];
            else auxPAD = audioDataFull[idx];

            int idxAux = auxPAD.idxIni;
            float returnV = 1, returnV2;

            if (!drag)
            {
                auxPAD.idxIni += auxPAD.audioData[0].Length;

                if (view != 4) auxPAD.idxFim += auxPAD.audioData[0].Length;

                returnV2 = auxPAD.idxIni - idxAux;
            }
            else
            {
                // Drag example: amount 30, deltaPan 120 and 1024-sample chunks move the window by
                // floor(30 * 1024 / 120) = 256 samples.
                auxPAD.idxIni += (int)Math.Floor((amount * auxPAD.audioData[0].Length) / (float)deltaPan);

                if (view != 4) auxPAD.idxFim += (int)Math.Floor((amount * auxPAD.audioData[0].Length) / (float)deltaPan);

                returnV2 = auxPAD.idxIni - idxAux;
            }

            // The start may not pass the data length. With 10 chunks of 1024, a start of 10000
            // moved by 1024 to 11024 is clamped to 10240, and returnV = 240 / 1024, about 0.23.
            if (auxPAD.idxIni > auxPAD.audioData.Count * auxPAD.audioData[0].Length)
            {
                auxPAD.idxIni = auxPAD.audioData.Count * auxPAD.audioData[0].Length;

                returnV = (auxPAD.idxIni - (float)idxAux) / returnV2;
            }

            Console.WriteLine("PDXxxx: " + auxPAD.idxIni.ToString() + ", " + returnV.ToString());

            // A loop's end is capped at twice its data length.
            if (view != 4 && auxPAD.idxFim > auxPAD.audioData.Count * 2 * auxPAD.audioData[0].Length)
                auxPAD.idxFim = auxPAD.audioData.Count * 2 * auxPAD.audioData[0].Length;

            // A take only feeds the timeline mix, while a loop can feed both mixes.
            if (view != 4) MixTracks(selectedTracksG);
            MixTracksFull();

            return Math.Abs(returnV);
        }

        /// <summary>
        /// Mirror of PanLeft: moves the window earlier by one chunk or a dragged fraction, clamps
        /// the start at minus the data length and keeps a loop's end from going below 0, then
        /// remixes and returns the fraction of the move that was applied.
        /// </summary>
        public static float PanRight(int idx, bool drag, int amount, int deltaPan, int view)
        {
            PannedAudioData auxPAD;

            if (view != 4) auxPAD = audioData[idx];
            else auxPAD = audioDataFull[idx];

            int idxAux = auxPAD.idxIni;
            float returnV = 1, returnV2;

            if (!drag)
            {
                auxPAD.idxIni -= auxPAD.audioData[0].Length;

                if (view != 4) auxPAD.idxFim -= auxPAD.audioData[0].Length;

                returnV2 = auxPAD.idxIni - idxAux;
            }
            else
            {
                auxPAD.idxIni -= (int)Math.Floor((amount * auxPAD.audioData[0].Length) / (float)deltaPan);

                if (view != 4) auxPAD.idxFim -= (int)Math.Floor((amount * auxPAD.audioData[0].Length) / (float)deltaPan);

                returnV2 = auxPAD.idxIni - idxAux;
            }

            // With 10 chunks of 1024, a start of -10000 moved to -11024 is clamped to -10240, so
            // returnV = -240 / -1024, about 0.23.
            if (-auxPAD.idxIni > auxPAD.audioData.Count * auxPAD.audioData[0].Length)
            {
                auxPAD.idxIni = -auxPAD.audioData.Count * auxPAD.audioData[0].Length;

                returnV = (auxPAD.idxIni - (float)idxAux) / returnV2;
            }

            Console.WriteLine("PDXzzz: " + auxPAD.idxIni.ToString() + ", " + returnV.ToString());

            if (view != 4 && auxPAD.idxFim < 0) auxPAD.idxFim = 0;

            if (view != 4) MixTracks(selectedTracksG);
            MixTracksFull();

            return Math.Abs(returnV);
        }

        /// <summary>
        /// Recording thread: opens one mono 16-bit AudioRecord on the microphone and reads size
        /// samples at a time while IsRunning. In loop mode it fills a new audioData entry up to
        /// loopLength, then mixes it and starts loop playback. In full mode it appends to a take in
        /// audioDataFull for as long as IsRecordingFull stays set, moving the ruler and scroll as
        /// it goes. The recorder starts on the first pass of a mode and stops when that recording
        /// ends.
        /// </summary>
        private void ProcessAudio()
        {
            var audioRecord = new AudioRecord(AudioSource.Mic, sample, ChannelIn.Mono, Android.Media.Encoding.Pcm16bit, size);

            if (audioRecord == null)
            {
                System.Console.WriteLine("PRILALIO2.1: audioRecord == null!!!");
                return;
            }

            var state1 = audioRecord.State;

            // If the recorder fails to initialize the thread exits, and neither recording mode
            // does anything afterwards.
            if (state1 != State.Initialized)
            {
                audioRecord.Release();
                System.Console.WriteLine("PRILALIO3.1: state1 == {0}!!!", state1);
                return;
            }

            // -1 means no loop or take yet; the first recording of each kind increments these to
            // 0.
            idx = -1;
            idxFull = -1;
            idxFullAux = -1;

            // loopLength is in samples, so DURATION must be a whole number of
            // milliseconds times 1000 for this integer division. For example, DURATION 4000 at
            // 44100 Hz gives 176400.
            loopLength = (sample * (TimeTicksView.DURATION / 1000));

            // total counts samples read in the current recording; idxTS and auxPos play the same
            // roles as in PlayListener.
            int total = 0, idxTS = 200, auxPos = -1;

            while (IsRunning)
            {
                // No mode active: polls without sleeping; a recorder still in the Recording state
                // means a recording was just switched off.
                if (!IsRecording && !IsRecordingFull)
                {
                    if (audioRecord.RecordingState == RecordState.Recording)
                    {
                        // Closing a take: total > 0 shows samples were read, and either the append
                        // target or idxFull must name an existing take. One more chunk is read and
                        // drawn, but a silent chunk is stored in its place; then the recorder
                        // stops, the timeline is remixed and full playback starts.
                        if (total > 0 && (idxFullAux != -1 || (idxFull > -1 && idxFull < audioDataFull.Count)))
                        {
                            var newData = new short[size];
                            for (int i = 0; i < newData.Length; i++) newData[i] = 0;

                            var outb = new short[size];
                            audioRecord.Read(outb, 0, size);
                            total += size;

                            if (idxFullAux == -1)
                            {
                                audioDataFull[idxFull].audioData.Add(newData);
                                audioDataFull[idxFull].idxFim += size;
                            }
                            else
                            {
                                audioDataFull[idxFullAux].audioData.Add(newData);
                                audioDataFull[idxFullAux].idxFim += size;

                                // The append target is used once; the next full recording creates
                                // a new take.
                                idxFullAux = -1;
                            }

                            audioTracksViewFull.DrawBuffer(outb, 4, (idxFullAux != -1));
                            audioTracksViewFull.forceDraw = true;

                            audioRecord.Stop();

                            MixTracksFull();

                            // Cleared so the first chunk of the next full recording sets the
                            // marker instead of scrolling.
                            auxPos = -1;
                            IsPlayingFull = true;
                        }
                        else audioRecord.Stop();
                    }

                    continue;
                }

                if (IsRecording)
                {
                    short[] buffer;

                    // First pass of a loop: creates its empty entry and starts the recorder. When
                    // MainActivity.audioTracksView holds more than one view, loop playback is
                    // switched on so that existing loops sound during the recording.
                    if (audioRecord.RecordingState == RecordState.Stopped)
                    {
                        if (MainActivity.audioTracksView.Count > 1) IsPlaying = true;

                        idx++;

                        var newData = new List<short[]>();
                        var padAux = new PannedAudioData();
                        padAux.audioData = newData;
                        padAux.idxIni = 0;
                        padAux.idxFim = 0;
                        audioData.Add(padAux);

                        audioRecord.StartRecording();

                        total = 0;

                        TimeTicksView.lineX = 0;
                    }

                    // The read that would reach loopLength is the last: its samples are drawn but
                    // a silent chunk is stored. With loopLength 176400 and 4096-sample chunks, 43
                    // chunks of sound are kept and the 44th is silent.
                    if (total + size >= loopLength)
                    {
                        buffer = new short[size];
                        for (int i = 0; i < buffer.Length; i++) buffer[i] = 0;

                        var outb = new short[size];
                        audioRecord.Read(outb, 0, size);
                        audioData[idx].audioData.Add(buffer);
                        audioData[idx].idxFim += size;
                        audioTracksView.DrawBuffer(outb, 0, false);
                        audioTracksView.forceDraw = true;

                        audioRecord.Stop();

                        // The new loop joins the selection and the loop mix is rebuilt before
                        // IsPlaying is set, so the play thread finds it already mixed.
                        selectedTracksG.Add(idx);
                        MixTracks(selectedTracksG);

                        IsRecording = false;
                        IsPlaying = true;
                        total = 0;
                    }
                    else
                    {
                        buffer = new short[size];

                        audioRecord.Read(buffer, 0, size);
                        total += size;

                        audioData[idx].audioData.Add(buffer);
                        audioData[idx].idxFim += size;
                        audioTracksView.DrawBuffer(buffer, 0, false);
                    }

                    // Moves the ruler's line by the pixels that the samples just read take up.
                    TimeTicksView.lineX += buffer.Length / audioTracksView.samplesPerPixel;
                }
                else if (IsRecordingFull)
                {
                    if (mWidth23 == -1) mWidth23 = MainActivity.mWidth - (MainActivity.mWidth / 3);

                    // First pass of a take. When either list of full views holds more than one
                    // view, timeline playback is seeked to 0 and this thread spins until the play
                    // thread has taken the seek, or full playback is off, so recording starts in
                    // step with playback from the start.
                    if (audioRecord.RecordingState == RecordState.Stopped)
                    {
                        if (MainActivity.audioTracksViewFull.Count > 1 || MainActivity.audioTracksViewFull2.Count > 1)
                        {
                            IsPlayingFull = true;

                            PositionPlayback(0);

                            do { } while (InterruptPlaybackFull && IsPlayingFull);
                        }

                        // Without an append target a new take is created and its drawn width
                        // reset; otherwise take idxFullAux is extended.
                        if (idxFullAux == -1)
                        {
                            idxFull++;
                            audioTracksViewFull.totalWidth = 0;

                            var newData = new List<short[]>();
                            var padAux = new PannedAudioData();
                            padAux.audioData = newData;
                            padAux.idxIni = 0;
                            padAux.idxFim = 0;
                            audioDataFull.Add(padAux);
                        }

                        audioRecord.StartRecording();

                        TimeTicksView.scroll = 0;
                        AudioTracksView.scroll = 0;
                        TimeTicksView.pos = 0;

                        if (idxFullAux == -1)
                        {
                            total = 0;
                        }
                        else
                        {
                            // Continuing a take: total resumes at its length so the ruler starts
                            // at its end, and the views scroll so that end sits at two thirds of
                            // the width.
                            total = audioDataFull[idxFullAux].audioData.Count * size;
                            
                            if (audioTracksViewFull.totalWidth > mWidth23)
                            {
                                TimeTicksView.scroll = audioTracksViewFull.totalWidth - mWidth23;
                                AudioTracksView.scroll = audioTracksViewFull.totalWidth - mWidth23;
                            }

                            float realTimeAux = total / (float)sample;

                            TimeTicksView.pos = (int)Math.Floor((idxTS * realTimeAux) / 4);
                        }

                        if (auxPos == -1) auxPos = TimeTicksView.pos;
                    }

                    // Every chunk read is kept; unlike a loop, a take has no fixed length.
                    var outb = new short[size];
                    audioRecord.Read(outb, 0, size);
                    total += size;

                    if (idxFullAux == -1)
                    {
                        audioDataFull[idxFull].audioData.Add(outb);
                        audioDataFull[idxFull].idxFim += size;
                    }
                    else
                    {
                        audioDataFull[idxFullAux].audioData.Add(outb);
                        audioDataFull[idxFullAux].idxFim += size;
                    }

                    audioTracksViewFull.DrawBuffer(outb, 4, (idxFullAux != -1));
                    
                    // Same pixel mapping as playback, 50 pixels per second of audio.
                    float realTime = total / (float)sample;

                    TimeTicksView.pos = (int)Math.Floor((idxTS * realTime) / 4);

                    // totalWidth grows by the pixels gained, and past two thirds of the width the
                    // views scroll by the same amount; among the take views, the one whose
                    // idxTrack matches the take being recorded is not redrawn here.
                    int diff = TimeTicksView.pos - auxPos;

                    if (diff > 0)
                    {
                        audioTracksViewFull.totalWidth += diff;

                        if (TimeTicksView.pos > mWidth23)
                        {
                            TimeTicksView.scroll += diff;
                            TimeTicksView.forceDraw = true;
                            AudioTracksView.scroll += diff;

                            foreach (AudioTracksView atv in MainActivity.audioTracksViewFull)
                            {
                                atv.forceDraw = true;
                            }
                            foreach (AudioTracksView atv in MainActivity.audioTracksViewFull2)
                            {
                                if (atv.idxTrack != audioTracksViewFull.idxTrack) atv.forceDraw = true;
                            }
                        }
                        else
                        {
                            TimeTicksView.forceDraw = true;
                        }
                    }
                    else
                    {
                        TimeTicksView.forceDraw = true;
                    }

                    // Remembers this pixel so the next chunk scrolls only by the difference.
                    auxPos = TimeTicksView.pos;
                }
            }

            if (audioRecord != null)
            {
                if (audioRecord.RecordingState == RecordState.Recording) audioRecord.Stop();

                audioRecord.Release();
            }
        }

        /// <summary>
        /// Rebuilds audioDataMix from the loops listed in selectedTracks and stores the list in
        /// selectedTracksG. Each loop supplies the chunks covering its window, placed from mix
        /// index 0, so every loop is aligned to its own window start. Being synchronized on the
        /// type, it never runs at the same time as MixTracksFull or the play thread's chunk copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void MixTracks(List<int> selectedTracks)
        {
            selectedTracksG = selectedTracks;

            audioDataMix.Clear();

            // An empty selection leaves the mix empty, so loop playback writes nothing.
            if (selectedTracks.Count == 0) return;

            // Window bounds become chunk indices, with remainders in samples. With 1024-sample
            // chunks and a window of 1536 to 10240, chunks 1 to 9 are taken and the first 512
            // samples of chunk 1 are silenced.
            int idxIni = (int)Math.Floor(audioData[selectedTracks[0]].idxIni / (float)audioData[selectedTracks[0]].audioData[0].Length);
            int idxFim = (int)Math.Floor(audioData[selectedTracks[0]].idxFim / (float)audioData[selectedTracks[0]].audioData[0].Length);
            int mod1 = audioData[selectedTracks[0]].idxIni % audioData[selectedTracks[0]].audioData[0].Length;
            int mod1b = (audioData[selectedTracks[0]].idxFim) % audioData[selectedTracks[0]].audioData[0].Length;

            for (int i = idxIni; i < idxFim; i++)
            {
                short[] elA;

                // Indices outside the data, reached through panning, give a silent chunk of the
                // same length.
                if (i < 0 || i >= audioData[selectedTracks[0]].audioData.Count)
                {
                    elA = new short[audioData[selectedTracks[0]].audioData[0].Length];

                    for (int y = 0; y < elA.Length; y++) elA[y] = 0;
                }
                else if ((i == idxIni && mod1 != 0) || (i == idxFim - 1 && mod1b != 0))
                {
                    // Boundary chunk: samples before mod1 in the first chunk, and from mod1b on in
                    // the last chunk taken, are zeroed.
                    elA = new short[audioData[selectedTracks[0]].audioData[0].Length];

                    for (int y = 0; y < elA.Length; y++)
                    {
                        if ((i == idxIni && y < mod1) || (i == idxFim - 1 && y >= mod1b))
                            elA[y] = 0;
                        else
                            elA[y] = audioData[selectedTracks[0]].audioData[i][y];
                    }
                }
                else elA = audioData[selectedTracks[0]].audioData[i];

                // A copy is stored so that summing later loops into it never changes the recorded
                // data.
                audioDataMix.Add(elA.ToArray());
            }

            // Later loops are summed onto the first, chunk by chunk.
            for (int x = 1; x < selectedTracks.Count; x++)
            {
                int selected = selectedTracks[x];
                
                idxIni = (int)Math.Floor(audioData[selected].idxIni / (float)audioData[selected].audioData[0].Length);
                idxFim = (int)Math.Floor(audioData[selected].idxFim / (float)audioData[selected].audioData[0].Length);
                mod1 = audioData[selected].idxIni % audioData[selected].audioData[0].Length;
                mod1b = (audioData[selected].idxFim) % audioData[selected].audioData[0].Length;

                for (int i = idxIni; i < idxFim; i++)
                {
                    short[] elA;

                    if (i < 0 || i >= audioData[selected].audioData.Count)
                    {
                        elA = new short[audioData[selected].audioData[0].Length];

                        for (int y = 0; y < elA.Length; y++) elA[y] = 0;
                    }
                    else if ((i == idxIni && mod1 != 0) || (i == idxFim - 1 && mod1b != 0))
                    {
                        elA = new short[audioData[selected].audioData[0].Length];

                        for (int y = 0; y < elA.Length; y++)
                        {
                            if ((i == idxIni && y < mod1) || (i == idxFim - 1 && y >= mod1b))
                                elA[y] = 0;
                            else
                                elA[y] = audioData[selected].audioData[i][y];
                        }
                    }
                    else elA = audioData[selected].audioData[i];

                    // yy is chunk i's offset within this loop's window; past the current mix end
                    // the chunk is appended, so the mix grows to the longest window.
                    int yy = i - idxIni;

                    if (yy >= audioDataMix.Count)
                    {
                        audioDataMix.Add(elA.ToArray());
                    }
                    else
                    {
                        var aa = audioDataMix[yy];

                        // Mixing is sample addition saturated to the 16-bit range, so loud
                        // overlapping loops clip instead of wrapping; 30000 + 10000 gives 32767.
                        for (int i2 = 0; i2 < elA.Length; i2++) aa[i2] = (short)Math.Clamp(aa[i2] + elA[i2], short.MinValue, short.MaxValue);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds audioDataMixFull in two layers. First the loop rows: the first unmuted view of
        /// MainActivity.audioTracksViewFull gives a row whose loops, listed in selectedTracksGFull,
        /// are laid end to end, and each later unmuted row is laid out the same way and summed from
        /// index 0. Then the takes: unmuted views of MainActivity.audioTracksViewFull2 select
        /// entries of audioDataFull, each summed from index 0 of the mix.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void MixTracksFull()
        {
            audioDataMixFull.Clear();

            // Nothing in either layer leaves the mix empty.
            if (selectedTracksGFull.Count == 0 && audioDataFull.Count == 0) return;

            int idx0 = -1, idxIni, idxMix, idxFim, mod1, mod1b;

            if (selectedTracksGFull.Count > 0)
            {
                foreach (AudioTracksView atv in MainActivity.audioTracksViewFull)
                {
                    if (!atv.mute)
                    {
                        idx0 = atv.idxTrack;
                        break;
                    }
                }

                if (idx0 > -1)
                {
                    List<int> selectedTracks = selectedTracksGFull[idx0];        

                    // idxAux is the loop's position within the row, used to look up its mute state
                    // in loopTrack.
                    int idxAux = 0;

                    foreach (var selectedTrack in selectedTracks)
                    {
                        idxIni = (int)Math.Floor(audioData[selectedTrack].idxIni / (float)audioData[selectedTrack].audioData[0].Length);
                        idxFim = (int)Math.Floor(audioData[selectedTrack].idxFim / (float)audioData[selectedTrack].audioData[0].Length);
                        mod1 = audioData[selectedTrack].idxIni % audioData[selectedTrack].audioData[0].Length;
                        mod1b = (audioData[selectedTrack].idxFim) % audioData[selectedTrack].audioData[0].Length;

                        for (int i = idxIni; i < idxFim; i++)
                        {
                            short[] elA;

                            if (i < 0 || i >= audioData[selectedTrack].audioData.Count || 
                                MainActivity.audioTracksViewFull[idx0].loopTrack[idxAux].mute)
                            {
                                // A muted loop becomes silence of the same length, so the loops
                                // after it in the row keep their place.
                                elA = new short[audioData[selectedTrack].audioData[0].Length];

                                for (int y = 0; y < elA.Length; y++) elA[y] = 0;
                            }
                            else if ((i == idxIni && mod1 != 0) || (i == idxFim - 1 && mod1b != 0))
                            {
                                elA = new short[audioData[selectedTrack].audioData[0].Length];

                                for (int y = 0; y < elA.Length; y++)
                                {
                                    if ((i == idxIni && y < mod1) || (i == idxFim - 1 && y >= mod1b))
                                        elA[y] = 0;
                                    else
                                        elA[y] = audioData[selectedTrack].audioData[i][y];
                                }
                            }
                            else elA = audioData[selectedTrack].audioData[i];

                            audioDataMixFull.Add(elA.ToArray());
                        }

                        idxAux++;
                    }

                    // Each later unmuted row restarts at mix index 0, so rows sound together
                    // rather than one after another.
                    for (int x = idx0 + 1; x < selectedTracksGFull.Count; x++)
                    {
                        if (!MainActivity.audioTracksViewFull[x].mute)
                        {
                            selectedTracks = selectedTracksGFull[x];

                            idxAux = 0;
                            idxMix = 0;

                            foreach (var selectedTrack in selectedTracks)
                            {
                                idxIni = (int)Math.Floor(audioData[selectedTrack].idxIni / (float)audioData[selectedTrack].audioData[0].Length);
                                idxFim = (int)Math.Floor(audioData[selectedTrack].idxFim / (float)audioData[selectedTrack].audioData[0].Length);
                                mod1 = audioData[selectedTrack].idxIni % audioData[selectedTrack].audioData[0].Length;
                                mod1b = (audioData[selectedTrack].idxFim) % audioData[selectedTrack].audioData[0].Length;

                                for (int i = idxIni; i < idxFim; i++)
                                {
                                    short[] elA;

                                    if (i < 0 || i >= audioData[selectedTrack].audioData.Count || 
                                        MainActivity.audioTracksViewFull[x].loopTrack[idxAux].mute)
                                    {
                                        elA = new short[audioData[selectedTrack].audioData[0].Length];

                                        for (int y = 0; y < elA.Length; y++) elA[y] = 0;
                                    }
                                    else if ((i == idxIni && mod1 != 0) || (i == idxFim - 1 && mod1b != 0))
                                    {
                                        elA = new short[audioData[selectedTrack].audioData[0].Length];

                                        for (int y = 0; y < elA.Length; y++)
                                        {
                                            if ((i == idxIni && y < mod1) || (i == idxFim - 1 && y >= mod1b))
                                                elA[y] = 0;
                                            else
                                                elA[y] = audioData[selectedTrack].audioData[i][y];
                                        }
                                    }
                                    else elA = audioData[selectedTrack].audioData[i];

                                    if (idxMix >= audioDataMixFull.Count)
                                    {
                                        audioDataMixFull.Add(elA.ToArray());
                                    }
                                    else
                                    {
                                        var aa = audioDataMixFull[idxMix];

                                        // Same saturated addition as the loop mix: overlapping
                                        // rows that exceed the 16-bit range clip.
                                        for (int i2 = 0; i2 < elA.Length; i2++) aa[i2] = (short)Math.Clamp(aa[i2] + elA[i2], short.MinValue, short.MaxValue);
                                    }

                                    idxMix++;
                                }

                                idxAux++;
                            }
                        }
                    }
                }
            }

            // Without takes the mix holds only the loop rows.
            if (audioDataFull.Count == 0) return;

            idx0 = -1;

            foreach (AudioTracksView atv in MainActivity.audioTracksViewFull2)
            {
                if (!atv.mute)
                {
                    idx0 = atv.idxTrack;
                    break;
                }
            }

            // If every take view is muted the takes add nothing.
            if (idx0 == -1) return;

            // With no loop rows in the mix, the first unmuted take is copied in as the base, and
            // idx0 is advanced past it for the summing loop below.
            if (audioDataMixFull.Count == 0)
            {
                idxIni = (int)Math.Floor(audioDataFull[idx0].idxIni / (float)audioDataFull[idx0].audioData[0].Length);
                idxFim = (int)Math.Floor(audioDataFull[idx0].idxFim / (float)audioDataFull[idx0].audioData[0].Length);
                mod1 = audioDataFull[idx0].idxIni % audioDataFull[idx0].audioData[0].Length;
                mod1b = (audioDataFull[idx0].idxFim) % audioDataFull[idx0].audioData[0].Length;

                for (int i = idxIni; i < idxFim; i++)
                {
                    short[] elA;

                    if (i < 0 || i >= audioDataFull[idx0].audioData.Count)
                    {
                        elA = new short[audioDataFull[idx0].audioData[0].Length];

                        for (int y = 0; y < elA.Length; y++) elA[y] = 0;
                    }
                    else if ((i == idxIni && mod1 != 0) || (i == idxFim - 1 && mod1b != 0))
                    {
                        elA = new short[audioDataFull[idx0].audioData[0].Length];

                        for (int y = 0; y < elA.Length; y++)
                        {
                            if ((i == idxIni && y < mod1) || (i == idxFim - 1 && y >= mod1b))
                                elA[y] = 0;
                            else
                                elA[y] = audioDataFull[idx0].audioData[i][y];
                        }
                    }
                    else elA = audioDataFull[idx0].audioData[i];

                    audioDataMixFull.Add(elA.ToArray());
                }

                idx0++;
            }

            // Each remaining unmuted take, matched by position in audioTracksViewFull2, is summed
            // from index 0; when loop rows exist, this includes the first unmuted take.
            for (int x = idx0; x < audioDataFull.Count; x++)
            {
                if (!MainActivity.audioTracksViewFull2[x].mute)
                {
                    idxIni = (int)Math.Floor(audioDataFull[x].idxIni / (float)audioDataFull[x].audioData[0].Length);
                    idxFim = (int)Math.Floor(audioDataFull[x].idxFim / (float)audioDataFull[x].audioData[0].Length);
                    mod1 = audioDataFull[x].idxIni % audioDataFull[x].audioData[0].Length;
                    mod1b = (audioDataFull[x].idxFim) % audioDataFull[x].audioData[0].Length;

                    idxMix = 0;

                    for (int i = idxIni; i < idxFim; i++)
                    {
                        short[] elA;

                        if (i < 0 || i >= audioDataFull[x].audioData.Count)
                        {
                            elA = new short[audioDataFull[x].audioData[0].Length];

                            for (int y = 0; y < elA.Length; y++) elA[y] = 0;
                        }
                        else if ((i == idxIni && mod1 != 0) || (i == idxFim - 1 && mod1b != 0))
                        {
                            elA = new short[audioDataFull[x].audioData[0].Length];

                            for (int y = 0; y < elA.Length; y++)
                            {
                                if ((i == idxIni && y < mod1) || (i == idxFim - 1 && y >= mod1b))
                                    elA[y] = 0;
                                else
                                    elA[y] = audioDataFull[x].audioData[i][y];
                            }
                        }
                        else elA = audioDataFull[x].audioData[i];

                        if (idxMix >= audioDataMixFull.Count)
                        {
                            audioDataMixFull.Add(elA.ToArray());
                        }
                        else
                        {
                            var aa = audioDataMixFull[idxMix];

                            // Same saturated 16-bit addition as the other mixes; each later
                            // unmuted take is summed onto the chunks already in the mix.
                            for (int i2 = 0; i2 < elA.Length; i2++) aa[i2] = (short)Math.Clamp(aa[i2] + elA[i2], short.MinValue, short.MaxValue);
                        }

                        idxMix++;
                    }
                }
            }
        }
    }
}
