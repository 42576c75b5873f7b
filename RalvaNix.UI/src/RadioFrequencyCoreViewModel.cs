/*
 * Presents one radio-frequency base in the UI. It holds that base's targets as view models and
 * lets the user search for, add and delete them. Search and add run on background tasks. Add opens
 * a modal dialog and rejects a channel/number pair that already exists on any core of the shared
 * provider. Every change to the list ends in UpdateDevicesConfiguration, which rewrites the saved
 * target list of the base whose COM port number matches this core and then calls the constructor's
 * callback.
 */
using RalvaNix.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RalvaNix.UI
{
  public class RadioFrequencyCoreViewModel : BaseViewModel
  {
    /// <summary>
    /// Offers channel numbers 1 through 5 for selection.
    /// </summary>
    public List<int> Channels { get; } = Enumerable.Range(1, 5).ToList();

    /// <summary>
    /// Invoked only after the settings were saved, so listeners see the persisted target list.
    /// </summary>
    private Action _targetsUpdatedCallback = null;

    public RelayCommand SearchForTargetsCommand { get; set; }
    public RelayCommand DeleteTargetCommand { get; set; }
    public RelayCommand AddTargetCommand { get; set; }

    private int _channelNumber;
    private bool _targetsSearchInProgress;
    private bool _isOnline;

    private System.Windows.Data.WpfObservableRangeCollection<RadioFrequencyTargetViewModel> _targets 
      = new System.Windows.Data.WpfObservableRangeCollection<RadioFrequencyTargetViewModel>();

    public RadioFrequencyCoreViewModel(IRadioFrequencyCoreProvider coreProvider, IRadioFrequencyCore core,
      int defaultChannel, Action targetsUpdatedCallback)
    {
      Core = core;
      CoreProvider = coreProvider;

      Description = "RF base: " + core.Information.PortName;

      ChannelNumber = defaultChannel;

      this._targetsUpdatedCallback = targetsUpdatedCallback;

      SearchForTargetsCommand = new RelayCommand(SearchForTargets);
      // Ignores a command parameter that is not a target view model; otherwise removes the target
      // and persists the shortened list.
      DeleteTargetCommand = new RelayCommand((o) =>
      {
        RadioFrequencyTargetViewModel target = o as RadioFrequencyTargetViewModel;

        if (target == null)
          return;

        Targets.Remove(target);
        UpdateDevicesConfiguration();
      });

      AddTargetCommand = new RelayCommand((o) =>
      {
        // Builds the dialog view model and shows the dialog from a background task, so AddTarget
        // runs off the calling thread.
        Task.Run(() =>
        {
          AddTargetViewModel viewModel = new AddTargetViewModel();

          AddTarget(viewModel);
        });
      });
    }

    /// <summary>
    /// After a duplicate warning, reopens the dialog with the same view model, repeating until the
    /// user cancels or picks an unused pair. A new target is created by the core, then added,
    /// sorted and persisted. Its info is then fetched before bindings are told the target changed.
    /// </summary>
    private void AddTarget(AddTargetViewModel viewModel)
    {
      AddTargetViewModel dialogResult = ModalController.Instance.ShowAddTargetDialog(viewModel);

      if (!dialogResult.DialogResult)
      {
        return;
      }

      TargetDeviceId targetId = new TargetDeviceId(dialogResult.SelectedTargetChannel, dialogResult.SelectedTargetNumber);

      // Checks the targets of every core from the provider, not just this one.
      if (CoreProvider.RadioFrequencyCores.Any(c => c.Targets.Any(t => t.Target.TargetDeviceId == targetId)))
      {
        string title = LocalizationHelper.GetTitleByKey("AddTarget.Title");
        string message = LocalizationHelper.GetTitleByKey("AddTarget.TargetAlreadyAdded");

        ModalController.Instance.ShowOkMessageSync(title, message);

        AddTarget(viewModel);

        return;
      }

      var rfTargetDevice = Core.CreateTarget(targetId);

      var rfTargetDeviceViewModel = new RadioFrequencyTargetViewModel(rfTargetDevice, this);

      Targets.Add(rfTargetDeviceViewModel);

      // SortTargets assigns a new collection, so the configuration below is written in
      // target-number order.
      SortTargets();

      UpdateDevicesConfiguration();

      Core.UpdateTargetsInfo(new List<IRadioFrequencyTarget> { rfTargetDevice });
      rfTargetDeviceViewModel.NotifyTargetUpdated();
    }

    /// <summary>
    /// Does nothing, including the callback, when settings hold no devices or none has this core's
    /// port number. The matching base's target list is replaced wholesale with the current Targets
    /// in their present order.
    /// </summary>
    private void UpdateDevicesConfiguration()
    {
      List<RadioBaseConfiguration> devicesConfiguration = SettingsModel.Instance.DevicesConfiguration;

      if (devicesConfiguration != null && devicesConfiguration.Count > 0)
      {
        RadioBaseConfiguration currentRadioBase = devicesConfiguration.FirstOrDefault(
          c => c.ComPortNumber == Core.Information.PortNumber);

        if (currentRadioBase != null)
        {
          List<RadioTargetConfiguration> radioTargetConfigurations = new List<RadioTargetConfiguration>();

          foreach (RadioFrequencyTargetViewModel target in Targets)
          {
            RadioTargetConfiguration radioTargetConfiguration = new RadioTargetConfiguration(target.Target.TargetDeviceId.ChannelNumber,
              target.Target.TargetDeviceId.TargetNumber);

            radioTargetConfigurations.Add(radioTargetConfiguration);
          }

          currentRadioBase.Targets = radioTargetConfigurations;

          SettingsManager.SaveSettings();

          this._targetsUpdatedCallback?.Invoke();
        }
      }
    }

    public int ChannelNumber
    {
      get { return _channelNumber; }
      set { SetField(ref _channelNumber, value, nameof(ChannelNumber)); }
    }

    public System.Windows.Data.WpfObservableRangeCollection<RadioFrequencyTargetViewModel> Targets
    {
      get { return _targets; }
      set { SetField(ref _targets, value, nameof(Targets)); }
    }

    public bool TargetsSearchInProgress
    {
      get { return _targetsSearchInProgress; }
      set { SetField(ref _targetsSearchInProgress, value, nameof(TargetsSearchInProgress)); }
    }

    public bool IsOnline
    {
      get { return _isOnline; }
      set { SetField(ref _isOnline, value, nameof(IsOnline)); }
    }

    public IRadioFrequencyCore Core { get; set; }
    public IRadioFrequencyCoreProvider CoreProvider { get; set; }

    public string Description { get; set; }

    public void SortTargets()
    {
      // OrderBy is stable, so targets that share a target number keep their relative order; a new
      // collection instance is assigned instead of reordering in place.
      Targets = new System.Windows.Data.WpfObservableRangeCollection<RadioFrequencyTargetViewModel>(Targets.OrderBy(t => t.Target.TargetDeviceId.TargetNumber));
    }

    public void SearchForTargets(object obj)
    {
      DebugLog.Write("Searching rf targets...");

      // The finally block clears the progress flag and saves the configuration even if the search
      // throws.
      Task.Run(() =>
      {
        TargetsSearchInProgress = true;

        try
        {
          SearchForTargetsSync();
        }
        finally
        {
          TargetsSearchInProgress = false;

          UpdateDevicesConfiguration();
        }
      });
    }

    public void SearchForTargetsSync()
    {
      List<IRadioFrequencyTarget> targets = Core.SearchForTargets(ChannelNumber);

      DebugLog.Write($"Found rf targets: {targets.Count}");
      foreach (var target in targets)
      {
        DebugLog.Write($"Target #{target.TargetDeviceId.TargetNumber}.{target.TargetDeviceId.ChannelNumber}");
      }
      // Select is lazy; the collection constructor enumerates it, creating one view model per
      // found target.
      var models = targets.Select(t => new RadioFrequencyTargetViewModel(t, this));

      // Replaces the whole list, so targets added by hand but not found on this channel are
      // dropped; when called from SearchForTargets, the UpdateDevicesConfiguration that follows
      // removes them from settings too.
      Targets = new System.Windows.Data.WpfObservableRangeCollection<RadioFrequencyTargetViewModel>(models);
    }
  }
}
