// Stand-in for a Model 923 sensor card (a device this machine does not have): a Modbus RTU slave on one
// end of a serial line, answering what the program's DataRefreshController sends. It is not the card's
// firmware: it holds a register table and a flash log, and does with them what the program asks.
//
// Usage: mono Model923StandIn.exe <line> <register file> <flash file>
//   line           the serial device to open, e.g. one end of a socat pseudo-terminal pair
//   register file  lines of "register value", in decimal (e.g. "40011 31000"); every other register is 0
//   flash file     the flash log: 128-byte records, as ReadInternalLog's InterpretRaw reads them
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Model923StandIn
{
    public class StandInCard
    {
        private const byte CardCommand = 0x41;
        /// <summary>How long the card takes to load a page of its log, as a card does.</summary>
        private const int PageLoadMilliseconds = 500;
        private static readonly byte[] KnownCommands = { 0x03, 0x04, 0x05, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0F, 0x10, 0x11, 0x12 };

        private readonly Dictionary<int, ushort> _registers = new Dictionary<int, ushort>();
        private byte[] _flash;
        private int _pagePosition;
        private DateTime _pageLoaded;
        private TimeSpan _clockOffset = TimeSpan.Zero;
        private int _node = 1;
        private Stream _output;

        public static void Main(string[] args)
        {
            StandInCard card = new StandInCard();

            foreach (string line in File.ReadAllLines(args[1]).Where(l => l.Trim().Length > 0))
            {
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                card._registers[int.Parse(fields[0])] = ushort.Parse(fields[1]);
            }

            card.SetFlash(File.ReadAllBytes(args[2]));
            card.Serve(args[0]);
        }

        /// <summary>
        /// Answers the requests that come in on the line until it closes.
        /// </summary>
        private void Serve(string line)
        {
            using (FileStream input = new FileStream(line, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (this._output = new FileStream(line, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                Console.WriteLine("ready");

                List<byte> buffer = new List<byte>();
                byte[] chunk = new byte[1024];
                int count;

                while ((count = input.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.AddRange(chunk.Take(count));
                    while (TakeRequest(buffer))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first whole request off the buffer and answers it: a console line, or a Modbus
        /// frame to this node with a good CRC (any other frame gets silence).
        /// </summary>
        /// <returns>False while the request is not whole yet.</returns>
        private bool TakeRequest(List<byte> buffer)
        {
            if (buffer.Count == 0)
            {
                return false;
            }

            if (buffer[0] == '\r' || buffer[0] == '\n' || (buffer[0] >= 'a' && buffer[0] <= 'z'))
            {
                int end = buffer.IndexOf((byte)'\n');
                if (end < 0)
                {
                    return false;
                }

                string text = Encoding.ASCII.GetString(buffer.Take(end).ToArray()).Trim();
                buffer.RemoveRange(0, end + 1);
                if (text == "read flash")
                {
                    SendLogText();
                }

                return true;
            }

            if (buffer.Count < 4)
            {
                return false;
            }

            // an unknown function: drop a byte and look for the next frame
            int length = (buffer[1] == 0x03 || buffer[1] == 0x06) ? 8 : buffer[1] == CardCommand ? 6 + 2 * buffer[3] : 1;
            if (buffer.Count < length)
            {
                return false;
            }

            byte[] frame = buffer.Take(length).ToArray();
            buffer.RemoveRange(0, length);

            if (length > 1 && frame[0] == this._node && Crc(frame, length - 2) == (frame[length - 2] | frame[length - 1] << 8))
            {
                Answer(frame);
            }

            return true;
        }

        private void Answer(byte[] frame)
        {
            switch (frame[1])
            {
                case 0x03:
                    int start = 40001 + (frame[2] << 8 | frame[3]);
                    int count = frame[4] << 8 | frame[5];
                    List<byte> answer = new List<byte>() { frame[0], frame[1], (byte)(2 * count) };
                    for (int register = start; register < start + count; register++)
                    {
                        ushort value = Read(register);
                        answer.Add((byte)(value >> 8));
                        answer.Add((byte)value);
                    }

                    Send(answer);
                    break;

                case 0x06:
                    Write(40001 + (frame[2] << 8 | frame[3]), (ushort)(frame[4] << 8 | frame[5]));
                    Send(frame.Take(6).ToList());
                    break;

                case CardCommand:
                    if (KnownCommands.Contains(frame[2]))
                    {
                        int[] words = Enumerable.Range(0, frame[3]).Select(i => frame[4 + 2 * i] << 8 | frame[5 + 2 * i]).ToArray();
                        Send(new List<byte>() { frame[0], frame[1], frame[2] });
                        Command(frame[2], words);
                    }

                    break;
            }
        }

        /// <summary>
        /// Carries out a numbered command, once it has been acknowledged.
        /// </summary>
        private void Command(int command, int[] words)
        {
            DateTime now = DateTime.Now + this._clockOffset;

            switch (command)
            {
                case 0x03:
                    // date: day << 8 | month, then the year of the century, in BCD
                    DateTime date = new DateTime(2000 + FromBcd(words[1]), FromBcd(words[0] & 0xFF), FromBcd(words[0] >> 8));
                    this._clockOffset = date + now.TimeOfDay - DateTime.Now;
                    break;
                case 0x04:
                    // time: second << 8 | minute, then the hour, in BCD
                    TimeSpan time = new TimeSpan(FromBcd(words[1]), FromBcd(words[0] & 0xFF), FromBcd(words[0] >> 8));
                    this._clockOffset = now.Date + time - DateTime.Now;
                    break;
                case 0x05:
                    this._registers[40006] = (ushort)words[0];
                    break;
                case 0x0C:
                    SetFlash(new byte[0]);
                    break;
                case 0x0F:
                    SendLogText();
                    break;
                case 0x10:
                    for (int register = 40800; register <= 40909; register++)
                    {
                        this._registers[register] = 0;
                    }

                    break;
                case 0x11:
                    this._node = words[0];
                    break;
                case 0x12:
                    // a pseudo-terminal has no line speed: the new baud is only noted
                    Console.WriteLine("baud " + (words[0] | words[1] << 16));
                    break;
                default:
                    // 0x08 + channel: the ADC's scalar, one float byte in each word, lowest first
                    int scalarRegister = 40044 + 3 * (command - 0x08);
                    this._registers[scalarRegister] = (ushort)(words[1] << 8 | words[0]);
                    this._registers[scalarRegister + 1] = (ushort)(words[3] << 8 | words[2]);
                    break;
            }
        }

        /// <summary>
        /// Reads a register; the date and time registers come from the card's clock, in BCD.
        /// </summary>
        private ushort Read(int register)
        {
            DateTime now = DateTime.Now + this._clockOffset;
            ushort value;

            if (register == 40522 && DateTime.Now >= this._pageLoaded && this._registers.TryGetValue(register, out value))
            {
                this._registers[register] = (ushort)(value & ~0x02);
            }

            switch (register)
            {
                case 40002: return (ushort)(Bcd(now.Day) << 8 | Bcd(now.Month));
                case 40003: return Bcd(now.Year);
                case 40004: return (ushort)(Bcd(now.Second) << 8 | Bcd(now.Minute));
                case 40005: return (ushort)(Bcd(now.Hour) << 8);
                default: return this._registers.TryGetValue(register, out value) ? value : (ushort)0;
            }
        }

        /// <summary>
        /// Writes a register. Bit 0 of 40521 asks for the log from its start; bit 1 of 40522 puts the
        /// next page (256 registers) of the log in 40523 to 40778 and is cleared once the page has loaded.
        /// </summary>
        private void Write(int register, ushort value)
        {
            this._registers[register] = value;

            if (register == 40521 && (value & 0x01) != 0)
            {
                this._pagePosition = 0;
            }

            if (register == 40522 && (value & 0x02) != 0)
            {
                for (int i = 0; i < 256; i++)
                {
                    int at = this._pagePosition + 2 * i;
                    this._registers[40523 + i] = (ushort)(FlashByte(at) << 8 | FlashByte(at + 1));
                }

                this._pagePosition += 512;
                this._pageLoaded = DateTime.Now.AddMilliseconds(PageLoadMilliseconds);
            }
        }

        private int FlashByte(int at)
        {
            return at < this._flash.Length ? this._flash[at] : 0;
        }

        /// <summary>
        /// Holds a new flash log and gives its length, in registers, in the two size registers.
        /// </summary>
        private void SetFlash(byte[] flash)
        {
            this._flash = flash;
            this._registers[40518] = (ushort)(flash.Length / 2);
            this._registers[40519] = (ushort)(flash.Length / 2 >> 16);
        }

        /// <summary>
        /// Sends the flash log as text: each record a line of its bytes in hexadecimal.
        /// </summary>
        private void SendLogText()
        {
            StringBuilder text = new StringBuilder();

            for (int at = 0; at + 128 <= this._flash.Length; at += 128)
            {
                text.Append(string.Join(",", this._flash.Skip(at).Take(128).Select(b => b.ToString("X2")))).Append("\r\n");
            }

            byte[] bytes = Encoding.ASCII.GetBytes(text.ToString());
            this._output.Write(bytes, 0, bytes.Length);
            this._output.Flush();
        }

        private void Send(List<byte> frame)
        {
            int crc = Crc(frame, frame.Count);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            this._output.Write(frame.ToArray(), 0, frame.Count);
            this._output.Flush();
        }

        /// <summary>
        /// CRC-16/MODBUS of the first <paramref name="length"/> bytes.
        /// </summary>
        private static int Crc(IList<byte> data, int length)
        {
            int crc = 0xFFFF;

            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }

            return crc;
        }

        private static ushort Bcd(int value)
        {
            return Convert.ToUInt16(value.ToString(), 16);
        }

        private static int FromBcd(int value)
        {
            return int.Parse(value.ToString("X"));
        }
    }
}
