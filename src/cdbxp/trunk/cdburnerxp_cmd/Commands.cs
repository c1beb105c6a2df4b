/*
 * Runs each drive command against a drive chosen by index from the burning engine's drive list,
 * writing progress and errors to the console. Every command that needs a drive first passes the
 * index through CheckDeviceValid, which sets Environment.ExitCode to -1 and stops the command when
 * the index is out of range. The burn commands read the parsed file and folder arguments and build
 * the matching burner object. They then take the write speed from "-speed" through GetSpeed,
 * attach one of the static progress handlers and call Burn. Data discs are filled recursively by
 * AddFolderToFolder and audio discs track by track through AddAudioFile; both print and skip
 * entries they cannot use instead of stopping.
 */
using System;
using System.Collections.Generic;
using CDBurnerXP.Burning;
using CDBurnerXP.IO;
using System.Runtime.InteropServices;
using System.Threading;
using RocketDivision.StarBurnX;
using CDBurnerXP.CommandLine;

namespace CDBurnerXP.CommandLine
{
    /// <summary>
    /// Contains the disc drive commands.
    /// </summary>
    internal static class Commands
    {
        /// <summary>
        /// The device index of the current command.
        /// </summary>
        private static short m_Device = -1;
        
        /// <summary>
        /// Lists the available disc drives.
        /// </summary>
        public static void ListDrives(List<string> optionsFlags)
        {
            // Index i is the same number that "-device" accepts, so the printed list shows what to
            // pass.
            for (short i = 0; i < BurningEngine.StarBurnEngine.Drives.Count; i++)
            {
                Drive d = BurningEngine.StarBurnEngine.Drives[i];
                // With the "-writeonly" flag, drives reporting SupportedMediaWrite of 0 are left
                // out, but the remaining drives keep their original indexes.
                if (optionsFlags.Contains("-writeonly") && d.DriveInfo.SupportedMediaWrite == 0) continue;
                // Prints lines such as "0: Vendor Product (E:\)".
                Console.WriteLine("{0:0}: {1} {2} ({3}:\\)", i, d.DriveInfo.Vendor, d.DriveInfo.Product, d.DriveInfo.Letter);
            }
        }
        private static bool CheckDeviceValid(short deviceIndex)
        {
            // Valid indexes run from 0 to Drives.Count - 1. A negative number parsed from
            // "-device" fails here.
            if (deviceIndex < 0 || deviceIndex >= BurningEngine.StarBurnEngine.Drives.Count)
            {
                Console.WriteLine("Drive index '{0}' is invalid.", deviceIndex);
                // Main returns Environment.ExitCode when a command ends without an exception, so
                // this makes the run end with -1.
                Environment.ExitCode = -1;
                return false;
            }
            m_Device = deviceIndex;
            return true;
        }
        /// <summary>
        /// Ejects the disc from the specified burner.
        /// </summary>
        /// <param name="deviceIndex">The device's index.</param>
        public static void Eject(short deviceIndex)
        {
            if (!CheckDeviceValid(deviceIndex)) return;
            Drive d = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            Console.WriteLine("Ejecting disc...");
            d.Eject();
        }
        /// <summary>
        /// Closes the disc drive's tray.
        /// </summary>
        /// <param name="deviceIndex">The device's index.</param>
        public static void Load(short deviceIndex)
        {
            if (!CheckDeviceValid(deviceIndex)) return;
            Drive d = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            Console.WriteLine("Closing tray...");
            d.Load();
        }

