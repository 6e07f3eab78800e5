/*
 * Saves and restores the project with BinaryWriter and BinaryReader, in a layout held only by the
 * order of the writes. Save writes the loops (samples, letter, tempo, pan, selection) and the loop
 * mix selection, then, for the song file, the rows and the takes. Open reads the same fields in
 * the same order, rebuilds RecorderService's lists and detached views, then remixes. Any field
 * added to Save must be read at the same point in Open. Export writes the song mix on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace LorvaNor.Core
{
    /// <summary>
    /// Saves and opens the project in the app's files folder: the loops file holds the loops, the
    /// song file the loops, the song rows and the takes. Export writes the song as a WAV file.
    /// </summary>
    public static class ProjectFile
    {
        public static string LoopsFile => PathOf("loops.lvn");
        public static string SongFile => PathOf("song.lvn");
        public static string ExportFile => PathOf("song.wav");

        // $HOME: the app's files folder on a phone.
        private static string PathOf(string name)
        {
            // All three files sit side by side in the folder named by UserProfile.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), name);
        }

        /// <summary>
        /// True writes the song file; false ends after the loop mix selection, which makes a loops
        /// file.
        /// </summary>
        public static void Save(bool song)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(song ? SongFile : LoopsFile)))
            {
                // The loop count comes first so Open knows how many loop records follow. Loop i's
                // view is read from audioTracksView[i], so the two lists run in parallel.
                w.Write(RecorderService.audioData.Count);
                for (int i = 0; i < RecorderService.audioData.Count; i++)
                {
                    AudioTracksView loop = MainActivity.audioTracksView[i];
                    WriteData(w, RecorderService.audioData[i]);
                    // BinaryWriter prefixes the string with its length, which ReadString in Open
                    // reads back.
                    w.Write(loop.mLetter);
                    w.Write(loop.bpm);
                    w.Write(loop.pan);
                    w.Write(loop.selected);
                }
                WriteInts(w, RecorderService.selectedTracksG);
                // Returning inside the using block still disposes the writer and closes the file.
                if (!song)
                {
                    return;
                }
                w.Write(MainActivity.audioTracksViewFull.Count);
                for (int i = 0; i < MainActivity.audioTracksViewFull.Count; i++)
                {
                    AudioTracksView row = MainActivity.audioTracksViewFull[i];
                    // Only the loop indexes carry a count. The mute flags after them have none,
                    // because Open reads one flag for each index.
                    WriteInts(w, RecorderService.selectedTracksGFull[i]);
                    foreach (LoopTrack lt in row.loopTrack)
                    {
                        w.Write(lt.mute);
                    }
                    w.Write(row.mute);
                    w.Write(row.totalWidth);
                }
                w.Write(RecorderService.audioDataFull.Count);
                for (int i = 0; i < RecorderService.audioDataFull.Count; i++)
                {
                    // Take i's view comes from audioTracksViewFull2[i], in step with
                    // audioDataFull.
                    AudioTracksView take = MainActivity.audioTracksViewFull2[i];
                    WriteData(w, RecorderService.audioDataFull[i]);
                    w.Write(take.mute);
                    w.Write(take.totalWidth);
                    w.Write(take.pan);
                }
            }
        }

        /// <summary>
        /// Reads the file back into RecorderService and the view lists, and remixes. A loops file
        /// leaves an empty song. False when there is no file.
        /// </summary>
        public static bool Open(bool song, Context context)
        {
            string path = song ? SongFile : LoopsFile;
            if (!File.Exists(path))
            {
                return false;
            }
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                // Open replaces the project rather than merging with it.
                RecorderService.audioData.Clear();
                MainActivity.audioTracksView.Clear();
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    // These views get only a context: they are not laid out and have no draw
                    // thread. OnCreate later moves their data into inflated views.
                    AudioTracksView loop = new AudioTracksView(context);
                    // ReadData comes before SetLoop, matching Save, which writes the samples
                    // before the letter.
                    RecorderService.audioData.Add(ReadData(r, loop, 0));
                    // C# evaluates arguments left to right, so ReadString runs before ReadInt32,
                    // which matches the letter-then-tempo order in Save.
                    loop.SetLoop(MainActivity.mWidth, i, r.ReadString(), r.ReadInt32(), RecorderService.sample);
                    loop.pan = r.ReadSingle();
                    loop.selected = r.ReadBoolean();
                    MainActivity.audioTracksView.Add(loop);
                }
                RecorderService.selectedTracksG = ReadInts(r);

                RecorderService.selectedTracksGFull.Clear();
                RecorderService.audioDataFull.Clear();
                MainActivity.audioTracksViewFull.Clear();
                MainActivity.audioTracksViewFull2.Clear();
                // A loops file has no row or take counts, so zero leaves the song lists empty.
                count = song ? r.ReadInt32() : 0;
                for (int i = 0; i < count; i++)
                {
                    AudioTracksView row = new AudioTracksView(context);
                    List<int> loops = ReadInts(r);
                    RecorderService.selectedTracksGFull.Add(loops);
                    foreach (int loop in loops)
                    {
                        // One mute flag is read for each loop index, in the same order as Save.
                        row.loopTrack.Add(new LoopTrack { mute = r.ReadBoolean() });
                    }
                    // idxTrack = i makes the row index selectedTracksGFull[i], the list just
                    // added.
                    row.idxTrack = i;
                    row.mute = r.ReadBoolean();
                    row.totalWidth = r.ReadInt32();
                    MainActivity.audioTracksViewFull.Add(row);
                }
                count = song ? r.ReadInt32() : 0;
                for (int i = 0; i < count; i++)
                {
                    AudioTracksView take = new AudioTracksView(context);
                    // Kind 4 marks a take. DrawBuffer only tells 0 apart, so loops (0) also clear
                    // WillRecord.
                    RecorderService.audioDataFull.Add(ReadData(r, take, 4));
                    take.idxTrack = i;
                    take.mute = r.ReadBoolean();
                    take.totalWidth = r.ReadInt32();
                    take.pan = r.ReadSingle();
                    MainActivity.audioTracksViewFull2.Add(take);
                }
            }
            // These indexes point at the last loop and the last take, or -1 when a list is empty.
            RecorderService.idx = RecorderService.audioData.Count - 1;
            RecorderService.idxFull = RecorderService.audioDataFull.Count - 1;
            RecorderService.MixTracks(RecorderService.selectedTracksG);
            RecorderService.MixTracksFull();
            return true;
        }

        /// <summary>
        /// Writes the song's mix as a 16-bit mono PCM WAV file; an empty song writes nothing.
        /// </summary>
        public static void Export()
        {
            List<short[]> mix = RecorderService.audioDataMixFull;
            if (mix.Count == 0)
            {
                return;
            }
            // Each sample is 2 bytes. For example, 10 chunks of 4096 samples give 81920.
            int bytes = 0;
            foreach (short[] chunk in mix)
            {
                bytes += chunk.Length * 2;
            }
            using (BinaryWriter w = new BinaryWriter(File.Create(ExportFile)))
            {
                // ToCharArray writes these tags as one byte per character. The RIFF size, 36 +
                // data, is the 44-byte file header minus the 8 bytes of "RIFF" and the size field.
                w.Write("RIFF".ToCharArray());
                w.Write(36 + bytes);
                w.Write("WAVEfmt ".ToCharArray());
                // fmt chunk: 16 bytes of format data, format 1 (PCM), 1 channel, the sample rate,
                // a byte rate of rate × 2, a block align of 2, and 16 bits.
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(RecorderService.sample);
                w.Write(RecorderService.sample * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write("data".ToCharArray());
                w.Write(bytes);
                foreach (short[] chunk in mix)
                {
                    foreach (short s in chunk)
                    {
                        w.Write(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout: chunk count; then, for each chunk, its length and samples; then idxIni and
        /// idxFim. Storing each length keeps chunks of uneven size intact.
        /// </summary>
        private static void WriteData(BinaryWriter w, RecorderService.PannedAudioData data)
        {
            w.Write(data.audioData.Count);
            foreach (short[] chunk in data.audioData)
            {
                w.Write(chunk.Length);
                foreach (short s in chunk)
                {
                    w.Write(s);
                }
            }
            w.Write(data.idxIni);
            w.Write(data.idxFim);
        }

        // The view's waveform is rebuilt from the chunks as they are read.
        private static RecorderService.PannedAudioData ReadData(BinaryReader r, AudioTracksView view, int kind)
        {
            // Mirrors WriteData field for field.
            RecorderService.PannedAudioData data = new RecorderService.PannedAudioData();
            data.audioData = new List<short[]>();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                short[] chunk = new short[r.ReadInt32()];
                for (int y = 0; y < chunk.Length; y++)
                {
                    chunk[y] = r.ReadInt16();
                }
                data.audioData.Add(chunk);
                view.DrawBuffer(chunk, kind, false);
            }
            data.idxIni = r.ReadInt32();
            data.idxFim = r.ReadInt32();
            return data;
        }

        /// <summary>
        /// A count followed by the values, read back by ReadInts.
        /// </summary>
        private static void WriteInts(BinaryWriter w, List<int> list)
        {
            w.Write(list.Count);
            foreach (int i in list)
            {
                w.Write(i);
            }
        }

        private static List<int> ReadInts(BinaryReader r)
        {
            List<int> list = new List<int>();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                list.Add(r.ReadInt32());
            }
            return list;
        }
    }
}
