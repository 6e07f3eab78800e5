// Stand-in for Mono.Android's Android.Media: the microphone (AudioRecord) hears a 16-bit mono PCM
// WAV file, the speaker (AudioTrack) writes one; both take as long as their samples last.
using System;
using System.IO;
using System.Threading;

namespace Android.Media
{
    public enum AudioSource { Mic }
    public enum ChannelIn { Mono }
    public enum ChannelOut { Mono }
    public enum Encoding { Pcm16bit }
    public enum State { Uninitialized, Initialized }
    public enum RecordState { Stopped, Recording }
    public enum AudioTrackState { Uninitialized, Initialized }
    public enum PlayState { Stopped, Paused, Playing }
    public enum AudioTrackMode { Stream }
    public enum AudioUsageKind { Media }
    public enum AudioContentType { Music }

    public class AudioAttributes
    {
        public class Builder
        {
            public Builder SetUsage(AudioUsageKind usage) => this;

            public Builder SetContentType(AudioContentType contentType) => this;

            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    public class AudioFormat
    {
        internal int sampleRate;

        public class Builder
        {
            private int sampleRate;

            /// <summary>
            /// Channel mask and encoding are ignored, so the output is mono 16-bit whatever is
            /// asked.
            /// </summary>
            public Builder SetChannelMask(ChannelOut channelMask) => this;

            public Builder SetEncoding(Encoding encoding) => this;

            public Builder SetSampleRate(int sampleRate)
            {
                this.sampleRate = sampleRate;
                return this;
            }

            public AudioFormat Build() => new AudioFormat { sampleRate = sampleRate };
        }
    }

    /// <summary>Keeps a stream of samples to real time.</summary>
    internal class Pace
    {
        private DateTime due = DateTime.MinValue;

        internal void Wait(int samples, int sampleRate)
        {
            DateTime now = DateTime.UtcNow;
            if (due < now)
            {
                due = now;
            }
            due += TimeSpan.FromSeconds(samples / (double)sampleRate);
            Thread.Sleep(due - now);
        }

        // A call into the platform: about a millisecond, so polling callers leave the processor to others.
        internal static void Call() => Thread.Sleep(1);
    }

    public class AudioRecord
    {
        /// <summary>The WAV file the microphone hears; silence when unset.</summary>
        public static string InputFile;
        private readonly short[] samples = new short[0];
        private readonly int sampleRate;
        private readonly Pace pace = new Pace();
        private int position;
        private RecordState recordingState = RecordState.Stopped;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            sampleRate = sampleRateInHz;
            if (InputFile != null)
            {
                byte[] wav = File.ReadAllBytes(InputFile);
                int at = 12;
                while (System.Text.Encoding.ASCII.GetString(wav, at, 4) != "data")
                {
                    at += 8 + BitConverter.ToInt32(wav, at + 4);
                }
                samples = new short[BitConverter.ToInt32(wav, at + 4) / 2];
                Buffer.BlockCopy(wav, at + 8, samples, 0, samples.Length * 2);
            }
        }

        /// <summary>
        /// Always Initialized here, with the constructor's arguments unchecked, whereas Android
        /// reports Uninitialized when the recorder could not be set up.
        /// </summary>
        public State State => State.Initialized;

        public RecordState RecordingState
        {
            get
            {
                Pace.Call();
                return recordingState;
            }
        }

        public void StartRecording() => recordingState = RecordState.Recording;

        public void Stop() => recordingState = RecordState.Stopped;

        /// <summary>
        /// Release frees nothing here and the object stays usable, unlike Android, where its state
        /// turns Uninitialized.
        /// </summary>
        public void Release()
        {
        }

        public int Read(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            for (int i = 0; i < sizeInShorts; i++, position++)
            {
                audioData[offsetInShorts + i] = position < samples.Length ? samples[position] : (short)0;
            }
            pace.Wait(sizeInShorts, sampleRate);
            return sizeInShorts;
        }
    }

    public class AudioTrack
    {
        /// <summary>The WAV file the speaker writes; nothing is kept when unset.</summary>
        public static string OutputFile;
        private readonly string file = OutputFile;
        private readonly int sampleRate;
        private readonly Pace pace = new Pace();
        private PlayState playState = PlayState.Stopped;

        public AudioTrack(AudioAttributes attributes, AudioFormat format, int bufferSizeInBytes, AudioTrackMode mode, int sessionId)
        {
            sampleRate = format.sampleRate;
            if (file != null)
            {
                using (BinaryWriter w = new BinaryWriter(File.Create(file)))
                {
                    w.Write("RIFF"u8);
                    w.Write(36);
                    w.Write("WAVEfmt "u8);
                    w.Write(16);
                    w.Write((short)1);
                    w.Write((short)1);
                    w.Write(sampleRate);
                    w.Write(sampleRate * 2);
                    w.Write((short)2);
                    w.Write((short)16);
                    w.Write("data"u8);
                    w.Write(0);
                }
            }
        }

        public AudioTrackState State => AudioTrackState.Initialized;

        public PlayState PlayState
        {
            get
            {
                Pace.Call();
                return playState;
            }
        }

        public void Play() => playState = PlayState.Playing;

        public void Stop() => playState = PlayState.Stopped;

        /// <summary>
        /// Nothing is queued to discard, unlike Android's Flush, because Write here waits out the
        /// samples' playing time.
        /// </summary>
        public void Flush()
        {
        }

        public void Release()
        {
        }

        // Appends the samples and updates both sizes in the header, so the file is valid after every write.
        public int Write(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            if (file != null)
            {
                using (FileStream f = new FileStream(file, FileMode.Open))
                using (BinaryWriter w = new BinaryWriter(f))
                {
                    f.Seek(0, SeekOrigin.End);
                    for (int i = 0; i < sizeInShorts; i++)
                    {
                        w.Write(audioData[offsetInShorts + i]);
                    }
                    int length = (int)f.Length;
                    f.Seek(4, SeekOrigin.Begin);
                    w.Write(length - 8);
                    f.Seek(40, SeekOrigin.Begin);
                    w.Write(length - 44);
                }
            }
            // Write here blocks for the samples' full playing time, whereas Android's blocking
            // Write returns once they fit in its buffer.
            pace.Wait(sizeInShorts, sampleRate);
            return sizeInShorts;
        }
    }
}
