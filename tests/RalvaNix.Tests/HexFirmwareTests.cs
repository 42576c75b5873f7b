/*
 * Tests the Intel HEX loader and the firmware image handling, each on files written into a
 * per-test temporary folder that Dispose deletes. Record builds one HEX line with its checksum,
 * and WriteImage wraps an image in an extended-address record for 0x0800, 255-byte data records
 * and an end record; RfBaseTests also uses these two to make its firmware files. The tests cover
 * which records HexFile.Load accepts, skips and refuses, what RadioFrequencyDeviceFirmware.Load
 * stamps into and reads from the image, how UpdateMfgString rewrites the 32-byte identity, and the
 * version and time encodings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RalvaNix.Core;
using Xunit;

namespace RalvaNix.Tests
{
    /// <summary>
    /// Intel HEX loading and the firmware image patching, on small files the tests write
    /// </summary>
    public class HexFirmwareTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh, uniquely named
        /// folder, created by the constructor and removed with all its files by Dispose.
        /// </summary>
        readonly string _directory = Path.Combine(Path.GetTempPath(), "ralvanix-hex-" + Guid.NewGuid().ToString("N"));

        public HexFirmwareTests() => Directory.CreateDirectory(_directory);

        public void Dispose() => Directory.Delete(_directory, true);

        /// <summary>
        /// One Intel HEX record with its checksum
        /// </summary>
        internal static string Record(int type, int address, params byte[] data)
        {
            // Header bytes are the data length, the address high byte then low byte, and the
            // record type; the casts keep only the low 8 bits, so data must stay at 255 bytes or
            // fewer and the address within 16 bits.
            var bytes = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type }.Concat(data).ToList();
            // The checksum is the two's complement of the byte sum, e.g. Record(4, 0, 0x08, 0x00):
            // 02+00+00+04+08+00 = 0x0E, so 0xF2, giving ":020000040800F2".
            bytes.Add((byte)(-bytes.Sum(b => b) & 0xFF));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// A file holding the image at flash base, in records of up to 255 bytes
        /// </summary>
        internal static string WriteImage(string path, byte[] image)
        {
            var lines = new StringBuilder();
            // Extended linear address record: it sets the upper 16 address bits to 0x0800 for the
            // data records that follow.
            lines.AppendLine(Record(4, 0, 0x08, 0x00));
            for (var offset = 0; offset < image.Length; offset += 255)
            {
                // Data records of at most 255 bytes each, placed at their offset; the last carries
                // what is left, e.g. a 600-byte image gives 255, 255 and 90.
                lines.AppendLine(Record(0, offset, image.Skip(offset).Take(255).ToArray()));
            }
            // End-of-file record, with no data.
            lines.AppendLine(Record(1, 0));
            File.WriteAllText(path, lines.ToString());
            return path;
        }

        string Write(params string[] lines)
        {
            var path = Path.Combine(_directory, Guid.NewGuid().ToString("N") + ".hex");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void RecordsFillTheBufferFromFlashBaseAndPadToTheGranularity()
        {
            // Besides the 4 data bytes at addresses 0 to 3, the file holds a line that is not a
            // record, a type 5 start-address record, and a data record after the end record; the
            // assertions need the first two skipped and the last ignored.
            var path = Write(Record(4, 0, 0x08, 0x00), Record(0, 0, 1, 2, 3), "junk", Record(5, 0, 8, 0, 0, 0),
                Record(0, 3, 4), Record(1, 0), Record(0, 4, 9));
            // With 16 as the second argument, the 4 data bytes come back padded with 0xFF to 16.
            var data = HexFile.Load(path, 16);
            Assert.Equal(16, data.Length);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, data.Take(4));
            Assert.All(data.Skip(4), b => Assert.Equal(0xFF, b));
        }

        /// <summary>
        /// In the first case the checksum is off by one: 0x0E + 0xF3 leaves 0x01 in the low byte of
        /// the sum instead of 0.
        /// </summary>
        [Theory]
        [InlineData(":020000040800F3\n:0300000001020301")]
        [InlineData(":020000040800F2\n:03000100010203F6")]
        [InlineData(":020000040800F2\n:0300000001020GF6")]
        [InlineData(":020000040800F2\n:00000002FE")]
        [InlineData(":020000040800F2\n:01000001AA54")]
        public void BrokenFileIsRefused(string text)
        {
            // Bad checksum, a gap in the addresses, a non-hex digit, an unknown record type and
            // an end record with data
            var path = Write(text.Split('\n'));
            Assert.Null(HexFile.Load(path, 16));
            // The same files make the firmware loader report failure through its result rather
            // than throw.
            Assert.False(new RadioFrequencyDeviceFirmware().Load(path).Ok);
        }

        [Fact]
        public void LoadStampsTheFileTimeAndUpdateMfgStringPatchesTheIdentity()
        {
            // A blank 0xFF image that reaches just past the 32-byte identity, with the version
            // characters '1' and 'C' at offsets 1 and 2 of it.
            var image = Enumerable.Repeat((byte)0xFF, RadioFrequencyDeviceFirmware.ID_STRING_BASE + 32).ToArray();
            image[RadioFrequencyDeviceFirmware.ID_STRING_BASE + 1] = (byte)'1';
            image[RadioFrequencyDeviceFirmware.ID_STRING_BASE + 2] = (byte)'C';
            var path = WriteImage(Path.Combine(_directory, "fw.hex"), image);
            var written = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            // Load is expected to write this file time into the image, so it is pinned to a known
            // UTC value.
            File.SetLastWriteTimeUtc(path, written);

            var firmware = new RadioFrequencyDeviceFirmware();
            var result = firmware.Load(path);

            Assert.True(result.Ok, result.Message);
            // Size is 0xFD00 whatever the file's length, so the loader sizes the image, not the
            // data.
            Assert.Equal(0xFD00, firmware.Size);
            Assert.Equal(written, RadioFrequencyDeviceFirmware.DecodeFWTime(firmware.BinaryData.Skip(RadioFrequencyDeviceFirmware.TIMESTAMP_BASE).ToArray()));
            // '1' reads as protocol 1 and 'C' as hardware revision 12, on the same scale that
            // EncodeVersion is tested on below.
            Assert.Equal(1, firmware.ProtocolVersion);
            Assert.Equal(12, firmware.HWRevision);

            var serial = Enumerable.Range(0xA0, 12).Select(i => (byte)i).ToArray();
            // The date code follows TodayDateCode in RfBaseTests: this date is day 45 of its year,
            // 45 / 7 = 6 gives "06", then the year's last two digits "23", so "0623" at offsets 27
            // to 30.
            firmware.UpdateMfgString(serial, new DateTime(2023, 2, 14));
            var id = firmware.BinaryData.Skip(RadioFrequencyDeviceFirmware.ID_STRING_BASE).Take(32).ToArray();
            // The identity keeps its 0xBE marker and both version characters, takes the serial
            // from offset 3, and must sum to a multiple of 128 over all 32 bytes.
            Assert.Equal(0xBE, id[0]);
            Assert.Equal("1C", Encoding.ASCII.GetString(id, 1, 2));
            Assert.Equal(serial, RadioFrequencyDeviceFirmware.DecodeChipSerial(id, 3));
            Assert.Equal("0623", Encoding.ASCII.GetString(id, 27, 4));
            Assert.Equal(0, id.Sum(b => b) & 0x7F);
        }

        [Fact]
        public void MissingFileFailsWithItsName()
        {
            var result = new RadioFrequencyDeviceFirmware().Load(Path.Combine(_directory, "none.hex"));
            Assert.False(result.Ok);
            // The failure message must name the missing file.
            Assert.Contains("none.hex", result.Message);
        }

        [Fact]
        public void VersionAndTimeEncodingsRoundTrip()
        {
            // Versions are single characters, digits then capital letters, so 12 is 'C' and 35 is
            // the highest; 36 and the lowercase 'c' throw ArgumentException.
            Assert.Equal('C', RadioFrequencyDeviceFirmware.EncodeVersion(12));
            Assert.Equal(35, RadioFrequencyDeviceFirmware.DecodeVersion(RadioFrequencyDeviceFirmware.EncodeVersion(35)));
            Assert.Throws<ArgumentException>(() => RadioFrequencyDeviceFirmware.EncodeVersion(36));
            Assert.Throws<ArgumentException>(() => RadioFrequencyDeviceFirmware.DecodeVersion('c'));
            // A fixed date must encode to exactly these four bytes.
            Assert.Equal(new byte[] { 0x80, 0x51, 0x01, 0x00 }, RadioFrequencyDeviceFirmware.EncodeFWTime(new DateTime(2000, 1, 2)));
        }
    }
}
