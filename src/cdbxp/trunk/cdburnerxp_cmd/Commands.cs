using System;
using System.Collections.Generic;
using StarBurnEngine = CDBurnerXP.Burning.BurningEngine;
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
            for (short i = 0; i < StarBurnEngine.StarBurnEngine.Drives.Count; i++)
            {
                Drive d = StarBurnEngine.StarBurnEngine.Drives[i];
                if (optionsFlags.Contains("-writeonly") && d.DriveInfo.SupportedMediaWrite == 0) continue;
                Console.WriteLine("{0:0}: {1} {2} ({3}:\\)", i, d.DriveInfo.Vendor, d.DriveInfo.Product, d.DriveInfo.Letter);
            }
        }
        private static bool CheckDeviceValid(short deviceIndex)
        {
            if (deviceIndex < 0 || deviceIndex >= StarBurnEngine.StarBurnEngine.Drives.Count)
            {
                Console.WriteLine("Drive index '{0}' is invalid.", deviceIndex);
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
            Drive d = StarBurnEngine.StarBurnEngine.Drives[deviceIndex];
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
            Drive d = StarBurnEngine.StarBurnEngine.Drives[deviceIndex];
            Console.WriteLine("Closing tray...");
            d.Load();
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
                if (CDBurnerXP.IO.Playlists.IsAudioFile(file))
                {
                    try
                    {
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
                Console.WriteLine(ex.Message);
            }
        }
        private static int GetSpeed(Drive device, CommandLineOptions options)
        {
            if (options.Arguments.ContainsKey("-speed"))
            {
                foreach (DriveSpeed speed in device.DriveInfo.SupportedWriteSpeeds)
                {
                    if (options.Arguments["-speed"] == speed.SpeedRatio.ToString().TrimEnd('0'))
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
            var target = dataBurner.NewFolder(folderOnDisc);
            try
            {
                foreach (string file in System.IO.Directory.GetFiles(path))
                {
                    try
                    {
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
                    AddFolderToFolder(dataBurner, folderOnDisc + "\\" + System.IO.Path.GetFileName(subdir), subdir);
                }
            }
            catch (Exception ex)
            {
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
            Drive d = StarBurnEngine.StarBurnEngine.Drives[deviceIndex];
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
