using System.Runtime.InteropServices;

namespace Calvero.Model923.Diagnostics.Utilities.Unions
{
    /// <summary>
    /// A float laid over its four bytes, Byte0 the lowest, as the card stores it in two registers.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FloatUnion
    {
        [FieldOffset(0)]
        public float Value;

        [FieldOffset(0)]
        public byte Byte0;

        [FieldOffset(1)]
        public byte Byte1;

        [FieldOffset(2)]
        public byte Byte2;

        [FieldOffset(3)]
        public byte Byte3;

        public byte[] ToByteArray()
        {
            return new byte[] { this.Byte0, this.Byte1, this.Byte2, this.Byte3 };
        }
    }
}
