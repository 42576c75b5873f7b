using System.IO;
using System.Linq;

namespace RalvaNix.UI
{
	public class UpdateFirmwareModel
	{
		public UpdateFirmwareModel(string path)
		{
			// A blank path leaves both properties null, so ToString returns null.
			if (string.IsNullOrWhiteSpace(path)) { return; }

			FirmwarePath = path;
			// The name is the last dot-separated part without the extension. For example,
			// "RalvaNix.UI.Resources.RFBase_firmware_2.bin" becomes "RFBase_firmware_2".
			var nameParts = Path.GetFileNameWithoutExtension(path).Split('.');
			FirmwareName = nameParts.LastOrDefault();
		}

		public string FirmwareName { get; set; }
		public string FirmwarePath { get; set; }

		public override string ToString()
		{
			return FirmwareName;
		}
	}
}
