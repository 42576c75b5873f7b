using System;
using System.IO;
using System.Threading;

namespace RalvaNix.Core
{
	public static class Program
	{
		/// <summary>
		/// СОМ-Порт для связи
		/// </summary>
		static int ComPort = -1;
		/// <summary>
		/// Путь к файлу прошивки
		/// </summary>
		static string FirmwareSource = null;
		/// <summary>
		/// Номер мишени для тестирования работы
		/// </summary>
		static int TargetID = -1;

		/// <summary>
		/// Драйвер устройства связи
		/// </summary>
		static RadioFrequencyDevice device;

		/// <summary>
		/// The caller upper-cases the argument first, so "com7" is accepted; only ports 1..99 pass.
		/// </summary>
		static bool TryParseAsPort(string arg)
		{
			// Формат 'COMxx'
			if (String.CompareOrdinal(arg, 0, "COM", 0, 3) != 0)
				return false;
			// Проверка диапазона
			int port;
			if (!int.TryParse(arg.Substring(3), out port))
				return false;
			if (port < 1 || port > 99)
				return false;
			// Полный успех
			ComPort = port;
			return true;
		}

		/// <summary>
		/// Any syntactically valid path ending in .hex is accepted; whether the file exists is not
		/// checked.
		/// </summary>
		static bool TryParseAsFilename(string arg)
		{
			// Не корректные символы пути
			if (arg.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return false;
			// Не корректные символы имени файла
			if (Path.GetFileName(arg).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				return false;
			// Файл с другим расширением не подходит
			if (Path.GetExtension(arg).ToLowerInvariant() != ".hex")
				return false;
			// Проверка на существования не выполняем чтобы не затягивать
			FirmwareSource = arg;
			return true;
		}

		/// <summary>
		/// Проверка корректности номера
		/// </summary>
		/// <param name="arg">Строка с возможным номером</param>
		/// <returns>true - номер корректен, и установлен в TargetID</returns>
		static bool TryParseAsID(string arg)
		{
			// Формат a(a).b (например 22.1)
			// Минимальный формат
			if (arg.Length < 3 || arg.Length > 4)
				return false;
			// Разделитель должен быть на 2-му или 3-м символе
			int ptr = arg.IndexOf('.');
			// Rejects a dot at the start or end, so both target number and channel are non-empty.
			if (ptr <= 0 || ptr == arg.Length - 1)
				return false;
			// Номер мишени
			string numberText = arg.Substring(0, ptr);
			// Канал
			string channelText = arg.Substring(ptr + 1);
			// Перекодировка
			int number;
			if (!int.TryParse(numberText, out number))
				return false;
			int channel;
			if (!int.TryParse(channelText, out channel))
				return false;
			// Проверка корректности на соответствие документации
			if (number < 1 || number > 50 || channel <= 0 || channel > 5)
				return false;
			// Все нормально
			TargetID = channel + (number * 256);
			// Target number goes in the high byte and channel in the low byte: "22.1" gives
			// 22*256+1 = 5633.
			return true;
		}

		static void ProgramCore(string[] args)
		{
			string appName = "RalvaNix";
			foreach (var arg in args)
			{
				// Parsers are tried in order port, file, ID; the first match wins and sets its
				// static field.
				if (!TryParseAsPort(arg.ToUpperInvariant()) && !TryParseAsFilename(arg) && !TryParseAsID(arg.Trim()))
				{
					Console.WriteLine("Invalid argument '{0}'", arg);
					Console.WriteLine("Usage: {0} ComPort [Firmware] [TargetID]", appName);
					return;
				}
			}
			// Отображение подсказки
			if (ComPort <= 0 || (FirmwareSource == null && TargetID == -1))
			{
				Console.WriteLine("Select firmware update or target number to test");
				Console.WriteLine("Usage: {0} ComPort [Firmware] [TargetID]", appName);
				return;
			}
			// Обработка опций
			Console.WriteLine();
			Console.WriteLine("COM Port: COM{0}", Program.ComPort);
			// Подключение аппаратуры
			device = new RadioFrequencyDevice(Program.ComPort);
			if (!device.Init())
			{
				Console.WriteLine("Serial port not ready");
				return;
			}
			var core = new RadioFrequencyCore(device);
			// Прошивка
			if (FirmwareSource != null)
			{
				Console.WriteLine("Firmware: {0}", FirmwareSource);
				var result = core.UpdateFirmware(FirmwareSource);
				Console.WriteLine(result.Ok ? "Firmware updated" : $"Firmware update failed: {result.Message}");
			}
			// Опрос мишени: канал в младшем байте, номер мишени выше
			if (TargetID != -1)
			{
				var connect = core.Connect();
				if (!connect.Connected)
				{
					Console.WriteLine("Controller not answering: {0}", connect.Message ?? connect.Response.Message);
					return;
				}
				Console.WriteLine(core.Information);
				var target = core.CreateTarget(new TargetDeviceId(TargetID & 0xFF, TargetID >> 8));
				target.ShotReceived += (t, team, id) => Console.WriteLine("Shot: target {0}, team {1}, player {2}", t.TargetDeviceId, team, id);
				target.TargetInfoChanged += (t, battery, duration, quality) =>
					Console.WriteLine("Target {0}: battery {1}, request {2} ms, radio {3}%", t.TargetDeviceId, battery, duration, quality);
				var run = core.Run(new System.Collections.Generic.List<IRadioFrequencyTarget> { target });
				if (!run.Ok)
				{
					Console.WriteLine("Polling failed: {0}", run.Message);
					return;
				}
				Console.WriteLine("Polling target {0}, press Enter to stop", target.TargetDeviceId);
				Console.ReadLine();
				core.Stop();
				Console.WriteLine("Stopped");
			}
		}

		/// <summary>
		/// Завершение работы с оборудованием
		/// </summary>
		static void Shutdown()
		{
			// Освобождаем устройство связи
			if (device != null)
			{
				// Сброс порта
				device.Shutdown();
			}
		}

		[STAThread]
		static void Main(string[] args)
		{
			Program.RunTest(args);
		}
		
		public static void RunTest(string[] args = null)
		{
			// "Com7" is upper-cased during parsing, so it matches the COM port format. The
			// defaults serve only when no argument is given.
			string[] arguments = args != null && args.Length > 0 ? args : new string[] { "Com7", "1.1" };			// Параметры по умолчанию
			// Регистрация перехвата закрытия
			Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);
			// Перебрасываем обработку аргументов в защищенный блок
			try
			{
				ProgramCore(arguments);
			}
			catch (Exception exc)
			{
				Console.WriteLine("FAULT <{0}>: {1}", exc.GetType().ToString(), exc.Message);
			}
			// Не закрываем окно консоли до нажатия клавиши
			Console.ReadLine();
		}

		/// <summary>
		/// Обработка запроса на уничтожение
		/// </summary>
		/// <param name="sender">Источник события</param>
		/// <param name="e">Параметры события</param>
		private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
		{
			// Не отменяем завершение процесса
			e.Cancel = false;
			// Освобождаем оборудование
			Shutdown();
			// Индикация
			Thread.Sleep(100);
			// Resources are released before the process ends, because Cancel stays false.
			Console.WriteLine("Stopped");
		}
	}
}
