using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace RalvaNix.Tests
{
    /// <summary>
    /// The radio-base stand-in (stubs/rfbase) on one port, its link and files in the working folder
    /// </summary>
    internal sealed class RfBase : IDisposable
    {
        static readonly string StubFolder = FindStubFolder();
        readonly Process _process;

        public RfBase(int port, string arguments, bool keepFlash = false)
        {
            // Refuses to start unless LD_PRELOAD names ptyfix; the exception names the script to
            // run the tests through.
            if (!(Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("ptyfix"))
            {
                throw new InvalidOperationException("Run the tests through stubs/rfbase/with-rfbase");
            }
            Port = port;
            // Removing the old .state makes the wait below see only the new process's file; .flash
            // survives only with keepFlash, so a test can seed the chip beforehand.
            File.Delete(FileName(".state"));
            File.Delete(FileName(".shots"));
            if (!keepFlash) File.Delete(FileName(".flash"));
            _process = Process.Start(new ProcessStartInfo(Path.Combine(StubFolder, "rfbase"), $"{port} {arguments}")
            {
                UseShellExecute = false,
                WorkingDirectory = Environment.CurrentDirectory,
            });
            // Both the state file and the port link must appear within the default 10 seconds, or
            // the constructor throws.
            if (!WaitFor(() => File.Exists(FileName(".state")) && File.Exists($"COM{port}")))
            {
                throw new InvalidOperationException("Radio-base stand-in did not start");
            }
        }

        public int Port { get; }

        /// <summary>
        /// The first line of .state, after its first four characters.
        /// </summary>
        public string Uid => State.Split('\n')[0].Substring(4);

        public string State => File.ReadAllText(FileName(".state"));

        public byte[] Flash => File.ReadAllBytes(FileName(".flash"));

        public string FileName(string suffix) => $"COM{Port}{suffix}";

        /// <summary>
        /// What the last poll set for a target, e.g. "mode=0 outputs=0 colour=27 sound=0 segment=42"
        /// </summary>
        public string TargetState(string target) =>
            State.Split('\n').FirstOrDefault(l => l.StartsWith(target + " "))?.Substring(target.Length + 1);

        public void Fire(string target, int team, int player) =>
            File.AppendAllText(FileName(".shots"), $"{target} {team} {player}\n");

        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Returns false only once the time has run out with the condition still false;
                // otherwise it checks again every 20 ms.
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        static string FindStubFolder()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder until one holds stubs/rfbase.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "rfbase")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs", "rfbase");
        }

        public void Dispose()
        {
            // SIGTERM, so socat removes the link and the base program sees its input end.
            Process.Start("kill", _process.Id.ToString()).WaitForExit();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
