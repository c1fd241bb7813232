using System;
using System.Collections.Generic;
using System.Linq;
using Calvero.Model923.Diagnostics.Modbus;

namespace Calvero.Model923.Diagnostics.Tests
{
    /// <summary>
    /// Register values laid out as the card holds them.
    /// </summary>
    public static class Registers
    {
        /// <summary>A tag group of consecutive holding registers, as in Model923Card's register map.</summary>
        public static TagGroup Group(int first, int count)
        {
            // The addresses go into the group in ascending order, so tag index i is register first
            // + i.
            return new TagGroup(Enumerable.Range(first, count).Select(r => (ITag)new ModbusTag((ushort)r, MBRegType.Holding)));
        }

        /// <summary>The two registers of a float, the first holding its lower bytes.</summary>
        public static ushort[] Float(float value)
        {
            byte[] b = BitConverter.GetBytes(value);
            // BitConverter uses the machine's byte order; on a little-endian machine, 1.0f
            // (0x3F800000) gives { 0x0000, 0x3F80 }.
            return new[] { (ushort)(b[1] << 8 | b[0]), (ushort)(b[3] << 8 | b[2]) };
        }

        /// <summary>The eight registers of a board info text, two characters each, the first in bits 15:8.</summary>
        public static ushort[] Text(string text)
        {
            // Shorter text is padded with NUL to 16 characters. Characters past the sixteenth are
            // ignored, so "AB" gives 0x4142 followed by seven zeros.
            char[] chars = text.PadRight(16, '\0').ToCharArray();
            return Enumerable.Range(0, 8).Select(i => (ushort)(chars[2 * i] << 8 | chars[2 * i + 1])).ToArray();
        }

        /// <summary>The four date and time registers, 40002 to 40005, in BCD.</summary>
        public static ushort[] Clock(DateTime time)
        {
            // The decimal digits are read as hex, so 59 becomes 0x59.
            Func<int, int> bcd = v => Convert.ToInt32(v.ToString(), 16);
            // Day and month share a register, as do second and minute. The year fills a whole
            // register, and the hour's low byte is zero.
            return new[] { (ushort)(bcd(time.Day) << 8 | bcd(time.Month)), (ushort)bcd(time.Year),
                           (ushort)(bcd(time.Second) << 8 | bcd(time.Minute)), (ushort)(bcd(time.Hour) << 8) };
        }

        public static void Set(this TagGroup group, int index, params ushort[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                group.Tags[index + i].Value = values[i];
            }
        }

        /// <summary>
        /// Existing keys are overwritten, and values land on consecutive registers starting at
        /// register.
        /// </summary>
        public static void Set(this IDictionary<int, ushort> registers, int register, params ushort[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                registers[register + i] = values[i];
            }
        }
    }
}
