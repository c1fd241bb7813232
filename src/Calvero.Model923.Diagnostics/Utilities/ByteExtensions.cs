using System;

namespace Calvero.Model923.Diagnostics.Utilities
{
    /// <remarks>
    /// http://technology.niagarac.on.ca/courses/comp3450/Notes/GenerateCRC16.pdf
    /// http://en.wikibooks.org/wiki/Algorithm_Implementation/Checksums/ModBus_RTU_CRC_Algorithm
    /// </remarks>
    public static class ByteExtensions
    {
        /// <summary>Converts two consecutive bytes to a unsigned 16 bit integer.</summary>
        /// <param name="value">Bye Array</param>
        /// <param name="startIndex">
        /// The start index at which the two bytes are arranged in the byte array in either big endian or little endian format.
        /// </param>
        /// <param name="isBigEndian">True if 2 Bytes are in big endian format, false otherwise.</param>
        /// <returns>A UInt16 which arranged in the machine's native endianess.</returns>
        /// <exception cref="System.ArgumentNullException">If the value byte array is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">If the start index is too large for the length of the byte array.</exception>
        public static ushort ToUInt16(this byte[] value, uint startIndex, bool isBigEndian)
        {
            // Validate that the correct amount of data is available.
            ValidateConversionParameters(value, startIndex, TypeCode.UInt16);
            // Little Endian Format
            if (!isBigEndian)
            {
                // Little-endian: the byte at startIndex is the low byte, so {0x34, 0x12} gives
                // 0x1234.
                return (ushort)((value[startIndex + 1] << 8) | value[startIndex]);
            }

            // Big-endian: the byte at startIndex is the high byte, so {0x12, 0x34} gives 0x1234.
            return (ushort)((value[startIndex] << 8) | value[startIndex + 1]);
        }

        /// <summary>Converts two consecutive bytes to a signed 16 bit integer.</summary>
        /// <param name="value">Bye Array</param>
        /// <param name="startIndex">
        /// The start index at which the two bytes are arranged in the byte array in either big endian or little endian format.
        /// </param>
        /// <param name="isBigEndian">True if 2 Bytes are in big endian format, false otherwise.</param>
        /// <returns>A Int16 which arranged in the machine's native endianess.</returns>
        /// <exception cref="System.ArgumentNullException">If the source byte array is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">If the start index is too large for the length of the byte array.</exception>
        public static short ToInt16(this byte[] value, uint startIndex, bool isBigEndian)
        {
            // Validate that the correct amount of data is available.
            ValidateConversionParameters(value, startIndex, TypeCode.Int16);

            // Little Endian Format
            if (!isBigEndian)
            {
                // The cast keeps the low 16 bits and reads bit 15 as the sign, so {0xFF, 0xFF}
                // gives -1 and {0x00, 0x80} gives -32768.
                return (short)((value[startIndex + 1] << 8) | value[startIndex]);
            }

            return (short)((value[startIndex] << 8) | value[startIndex + 1]);
        }

        /// <summary>Converts 4 consecutive bytes to a unsigned 32 bit integer.</summary>
        /// <param name="value">Bye Array</param>
        /// <param name="startIndex">
        /// The start index at which the four bytes are arranged in the byte array in either big endian or little endian format.
        /// </param>
        /// <param name="isBigEndian">True if 4 Bytes are in big endian format, false otherwise.</param>
        /// <returns>A UInt32 which arranged in the machine's native endianess.</returns>
        /// <exception cref="System.ArgumentNullException">If the source byte array is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">If the start index is too large for the length of the byte array.</exception>
        public static uint ToUInt32(this byte[] value, uint startIndex, bool isBigEndian)
        {
            // Validate that the correct amount of data is available.
            ValidateConversionParameters(value, startIndex, TypeCode.UInt32);

            // Little Endian Format
            if (!isBigEndian)
            {
                // Each byte is cast to uint before shifting so the whole expression stays uint.
                // Without the casts the mix of int and uint operands would widen to long. {0x78,
                // 0x56, 0x34, 0x12} gives 0x12345678.
                return ((uint)value[startIndex + 3] << 24) |
                         ((uint)value[startIndex + 2] << 16) |
                         ((uint)value[startIndex + 1] << 8) |
                         value[startIndex];
            }

            return ((uint)value[startIndex] << 24) |
                     ((uint)value[startIndex + 1] << 16) |
                     ((uint)value[startIndex + 2] << 8) |
                     value[startIndex + 3];
        }

