/*
 * Checks the models' decoded readings by writing raw words into tag groups built with Registers
 * and reading the model properties back, with no line or card involved. SensorData is tested for
 * BCD dates, word order, floats, scaling formulas, unit conversion, memory life and the clock-sync
 * event. AlarmSet is tested for its preview, apply, restore and conversion steps, and
 * ShockEventData, BoardInfo and FlashStatus for their own register layouts. xUnit builds a new
 * instance for each test, so each one gets a fresh sensor group.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Calvero.Model923.Diagnostics.Models;
using Calvero.Model923.Diagnostics.Modbus;
using Calvero.Model923.Diagnostics.Utilities;
using Xunit;

namespace Calvero.Model923.Diagnostics.Tests
{
    /// <summary>
    /// The models' readings, decoded from tag groups laid out like Model923Card's register map.
    /// </summary>
    public class ReadingsTests
    {
        /// <summary>
        /// 76 registers from 40001, laid out so that index n stands for register 40001 + n.
        /// </summary>
        private readonly TagGroup _sensorGroup = Registers.Group(40001, 76);
        private readonly SensorData _sensorData;

        public ReadingsTests()
        {
            this._sensorData = new SensorData(this._sensorGroup);
        }

        [Fact]
        public void SensorDataDecodesBcdDigitsWordOrdersAndFloats()
        {
            this._sensorGroup.Set(0, 3);                    // verbose mode
            this._sensorGroup.Set(1, 0x1507, 0x2026);       // day 15, month 07, year 2026
            this._sensorGroup.Set(3, 0x3045, 0x0900);       // second 30, minute 45; hour 09
            this._sensorGroup.Set(5, 15);                   // log interval
            this._sensorGroup.Set(14, 0x0002, 0x0001);      // RPM: lower word first
            this._sensorGroup.Set(26, 0x1234, 5);           // firmware revision; reset cause
            this._sensorGroup.Set(30, 0x0001, 0x0002);      // memory pointer: upper word first
            this._sensorGroup.Set(42, 100);                 // ADC1
            this._sensorGroup.Set(43, Registers.Float(2.5f));

            Assert.Equal("3", this._sensorData.VerboseConfig);
            Assert.Equal(new DateTime(2026, 7, 15, 9, 45, 30), this._sensorData.Date);
            Assert.Equal(15, this._sensorData.LogInterval);
            // The RPM words 0x0002 then 0x0001 join as 0x00010002 = 65538.
            Assert.Equal(65538, this._sensorData.RPM.speed.Measured);
            // Only the low byte of 0x1234 shows, as its hex digits "34".
            Assert.Equal("34", this._sensorData.FirmwareRevision);
            Assert.Equal(ResetCause.Brownout, this._sensorData.CauseOfLastMicroprocessorReset);
            this._sensorGroup.Set(27, 3);
            Assert.Equal("Software", ((DescriptionAttribute)typeof(ResetCause).GetField(this._sensorData.CauseOfLastMicroprocessorReset.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description);
            // The pointer's words 0x0001 then 0x0002 join the other way round, also to 65538, and
            // the string shows all eight hex digits.
            Assert.Equal(65538u, this._sensorData.MemPointerLocation);
            Assert.Equal("00010002", this._sensorData.MemPointerLocationString);
            Assert.Equal(2.5f, this._sensorData.ADC1Scalar);
            // ADC1 is the raw 100 times the float scalar 2.5.
            Assert.Equal(250, this._sensorData.ADC1.Measured);

            // a blank year reads as the first day
            this._sensorGroup.Set(2, 0);
            Assert.Equal(new DateTime(1, 1, 1, 12, 0, 0), this._sensorData.Date);
        }

        [Fact]
        public void ClockOutOfSyncRaisesTimeSyncNeededOnTheFifthReading()
        {
            int raised = 0;
            this._sensorData.TimeSyncNeeded += (o, e) => raised++;
            this._sensorGroup.Set(1, 0x0101, 0x2001, 0, 0x1200);    // 1 January 2001, 12:00:00

            // Each read of IsTimeDifferent counts: the card's 2001 clock is off on every read, but
            // the event fires only on the fifth.
            for (int reading = 1; reading <= 5; reading++)
            {
                Assert.True(this._sensorData.IsTimeDifferent);
                Assert.Equal(reading == 5 ? 1 : 0, raised);
            }

            this._sensorGroup.Set(1, Registers.Clock(DateTime.Now));
            Assert.False(this._sensorData.IsTimeDifferent);
        }

        [Fact]
        public void TemperatureFormulaFollowsTheAssemblyNumberAndFahrenheitConvertsReadingAndLimits()
        {
            this._sensorGroup.Set(10, 0x1902);

            // With no assembly number, the raw 0x1902 = 6402 reads 6402 × 0.0026812 − 46.5, about
            // −29.33.
            Assert.Equal(0x1902 * 0.0026812 - 46.5, this._sensorData.Temperature.temp.Measured, 6);

            // This assembly number selects a formula under which 0x1902 reads 25.5 and 0xE702
            // reads −25.5.
            this._sensorData.assemblyNo = "923-0101-00";
            Assert.Equal(25.5, this._sensorData.Temperature.temp.Measured, 6);
            this._sensorGroup.Set(10, 0xE702);
            Assert.Equal(-25.5, this._sensorData.Temperature.temp.Measured, 6);

            this._sensorData.DispTempFahrenheit = true;
            TemperaturePoint fahrenheit = this._sensorData.Temperature;
            // −25.5 °C is −13.9 °F; the 100 °C high alarm shows as 212 °F on both the alarm set
            // and the reading, and returns to 100 once Fahrenheit is off.
            Assert.Equal(-25.5 * 1.8 + 32, fahrenheit.temp.Measured, 6);
            Assert.Equal("°F", fahrenheit.temp.Units);
            Assert.Equal(212, this._sensorData.TemperatureAlarms.HighAlarm, 6);
            Assert.Equal(212, fahrenheit.temp.HighAlarm, 6);

            this._sensorData.DispTempFahrenheit = false;
            Assert.Equal(100, this._sensorData.TemperatureAlarms.HighAlarm, 6);
        }

        [Fact]
        public void ThermocoupleOutOfRangeIsAFault()
        {
            // Each thermocouple is a float over two registers, TC1 from index 37 and TC2 from 39;
            // 3000 is out of range and reads as negative infinity with TC2Fault set, while 1000.5
            // passes.
            this._sensorGroup.Set(37, Registers.Float(1000.5f));
            this._sensorGroup.Set(39, Registers.Float(3000f));

            Assert.Equal(1000.5, this._sensorData.TC1.temp.Measured);
            Assert.False(this._sensorData.TC1Fault);
            Assert.Equal(double.NegativeInfinity, this._sensorData.TC2.temp.Measured);
            Assert.True(this._sensorData.TC2Fault);

            this._sensorData.TCDispTempFahrenheit = true;
            Assert.Equal(1000.5 * 1.8 + 32, this._sensorData.TC1.temp.Measured, 3);
            Assert.Equal(150 * 1.8 + 32, this._sensorData.TCAlarms.HighAlarm, 6);
        }

        /// <summary>
        /// Channel 1 at index 12 is fixed at 1000, so the ratio is channel2 / 1000: 0.1 gives 31.5
        /// − 2.361 = 29.139 lux, 0.6 gives 22.9 − 17.46 = 5.44, 0.7 gives 15.7 − 12.6 = 3.1, 1.0
        /// gives 3.38 − 2.6 = 0.78, and 1.5 gives 0.
        /// </summary>
        [Theory]
        [InlineData(100, 1000 * 0.0315 - 0.0593 * 1000 * 0.0398107)]  // ratio 0.1: 0.1^1.4 = 0.0398107
        [InlineData(600, 1000 * 0.0229 - 600 * 0.0291)]
        [InlineData(700, 1000 * 0.0157 - 700 * 0.0180)]
        [InlineData(1000, 1000 * 0.00338 - 1000 * 0.0026)]
        [InlineData(1500, 0)]
        public void LightFormulaFollowsTheRatioOfItsChannels(int channel2, double lux)
        {
            this._sensorGroup.Set(12, 1000, (ushort)channel2);

            Assert.Equal(lux, this._sensorData.Light.light.Measured, 3);
        }

        [Fact]
        public void MemoryUsedAndRemainingLifeFollowThePointerAndTheLogInterval()
        {
            this._sensorGroup.Set(30, 0x0010, 0x0000);      // 1 MiB used
            this._sensorGroup.Set(5, 0x000A);               // a record every 10 minutes

            // With the pointer at 0x00100000 = 1048576, UsedMegaBytes reads 2.0 and the percent
            // takes 2097152 of 32510000, about 6.45; remaining minutes take (32510000 − 1048576) /
            // 256 in whole numbers, 122896, times the 10-minute interval, giving 1228960 minutes,
            // or 853 days 10 hours 40 minutes.
            Assert.Equal(2.0, this._sensorData.UsedMegaBytes);
            Assert.Equal(2097152.0 / 32510000 * 100, this._sensorData.MemoryPercent, 6);
            Assert.Equal((32510000 - 1048576) / 256 * 10.0, this._sensorData.RemainingMinutes);
            Assert.Equal("853 days 10 hours 40 mins", this._sensorData.RemainingLifeFormatted);

            this._sensorGroup.Set(5, 0);
            Assert.Equal("0:0:0", this._sensorData.RemainingLifeFormatted);
        }

        [Fact]
        public void AdjustedAdcAppliesItsEquationToTheReading()
        {
            this._sensorGroup.Set(51, 100);
            this._sensorGroup.Set(52, Registers.Float(0.5f));
            this._sensorData.ADC4Equation = "(ADC+10)*2";
            this._sensorData.ADC4Units = "bar";
            this._sensorData.AdjustedADC4HighAlarm = 150;

            AnalogTag adjusted = this._sensorData.EqAdjustedADC4;

            // ADC4 reads 100 × 0.5 = 50, and the equation gives (50 + 10) × 2 = 120; the units and
            // high alarm are the ones set here.
            Assert.Equal(120, adjusted.Measured);
            Assert.Equal("bar", adjusted.Units);
            Assert.Equal(150, adjusted.HighAlarm);
        }

        [Fact]
        public void AlarmSetPreviewsAppliesRestoresAndConverts()
        {
            AlarmSet alarms = new AlarmSet(100, 90, 0, -10);

            alarms.PreviewedHighAlarm = 80;
            Assert.Equal("100,90,0,-10", alarms.AlarmString);
            alarms.UpdateAlarms();
            Assert.Equal("80,90,0,-10", alarms.AlarmString);

            // After 80 was applied, RestoreAlarms brings back the constructor's 100, in the
            // preview as well.
            alarms.RestoreAlarms();
            Assert.Equal("100,90,0,-10", alarms.AlarmString);
            Assert.Equal(100, alarms.PreviewedHighAlarm);

            // Conversion also changes what RestoreAlarms returns to: after ToFahrenheit, restoring
            // still gives 194 °F for the 90 warning, and ToCelsius brings 14 °F back to −10.
            alarms.ToFahrenheit();
            Assert.Equal(212, alarms.HighAlarm, 9);
            Assert.Equal(14, alarms.LowAlarm, 9);
            alarms.RestoreAlarms();
            Assert.Equal(194, alarms.HighWarning, 9);
            alarms.ToCelsius();
            Assert.Equal(-10, alarms.LowAlarm, 9);
        }

        [Fact]
        public void DefaultAlarmResourceHoldsSensorDatasDefaultLimits()
        {
            string[] lines = Properties.Resources.DefaultAlarmConfigurations.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            SensorData defaults = new SensorData();

            Func<SensorData, string> all = s => string.Join(",", new[] { s.TemperatureAlarms, s.HumidityAlarms, s.LightAlarms, s.SpeedAlarms,
                s.Voltage33Alarms, s.Voltage5Alarms, s.Voltage12Alarms, s.AccelerationAlarms, s.TCAlarms }.Select(a => a.AlarmString));

            // read and written back as a saved configuration, also where the decimal mark is a comma
            Cultures.Run("de-DE", () =>
            {
                // Nine alarm sets of four limits make the 36 values; each is first set to 7, so
                // the resource must overwrite every one.
                this._sensorData.SetPreviewedAlarms(Enumerable.Repeat("7", 36).ToArray());
                this._sensorData.UpdateAllAlarms();
                this._sensorData.SetPreviewedAlarms(this._sensorData.ParseLines(lines.ToList()));
                this._sensorData.UpdateAllAlarms();
                // The fourth resource line is the nine AlarmStrings joined, with a trailing comma,
                // and the parsed limits equal a new SensorData's defaults.
                Assert.Equal(lines[3], all(this._sensorData) + ",");
            });
            Assert.Equal(all(defaults), all(this._sensorData));
        }

        [Fact]
        public void ShockEventDecodesPeaksWaveformsAndEventTime()
        {
            // 110 registers from 40800: peak floats at 0 and 2, 32 signed samples per axis with X
            // from index 10 and Z from 74, and the event time from 106.
            TagGroup group = Registers.Group(40800, 110);
            ShockEventData shock = new ShockEventData("Shock Event 1 Data", group, null);
            group.Set(0, Registers.Float(12.5f));
            group.Set(2, Registers.Float(-3.25f));
            group.Set(10, 0xFFEC);                      // X[0] = -20 counts
            group.Set(74 + 31, 40);                     // Z[31] = 40 counts
            group.Set(106, 0x0715, 0x2026, 0x3045, 0x0900);

            Assert.Equal(12.5, shock.MaxShock.Measured);
            Assert.Equal(-3.25, shock.CurrentMaxShock);
            // 0xFFEC is −20 as a signed 16-bit count, times 0.049.
            Assert.Equal(-20 * 0.049, shock.ShockXCollection[0].Shock, 9);
            Assert.Equal(32, shock.ShockYCollection.Count);
            Assert.Equal(40 * 0.049, shock.ShockZCollection[31].Shock, 9);
            Assert.Equal(155, shock.ShockZCollection[31].Point);
            // Unlike SensorData's date, 0x0715 gives month 07 from its high byte and day 15 from
            // its low byte; each part reads as a two-digit string.
            Assert.Equal("15/07/2026 09:45:30", shock.ShockDay + "/" + shock.ShockMonth + "/" + shock.ShockYear + " " +
                                                shock.ShockHours + ":" + shock.ShockMinutes + ":" + shock.ShockSeconds);
        }

        [Fact]
        public void BoardInfoReadsItsFourTexts()
        {
            TagGroup group = Registers.Group(40230, 32);
            BoardInfo board = new BoardInfo("Board Info", group, null);
            // Each text takes 8 registers, so the four texts start at indexes 0, 8, 16 and 24 of
            // the 32.
            group.Set(0, Registers.Text("SN000123"));
            group.Set(8, Registers.Text("2026-W28"));
            group.Set(16, Registers.Text("923-0203-00"));
            group.Set(24, Registers.Text("PCB-923-C"));

            Assert.Equal("SN000123", board.SerialNumber);
            Assert.Equal("2026-W28", board.DateCode);
            Assert.Equal("923-0203-00", board.AssemblyNumber);
            Assert.Equal("PCB-923-C", board.PCBNumber);
        }

        [Fact]
        public void FlashStatusReadsSizeAndHandshakeBits()
        {
            TagGroup group = Registers.Group(40518, 5);
            FlashStatus status = new FlashStatus("Flash Status", group, null);
            // The size words 0x0400 then 0x0001 give 0x10400 = 66560 and a read time of 5 + 66560
            // / 512 = 135 seconds; 40521 and 40522 both hold 1.
            group.Set(0, 0x0400, 0x0001, 0, 0x0001, 0x0001);

            Assert.Equal(0x10400u, status.LogFileSize);
            Assert.Equal(5 + 0x10400 / 512, status.ReadTimeSec);
            Assert.True(status.UpdateReadyToLoadOrDone);
            Assert.False(status.FWUpdatePageReadStatus);

            // The ready-or-done flag follows bit 0 of 40521 and the page-read flag follows bit 1
            // of 40522, so 2 in each register turns the first off and the second on.
            group.Set(3, 0x0002, 0x0002);
            Assert.False(status.UpdateReadyToLoadOrDone);
            Assert.True(status.FWUpdatePageReadStatus);
        }
    }
}
