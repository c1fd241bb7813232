/*
 * Checks the utility helpers with no serial line: the expression parser and the equation builder
 * that validates with it, the Modbus CRC and LRC checksums, the byte and bit extension methods,
 * the sequence comparer, and the grouping of tags into runs of consecutive addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvero.Model923.Diagnostics.Modbus;
using Calvero.Model923.Diagnostics.Utilities;
using Xunit;

namespace Calvero.Model923.Diagnostics.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// Cases cover precedence, left-to-right subtraction and division (10/4 = 2.5, minus 1,
        /// minus 1 = 0.5), right-associative powers (2^(3^2) = 2^9 = 512), unary minus binding
        /// looser than ^ (-(2^2) = -4) and after an operator, base-10 log with ln (4 + 2 + 0 = 6),
        /// trig in degrees (1 + 1 + 1 = 3) and exponent notation.
        /// </summary>
        [Theory]
        [InlineData("1+2*3", 7)]
        [InlineData("(1+2)*3", 9)]
        [InlineData("10/4-1-1", 0.5)]
        [InlineData("2^3^2", 512)]
        [InlineData("-2^2", -4)]
        [InlineData("2*-3", -6)]
        [InlineData("sqrt(16) + log(100) + ln(1)", 6)]
        [InlineData("sin(90)+cos(0)+tan(45)", 3)]
        [InlineData("1E-05*100000", 1)]
        public void MathParserEvaluatesInDegrees(string expression, double value)
        {
            // false selects degrees; results must match to nine decimal places.
            Assert.Equal(value, new MathParser().Parse(expression, false), 9);
        }

        [Fact]
        public void MathParserTakesRadiansAndRejectsMalformedExpressions()
        {
            MathParser parser = new MathParser();

            // true selects radians, so sin of π/2 is 1.
            Assert.Equal(1, parser.Parse("sin(1.5707963267948966)", true), 9);
            // Empty input, a dangling operator, unbalanced brackets on either side, a leading
            // binary operator, an unknown function and a function without brackets must each throw
            // FormatException.
            foreach (string malformed in new[] { "", "2+", "(1+2", "1+2)", "*2", "foo(2)", "sqrt 4" })
            {
                Assert.Throws<FormatException>(() => parser.Parse(malformed, true));
            }
        }

        [Fact]
        public void EquationBuilderAddsDeletesClearsAndValidatesOnSave()
        {
            EquationBuilder builder = new EquationBuilder("");

            builder.AddOperation.Execute("ADC");
            builder.AddOperation.Execute("*2+");
            // A null operand adds nothing, so the expression stays ADC*2+.
            builder.AddOperation.Execute(null);
            Assert.Equal("ADC*2+", builder.MyExpression);

            // Saving with a trailing + fails validation and leaves the status short of Save
            // Complete.
            builder.SaveExpressionCommand.Execute(null);
            Assert.False(builder.IsExpressionOk);
            Assert.NotEqual("Save Complete", builder.StatusMessage);

            // Deleting removes the trailing +, leaving ADC*2, which validates and saves.
            builder.DelOperation.Execute(null);
            builder.SaveExpressionCommand.Execute(null);
            Assert.True(builder.IsExpressionOk);
            Assert.Equal("Save Complete", builder.StatusMessage);

            builder.ClrOperation.Execute(null);
            Assert.Equal("", builder.MyExpression);
        }

        [Fact]
        public void CrcIsModbusCrc16()
        {
            // read 10 holding registers from address 0 of node 1: the frame ends C5 CD
            Assert.Equal(0xCDC5, CRC.CalcCRC16(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, 6));
        }

        [Fact]
        public void LrcIsTheTwosComplementOfTheByteSum()
        {
            // Bytes 01+03+00+00+00+0A sum to 0x0E and 0x100 − 0x0E = 0xF2; the 0xFF past the
            // length of 6 is not counted. Then 0x80 + 0x7F = 0xFF, whose two's complement is 0x01.
            Assert.Equal(0xF2, LRC.prvucMBLRC(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xFF }, 6));
            Assert.Equal(0x01, LRC.prvucMBLRC(new byte[] { 0x80, 0x7F }, 2));
        }

        [Fact]
        public void ByteExtensionsConvertInBothByteOrders()
        {
            byte[] bytes = { 0x12, 0x34, 0x56, 0x78 };

            // true reads big-endian (12 34 → 0x1234) and false little-endian (→ 0x3412).
            Assert.Equal(0x1234, bytes.ToUInt16(0, true));
            Assert.Equal(0x3412, bytes.ToUInt16(0, false));
            // 0xFFFE read signed is −2.
            Assert.Equal(-2, new byte[] { 0xFF, 0xFE }.ToInt16(0, true));
            Assert.Equal(0x12345678u, bytes.ToUInt32(0, true));
            Assert.Equal(0x78563412, bytes.ToInt32(0, false));
            // 40 20 00 00 is IEEE 754 for 2.5 (1.25 × 2¹), given in each byte order.
            Assert.Equal(2.5f, new byte[] { 0x40, 0x20, 0x00, 0x00 }.ToSingle(0, true));
            Assert.Equal(2.5f, new byte[] { 0x00, 0x00, 0x20, 0x40 }.ToSingle(0, false));
            // Four bytes from offset 1 would run past the four-byte array.
            Assert.Throws<ArgumentOutOfRangeException>(() => bytes.ToUInt32(1, true));
            Assert.Throws<ArgumentNullException>(() => ((byte[])null).ToUInt16(0, true));
        }

        [Fact]
        public void ByteExtensionsFormatParseAndSwap()
        {
            Assert.Equal(new byte[] { 0x01, 0x0A, 0xFF }, "01 0A ff".HexStringToByteArray());
            // Non-hex input yields an empty array rather than an exception.
            Assert.Empty("zz".HexStringToByteArray());
            Assert.Equal("01-0A-FF", new byte[] { 0x01, 0x0A, 0xFF }.ToHex());
            // Each byte is written in decimal, left-aligned in a four-character field.
            Assert.Equal("1   10  255 ", new byte[] { 0x01, 0x0A, 0xFF }.ToUInt16String());
            Assert.Equal(0x3412, ((ushort)0x1234).EndianSwap());
        }

        [Fact]
        public void ByteExtensionsSetClearToggleAndTestBits()
        {
            // Bits count from 0 at the least significant end, so setting bit 1 of 0x0100 gives
            // 0x0102.
            Assert.Equal(0x0102, ((ushort)0x0100).SetBit(1));
            Assert.Equal(0x0100, ((ushort)0x0102).ClearBit(1));
            Assert.Equal(0x0006, ((ushort)0x0004).ToggleBit(1));
            Assert.True(((ushort)0x8000).BitIsSet(15));
            Assert.False(((ushort)0x8000).BitIsSet(14));
            Assert.Equal(0x81, ((byte)0x01).SetBit(7));
            Assert.Equal(0x00, ((byte)0x80).ClearBit(7));
            Assert.Equal(0x03, ((byte)0x01).ToggleBit(1));
            Assert.True(((byte)0x04).BitIsSet(2));
            // Bit 16 of a ushort and bit 8 of a byte are out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((ushort)0).SetBit(16));
            Assert.Throws<ArgumentOutOfRangeException>(() => ((byte)0).BitIsSet(8));
        }

        [Fact]
        public void EnumerableComparerComparesElementWiseThenByLength()
        {
            EnumerableComparer<int> comparer = new EnumerableComparer<int>();

            // The first differing element decides; on an equal prefix the longer sequence is
            // greater, so empty sorts before any element.
            Assert.True(comparer.Compare(new[] { 1, 2 }, new[] { 1, 3 }) < 0);
            Assert.True(comparer.Compare(new[] { 1, 2, 0 }, new[] { 1, 2 }) > 0);
            Assert.True(comparer.Compare(new int[0], new[] { 0 }) < 0);
            // Arrays and lists with equal elements compare equal.
            Assert.Equal(0, comparer.Compare(new[] { 4, 5 }, new List<int> { 4, 5 }));
            // With a reversed element comparer (b − a), 1 against 2 gives 1, so the sequence order
            // reverses too.
            Assert.True(new EnumerableComparer<int>(Comparer<int>.Create((a, b) => b - a)).Compare(new[] { 1 }, new[] { 2 }) > 0);
        }

        [Fact]
        public void GroupConsecutiveTagsSplitsAtGapsInAddressOrder()
        {
            // Addresses are given out of order to show grouping sorts them first.
            TagGroup group = new TagGroup(new[] { 40003, 40001, 40002, 40010, 40011, 40020 }
                .Select(a => (ITag)new ModbusTag((ushort)a, MBRegType.Holding)));

            List<List<int>> runs = group.GroupConsecutiveTags().Select(r => r.Select(t => (int)t.Address).ToList()).ToList();

            // A run breaks wherever the next address is not the previous one plus 1: 40001–40003,
            // 40010–40011, then 40020 alone.
            Assert.Equal(new[] { 40001, 40002, 40003 }, runs[0]);
            Assert.Equal(new[] { 40010, 40011 }, runs[1]);
            Assert.Equal(new[] { 40020 }, runs[2]);
            Assert.Equal(3, runs.Count);
        }
    }
}
