/*
 * Runs the console tool under mono as a separate process for each call and checks only its printed
 * output, with no radio base behind any port. Run closes standard input at once, reads all output
 * and waits for exit; the tests cover port-name parsing, the accepted target and file arguments,
 * and the usage text on an invalid argument or a missing port or job.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RalvaNix.Tests
{
    /// <summary>
    /// The console tool run as its user runs it, one process a call, with no device behind the port
    /// </summary>
    public class ProgramTests
    {
        internal static string Run(params string[] args)
        {
            var exe = typeof(RalvaNix.Core.Program).Assembly.Location;
            // Arguments are joined with spaces and not quoted, so "x.hex 1.1" passed as one string
            // reaches the tool as two arguments.
            var info = new ProcessStartInfo("mono", $"\"{exe}\" {string.Join(" ", args)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = Path.GetTempPath(),
            };
            using (var process = Process.Start(info))
            {
                // Standard input is closed at once, so a tool waiting for Enter sees the end of
                // input instead of blocking.
                process.StandardInput.Close();
                // Output is read to the end before waiting; waiting first could block forever once
                // the tool filled the output pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void FirmwareOnAbsentPortReportsThePortNotReady()
        {
            // The port is given in lower case and printed as COM3, so port names are upper-cased.
            var output = Run("com3", "x.hex");
            Assert.Contains("COM Port: COM3", output);
            Assert.Contains("Serial port not ready", output);
        }

        [Fact]
        public void TargetIdAloneIsEnoughToOpenThePort()
        {
            // "50.5" gives a target number and channel; COM98 is accepted, unlike COM100 below.
            Assert.Contains("COM Port: COM98", Run("COM98", "50.5"));
        }

        [Theory]
        [InlineData("nonsense")]
        [InlineData("COM0")]
        [InlineData("COM100")]
        [InlineData("51.1")]
        [InlineData("1.6")]
        [InlineData("fw.bin")]
        public void InvalidArgumentPrintsUsage(string argument)
        {
            // Each value is refused: COM0 and COM100 fall outside the accepted ports, 51 exceeds
            // the highest target number 50, channel 6 exceeds 5, and a file needs the .hex
            // extension.
            var output = Run("COM3", argument);
            Assert.Contains($"Invalid argument '{argument}'", output);
            Assert.Contains("Usage:", output);
        }

        [Theory]
        [InlineData("COM3")]
        [InlineData("x.hex 1.1")]
        public void MissingPortOrJobPrintsUsage(string arguments)
        {
            // With only a port, or only a file and a target, the tool stops before naming any
            // port.
            var output = Run(arguments);
            Assert.Contains("Select firmware update or target number to test", output);
            Assert.DoesNotContain("COM Port", output);
        }
    }
}
