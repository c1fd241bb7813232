using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Calvero.Model923.Diagnostics.Tests
{
    /// <summary>
    /// A serial line (a socat pair of pseudo-terminals) with the stand-in card on its far end,
    /// answering from a register file and a flash file written here. Port is the near end.
    /// </summary>
    public sealed class StandInLine : IDisposable
    {
        /// <summary>
        /// A GUID name gives each instance its own directory, so parallel tests share no links or
        /// files.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "m923-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;
        private readonly Process _card;

        /// <summary>The line alone, for a test that plays the card on CardEnd.</summary>
        public StandInLine()
        {
            Directory.CreateDirectory(this._directory);
            this.Port = Path.Combine(this._directory, "A");
            this.CardEnd = Path.Combine(this._directory, "B");
            this._socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + this.Port + " pty,raw,echo=0,link=" + this.CardEnd) { UseShellExecute = false });
            // Polls up to 100 times at 50 ms, about five seconds, for socat to create both links.
            for (int i = 0; i < 100 && !(File.Exists(this.Port) && File.Exists(this.CardEnd)); i++)
            {
                Thread.Sleep(50);
            }
        }

        public StandInLine(IDictionary<int, ushort> registers, byte[] flash) : this()
        {
            // One line per register, address then value, separated by a space.
            File.WriteAllLines(Path.Combine(this._directory, "registers.txt"), registers.Select(r => r.Key + " " + r.Value));
            File.WriteAllBytes(Path.Combine(this._directory, "flash.bin"), flash);

            string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Model923StandIn.exe");
            // The file names are relative and resolve against WorkingDirectory.
            this._card = Process.Start(new ProcessStartInfo("mono", standIn + " " + this.CardEnd + " registers.txt flash.bin")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = this._directory
            });
            if (this._card.StandardOutput.ReadLine() != "ready")
            {
                Dispose();
                throw new InvalidOperationException("the stand-in card did not start");
            }
        }

        public string Port { get; private set; }

        public string CardEnd { get; private set; }

        public string FilePath(string name)
        {
            return Path.Combine(this._directory, name);
        }

        public void Dispose()
        {
            // _card is null after the plain constructor, hence the filter.
            foreach (Process process in new[] { this._card, this._socat }.Where(p => p != null))
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }

                // Waiting for each exit means the directory is deleted only after both processes
                // have ended.
                process.WaitForExit();
            }

            Directory.Delete(this._directory, true);
        }
    }
}