        /// <summary>Converts 4 consecutive bytes to a signed 32 bit integer.</summary>
        /// <param name="value">Bye Array</param>
        /// <param name="startIndex">
        /// The start index at which the four bytes are arranged in the byte array in either big endian or little endian format.
        /// </param>
        /// <param name="isBigEndian">True if 4 Bytes are in big endian format, false otherwise.</param>
        /// <returns>A Int32 which arranged in the machine's native endianess.</returns>
        /// <exception cref="System.ArgumentNullException">If the source byte array is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">If the start index is too large for the length of the byte array.</exception>
        public static int ToInt32(this byte[] value, uint startIndex, bool isBigEndian)
        {
            // Validate that the correct amount of data is available.
            ValidateConversionParameters(value, startIndex, TypeCode.Int32);

            // Little Endian Format
            if (!isBigEndian)
            {
                // Plain int arithmetic: a top byte of 0x80 or more sets the sign bit, so {0xFF,
                // 0xFF, 0xFF, 0xFF} gives -1.
                return (value[startIndex + 3] << 24) |
                       (value[startIndex + 2] << 16) |
                       (value[startIndex + 1] << 8) |
                       value[startIndex];
            }

            return (value[startIndex] << 24) |
                   (value[startIndex + 1] << 16) |
                   (value[startIndex + 2] << 8) |
                   value[startIndex + 3];
        }

        /// <summary>Converts 4 consecutive bytes to a single precision floating point number.</summary>
        /// <param name="value">Bye Array</param>
        /// <param name="startIndex">
        /// The start index at which the four bytes are arranged in the byte array in either big endian or little endian format.
        /// </param>
        /// <param name="isBigEndian">True if 4 Bytes are in big endian format, false otherwise.</param>
        /// <returns>A single precision floating point number which arranged in the machine's native endianess.</returns>
        /// <exception cref="System.ArgumentNullException">If the source byte array is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">If the start index is too large for the length of the byte array.</exception>
        public static float ToSingle(this byte[] value, uint startIndex, bool isBigEndian)
        {
            // Validate that the correct amount of data is available.
            ValidateConversionParameters(value, startIndex, TypeCode.Single);

            // Little Endian Format, the bytes are taken in their original order.
            if (!isBigEndian)
            {
                // BitConverter reads the four bytes in the host's byte order. This branch passes
                // them unchanged and the other branch reverses them.
                return BitConverter.ToSingle(new[] { value[startIndex], value[startIndex + 1], value[startIndex + 2], value[startIndex + 3] }, 0);
            }

            // The bytes aren't in the same format as the machine, so we perform a conversion here.
            return BitConverter.ToSingle(new[] { value[startIndex + 3], value[startIndex + 2], value[startIndex + 1], value[startIndex] }, 0);
        }

        /// <summary>Convert all the data to a single string.</summary>
        /// <param name="data">The source array of bytes.</param>
        /// <returns>A hex representation of the byte data.</returns>
        public static string ToHex(this byte[] data)
        {
            // Produces upper-case byte pairs joined by hyphens, e.g. {0x0A, 0xFF} gives "0A-FF". A
            // null array throws ArgumentNullException.
            return BitConverter.ToString(data);
        }

        /// <summary>Convert all the data to a single string such that each value is represented as a 16 bit integer.</summary>
        /// <param name="data">The source array of bytes.</param>
        /// <returns>Each string in the array represetning a 16 bit integer.</returns>
        public static string ToUInt16String(this byte[] data)
        {
            // Capacity is four characters per byte because every value is padded to width 4.
            var builder = new System.Text.StringBuilder(data.Length * 4);
            foreach (var item in data)
            {
                // Each byte is written as its decimal value (0 to 255) padded on the right to 4
                // characters, e.g. 10 becomes "10  ".
                builder.Append(Convert.ToUInt16(item).ToString().PadRight(4, ' '));
            }

            return builder.ToString().ToUpper();
        }