        /// <summary>
        /// Erases the disc in the specified burner.
        /// </summary>
        /// <param name="deviceIndex">The device's index.</param>
        public static void Erase(short deviceIndex)
        {
            if (!CheckDeviceValid(deviceIndex)) return;
            DiscEraser eraser = new DiscEraser();
            eraser.Drive = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            // Each burner type has its own COM event delegate type, which is why there is a
            // separate static handler for each burner.
            eraser.OnProgress += m_EraserProgress;
            Console.WriteLine("Erasing disc...");
            eraser.Erase();
        }
        /// <summary>
        /// Burns the given files and folders as a data disc.
        /// </summary>
        /// <param name="deviceIndex">The device's index.</param>
        /// <param name="options">The files, folders, speed and -verify flag.</param>
        public static void BurnData(short deviceIndex, CommandLineOptions options)
        {
            if (!CheckDeviceValid(deviceIndex)) return;
            Drive d = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            var dataBurner = new CDBurnerXP.Burning.GenericDataBurner(d);
            foreach (FileFolderArgument arg in options.FilesAndFolders)
            {
                if (arg.IsFile)
                {
                    // Each file keeps its own file name and goes into the disc folder returned by
                    // NewFolder for its target path. Entries that are neither a file nor a folder
                    // are left out silently.
                    dataBurner.AddFileToFolder(dataBurner.NewFolder(arg.TargetPath), arg.SourcePath, System.IO.Path.GetFileName(arg.SourcePath));
                }
                else if (arg.IsDir)
                {
                    // without a target, the folder itself goes onto the root
                    string folderOnDisc = arg.TargetPath == "" ? "\\" + System.IO.Path.GetFileName(System.IO.Path.TrimEndingDirectorySeparator(arg.SourcePath)) : arg.TargetPath;
                    AddFolderToFolder(dataBurner, folderOnDisc, arg.SourcePath);
                }
            }
            // GetSpeed returns 0 when no matching "-speed" was given.
            dataBurner.Speed = GetSpeed(d, options);
            // Verification runs only with the "-verify" flag, and its progress is reported through
            // m_DataVerify.
            dataBurner.Verify = options.Flags.Contains("-verify");
            dataBurner.OnProgress += m_DataProgress;
            dataBurner.OnVerify += m_DataVerify;
            dataBurner.Burn();
        }
        /// <summary>
        /// Burns the given audio files, and the audio files in the given folders, as an audio CD.
        /// </summary>
        /// <param name="deviceIndex">The device's index.</param>
        /// <param name="options">The files, folders and speed.</param>
        public static void BurnAudio(short deviceIndex, CommandLineOptions options)
        {
            if (!CheckDeviceValid(deviceIndex)) return;
            Drive d = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            var audioBurner = new CDBurnerXP.Burning.AudioBurner(d);
            foreach (FileFolderArgument arg in options.FilesAndFolders)
            {
                if (arg.IsDir)
                {
                    // Only the folder's top-level files are taken. They are sorted ordinal and
                    // case-insensitively, so track order follows the file names.
                    string[] files = System.IO.Directory.GetFiles(arg.SourcePath);
                    Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                    foreach (string file in files)
                    {
                        AddAudioFile(audioBurner, file);
                    }
                }
                else
                {
                    // Anything that is not an existing folder, including a missing path, goes to
                    // AddAudioFile, which prints the error and carries on.
                    AddAudioFile(audioBurner, arg.SourcePath);
                }
            }
            // Speed and progress are set on the inner Burner object of AudioBurner, unlike on the
            // other burners.
            audioBurner.Burner.Speed = GetSpeed(d, options);
            audioBurner.Burner.OnProgress += m_AudioProgress;
            audioBurner.Burner.Burn();
        }
        /// <summary>
        /// Burns a DVD-Video folder (VIDEO_TS).
        /// </summary>
        /// <param name="deviceIndex">The device's index.</param>
        /// <param name="options">The folder and speed.</param>
        public static void BurnVideo(short deviceIndex, CommandLineOptions options)
        {
            if (!CheckDeviceValid(deviceIndex)) return;
            // Only the first argument that exists as a folder is used as the DVD-Video source; any
            // other files and folders are ignored.
            if (!options.FilesAndFolders.Exists(arg => arg.IsDir))
            {
                Console.WriteLine("No video folder given.");
                Environment.ExitCode = -1;
                return;
            }
            Drive d = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            DvdVideoBurner videoBurner = new DvdVideoBurner();
            videoBurner.Drive = d;
            videoBurner.Folder = options.FilesAndFolders.Find(arg => arg.IsDir).SourcePath;
            videoBurner.Speed = GetSpeed(d, options);
            videoBurner.OnProgress += m_VideoProgress;
            videoBurner.Burn();
        }
        /// <summary>
        /// Burns an ISO image file.
        /// </summary>
        /// <param name="deviceIndex">The device's index.</param>
        /// <param name="options">The image file and speed.</param>
        public static void BurnIso(short deviceIndex, CommandLineOptions options)
        {
            if (!CheckDeviceValid(deviceIndex)) return;
            // This check ensures that GetFirstFile below returns a real file instead of its
            // default with a null path; only the first existing file is burned.
            if (!options.FilesAndFolders.HasAtLeastOneFile())
            {
                Console.WriteLine("No image file given.");
                Environment.ExitCode = -1;
                return;
            }
            Drive d = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            ImageBurner imageBurner = new ImageBurner();
            imageBurner.Drive = d;
            imageBurner.Image = options.FilesAndFolders.GetFirstFile().SourcePath;
            imageBurner.Speed = GetSpeed(d, options);
            imageBurner.OnProgress += m_ImageProgress;
            imageBurner.Burn();
        }

