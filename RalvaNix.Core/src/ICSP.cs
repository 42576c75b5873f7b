using System;
using System.Threading;

namespace RalvaNix.Core
{
	/// <summary>
	/// Драйвер загрузчика для программирования через интерфейс RS-232
	/// </summary>
	class ICSP
	{
		/// <summary>
		/// Начальный адрес флеш-памяти
		/// </summary>
		public const uint FLASH_BASE = 0x08000000;
		/// <summary>
		/// Начальный адрес оперативной памяти
		/// </summary>
		public const uint RAM_BASE = 0x20000000;

		#region -> protected members

		/// <summary>
		/// Коды команд интерфейса	ST AN 3155
		/// </summary>
		protected static class Command
		{
			/// <summary>
			/// Opcodes of the serial bootloader protocol; each is sent followed by its bitwise
			/// complement.
			/// </summary>
			public const byte Get = 0x00;
			public const byte GetVersion = 0x01;
			public const byte GetID = 0x02;
			public const byte ReadMemory = 0x11;
			public const byte Go = 0x21;
			public const byte WriteMemory = 0x31;
			public const byte Erase = 0x43;
			public const byte ExtendedErase = 0x44;
			public const byte WriteProtect = 0x63;
			public const byte WriteUnprotect = 0x73;
			public const byte ReadoutProtect = 0x82;
			public const byte ReadoutUnprotect = 0x92;
		}

		/// <summary>
		/// Коды результатов операций
		/// </summary>
		protected static class CommandResult
		{
			/// <summary>
			/// Any reply byte other than these two makes WaitACK throw instead of returning false.
			/// </summary>
			public const int NACK = 0x1f;
			public const int ACK = 0x79;
		}

		/// <summary>
		/// Драйвер устройства связи
		/// </summary>
		RadioFrequencyDevice dev;

		/// <summary>
		/// Проверка подтверждения команды по интерфейсу связи
		/// </summary>
		/// <returns>true - команда подтверждена</returns>
		/// <seealso cref="ICSP.SendCommand"/>
		protected bool WaitACK()
		{
			// Blocks on the device read; the timeout behaviour depends on RadioFrequencyDevice.
			byte ack = dev.PortRead();
			switch (ack)
			{
				case CommandResult.NACK: return false;
				case CommandResult.ACK: return true;
				default: throw new System.InvalidOperationException("Ivalid ISP reply");
			}
		}

		/// <summary>
		/// Передача команды загрузчику
		/// </summary>
		/// <param name="opcode">Код команды</param>
		/// <returns>true - команда принята загрузчиком</returns>
		protected bool SendCommand(byte opcode)
		{
			// Очищаем буферы
			this.dev.FlushBuffers();
			// Передаем код операции, подтвержденный побитовым обратным значением
			this.dev.PortWrite(new byte[] { opcode, (byte)(opcode ^ 0xff) });
			// Проверяем подтверждение загрузчиком
			return WaitACK();
		}

		/// <summary>
		/// Передача данных процессору
		/// </summary>
		/// <param name="data">Передаваемые данные</param>
		/// <returns>true - процессор принял данные</returns>
		protected bool SendData(byte[] data)
		{
			// Дополняем размер и контролькую сумму
			byte[] buf = new byte[data.Length + 2];
			// Байт количества передаваемых байт данных (минус 1)
			buf[0] = (byte)(data.Length - 1);
			// Контрольная сумма
			int sum = buf[0];
			// Переносим данные в буфер
			for (int i = 0; i < data.Length; i++)
			{
				// Перенос очередного байта
				buf[i + 1] = data[i];
				// Подсчитываем контрольную сумму (исключающее ИЛИ)
				sum ^= data[i];
			}
			// Контрольная сумма занимает один байт
			buf[data.Length + 1] = (byte)(sum & 0xff);
			// Отправляем в процессор
			this.dev.PortWrite(buf);
			// Проверяем подтверждение загрузчиком
			return WaitACK();
		}

