using System.IO;
using System.Runtime.CompilerServices;
using RalvaNix.Core;
using Xunit;

namespace RalvaNix.Tests
{
    /// <summary>
    /// The base firmware bundled with the UI (002_RalvaNixUI/Resources), found from this source file
    /// </summary>
    public class FirmwareResourceTests
    {
        [Fact]
        public void BundledFirmwareLoadsAndHoldsTheManufacturingString()
        {
            var firmware = new RadioFrequencyDeviceFirmware();

            Assert.True(firmware.Load(Path.Combine(RepoFolder(), "002_RalvaNixUI", "Resources", "RFBase_firmware_2.hex")).Ok);
            Assert.True(firmware.Size >= RadioFrequencyDeviceFirmware.ID_STRING_BASE + 32);
        }

        static string RepoFolder([CallerFilePath] string path = null) =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));
    }
}
