/*
 * Tests CommandLineOptions and the private Commands.GetSpeed in process. The first test traces how
 * each argument form is split into the command, the device, file and folder entries with their
 * targets, named arguments and flags. The second checks the exceptions thrown for bad input. The
 * third calls GetSpeed by reflection on the engine's first drive.
 */
using System;
using System.Reflection;
using CDBurnerXP.Burning;
using CDBurnerXP.CommandLine;
using Xunit;

namespace CDBurnerXP.Tests
{
    /// <summary>
    /// The parsing rules that the commands rest on, with the shipped drives (0: E, writes 4 8 10 16 24x; 1: F).
    /// </summary>
    public class CommandLineOptionsTests
    {
        [Fact]
        public void ParsesCommandDeviceFilesArgumentsAndFlags()
        {
            var options = new CommandLineOptions(new[] { "--burn-data", "-device:f", "-file:a.txt", "-folder[x:\\docs\\old]:dir", "-speed:8", "-verify" });
            Assert.Equal(Command.BurnData, options.Command);
            // A lower-case drive letter is accepted: f names the drive at index 1.
            Assert.Equal(1, options.DeviceIndex);
            Assert.Equal("a.txt", options.FilesAndFolders[0].SourcePath);
            // Without brackets the target is empty; a bracketed part before the colon gives the
            // target path.
            Assert.Equal("", options.FilesAndFolders[0].TargetPath);
            Assert.Equal("dir", options.FilesAndFolders[1].SourcePath);
            Assert.Equal("x:\\docs\\old", options.FilesAndFolders[1].TargetPath);
            Assert.Equal("8", options.Arguments["-speed"]);
            Assert.Equal(new[] { "-verify" }, options.Flags);
            Assert.Equal(Command.WaitForDisc, new CommandLineOptions(new[] { "--wait-for-disc", "-device:0" }).Command);
            Assert.Equal(0, new CommandLineOptions(new[] { "--eject", "-device:0" }).DeviceIndex);
        }

        [Fact]
        public void RejectsAnInvalidDeviceAndNoArguments()
        {
            Assert.Equal("device", Assert.Throws<ArgumentException>(() => new CommandLineOptions(new[] { "--eject", "-device:Z" })).ParamName);
            // An empty argument array throws here.
            Assert.Throws<ArgumentNullException>(() => new CommandLineOptions(new string[0]));
        }

        [Theory]
        [InlineData("-speed:10", 1760)]
        [InlineData("-speed:1", 0)]
        public void GetSpeedTakesTheDrivesSpeedWithThatRatio(string speed, int expected)
        {
            // GetSpeed is private and static, so it is found by reflection and invoked with a null
            // target.
            MethodInfo getSpeed = typeof(Commands).GetMethod("GetSpeed", BindingFlags.NonPublic | BindingFlags.Static);
            var options = new CommandLineOptions(new[] { "--burn-data", speed });
            // With -speed:10 the expected value is the drive's speed with ratio 10, 10 × 176 =
            // 1760, as the stub engine computes it. Ratio 1 is not among 4 8 10 16 24, so 0, the
            // highest speed, is expected.
            Assert.Equal(expected, getSpeed.Invoke(null, new object[] { BurningEngine.StarBurnEngine.Drives[0], options }));
        }
    }
}
