/*
 * Flashes firmware embedded in the assembly onto a selected serial device. The constructor lists
 * ports and firmware resources on a pool thread. UpdateCommand runs Update on another pool thread.
 * Update checks both selections and reads the resource bytes. It writes them to a temporary file
 * for the engine, then reports success or failure in a localized message after hiding a loading
 * indicator.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RalvaNix.Core;

namespace RalvaNix.UI
{
	public class UpdateFirmwareViewModel : BaseModalViewModel
	{
		private List<SerialPortDetails> _deviceList;
		private SerialPortDetails _selectedDevice;
		private List<UpdateFirmwareModel> _firmwareList;
		private UpdateFirmwareModel _selectedFirmware;

		public RelayCommand UpdateCommand { get; set; }

		public UpdateFirmwareViewModel()
		{
			// Init runs off the constructing thread, so both lists stay null until it finishes and
			// sets them.
			Task.Run(() =>
			{
				Init();
			});

			UpdateCommand = new RelayCommand((o) => 
			{
				// Update waits for the flash to finish, so it runs on a pool thread instead of the
				// command's caller.
				Task.Run(() =>
				{
					Update();
				});
			});
		}

		#region Properties
		public List<SerialPortDetails> DeviceList
		{
			get => _deviceList;
			set => SetField(ref _deviceList, value);
		}
		public SerialPortDetails SelectedDevice
		{
			get => _selectedDevice;
			set => SetField(ref _selectedDevice, value);
		}
		public List<UpdateFirmwareModel> FirmwareList
		{
			get => _firmwareList;
			set => SetField(ref _firmwareList, value);
		}
		public UpdateFirmwareModel SelectedFirmware
		{
			get => _selectedFirmware;
			set => SetField(ref _selectedFirmware, value);
		}
		#endregion

		private void Init()
		{
			DeviceList = ShootingRangeEngine.GetRenvilixPorts();
			if (DeviceList != null && DeviceList.Count > 0)
			{
				// The first port is preselected when any are found.
				SelectedDevice = DeviceList[0];
			}

			// Names are sorted descending as plain strings, and the first one is preselected. For
			// example "…_3.bin" comes before "…_2.bin", and "…_9.bin" before "…_10.bin". Each
			// FirmwarePath holds a resource name, not a file path.
			FirmwareList = Assembly.GetExecutingAssembly()
				.GetManifestResourceNames()
				.Where(r => r.Contains("RFBase_firmware"))
				.OrderByDescending(r => r)
				.Select(r => new UpdateFirmwareModel(r))
				.ToList();

			if (FirmwareList != null && FirmwareList.Count > 0)
			{
				SelectedFirmware = FirmwareList[0];
			}
		}

		private void Update()
		{
			if (SelectedDevice == null)
			{
				ModalController.Instance.ShowLocalizedOkMessageUsingTitles("Firmware.FirmwareUpdate", "Firmware.SelectDevice");
				return;
			}

			if (SelectedFirmware == null)
			{
				ModalController.Instance.ShowLocalizedOkMessageUsingTitles("Firmware.FirmwareUpdate", "Firmware.SelectFirmware");
				return;
			}

			// A null result is shown as a failed update.
			var firmwareBytes = ResourceHelper.GetEmbeddedResource(SelectedFirmware.FirmwarePath);
			if (firmwareBytes == null)
			{
				ModalController.Instance.ShowLocalizedOkMessageUsingTitles("Firmware.FirmwareUpdate", "Firmware.FirmwareUpdateFail");
				return;
			}

			ModalController.Instance.ShowLoadingIndicator(System.TimeSpan.FromSeconds(15));

			// UpdateFirmware takes a file path, so the image is written to the data directory
			// under its resource name and deleted once the call returns. A failure to write or
			// flash is shown as a failed update.
			var tempPath = Path.Combine(PathManager.RalvaNixDataDirectory, SelectedFirmware.FirmwarePath);
			IResult result;
			try
			{
				File.WriteAllBytes(tempPath, firmwareBytes);
				result = ShootingRangeEngine.UpdateFirmware(SelectedDevice.Number, tempPath);
			}
			catch (System.Exception e)
			{
				// An exception becomes a failed result carrying its message, so the failure dialog
				// below still appears.
				result = Result.GenerateFail(e.Message);
			}
			finally
			{
				// Runs whether the write and flash succeeded or threw.
				File.Delete(tempPath);
			}

			// The indicator is hidden before either outcome message is shown.
			ModalController.Instance.HideLoadingIndicator();

			if (!result.Ok)
			{
				ModalController.Instance.ShowLocalizedOkMessageUsingTitles("Firmware.FirmwareUpdate", "Firmware.FirmwareUpdateFail");
				return;
			}

			ModalController.Instance.ShowLocalizedOkMessageUsingTitles("Firmware.FirmwareUpdate", "Firmware.FirmwareUpdateSuccess");
		}
	}
}
