/*
 * Drives a radio-frequency device over a serial port, moving it between a shutdown state, a
 * 250000-baud run mode and a 38400-baud even-parity boot mode by changing line settings and
 * toggling the RTS and DTR lines. Init must succeed first, because it opens the port and creates
 * the ICSP chip helper that boot mode, info reads and flashing all use. UpdateFirmware chains the
 * steps: enter boot mode, load the image, read the chip's stored info, stamp a manufacturing
 * string into the image, erase the flash, then write and verify it block by block. The mode and
 * the last read info are kept in fields shared between these calls.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace RalvaNix.Core
{
    internal class RadioFrequencyDevice : IRadioFrequencyDevice, IDisposable
    {
        private readonly SerialPort _comPort;
        private DeviceModeEnum _devMode;
        private DeviceInfo _devInfo;

        public SerialPort ComPort => _comPort;

        public RadioFrequencyDevice(int portNumber)
        {
            PortNumber = portNumber;
            // The port starts at 9600 baud, 8 data bits, no parity and one stop bit; Run and
            // EnterBoot reconfigure it later.
            _comPort = new SerialPort(PortName, 9600, Parity.None, 8, StopBits.One);
        }

        public ICSP Chip { get; private set; }

        public int PortNumber { get; private set; }

        public string PortName => string.Format("COM{0}", PortNumber);

        /// <summary>
        /// Number of received bytes waiting in the port's input buffer.
        /// </summary>
        public int RxByteCount => _comPort.BytesToRead;

        // Returns: true if device communication success, false if communication error
        public bool Init()
        {
            // Any exception, such as a missing or busy port, is swallowed and reported as false,
            // and Chip is then not created.
            try
            {
                _comPort.ReadTimeout = 100;
                _comPort.Open();
                Shutdown();
                _comPort.ReadTimeout = 100;
                Chip = new ICSP(this);
                return true;
            }
            catch (Exception)
            {
                
            }
            return false;
        }

        public void Shutdown()
        {
            // RTS is raised and held for 20 ms before the buffers are cleared, so later reads see
            // only replies that arrive after this point.
            _comPort.RtsEnable = true;
            Thread.Sleep(20);
            _devMode = DeviceModeEnum.Shutdown;
            _comPort.DiscardInBuffer();
            _comPort.DiscardOutBuffer();
        }

        public void Run()
        {
            // Starting from shutdown gives the line changes a known starting point: the port
            // becomes 250000 baud 8N1, DTR goes high, and RTS is released 20 ms later.
            Shutdown();
            _comPort.BaudRate = 250000;
            _comPort.DataBits = 8;
            _comPort.Parity = Parity.None;
            _comPort.StopBits = StopBits.One;
            _comPort.DiscardInBuffer();
            _comPort.DiscardOutBuffer();
            _comPort.DtrEnable = true;
            Thread.Sleep(20);
            _comPort.RtsEnable = false;
            _devMode = DeviceModeEnum.Active;
        }

        public bool EnterBoot()
        {
            // Boot mode needs 38400 baud with even parity, with DTR low and RTS released 20 ms
            // later, before the handshake.
            Shutdown();
            _comPort.BaudRate = 38400;
            _comPort.DataBits = 8;
            _comPort.Parity = Parity.Even;
            _comPort.StopBits = StopBits.One;
            _comPort.DiscardInBuffer();
            _comPort.DiscardOutBuffer();
            _comPort.DtrEnable = false;
            Thread.Sleep(20);
            _comPort.RtsEnable = false;
            // Handshake: one 0x7F byte is sent and exactly 0x79 must come back; with no reply
            // ReadByte throws TimeoutException after the 100 ms read timeout, which UpdateFirmware
            // catches.
            _comPort.Write(new byte[1] { 0x7F }, 0, 1);
            if (_comPort.ReadByte() != 0x79)
            {
                Shutdown();
                return false;
            }
            // The chip IDs are checked next; on any failure the device goes back to shutdown and
            // false is returned.
            if (!Chip.CheckIDs())
            {
                Shutdown();
                return false;
            }
            _devMode = DeviceModeEnum.Boot;
            return true;
        }

        public byte PortRead()
        {
            // Blocks until a byte arrives; after the read timeout SerialPort throws
            // TimeoutException.
            return (byte)_comPort.ReadByte();
        }

        public byte[] PortRead(int byteCount)
        {
            // Reads exactly byteCount bytes one at a time; a timeout on any byte throws and the
            // partial buffer is lost.
            var buffer = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                buffer[i] = (byte)_comPort.ReadByte();
            }
            return buffer;
        }

        public void PortWrite(int b)
        {
            // Only the low 8 bits of b are sent.
            _comPort.Write(new[] { (byte)b }, 0, 1);
        }

        public void PortWrite(byte[] bytes)
        {
            _comPort.Write(bytes, 0, bytes.Length);
        }

        public void FlushBuffers()
        {
            _comPort.DiscardInBuffer();
            _comPort.DiscardOutBuffer();
        }

        // Returns: true if device communication success, false if communication error
        public bool ReadInfo()
        {
            // Reads the chip serial and the 36 bytes starting at the timestamp, covering the
            // 4-byte timestamp and the 32-byte manufacturing string after it. A null result means
            // a read error; an empty result is taken as active readout protection and still counts
            // as success.
            _devInfo = new DeviceInfo() { ReadSuccessful = false };
            var buffer = Chip.ReadSerial();
            var info = Chip.ReadMemory(ICSP.FLASH_BASE + RadioFrequencyDeviceFirmware.TIMESTAMP_BASE, 36);
            if (info == null) return false;
            if (info.Length == 0)
            {
                _devInfo.RdpActive = true;
                return true;
            }
            _devInfo.RdpActive = false;
            if (info.Length != 36) return false;
            _devInfo.SerialNo = buffer;
            // The AND of the four timestamp bytes equals 0xFF only when all four are 0xFF; that
            // marks the chip as empty and ends the parse.
            _devInfo.ChipEmpty = (info[0] & info[1] & info[2] & info[3]) == 0xFF;
            if (_devInfo.ChipEmpty) return true;
            // info[5] and info[6] are bytes 1 and 2 of the manufacturing string, the version
            // characters the firmware class reads at ID_STRING_BASE+1 and +2.
            _devInfo.ProtocolVersion = RadioFrequencyDeviceFirmware.DecodeVersion(info[5]);
            _devInfo.BoardVersion = RadioFrequencyDeviceFirmware.DecodeVersion(info[6]);
            _devInfo.FirmwareBuildTime = RadioFrequencyDeviceFirmware.DecodeFWTime(info);
            _devInfo.ManufactureDateCode = new byte[4];
            // Bytes 31 to 34 are the date code at string offset 27, in ASCII digits, week then
            // two-digit year, so "0530" gives week 5 and year 2030. A non-digit makes int.Parse
            // throw, and UpdateFirmware turns that into a Failed result.
            Buffer.BlockCopy(info, 31, _devInfo.ManufactureDateCode, 0, 4);
            _devInfo.ManufactureWeek = int.Parse(Encoding.ASCII.GetString(info, 31, 2));
            _devInfo.ManufactureYear = int.Parse(Encoding.ASCII.GetString(info, 33, 2)) + 2000;
            _devInfo.ReadSuccessful = true;
            return true;
        }

        public RadioFrequencyUpdateFirmwareResponse UpdateFirmware(string firmwareSource)
        {
            try
            {
                // Exceptions from any step, including a handshake timeout, reach the catch below
                // and become a Failed result carrying the exception text.
                if (!EnterBoot())
                    return new RadioFrequencyUpdateFirmwareResponse(OperationResultEnum.Failed, "Controller not ready");

                var fw = new RadioFrequencyDeviceFirmware();
                if (!fw.Load(firmwareSource).Ok)
                    return new RadioFrequencyUpdateFirmwareResponse(OperationResultEnum.Failed, "Can't load firmware from file");

                if (!ReadInfo())
                    return new RadioFrequencyUpdateFirmwareResponse(OperationResultEnum.Retry, "Chip read error");

                // With protection active only an unlock is attempted and Retry is returned; the
                // caller must run the update again to flash.
                if (_devInfo.RdpActive)
                {
                    Chip.UnprotectMemory();
                    return new RadioFrequencyUpdateFirmwareResponse(OperationResultEnum.Retry, "RDP is active. Try to unlock...");
                }

                // An empty chip gets a date code for the current UTC week, while a programmed chip
                // keeps its stored date code, so reflashing preserves the manufacture date.
                if (_devInfo.ChipEmpty)
                {
                    fw.UpdateMfgString(_devInfo.SerialNo, DateTime.UtcNow);
                }
                else
                {
                    fw.UpdateMfgString(_devInfo.SerialNo, _devInfo.ManufactureDateCode);
                }

                if (!Chip.EraseFlash())
                    return new RadioFrequencyUpdateFirmwareResponse(OperationResultEnum.Failed, "Chip erase failed");

                fw.CountUsedBlocks();
                // Blocks are 0x100 bytes and block i goes to FLASH_BASE + i*0x100; blocks that are
                // all 0xFF are neither written nor verified. Each written block is read back and
                // compared before the next one starts, and the first failure aborts the update.
                for (int i = 0; i < fw.BinaryData.Length / 0x100; i++)
                {
                    var block = i * 0x100;
                    if (!fw.IsBlockEmpty(block, 0x100))
                    {
                        if (!Chip.WriteMemory(ICSP.FLASH_BASE + block, fw.BinaryData, block, 0x100))
                            return new RadioFrequencyUpdateFirmwareResponse(OperationResultEnum.Failed, "Chip -> WriteMemory failed");
                        if (!Chip.VerifyMemory(ICSP.FLASH_BASE + block, fw.BinaryData, block, 0x100))
                            return new RadioFrequencyUpdateFirmwareResponse(OperationResultEnum.Failed, "Chip -> VerifyMemory failed");
                    }
                }

                Shutdown();
                return new RadioFrequencyUpdateFirmwareResponse(OperationResultEnum.OK, "Success");
            }
            catch (Exception ex)
            {
                return new RadioFrequencyUpdateFirmwareResponse(OperationResultEnum.Failed, ex.ToString());
            }
        }

        public void Dispose()
        {
            try
            {
                // Exceptions during disposal are swallowed, so Dispose never throws.
                _comPort?.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
