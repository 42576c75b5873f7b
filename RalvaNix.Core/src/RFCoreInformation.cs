/*
 * Immutable description of a radio-frequency core found on a serial port: its protocol and
 * hardware versions, serial number, production date and the port number from which the COM port
 * name is built.
 */
using System;

namespace RalvaNix.Core
{
    public class RFCoreInformation
    {
        /// <summary>
        /// Only the port is known here, so the versions stay 0, the serial null and the date
        /// DateTime.MinValue.
        /// </summary>
        public RFCoreInformation(int portNumber)
        {
            PortNumber = portNumber;
        }

        public RFCoreInformation(int protocolVersion, int hardwareVersion, string serialNumber, DateTime producedDateTime, int portNumber)
        {
            ProtocolVersion = protocolVersion;
            HardwareVersion = hardwareVersion;
            SerialNumber = serialNumber;
            ProducedDateTime = producedDateTime;
            PortNumber = portNumber;
        }

        public int ProtocolVersion { get; }

        public int HardwareVersion { get; }

        public string SerialNumber { get; }

        public DateTime ProducedDateTime { get; }

        /// <summary>
        /// Port 3, for example, gives "COM3".
        /// </summary>
        public string PortName => string.Format("COM{0}", PortNumber);

        public int PortNumber { get; }

        public override string ToString()
        {
            return string.Format(
                "Port: {0}, protocol: {1}, hardware: {2}, serial: {3}, produced: {4}",
                PortName,
                ProtocolVersion,
                HardwareVersion,
                SerialNumber,
                ProducedDateTime.ToString("yyyy.MM.dd"));
        }
    }
}