		/// <summary>
		/// Передача адреса загрузчику для соответствующих команд
		/// </summary>
		/// <param name="addr">32-битный адрес</param>
		/// <returns>true - загрузчик принял адрес</returns>
		protected bool SendAddr(long addr)
		{
			// Address goes out big-endian followed by an XOR checksum of its four bytes.
			byte[] buf = new byte[5];
			buf[0] = (byte)((addr >> 24) & 0xff);
			buf[1] = (byte)((addr >> 16) & 0xff);
			buf[2] = (byte)((addr >> 8) & 0xff);
			buf[3] = (byte)(addr & 0xff);
			// Финальная контрольная сумма равна результату сложения без переноса остальных битов
			buf[4] = (byte)(buf[0] ^ buf[1] ^ buf[2] ^ buf[3]);
			// Отправляем
			this.dev.PortWrite(buf);
			// Проверяем подтверждение загрузчиком
			return WaitACK();
		}

		/// <summary>
		/// Чтение версии ISP и перечня поддерживаемых команд
		/// </summary>
		/// <returns>true - версия получена</returns>
		protected bool GetVersion()
		{
			// Get returns a count byte, the version byte, then the supported opcodes, with one
			// final ACK. The command table is reset before filling, so stale flags never persist.
			if (!SendCommand(Command.Get))
				return false;
			// EraseFlash relies on this table, so GetVersion must succeed first or erase throws.
			this.cmdSet = new bool[256];
			int len = dev.PortRead();
			int version = dev.PortRead();
			while (len-- > 0)
				this.cmdSet[dev.PortRead()] = true;
			if (!WaitACK())
				return false;
			// IspVersion stays -1 unless the full reply and its closing ACK were received.
			this.IspVersion = version;
			return true;
		}

		/// <summary>
		/// Получение ID процессора
		/// </summary>
		/// <returns>true - ID процессора получен и записан в ChipID</returns>
		protected bool GetID()
		{
			// Only a one-byte length (meaning two ID bytes) is accepted; the trailing ACK is not
			// read here.
			if (!SendCommand(Command.GetID))
				return false;
			int len = dev.PortRead();
			if (len != 1)
				return false;
			// Чтение номера процессора
			this.ChipID = dev.PortRead() << 8 | dev.PortRead();
			return true;
		}

		#endregion

		#region -> public members

		/// <summary>
		/// Идентификатор типа процессора согласно ST AN 2606
		/// </summary>
		public int ChipID;

		/// <summary>
		/// Проверка номера процессора и версии загрузчика
		/// </summary>
		/// <returns>true - требуемый процессор, версия ISP подтверждена</returns>
		public bool CheckIDs()
		{
			// ID is read before version; failing either stops the check. Only chip ID 0x410 is
			// accepted.
			if (!GetID() || !GetVersion())
				return false;
			if (this.ChipID != 0x410)
				return false;
			// Требуемый процессор
			return true;
		}

		/// <summary>
		/// Чтение участка памяти
		/// </summary>
		/// <param name="addr">Начальный адрес</param>
		/// <param name="count">Количество байт для чтения (не более 256)</param>
		/// <returns>Считанные данные, или null, если не получен корректный ответ</returns>
		/// <exception cref="InvalidOperationException">Недопустимое количество байт</exception>
		public byte[] ReadMemory(long addr, int count)
		{
			// Проверка аргументов
			if (count <= 0 || count > 256)
				throw new System.InvalidOperationException();
			// Команда чтения
			if (!SendCommand(Command.ReadMemory))
				return new byte[0];
			// Передача адреса
			if (!SendAddr(addr))
				return null;
			// Передача размера и подтверждения
			this.dev.PortWrite(new byte[] { (byte)(count - 1), (byte)((count - 1) ^ 0xff) });
			// Проверка возможности чтения
			if (!WaitACK())
				return null;
			// Принимаем данные
			return dev.PortRead(count);
		}

		/// <summary>
		/// Запись данных в память
		/// </summary>
		/// <param name="addr">Начальный адрес</param>
		/// <param name="buf">Записываемые данные</param>
		/// <param name="offs">Смещение записываемых данных</param>
		/// <param name="count">Количество байт для записи (не более 256)</param>
		/// <returns>true - успех</returns>
		public bool WriteMemory(long addr, byte[] buf, int offs, int count)
		{
			// Размер блока данных должен быть кратен 4 байтам
			if ((count & 3) != 0)
				throw new ArgumentException("Размер блока данных не кратен 4");
			// Команда записи памяти
			if (!SendCommand(Command.WriteMemory))
				return false;
			// Передаем начальный адрес
			if (!SendAddr(addr))
				return false;
			// Доуточняем размер буфера
			byte[] output = new byte[count];
			// Copies exactly count bytes from offs; SendData prefixes count-1, so count must be
			// 1..256 for the length byte to be right.
			System.Buffer.BlockCopy(buf, offs, output, 0, count);
			// Передача данных
			if (!SendData(output))
				return false;
			// Запись успешно завершена
			return true;
		}

