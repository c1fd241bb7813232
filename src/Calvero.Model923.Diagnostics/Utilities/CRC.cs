namespace Calvero.Model923.Diagnostics.Utilities
{
    public static class CRC
    {
        public static int CalcCRC16(byte[] frame, int len)
        {
            int CRC = 0xff;

            for (int i=0; i < len; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    CRC = ((CRC ^ frame[i]) >> 1);
                }
            }

            return CRC;
        }
    }
}
