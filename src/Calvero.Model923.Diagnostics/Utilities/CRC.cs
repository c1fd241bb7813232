/*
 * Computes a 16-bit CRC over the first len bytes of frame, starting from 0xFFFF and processing
 * each byte's bits lowest first.
 */
namespace Calvero.Model923.Diagnostics.Utilities
{
    public static class CRC
    {
        public static int CalcCRC16(byte[] frame, int len)
        {
            int CRC = 0xffff;

            for (int i=0; i < len; i++)
            {
                CRC ^= frame[i];
                for (int j = 0; j < 8; j++)
                {
                    CRC = (CRC & 1) != 0 ? (CRC >> 1) ^ 0xA001 : CRC >> 1;
                }
            }

            return CRC;
        }
    }
}
