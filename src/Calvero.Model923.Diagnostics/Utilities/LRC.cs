namespace Calvero.Model923.Diagnostics.Utilities
{
    public static class LRC
    {
        /// <summary>
        /// http://modbus.rapidscada.net/
        /// Calculates the LRC checksum used in Modbus ASCII serial transmission mode.
        /// </summary>
        /// <param name="pucFrame">Data to calculate LRC on</param>
        /// <param name="usLen">Length of data used to determine LRC</param>
        /// <returns>The LRC checksum.</returns>
        public static byte prvucMBLRC(byte[] pucFrame, int usLen)
        {
            byte ucLRC = 0;  /* LRC char initial value */

            for (int i = 0; i < usLen; i++)
            {
                // Byte addition wraps modulo 256 in the default unchecked context.
                ucLRC += pucFrame[i];
            }

            // Two's complement of the sum, so the data bytes plus the LRC total 0 mod 256. Bytes
            // 0x01, 0x03 sum to 0x04, giving an LRC of 0xFC.
            ucLRC = (byte)~ucLRC;
            ucLRC++;
            return ucLRC;
        }
    }
}