        /// <summary>Convert the string read from the user into an array of bytes.</summary>
        /// <param name="s">Hex string read from user.</param>
        /// <remarks>http://stackoverflow.com/questions/311165/how-do-you-convert-a-byte-array-to-a-hexadecimal-string-and-vice-versa</remarks>
        /// <returns>An array of bytes converted from the string.</returns>
        public static byte[] HexStringToByteArray(this string s)
        {
            // Any failure, including null input, returns an empty array instead of throwing.
            // Callers cannot tell bad input from empty input.
            try
            {
                // Only spaces are removed. Hyphens, as in ToHex output, make Convert.ToByte throw,
                // so the result is an empty array.
                s = s.Replace(" ", "");                              // Get rid of spaces first.
                // With an odd digit count the last Substring(i, 2) throws, so the whole result
                // becomes an empty array. "0A FF" gives {0x0A, 0xFF}.
                var buffer = new byte[s.Length / 2];                    // Number of bytes to be converted
                for (int i = 0; i < s.Length; i += 2)
                {
                    buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16); // Byte at a time.
                }

                return buffer;
            }
            catch
            {
                return new byte[] { };
            }
        }

        /// <summary>Swap the endianness order of the Source.</summary>
        /// <param name="value">Source 16 bit integer.</param>
        /// <returns>The source with it's byte order swapped.</returns>
        public static UInt16 EndianSwap(this UInt16 value)
        {
            // Swaps the two bytes, e.g. 0x1234 becomes 0x3412.
            return (ushort)(((value >> 8) & 0xFF) | ((value << 8) & 0xFF00));
        }

