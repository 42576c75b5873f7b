using System;

namespace RalvaNix.Core
{
	/// <summary>
	/// Operating modes of the device.
	/// </summary>
	enum DeviceModeEnum
	{
		Shutdown,
		Boot,
		Active,
	}

	/// <summary>
	/// Device identification and state as read from hardware; ReadSuccessful tells whether the
	/// other fields hold data.
	/// </summary>
	struct DeviceInfo
	{
		/// <summary>
		/// Информация успешно получена
		/// </summary>
		public bool ReadSuccessful;
		/// <summary>
		/// Включена защита
		/// </summary>
		public bool RdpActive;
		/// <summary>
		/// Память не заполнена
		/// </summary>
		public bool ChipEmpty;
		/// <summary>
		/// Дата и время компиляции прошивки
		/// </summary>
		public DateTime FirmwareBuildTime;
		/// <summary>
		/// Год производства прибора
		/// </summary>
		public int ManufactureYear;
		/// <summary>
		/// Номер недели производства прибора
		/// </summary>
		public int ManufactureWeek;
		/// <summary>
		/// Номер версии платы
		/// </summary>
		public int BoardVersion;
		/// <summary>
		/// Номер версии протокола
		/// </summary>
		public int ProtocolVersion;
		/// <summary>
		/// Серийный номер изделия
		/// </summary>
		public byte[] SerialNo;
		/// <summary>
		/// Дата производства устройства, как она записана в байтах радиоблока управления
		/// </summary>
		public byte[] ManufactureDateCode;
	}
}
