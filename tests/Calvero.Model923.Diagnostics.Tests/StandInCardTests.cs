using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Calvero.Model923.Diagnostics.Modbus;
using Xunit;

namespace Calvero.Model923.Diagnostics.Tests
{
    /// <summary>
    /// The card's jobs end to end: Model923Card, as the program creates it, against the stand-in card.
    /// </summary>
    public class StandInCardTests : IDisposable
    {
        private readonly StandInLine _line;
        private readonly Model923Card _card;

        public StandInCardTests()
        {
            // Keys are holding register addresses; 40007's raw count of 569 is what the first test
            // expects as 569 × 0.0058 ≈ 3.30 on the 3.3 V reading.
            Dictionary<int, ushort> registers = new Dictionary<int, ushort>() { { 40007, 569 }, { 40011, 0x1902 } };
            // Text fills the eight registers from 40246, read back as the assembly number; Float
            // fills 40800 and 40801 with 12.5, read back as shock event 1's maximum.
            registers.Set(40246, Registers.Text("923-0101-00"));
            registers.Set(40800, Registers.Float(12.5f));

            // four records of the flash log: one page; each starts with its BCD time stamp
            byte[] flash = new byte[512];
            // Records sit 128 bytes apart, so four fill the 512-byte page; only each first byte
            // differs, so the streamed file's first line starts 30 and its last starts 33.
            for (int record = 0; record < 4; record++)
            {
                new byte[] { (byte)(0x30 + record), 0x45, 0x09, 0x15, 0x07, 0x26 }.CopyTo(flash, 128 * record);
            }
            // Offset 6 is the first byte after the six-byte stamp; the internal-log test expects
            // this value as the third field of the second record's line.
            BitConverter.GetBytes(3.3f).CopyTo(flash, 128 + 6);    // the second record's 3.3 V rail maximum

            this._line = new StandInLine(registers, flash);
            this._card = new Model923Card(this._line.Port, 1, 200, 115200);
            // The log file lands in the line's temp directory, so it is removed with it.
            this._card.FileName = this._line.FilePath("flash.csv");
        }

        public void Dispose()
        {
            // Polling stops before its port closes, and the port closes before the line kills both
            // processes and deletes the directory.
            this._card.DRController.StopDataRefresh();
            this._card.DRController.SerialPort.Close();
            this._line.Dispose();
        }

        /// <summary>
        /// Waits until the card's models have been told twice that their registers were read again,
        /// so that what they show was read after anything done before.
        /// </summary>
        private void WaitForReadings()
        {
            using (SemaphoreSlim refreshed = new SemaphoreSlim(0))
            {
                // An empty property name means every property changed, taken here as one finished
                // refresh; the semaphore counts releases, so one fired before Wait is not lost.
                PropertyChangedEventHandler handler = (o, e) => { if (e.PropertyName == "") refreshed.Release(); };
                this._card.SensorData.PropertyChanged += handler;
                // Each wait allows 15 s, and && skips the second when the first times out.
                bool twice = refreshed.Wait(15000) && refreshed.Wait(15000);
                // The handler is removed before asserting, so a failure leaves nothing subscribed
                // to the disposed semaphore.
                this._card.SensorData.PropertyChanged -= handler;
                Assert.True(twice, "the readings were not refreshed");
            }
        }