        /// <summary>
        /// Adds an audio file to an audio burner
        /// </summary>
        /// <param name="audioBurner">The audio burner</param>
        /// <param name="file">The file to add</param>
        private static void AddAudioFile(CDBurnerXP.Burning.AudioBurner audioBurner, string file)
        {
            try
            {
                // Files not recognised as audio are reported as skipped.
                if (CDBurnerXP.IO.Playlists.IsAudioFile(file))
                {
                    try
                    {
                        // When the burner rejects the file with a COMException, it is converted to
                        // a WAV file at 44100 Hz and the converted file is added instead. A
                        // failure during conversion falls to the outer catch.
                        audioBurner.AddFile(file);
                    }
                    catch (COMException)
                    {
                        var c = new CDBurnerXP.IO.CrossfadingAudioConverter();
                        c.TargetSampleRate = 44100;
                        audioBurner.AddFile(c.ToWav(file, 0, 0));
                    }
                    Console.WriteLine("Added: " + file);
                }
                else
                {
                    Console.WriteLine("Skipped: " + file);
                }
            }
            catch (Exception ex)
            {
                // Any failure only prints its message, so one bad file never stops the remaining
                // files or the burn.
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Compares the "-speed" text with each supported write speed's SpeedRatio as a string, so
        /// "-speed:8" matches only a ratio whose ToString is exactly "8". The matching entry's
        /// Speed value is returned, or 0 when the argument is absent or nothing matches.
        /// </summary>
        private static int GetSpeed(Drive device, CommandLineOptions options)
        {
            if (options.Arguments.ContainsKey("-speed"))
            {
                foreach (DriveSpeed speed in device.DriveInfo.SupportedWriteSpeeds)
                {
                    if (options.Arguments["-speed"] == speed.SpeedRatio.ToString())
                    {
                        return speed.Speed;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Adds the contents of a folder to a new folder on the disc, recursively.
        /// </summary>
        private static void AddFolderToFolder(CDBurnerXP.Burning.GenericDataBurner dataBurner, string folderOnDisc, string path)
        {
            // The disc folder is created before the source is listed, so an unreadable source
            // folder still leaves an empty folder on the disc.
            var target = dataBurner.NewFolder(folderOnDisc);
            try
            {
                foreach (string file in System.IO.Directory.GetFiles(path))
                {
                    try
                    {
                        // Opening the file for reading proves it is readable at this moment, and
                        // the stream is closed right after adding. A locked or denied file is
                        // skipped with a warning.
                        using (System.IO.File.OpenRead(file))
                        { 
                            dataBurner.AddFileToFolder(target, file, System.IO.Path.GetFileName(file));
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Warning: Skipping {0} because file cannot be accessed ({1}).", file, ex.Message);
                    }
                }

                foreach (string subdir in System.IO.Directory.GetDirectories(path))
                {
                    // Each subfolder maps to folderOnDisc plus its own name, so "\Music" with
                    // "C:\Music\Live" gives "\Music\Live". Each call catches its own errors, so
                    // one bad subfolder does not stop its siblings.
                    AddFolderToFolder(dataBurner, folderOnDisc + "\\" + System.IO.Path.GetFileName(subdir), subdir);
                }
            }
            catch (Exception ex)
            {
                // A failure while listing files or subfolders skips the rest of this folder only.
                Console.WriteLine("Warning: Skipping {0} because folder cannot be accessed ({1}).", path, ex.Message);
            }
        }

        /// <summary>
        /// Waits for a disc to be inserted.
        /// </summary>
        /// <param name="deviceIndex">The device's index.</param>
        public static void WaitForDisc(short deviceIndex)
        {
            if (!CheckDeviceValid(deviceIndex)) return;
            Drive d = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            // Polls every 500 ms, refreshing the disc info, and returns only when State reads 0;
            // the loop has no time limit.
            while (d.State != 0)
            {
                System.Threading.Thread.Sleep(500);
                d.DiscInfo.Refresh();
            }
        }
        /// <summary>
        /// Event status handler.
        /// </summary>
        private static IDiscEraserEvents_OnProgressEventHandler m_EraserProgress = delegate(int Percent, int TimeRemaining)
        {
            // TimeRemaining is ignored; each event prints only its percentage, on a line of its
            // own.
            Console.WriteLine("{0}%", Percent);
        };
        /// <summary>
        /// Event status handler.
        /// </summary>
        private static IAudioBurnerEvents_OnProgressEventHandler m_AudioProgress = delegate(int Percent, int TimeRemaining)
        {
            Console.WriteLine("{0}%", Percent);
        };
        /// <summary>
        /// Event status handler.
        /// </summary>
        private static IImageBurnerEvents_OnProgressEventHandler m_ImageProgress = delegate(int Percent, int TimeRemaining)
        {
            Console.WriteLine("{0}%", Percent);
        };
        /// <summary>
        /// Event status handler.
        /// </summary>
        private static IUDFDataBurnerEvents_OnProgressEventHandler m_DataProgress = delegate(int Percent, int TimeRemaining)
        {
            Console.WriteLine("{0}%", Percent);
        };
        /// <summary>
        /// Event status handler.
        /// </summary>
        private static IUDFDataBurnerEvents_OnVerifyEventHandler m_DataVerify = delegate(int Percent, int TimeRemaining)
        {
            Console.WriteLine("Verifying: {0}%", Percent);
        };
        /// <summary>
        /// Event status handler.
        /// </summary>
        private static IDvdVideoBurnerEvents_OnProgressEventHandler m_VideoProgress = delegate(int Percent, int TimeRemaining)
        {
            Console.WriteLine("{0}%", Percent);
        };
    }
}
