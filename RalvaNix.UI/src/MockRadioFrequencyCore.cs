/*
 * Radio core that reports success for every operation and exposes ten generated targets. The
 * constructor stores an information record that carries the given number, then fills the
 * observable target collection from SearchForTargets.
 */
using RalvaNix.Core;
using System;
using System.Collections.Generic;


namespace RalvaNix.UI
{
    public class MockRadioFrequencyCore : BaseViewModel, IRadioFrequencyCore
    {
        public MockRadioFrequencyCore(int number)
        {
            Information = new RFCoreInformation(1, 1, "Serial number", DateTime.Now, number);
            // SearchForTargets ignores the number passed in, so every generated target uses
            // channel 1 and target numbers 1 to 10.
            RadioFrequencyTargets = new WpfObservableRangeCollection<IRadioFrequencyTarget>(SearchForTargets(number));
        }

        private WpfObservableRangeCollection<IRadioFrequencyTarget> _radioFrequencyTargets;
        public WpfObservableRangeCollection<IRadioFrequencyTarget> RadioFrequencyTargets
        { 
            get => _radioFrequencyTargets; 
            set => SetField(ref _radioFrequencyTargets, value); 
        }

        public RFCoreInformation Information { get; }

        public IResult Run(List<IRadioFrequencyTarget> targets)
        {
            return Result.GenerateSuccess();
        }

        public string RunSingleAction()
        {
            return "ok";
        }

        public void Dispose()
        {
        }

        public List<IRadioFrequencyTarget> SearchForTargets(int channelNumber)
        {
            // Each call builds new target objects and does not reuse the ones already in
            // RadioFrequencyTargets.
            var targets = new List<IRadioFrequencyTarget>();
            for (int i = 0; i < 10; i++)
                targets.Add(new MockRadioFrequencyTarget(1, i + 1));
            return targets;
        }

        public IResult Stop()
        {
            return Result.GenerateSuccess();
        }

        public IResult UpdateFirmware(string path)
        {
            return Result.GenerateSuccess();
        }

        public IRadioFrequencyTarget CreateTarget(TargetDeviceId id)
        {
            // Builds a new target from the id's channel and number without adding it to
            // RadioFrequencyTargets.
            return new MockRadioFrequencyTarget(id.ChannelNumber, id.TargetNumber);
        }

        public void UpdateTargetsInfo(List<IRadioFrequencyTarget> targets)
        {
            
        }
    }
}
