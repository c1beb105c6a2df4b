// Stand-in for Rocket Division's StarBurnX burning engine and the disc drives behind it, which can't be had here.
// Drives: the lines of drives.txt ("Letter;Vendor;Product;write speeds") in the folder $STARBURNX_DRIVES, else
// "drives" beside the program. A drive's disc is the folder <that folder>/<Letter>; the burners write into it.
// The tray, the SPTD driver and the time that a burn takes are not modelled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace RocketDivision.StarBurnX
{
    public enum STARBURN_TRANSPORT { BURN_TRANSPORT_SPTI, BURN_TRANSPORT_SPTD }

    public delegate void IDiscEraserEvents_OnProgressEventHandler(int Percent, int TimeRemaining);
    public delegate void IAudioBurnerEvents_OnProgressEventHandler(int Percent, int TimeRemaining);
    public delegate void IImageBurnerEvents_OnProgressEventHandler(int Percent, int TimeRemaining);
    public delegate void IUDFDataBurnerEvents_OnProgressEventHandler(int Percent, int TimeRemaining);
    public delegate void IUDFDataBurnerEvents_OnVerifyEventHandler(int Percent, int TimeRemaining);
    public delegate void IDvdVideoBurnerEvents_OnProgressEventHandler(int Percent, int TimeRemaining);

    public interface StarBurnX
    {
        void Initialize(STARBURN_TRANSPORT transport);
        List<Drive> Drives { get; }
        bool CheckSPTDDriver(out byte major, out byte minor);
    }

    public class StarBurnXClass : StarBurnX
    {
        public List<Drive> Drives { get; } = new List<Drive>();

        public void Initialize(STARBURN_TRANSPORT transport)
        {
            string folder = Environment.GetEnvironmentVariable("STARBURNX_DRIVES") ?? Path.Combine(AppContext.BaseDirectory, "drives");
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "drives.txt")).Where(l => l.Trim() != ""))
            {
                string[] f = line.Split(';');
                Drive d = new Drive();
                d.DiscInfo.Folder = Path.Combine(folder, f[0]);
                d.DriveInfo.Letter = f[0];
                d.DriveInfo.Vendor = f[1];
                d.DriveInfo.Product = f[2];
                d.DriveInfo.SupportedWriteSpeeds = f[3].Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => new DriveSpeed { SpeedRatio = int.Parse(s), Speed = int.Parse(s) * 176 }).ToList();
                d.DriveInfo.SupportedMediaWrite = d.DriveInfo.SupportedWriteSpeeds.Count > 0 ? 1 : 0;
                d.DiscInfo.Refresh();
                Drives.Add(d);
            }
        }

        /// <summary>SPTD is a Windows driver that is not installed here.</summary>
        public bool CheckSPTDDriver(out byte major, out byte minor)
        {
            major = minor = 0;
            return false;
        }
    }

    public class DriveSpeed
    {
        public int SpeedRatio;
        public int Speed;
    }

    public class DriveInfo
    {
        public string Letter, Vendor, Product;
        public int SupportedMediaWrite;
        public List<DriveSpeed> SupportedWriteSpeeds;
    }

    public class DiscInfo
    {
        internal string Folder;
        internal bool Present;

        public void Refresh()
        {
            Present = Directory.Exists(Folder);
        }
    }

    public class Drive
    {
        public DriveInfo DriveInfo { get; } = new DriveInfo();
        public DiscInfo DiscInfo { get; } = new DiscInfo();
        public int State { get { return DiscInfo.Present ? 0 : 1; } }

        /// <summary>
        /// Eject and Load have empty bodies, so here they change nothing, unlike StarBurnX, which
        /// moves the tray of a real drive.
        /// </summary>
        public void Eject()
        {
        }

        public void Load()
        {
        }
    }

    /// <summary>What the burners share: the drive, the speed (KB/s, 0 for the highest) and writing to the disc folder.</summary>
    public abstract class Burner
    {
        public Drive Drive;
        public int Speed;

        protected string Disc()
        {
            if (!Directory.Exists(Drive.DiscInfo.Folder)) throw new COMException("No disc in drive");
            return Drive.DiscInfo.Folder;
        }

        /// <summary>Copies each (source, target) file, reporting the percent of the bytes written.</summary>
        protected static void Write(List<string[]> files, Action<int> progress)
        {
            long total = files.Sum(f => new FileInfo(f[0]).Length), done = 0;
            foreach (string[] f in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(f[1]));
                File.Copy(f[0], f[1], true);
                done += new FileInfo(f[0]).Length;
                progress(total == 0 ? 100 : (int)(done * 100 / total));
            }
        }
    }

    public class UDFDataBurner : Burner
    {
        public bool Verify;
        public event IUDFDataBurnerEvents_OnProgressEventHandler OnProgress;
        public event IUDFDataBurnerEvents_OnVerifyEventHandler OnVerify;
        private List<string[]> m_Tree = new List<string[]>();

        public void AddFolder(string pathOnDisc)
        {
            m_Tree.Add(new[] { null, pathOnDisc });
        }

        public void AddFile(string source, string pathOnDisc)
        {
            m_Tree.Add(new[] { source, pathOnDisc });
        }

        public void Burn()
        {
            string disc = Disc();
            var entries = m_Tree.Select(e => new[] { e[0], Path.Combine(new[] { disc }.Concat(e[1].Split('\\', StringSplitOptions.RemoveEmptyEntries)).ToArray()) }).ToList();
            entries.Where(e => e[0] == null).ToList().ForEach(e => Directory.CreateDirectory(e[1]));
            var files = entries.Where(e => e[0] != null).ToList();
            Write(files, p => OnProgress?.Invoke(p, 0));
            for (int i = 0; Verify && i < files.Count; i++)
            {
                if (!File.ReadAllBytes(files[i][0]).SequenceEqual(File.ReadAllBytes(files[i][1]))) throw new COMException("Verification failed: " + files[i][1]);
                OnVerify?.Invoke((i + 1) * 100 / files.Count, 0);
            }
        }
    }

    public class ImageBurner : Burner
    {
        public string Image;
        public event IImageBurnerEvents_OnProgressEventHandler OnProgress;

        public void Burn()
        {
            Write(new List<string[]> { new[] { Image, Path.Combine(Disc(), Path.GetFileName(Image)) } }, p => OnProgress?.Invoke(p, 0));
        }
    }

    public class DvdVideoBurner : Burner
    {
        public string Folder;
        public event IDvdVideoBurnerEvents_OnProgressEventHandler OnProgress;

        public void Burn()
        {
            if (Folder == null || !File.Exists(Path.Combine(Folder, "VIDEO_TS.IFO"))) throw new COMException("Not a DVD-Video folder: no VIDEO_TS.IFO");
            string target = Path.Combine(Disc(), "VIDEO_TS");
            Write(Directory.GetFiles(Folder).Select(f => new[] { f, Path.Combine(target, Path.GetFileName(f)) }).ToList(), p => OnProgress?.Invoke(p, 0));
        }
    }

    public class DiscEraser : Burner
    {
        public event IDiscEraserEvents_OnProgressEventHandler OnProgress;

        public void Erase()
        {
            string[] entries = Directory.GetFileSystemEntries(Disc());
            for (int i = 0; i < entries.Length; i++)
            {
                if (Directory.Exists(entries[i])) Directory.Delete(entries[i], true);
                else File.Delete(entries[i]);
                OnProgress?.Invoke((i + 1) * 100 / entries.Length, 0);
            }
        }
    }

    public class AudioBurner : Burner
    {
        public event IAudioBurnerEvents_OnProgressEventHandler OnProgress;
        private List<string> m_Tracks = new List<string>();

        /// <summary>Takes a track in an audio CD's format only: PCM WAV, 44100 Hz, 16 bits, 2 channels.</summary>
        public void AddFile(string file)
        {
            try
            {
                using (var reader = new WaveFileReader(file))
                {
                    if (reader.WaveFormat.Equals(new WaveFormat(44100, 16, 2)))
                    {
                        m_Tracks.Add(file);
                        return;
                    }
                }
            }
            catch (FormatException)
            {
            }
            throw new COMException("Unsupported audio format: " + file);
        }

        public void Burn()
        {
            if (m_Tracks.Count == 0) throw new COMException("No tracks to burn");
            string disc = Disc();
            Write(m_Tracks.Select((f, i) => new[] { f, Path.Combine(disc, string.Format("Track{0:00}.wav", i + 1)) }).ToList(), p => OnProgress?.Invoke(p, 0));
        }
    }
}
