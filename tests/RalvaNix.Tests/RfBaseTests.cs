using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using RalvaNix.Core;
using Xunit;

namespace RalvaNix.Tests
{
    /// <summary>
    /// Runs alone, so the Core's 100 ms read timeouts do not meet a machine busy with other tests
    /// </summary>
    [CollectionDefinition("RfBase", DisableParallelization = true)]
    public class RfBaseCollection
    {
    }

    /// <summary>
    /// The Core's device jobs run end to end through the radio-base stand-in (stubs/rfbase)
    /// </summary>
    [Collection("RfBase")]
    public class RfBaseTests
    {
        const int AbsentPort = 48;

        /// <summary>
        /// Single makes the call fail unless the search finds exactly one base on the port.
        /// </summary>
        static IRadioFrequencyCore ConnectTo(int port) => new ShootingRangeEngine().SearchForRadioFrequencyDevices(port).Single();

        /// <summary>
        /// A core connected to a base that is then gone: its port stays open with nothing behind it
        /// </summary>
        static IRadioFrequencyCore ConnectToABaseThenRemoveIt(int port)
        {
            using (new RfBase(port, "1.1"))
            {
                return ConnectTo(port);
            }
        }

        [Fact]
        public void ConnectReadsTheBaseIdentity()
        {
            using (new RfBase(41, "1.1"))
            using (var core = ConnectTo(41))
            {
                Assert.Equal(1, core.Information.ProtocolVersion);
                Assert.Equal(10, core.Information.HardwareVersion);
                Assert.Equal("RFBASE STAND-IN".PadRight(24), core.Information.SerialNumber);
                Assert.Equal(new DateTime(2019, 2, 11), core.Information.ProducedDateTime);
            }
            Assert.Empty(new ShootingRangeEngine().SearchForRadioFrequencyDevices(AbsentPort));
        }

        [Fact]
        public void ConnectToABaseThatIsGoneForgetsItsIdentity()
        {
            using (var core = ConnectToABaseThenRemoveIt(41))
            {
                // Reconnecting fails and clears the serial, while the port number is kept.
                Assert.False(((RadioFrequencyCore)core).Connect().Connected);
                Assert.Null(core.Information.SerialNumber);
                Assert.Equal(41, core.Information.PortNumber);
            }
        }

        [Fact]
        public void SearchFindsTheTargetsOfOneChannel()
        {
            // Targets are listed as number.channel, so 2.2 sits on channel 2 and the search on
            // channel 1 must leave it out.
            using (new RfBase(42, "1.1,12.1,50.1,2.2"))
            using (var core = ConnectTo(42))
            {
                var found = core.SearchForTargets(1);
                Assert.Equal(new[] { 1, 12, 50 }, found.Select(t => t.TargetDeviceId.TargetNumber).OrderBy(n => n));
                Assert.All(found, t => Assert.Equal(1, t.ChannelNumber));
            }
        }

        [Fact]
        public void RunPollsShotsAndStateUntilStopped()
        {
            using (var rf = new RfBase(43, "1.1,2.1"))
            using (var core = ConnectTo(43))
            {
                var shots = new List<string>();
                var target = core.CreateTarget(new TargetDeviceId(1, 2));
                target.ShotReceived += (t, team, id) => { lock (shots) shots.Add($"{t.TargetDeviceId.TargetNumber} {team} {id}"); };
                target.State.BacklightColor = new RadioFrequencyTargetColor(1, 2, 3);
                target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, 42);

                Assert.True(core.Run(new List<IRadioFrequencyTarget> { target }).Ok);
                // The shot is fired only after a poll has set the target's state, so the target is
                // being polled by then.
                Assert.True(RfBase.WaitFor(() => rf.TargetState("2.1") == "mode=0 outputs=0 colour=27 sound=0 segment=42"));
                rf.Fire("2.1", 1, 7);
                Assert.True(RfBase.WaitFor(() => shots.Count > 0));
                Assert.Equal(new[] { "2 Blue 7" }, shots);

                Assert.True(core.Stop().Ok);
                // Once the worker has ended, Run is refused for its arguments instead of "Already started".
                Assert.True(RfBase.WaitFor(() => core.Run(new List<IRadioFrequencyTarget>()).Message == "The number of channels is more than one"));
                rf.Fire("2.1", 2, 8);
                // Stopped polling must leave this second shot undelivered; 300 ms gives a poller
                // that was still running time to deliver it.
                System.Threading.Thread.Sleep(300);
                Assert.Single(shots);
                var twoChannels = new List<IRadioFrequencyTarget> { target, core.CreateTarget(new TargetDeviceId(2, 1)) };
                Assert.Equal("The number of channels is more than one", core.Run(twoChannels).Message);
            }
        }