        [Fact]
        public void ReadingsCarryTheCardsValuesAndTheBoardsAssemblyNumberChoosesTheTemperatureFormula()
        {
            // The port is already open from the constructor; polling begins only with
            // StartDataRefresh.
            Assert.True(this._card.DRController.SerialPort.IsOpen);
            this._card.DRController.StartDataRefresh();
            WaitForReadings();

            Assert.InRange(this._card.SensorData.Date, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
            Assert.Equal(569 * 0.0058, this._card.SensorData.Voltage33.voltage.Measured, 9);
            // The same text reaches both BoardInfo and SensorData, and per the test name it
            // selects the formula behind the 25.5 temperature below.
            Assert.Equal("923-0101-00", this._card.BoardInfo.AssemblyNumber);
            Assert.Equal("923-0101-00", this._card.SensorData.assemblyNo);
            Assert.Equal(25.5, this._card.SensorData.Temperature.temp.Measured, 9);
            Assert.Equal(12.5, this._card.ShockEvent1Data.MaxShock.Measured);
            Assert.Equal(256u, this._card.FlashStatus.LogFileSize);
        }

        [Fact]
        public void SyncClocksSetsTheCardsClockToThePCs()
        {
            this._card.DRController.StartDataRefresh();
            // A raw command moves the card's clock far from the PC's; the year check confirms it
            // took, so the final in-range check can pass only through SyncClocks.
            Assert.True(this._card.DRController.RTUCommand(0x03, 0x0101, 0x0099));
            WaitForReadings();
            Assert.Equal(2099, this._card.SensorData.Date.Year);

            Assert.True(this._card.SyncClocks());
            WaitForReadings();

            Assert.InRange(this._card.SensorData.Date, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
        }

        [Fact]
        public void CardSettingsShowInTheReadingsThatFollow()
        {
            this._card.DRController.StartDataRefresh();

            // All four changes precede one wait; index 1 of the scalar update shows up as
            // ADC2Scalar, and the two clears zero the shock maximum and log size set up in the
            // constructor.
            this._card.UpdateLogIntvl("15");
            this._card.UpdateADCScalar("2.5", 1);
            Assert.True(this._card.ClearShockEvent());
            this._card.ClearFlash();
            WaitForReadings();

            Assert.Equal(15, this._card.SensorData.LogInterval);
            Assert.Equal(2.5f, this._card.SensorData.ADC2Scalar);
            Assert.Equal(0, this._card.ShockEvent1Data.MaxShock.Measured);
            Assert.Equal(0u, this._card.FlashStatus.LogFileSize);
        }

        [Fact]
        public void PollingGoesOnAtTheNewNodeAndBaud()
        {
            this._card.DRController.StartDataRefresh();

            // The voltage check after the change shows the card still answers at the new node and
            // baud, not merely that the settings were stored.
            this._card.UpdateMDNode("2");
            this._card.UpdateBaud(9600);
            WaitForReadings();

            Assert.Equal(2, this._card.DRController.ModbusNode);
            Assert.Equal(9600, this._card.DRController.SerialPort.BaudRate);
            Assert.Equal(569 * 0.0058, this._card.SensorData.Voltage33.voltage.Measured, 9);
        }

        [Fact]
        public void CommandToASilentNodeFailsAndPollingCarriesOn()
        {
            this._card.DRController.StartDataRefresh();
            // Nothing answers at node 9, so the command returns false; restoring node 1 and
            // reading the shock maximum again shows polling outlived the failure.
            this._card.DRController.ModbusNode = 9;

            Assert.False(this._card.DRController.RTUCommand(0x10));

            this._card.DRController.ModbusNode = 1;
            WaitForReadings();
            Assert.Equal(12.5, this._card.ShockEvent1Data.MaxShock.Measured);
        }

        [Fact]
        public void ReadInternalLogWritesTheRecordsUnderTheHeader()
        {
            this._card.DRController.StartDataRefresh();
            WaitForReadings();

            // the card takes a moment to load each page; numbers are written alike where the decimal mark is a comma
            bool read = false;
            // Under de-DE a culture-sensitive format of 3.3 would read 3,3 and split into an extra
            // column; the equal field count and the 3.3 field below catch that.
            Cultures.Run("de-DE", () => read = this._card.ReadInternalLog());
            Assert.True(read);

            string[] lines = File.ReadAllLines(this._card.FileName);
            Assert.StartsWith("Date,Time,", lines[0]);
            Assert.Equal(lines[0].Split(',').Length, lines[1].Split(',').Length);
            // The column is found by its header name, so this holds wherever Card Status sits in
            // the row.
            Assert.Equal("UNKNOWN", lines[1].Split(',')[Array.IndexOf(lines[0].Split(','), "Card Status")]);
            Assert.StartsWith("15/07/2026,09:45:30,", lines[1]);
            Assert.StartsWith("15/07/2026,09:45:31,3.3,", lines[2]);
            Assert.StartsWith("15/07/2026,09:45:33,", lines[4]);
        }

        [Fact]
        public void StreamedFlashLogIsWrittenToTheFile()
        {
            this._card.DRController.StartDataRefresh();
            WaitForReadings();

            // Both reading paths run in turn; deleting the file first makes each count reflect
            // that read alone.
            foreach (Action read in new Action[] { this._card.ReadFlashLogRTU, this._card.ReadFlashLog })
            {
                File.Delete(this._card.FileName);
                read();
                WaitForFlashRead();

                string[] lines = File.ReadAllLines(this._card.FileName);
                // One line per record and no header, unlike the internal log.
                Assert.Equal(4, lines.Length);
                // Each line starts with the record's bytes as comma-separated two-digit hex, so
                // the stamp appears as stored.
                Assert.StartsWith("30,45,09,15,07,26,00,", lines[0]);
                Assert.StartsWith("33,45,09,15,07,26,00,", lines[3]);
                Assert.False(this._card.DRController.FlashReadInProgressFlag);
            }

            // Confirms polling resumes after both streamed reads.
            WaitForReadings();
        }

        /// <summary>
        /// Runs the dispatcher, whose timer collects the streamed log, until the read is complete.
        /// </summary>
        private void WaitForFlashRead()
        {
            // PushFrame runs this thread's dispatcher loop, which the timers need to tick, and
            // returns once Continue is false, set either by completion or by the 60 s timeout.
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer timeout = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(60) };
            PropertyChangedEventHandler handler = (o, e) =>
            {
                // Any property change triggers this check of the status message.
                if (this._card.FlashReadStatusMessage.StartsWith("Read Complete"))
                {
                    frame.Continue = false;
                }
            };
            timeout.Tick += (o, e) => frame.Continue = false;
            this._card.PropertyChanged += handler;
            timeout.Start();

            Dispatcher.PushFrame(frame);

            timeout.Stop();
            this._card.PropertyChanged -= handler;
            // Completion and timeout both end the frame; this assert tells them apart.
            Assert.StartsWith("Read Complete", this._card.FlashReadStatusMessage);
        }

        [Fact]
        public void AfterAReconnectTheReadingsFollowTheNewControllerAndTheOldPortIsClosed()
        {
            this._card.DRController.StartDataRefresh();
            DataRefreshController old = this._card.DRController;

            // Reconnects on the same port path, keeping the old controller to check its port was
            // closed.
            this._card.UpdateDRController(this._line.Port, 200, 1, 115200);
            // Seeing 20 in later readings shows SensorData now follows the new controller.
            this._card.UpdateLogIntvl("20");
            WaitForReadings();

            Assert.NotSame(old, this._card.DRController);
            Assert.False(old.SerialPort.IsOpen);
            Assert.Equal(20, this._card.SensorData.LogInterval);
        }
    }
}
