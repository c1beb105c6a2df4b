/*
 * Decodes a WAV or MP3 file into float samples and resamples them to the target rate, widening
 * mono to stereo. It keeps the whole track in memory, applies linear fades and writes a 16-bit
 * stereo WAV under a unique name in ApplicationSettings.TempFolder. Mp3SampleProvider lets
 * NLayer's decoder feed the same NAudio sample chain that WaveFileReader feeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NLayer;

namespace CDBurnerXP.IO
{
    /// <summary>
    /// Converts audio files (WAV, MP3) to 16-bit stereo PCM WAV files, with optional fades.
    /// </summary>
    public class CrossfadingAudioConverter
    {
        /// <summary>
        /// Reads an MP3 file's samples.
        /// </summary>
        private class Mp3SampleProvider : ISampleProvider
        {
            private MpegFile m_File;

            public Mp3SampleProvider(MpegFile file)
            {
                m_File = file;
            }

            public WaveFormat WaveFormat
            {
                // The format is float because NLayer decodes to float samples; the rate and
                // channel count come from the MPEG stream.
                get { return WaveFormat.CreateIeeeFloatWaveFormat(m_File.SampleRate, m_File.Channels); }
            }

            public int Read(Span<float> buffer)
            {
                return m_File.ReadSamples(buffer);
            }
        }

        /// <summary>
        /// The sample rate of the converted files.
        /// </summary>
        private int m_TargetSampleRate = 44100;

        /// <summary>
        /// Gets or sets the sample rate of the converted files.
        /// </summary>
        public int TargetSampleRate
        {
            get { return m_TargetSampleRate; }
            set { m_TargetSampleRate = value; }
        }

        /// <summary>
        /// Converts an audio file to a 16-bit stereo WAV file at TargetSampleRate in ApplicationSettings.TempFolder.
        /// </summary>
        /// <param name="file">The WAV or MP3 file.</param>
        /// <param name="fadeIn">Milliseconds to fade in over at the start, 0 for none.</param>
        /// <param name="fadeOut">Milliseconds to fade out over at the end, 0 for none.</param>
        /// <returns>The path of the WAV file.</returns>
        public string ToWav(string file, int fadeIn, int fadeOut)
        {
            List<float> samples = new List<float>();
            // The reader is chosen by extension alone: any extension other than .mp3 is opened as
            // WAV, and WaveFileReader throws on a file that is not RIFF WAV.
            using (IDisposable reader = Path.GetExtension(file).ToLowerInvariant() == ".mp3" ? new MpegFile(file) : new WaveFileReader(file))
            {
                ISampleProvider source = reader is MpegFile ? new Mp3SampleProvider((MpegFile)reader) : ((WaveFileReader)reader).ToSampleProvider();
                // The resampler is always inserted, even when the source already has the target
                // rate.
                source = new WdlResamplingSampleProvider(source, m_TargetSampleRate);
                // Mono is copied to both channels, so every frame in the fade step below has
                // exactly two samples.
                if (source.WaveFormat.Channels == 1) source = new MonoToStereoSampleProvider(source);
                // The buffer holds one second of stereo samples, 88200 floats at 44100 Hz. Read
                // returns the number of samples filled, and 0 ends the loop.
                float[] buffer = new float[m_TargetSampleRate * 2];
                int read;
                while ((read = source.Read(buffer)) > 0)
                {
                    samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                }
            }

            // fade (stereo: two samples a frame)
            int frames = samples.Count / 2;
            // Milliseconds become frames in long, so fadeIn × rate cannot overflow int. For
            // example, 500 ms at 44100 Hz gives 22050 frames.
            long fadeInFrames = (long)fadeIn * m_TargetSampleRate / 1000, fadeOutFrames = (long)fadeOut * m_TargetSampleRate / 1000;
            for (int i = 0; i < samples.Count; i++)
            {
                int frame = i / 2;
                // The gain rises linearly from 0 at frame 0. When fadeInFrames is 0 the test is
                // never true, so there is no division by zero. Where the two fades overlap, the
                // gains multiply.
                if (frame < fadeInFrames) samples[i] *= (float)frame / fadeInFrames;
                // The fade-out covers the last fadeOutFrames frames. With 100 frames and
                // fadeOutFrames 10, frame 90 gets 9/10 and the last frame, 99, gets 0.
                if (frames - frame <= fadeOutFrames) samples[i] *= (float)(frames - frame - 1) / fadeOutFrames;
            }

            // The GUID suffix keeps names unique, so converting the same file twice writes two
            // files: song.mp3 becomes song-<32 hex digits>.wav.
            string wav = Path.Combine(ApplicationSettings.TempFolder, Path.GetFileNameWithoutExtension(file) + "-" + Guid.NewGuid().ToString("N") + ".wav");
            using (WaveFileWriter writer = new WaveFileWriter(wav, new WaveFormat(m_TargetSampleRate, 16, 2)))
            {
                float[] all = samples.ToArray();
                // WriteSamples converts each float to the writer's 16-bit format.
                writer.WriteSamples(all, 0, all.Length);
            }
            return wav;
        }
    }
}