		/// <summary>
		/// Сравнение буфера с содержимом памяти процессора
		/// </summary>
		/// <param name="addr">Адрес с которого сравнивается память</param>
		/// <param name="buf">Буфер с данными</param>
		/// <param name="offs">Смещение данных в буфере</param>
		/// <param name="count">Количество сравниваемых байт</param>
		/// <returns>true - полное совпадение</returns>
		public bool VerifyMemory(long addr, byte[] buf, int offs, int count)
		{
			// ReadMemory returns an empty array when the command is refused, so the length check
			// below also covers that case.
			byte[] mem = ReadMemory(addr, count);
			if (mem == null || mem.Length < count)
				return false;
			int ptr = 0;
			while (count-- != 0)
			{
				if (buf[offs++] != mem[ptr++])
					return false;
			}
			// Сравнение проходит успешно
			return true;
		}

		/// <summary>
		/// Активация защиты памяти
		/// </summary>
		/// <returns>true - защита активирована успешно</returns>
		public bool ProtectMemory()
		{
			// Передача команды защиты
			if (!SendCommand(Command.ReadoutProtect))
				return false;
			// Дополнительно вычитываем ответ с подтверждением
			if (!WaitACK())
				return false;
			// Ждем появления сброса
			Thread.Sleep(100);
			// Защита активирована успешно
			return true;
		}

		/// <summary>
		/// Отмена защиты памяти
		/// </summary>
		/// <returns>true - защита успешно отменена</returns>
		public bool UnprotectMemory()
		{
			// Передача команды снятия защиты
			if (!SendCommand(Command.ReadoutUnprotect))
				return false;
			// Дополнительно вычитываем ответ с подтверждением
			if (!WaitACK())
				return false;
			// Ждем появления сброса
			Thread.Sleep(100);
			// Защита успешно снята
			return true;
		}

		/// <summary>
		/// Полное стирание флеш-памяти
		/// </summary>
		/// <returns>true - память стерта</returns>
		public bool EraseFlash()
		{
			// The plain Erase command is preferred when both are advertised; 0xFF as its argument
			// requests a full erase.
			if (cmdSet[Command.Erase])
			{
				// Стандартная команда стирания, затем код стирания всей памяти
				if (!SendCommand(Command.Erase))
					return false;
				if (!SendCommand(0xff))
					return false;
			}
			else if (cmdSet[Command.ExtendedErase])
			{
				// Расширенная команда стирания, затем код массового стирания
				if (!SendCommand(Command.ExtendedErase))
					return false;
				// 0xFFFF selects mass erase, followed by its XOR checksum 0x00.
				this.dev.PortWrite(new byte[] { 0xff, 0xff, 0x00 });
				if (!WaitACK())
					return false;
			}
			else
				throw new InvalidOperationException("Command set not defined");
			// Ждем завершения стирания
			Thread.Sleep(100);
			// Память стерта
			return true;
		}

		/// <summary>
		/// Reads 12 bytes from a fixed system memory address.
		/// </summary>
		public byte[] ReadSerial()
		{
			return ReadMemory(0x1ffff7e8, 12);
		}

		#endregion

		/// <summary>
		/// Перечень поддерживаемых команд ISP
		/// </summary>
		bool[] cmdSet = new bool[256];
		/// <summary>
		/// Версия ISP
		/// </summary>
		public int IspVersion = -1;
		/// <summary>
		/// Конструктор драйвера
		/// </summary>
		/// <param name="rfBase">Драйвер устройства связи</param>
		public ICSP(RadioFrequencyDevice rfBase)
		{
			// The device is used as given; this class does not open or close it.
			this.dev = rfBase;
		}
	}
}