        [Fact]
        public void PollingABaseThatIsGoneStopsAndKeepsSearchOffThePortUntilThen()
        {
            using (var core = ConnectToABaseThenRemoveIt(43))
            {
                // The first pass fails to write, and the worker waits to recover the device.
                Assert.True(core.Run(new List<IRadioFrequencyTarget> { core.CreateTarget(new TargetDeviceId(1, 1)) }).Ok);
                // Gives the worker time to fail its first write and start waiting to recover the
                // device.
                System.Threading.Thread.Sleep(1000);
                Assert.True(core.Stop().Ok);
                // The worker still holds the port, so the search does not write to it.
                Assert.Empty(core.SearchForTargets(1));
                Assert.True(RfBase.WaitFor(() => core.Run(new List<IRadioFrequencyTarget>()).Message == "The number of channels is more than one"));
            }
        }

        [Fact]
        public void SavedBasesAreOnlineOnlyBehindTheStandIn()
        {
            var configuration = new List<RadioBaseConfiguration>
            {
                new RadioBaseConfiguration(44, 1, new List<RadioTargetConfiguration> { new RadioTargetConfiguration(1, 1), new RadioTargetConfiguration(1, 7) }),
                new RadioBaseConfiguration(AbsentPort, 2, new List<RadioTargetConfiguration>()),
            };
            using (new RfBase(44, "1.1,7.1"))
            {
                var bases = new ShootingRangeEngine().LoadDevicesFromConfigurationAndCheckConnection(configuration);
                // The cores are disposed straight away, releasing their ports; the checks below
                // use only what loading recorded.
                bases.ForEach(b => b.Core.Dispose());
                Assert.True(bases[0].IsOnline);
                // Targets come from the configuration, in its order.
                Assert.Equal(new[] { new TargetDeviceId(1, 1), new TargetDeviceId(1, 7) }, bases[0].Targets.Select(t => t.TargetDeviceId));
                Assert.False(bases[1].IsOnline);
            }
        }

        /// <summary>
        /// An image that fills the first block and reaches the manufacturing string, with versions "12"
        /// </summary>
        static byte[] Image()
        {
            // Long enough to reach the end of the 32-byte manufacturing string.
            var image = Enumerable.Repeat((byte)0xFF, RadioFrequencyDeviceFirmware.ID_STRING_BASE + 32).ToArray();
            // The first 256 bytes count up, so a misplaced or dropped byte in the first block
            // fails the flash comparison.
            for (var i = 0; i < 0x100; i++) image[i] = (byte)i;
            image[RadioFrequencyDeviceFirmware.ID_STRING_BASE + 1] = (byte)'1';
            image[RadioFrequencyDeviceFirmware.ID_STRING_BASE + 2] = (byte)'2';
            return image;
        }

        static string WriteHexFile(string name) => HexFirmwareTests.WriteImage(name, Image());

        /// <summary>
        /// Asserts the flash holds the image, and returns the manufacturing string it was given
        /// </summary>
        static string FlashedMfgString(RfBase rf)
        {
            var flash = rf.Flash;
            // The first 0xFC00 bytes must equal the image exactly, which also requires the image
            // to be at least that long.
            Assert.Equal(Image().Take(0xFC00), flash.Take(0xFC00));
            var mfg = flash.Skip(RadioFrequencyDeviceFirmware.ID_STRING_BASE).Take(32).ToArray();
            Assert.Equal(0xBE, mfg[0]);
            // The 0xBE marker, and all 32 bytes must sum to a multiple of 128.
            Assert.Equal(0, mfg.Sum(b => b) & 0x7F);
            // Characters 1 to 30: the two version characters, the serial and the four-digit date
            // code.
            return Encoding.ASCII.GetString(mfg, 1, 30);
        }

        /// <summary>
        /// Week of the year as day / 7, then the year's last two digits; e.g. day 200 gives 200 / 7
        /// = 28, so "28" then the year.
        /// </summary>
        static string TodayDateCode => $"{DateTime.UtcNow.DayOfYear / 7:D2}{DateTime.UtcNow.Year - 2000:D2}";

