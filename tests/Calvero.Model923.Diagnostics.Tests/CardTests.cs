/*
 * Drives Model923Card with no card behind it: each test builds one on a port path inside a fresh
 * temporary directory, which cannot open. The tests check that a refresh on that port raises
 * nothing, that a bad constructor argument throws, and how CSV logging and loading behave, two of
 * them under a culture whose decimal mark is a comma. Dispose stops the refresh and deletes the
 * directory with everything written to it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Calvero.Model923.Diagnostics.Modbus;
using Calvero.Model923.Diagnostics.Models;
using Calvero.Model923.Diagnostics.Utilities;
using Xunit;

namespace Calvero.Model923.Diagnostics.Tests
{
    /// <summary>
    /// Model923Card on a port that cannot open: what it does without a card.
    /// </summary>
    public class CardTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "m923-" + Guid.NewGuid().ToString("N"));
        private readonly Model923Card _card;

        public CardTests()
        {
            Directory.CreateDirectory(this._directory);
            // The port path names a file that is never created, so the serial port stays closed;
            // the 100 is the argument that CardThatCannotBeBuiltSaysWhy sets to 0.
            this._card = new Model923Card(Path.Combine(this._directory, "no-such-port"), 1, 100, 115200);
        }

        public void Dispose()
        {
            this._card.DRController.StopDataRefresh();
            Directory.Delete(this._directory, true);
        }

        [Fact]
        public void CardOnAPortThatCannotOpenKeepsWorking()
        {
            Assert.False(this._card.DRController.SerialPort.IsOpen);
            Assert.Equal(GUIReleaseVersion.KeyError, this._card.GUIReleaseVersion);

            int refreshes = 0;
            this._card.TagDataRefreshed += (o, e) => refreshes++;
            this._card.DRController.StartDataRefresh();
            // Half a second gives the refresh time to try the closed port; with nothing read,
            // TagDataRefreshed never fires and the readings keep their defaults: noon on 1 January
            // of year 1 and an empty assembly number.
            Thread.Sleep(500);

            Assert.Equal(0, refreshes);
            Assert.Equal(new DateTime(1, 1, 1, 12, 0, 0), this._card.SensorData.Date);
            Assert.Equal("", this._card.BoardInfo.AssemblyNumber);
        }

        [Fact]
        public void CardThatCannotBeBuiltSaysWhy()
        {
            // Only the third argument differs from the working card: 0 instead of 100.
            Assert.Throws<ArgumentException>(() => new Model923Card(Path.Combine(this._directory, "no-such-port"), 1, 0, 115200));
        }

        [Fact]
        public void LocalDataIsLoggedEachIntervalOnlyWhileRefreshIsEnabledAndInCelsius()
        {
            this._card.LocalLogFileName = Path.Combine(this._directory, "local.csv");
            this._card.SensorData.DispTempFahrenheit = true;
            // No card fills the registers, so they are set through SensorData's private tag group,
            // reached by reflection.
            TagGroup sensors = (TagGroup)typeof(FormattedData).GetField("_tagGroup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this._card.SensorData);
            sensors.Set(16, 0x1170, 0x0001);                // 70000 rotation pulses: lower word first
            sensors.Set(28, 2);                             // two magnets

            this._card.LogLocalData();
            Assert.False(File.Exists(this._card.LocalLogFileName));

            // a record at once and another a second later, until logging stops
            this._card.DRController.StartDataRefresh();
            this._card.LocalLogInterval = 1;
            this._card.IsLocalLogging = true;
            // StartLocalDataLogging runs under de-DE on its own thread and returns once
            // IsLocalLogging goes false, which is what Join waits for.
            Thread logging = new Thread(() => Cultures.Run("de-DE", this._card.StartLocalDataLogging));
            logging.Start();
            Thread.Sleep(1500);
            this._card.IsLocalLogging = false;
            logging.Join();

            string[] lines = File.ReadAllLines(this._card.LocalLogFileName);
            // A header, a blank line and two records, taken at once and about a second later; 1.5
            // seconds leaves room for the second record but not a third.
            Assert.Equal(4, lines.Length);
            Assert.StartsWith("Date,Time,3.3v Rail Max(V)", lines[0]);
            Assert.Equal("", lines[1]);
            string[] fields = lines[2].Split(',');
            Assert.Equal(52, fields.Length);
            // Under de-DE the date keeps its slashes and the temperature keeps a decimal point;
            // field 19 is the raw 0 reading in Celsius, 0 × 0.0026812 − 46.5, even though the
            // display is set to Fahrenheit.
            Assert.Equal("01/01/0001", fields[0]);
            Assert.Equal("-46.5", fields[19]);
            // 70000 pulses over two magnets give 35000.
            Assert.Equal("35000", fields[38]);
            Assert.True(this._card.SensorData.DispTempFahrenheit);
        }

        [Fact]
        public void LoadLogFileFillsTheHistoryWithExtremesAndSkipsThermocoupleFaults()
        {
            string header = string.Join(",", Enumerable.Range(0, 52).Select(i => "Column" + i));
            // Each row has 52 fields: date, time, then the 3.3 V max, min and average, then fixed
            // values; the 10:02 row has FAULT both in its 3.3 V min and in column 13.
            Func<string, string, string, string, string> row = (time, max, min, avg) =>
                "15/07/2026," + time + "," + max + "," + min + "," + avg + ",5,5,5,12,12,12,20,20," + (time == "10:02:00" ? "FAULT" : "20") +
                string.Concat(Enumerable.Repeat(",1", 37)) + ",NORMAL";
            this._card.LoadLogFileName = Path.Combine(this._directory, "load.csv");
            File.WriteAllText(this._card.LoadLogFileName, header + "\r\n" + row("10:00:00", "3.6", "3.2", "3.3") + "\r\n" +
                row("10:01:00", "3.4", "3.0", "3.3") + "\r\n" + row("10:02:00", "3.4", "FAULT", "3.25") + "\r\n");

            Cultures.Run("de-DE", this._card.LoadLogFile);

            Assert.Equal("Load Complete", this._card.LoadLogStatus);
            // One 3.3 V point per row: 3.6 is the first row's max, 3.0 the second row's min, and
            // 3.25 the third row's average, that row's min being FAULT; dates are read day first,
            // so 15/07/2026 is 15 July.
            Assert.Equal(new[] { 3.6, 3.0, 3.25 }, this._card.SensorData.VoltagePoint33Collection.Select(p => p.voltage.Measured));
            Assert.Equal(new DateTime(2026, 7, 15, 10, 1, 0), this._card.SensorData.VoltagePoint33Collection[1].Date);
            Assert.Equal(3, this._card.SensorData.LightPointCollection.Count);
            // The FAULT row adds no TC1 point, while the light history keeps all three rows.
            Assert.Equal(2, this._card.SensorData.TC1PointCollection.Count);
            Assert.Equal(3.6, this._card.SensorData.MaxVolt33);

            // the loaded file is let go: live data (a header, a blank line and a record) can be logged on to it
            this._card.LocalLogFileName = this._card.LoadLogFileName;
            this._card.DRController.StartDataRefresh();
            this._card.LogLocalData();
            Assert.Equal(4 + 3, File.ReadAllLines(this._card.LoadLogFileName).Length);
        }

        [Fact]
        public void LoadLogFileWithoutEntriesFails()
        {
            this._card.LoadLogFileName = Path.Combine(this._directory, "empty.csv");
            File.WriteAllText(this._card.LoadLogFileName, string.Join(",", Enumerable.Range(0, 52)) + "\r\n");

            this._card.LoadLogFile();

            Assert.Equal("No Valid Lines. Load Failed", this._card.LoadLogStatus);
        }
    }
}
