/*
 * Checks the bytes DataRefreshController puts on the line, with the test acting as the card: it
 * opens the card end of a StandInLine, reads the request that ModBusRead sends and writes an
 * answer back. The same read runs twice, first with a corrupted answer and then with a good one.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Calvero.Model923.Diagnostics.Modbus;
using Calvero.Model923.Diagnostics.Utilities;
using Xunit;

namespace Calvero.Model923.Diagnostics.Tests
{
    /// <summary>
    /// DataRefreshController's frames, checked on the line itself, the test playing the card.
    /// </summary>
    public class DataRefreshControllerTests
    {
        [Fact]
        public void ReadSendsAFunction03FrameAndLosesAnAnswerWithABadCrc()
        {
            using (StandInLine line = new StandInLine())
            using (FileStream fromMaster = new FileStream(line.CardEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream toMaster = new FileStream(line.CardEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                // The 7 is the node address: it comes back as the request's first byte.
                DataRefreshController controller = new DataRefreshController(line.Port, 1000, 7, 1000, new List<TagGroup>(), 115200);
                byte[] request = new byte[8];

                foreach (bool goodCrc in new[] { false, true })
                {
                    Task<byte[]> read = Task.Run(() => controller.ModBusRead(MBRegType.Holding, 40011, 1));
                    for (int got = 0; got < 8; )
                    {
                        got += fromMaster.Read(request, got, 8 - got);
                    }

                    // Register 40011 is sent as offset 0x000A from 40001, with a count of 1.
                    Assert.Equal(new byte[] { 7, 0x03, 0x00, 0x0A, 0x00, 0x01 }, new List<byte>(request).GetRange(0, 6));
                    Assert.Equal(CRC.CalcCRC16(request, 6), request[6] | request[7] << 8);

                    byte[] answer = { 7, 0x03, 2, 0x12, 0x34, 0, 0 };
                    // Flipping bit 0 of a correct CRC makes the first answer fail its check, so
                    // that read returns null; the CRC goes low byte first.
                    int crc = CRC.CalcCRC16(answer, 5) ^ (goodCrc ? 0 : 1);
                    answer[5] = (byte)crc;
                    answer[6] = (byte)(crc >> 8);
                    toMaster.Write(answer, 0, answer.Length);
                    toMaster.Flush();

                    Assert.Equal(goodCrc ? new byte[] { 0x12, 0x34 } : null, read.Result);
                }

                controller.SerialPort.Close();
            }
        }
    }
}