        [Fact]
        public void FirmwareOnABlankChipGetsSerialAndTodaysDateCode()
        {
            // No targets, and without keepFlash the flash file is removed, so the chip starts
            // blank.
            using (var rf = new RfBase(45, ""))
            {
                var result = ShootingRangeEngine.UpdateFirmware(45, WriteHexFile("blank.hex"));
                Assert.True(result.Ok, result.Message);
                Assert.Equal("12" + rf.Uid + TodayDateCode, FlashedMfgString(rf));
            }
        }

        [Fact]
        public void FirmwareOnAProgrammedChipKeepsItsDateCode()
        {
            // A chip full of '0' (so versions "00"), with date code 0115
            var programmed = Enumerable.Repeat((byte)'0', 0x10000).ToArray();
            Encoding.ASCII.GetBytes("0115").CopyTo(programmed, RadioFrequencyDeviceFirmware.ID_STRING_BASE + 27);
            // Seeded under the name the fixture uses for port 46; keepFlash below keeps it from
            // being deleted.
            File.WriteAllBytes("COM46.flash", programmed);
            using (var rf = new RfBase(46, "", keepFlash: true))
            {
                var result = ShootingRangeEngine.UpdateFirmware(46, WriteHexFile("programmed.hex"));
                Assert.True(result.Ok, result.Message);
                // The versions and serial are rewritten, but the chip's date code 0115 is kept.
                Assert.Equal("12" + rf.Uid + "0115", FlashedMfgString(rf));
            }
        }

        [Fact]
        public void FirmwareUnlocksAReadProtectedChipThenFlashesIt()
        {
            // This chip offers Extended Erase instead of Erase.
            using (var rf = new RfBase(47, "rdp exterase"))
            {
                var result = ShootingRangeEngine.UpdateFirmware(47, WriteHexFile("protected.hex"));
                Assert.True(result.Ok, result.Message);
                Assert.Equal("12" + rf.Uid + TodayDateCode, FlashedMfgString(rf));
            }
            // A chip that stays protected through all three attempts is not flashed.
            using (new RfBase(47, "rdp rdplock"))
            {
                var result = ShootingRangeEngine.UpdateFirmware(47, WriteHexFile("protected.hex"));
                Assert.False(result.Ok);
                // The failure message is the unlock notice itself.
                Assert.Equal("RDP is active. Try to unlock...", result.Message);
            }
        }

        [Fact]
        public void FirmwareFromAFileThatIsNotIntelHexFails()
        {
            // A line that starts with a colon but holds no hex.
            File.WriteAllText("text.hex", ":not a hex record\n");
            using (new RfBase(45, ""))
            {
                var result = ShootingRangeEngine.UpdateFirmware(45, "text.hex");
                Assert.False(result.Ok);
                Assert.Equal("Can't load firmware from file", result.Message);
            }
        }

        static Process StartTool(params string[] args)
        {
            var exe = typeof(Program).Assembly.Location;
            return Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {string.Join(" ", args)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = Environment.CurrentDirectory,
            });
        }

        [Fact]
        public void ConsoleToolFlashesAFile()
        {
            using (new RfBase(49, ""))
            using (var tool = StartTool("COM49", WriteHexFile("tool.hex")))
            {
                // With input closed, the tool never waits on it and runs to its end.
                tool.StandardInput.Close();
                Assert.Contains("Firmware updated", tool.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void ConsoleToolPrintsShotsUntilEnter()
        {
            using (var rf = new RfBase(49, "2.1"))
            using (var tool = StartTool("COM49", "2.1"))
            {
                var output = new StringBuilder();
                // Output is read line by line in the background, so the test can wait for text
                // while the tool still runs.
                tool.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                tool.BeginOutputReadLine();
                Func<string, bool> printed = text => RfBase.WaitFor(() => { lock (output) return output.ToString().Contains(text); });
                Assert.True(printed("press Enter to stop"));
                // Waits for the tool's first poll of target 2.1, so the target is being polled
                // when the shot is fired.
                Assert.True(RfBase.WaitFor(() => rf.TargetState("2.1") != null));
                rf.Fire("2.1", 3, 9);
                // Team 3 is printed as Green.
                Assert.True(printed("Shot: target channel: 1, target number: 2, id: 513, team Green, player 9"));
                // Enter stops the polling, after which the tool prints Stopped.
                tool.StandardInput.WriteLine();
                tool.StandardInput.Close();
                Assert.True(printed("Stopped"));
                // The tool exits with its poller still running; under Mono that can take seconds.
                if (!tool.WaitForExit(10000)) tool.Kill();
            }
        }
    }
}
