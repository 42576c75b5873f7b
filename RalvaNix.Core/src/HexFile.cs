using System;
using System.IO;

namespace RalvaNix.Core
{
	/// <summary>
	/// Чтение и базовая обработка файлов прошивок в формате Intel HEX
	/// </summary>
	class HexFile
	{
		/// <summary>
		/// Преобразование пары шестнадцатеричных символов в байт
		/// </summary>
		/// <param name="b1">Первый (старший) символ</param>
		/// <param name="b2">Второй символ</param>
		/// <returns>Значение байта</returns>
		private static int FromHex(int b1, int b2)
		{
			// Проверка на диапазон
			int res = 0;
			// The low nibble is checked first; any character outside 0-9 or A-F yields -1, so
			// callers must upper-case input beforehand.
			if (b2 >= '0' && b2 <= '9')
				res = b2 - '0';
			else if (b2 >= 'A' && b2 <= 'F')
				res = b2 - 'A' + 10;
			else
				return -1;
			// Проверка на диапазон
			if (b1 >= '0' && b1 <= '9')
				res += (b1 - '0') << 4;
			else if (b1 >= 'A' && b1 <= 'F')
				res += (b1 - 'A' + 10) << 4;
			else
				return -1;
			// Итого
			return (byte)res;
		}

		/// <summary>
		/// Декодирование записи Intel HEX
		/// </summary>
		/// <param name="line">Текст записи со стартовым символом ':'</param>
		/// <returns>Декодированная запись (контрольная сумма на месте) или null, если формат записи (кроме контр.суммы) неверен</returns>
		private static byte[] DecodeLine(string line)
		{
			// Строка HEX-кода, без стартового символа
			byte[] line_code = System.Text.Encoding.ASCII.GetBytes(line.Substring(1).ToUpperInvariant());
			// An odd trailing character is dropped by the integer division; ParseFile only passes
			// odd-length lines, so after removing ':' the count is even.
			int tmp = 0;
			byte[] code = new byte[line_code.Length / 2];
			for (int i = 0; i < code.Length; i++)
			{
				// Перекодируем пару символов в число
				tmp = FromHex(line_code[i * 2], line_code[i * 2 + 1]);
				// Проверка корректности данных
				if (tmp < 0)
					return null;
				// Формирование байта кода
				code[i] = (byte)tmp;
			}

			// Возвращаем результат
			return code;
		}

		/// <summary>
		/// Проверка суммы строки HEX-кода
		/// </summary>
		/// <param name="code">Образ строки Intel HEX с контрольной суммой</param>
		/// <returns>true - контрольная сумма подтверждена</returns>
		private static bool IsValidSum(byte[] code)
		{
			// A valid record sums to zero modulo 256 including its checksum byte, e.g. 0x10+0xF0 =
			// 0x100 passes.
			int sum = 0;
			// Делаем сумму байт на шине
			for (int i = 0; i < code.Length; i++)
				sum += code[i];
			// Контрольная сумма Intel HEX является однобайтной
			return (sum & 0xff) == 0;
		}

		/// <summary>
		/// Декумпиляция прошивки в буфер
		/// </summary>
		/// <param name="lines">Строки прошивки</param>
		/// <param name="buffer">Буфер для заполнения</param>
		/// <param name="baseAddr">Базовый адрес буфера</param>
		/// <returns>Количество записанных байт</returns>
		private static int ParseFile(string[] lines, byte[] buffer, uint baseAddr)
		{
			// Старшая часть адреса
			uint upperAddr = 0;
			// ptr tracks the next expected absolute address; data records must follow it exactly,
			// so gaps or out-of-order records fail the whole file.
			uint ptr = baseAddr;

			// Проверяем каждую строку
			foreach (var s in lines)
			{
				// 11 - минимальная длина записи в символах, строка должна быть нечетной и начинаться стартовым символом ':'
				string line = s.Trim();
				// Lines that are too short, even-length or lack ':' are skipped silently rather
				// than treated as errors.
				if (line.Length < 11 || (line.Length & 1) == 0 || line[0] != ':')
					continue;
				// Декодируем строку HEX
				byte[] code = DecodeLine(line);
				// Проверка корректности
				if (code == null)
					return -1;
				// Проверяем сумму
				if (!IsValidSum(code))
					return -1;
				// Обрабатываем строку
				int len = code[0];	// Длина данных
				// Address is big-endian in the record: bytes 0x12,0x34 give 0x1234.
				int addr = code[1] * 256 + code[2];	// Младшие 16 бит адреса
				int option = code[3];	// Код операции
				switch (option)
				{
					// Data goes into buffer at ptr - baseAddr, so the image is assumed to start at
					// baseAddr; lower addresses would underflow the uint index.
					case 0:	// Данные
						// Добавок должен совпадать с адресом
						if (upperAddr + addr != ptr)
							return -1;
						// Заполняем данными
						for (int i = 0; i < len; i++)
							buffer[ptr++ - baseAddr] = code[4 + i];
						break;
					// An end-of-file record must carry no data and address 0; its return stops
					// parsing, so later lines are ignored.
					case 1:	// Конец файла
						if (len != 0 || addr != 0)
							return -1;
						// Возвращаем кол-во записанных байт
						return (int)(ptr - baseAddr);
					// Type 4 sets the upper 16 address bits, e.g. 0x0800 becomes 0x08000000.
					case 4:	// Расширенна яадресация
						upperAddr = (uint)(code[4] * 256 + code[5]) << 16;
						break;
					// Start address records are accepted but ignored; any other record type
					// rejects the file.
					case 5:	// Линейный адрес начала выполнения программы
						break;
					default:
						return -1;
				}
			}

			// Возвращаем кол-во записанных байт
			return (int)(ptr - baseAddr);
		}

		/// <summary>
		/// Загрузка и обработка файла
		/// </summary>
		/// <param name="fileName">Полный путь к файлу</param>
		/// <param name="granularity">Грануляция в байтах (располагаемый размер данных будет кратен ей)</param>
		public static byte[] Load(string fileName, int granularity)
		{
			// Сырое содержимое файла
			string[] file = File.ReadAllLines(fileName);
			// Буфер для распарсивания, не более 128K
			byte[] buffer = new byte[1024 * 128];
			// Декумпиляция содержимого в буфер
			int len = ParseFile(file, buffer, ICSP.FLASH_BASE);
			// Проверка результата
			if (len < 0)
				return null;

			// Проверяем выполнение условия кратности
			int tail = len % granularity;
			// Pads up to a multiple of granularity, e.g. len 1000 with granularity 256 gives tail
			// 24 and 1024 bytes; padding is filled with 0xFF.
			if (tail > 0)
				tail = granularity - tail;
			// Полный размер с учетом хвоста
			byte[] output = new byte[len + tail];
			// Переносим все содержимое
			Array.Copy(buffer, output, len + tail);
			// Заполняем неиспользуемую часть
			while (tail-- > 0)
				output[len++] = 0xff;

			// Формат (.HEX) успешно декумпилирован, возвращаем результат
			return output;
		}
	}
}
