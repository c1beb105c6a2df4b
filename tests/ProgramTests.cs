/*
 * Runs the program end to end as a child process. Each test writes its sources into its own temp
 * folder and runs cdbxpcmd there with STARBURNX_DRIVES pointing at that test's drives folder. It
 * then checks the printed output, the exit code and the files in drive E's disc folder. The engine
 * treats that folder as the disc, so creating it inserts one, and drive F never has one. Dispose
 * deletes everything afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using NAudio.Wave;
using Xunit;

namespace CDBurnerXP.Tests
{
    // Runs the built cdbxpcmd, each test with its own drives folder holding the shipped drives.txt.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh folder.
        /// </summary>
        private string m_Folder = Directory.CreateTempSubdirectory("cdbxpcmd").FullName;
        private string Drives { get { return Path.Combine(m_Folder, "drives"); } }
        /// <summary>
        /// This folder does not exist until a test creates it, and the engine reads that as a drive
        /// without a disc.
        /// </summary>
        private string Disc { get { return Path.Combine(Drives, "E"); } }

        public ProgramTests()
        {
            Directory.CreateDirectory(Drives);
            // Only drives.txt is copied; no drive folders are, so no drive starts with a disc.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "drives", "drives.txt"), Path.Combine(Drives, "drives.txt"));
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        private Process Start(string[] args)
        {
            // The working directory is the test folder, so relative -file and -folder paths
            // resolve against it.
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = m_Folder, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "cdbxpcmd.dll"));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            // The child reads its drives from this test's folder instead of from beside the
            // program.
            info.Environment["STARBURNX_DRIVES"] = Drives;
            return Process.Start(info);
        }

        private (int ExitCode, string Output) Run(params string[] args)
        {
            using (Process p = Start(args))
            {
                // Output is read to the end before waiting, so a child that fills the pipe cannot
                // block both processes.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        private void Source(string name, byte[] bytes)
        {
            string path = Path.Combine(m_Folder, name);
            // Parent folders are created first, so names such as dir/sub/c.txt work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        private void AssertSameFile(string source, string onDisc)
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_Folder, source)), File.ReadAllBytes(Path.Combine(Disc, onDisc)));
        }

        /// <summary>
        /// Errors exit with 255. An index with no drive and a letter no drive has each give their
        /// own message. With -writeonly, only drive 0 is expected in the list.
        /// </summary>
        [Theory]
        [InlineData("--list-drives", "0: HL-DT-ST DVDRAM GH24NSD1 (E:\\)\n1: TSSTcorp CDDVDW SH-224DB (F:\\)\n", 0)]
        [InlineData("--list-drives -writeonly", "0: HL-DT-ST DVDRAM GH24NSD1 (E:\\)\n", 0)]
        [InlineData("--eject -device:E", "Ejecting disc...\n", 0)]
        [InlineData("--load -device:1", "Closing tray...\n", 0)]
        [InlineData("--eject -device:7", "Drive index '7' is invalid.\n", 255)]
        [InlineData("--eject -device:Z", "The following command line argument is invalid: device\n", 255)]
        [InlineData("", "No command line arguments given.\n", 0)]
        public void DriveCommandsPrintWhatTheyDo(string args, string expected, int exitCode)
        {
            // Splitting on spaces drops empty entries, so "" runs the program with no arguments at
            // all.
            var result = Run(args.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(expected, result.Output);
            Assert.Equal(exitCode, result.ExitCode);
        }

        [Fact]
        public void SptdIsRefusedWhenItsDriverIsMissing()
        {
            // The stub's CheckSPTDDriver always reports no driver, so the only output is the
            // refusal, without the eject message.
            var result = Run("--eject", "-device:0", "-sptd");
            Assert.Equal("SPTD driver is not installed.\n", result.Output);
            Assert.NotEqual(0, result.ExitCode);
        }

        [Fact]
        public void WaitForDiscReturnsOnceADiscIsInserted()
        {
            using (Process p = Start(new[] { "--wait-for-disc", "-device:E" }))
            {
                // Still running after 1.5 s shows the program is waiting, since no disc folder
                // exists yet.
                Assert.False(p.WaitForExit(1500));
                // Creating the folder inserts the disc; the program must notice within 10 s and
                // exit with 0.
                Directory.CreateDirectory(Disc);
                Assert.True(p.WaitForExit(10000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void BurnDataWritesFilesAndFoldersToTheirTargetsAndVerifies()
        {
            Directory.CreateDirectory(Disc);
            Source("a.txt", new byte[] { 1, 2, 3 });
            Source("dir/b.txt", new byte[] { 4 });
            Source("dir/sub/c.txt", new byte[] { 5, 6 });
            var result = Run("--burn-data", "-device:E", "-file:a.txt", "-file[\\docs]:a.txt", "-folder:dir", "-folder[\\copy]:dir", "-verify");
            Assert.Contains("100%\n", result.Output);
            // With -verify, the verifying pass is reported on its own line after the burn
            // progress.
            Assert.Contains("Verifying: 100%\n", result.Output);
            AssertSameFile("a.txt", "a.txt");
            AssertSameFile("a.txt", "docs/a.txt");
            AssertSameFile("dir/sub/c.txt", "dir/sub/c.txt");
            AssertSameFile("dir/b.txt", "copy/b.txt");
            AssertSameFile("dir/sub/c.txt", "copy/sub/c.txt");
        }

        [Fact]
        public void BurnIsoWritesTheImageAndNeedsOne()
        {
            Directory.CreateDirectory(Disc);
            Source("disc.iso", new byte[4096]);
            // Tuple equality checks the exit code and the text together. The disc folder must stay
            // empty, so nothing was written.
            Assert.Equal((255, "No image file given.\n"), Run("--burn-iso", "-device:E"));
            Assert.Empty(Directory.GetFiles(Disc));
            Run("--burn-iso", "-device:E", "-file:disc.iso");
            // The image is expected at the disc root under its own name.
            AssertSameFile("disc.iso", "disc.iso");
        }

        [Fact]
        public void BurnVideoWritesVideoTsAndRefusesAFolderWithoutIfo()
        {
            Directory.CreateDirectory(Disc);
            Source("VIDEO_TS/VIDEO_TS.IFO", new byte[] { 1 });
            Source("VIDEO_TS/VTS_01_1.VOB", new byte[] { 2, 3 });
            Source("other/VTS_01_1.VOB", new byte[] { 2, 3 });
            // other has a VOB file but no VIDEO_TS.IFO, so the burn must fail with the program's
            // error message.
            Assert.StartsWith("An error (", Run("--burn-video", "-device:E", "-folder:other").Output);
            Run("--burn-video", "-device:E", "-folder:VIDEO_TS");
            AssertSameFile("VIDEO_TS/VIDEO_TS.IFO", "VIDEO_TS/VIDEO_TS.IFO");
            // Every file of the source folder is expected under VIDEO_TS on the disc.
            AssertSameFile("VIDEO_TS/VTS_01_1.VOB", "VIDEO_TS/VTS_01_1.VOB");
        }

        [Fact]
        public void EraseEmptiesTheDisc()
        {
            Directory.CreateDirectory(Path.Combine(Disc, "docs"));
            File.WriteAllText(Path.Combine(Disc, "docs", "a.txt"), "a");
            File.WriteAllText(Path.Combine(Disc, "b.txt"), "b");
            Assert.StartsWith("Erasing disc...\n", Run("--erase", "-device:E").Output);
            // Both the nested folder with its file and the file at the root must be gone.
            Assert.Empty(Directory.GetFileSystemEntries(Disc));
        }

        [Fact]
        public void ADriveWithoutADiscGivesAnError()
        {
            Source("a.txt", new byte[] { 1 });
            var result = Run("--burn-data", "-device:F", "-file:a.txt");
            // Drive F's disc folder never exists, so the burn meets an empty drive. \w+ accepts
            // any word inside the parentheses.
            Assert.Matches(@"^An error \(\w+\) occured while executing the command: No disc in drive\n$", result.Output);
            Assert.NotEqual(0, result.ExitCode);
        }

        [Fact]
        public void BurnAudioConvertsWhatTheBurnerCantTake()
        {
            Directory.CreateDirectory(Disc);
            // cd.wav is already in audio CD format; low.wav, at 22050 Hz mono, is not.
            foreach (var wav in new[] { ("cd.wav", new WaveFormat(44100, 16, 2)), ("low.wav", new WaveFormat(22050, 16, 1)) })
            {
                using (var writer = new WaveFileWriter(Path.Combine(m_Folder, wav.Item1), wav.Item2))
                {
                    // SampleRate × Channels / 2 samples is half a second: 44100 samples for cd.wav
                    // and 11025 for low.wav. The 0.5 amplitude keeps the sine within range.
                    for (int i = 0; i < wav.Item2.SampleRate * wav.Item2.Channels / 2; i++) writer.WriteSample((float)Math.Sin(i / 10.0) / 2);
                }
            }
            Source("notes.txt", new byte[] { 1 });
            Source("dir/tone.mp3", File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "tone.mp3")));
            // The argument order sets the track numbers: cd.wav, then low.wav, then the MP3 found
            // in dir. notes.txt adds no track.
            var result = Run("--burn-audio", "-device:E", "-file:cd.wav", "-file:low.wav", "-file:notes.txt", "-folder:dir");
            Assert.Contains("Added: low.wav\n", result.Output);
            Assert.Contains("Skipped: notes.txt\n", result.Output);
            Assert.Contains("100%\n", result.Output);
            // The burner took cd.wav as it was, so its bytes must be unchanged on the disc.
            AssertSameFile("cd.wav", "Track01.wav");
            foreach (var track in new[] { ("Track02.wav", 0.5), ("Track03.wav", 1.0) })
            {
                using (var reader = new WaveFileReader(Path.Combine(Disc, track.Item1)))
                {
                    Assert.Equal(new WaveFormat(44100, 16, 2), reader.WaveFormat);
                    // Track02 is the converted low.wav, about half a second, and Track03 is
                    // tone.mp3, expected at one second. The range allows a little padding from
                    // resampling or decoding but almost no loss.
                    Assert.InRange(reader.TotalTime.TotalSeconds, track.Item2 - 0.01, track.Item2 + 0.1);
                }
            }
        }
    }
}
