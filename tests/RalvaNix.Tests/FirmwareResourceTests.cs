using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using RalvaNix.Core;
using Xunit;

namespace RalvaNix.Tests
{
    /// <summary>
    /// The base firmware bundled with the UI (RalvaNix.UI/Resources), found from this source file
    /// </summary>
    [Collection("RfBase")]
    public class FirmwareResourceTests
    {
        /// <summary>
        /// The loaded base holds its port, which the stand-in's library, like Windows, opens only once;
        /// the update goes through its core, and the base answers again afterwards
        /// </summary>
        [Fact]
        public void BundledFirmwareFlashesALoadedBaseTwice()
        {
            var firmware = Path.Combine(RepoFolder(), "RalvaNix.UI", "Resources", "RFBase_firmware_2.hex");
            var configuration = new List<RadioBaseConfiguration> { new RadioBaseConfiguration(40, 1, new List<RadioTargetConfiguration>()) };
            using (new RfBase(40, "3.1"))
            {
                var loaded = new ShootingRangeEngine().LoadDevicesFromConfigurationAndCheckConnection(configuration).Single();
                using (var core = loaded.Core)
                {
                    Assert.True(loaded.IsOnline);
                    for (var i = 0; i < 2; i++)
                    {
                        var result = ShootingRangeEngine.UpdateFirmware(40, firmware);
                        Assert.True(result.Ok, result.Message);
                    }
                    Assert.Equal(3, core.SearchForTargets(1).Single().TargetDeviceId.TargetNumber);
                }
                Assert.True(ShootingRangeEngine.UpdateFirmware(40, firmware).Ok);
            }
        }

        static string RepoFolder([CallerFilePath] string path = null) =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));
    }
}
