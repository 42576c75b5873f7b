/*
 * Keeps an in-memory list of timestamped messages, hands each raw message to the NewMessage
 * subscriber and appends it, without a timestamp, to a daily UTF-8 file in the log directory.
 * Write swallows every exception.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace RalvaNix.Core
{
    public static class DebugLog
    {
        public static List<string> Messages { get; } = new List<string>();

        public static Action<string> NewMessage;

        public static void Write(string message)
        {
            try
            {
                Messages.Add($"{DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss")} - {message}");
                // The entry is already in Messages, so it stays there even if the handler or the
                // file write throws.
                NewMessage?.Invoke(message);
                WriteToFile(message);
            }
            catch (Exception)
            {
            }
        }

        static void WriteToFile(string message)
        {
            var file = Path.Combine(PathManager.RalvaNixLogDirectory, $"Log_{DateTime.Now.ToString("yyyy.MM.dd")}.txt");
            File.AppendAllLines(file, new[] { message }, Encoding.UTF8);
        }
    }
}
