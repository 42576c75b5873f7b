/*
 * Holds a firmware image loaded from a hex file as a flat byte array and edits two fixed regions
 * in it before flashing: a 4-byte build timestamp at 0xFC00 and a 32-byte manufacturing string at
 * 0xFC04. That string carries version characters, the chip serial, a date code and a checksum.
 * Static helpers convert between these on-chip encodings and .NET values, and RadioFrequencyDevice
 * uses them both to build the image and to parse the same bytes read back from a chip. Block
 * helpers let the writer skip 256-byte blocks that are all 0xFF.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace RalvaNix.Core
{
    internal class RadioFrequencyDeviceFirmware
    {
        /// <summary>
        /// Offsets within the image; on the chip they are added to FLASH_BASE.
        /// </summary>
        public const int TIMESTAMP_BASE = 0xFC00;
		public const int ID_STRING_BASE = 0xFC04;

        public string SourceFile { get; private set; }

        public byte[] BinaryData { get; private set; }

        public DateTime BuildTime { get; private set; }

        public int Size => BinaryData.Length;

        public int ProtocolVersion
        {
            get
            {
                if (BinaryData == null || BinaryData.Length == 0) return -1;
                // One character at string offset 1; -1 means no image is loaded.
                return DecodeVersion(BinaryData[ID_STRING_BASE + 1]);
            }

            set { BinaryData[ID_STRING_BASE + 1] = (byte) EncodeVersion(value); }
        }

        public int HWRevision
        {
            get
            {
                if (BinaryData == null || BinaryData.Length == 0) return -1;
                return DecodeVersion(BinaryData[ID_STRING_BASE + 2]);
            }

            set { BinaryData[ID_STRING_BASE + 2] = (byte) EncodeVersion(value); }
        }

        /// <summary>
        /// Maps '0'-'9' to 0-9 and 'A'-'Z' to 10-35, so 'C' gives 12; any other value throws
        /// ArgumentException.
        /// </summary>
        public static int DecodeVersion(int version)
        {
            if ((version >= '0') && (version <= '9')) return version - '0';
            if ((version >= 'A') && (version <= 'Z')) return version - 'A' + 10;
            throw new ArgumentException();
        }

        /// <summary>
        /// Inverse of DecodeVersion for 0 to 35: 12 gives 'C' and 7 gives '7'.
        /// </summary>
        public static int EncodeVersion(int version)
        {
            if (version < 0 || version >= 36) throw new ArgumentException();
            if (version >= 10) return version - 10 + 'A';
            return version + '0';
        }

        public static byte[] EncodeFWTime(DateTime datetime)
        {
            // Stores seconds since 2000-01-01 as a little-endian 32-bit value; 300 seconds after
            // that instant gives bytes 2C 01 00 00.
            var ts = datetime - new DateTime(2000, 1, 1);
            var sec = (uint) ts.TotalSeconds;
            var temp = new byte[4];
            temp[0] = (byte) ((sec >> 0) & 0xFF);
            temp[1] = (byte) ((sec >> 8) & 0xFF);
            temp[2] = (byte) ((sec >> 16) & 0xFF);
            temp[3] = (byte) ((sec >> 24) & 0xFF);
            return temp;
        }

        public static DateTime DecodeFWTime(byte[] buffer)
        {
            // Reads buffer[0..3] little-endian and returns a UTC time, so 2C 01 00 00 gives
            // 00:05:00 on 2000-01-01.
            var sec = (uint) (buffer[0] + buffer[1]*256 + buffer[2]*256*256 + buffer[3]*256*256*256);
            return new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromSeconds(sec);
        }

        public static byte[] EncodeChipSerial(byte[] serialNumber)
        {
            // Requires exactly 12 bytes and returns 24 ASCII characters, two uppercase hex digits
            // per byte, so 0x1A becomes "1A".
            if (serialNumber == null || serialNumber.Length != 12) throw new ArgumentException();
            var sb = new StringBuilder(32);
            for (int i = 0; i < 12; i++)
            {
                sb.AppendFormat("{0:X2}", serialNumber[i]);
            }
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        public static byte[] DecodeChipSerial(byte[] buffer, int offset)
        {
            // Reverses EncodeChipSerial by parsing 24 hex characters at offset back into 12 bytes.
            var temp = Encoding.ASCII.GetString(buffer, offset, 24);
            var sn = new byte[12];
            for (int i = 0; i < 12; i++)
            {
                sn[i] = byte.Parse(temp.Substring(i*2, 2), NumberStyles.AllowHexSpecifier);
            }
            return sn;
        }

        public static string DateToString(DateTime datetime)
        {
            // Zero-padded hours and minutes, then day, month and four-digit year.
            return string.Format("{0:D2}:{1:D2} {2:D2}.{3:D2}.{4:D4}",
                datetime.Hour,
                datetime.Minute,
                datetime.Day,
                datetime.Month,
                datetime.Year
            );
        }

        public void ReplaceMfgString(byte[] buffer)
        {
            // The string must be exactly 32 bytes; it overwrites the image at ID_STRING_BASE.
            if(buffer == null || buffer.Length != 32) throw new ArgumentException();
            Buffer.BlockCopy(buffer, 0, BinaryData, ID_STRING_BASE, 32);
        }

        public void UpdateMfgString(byte[] chipSN, byte[] mfgDate)
        {
            // Layout: byte 0 is 0xBE, bytes 1-2 keep the image's version characters, bytes 3-26
            // hold the hex serial, bytes 27-30 the first four date-code bytes and byte 31 a
            // checksum.
            var buffer = new byte[32];
            buffer[0] = 0xBE;
            buffer[1] = BinaryData[ID_STRING_BASE + 1];
            buffer[2] = BinaryData[ID_STRING_BASE + 2];
            Buffer.BlockCopy(EncodeChipSerial(chipSN), 0, buffer, 3, 24);
            Buffer.BlockCopy(mfgDate, 0, buffer, 27, 4);
            int crc = 0;
            // Checksum: the sum of bytes 0-30 with its low byte inverted, plus one, kept to 7
            // bits; a sum of 0x1234 gives 0x12CB, then 0x12CC, then 0x4C.
            for (int i = 0; i < 31; i++) crc += buffer[i];
            crc = ((crc ^ 0xFF) + 1) & 0x7F;
            buffer[31] = (byte) crc;
            ReplaceMfgString(buffer);
        }

        public void UpdateMfgString(byte[] chipSN, DateTime mfgDate)
        {
            // The date code is the week (DayOfYear / 7) and the year minus 2000, each as two ASCII
            // digits, so day 45 of 2031 gives "0631".
            var buffer = Encoding.ASCII.GetBytes(string.Format("{0:D2}{1:D2}", mfgDate.DayOfYear / 7, mfgDate.Year - 2000));
            UpdateMfgString(chipSN, buffer);
        }

        public IResult Load(string sourceFileName)
        {
            var timestamp = new DateTime();
            if (!File.Exists(sourceFileName))
            {
                return Result.GenerateFail("File '" + sourceFileName + "' not found");
            }
            try
            {
                // Exceptions from loading or from reading the file time are swallowed; a null
                // BinaryData afterwards is reported as an invalid file.
                BinaryData = HexFile.Load(sourceFileName, 0x100);
                timestamp = File.GetLastWriteTimeUtc(sourceFileName);
            }
            catch (Exception)
            {
            }
            if (BinaryData == null) return Result.GenerateFail("Invalid firmware file");
            SourceFile = sourceFileName;
            BuildTime = timestamp;
            // The timestamp written into the image is the file's last write time in UTC, not the
            // current time.
            Buffer.BlockCopy(EncodeFWTime(timestamp), 0, BinaryData, TIMESTAMP_BASE, 4);
            return Result.GenerateSuccess(string.Format("File '{0}' / Code size: {1}", Path.GetFileName(sourceFileName),
                BinaryData.Length));
        }

        /// <summary>
        /// Returns true when every byte in the range is 0xFF, and also for a size of 0.
        /// </summary>
        public bool IsBlockEmpty(int offset, int size)
        {
            while (size-- != 0)
            {
                if (BinaryData[offset++] != 0xFF) return false;
            }
            return true;
        }

        public int CountUsedBlocks()
        {
            int count = 0;
            // Only whole 0x100-byte blocks are counted.
            for (int i = 0; i < (BinaryData.Length/0x100); i++)
            {
                if (!IsBlockEmpty(i*0x100, 0x100)) count++;
            }
            return count;
        }
    }
}
