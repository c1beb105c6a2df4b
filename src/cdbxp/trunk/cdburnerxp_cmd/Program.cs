/*
 * Entry point of the console tool. It loads the application settings, parses the arguments into
 * CommandLineOptions, optionally switches the engine to the SPTD transport, and dispatches to the
 * matching Commands method. The exit code is 0 when no arguments are given. It is -1 for an
 * invalid argument or a missing SPTD driver, and the COM error code when a drive operation throws
 * COMException. Otherwise it is whatever Environment.ExitCode the command left, which is -1 after
 * a failed check.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using RocketDivision.StarBurnX;
using CDBurnerXP;
using CDBurnerXP.CommandLine;
using CDBurnerXP.Burning;
using CDBurnerXP.IO;

namespace CDBurnerXP.CommandLine
{
    /// <summary>
    /// The burnerxp commands.
    /// </summary>
    public enum Command
    {
        /// <summary>
        /// ListDrives comes first, so it is both the default value and what an unrecognised command
        /// name runs.
        /// </summary>
        ListDrives,
        Eject,
        Load,
        BurnData,
        BurnAudio,
        BurnVideo,
        Erase,
        BurnIso,
        WaitForDisc
    }
    internal class Program
    {
        private static int Main(string[] args)
        {
            CommandLineOptions options = null;
            ApplicationSettings.Load();
            try
            {
                // Parsing already reads the burning engine's drive list when "-device" gives a
                // drive letter.
                options = new CommandLineOptions(args);
            }
            catch (ArgumentNullException)
            {
                Console.WriteLine("No command line arguments given.");
                return 0;
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("The following command line argument is invalid: " + ex.ParamName);
                return -1;
            }

            // Enable SPTD driver
            if (options.Flags.Contains("-sptd"))
            {
                StarBurnX engine = new StarBurnXClass();
                byte major, minor;
                // The transport is switched only when the driver check succeeds; otherwise the run
                // ends with -1 before any command runs.
                if (engine.CheckSPTDDriver(out major, out minor))
                {
                    BurningEngine.DeviceDriver = STARBURN_TRANSPORT.BURN_TRANSPORT_SPTD;
                }
                else
                {
                    Console.WriteLine("SPTD driver is not installed.");
                    return -1;
                }
            }

            try
            {
                switch (options.Command)
                {

                    case Command.ListDrives:
                        Commands.ListDrives(options.Flags);
                        break;
                    case Command.Erase:
                        Commands.Erase(options.DeviceIndex);
                        break;
                    case Command.Load:
                        Commands.Load(options.DeviceIndex);
                        break;
                    case Command.BurnData:
                        Commands.BurnData(options.DeviceIndex, options);
                        break;
                    case Command.BurnAudio:
                        Commands.BurnAudio(options.DeviceIndex, options);
                        break;
                    case Command.BurnVideo:
                        Commands.BurnVideo(options.DeviceIndex, options);
                        break;
                    case Command.BurnIso:
                        Commands.BurnIso(options.DeviceIndex, options);
                        break;
                    case Command.WaitForDisc:
                        Commands.WaitForDisc(options.DeviceIndex);
                        break;
                    default:
                        // Eject is the only enum member without its own case, so it is handled
                        // here.
                        Commands.Eject(options.DeviceIndex);
                        break;

                }
            }
            catch (COMException ex)
            {
                // The error code is printed in hexadecimal and also becomes the process exit code.
                Console.WriteLine("An error (" + ex.ErrorCode.ToString("X") + ") occured while executing the command: " + ex.Message);
                return ex.ErrorCode;
            }
            // Commands set Environment.ExitCode to -1 on a failed check; otherwise it keeps its
            // default of 0.
            return Environment.ExitCode;
        }
    }
}
