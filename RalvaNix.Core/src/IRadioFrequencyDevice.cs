/*
 * Byte-level serial channel to a base controller: open, shut down, raw reads and writes, buffer
 * flush, boot entry, info read and firmware flashing.
 */
using System.IO.Ports;

namespace RalvaNix.Core
{
    /// <summary>
    /// Последовательный канал связи с базовым контроллером
    /// </summary>
    internal interface IRadioFrequencyDevice
    {
        SerialPort ComPort { get; }

        int PortNumber { get; }

        string PortName { get; }

        /// <summary>
        /// ShootingRangeEngine treats false as the port not being ready.
        /// </summary>
        bool Init();

        void Shutdown();

        void Run();

        bool EnterBoot();

        byte PortRead();

        byte[] PortRead(int byteCount);

        void PortWrite(int b);

        void PortWrite(byte[] bytes);

        void FlushBuffers();

        bool ReadInfo();

        RadioFrequencyUpdateFirmwareResponse UpdateFirmware(string firmwareSource);
    }
}