        /// <summary>Validates that the startIndex can be used to convert the source without going out of bounds.</summary>
        /// <param name="value">The input value to be converted.</param>
        /// <param name="startIndex">The start index from which to extract the data.</param>
        /// <param name="typeCode">The data type to be converted to.</param>
        private static void ValidateConversionParameters(byte[] value, uint startIndex, TypeCode typeCode)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value", "Cannot convert because the byte array from which to extract the data is null.");
            }

            // Calculate the amound of data that needs to be converted.
            int size;
            // size is the offset of the last byte read, one less than the byte count (1 for 16-bit
            // types, 3 for 32-bit types).
            switch (typeCode)
            {
                case TypeCode.UInt16:
                    size = 1;
                    break;
                case TypeCode.Int16:
                    size = 1;
                    break;
                case TypeCode.UInt32:
                    size = 3;
                    break;
                case TypeCode.Int32:
                    size = 3;
                    break;
                case TypeCode.Single:
                    size = 3;
                    break;
                default:
                    // Only the listed type codes are supported. Every new converter must add its
                    // case here or it throws on its first call.
                    throw new NotImplementedException("Validation support for a [" + typeCode + "] has not yet been implemented.");
            }

            // Check to see if the startIndex is equal to the length.  If they are equal or greater then we will fall outside of the array.
            if ((startIndex + size) >= value.Length)
            {
                // uint plus int is evaluated as long, so the bound check cannot wrap. With a
                // 4-byte array, ToUInt32 at startIndex 0 passes (3 < 4) and at startIndex 1 throws
                // (4 >= 4).
                throw new ArgumentOutOfRangeException(
                  "startIndex",
                  "Cannot convert because startIndex is too close to the end of the array. A conversion to " + typeCode + " requires " + (size + 1) + " bytes." + Environment.NewLine + "startIndex = [" + startIndex + "], array length = [" + value.Length + "]");
            }
        }

        /// <summary>Verify whether a character has a bit set.</summary>
        /// <param name="value">The byte to inspect.</param>
        /// <param name="bitIndex">The bit position to examine.</param>
        /// <returns>True if the bit is set, false otherwise.</returns>
        public static bool BitIsSet(this byte value, int bitIndex)
        {
            if (bitIndex > 7)
            {
                throw new ArgumentOutOfRangeException("bitIndex");
            }

            // Example: 0x05 with bitIndex 2 is true, and with bitIndex 1 is false.
            return (value & (1 << bitIndex)) != 0;
        }

        /// <summary>Verify whether a 16-bit integer has a bit set.</summary>
        /// <param name="value">The 16-bit integer to inspect.</param>
        /// <param name="bitIndex">The bit position to examine.</param>
        /// <returns>True if the bit is set, false otherwise.</returns>
        public static bool BitIsSet(this ushort value, int bitIndex)
        {
            if (bitIndex > 15)
            {
                throw new ArgumentOutOfRangeException("bitIndex");
            }

            return (value & (1 << bitIndex)) != 0;
        }

        /// <summary>Create a byte where bitIndex is set to 1 while all other bits are kept.</summary>
        /// <param name="value">The byte which will be modified.</param>
        /// <param name="bitIndex">The index of the bit to set.</param>
        /// <returns>A new byte with the desired bit index set.</returns>
        public static byte SetBit(this byte value, int bitIndex)
        {
            if (bitIndex > 7)
            {
                throw new ArgumentOutOfRangeException("bitIndex");
            }

            // The int result is narrowed back to a byte, e.g. 0x01 with bitIndex 7 gives 0x81.
            return (byte)(value | (1 << bitIndex));
        }

        /// <summary>Create a 16-bit integer where bitIndex is set to 1 while all other bits are kept.</summary>
        /// <param name="value">The ushort which will be modified.</param>
        /// <param name="bitIndex">The index of the bit to set.</param>
        /// <returns>A new UInt16 with the desired bit index set.</returns>
        public static ushort SetBit(this ushort value, int bitIndex)
        {
            if (bitIndex > 15)
            {
                throw new ArgumentOutOfRangeException("bitIndex");
            }

            // Example: 0x0001 with bitIndex 15 gives 0x8001.
            return (ushort)(value | (1 << bitIndex));
        }

        /// <summary>Create a byte where bitIndex is unset.</summary>
        /// <param name="value">The byte which will be modified.</param>
        /// <param name="bitIndex">The bit index which should be unset.</param>
        /// <returns>A new byte with the desired bit unset.</returns>
        public static byte ClearBit(this byte value, int bitIndex)
        {
            if (bitIndex > 7)
            {
                throw new ArgumentOutOfRangeException("bitIndex");
            }

            // ~ produces an int with the high bits set, and the cast keeps only the low 8 bits,
            // e.g. 0xFF with bitIndex 0 gives 0xFE.
            return (byte)(value & ~(1 << bitIndex));
        }

        /// <summary>Create a 16-bit integer where bitIndex is unset.</summary>
        /// <param name="value">The ushort which will be modified.</param>
        /// <param name="bitIndex">The bit index which should be unset.</param>
        /// <returns>A new UInt16 with the desired bit unset.</returns>
        public static ushort ClearBit(this ushort value, int bitIndex)
        {
            if (bitIndex > 15)
            {
                throw new ArgumentOutOfRangeException("bitIndex");
            }

            // The cast keeps only the low 16 bits of the inverted mask, e.g. 0xFFFF with bitIndex
            // 15 gives 0x7FFF.
            return (ushort)(value & ~(1 << bitIndex));
        }

        /// <summary>Create a byte where the bit at bitIndex is toggled.</summary>
        /// <param name="value">The byte which will be modified.</param>
        /// <param name="bitIndex">The bit index which should be toggled.</param>
        /// <returns>A new byte with the desired bit toggled.</returns>
        public static byte ToggleBit(this byte value, int bitIndex)
        {
            if (bitIndex > 7)
            {
                throw new ArgumentOutOfRangeException("bitIndex");
            }

            // XOR flips only the chosen bit, e.g. 0x0F with bitIndex 3 gives 0x07.
            return (byte)(value ^ (1 << bitIndex));
        }

        /// <summary>Create a 16-bit integer where the bit at bitIndex is toggled.</summary>
        /// <param name="value">The UInt16 which will be modified.</param>
        /// <param name="bitIndex">The bit index which should be toggled.</param>
        /// <returns>A new UInt16 with the desired bit toggled.</returns>
        public static ushort ToggleBit(this ushort value, int bitIndex)
        {
            if (bitIndex > 15)
            {
                throw new ArgumentOutOfRangeException("bitIndex");
            }

            // Example: 0x0000 with bitIndex 8 gives 0x0100.
            return (ushort)(value ^ (1 << bitIndex));
        }
    }
}
