using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace RalvaNix.Core
{
    /// <summary>
    /// Creates the radio bases: finds them on the serial ports or rebuilds them from the saved
    /// configuration, and flashes their firmware.
    /// </summary>
    public class ShootingRangeEngine
    {
        /// <summary>
        /// The cores handed out, with their devices: a firmware update goes through the one that
        /// holds the port, as a serial port can be opened only once
        /// </summary>
        static readonly List<(RadioFrequencyDevice Device, RadioFrequencyCore Core)> _cores = new List<(RadioFrequencyDevice, RadioFrequencyCore)>();

        /// <summary>
        /// The core of the base on a port, connected when it answers. It is kept, and those whose
        /// port was closed (a disposed core) are let go.
        /// </summary>
        static RadioFrequencyCore Open(int portNumber, out bool isOnline)
        {
            var device = new RadioFrequencyDevice(portNumber);
            var core = new RadioFrequencyCore(device);
            isOnline = device.Init() && core.Connect().Connected;
            lock (_cores)
            {
                _cores.RemoveAll(c => !c.Device.ComPort.IsOpen);
                _cores.Add((device, core));
            }
            return core;
        }

        /// <summary>
        /// Cores that answer on any port, or on the one port asked for
        /// </summary>
        public List<IRadioFrequencyCore> SearchForRadioFrequencyDevices(int? portNumber = null)
        {
            var ports = portNumber.HasValue ? new List<int> { portNumber.Value } : GetRenvilixPorts().Select(p => p.Number).ToList();
            var cores = new List<IRadioFrequencyCore>();
            foreach (var port in ports)
            {
                var core = Open(port, out var isOnline);
                if (isOnline)
                {
                    cores.Add(core);
                }
                else
                {
                    core.Dispose();
                }
            }
            return cores;
        }

        /// <summary>
        /// Every saved base with its channel and saved targets; one that does not answer stays,
        /// offline
        /// </summary>
        public List<RadioBaseConnection> LoadDevicesFromConfigurationAndCheckConnection(List<RadioBaseConfiguration> configuration)
        {
            var result = new List<RadioBaseConnection>();
            foreach (var baseConfiguration in configuration)
            {
                var core = Open(baseConfiguration.ComPortNumber, out var isOnline);
                var targets = (baseConfiguration.Targets ?? new List<RadioTargetConfiguration>())
                    .Select(t => core.CreateTarget(new TargetDeviceId(t.ChannelNumber, t.TargetNumber)))
                    .ToList();
                result.Add(new RadioBaseConnection(core, baseConfiguration.ChannelNumber, isOnline, targets));
            }
            return result;
        }

        /// <summary>
        /// Serial ports named COM&lt;n&gt;
        /// </summary>
        public static List<SerialPortDetails> GetRenvilixPorts()
        {
            return SerialPort.GetPortNames()
                .Where(n => n.StartsWith("COM") && n.Substring(3).ToInt(0) > 0)
                .Select(n => new SerialPortDetails(n.Substring(3).ToInt(0)))
                .OrderBy(p => p.Number)
                .ToList();
        }

        /// <summary>
        /// Flashes through the live core that holds the port, and connects it again afterwards, as
        /// the flash leaves the base in shutdown; else opens the port for the update alone
        /// </summary>
        public static IResult UpdateFirmware(int portNumber, string firmwareFilePath)
        {
            RadioFrequencyCore held;
            lock (_cores)
            {
                held = _cores.LastOrDefault(c => c.Device.PortNumber == portNumber && c.Device.ComPort.IsOpen).Core;
            }
            if (held != null)
            {
                var result = held.UpdateFirmware(firmwareFilePath);
                held.Connect();
                return result;
            }
            using (var device = new RadioFrequencyDevice(portNumber))
            {
                if (!device.Init())
                {
                    return Result.GenerateFail("Serial port not ready");
                }
                return new RadioFrequencyCore(device).UpdateFirmware(firmwareFilePath);
            }
        }
    }

    /// <summary>
    /// A saved base as loaded: its core, channel, targets and whether it answered
    /// </summary>
    public class RadioBaseConnection
    {
        public RadioBaseConnection(IRadioFrequencyCore core, int channelNumber, bool isOnline, List<IRadioFrequencyTarget> targets)
        {
            Core = core;
            ChannelNumber = channelNumber;
            IsOnline = isOnline;
            Targets = targets;
        }

        public IRadioFrequencyCore Core { get; }

        public int ChannelNumber { get; }

        public bool IsOnline { get; }

        public List<IRadioFrequencyTarget> Targets { get; }
    }

    /// <summary>
    /// Последовательный порт
    /// </summary>
    public class SerialPortDetails
    {
        public SerialPortDetails(int number)
        {
            Number = number;
        }

        public int Number { get; }

        public string Name => $"COM{Number}";

        public override string ToString() => Name;
    }
}
