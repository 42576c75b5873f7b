/*
 * Drives one radio core over its device's serial port: it packs targets into 32-byte group
 * requests, reads 32-byte block replies and lets each target handle its own slot. Run validates
 * the list and starts a background worker. After a first round with up to 40 retries and shots
 * ignored, the worker polls every group until Stop sets the state to Stopping; a failed round
 * waits three seconds, reinitialises the device and reconnects. Connect reads the core's identity
 * into Information. UpdateTargetsInfo and SearchForTargets run single rounds on the caller's
 * thread, and do so only while the core is stopped.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalvaNix.Core
{
    class RadioFrequencyCore : IRadioFrequencyCore, IDisposable
    {
        /// <summary>
        /// One per core. Each group exchange restarts it, and HandleResponse gets the time since
        /// that exchange began.
        /// </summary>
        readonly Stopwatch exchangeStopwatch = new Stopwatch();
        /// <summary>
        /// Replaced on every Connect; after any failure it holds only the port number.
        /// </summary>
        public RFCoreInformation Information { get; private set; }

        /// <summary>
        /// Bit 7 marks the first byte of each packet, so the other bytes of a block must keep it
        /// clear or the read ends. Bit 6, together with bit 7, marks a one-byte reply whose low six
        /// bits are a code.
        /// </summary>
        const int FLAG_START = 0x80;
        const int FLAG_SIMPLE = 0x40;

        readonly RadioFrequencyDevice _device;
        List<IRadioFrequencyTarget> _targets;
        /// <summary>
        /// Started by Run, Stopping after Stop, and Stopped again when the worker leaves its loop,
        /// or at once if no valid group exists.
        /// </summary>
        RadioFrequencyCoreState _state;

        public RadioFrequencyCore(RadioFrequencyDevice device)
        {
            _device = device;
            Information = new RFCoreInformation(device.PortNumber);
        }

        public IResult Run(List<IRadioFrequencyTarget> targets)
        {
            if (_state != RadioFrequencyCoreState.Stopped)
            {
                return Result.GenerateFail("Already started");
            }
            // An empty list also fails here, with the same message.
            if (targets.Count == 0 || targets.Select(t => t.ChannelNumber).Distinct().Count() > 1)
            {
                return Result.GenerateFail("The number of channels is more than one");
            }
            if (!_device.ComPort.IsOpen)
            {
                return Result.GenerateFail($"Com port #{_device.ComPort.PortName} is closed");
            }
            _state = RadioFrequencyCoreState.Started;
            _targets = targets;
            // Run returns once the worker is queued, and the worker builds its groups from this
            // same list afterwards.
            Task.Run(() => RunWorker());
            return Result.GenerateSuccess();
        }

        void RunWorker()
        {
            // Only valid groups holding at least one non-empty target come back; targets numbered
            // outside 1–50 are dropped.
            var groups = RadioFrequencyTargetGroup.CreateGroupsFromTargets(_targets);
            if (groups == null || groups.Count == 0)
            {
                _state = RadioFrequencyCoreState.Stopped;
                return;
            }
            try
            {
                foreach (var group in groups)
                {
                    // The first round allows up to 40 retries per group and passes ignoreShots to
                    // every target's HandleResponse.
                    SendRequest(group, 40, 1, true);
                }
            }
            catch (Exception)
            {
                // Left to the loop below, which recovers the device as for a failed round.
            }
            // Stop only changes the state, so the round in progress finishes before the loop ends.
            while (_state == RadioFrequencyCoreState.Started)               // run and query the status of targets
            {
                try
                {
                    foreach (var group in groups)
                    {
                        SendRequest(group);
                    }
                }
                catch (Exception)
                {
                    // An exception skips the rest of the round. After three seconds the device is
                    // reinitialised and, if that succeeds, Connect runs again; the next round
                    // starts whether or not Init succeeded.
                    Thread.Sleep(3000);
                    if (_device.Init())
                    {
                        Connect();
                    }
                }
            }
            _state = RadioFrequencyCoreState.Stopped;
        }

        public IResult Stop()
        {
            if (_state != RadioFrequencyCoreState.Started)
            {
                return Result.GenerateFail("Already stopped");
            }
            // This only signals the worker. Run keeps failing with "Already started" until the
            // worker sets Stopped.
            _state = RadioFrequencyCoreState.Stopping;
            return Result.GenerateSuccess();
        }

        /// <summary>
        /// Sends one group, waits for its block reply and lets each non-empty target read its part.
        /// If any target rejects its part, the whole group is sent again, recursing until tryNumber
        /// exceeds tryCount; with the defaults (3 and 1) a group goes out at most four times.
        /// </summary>
        public void SendRequest(RadioFrequencyTargetGroup targetsGroup, int tryCount = 3, int tryNumber = 1, bool ignoreShots = false)
        {
            if (!targetsGroup.IsValid)
            {
                return;
            }
            exchangeStopwatch.Restart();
            try
            {
                var data = new byte[30];
                // Every slot starts with 0x7F in its third byte; non-empty targets then pack over
                // their own slot, starting at TargetIndexInGroup * 3.
                FillRequestBytesWithEmptyTargets(data);

                // Bit 7 is the start flag, bits 3–5 hold channel − 1 and bits 0–2 the group index.
                // Channel 2, group 3 gives 0x80 | 0x08 | 0x03 = 0x8B. Channels 1 to 8 stay below
                // the FLAG_SIMPLE bit.
                int opcode = FLAG_START | ((targetsGroup.ChannelNumber - 1) << 3) | targetsGroup.GroupIndex;
                foreach (var target in targetsGroup.Targets.Where(t => !t.IsEmpty))
                {
                    target.Pack(data, target.TargetIndexInGroup * 3);
                }
                SendRequest(opcode, data);
                RadioFrequencyResponse response;
                // Replies other than a block or a receive error, such as OK, Busy, trace or idle
                // codes, are read past. A read failure ends the wait as RxError, whose
                // ResponseBlock is null.
                do
                {
                    response = WaitResponse();
                }
                while ((response.Result == RFCoreResponseEnum.None) ||                                // TRACE? packet :|
                       (response.Result != RFCoreResponseEnum.Block && response.Result != RFCoreResponseEnum.RxError)); //STATUS packet :)

                var needRepeatSend = false;
                // The reply keeps its start byte at index 0, so slot i's three bytes begin at 1 +
                // i * 3: slot 0 at 1 and slot 9 at 28. Targets[i] relies on the group constructor
                // having filled and sorted the slots.
                for (int i = 0; i < 10; ++i)
                {
                    var target = targetsGroup.Targets[i];
                    if (!target.IsEmpty)
                    {
                        // Measured from this attempt's Restart; each retry restarts the clock.
                        var currentTime = exchangeStopwatch.ElapsedMilliseconds;
                        if (!target.HandleResponse(response.ResponseBlock, 1 + (i * 3), currentTime, ignoreShots))
                        {
                            needRepeatSend = true;
                        }
                    }
                }
                if (needRepeatSend && tryNumber <= tryCount)
                {
                    SendRequest(targetsGroup, tryCount, tryNumber + 1, ignoreShots);
                }
            }
            finally
            {
                // A retry's own finally has already stopped the clock; stopping it again here has
                // no effect.
                exchangeStopwatch.Stop();
            }
        }

        public RadioFrequencyCoreConnectResponse Connect()
        {
            try
            {
                _device.Run();

                // The device is started and given 120 ms before the single byte 0xFE is sent. Idle
                // and trace codes are then read past until another reply arrives.
                Thread.Sleep(120);
                _device.PortWrite(0xFE);

                RadioFrequencyResponse response;
                do
                {
                    response = WaitResponse();
                }
                while (response.Result == RFCoreResponseEnum.None);
                // Any reply other than a block, including a read failure, counts as not connected.
                if (response.Result != RFCoreResponseEnum.Block)
                {
                    Information = new RFCoreInformation(_device.PortNumber);
                    return new RadioFrequencyCoreConnectResponse(false, response, null, null);
                }

                var block = response.ResponseBlock;
                // A block is taken as an identity reply only if it begins with 0xBE.
                if (block[0] != 0xBE)
                {
                    Information = new RFCoreInformation(_device.PortNumber);
                    return new RadioFrequencyCoreConnectResponse(false, response, null, "Wrong ID response");
                }
                // Bytes 1 and 2 hold the firmware versions. Bytes 3 to 30 hold ASCII text: 24
                // characters of name, two of week and two of year, with "20" placed before the
                // year. Byte 31, the checksum, is left out.
                var idString = System.Text.Encoding.ASCII.GetString(block, 3, 28);
                var firmwareMajorVersion = RadioFrequencyDeviceFirmware.DecodeVersion(block[1]);
                var firmwareMinorVersion = RadioFrequencyDeviceFirmware.DecodeVersion(block[2]);
                var name = idString.Substring(0, 24);
                var week = idString.Substring(24, 2).ToInt(0);
                var year = $"20{idString.Substring(26)}".ToInt(0);
                var date = year.FirstDateOfWeek(week);
                Information = new RFCoreInformation(firmwareMajorVersion, firmwareMinorVersion, name, date, _device.PortNumber);
                return new RadioFrequencyCoreConnectResponse(true, response, Information, null);
            }
            catch (Exception e)
            {
                // Any exception, for example from Run or PortWrite, leaves Information with only
                // the port number and reports the exception's message.
                Information = new RFCoreInformation(_device.PortNumber);
                return new RadioFrequencyCoreConnectResponse(false, new RadioFrequencyResponse(RFCoreResponseEnum.None), null, e.Message);
            }
        }

        /// <summary>
        /// Skipped while polling runs, or still ends its round after Stop. Targets are grouped by
        /// GroupIndex; a group mixing channels is invalid, and SendRequest ignores invalid groups.
        /// </summary>
        public void UpdateTargetsInfo(List<IRadioFrequencyTarget> targets)
        {
            if (_state != RadioFrequencyCoreState.Stopped)
            {
                return;
            }
            // Groups are sent one after another on the caller's thread, each with the default
            // retries, before any state is reset.
            foreach (var targetsByGroup in targets.GroupBy(t => t.GroupIndex))
            {
                SendRequest(new RadioFrequencyTargetGroup(targetsByGroup.ToList()));
            }
            targets.Where(t => t.IsValid).ToList().ForEach(t => t.ResetState()); // temporary solution to clear states of all targets
        }

        /// <summary>
        /// Probes all 50 numbers on the channel, in five groups of ten, each showing its number on
        /// the counter. Returns the targets that answered as valid, or an empty list while polling
        /// runs or still ends its round after Stop.
        /// </summary>
        public List<IRadioFrequencyTarget> SearchForTargets(int channelNumber)
        {
            if (_state != RadioFrequencyCoreState.Stopped)
            {
                return new List<IRadioFrequencyTarget>();
            }
            var groups = new List<RadioFrequencyTargetGroup>();
            for (var i = 0; i < 5; ++i)
            {
                var newTargets = new List<IRadioFrequencyTarget>();
                for (var j = 1; j <= 10; ++j)
                {
                    // Numbers run from 1 to 50 over the five groups: i = 2 and j = 4 give target
                    // 24, which is slot (24 − 1) % 10 = 3.
                    var id = new TargetDeviceId(channelNumber, j + i * 10);
                    var radioFrequencyTarget = new RadioFrequencyTarget(id, false);
                    radioFrequencyTarget.InternalState.Reset();
                    radioFrequencyTarget.InternalState.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, id.TargetNumber);
                    newTargets.Add(radioFrequencyTarget);
                }
                groups.Add(new RadioFrequencyTargetGroup(newTargets));
            }
            var targets = groups.SelectMany(g => g.Targets).ToList(); // all targets to connect
            foreach (var group in groups)
            {
                SendRequest(group);
            }
            var existedTargets = targets.Where(t => t.IsValid).ToList(); // existed targets
            existedTargets.ForEach(t => t.ResetState()); // temporary solution to clear states of all targets

            return existedTargets;
        }

        public IRadioFrequencyTarget CreateTarget(TargetDeviceId id)
        {
            // EXPERIMENTAL!!!
            return new RadioFrequencyTarget(id, false);
        }

        public IResult UpdateFirmware(string path)
        {
            // Failed stops at once. Retry waits 500 ms and tries again, for up to three attempts;
            // only OK is a success, and a last Retry fails with the device's message.
            var attemptsCount = 3;
            var message = string.Empty;
            for (var i = 0; i < attemptsCount; ++i)
            {
                var updateResult = _device.UpdateFirmware(path);
                if (updateResult.Result == OperationResultEnum.Failed)
                {
                    return Result.GenerateFail(updateResult.Message);
                }
                if (updateResult.Result == OperationResultEnum.OK)
                {
                    return Result.GenerateSuccess();
                }
                // Any result other than Failed or OK is retried like Retry, and its message is
                // kept for the final failure.
                message = updateResult.Message;
                Thread.Sleep(500);
            }
            return Result.GenerateFail(message);
        }

        public string RunSingleAction()
        {
            // EXPERIMENTAL
            return null;
        }

        void FillRequestBytesWithEmptyTargets(byte[] requestBytes)
        {
            // Steps over 0, 3, …, 27 and writes bytes 2, 5, …, 29, so the array length must be a
            // multiple of three.
            for (var i = 0; i < requestBytes.Length; i += 3)
            {
                requestBytes[i + 2] = 0x7F;
            }
        }

        /// <summary>
        /// Frames exactly 30 data bytes as opcode, data and checksum, 32 bytes in all; any other
        /// length throws.
        /// </summary>
        public void SendRequest(int opcode, byte[] data)
        {
            if (data == null || data.Length != 30)
            {
                throw new ArgumentException();
            }
            var sum = opcode;
            for (var i = 0; i < 30; ++i)
            {
                sum += data[i];
            }
            // Keeps the low seven bits of minus the sum, so all 32 bytes add up to a multiple of
            // 128, the same rule WaitResponse checks on replies. For an empty request on channel
            // 1, group 0: 0x80 + 10 × 0x7F = 1398, and 1398 mod 128 = 118, so the checksum is 10
            // and the total is 1408 = 11 × 128.
            sum = ((sum ^ 0xFF) + 1) & 0x7F;
            var packet = new byte[32];

            packet[0] = (byte)opcode;
            Array.Copy(data, 0, packet, 1, 30);
            packet[31] = (byte)sum;

            _device.PortWrite(packet);
        }

        /// <summary>
        /// A first byte without bit 7 is rejected after a flush. With bits 7 and 6 set, it is a
        /// one-byte code; with bit 7 alone, it opens a 32-byte block.
        /// </summary>
        protected RadioFrequencyResponse WaitResponse()
        {
            int value;
            try
            {
                value = _device.PortRead();
            }
            catch (Exception)
            {
                // Any exception from the first read becomes RxError, without a flush.
                return new RadioFrequencyResponse(RFCoreResponseEnum.RxError, "R:T/O");
            }
            if ((value & FLAG_START) == 0) // START flag not set => invalid response
            {
                Thread.Sleep(10);
                _device.FlushBuffers();
                return new RadioFrequencyResponse(RFCoreResponseEnum.RxError, "R:No-START-flag");
            }
            if ((value & FLAG_SIMPLE) != 0) // single response packet
            {
                // The code is in the low six bits. A byte of 0xF2 has both flags and code 0x32,
                // which is in the trace range and gives "TRACE3".
                value &= 63;
                switch (value)
                {
                    case 0: return new RadioFrequencyResponse(RFCoreResponseEnum.OK, "R:OK");
                    case 1: return new RadioFrequencyResponse(RFCoreResponseEnum.BadChecksum, "R:Bad-checksum");
                    case 2: return new RadioFrequencyResponse(RFCoreResponseEnum.InvalidLength, "R:Invalid-length");
                    case 3: return new RadioFrequencyResponse(RFCoreResponseEnum.BadParams, "R:Bad-params");
                    case 16: return new RadioFrequencyResponse(RFCoreResponseEnum.UnknownCmd, "R:Unknown-request");
                    case 17: return new RadioFrequencyResponse(RFCoreResponseEnum.HardwareError, "R:HW-error");
                    case 18: return new RadioFrequencyResponse(RFCoreResponseEnum.Busy, "R:Busy");
                    // Both idle codes count as no result, and they differ only in RadioBusy.
                    case 32: return new RadioFrequencyResponse(RFCoreResponseEnum.None, "R:Idle", false); // for older firmware (before 1.0.7.1)
                    case 33: return new RadioFrequencyResponse(RFCoreResponseEnum.None, "R:On-air", true); // for older firmware (before 1.0.7.1)
                    default:
                        if (value >= 0x30 && value <= 0x37)
                        {
                            return new RadioFrequencyResponse(RFCoreResponseEnum.None, $"TRACE{value - 0x30 + 1}");
                        }
                        else
                        {
                            return new RadioFrequencyResponse(RFCoreResponseEnum.RxError, $"Unknown response 0x{value:X2}");
                        }
                }
            }
            // The start byte itself is stored as data[0] and counted in the sum.
            var idx = 0;
            var sum = 0;
            var data = new byte[32];
            try
            {
                do
                {
                    data[idx++] = (byte)value;
                    sum += value;
                    if (idx >= 32)
                    {
                        // All 32 bytes, including the start byte and the checksum, must add up to
                        // a multiple of 128.
                        if ((sum & 0x7F) != 0)
                        {
                            return new RadioFrequencyResponse(RFCoreResponseEnum.RxError, "RX checksum error");
                        }
                        return new RadioFrequencyResponse(RFCoreResponseEnum.Block, data, "R:Block");
                    }
                    value = _device.PortRead();
                }
                while ((value & FLAG_START) == 0);
                Thread.Sleep(10);
                return new RadioFrequencyResponse(RFCoreResponseEnum.RxError, "R:Sudden-START-flag");
            }
            catch
            {
                // A read failure in the middle of a block flushes the port buffers and returns
                // RxError with no message.
                _device.FlushBuffers();
                return new RadioFrequencyResponse(RFCoreResponseEnum.RxError);
            }
        }

        public void Dispose()
        {
            // Stop's result is ignored. It only sets the state flag, and the device is disposed
            // right after.
            Stop();
            _device?.Dispose();
        }
    }
}
