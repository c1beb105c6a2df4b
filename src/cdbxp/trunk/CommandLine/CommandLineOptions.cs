/*
 * Turns the raw argument array into a parsed command. The first argument picks a Command by name.
 * Each later argument goes to one of four places: a flag list, a file/folder list, a device index,
 * or a name/value dictionary. Arguments without a colon are flags; arguments with one are split
 * into a name and a value, and the name may carry a bracketed disc target. FileFolderArgument
 * holds one source path with its optional target and checks the file system each time it is asked
 * whether the source is a file or a folder. All parsing happens in the constructor, and the
 * properties are only read afterwards.
 */
using System;
using System.Collections.Generic;
using CDBurnerXP.Burning;

namespace CDBurnerXP.CommandLine
{
    /// <summary>
    /// A struct which holds information about a file or folder argument.
    /// </summary>
    public struct FileFolderArgument
    {
        /// <summary>
        /// Gets a value which indicates if this argument is a file.
        /// </summary>
        public bool IsFile
        {
            // Evaluated on every read, so the answer follows the file system at that moment. A
            // missing or malformed path reads as false, and so does a default instance whose
            // SourcePath is null.
            get
            {
                try
                {
                    return System.IO.File.Exists(this.SourcePath);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a value which indicates if this argument is a folder.
        /// </summary>
        public bool IsDir
        {
            // Works like IsFile but for directories. A path that is neither a file nor a folder
            // makes both properties false, so an entry can belong to neither kind.
            get
            {
                try
                {
                    return System.IO.Directory.Exists(this.SourcePath);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The path of the file or folder.
        /// </summary>
        public string SourcePath;
        /// <summary>
        /// The target path of the file or folder on the disc. Can be empty to put the file or folder on the root directory of the disc.
        /// </summary>
        public string TargetPath;

        /// <summary>
        /// Constructs a new instance of the Commandline.FileFolderArgument struct.
        /// </summary>
        public FileFolderArgument(string source, string target)
        {
            // Both paths are trimmed, so a null source or target throws here. The parser always
            // passes a non-null target, using an empty string when no bracket is given.
            this.SourcePath = source.Trim();
            this.TargetPath = target.Trim();
        }
    }

    /// <summary>
    /// Interprets burnerxp commandline options.
    /// </summary>
    internal class CommandLineOptions
    {
        /// <summary>
        /// A list of file/folder info arguments.
        /// </summary>
        public class FileAndFolderList : List<FileFolderArgument>
        {
            /// <summary>
            /// Checks if this FileandFolderlist contains at least one File.
            /// </summary>
            public bool HasAtLeastOneFile()
            {
                // Scans in list order and stops at the first entry that currently exists as a
                // file.
                foreach (FileFolderArgument arg in this)
                {
                    if (arg.IsFile)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Gets the first File in this argument list.
            /// </summary>
            public FileFolderArgument GetFirstFile()
            {
                foreach (FileFolderArgument arg in this)
                {
                    if (arg.IsFile)
                        return arg;
                }
                // When no file exists, a default instance with null paths is returned, so callers
                // check HasAtLeastOneFile first, as BurnIso does.
                return new FileFolderArgument();
            }
        }

        /// <summary>
        /// The option flags of the Commandline.
        /// </summary>
        public List<string> Flags { get { return m_Flags; } }
        /// <summary>
        /// The flags.
        /// </summary>
        private List<string> m_Flags = new List<string>();
        /// <summary>
        /// A list of files that have been added.
        /// </summary>
        private FileAndFolderList m_FilesAndFolders = new FileAndFolderList();
        /// <summary>
        /// Gets the file and folder info list of this instance.
        /// </summary>
        public FileAndFolderList FilesAndFolders
        {
            get { return m_FilesAndFolders; }
        }
        /// <summary>
        /// A list of arguments and argument values used for controlling burn operations.
        /// </summary>
        private Dictionary<string, string> m_Arguments = new Dictionary<string, string>();
        /// <summary>
        /// A list of arguments and argument values used for controlling burn operations.
        /// </summary>
        public Dictionary<string, string> Arguments
        {
            get { return m_Arguments; }
        }
        /// <summary>
        /// A value indicating the disc drive command to execute.
        /// </summary>
        private Command m_Command;
        /// <summary>
        /// The index of the disc drive to use.
        /// </summary>
        private short m_DeviceIndex;
        /// <summary>
        /// Gets or sets the command to execute.
        /// </summary>
        public Command Command
        {
            get { return m_Command; }
            set { this.m_Command = value; }
        }
        /// <summary>
        /// Gets the index of the disc drive specified in the commandline.
        /// </summary>
        public short DeviceIndex
        {
            get { return this.m_DeviceIndex; }
        }
        /// <summary>
        /// Creates a new instance of the Commandline class.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        public CommandLineOptions(string[] args)
        {
            // An empty array throws ArgumentNullException, which Main reports as no arguments
            // given and ends with exit code 0.
            if (args.Length == 0) throw new ArgumentNullException("args");

            // process command
            string cmd = args[0].Replace("-", "").ToLower();

            // When no name matches, m_Command keeps its default, the first enum member ListDrives.
            foreach (object o in Enum.GetValues(typeof(Command)))
            {
                if (o.ToString().ToLower() == cmd)
                {
                    this.m_Command = (Command)o;
                    break;
                }
            }

            // With only a command given, every list stays empty and DeviceIndex stays 0.
            if (args.Length < 2) return;

            // process arguments
            for (int i = 1; i < args.Length; i++)
            {
                // An argument without a colon, such as "-verify", is stored verbatim as a flag.
                // Later checks compare flags case-sensitively.
                if (!args[i].Contains(":"))
                {
                    this.m_Flags.Add(args[i]);
                    continue;
                }

                // arg name, which ends after a bracketed target such as [x:\targetfolder]
                int open = args[i].IndexOf('[');
                int close = args[i].IndexOf("]:");
                int colon = args[i].IndexOf(':');
                // The name ends at the first colon, unless a '[' comes before that colon and a
                // "]:" follows it; then the name runs through the closing bracket. For
                // "-file[x:\dir]:c:\a.txt", open is 5, colon is 7 and close is 12, so argname is
                // the 13 characters "-file[x:\dir]".
                string argname = args[i].Substring(0, open >= 0 && open < colon && close > open ? close + 1 : colon);
                string argnameToCompare = argname;

                // The bracket part is removed only for the switch, so "-file[x:\dir]" compares as
                // "-file" while argname keeps the target for later.
                if (argnameToCompare.Contains("[")) argnameToCompare = argname.Substring(0, argname.IndexOf('['));
                
                // arg value
                string argval = args[i].Substring(argname.Length + 1, args[i].Length - argname.Length - 1);
                switch (argnameToCompare)
                {
                    case "-device":
                        bool found = false;
                        string devname = argval.ToUpper();

                        // A drive letter is tried first. The value is upper-cased, so "-device:e"
                        // matches a drive whose Letter is "E".
                        for (short j = 0; j < BurningEngine.StarBurnEngine.Drives.Count; j++)
                        {
                            if (BurningEngine.StarBurnEngine.Drives[j].DriveInfo.Letter == devname)
                            {
                                this.m_DeviceIndex = j;
                                found = true;
                                break;
                            }
                        }

                        // Here and below, continue moves on to the next argument of the for loop,
                        // not merely out of the switch.
                        if (found) continue;

                        try
                        {
                            // Otherwise the value is read as a numeric index. Text that is not a
                            // number or exceeds the short range becomes an ArgumentException named
                            // "device", which Main prints. The range against the drive list is
                            // checked later by Commands.CheckDeviceValid.
                            this.m_DeviceIndex = Convert.ToInt16(argval);
                        }
                        catch (OverflowException ex)
                        {
                            throw new ArgumentException(ex.Message, "device");
                        }
                        catch (FormatException ex)
                        {
                            throw new ArgumentException(ex.Message, "device");
                        }
                        continue;
                    case "-file":
                    case "-folder":
                        // An empty target stands for the root of the disc.
                        string target = "";

                        if (argname.Contains("["))
                        {
                            // [x:\targetfolder]
                            target = argname.TrimEnd(']');
                            int pos = argname.IndexOf('[');
                            target = target.Substring(pos + 1, target.Length - pos - 1);
                        }
                        this.m_FilesAndFolders.Add(new FileFolderArgument(argval, target));
                        continue;
                    default:
                        // Any other named argument, such as "-speed", is kept as written,
                        // including its leading dash. A repeated name makes Add throw
                        // ArgumentException, which Main reports as an invalid argument.
                        this.m_Arguments.Add(argname, argval);
                        break;
                }
            }
        }
    }
}
