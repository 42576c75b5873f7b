/*
 * Wraps one device target for display and keeps a reference back to the owning core view model.
 * Its highlight command sets the target's backlight to bright red and its segment indicator to its
 * target number. It then runs the core on this target alone for about 100 ms. A finally block
 * stops the core and switches the backlight off.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using RalvaNix.Core;

namespace RalvaNix.UI
{
  public class RadioFrequencyTargetViewModel : BaseViewModel
  {
    public RelayCommand HighlightTargetCommand { get; set; }

    public RadioFrequencyTargetViewModel(IRadioFrequencyTarget target, RadioFrequencyCoreViewModel core)
    {
      Target = target;
      Core = core;

      UpdateInformation();

      HighlightTargetCommand = new RelayCommand((o) =>
      {
        // Uses the constructor parameter core, not the Core property, so reassigning Core later
        // does not change which core this command drives.
        Task.Run(() =>
        {
          try
          {
            BacklightRgbColor backlightColor = new BacklightRgbColor();
            backlightColor.TurnRed(BackLightBrightnessEnum.High);

            Target.State.BacklightColor.FromRGB(backlightColor);

            Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, Target.TargetDeviceId.TargetNumber);

            core.Core.Run(new List<IRadioFrequencyTarget> { Target });

            // Keeps the target running for about 100 ms before the finally block stops it.
            Thread.Sleep(100);
          }
          finally
          {
            core.Core.Stop();
            Target.State.BacklightColor.SwitchOff();
          }
        });
      });
    }

    public IRadioFrequencyTarget Target { get; set; }
    public RadioFrequencyCoreViewModel Core { get; set; }

    /// <summary>
    /// Raises the notification for Target without changing it, so bindings re-read target data
    /// after it was updated elsewhere, as AddTarget does after UpdateTargetsInfo.
    /// </summary>
    public void NotifyTargetUpdated()
    {
      OnPropertyChanged(nameof(Target));
    }

    private string _description;
    private int _averageRequestDuration;
    private int _radioQualityPercentage;
    private int _batteryCharge;
    private ITargetState _targetState;

    public string Description
    {
      get { return _description; }
      set { SetField(ref _description, value, nameof(Description)); }
    }

    public int AverageRequestDuration
    {
      get { return _averageRequestDuration; }
      set { SetField(ref _averageRequestDuration, value, nameof(AverageRequestDuration)); }
    }

    public int RadioQualityPercentage
    {
      get { return _radioQualityPercentage; }
      set { SetField(ref _radioQualityPercentage, value, nameof(RadioQualityPercentage)); }
    }

    public int BatteryCharge
    {
      get { return _batteryCharge; }
      set { SetField(ref _batteryCharge, value, nameof(BatteryCharge)); }
    }

    public ITargetState TargetState
    {
      get { return _targetState; }
      set { SetField(ref _targetState, value, nameof(TargetState)); }
    }

    public void RefreshTargetState()
    {
      this.OnPropertyChanged(nameof(TargetState));
    }

    /// <summary>
    /// Calls OnPropertyChanged again after the setter, so a binding is notified even when the same
    /// state object is passed back.
    /// </summary>
    public void UpdateTargetState(ITargetState targetState)
    {
      TargetState = targetState;

      RefreshTargetState();
    }

    /// <summary>
    /// Runs once, from the constructor. For channel 2, target 7 the description is "Target: 2.7".
    /// BatteryCharge is copied here and is not refreshed by this class afterwards.
    /// </summary>
    private void UpdateInformation()
    {
      Description = $"Target: {Target.TargetDeviceId.ChannelNumber}.{Target.TargetDeviceId.TargetNumber}";

      BatteryCharge = Target.BatteryCharge;
    }
  }

  /// <summary>
  /// Fixed-colour state built from red, green and blue values; every other property stays at its
  /// default until set.
  /// </summary>
  public class MockTargetState : ITargetState
  {
    public MockTargetState(int red, int green, int blue)
    {
      this.BacklightColor = new RadioFrequencyTargetColor(red, green, blue);
    }

    public RadioFrequencyTargetColor BacklightColor { get; set; }

    public BlinkModeEnum BacklightMode { get; set; }

    public bool OutputLine1 { get; set; }

    public bool OutputLine2 { get; set; }

    public SegmentIndicator SegmentIndicator { get; set; }

    public bool SoundActive { get; set; }
  }
}
