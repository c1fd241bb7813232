/*
 * Drives one card over a serial link. It owns the Modbus register map and hands it to a
 * DataRefreshController that keeps the tag values fresh. It wraps each register group in a model
 * (board info, sensor data, flash status, shock event), and each model is built with a reference
 * back to this card. On every DataRefreshComplete event the card raises TagDataRefreshed, copies
 * the assembly number into the sensor model, ends the time-sync cool-down and extends the sensor
 * history. Most commands to the card pause or stop the refresh, send an RTU command and restart
 * it. Flash logs are read either page by page through registers or as raw serial text polled by a
 * one-second DispatcherTimer. Local logging appends CSV rows that LoadLogFile can parse back into
 * chart collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Calvero.Model923.Diagnostics.Modbus;
using Calvero.Model923.Diagnostics.Models;
using Calvero.Model923.Diagnostics.Utilities;
using System.IO;
using System.Xml;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;

using MvvmFoundation.Wpf;
using System.Globalization;


namespace Calvero.Model923.Diagnostics
{
    /// <summary>
    /// Exposes its state as bindable properties through PropertyChanged. The models created in the
    /// constructor receive this instance together with their tag group.
    /// </summary>
    public class Model923Card : INotifyPropertyChanged,ITagGroupRefresher
    {
        /// <summary>
        /// Column titles of a local log file, 52 columns in all. LogLocalData writes each row in
        /// this order, and LoadLogFile accepts only lines with exactly this many comma-separated
        /// fields. Adding or removing a column here therefore means changing both methods and the
        /// 0x34 check.
        /// </summary>
        private const string LogHeader = "Date,Time,3.3v Rail Max(V),3.3v Rail Min(V),3.3v Rail Avg(V),5.0v Rail Max(V),5.0v Rail Min(V),5.0v Rail Avg(V),12.0v Rail Max(V),12.0v Rail Min(V),12.0v Rail Avg(V),Thermocouple1 Max(degC),Thermocouple1 Min(degC),Thermocouple1 Avg(DegC),Thermocouple2 Max(degC),Thermocouple2 Min(degC),Thermocouple2 Avg(DegC),Temperature Max(degC),Temperature Min(degC),Temperature Avg(DegC),Humidity Max(%),Humidity Min(%),Humidity Avg(%),ADC1 Max(),ADC1 Min(),ADC1 Avg(),ADC2 Max(),ADC2 Min(),ADC2 Avg(),ADC3 Max(),ADC3 Min(),ADC3 Avg(),ADC4 Max(),ADC4 Min(),ADC4 Avg(),Speed Max(),Speed Min(rpm),Speed Avg(rpm),Total Rotations,Acclerometer X Max(g),Acclerometer X Min(g),Acclerometer X Avg(g),Acclerometer Y Max(g),Acclerometer Y Min(g),Acclerometer Y Avg(g),Acclerometer Z Max(g),Acclerometer Z Min(g),Acclerometer Z Avg(g),Ambient Light Max(lux),Ambient Light Min(lux),Ambient Light Avg(lux),Card Status";
        /// <summary>
        /// Column titles of a flash dump CSV, 34 columns, in the exact order of the row
        /// InterpretRaw returns. WritePageToFile writes it once, above the records of the first
        /// page.
        /// </summary>
        private const string FlashLogHeader = "Date,Time,3.3v Rail Max(V),3.3v Rail Min(V),3.3v Rail Avg(V),5.0v Rail Max(V),5.0v Rail Min(V),5.0v Rail Avg(V),12.0v Rail Max(V),12.0v Rail Min(V),12.0v Rail Avg(V),Thermocouple1 Max(degC),Thermocouple1 Min(degC),Thermocouple1 Avg(DegC),Thermocouple2 Max(degC),Thermocouple2 Min(degC),Thermocouple2 Avg(DegC),ADC1 Raw(),ADC2 Raw(),ADC3 Raw(),ADC1 Max(),ADC1 Min(),ADC1 Avg(),ADC2 Max(),ADC2 Min(),ADC2 Avg(),ADC3 Max(),ADC3 Min(),ADC3 Avg(),Speed Max(),Speed Min(rpm),Speed Avg(rpm),Card Status,RPM Avg(rpm)";
        /// <summary>
        /// Defaults used by the shorter constructors. DefaultTimeout is also used when
        /// UpdateDRController builds a replacement controller.
        /// </summary>
        private const int DefaultRefreshInterval = 1000;
        private const string DefaultPortName = "COM1";
        private const int DefaultTimeout = 1000;
        private const int DefaultNode = 1;
        /// <summary>
        /// Set by TimeoutTimer_Elapsed once the two-second timer fires. ReadInternalLog clears it
        /// before arming that timer.
        /// </summary>
        public bool timeoutFlag;
        /// <summary>
        /// Ticks of flashReadTimer in the current text-mode read. The read ends when this reaches
        /// FlashStatus.ReadTimeSec.
        /// </summary>
        public int timeCounter;
        /// <summary>
        /// Consecutive ticks in which BytesToRead did not change. Ten of them end the text-mode
        /// read.
        /// </summary>
        public int loopCounter;
        /// <summary>
        /// The BytesToRead value seen at the last tick that saw a change. The next tick compares
        /// against it.
        /// </summary>
        public int oldBytesToRead;
        /// <summary>
        /// Static, so every card shares one timer field. Each InitTimeoutTimer call replaces it
        /// with a new timer.
        /// </summary>
        private static System.Timers.Timer TimeoutTimer;
        /// <summary>
        /// Follows the controller's DataRefreshEnabled and DataRefreshDisabled events. LogLocalData
        /// writes nothing while it is false.
        /// </summary>
        public bool allowLocalLog;
        /// <summary>
        /// Counts qualifying TimeSyncNeeded reports. The prompt appears on the second one, and the
        /// count is reset after the prompt closes.
        /// </summary>
        public int clockSyncCounter;
        /// <summary>
        /// True while the sync prompt is open, which keeps further TimeSyncNeeded reports from
        /// opening a second prompt.
        /// </summary>
        public bool syncAnnoncementUp;

        #region Fields

        // Basic model 
        DataRefreshController _dRController;
        /// <summary>
        /// The four models over the register groups are assigned once in the constructor and
        /// exposed through getter-only properties.
        /// </summary>
        BoardInfo _boardInfo;
        SensorData _sensorData;
        FlashStatus _flashStatus;
        ShockEventData _shockEvent1Data;

        /// <summary>
        /// Target path of both flash read paths. SelectLogFile sets it together with _validFile.
        /// </summary>
        string _fileName;
        bool _validFile;

        /// <summary>
        /// Target of LogLocalData. SelectLocalLogFile sets it together with _validLocalLogFile.
        /// </summary>
        string _localLogFileName;
        bool _validLocalLogFile;

        /// <summary>
        /// CSV chosen in SelectLoadableLogFile and read by LoadLogFile.
        /// </summary>
        string _loadLogFileName;
        bool _validLoadLogFile;

        /// <summary>
        /// Loop condition of StartLocalDataLogging. Clearing it stops the loop once its current
        /// sleep ends.
        /// </summary>
        bool _isLocalLogging;
        string _loadLogStatus;

        /// <summary>
        /// Bindable tab flags; this class only stores them and announces their changes.
        /// </summary>
        bool _diagTabOpen;
        bool _shockTabOpen;

        // Register map of the card
        private List<TagGroup> _tagGroups = new List<TagGroup>()
        {
            new TagGroup("Board Info Registers", new List<ITag>()
            {
                new ModbusTag(40230, "Board Serial Number [0]", MBRegType.Holding),
                new ModbusTag(40231, "Board Serial Number [1]", MBRegType.Holding),
                new ModbusTag(40232, "Board Serial Number [2]", MBRegType.Holding),
                new ModbusTag(40233, "Board Serial Number [3]", MBRegType.Holding),
                new ModbusTag(40234, "Board Serial Number [4]", MBRegType.Holding),
                new ModbusTag(40235, "Board Serial Number [5]", MBRegType.Holding),
                new ModbusTag(40236, "Board Serial Number [6]", MBRegType.Holding),
                new ModbusTag(40237, "Board Serial Number [7]", MBRegType.Holding),
                new ModbusTag(40238, "Board Date Code [0]", MBRegType.Holding),
                new ModbusTag(40239, "Board Date Code [1]", MBRegType.Holding),
                new ModbusTag(40240, "Board Date Code [2]", MBRegType.Holding),
                new ModbusTag(40241, "Board Date Code [3]", MBRegType.Holding),
                new ModbusTag(40242, "Board Date Code [4]", MBRegType.Holding),
                new ModbusTag(40243, "Board Date Code [5]", MBRegType.Holding),
                new ModbusTag(40244, "Board Date Code [6]", MBRegType.Holding),
                new ModbusTag(40245, "Board Date Code [7]", MBRegType.Holding),
                new ModbusTag(40246, "Board Assembly Number [0]", MBRegType.Holding),
                new ModbusTag(40247, "Board Assembly Number [1]", MBRegType.Holding),
                new ModbusTag(40248, "Board Assembly Number [2]", MBRegType.Holding),
                new ModbusTag(40249, "Board Assembly Number [3]", MBRegType.Holding),
                new ModbusTag(40250, "Board Assembly Number [4]", MBRegType.Holding),
                new ModbusTag(40251, "Board Assembly Number [5]", MBRegType.Holding),
                new ModbusTag(40252, "Board Assembly Number [6]", MBRegType.Holding),
                new ModbusTag(40253, "Board Assembly Number [7]", MBRegType.Holding),
                new ModbusTag(40254, "Board PCB Number [0]", MBRegType.Holding),
                new ModbusTag(40255, "Board PCB Number [1]", MBRegType.Holding),
                new ModbusTag(40256, "Board PCB Number [2]", MBRegType.Holding),
                new ModbusTag(40257, "Board PCB Number [3]", MBRegType.Holding),
                new ModbusTag(40258, "Board PCB Number [4]", MBRegType.Holding),
                new ModbusTag(40259, "Board PCB Number [5]", MBRegType.Holding),
                new ModbusTag(40260, "Board PCB Number [6]", MBRegType.Holding),
                new ModbusTag(40261, "Board PCB Number [7]", MBRegType.Holding)
            }),
            new TagGroup("Shock Data 1", new List<ITag>()
            {
                new ModbusTag(40800, "Stored Max Shock[0]", MBRegType.Holding),
                new ModbusTag(40801, "Stored Max Shock[1]", MBRegType.Holding),
                new ModbusTag(40802, "Current Max Shock[0]", MBRegType.Holding),
                new ModbusTag(40803, "Current Max Shock[1]", MBRegType.Holding),
                new ModbusTag(40804, "Reserved", MBRegType.Holding),
                new ModbusTag(40805, "Reserved", MBRegType.Holding),
                new ModbusTag(40806, "Reserved", MBRegType.Holding),
                new ModbusTag(40807, "Reserved", MBRegType.Holding),
                new ModbusTag(40808, "Reserved", MBRegType.Holding),
                new ModbusTag(40809, "Reserved", MBRegType.Holding),
                new ModbusTag(40810, "Shock1 Data X [0]", MBRegType.Holding),
                new ModbusTag(40811, "Shock1 Data X [1]", MBRegType.Holding),
                new ModbusTag(40812, "Shock1 Data X [2]", MBRegType.Holding),
                new ModbusTag(40813, "Shock1 Data X [3]", MBRegType.Holding),
                new ModbusTag(40814, "Shock1 Data X [4]", MBRegType.Holding),
                new ModbusTag(40815, "Shock1 Data X [5]", MBRegType.Holding),
                new ModbusTag(40816, "Shock1 Data X [6]", MBRegType.Holding),
                new ModbusTag(40817, "Shock1 Data X [7]", MBRegType.Holding),
                new ModbusTag(40818, "Shock1 Data X [8]", MBRegType.Holding),
                new ModbusTag(40819, "Shock1 Data X [9]", MBRegType.Holding),
                new ModbusTag(40820, "Shock1 Data X [10]", MBRegType.Holding),
                new ModbusTag(40821, "Shock1 Data X [11]", MBRegType.Holding),
                new ModbusTag(40822, "Shock1 Data X [12]", MBRegType.Holding),
                new ModbusTag(40823, "Shock1 Data X [13]", MBRegType.Holding),
                new ModbusTag(40824, "Shock1 Data X [14]", MBRegType.Holding),
                new ModbusTag(40825, "Shock1 Data X [15]", MBRegType.Holding),
                new ModbusTag(40826, "Shock1 Data X [16]", MBRegType.Holding),
                new ModbusTag(40827, "Shock1 Data X [17]", MBRegType.Holding),
                new ModbusTag(40828, "Shock1 Data X [18]", MBRegType.Holding),
                new ModbusTag(40829, "Shock1 Data X [19]", MBRegType.Holding),
                new ModbusTag(40830, "Shock1 Data X [20]", MBRegType.Holding),
                new ModbusTag(40831, "Shock1 Data X [21]", MBRegType.Holding),
                new ModbusTag(40832, "Shock1 Data X [22]", MBRegType.Holding),
                new ModbusTag(40833, "Shock1 Data X [23]", MBRegType.Holding),
                new ModbusTag(40834, "Shock1 Data X [24]", MBRegType.Holding),
                new ModbusTag(40835, "Shock1 Data X [25]", MBRegType.Holding),
                new ModbusTag(40836, "Shock1 Data X [26]", MBRegType.Holding),
                new ModbusTag(40837, "Shock1 Data X [27]", MBRegType.Holding),
                new ModbusTag(40838, "Shock1 Data X [28]", MBRegType.Holding),
                new ModbusTag(40839, "Shock1 Data X [29]", MBRegType.Holding),
                new ModbusTag(40840, "Shock1 Data X [30]", MBRegType.Holding),
                new ModbusTag(40841, "Shock1 Data X [31]", MBRegType.Holding),
                new ModbusTag(40842, "Shock1 Data Y [0]", MBRegType.Holding),
                new ModbusTag(40843, "Shock1 Data Y [1]", MBRegType.Holding),
                new ModbusTag(40844, "Shock1 Data Y [2]", MBRegType.Holding),
                new ModbusTag(40845, "Shock1 Data Y [3]", MBRegType.Holding),
                new ModbusTag(40846, "Shock1 Data Y [4]", MBRegType.Holding),
                new ModbusTag(40847, "Shock1 Data Y [5]", MBRegType.Holding),
                new ModbusTag(40848, "Shock1 Data Y [6]", MBRegType.Holding),
                new ModbusTag(40849, "Shock1 Data Y [7]", MBRegType.Holding),
                new ModbusTag(40850, "Shock1 Data Y [8]", MBRegType.Holding),
                new ModbusTag(40851, "Shock1 Data Y [9]", MBRegType.Holding),
                new ModbusTag(40852, "Shock1 Data Y [10]", MBRegType.Holding),
                new ModbusTag(40853, "Shock1 Data Y [11]", MBRegType.Holding),
                new ModbusTag(40854, "Shock1 Data Y [12]", MBRegType.Holding),
                new ModbusTag(40855, "Shock1 Data Y [13]", MBRegType.Holding),
                new ModbusTag(40856, "Shock1 Data Y [14]", MBRegType.Holding),
                new ModbusTag(40857, "Shock1 Data Y [15]", MBRegType.Holding),
                new ModbusTag(40858, "Shock1 Data Y [16]", MBRegType.Holding),
                new ModbusTag(40859, "Shock1 Data Y [17]", MBRegType.Holding),
                new ModbusTag(40860, "Shock1 Data Y [18]", MBRegType.Holding),
                new ModbusTag(40861, "Shock1 Data Y [19]", MBRegType.Holding),
                new ModbusTag(40862, "Shock1 Data Y [20]", MBRegType.Holding),
                new ModbusTag(40863, "Shock1 Data Y [21]", MBRegType.Holding),
                new ModbusTag(40864, "Shock1 Data Y [22]", MBRegType.Holding),
                new ModbusTag(40865, "Shock1 Data Y [23]", MBRegType.Holding),
                new ModbusTag(40866, "Shock1 Data Y [24]", MBRegType.Holding),
                new ModbusTag(40867, "Shock1 Data Y [25]", MBRegType.Holding),
                new ModbusTag(40868, "Shock1 Data Y [26]", MBRegType.Holding),
                new ModbusTag(40869, "Shock1 Data Y [27]", MBRegType.Holding),
                new ModbusTag(40870, "Shock1 Data Y [28]", MBRegType.Holding),
                new ModbusTag(40871, "Shock1 Data Y [29]", MBRegType.Holding),
                new ModbusTag(40872, "Shock1 Data Y [30]", MBRegType.Holding),
                new ModbusTag(40873, "Shock1 Data Y [31]", MBRegType.Holding),
                new ModbusTag(40874, "Shock1 Data Z [0]", MBRegType.Holding),
                new ModbusTag(40875, "Shock1 Data Z [1]", MBRegType.Holding),
                new ModbusTag(40876, "Shock1 Data Z [2]", MBRegType.Holding),
                new ModbusTag(40877, "Shock1 Data Z [3]", MBRegType.Holding),
                new ModbusTag(40878, "Shock1 Data Z [4]", MBRegType.Holding),
                new ModbusTag(40879, "Shock1 Data Z [5]", MBRegType.Holding),
                new ModbusTag(40880, "Shock1 Data Z [6]", MBRegType.Holding),
                new ModbusTag(40881, "Shock1 Data Z [7]", MBRegType.Holding),
                new ModbusTag(40882, "Shock1 Data Z [8]", MBRegType.Holding),
                new ModbusTag(40883, "Shock1 Data Z [9]", MBRegType.Holding),
                new ModbusTag(40884, "Shock1 Data Z [10]", MBRegType.Holding),
                new ModbusTag(40885, "Shock1 Data Z [11]", MBRegType.Holding),
                new ModbusTag(40886, "Shock1 Data Z [12]", MBRegType.Holding),
                new ModbusTag(40887, "Shock1 Data Z [13]", MBRegType.Holding),
                new ModbusTag(40888, "Shock1 Data Z [14]", MBRegType.Holding),
                new ModbusTag(40889, "Shock1 Data Z [15]", MBRegType.Holding),
                new ModbusTag(40890, "Shock1 Data Z [16]", MBRegType.Holding),
                new ModbusTag(40891, "Shock1 Data Z [17]", MBRegType.Holding),
                new ModbusTag(40892, "Shock1 Data Z [18]", MBRegType.Holding),
                new ModbusTag(40893, "Shock1 Data Z [19]", MBRegType.Holding),
                new ModbusTag(40894, "Shock1 Data Z [20]", MBRegType.Holding),
                new ModbusTag(40895, "Shock1 Data Z [21]", MBRegType.Holding),
                new ModbusTag(40896, "Shock1 Data Z [22]", MBRegType.Holding),
                new ModbusTag(40897, "Shock1 Data Z [23]", MBRegType.Holding),
                new ModbusTag(40898, "Shock1 Data Z [24]", MBRegType.Holding),
                new ModbusTag(40899, "Shock1 Data Z [25]", MBRegType.Holding),
                new ModbusTag(40900, "Shock1 Data Z [26]", MBRegType.Holding),
                new ModbusTag(40901, "Shock1 Data Z [27]", MBRegType.Holding),
                new ModbusTag(40902, "Shock1 Data Z [28]", MBRegType.Holding),
                new ModbusTag(40903, "Shock1 Data Z [29]", MBRegType.Holding),
                new ModbusTag(40904, "Shock1 Data Z [30]", MBRegType.Holding),
                new ModbusTag(40905, "Shock1 Data Z [31]", MBRegType.Holding),
                new ModbusTag(40906, "Shock Event Date[0]", MBRegType.Holding),
                new ModbusTag(40907, "Shock Event Date[1]", MBRegType.Holding),
                new ModbusTag(40908, "Shock Event Time[0]", MBRegType.Holding),
                new ModbusTag(40909, "Shock Event Time[1]", MBRegType.Holding)
            }),
            new TagGroup("Sensor Data", new List<ITag>()
            {
                new ModbusTag(40001, "Verbose Mode Config", MBRegType.Holding),
                new ModbusTag(40002, "Date[0]", MBRegType.Holding),
                new ModbusTag(40003, "Date[1]", MBRegType.Holding),
                new ModbusTag(40004, "Time[0]", MBRegType.Holding),
                new ModbusTag(40005, "Time[1]", MBRegType.Holding),
                new ModbusTag(40006, "Log Interval", MBRegType.Holding),
                new ModbusTag(40007, "ADC 3.3V", MBRegType.Holding),
                new ModbusTag(40008, "ADC 5V", MBRegType.Holding),
                new ModbusTag(40009, "ADC 12V", MBRegType.Holding),
                new ModbusTag(40010, "Reserved", MBRegType.Holding),
                new ModbusTag(40011, "Temperature Sensor", MBRegType.Holding),
                new ModbusTag(40012, "Humidity Sensor", MBRegType.Holding),
                new ModbusTag(40013, "Light Sensor[0]", MBRegType.Holding),
                new ModbusTag(40014, "Light Sensor[1]", MBRegType.Holding),
                new ModbusTag(40015, "RPM[0]", MBRegType.Holding),
                new ModbusTag(40016, "RPM[1]", MBRegType.Holding),
                new ModbusTag(40017, "Total Rotations [0]", MBRegType.Holding),
                new ModbusTag(40018, "Total Rotations [1]", MBRegType.Holding),
                new ModbusTag(40019, "CW Rotations [0]", MBRegType.Holding),
                new ModbusTag(40020, "CW Rotations [1]", MBRegType.Holding),
                new ModbusTag(40021, "CCW Rotations [0]", MBRegType.Holding),
                new ModbusTag(40022, "CCW Rotations [1]", MBRegType.Holding),
                new ModbusTag(40023, "Direction", MBRegType.Holding),
                new ModbusTag(40024, "Acceleration X", MBRegType.Holding),
                new ModbusTag(40025, "Acceleration Y", MBRegType.Holding),
                new ModbusTag(40026, "Acceleration Z", MBRegType.Holding),
                new ModbusTag(40027, "Micro Firmware Rev", MBRegType.Holding),
                new ModbusTag(40028, "Micro Cause of Last Processor Reset", MBRegType.Holding),
                new ModbusTag(40029, "Number Magnets", MBRegType.Holding),
                new ModbusTag(40030, "Acceleration Scale", MBRegType.Holding),
                new ModbusTag(40031, "Memory Pointer Location [0]", MBRegType.Holding),
                new ModbusTag(40032, "Memory Pointer Location [1]", MBRegType.Holding),
                new ModbusTag(40033, "Overflow Counter[0]", MBRegType.Holding),
                new ModbusTag(40034, "Overflow Counter [1]", MBRegType.Holding),
                new ModbusTag(40035, "I2C Error Counter", MBRegType.Holding),
                new ModbusTag(40036, "Shock Event Threshold", MBRegType.Holding),
                new ModbusTag(40037, "Shock Event Flags", MBRegType.Holding),
                new ModbusTag(40038, "TC1 Lower", MBRegType.Holding),
                new ModbusTag(40039, "TC1 Upper", MBRegType.Holding),
                new ModbusTag(40040, "TC2 Lower", MBRegType.Holding),
                new ModbusTag(40041, "TC2 Upper", MBRegType.Holding),
                new ModbusTag(40042, "Reserved", MBRegType.Holding),
                new ModbusTag(40043, "ADC1", MBRegType.Holding),
                new ModbusTag(40044, "ADC1 Scalar LSB", MBRegType.Holding),
                new ModbusTag(40045, "ADC1 Scalar MSB", MBRegType.Holding),
                new ModbusTag(40046, "ADC2", MBRegType.Holding),
                new ModbusTag(40047, "ADC2 Scalar LSB", MBRegType.Holding),
                new ModbusTag(40048, "ADC2 Scalar MSB", MBRegType.Holding),
                new ModbusTag(40049, "ADC3", MBRegType.Holding),
                new ModbusTag(40050, "ADC3 Scalar LSB", MBRegType.Holding),
                new ModbusTag(40051, "ADC3 Scalar MSB", MBRegType.Holding),
                new ModbusTag(40052, "ADC4", MBRegType.Holding),
                new ModbusTag(40053, "ADC4 Scalar LSB", MBRegType.Holding),
                new ModbusTag(40054, "ADC4 Scalar MSB", MBRegType.Holding),
                new ModbusTag(40055, "Error Log Temp[0]", MBRegType.Holding),
                new ModbusTag(40056, "Error Log Temp[1]", MBRegType.Holding),
                new ModbusTag(40057, "Error Log Light[0]", MBRegType.Holding),
                new ModbusTag(40058, "Error Log Light[1]", MBRegType.Holding),
                new ModbusTag(40059, "Error Log Accel[0]", MBRegType.Holding),
                new ModbusTag(40060, "Error Log Accel[1]", MBRegType.Holding),
                new ModbusTag(40061, "Error Log RTC[0]", MBRegType.Holding),
                new ModbusTag(40062, "Error Log RTC[1]", MBRegType.Holding),
                new ModbusTag(40063, "Error Log Flash[0]", MBRegType.Holding),
                new ModbusTag(40064, "Error Log Flash[1]", MBRegType.Holding),
                new ModbusTag(40065, "Error Log Scratch[0]", MBRegType.Holding),
                new ModbusTag(40066, "Error Log Scratch[1]", MBRegType.Holding),
                new ModbusTag(40067, "Error Log SPI Write[0]", MBRegType.Holding),
                new ModbusTag(40068, "Error Log SPI Write[1]", MBRegType.Holding),
                new ModbusTag(40069, "Error Log RW Mismatch[0]", MBRegType.Holding),
                new ModbusTag(40070, "Error Log RW Mismatch[1]", MBRegType.Holding),
                new ModbusTag(40071, "RTC CTRL/Status", MBRegType.Holding),
                new ModbusTag(40072, "Date[0] Secondary Clock", MBRegType.Holding),
                new ModbusTag(40073, "Date[1] Secondary Clock", MBRegType.Holding),
                new ModbusTag(40074, "Time[0] Secondary Clock", MBRegType.Holding),
                new ModbusTag(40075, "Time[1] Secondary Clock", MBRegType.Holding),
                new ModbusTag(40076, "Water Ingress Sensor", MBRegType.Holding)
            }),
            new TagGroup("Flash Status Registers", new List<ITag>()
            {
                new ModbusTag(40518, "FW Update File Size (Lower 8-bits)", MBRegType.Holding),
                new ModbusTag(40519, "FW Update File Size (Upper 8-bits)", MBRegType.Holding),
                new ModbusTag(40520, "Ignore", MBRegType.Holding),
                new ModbusTag(40521, "FW Update Ready to Load or Done", MBRegType.Holding),
                new ModbusTag(40522, "Page Ready/Done", MBRegType.Holding)
            })
        };
        #endregion

        #region Members
        /// <summary>
        /// Default card: port COM1, node 1, a 1000 refresh interval and 115200 baud.
        /// </summary>
        public Model923Card() : this(DefaultPortName, DefaultNode, DefaultRefreshInterval,115200)
        {
        }

        /// <summary>
        /// Same defaults with a chosen port.
        /// </summary>
        public Model923Card(string portName) : this(portName, DefaultNode, DefaultRefreshInterval,115200)
        {
        }

        /// <summary>
        /// Same defaults with a chosen port and node.
        /// </summary>
        public Model923Card(string portName, int node) : this(portName, node, DefaultRefreshInterval,115200)
        {
        }

        /// <summary>
        /// The steps run in a fixed order: build the controller and join its events, read the
        /// release key, create the four models, subscribe to time-sync reports, then upload default
        /// alarm settings. The Init methods look up their groups in _tagGroups, which the field
        /// initializer has fully built before this body runs.
        /// </summary>
        public Model923Card(string portName, int node, int refreshInterval, int baud)
        {
            try
            {
                // The controller gets the same _tagGroups list the models wrap, so both work on
                // one set of tag objects.
                _dRController = new DataRefreshController(portName, refreshInterval, node, DefaultTimeout, _tagGroups, baud);
                // The handlers hooked here call ReportAssemblyNo and SensorData.UpdateCollections,
                // which use models that are assigned only further down.
                JoinDRController();
                // Read from GUIVersionKey.xml. Any failure there becomes KeyError rather than an
                // exception.
                GUIReleaseVersion = GetVersionKey();
                #region Initialize Board Info

                // Each Init method finds its group by description. The text must match the name
                // given in _tagGroups exactly, or the model receives null.
                InitBoardInfo();

                #endregion

                #region Initialize Sensor Info

                InitSensorInfo();

                #endregion

                #region Initialize Flash Status

                InitFlashStatus();

                #endregion

                #region Initialize Shock Data

                InitShockEventData();
                #endregion
                // Subscribed only now that _sensorData exists. Each report then goes through
                // LaunchTimeSyncForm's counting and cool-down rules.
                _sensorData.TimeSyncNeeded += (o, s) => LaunchTimeSyncForm();

                SensorData.UploadDefaultAlarmConfigs();
            }
            catch (Exception ex)
            {
                // a card without its controller or models cannot be used: say why at once
                if (_shockEvent1Data == null)
                {
                    // A null shock model means the failure happened at or before
                    // InitShockEventData. The card is then incomplete, so the original exception
                    // is rethrown with its stack.
                    throw;
                }

                // Past that point only the time-sync subscription or the alarm upload can have
                // failed. The error goes to the console and the card is still returned.
                Console.WriteLine(ex);
            }


        }

        /// <summary>
        /// Replaced by UpdateDRController. The setter raises PropertyChanged so bindings follow the
        /// new controller.
        /// </summary>
        public DataRefreshController DRController
        {
            get { return _dRController; }
            set
            {
                _dRController = value;
                OnPropertyChanged("DRController");
            }
        }

        public BoardInfo BoardInfo
        {
            get { return _boardInfo; }
        }

        public SensorData SensorData
        {
            get { return _sensorData; }
        }

        public FlashStatus FlashStatus
        {
            get { return _flashStatus; }
        }

        public ShockEventData ShockEvent1Data
        {
            get { return _shockEvent1Data; }
        }

        string _tempString = "";

        public string TempString
        {
            get { return _tempString; }
            set
            {
                _tempString = value;
                OnPropertyChanged("TempString");
            }
        }

        /// <summary>
        /// Set by SelectLogFile. ReadInternalLog and flashReadTimer_Tick write to this path.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// True only after SelectLogFile opened the chosen file and found a backslash in its path.
        /// </summary>
        public bool ValidFile
        {
            get { return _validFile; }
            set
            {
                _validFile = value;
                OnPropertyChanged("ValidFile");
            }
        }

        string _flashReadStatusMessage = "";

        /// <summary>
        /// Progress text for flash reads. ReadInternalLog sets page numbers here, and the flash
        /// read timer sets the elapsed time and the final total.
        /// </summary>
        public string FlashReadStatusMessage
        {
            get { return _flashReadStatusMessage; }
            set
            {
                _flashReadStatusMessage = value;
                OnPropertyChanged("FlashReadStatusMessage");
            }
        }

        string _flashClearStatusMessage = "";

        public string FlashClearStatusMessage
        {
            get { return _flashClearStatusMessage; }
            set
            {
                _flashClearStatusMessage = value;
                OnPropertyChanged("FlashClearStatusMessage");
            }
        }

        /// <summary>
        /// Path that LogLocalData appends to; empty after a cancelled selection.
        /// </summary>
        public string LocalLogFileName
        {
            get { return _localLogFileName; }
            set
            {
                _localLogFileName = value;
                OnPropertyChanged("LocalLogFileName");
            }
        }

        public bool ValidLocalLogFile
        {
            get { return _validLocalLogFile; }
            set
            {
                _validLocalLogFile = value;
                OnPropertyChanged("ValidLocalLogFile");
            }
        }

        public string LoadLogFileName
        {
            get { return _loadLogFileName; }
            set
            {
                _loadLogFileName = value;
                OnPropertyChanged("LoadLogFileName");
            }
        }

        public bool ValidLoadLogFile
        {
            get { return _validLoadLogFile; }
            set
            {
                _validLoadLogFile = value;
                OnPropertyChanged("ValidLoadLogFile");
            }
        }

        /// <summary>
        /// While true, StartLocalDataLogging keeps writing rows.
        /// </summary>
        public bool IsLocalLogging
        {
            get { return _isLocalLogging; }
            set
            {
                _isLocalLogging = value;
                OnPropertyChanged("IsLocalLogging");
            }
        }

        /// <summary>
        /// Seconds between local log rows, 5 by default. StartLocalDataLogging multiplies it by
        /// 1000.
        /// </summary>
        long _localLogInterval = 5;
        public long LocalLogInterval
        {
            get { return _localLogInterval; }
            set
            {
                _localLogInterval = value;
                OnPropertyChanged("LocalLogInterval");
            }
        }

        /// <summary>
        /// Starts true. LaunchTimeSyncForm sets it false when the prompt is answered No or closed
        /// any other way, and after that no prompt appears until something sets it back.
        /// </summary>
        bool _allowTimeSync = true;
        public bool AllowTimeSync
        {
            get { return _allowTimeSync; }
            set
            {
                _allowTimeSync = value;
                OnPropertyChanged("AllowTimeSync");
            }
        }

        /// <summary>
        /// Status of the last load. It is empty at start and can hold an exception message from
        /// file selection, the no-valid-lines message or the completion text.
        /// </summary>
        public string LoadLogStatus
        {
            get { return _loadLogStatus; }
            set
            {
                _loadLogStatus = value;
                OnPropertyChanged("LoadLogStatus");
            }
        }

        public bool DiagTabOpen
        {
            get { return _diagTabOpen; }
            set
            {
                _diagTabOpen = value;
                OnPropertyChanged("DiagTabOpen");
            }
        }
        public bool ShockTabOpen
        {
            get { return _shockTabOpen; }
            set
            {
                _shockTabOpen = value;
                OnPropertyChanged("ShockTabOpen");
            }
        }

        private GUIReleaseVersion _guiReleaseVersion;

        /// <summary>
        /// Set once, in the constructor, from GetVersionKey.
        /// </summary>
        public GUIReleaseVersion GUIReleaseVersion
        {
            get { return _guiReleaseVersion; }
            set { _guiReleaseVersion = value; OnPropertyChanged("GUIReleaseVersion"); }
        }
        #endregion

        #region Commands

        #region ClearShockEvent Command

        RelayCommand _clearShockEventCommand;
        /// <summary>
        /// Created on first access and reused afterwards. It has no CanExecute test, so it always
        /// runs ClearShockEvent.
        /// </summary>
        public RelayCommand ClearShockEventCommand
        {
            get
            {
                if (_clearShockEventCommand == null)
                {
                    _clearShockEventCommand = new RelayCommand(() =>
                    {
                        ClearShockEvent();

                    }
                                                                 );
                }
                return _clearShockEventCommand;
            }
        }

        #endregion
        #endregion



        #region Behaviors

        /// <summary>
        /// Text-mode flash read. It marks a flash read in progress, pauses the refresh, waits five
        /// seconds, drains the input buffer, sends the read command as text and starts the
        /// one-second timer. It returns at once; flashReadTimer_Tick finishes the read by writing
        /// everything received to FileName and restarting the refresh.
        /// </summary>
        public void ReadFlashLog()
        {
            int max = 0;                       // up to 10 tries to clear the input buffer

            // Cleared so the tick handler counts quiet ticks from zero.
            loopCounter = 0;
            // Pause the data refresh
            _dRController.FlashReadInProgressFlag = true;
            _dRController.PauseDataRefresh();
            // Delay spins on the calling thread for 5000 ms. If that is the UI thread, the window
            // does not respond meanwhile.
            Delay(5000);

            // Clear Text Field
            firstLine = true;

            // Start the 1 second timer that checks for the response start
            InitReadTimer();

            // Clear out the input buffer
            while (_dRController.SerialPort.BytesToRead != 0 && max < 10)
            {
                // Whatever is waiting goes to the console and both buffers are discarded. The max
                // counter caps this at ten passes even if bytes keep arriving.
                Console.WriteLine(_dRController.SerialPort.ReadExisting());
                _dRController.SerialPort.DiscardInBuffer();
                _dRController.SerialPort.DiscardOutBuffer();
                max++;
            }

            // The stopwatch feeds the elapsed times shown in FlashReadStatusMessage. timeCounter
            // is compared with FlashStatus.ReadTimeSec on each tick.
            readStopWatch.Reset();
            readStopWatch.Start();
            timeCounter = 0;

            // A bare line ending goes out before the command, and both strings end in carriage
            // return and line feed.
            _dRController.SerialPort.Write("\r\n");
            _dRController.SerialPort.Write("read flash\r\n");

            // From here the timer ticks on the dispatcher thread once a second, using the handler
            // InitReadTimer attached.
            flashReadTimer.Start();
        }

        public DispatcherTimer breakTimer = new DispatcherTimer();
        /// <summary>
        /// Its tick interval and handler are set in InitReadTimer for each read.
        /// </summary>
        public DispatcherTimer flashReadTimer = new DispatcherTimer();
        public DispatcherTimer flashClearTimer = new DispatcherTimer();
        /// <summary>
        /// Measures one text-mode read; it is reset at the start of each read.
        /// </summary>
        public Stopwatch readStopWatch = new Stopwatch();
        /// <summary>
        /// While this is true, WriteLineToFile creates the file and then clears the flag. Both read
        /// starters set it back to true.
        /// </summary>
        public bool firstLine = true;
        /// <summary>
        /// While this is true, LogLocalData writes LogHeader. SelectLocalLogFile sets it when a new
        /// file is chosen.
        /// </summary>
        public bool newLocalLog = true;
        /// <summary>
        /// Starts true. Each completed refresh clears it, and a clock sync, a finished text-mode
        /// flash read and a retried log-interval update set it. While it is true,
        /// LaunchTimeSyncForm clears it instead of counting the report.
        /// </summary>
        public bool inCoolDown = true;

        public bool SwitchToCommandMode()
        {
            return true;
        }

        /// <summary>
        /// Attaches the tick handler on every call, and the handler removes itself once when the
        /// read ends. One call per read therefore keeps exactly one subscription.
        /// </summary>
        public void InitReadTimer()
        {
            this.flashReadTimer.Tick += new EventHandler(flashReadTimer_Tick);
            // One tick per second, so ReadTimeSec and the ten quiet ticks are both counted in
            // seconds.
            this.flashReadTimer.Interval = new TimeSpan(0, 0, 0, 1);
        }

        /// <summary>
        /// The first call after firstLine is set creates or truncates the file; later calls append.
        /// No line ending is added, so the text is written exactly as given.
        /// </summary>
        public void WriteLineToFile(string line, string filename)
        {
            if (firstLine)
            {
                using (StreamWriter file = new StreamWriter(File.Open(filename, FileMode.Create)))
                {
                    file.Write(line);
                    firstLine = false;
                }
            }
            else
            {
                using (StreamWriter file = new StreamWriter(File.Open(filename, FileMode.Append)))
                {
                    file.Write(line);
                }

            }
        }

        /// <summary>
        /// Asks for a CSV path, proposing 923DataLog_ followed by GetTimeStamp. On success FileName
        /// and ValidFile are set; otherwise both are cleared and a message box explains. In every
        /// case the flash read status text is cleared afterwards.
        /// </summary>
        public void SelectLogFile()
        {
            Stream myStream;

            // Create a SaveFileDialog to request a path and file name to save to.
            SaveFileDialog saveDialog1 = new SaveFileDialog();

            saveDialog1.FileName = ("923DataLog_" + GetTimeStamp() + ".csv");
            saveDialog1.Filter = "(*.csv)|*.csv";
            saveDialog1.FilterIndex = 1;
            saveDialog1.RestoreDirectory = true;

            // ShowDialog returns a nullable bool. Comparing it with false treats both true and
            // null as accepted.
            if (saveDialog1.ShowDialog() != false)
            {
                // The stream from OpenFile is closed at once. Together with the backslash test, it
                // only decides whether the path is taken.
                if ((myStream = saveDialog1.OpenFile()) != null && Isfilepathexist(saveDialog1.FileName))
                {
                    this.FileName = saveDialog1.FileName;
                    this.ValidFile = true;
                    myStream.Close();
                }
                else
                {
                    this.FileName = "";
                    this.ValidFile = false;
                    MessageBox.Show("Log File Not Selected\rPlease Select a Valid Log File");
                }
            }
            else
            {
                this.FileName = "";
                this.ValidFile = false;
                MessageBox.Show("Log File Not Selected\rPlease Select a Valid Log File");
            }
            
            //Clear Progress Message
            FlashReadStatusMessage = "";
        }

        /// <summary>
        /// Builds month_day_year_hour_minute_second from the local clock with no zero padding, so
        /// minute 5 appears as 5 and hour 14 as 14.
        /// </summary>
        public string GetTimeStamp()
        {
            String s_mon = DateTime.Now.Month.ToString();
            String s_day = DateTime.Now.Day.ToString();
            String s_year = DateTime.Now.Year.ToString();
            String s_hour = DateTime.Now.Hour.ToString();
            String s_mins = DateTime.Now.Minute.ToString();
            String s_sec = DateTime.Now.Second.ToString();

            return s_mon + '_' + s_day + '_' + s_year + '_' + s_hour + '_' + s_mins + '_' + s_sec;
        }

        /// <summary>
        /// True when the name splits into more than one piece at a backslash. "dir\file.csv" gives
        /// two pieces and passes; a bare "file.csv" gives one piece and fails.
        /// </summary>
        private bool Isfilepathexist(string filename)
        {
            if(filename.Split('\\').Length > 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Register-based flash read. It sets bit 0 of register 40521, re-reads it and waits until
        /// the card reports ready. Then, for each page, it sets bit 1 of 40522, re-reads that
        /// register, waits until the page status reads false, reads the page from 40523 and appends
        /// its records to FileName. A failed step calls FailFunction and returns false. Each wait
        /// can block the caller for up to five seconds.
        /// </summary>
        public bool ReadInternalLog()
        {
            FlashReadStatusMessage = "";
            // Milliseconds that each WaitFor call may spend.
            int timeOut = 5000;
            // Size taken from the flash status model, in the same units as numToRead, since
            // counted grows by 256 per page.
            long total = this.FlashStatus.LogFileSize;
            int pageNum = 0;
            // First register of the page window; every page is read from here.
            int startAddr = 40523;
            // Registers per page. MBRead returns two bytes per register, so a full page is 512
            // bytes, which WritePageToFile splits into four 128-byte records.
            int numToRead = 256;
            byte[] response = new byte[numToRead];

            this.timeoutFlag = false;

            // Rounds total up to whole pages for the progress text. For total 600, remainder is
            // 256 - 88 = 168 and totalBlocks is (600 + 168) / 256 = 3.
            long remainder = numToRead - (total % numToRead);
            long totalBlocks = (total + remainder) / numToRead;
            // With pageNum still 0, this equals the whole total.
            long toRead = total - ((long)pageNum * numToRead);
            long counted = 0;

            // Arms the two-second timer that sets timeoutFlag. The waits below use their own
            // deadline instead.
            InitTimeoutTimer();

            // Request read_ready
            if (!TriggerUpdateReadyToLoadOrDone())
            {
                FailFunction("Failed to trigger update ready/done");
                return false;
            }

            // Wait for the target to acknowledge it is ready to load
            ITag tag = _tagGroups.Find(g => g.Description == "Flash Status Registers").Tags.ToList().Find(t => t.Description == "FW Update Ready to Load or Done");
            // Reads this one register before the wait. WaitFor only re-evaluates the FlashStatus
            // property and issues no reads of its own.
            _dRController.RefreshTag(((ModbusTag)tag));

            if(WaitFor(() => FlashStatus.UpdateReadyToLoadOrDone, true, timeOut, "Flash Status: UpdateReadyToLoadOrDone"))
            {
                // pageNum becomes 1, which makes the first page create the file with its header.
                pageNum++;
            }
            else
            {
                FailFunction("Read Failed: page " + pageNum);
                return false;
            }

            // counted grows by a full 256 per page, including the short last page, so the loop
            // ends once every page is in. For total 600: page 1 leaves toRead at 344, page 2
            // leaves 88, and page 3 reads those 88 registers while counted reaches 768.
            while (counted < total)
            {
                FlashReadStatusMessage = "Flash Read: page [" + pageNum + "/" + totalBlocks + "]";
                System.Console.WriteLine("Flash Read: page [" + pageNum + "/" + totalBlocks  + "]");

                // From the second page on, the ready-or-done flag must still be true. It is
                // checked from the property value without a fresh read.
                if (!(FlashStatus.UpdateReadyToLoadOrDone) && (pageNum > 1))
                {
                    FailFunction("Read Failed: page " + pageNum);
                    return false;
                }

                // Requests the next page; a failed write ends the read.
                if (!TriggerUpdatePageReadStatus())
                {
                    FailFunction("Read Failed: Failed to update page read status");
                    return false;
                }

                tag = _tagGroups.Find(g => g.Description == "Flash Status Registers").Tags.ToList().Find(t => t.Description == "Page Ready/Done");
                // As before the first page, the register is read once and WaitFor then polls only
                // the property.
                _dRController.RefreshTag(((ModbusTag)tag));

                if (toRead >= numToRead)
                {
                    // Get the page of the data from the flash
                    if (WaitFor(() => FlashStatus.FWUpdatePageReadStatus, false, timeOut, "PageReadStatus"))
                    {
                        // Reads 256 registers in chunks of 50. A null result means some chunk
                        // failed.
                        response = MBRead(startAddr, numToRead);

                        if (response != null)
                        {
                            // Page 1 creates the file with FlashLogHeader; later pages append.
                            if (pageNum == 1)
                            {
                                WritePageToFile(true, response, FileName);
                            }
                            else
                            {
                                WritePageToFile(false, response, FileName);
                            }
                        }
                        else
                        {
                            FailFunction("Read Failed: page " + pageNum);
                            return false;
                        }

                        // Uses pageNum before it is incremented, so after page n this is total
                        // minus n full pages.
                        toRead = total - ((long)pageNum * numToRead);
                        counted += numToRead;

                        pageNum++;
                    }
                    else
                    {
                        FailFunction("Read Failed: page " + pageNum);
                        return false;
                    }
                }
                else if ((toRead > 0) && (toRead < numToRead))
                {
                    if (WaitFor(() => FlashStatus.FWUpdatePageReadStatus, false, timeOut, "PageReadStatus"))
                    {
                        // Only the remaining registers are read, giving 2 × toRead bytes. With 88
                        // registers that is 176 bytes. The first 128-byte record is decoded, and
                        // the other three lie past the end, so InterpretRaw returns empty strings
                        // and three empty lines follow the row.
                        response = MBRead(startAddr, (int)toRead);
                        if (response != null)
                        {
                            if (pageNum == 1)
                            {
                                WritePageToFile(true, response, FileName);
                            }
                            else
                            {
                                WritePageToFile(false, response, FileName);
                            }
                        }
                        else
                        {
                            FailFunction("Read Failed: page " + pageNum);
                            return false;
                        }

                        // A full page is counted even though fewer registers were read. That
                        // pushes counted to at least total and ends the loop.
                        counted += numToRead;

                        pageNum++;
                    }
                    else
                    {
                        FailFunction("Read Failed: page " + pageNum);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Splits a register read into requests of 50 registers and copies each reply into one byte
        /// array. For 256 registers, five full chunks fill bytes 0 to 499 and a request for 6
        /// registers at startAddr + 250 fills bytes 500 to 511. For 88 registers, one chunk of 50
        /// and one of 38 give 176 bytes.
        /// </summary>
        private byte[] MBRead(int startAddr, int numToRead)
        {
            int chunkSize = 50;
            int remainder = numToRead % chunkSize;
            double numberOfBlocks = Math.Floor((double)numToRead / chunkSize);
            byte[] returnData = new byte[numToRead * 2];

            try
            {
                // numberOfBlocks passes for full chunks, then one more pass for the remainder.
                for (int i = 0; i < numberOfBlocks + 1; i++)
                {
                    if (i < numberOfBlocks)
                    {
                        // Chunk i starts at register startAddr + 50i and lands at byte 100i.
                        Array.Copy(_dRController.ModBusRead(MBRegType.Holding, (ushort)(startAddr + (i * chunkSize)), (ushort)chunkSize), 0, returnData, i * (chunkSize * 2), chunkSize * 2);
                    }
                    else
                    {
                        Array.Copy(_dRController.ModBusRead(MBRegType.Holding, (ushort)(startAddr + (i * chunkSize)), (ushort)remainder), 0, returnData, i * (chunkSize * 2), remainder * 2);
                    }
                }
                return returnData;
            }
            catch(Exception e)
            {
                // Any exception from a read or a copy gives null, which every caller treats as a
                // failed page.
                return null;
            }
        }

        /// <summary>
        /// Busy-polls test until it returns condition or the deadline passes, logging a line on
        /// each pass. The final comparison decides, so a value that arrives right at the deadline
        /// still counts. It blocks the calling thread for up to time milliseconds and reads nothing
        /// from the card itself.
        /// </summary>
        private bool WaitFor(Func<bool> test, bool condition, int time, string variableName)
        {
            DateTime timeOutTime = DateTime.Now.AddMilliseconds(time);

            while ((test() != condition) && (DateTime.Now < timeOutTime))
            {
                System.Console.WriteLine("Waiting for " + variableName + " to be " + condition.ToString());
            }

            if (test() == condition)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Replaces the shared static timer with a new repeating two-second timer. Its Elapsed
        /// handler sets timeoutFlag on a thread-pool thread.
        /// </summary>
        private void InitTimeoutTimer()
        {
            TimeoutTimer = new System.Timers.Timer(2000);
            TimeoutTimer.Elapsed += new ElapsedEventHandler(TimeoutTimer_Elapsed);

            TimeoutTimer.Interval = 2000;
            TimeoutTimer.Enabled = true;
        }

        /// <summary>
        /// Splits one 512-byte page into four 128-byte records at offsets 0, 128, 256 and 384 and
        /// writes one CSV line per record. A record that does not fit in page becomes an empty
        /// line. When isNew is true the file is truncated and FlashLogHeader written first;
        /// otherwise the lines are appended.
        /// </summary>
        public void WritePageToFile(bool isNew, byte[] page, string filename)
        {
            string reg1CSVString = InterpretRaw(page, 0, 128);
            string reg2CSVString = InterpretRaw(page, 128, 128);
            string reg3CSVString = InterpretRaw(page, 256, 128);
            string reg4CSVString = InterpretRaw(page, 384, 128);

            if (isNew)
            {
                using (StreamWriter file = new StreamWriter(File.Open(filename, FileMode.Create)))
                {
                    file.WriteLine(FlashLogHeader);
                    file.WriteLine(reg1CSVString);
                    file.WriteLine(reg2CSVString);
                    file.WriteLine(reg3CSVString);
                    file.WriteLine(reg4CSVString);
                }
            }
            else
            {
                using (StreamWriter file = new StreamWriter(File.Open(filename, FileMode.Append)))
                {
                    file.WriteLine(reg1CSVString);
                    file.WriteLine(reg2CSVString);
                    file.WriteLine(reg3CSVString);
                    file.WriteLine(reg4CSVString);
                }
            }
        }

        /// <summary>
        /// Takes the current value of tag 40521 as last refreshed, applies SetBit(0) and writes the
        /// result back. The short cast keeps the bit pattern, so 0x8001 goes out as -32767. Returns
        /// the controller's write result.
        /// </summary>
        public bool TriggerUpdateReadyToLoadOrDone()
        {

            // Looked up by address here but by description in ReadInternalLog, so both lookups
            // must stay in step with the register map.
            ITag tag = _tagGroups.Find(g => g.Description == "Flash Status Registers").Tags.ToList().Find(t => t.Address == 40521);
            ushort value = tag.Value.SetBit(0);

            return _dRController.ModBusWrite(((ModbusTag)tag), (short)value);
        }


        /// <summary>
        /// Same pattern for register 40522 with bit 1, which ReadInternalLog writes before each
        /// page.
        /// </summary>
        public bool TriggerUpdatePageReadStatus()
        {
            ITag tag = _tagGroups.Find(g => g.Description == "Flash Status Registers").Tags.ToList().Find(t => t.Address == 40522);
            ushort value = tag.Value.SetBit(1);

            return _dRController.ModBusWrite(((ModbusTag)tag), (short)value);
        }

        /// <summary>
        /// Clears FlashReadInProgressFlag and logs the reason. It does not restart the data
        /// refresh.
        /// </summary>
        private void FailFunction(string err)
        {
            _dRController.FlashReadInProgressFlag = false;
            Console.WriteLine(err);
            Console.WriteLine("Read Failed");

        }

        /// <summary>
        /// Formats len bytes from startLocation as two-digit hex values, each followed by a comma.
        /// A start past the end gives an empty string. An overrunning range is cut to page.Length %
        /// len bytes: a 300-byte page read from 256 with len 128 yields the 44 bytes from 256 to
        /// 299.
        /// </summary>
        private string GetCSVString(byte[] page, int startLocation, int len)
        {
            if (startLocation > page.Length)
            {
                return "";
            }

            if (startLocation + len > page.Length)
            {
                len = page.Length % len;
            }

            string returnString = "";

            for (int i = startLocation; i < startLocation + len; i++)
            {
                returnString = returnString + page[i].ToString("X2") + ",";
            }

            return returnString;
        }

        /// <summary>
        /// Decodes one 128-byte record into a CSV row in FlashLogHeader order. The record holds six
        /// time bytes (second, minute, hour, day, month, year), fifteen 4-byte floats for the three
        /// rails and two thermocouples, and three big-endian 32-bit raw ADC values. Then come six
        /// big-endian 16-bit maximums and minimums, three big-endian 32-bit averages, three speed
        /// floats, a status byte and an RPM float: 119 bytes in all.
        /// </summary>
        private string InterpretRaw(byte[] page, int startLocation, int len)
        {
            int i = 0;
            int scalar = 1;
            string cardStatus = "";

            if (startLocation > page.Length)
            {
                return "";
            }

            // A record that reaches past the end of page yields an empty row, as happens for the
            // short last page in ReadInternalLog.
            if (startLocation + len > page.Length)
            {
                len = page.Length % len;
                return "";
            }

            byte[] readBytes = new byte[len];
            Array.Copy(page, startLocation, readBytes, 0, len);

            // Each time byte is printed in hex, so a byte of 0x59 prints as 59. This matches the
            // digit-per-nibble packing printIntAsHex builds for SyncClocks.
            string sec = readBytes[i++].ToString("X2");
            string min = readBytes[i++].ToString("X2");
            string hour = readBytes[i++].ToString("X2");
            string day = readBytes[i++].ToString("X2");
            string month = readBytes[i++].ToString("X2");
            // Only two year digits are stored; the century is prefixed as the text 20.
            string year = "20" + readBytes[i++].ToString("X2");

            // BitConverter.ToSingle reads in the machine's byte order. The integers below are
            // instead assembled most significant byte first. Offsets 6 to 65 hold the fifteen
            // floats.
            string maxVoltage3_3 = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string minVoltage3_3 = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string avgVoltage3_3 = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;

            string maxVoltage5 = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string minVoltage5 = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string avgVoltage5 = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;

            string maxVoltage12 = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string minVoltage12 = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string avgVoltage12 = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;

            string maxTC1Temp = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string minTC1Temp = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string avgTC1Temp = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;

            string maxTC2Temp = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string minTC2Temp = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string avgTC2Temp = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;

            // Bytes 00 00 01 02 give 258. These three values sit at offsets 66 to 77.
            int rawADC1 = (readBytes[i++] << 24 | readBytes[i++] << 16 | readBytes[i++] << 8 | readBytes[i++]);
            int rawADC2 = (readBytes[i++] << 24 | readBytes[i++] << 16 | readBytes[i++] << 8 | readBytes[i++]);
            int rawADC3 = (readBytes[i++] << 24 | readBytes[i++] << 16 | readBytes[i++] << 8 | readBytes[i++]);

            // Two bytes, high byte first, cast to short keep their sign, so FF FE gives -2. The
            // record holds all three maximums, then all three minimums, at offsets 78 to 89.
            short maxADC1 = (short)(readBytes[i++] << 8 | readBytes[i++]);
            short maxADC2 = (short)(readBytes[i++] << 8 | readBytes[i++]);
            short maxADC3 = (short)(readBytes[i++] << 8 | readBytes[i++]);
            short minADC1 = (short)(readBytes[i++] << 8 | readBytes[i++]);
            short minADC2 = (short)(readBytes[i++] << 8 | readBytes[i++]);
            short minADC3 = (short)(readBytes[i++] << 8 | readBytes[i++]);

            // Offsets 90 to 101.
            int avgADC1 = (readBytes[i++] << 24 | readBytes[i++] << 16 | readBytes[i++] << 8 | readBytes[i++]);
            int avgADC2 = (readBytes[i++] << 24 | readBytes[i++] << 16 | readBytes[i++] << 8 | readBytes[i++]);
            int avgADC3 = (readBytes[i++] << 24 | readBytes[i++] << 16 | readBytes[i++] << 8 | readBytes[i++]);

            // Offsets 102 to 113.
            string maxSpeed = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string minSpeed = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;
            string avgSpeed = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);
            i += 4;

            // Offset 114: 1 means CARD_SETUP, 2 means NORMAL, and any other value is UNKNOWN.
            byte status = readBytes[i++];
            if (status == 1)
                cardStatus = "CARD_SETUP";
            else if (status == 2)
                cardStatus = "NORMAL";
            else
                cardStatus = "UNKNOWN";

            // Offsets 115 to 118. i is not advanced, since nothing follows.
            string rpmAverage = BitConverter.ToSingle(readBytes, i).ToString(CultureInfo.InvariantCulture);

            // The cast to ushort keeps the low 16 bits. That leaves the shorts' bits unchanged,
            // but an int average such as 0x00010005 passes only 0x0005. TwosComplimentToDouble
            // then receives width 12 and scalar 1.
            double decADC1Max = SensorData.TwosComplimentToDouble((ushort)maxADC1, 12, scalar);
            string ADC1Max = decADC1Max.ToString(CultureInfo.InvariantCulture);

            double decADC2Max = SensorData.TwosComplimentToDouble((ushort)maxADC2, 12, scalar);
            string ADC2Max = decADC2Max.ToString(CultureInfo.InvariantCulture);

            double decADC3Max = SensorData.TwosComplimentToDouble((ushort)maxADC3, 12, scalar);
            string ADC3Max = decADC3Max.ToString(CultureInfo.InvariantCulture);

            double decADC1Min = SensorData.TwosComplimentToDouble((ushort)minADC1, 12, scalar);
            string ADC1Min = decADC1Min.ToString(CultureInfo.InvariantCulture);

            double decADC2Min = SensorData.TwosComplimentToDouble((ushort)minADC2, 12, scalar);
            string ADC2Min = decADC2Min.ToString(CultureInfo.InvariantCulture);

            double decADC3Min = SensorData.TwosComplimentToDouble((ushort)minADC3, 12, scalar);
            string ADC3Min = decADC3Min.ToString(CultureInfo.InvariantCulture);

            double decADC1Avg = SensorData.TwosComplimentToDouble((ushort)avgADC1, 12, scalar);
            string ADC1Avg = decADC1Avg.ToString(CultureInfo.InvariantCulture);

            double decADC2Avg = SensorData.TwosComplimentToDouble((ushort)avgADC2, 12, scalar);
            string ADC2Avg = decADC2Avg.ToString(CultureInfo.InvariantCulture);

            double decADC3Avg = SensorData.TwosComplimentToDouble((ushort)avgADC3, 12, scalar);
            string ADC3Avg = decADC3Avg.ToString(CultureInfo.InvariantCulture);



            // Date as day/month/year and time as hour:minute:second. The ADC values go out per
            // channel as max, min, avg, although they were decoded as all maximums, then all
            // minimums, then all averages.
            return day + '/' + month + '/' + year + "," + hour + ':' + min + ':' + sec + ',' + maxVoltage3_3 + ',' + minVoltage3_3 + ',' + avgVoltage3_3 + ',' + maxVoltage5 + ',' + minVoltage5 + ',' + avgVoltage5 + ',' + maxVoltage12 + ',' + minVoltage12 + ',' + avgVoltage12 + ',' + maxTC1Temp + ',' + minTC1Temp + ',' + avgTC1Temp + ',' + maxTC2Temp + ',' + minTC2Temp + ',' + avgTC2Temp + ',' + rawADC1 + ',' + rawADC2 + ',' + rawADC3 + ',' + ADC1Max + ',' + ADC1Min + ',' + ADC1Avg + ',' + ADC2Max + ',' + ADC2Min + ',' + ADC2Avg + ',' + ADC3Max + ',' + ADC3Min + ',' + ADC3Avg + ',' + maxSpeed + ',' + minSpeed + ',' + avgSpeed + ',' + cardStatus + ',' + rpmAverage;
        }

        /// <summary>
        /// Spins until the time has passed, keeping a core busy and blocking the calling thread. On
        /// the UI thread no dispatcher work runs during the wait, including DispatcherTimer ticks.
        /// </summary>
        public void Delay(int time)
        {
            DateTime delayOver = System.DateTime.Now.AddMilliseconds(time);

            while (System.DateTime.Now < delayOver)
            {
            }
        }
        #endregion


        /// <summary>
        /// RTU form of ReadFlashLog, with the same pause, five-second wait, buffer drain and timer.
        /// The read is requested with RTU command 0x0F and two zero words, and
        /// FlashReadInProgressFlag is not set here. flashReadTimer_Tick ends it the same way.
        /// </summary>
        public void ReadFlashLogRTU()
        {
            byte[] response = new byte[512];

            int max = 0;                       // up to 10 tries to clear the input buffer

            // Pause the data refresh
            _dRController.PauseDataRefresh();
            Delay(5000);

            // Clear Text Field
            firstLine = true;

            // Start the 1 second timer that checks for the response start
            InitReadTimer();

            // Clear out the input buffer
            while (_dRController.SerialPort.BytesToRead != 0 && max < 10)
            {
                Console.WriteLine(_dRController.SerialPort.ReadExisting());
                _dRController.SerialPort.DiscardInBuffer();
                _dRController.SerialPort.DiscardOutBuffer();
                max++;
            }

            readStopWatch.Reset();
            readStopWatch.Start();
            timeCounter = 0;
            loopCounter = 0;

            // Issue the Read Command
            _dRController.RTUCommand(0x0F, new int[2] { 0, 0 });

            // Received bytes collect in the port buffer until the tick handler reads them all at
            // the end.
            flashReadTimer.Start();
        }

        /// <summary>
        /// Like SelectLogFile but for the local log. A successful choice also sets newLocalLog, so
        /// LogHeader is written before the next row. Unlike SelectLogFile, it leaves the flash read
        /// status untouched.
        /// </summary>
        public void SelectLocalLogFile()
        {
            Stream myStream;

            // Create a SaveFileDialog to request a path and file name to save to.
            SaveFileDialog saveDialog1 = new SaveFileDialog();

            saveDialog1.FileName = ("923LocalDataLog_" + GetTimeStamp() + ".csv");
            saveDialog1.Filter = "(*.csv)|*.csv";
            saveDialog1.FilterIndex = 1;
            saveDialog1.RestoreDirectory = true;

            if (saveDialog1.ShowDialog() != false)
            {
                if ((myStream = saveDialog1.OpenFile()) != null && Isfilepathexist(saveDialog1.FileName))
                {
                    this.LocalLogFileName = saveDialog1.FileName;
                    this.ValidLocalLogFile = true;
                    this.newLocalLog = true;
                    myStream.Close();
                }
                else
                {
                    this.LocalLogFileName = "";
                    this.ValidLocalLogFile = false;
                    MessageBox.Show("Log File Not Selected\rPlease Select a Valid Log File");
                }
            }
            else
            {
                this.LocalLogFileName = "";
                this.ValidLocalLogFile = false;
                MessageBox.Show("Log File Not Selected\rPlease Select a Valid Log File");
            }
        }

        /// <summary>
        /// Writes one row per LocalLogInterval seconds until IsLocalLogging turns false,
        /// subtracting the time the write took. With interval 5 and a 120 ms write it sleeps 4880
        /// ms; a write longer than the interval starts the next one at once. It blocks the calling
        /// thread for the whole session.
        /// </summary>
        public void StartLocalDataLogging()
        {
            Stopwatch sw = new Stopwatch();

            while (this.IsLocalLogging)
            {
                sw.Reset();
                sw.Start();
                LogLocalData();
                sw.Stop();
                // Computed as a long and cast to int only for Sleep.
                long waitTime = (this.LocalLogInterval * 1000) - sw.ElapsedMilliseconds;
                if (waitTime >0)
                {
                    System.Threading.Thread.Sleep((int)waitTime);
                }
                
            }
        }

        /// <summary>
        /// Appends one row of current sensor values and their maximums and minimums to
        /// LocalLogFileName. For a new file it first writes LogHeader and a blank line. Rows are
        /// skipped while the data refresh is disabled, and any exception goes to the console and is
        /// dropped.
        /// </summary>
        public void LogLocalData()
        {
                if (!allowLocalLog)
                    return;
            
                // the log is written in the invariant culture, in which LoadLogFile reads it
                CultureInfo culture = CultureInfo.CurrentCulture;
                // CurrentCulture belongs to the current thread. The finally block restores it even
                // when writing fails.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                try
                {
                    if (newLocalLog)
                    {
                        // Append mode, so the header goes after anything already in the file. The
                        // empty line after it has one field, and LoadLogFile drops it.
                        using (StreamWriter file = new StreamWriter(File.Open(LocalLogFileName, FileMode.Append)))
                        {
                            file.WriteLine(LogHeader);
                            file.WriteLine();
                            newLocalLog = false;
                        }
                    }

                    String dol_FormartString;
                    // The row is built with DispTempFahrenheit off, and LogHeader labels these
                    // columns degC. When the flag is already off, the else branch builds the same
                    // row.
                    if (SensorData.DispTempFahrenheit)
                    {
                        SensorData.DispTempFahrenheit = false;
                        // The ",,," runs leave each ADC's max and min columns empty and put its
                        // Measured value in the avg column. That gives every row the 52 fields of
                        // LogHeader, which LoadLogFile requires.
                        dol_FormartString = SensorData.Date.ToString("dd/MM/yyyy") + "," + SensorData.Date.ToString("HH:mm:ss") + "," + SensorData.MaxVolt33 + "," + SensorData.MinVolt33 + "," + SensorData.Voltage33.voltage.Measured + "," + SensorData.MaxVolt5 + "," + SensorData.MinVolt5 + "," + SensorData.Voltage5.voltage.Measured + "," + SensorData.MaxVolt12 + "," + SensorData.MinVolt12 + "," + SensorData.Voltage12.voltage.Measured + "," + SensorData.MaxTC1 + "," + SensorData.MinTC1 + "," + SensorData.TC1.temp.Measured + "," + SensorData.MaxTC2 + "," + SensorData.MinTC2 + "," + SensorData.TC2.temp.Measured + "," + SensorData.MaxTemp + "," + SensorData.MinTemp + "," + SensorData.Temperature.temp.Measured + "," + SensorData.MaxHumidity + "," + SensorData.MinHumidity + "," + SensorData.Humidity.humidity.Measured + ",,," + SensorData.ADC1.Measured + ",,," + SensorData.ADC2.Measured + ",,," + SensorData.ADC3.Measured + ",,," + SensorData.ADC4.Measured + "," + SensorData.MaxSpeed + "," + SensorData.MinSpeed + "," + SensorData.RPM.speed.Measured + "," + SensorData.TotalRotations + "," + SensorData.MaxAccelX + "," + SensorData.MinAccelX + "," + SensorData.AccelerationX.acceleration.Measured + "," + SensorData.MaxAccelY + "," + SensorData.MinAccelY + "," + SensorData.AccelerationY.acceleration.Measured + "," + SensorData.MaxAccelZ + "," + SensorData.MinAccelZ + "," + SensorData.AccelerationZ.acceleration.Measured + "," + SensorData.MaxLight + "," + SensorData.MinLight + "," + SensorData.Light.light.Measured + "," + SensorData.CauseOfLastMicroprocessorReset;
                        // The flag is restored before the file write, so it is back on even if the
                        // append fails.
                        SensorData.DispTempFahrenheit = true;
                        // write to file
                        using (StreamWriter file = new StreamWriter(File.Open(LocalLogFileName, FileMode.Append)))
                        {
                            file.WriteLine(dol_FormartString);
                        }
                    }
                    else
                    {
                        dol_FormartString = SensorData.Date.ToString("dd/MM/yyyy") + "," + SensorData.Date.ToString("HH:mm:ss") + "," + SensorData.MaxVolt33 + "," + SensorData.MinVolt33 + "," + SensorData.Voltage33.voltage.Measured + "," + SensorData.MaxVolt5 + "," + SensorData.MinVolt5 + "," + SensorData.Voltage5.voltage.Measured + "," + SensorData.MaxVolt12 + "," + SensorData.MinVolt12 + "," + SensorData.Voltage12.voltage.Measured + "," + SensorData.MaxTC1 + "," + SensorData.MinTC1 + "," + SensorData.TC1.temp.Measured + "," + SensorData.MaxTC2 + "," + SensorData.MinTC2 + "," + SensorData.TC2.temp.Measured + "," + SensorData.MaxTemp + "," + SensorData.MinTemp + "," + SensorData.Temperature.temp.Measured + "," + SensorData.MaxHumidity + "," + SensorData.MinHumidity + "," + SensorData.Humidity.humidity.Measured + ",,," + SensorData.ADC1.Measured + ",,," + SensorData.ADC2.Measured + ",,," + SensorData.ADC3.Measured + ",,," + SensorData.ADC4.Measured + "," + SensorData.MaxSpeed + "," + SensorData.MinSpeed + "," + SensorData.RPM.speed.Measured + "," + SensorData.TotalRotations + "," + SensorData.MaxAccelX + "," + SensorData.MinAccelX + "," + SensorData.AccelerationX.acceleration.Measured + "," + SensorData.MaxAccelY + "," + SensorData.MinAccelY + "," + SensorData.AccelerationY.acceleration.Measured + "," + SensorData.MaxAccelZ + "," + SensorData.MinAccelZ + "," + SensorData.AccelerationZ.acceleration.Measured + "," + SensorData.MaxLight + "," + SensorData.MinLight + "," + SensorData.Light.light.Measured + "," + SensorData.CauseOfLastMicroprocessorReset;
                        // write to file
                        using (StreamWriter file = new StreamWriter(File.Open(LocalLogFileName, FileMode.Append)))
                        {
                            file.WriteLine(dol_FormartString);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures are not reported to the caller; the culture is still restored
                    // below.
                    Console.WriteLine("Exception in Local Logging");
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
        }

        /// <summary>
        /// Asks for an existing CSV. The file is opened and closed once to test it, and the path is
        /// kept only if it also contains a backslash. Any exception, from the dialog or the open,
        /// ends up as text in LoadLogStatus.
        /// </summary>
        public void SelectLoadableLogFile()
        {
            try
            {
                Stream myStream;

                // Create an OpenFileDialog to request the log file to load.
                OpenFileDialog openDialog1 = new OpenFileDialog();

                openDialog1.Filter = "(*.csv)|*.csv";
                openDialog1.FilterIndex = 1;
                openDialog1.RestoreDirectory = true;

                if (openDialog1.ShowDialog() != false)
                {
                    if ((myStream = openDialog1.OpenFile()) != null && Isfilepathexist(openDialog1.FileName))
                    {
                        this.LoadLogFileName = openDialog1.FileName;
                        this.ValidLoadLogFile = true;
                        myStream.Close();

                        this.LoadLogStatus = "";
                    }
                    else
                    {
                        this.LoadLogFileName = "";
                        this.ValidLoadLogFile = false;
                        MessageBox.Show("Log File Not Selected\rPlease Select a Valid Log File");
                    }
                }
                else
                {
                    this.LoadLogFileName = "";
                    this.ValidLoadLogFile = false;
                    MessageBox.Show("Log File Not Selected\rPlease Select a Valid Log File");
                }
            }
            catch (Exception ex)
            {
                this.LoadLogStatus = ex.Message.ToString();
            }
        }

        /// <summary>
        /// Reads a local log CSV and refills the sensor chart collections. Lines with exactly 52
        /// fields are kept, and the first of them is dropped as the header. A row whose date or any
        /// parsed value fails is left out of every series. Each series plots the row average,
        /// except at the row holding the series' largest maximum or smallest minimum, where it
        /// plots that value.
        /// </summary>
        public void LoadLogFile()
        {
            // example line input
            /*
            12/01/2015, 11:08:26, 3.3009, 3.2958, 3.2983, 4.9988, 4.9929, 4.9959, 5.0448, FAULT, 5.0448, 2.2163, 2.0874, 2.1519, 
            2.2163, 2.0911, 2.1537, 2.5796, 2.4724, 2.5260, 34.9827, 32.8545, 33.9186, 4097, 2274, 2273, 4096, 2273, 2272, 
            4096, 2243, 2270, 4096, 2270, 2270, 1504, 1503, 1503, 0, 0.0003, -0.0012, -0.0005, 0.0002, -0.0012, -0.0005, 
            0.9773, 0.9629, 0.9704, 91, 0, 30.5036, NORMAL
            */

            LoadLogStatus = "";

            // clear the existing collection
            SensorData.ClearCollections();

            // Opens the file for reading. An exception here reaches the caller after
            // ClearCollections has already emptied the charts.
            StreamReader reader = new StreamReader(File.OpenRead(LoadLogFileName));
            char[] _buffer = new char[reader.BaseStream.Length];
            reader.Read(_buffer, 0, (int)(reader.BaseStream.Length));
            reader.Close();
            string WholeFile = new string(_buffer);

            //split lines by comma / return
            string[] date_time_Lines = WholeFile.Split('\r');
            // Sized for every line but filled from index 0 with kept lines only, so its tail stays
            // null.
            string[][] fileLines = new string[date_time_Lines.Length][];
            int validEntryCount = 0;
            int startOffset = 0;
            for (int i = 0; i < date_time_Lines.Length; i++)
            {
                // String.Split always returns at least one element, so this runs at least once and
                // startOffset is 1 after the loop.
                startOffset = 1;                            // accounts for the header "date,time,..."
                // 0x34 is 52, the column count of LogHeader, so the header line and rows written
                // by LogLocalData pass. Blank lines and 34-column flash dumps do not. Splitting on
                // '\r' leaves a leading '\n' on later lines, which the date trim below removes.
                if (date_time_Lines[i].Split(',').Length == 0x34)
                {
                    fileLines[validEntryCount] = date_time_Lines[i].Split(',');
                    validEntryCount++;
                }
            }
            // A header and three rows give 4 kept lines, which this reduces to 3 entries.
            validEntryCount--;                // the header line is not an entry

            // check there are valid entries
            if (validEntryCount <= 0)
            {
                // A file with only the header, or with no 52-field line at all, ends here.
                this.LoadLogStatus = "No Valid Lines. Load Failed";
                return;
            }

            // iterate over the loaded lines
            string[] dateCol = new string[validEntryCount];
            string[] V3_3Max = new string[validEntryCount];
            string[] V3_3Min = new string[validEntryCount];
            string[] V3_3Avg = new string[validEntryCount];
            string[] V5Max = new string[validEntryCount];
            string[] V5Min = new string[validEntryCount];
            string[] V5Avg = new string[validEntryCount];
            string[] V12Max = new string[validEntryCount];
            string[] V12Min = new string[validEntryCount];
            string[] V12Avg = new string[validEntryCount];
            string[] tempMaxTC1 = new string[validEntryCount];
            string[] tempMinTC1 = new string[validEntryCount];
            string[] tempAvgTC1 = new string[validEntryCount];
            string[] tempMaxTC2 = new string[validEntryCount];
            string[] tempMinTC2 = new string[validEntryCount];
            string[] tempAvgTC2 = new string[validEntryCount];
            string[] tempMax = new string[validEntryCount];
            string[] tempMin = new string[validEntryCount];
            string[] tempAvg = new string[validEntryCount];
            string[] humMax = new string[validEntryCount];
            string[] humMin = new string[validEntryCount];
            string[] humAvg = new string[validEntryCount];
            string[] speedMax = new string[validEntryCount];
            string[] speedMin = new string[validEntryCount];
            string[] speedAvg = new string[validEntryCount];
            string[] accelXMax = new string[validEntryCount];
            string[] accelXMin = new string[validEntryCount];
            string[] accelXAvg = new string[validEntryCount];
            string[] accelYMax = new string[validEntryCount];
            string[] accelYMin = new string[validEntryCount];
            string[] accelYAvg = new string[validEntryCount];
            string[] accelZMax = new string[validEntryCount];
            string[] accelZMin = new string[validEntryCount];
            string[] accelZAvg = new string[validEntryCount];
            string[] lightMax = new string[validEntryCount];
            string[] lightMin = new string[validEntryCount];
            string[] lightAvg = new string[validEntryCount];

            // Read some fields for the local use of this code...
            for (int i = 0; i < validEntryCount; i++)
            {
                // Trim strips the '\n' left by splitting on '\r' and any spaces after the commas.
                // Date and time are then joined with one space to fit the format parsed below.
                dateCol[i] = fileLines[i + startOffset][0].Trim() + " " + fileLines[i + startOffset][1].Trim();
            }

            // read the 3.3V rail
            for (int i = 0; i < validEntryCount; i++)
            {
                // Numeric fields are not trimmed. The Float number style used by
                // ConvertAllToDouble already allows surrounding white space.
                V3_3Max[i] = fileLines[i + startOffset][2];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                V3_3Min[i] = fileLines[i + startOffset][3];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                V3_3Avg[i] = fileLines[i + startOffset][4];
            }

            // read the 5V rail
            for (int i = 0; i < validEntryCount; i++)
            {
                V5Max[i] = fileLines[i + startOffset][5];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                V5Min[i] = fileLines[i + startOffset][6];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                V5Avg[i] = fileLines[i + startOffset][7];
            }

            // read the 12V rail
            for (int i = 0; i < validEntryCount; i++)
            {
                V12Max[i] = fileLines[i + startOffset][8];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                V12Min[i] = fileLines[i + startOffset][9];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                V12Avg[i] = fileLines[i + startOffset][10];
            }

            // Read the TCs
            for (int i = 0; i < validEntryCount; i++)
            {
                tempMaxTC1[i] = fileLines[i + startOffset][11];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                tempMinTC1[i] = fileLines[i + startOffset][12];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                tempAvgTC1[i] = fileLines[i + startOffset][13];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                tempMaxTC2[i] = fileLines[i + startOffset][14];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                tempMinTC2[i] = fileLines[i + startOffset][15];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                tempAvgTC2[i] = fileLines[i + startOffset][16];
            }

            // read the temperatures
            for (int i = 0; i < validEntryCount; i++)
            {
                tempMax[i] = fileLines[i + startOffset][17];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                tempMin[i] = fileLines[i + startOffset][18];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                tempAvg[i] = fileLines[i + startOffset][19];
            }

            // read the humidity
            for (int i = 0; i < validEntryCount; i++)
            {
                humMax[i] = fileLines[i + startOffset][20];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                humMin[i] = fileLines[i + startOffset][21];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                humAvg[i] = fileLines[i + startOffset][22];
            }

            // read the speed
            for (int i = 0; i < validEntryCount; i++)
            {
                // Columns 23 to 34, the ADCs, are not loaded, so speed starts at column 35. Column
                // 38 (total rotations) and column 51 (card status) are skipped too.
                speedMax[i] = fileLines[i + startOffset][35];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                speedMin[i] = fileLines[i + startOffset][36];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                speedAvg[i] = fileLines[i + startOffset][37];
            }

            // read the accelerations
            for (int i = 0; i < validEntryCount; i++)
            {
                // Accelerations X, Y and Z occupy columns 39 to 47, and light occupies 48 to 50.
                accelXMax[i] = fileLines[i + startOffset][39];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                accelXMin[i] = fileLines[i + startOffset][40];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                accelXAvg[i] = fileLines[i + startOffset][41];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                accelYMax[i] = fileLines[i + startOffset][42];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                accelYMin[i] = fileLines[i + startOffset][43];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                accelYAvg[i] = fileLines[i + startOffset][44];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                accelZMax[i] = fileLines[i + startOffset][45];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                accelZMin[i] = fileLines[i + startOffset][46];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                accelZAvg[i] = fileLines[i + startOffset][47];
            }

            // read the light
            for (int i = 0; i < validEntryCount; i++)
            {
                lightMax[i] = fileLines[i + startOffset][48];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                lightMin[i] = fileLines[i + startOffset][49];
            }

            for (int i = 0; i < validEntryCount; i++)
            {
                lightAvg[i] = fileLines[i + startOffset][50];
            }

            // convert data point string to datetime or into array indice
            DateTime[] dates = new DateTime[validEntryCount];
            // Indices of rows to leave out of every series. Failed dates fill it here and failed
            // numbers below.
            List<int> rowsWithErrors = new List<int>();
            for (int i = 0; i < dateCol.Length; i++)
            {
                DateTime parsingHead;
                // The exact format matches the dd/MM/yyyy and HH:mm:ss text LogLocalData writes.
                // The invariant culture makes '/' and ':' match literally.
                if (DateTime.TryParseExact(dateCol[i], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsingHead))
                {
                    parsingHead.AddYears(2000);
                    dates[i] = parsingHead;
                }
                else
                {
                    // The row keeps a default date but is skipped in every series.
                    rowsWithErrors.Add(i);
                }
            }

            // all of the 3x required for average, max, and min
            List<int> errors;
            // Union adds only indices not yet listed, so a row that fails in several columns
            // appears once.
            double[] V3_3Averages = ConvertAllToDouble(V3_3Avg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] V12Averages = ConvertAllToDouble(V12Avg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] humAverages = ConvertAllToDouble(humAvg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] tempAverages = ConvertAllToDouble(tempAvg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] speedAverages = ConvertAllToDouble(speedAvg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] accelXAverages = ConvertAllToDouble(accelXAvg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] accelYAverages = ConvertAllToDouble(accelYAvg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] accelZAverages = ConvertAllToDouble(accelZAvg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] lightAverages = ConvertAllToDouble(lightAvg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] V5Averages = ConvertAllToDouble(V5Avg, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] tempAvgTC1s = ConvertAllToDouble(tempAvgTC1, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] tempAvgTC2s = ConvertAllToDouble(tempAvgTC2, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();

            double[] V3_3Maximums = ConvertAllToDouble(V3_3Max, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] V12Maximums = ConvertAllToDouble(V12Max, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] humMaximums = ConvertAllToDouble(humMax, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] tempMaximums = ConvertAllToDouble(tempMax, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] speedMaximums = ConvertAllToDouble(speedMax, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] accelXMaximums = ConvertAllToDouble(accelXMax, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] accelYMaximums = ConvertAllToDouble(accelYMax, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] accelZMaximums = ConvertAllToDouble(accelZMax, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] lightMaximums = ConvertAllToDouble(lightMax, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] V5Maximums = ConvertAllToDouble(V5Max, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] tempMaxTC1s = ConvertAllToDouble(tempMaxTC1, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] tempMaxTC2s = ConvertAllToDouble(tempMaxTC2, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();

            double[] V3_3Minimums = ConvertAllToDouble(V3_3Min, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] V12Minimums = ConvertAllToDouble(V12Min, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] humMinimums = ConvertAllToDouble(humMin, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] tempMinimums = ConvertAllToDouble(tempMin, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] speedMinimums = ConvertAllToDouble(speedMin, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] accelXMinimums = ConvertAllToDouble(accelXMin, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] accelYMinimums = ConvertAllToDouble(accelYMin, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] accelZMinimums = ConvertAllToDouble(accelZMin, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] lightMinimums = ConvertAllToDouble(lightMin, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] V5Minimums = ConvertAllToDouble(V5Min, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] tempMinTC1s = ConvertAllToDouble(tempMinTC1, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();
            double[] tempMinTC2s = ConvertAllToDouble(tempMinTC2, out errors);
            rowsWithErrors = rowsWithErrors.Union(errors).ToList();

            // index of each extreme value; a FAULT (negative infinity) is no minimum
            int V3_3MaxSpotIndex = V3_3Maximums.ToList().IndexOf(V3_3Maximums.Max());
            // FAULT is stored as negative infinity and filtered out here. If a whole column is
            // FAULT, DefaultIfEmpty supplies 0, and IndexOf gives -1 unless some entry is exactly
            // 0. IndexOf returns the first match, so when rows tie only the earliest is marked.
            int V3_3MinSpotIndex = V3_3Minimums.ToList().IndexOf(V3_3Minimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            // Maximums need no filter, since negative infinity can be the largest value only when
            // the whole column is FAULT.
            int V12MaxSpotIndex = V12Maximums.ToList().IndexOf(V12Maximums.Max());
            int V12MinSpotIndex = V12Minimums.ToList().IndexOf(V12Minimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int humMaxSpotIndex = humMaximums.ToList().IndexOf(humMaximums.Max());
            int humMinSpotIndex = humMinimums.ToList().IndexOf(humMinimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int tempMaxSpotIndex = tempMaximums.ToList().IndexOf(tempMaximums.Max());
            int tempMinSpotIndex = tempMinimums.ToList().IndexOf(tempMinimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int speedMaxSpotIndex = speedMaximums.ToList().IndexOf(speedMaximums.Max());
            int speedMinSpotIndex = speedMinimums.ToList().IndexOf(speedMinimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int accelXMaxSpotIndex = accelXMaximums.ToList().IndexOf(accelXMaximums.Max());
            int accelXMinSpotIndex = accelXMinimums.ToList().IndexOf(accelXMinimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int accelYMaxSpotIndex = accelYMaximums.ToList().IndexOf(accelYMaximums.Max());
            int accelYMinSpotIndex = accelYMinimums.ToList().IndexOf(accelYMinimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int accelZMaxSpotIndex = accelZMaximums.ToList().IndexOf(accelZMaximums.Max());
            int accelZMinSpotIndex = accelZMinimums.ToList().IndexOf(accelZMinimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int lightMaxSpotIndex = lightMaximums.ToList().IndexOf(lightMaximums.Max());
            int lightMinSpotIndex = lightMinimums.ToList().IndexOf(lightMinimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int V5MaxSpotIndex = V5Maximums.ToList().IndexOf(V5Maximums.Max());
            int V5MinSpotIndex = V5Minimums.ToList().IndexOf(V5Minimums.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int tempMaxTC1SpotIndex = tempMaxTC1s.ToList().IndexOf(tempMaxTC1s.Max());
            int tempMinTC1SpotIndex = tempMinTC1s.ToList().IndexOf(tempMinTC1s.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());
            int tempMaxTC2SpotIndex = tempMaxTC2s.ToList().IndexOf(tempMaxTC2s.Max());
            int tempMinTC2SpotIndex = tempMinTC2s.ToList().IndexOf(tempMinTC2s.Where(d => d != Double.NegativeInfinity).DefaultIfEmpty().Min());

            // Add data to collections
            List<VoltagePoint33> v33Points = new List<VoltagePoint33>();
            // Example: maximums 3.30, 3.31, 3.29 and minimums 3.28, 3.27, 3.29 mark row 1 for
            // both. The maximum test comes first, so row 1 plots 3.31 and its minimum is not
            // plotted. Rows 0 and 2 plot their averages.
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == V3_3MaxSpotIndex)
                    {
                        // Each point is built with its series' alarm settings from SensorData.
                        v33Points.Add(new VoltagePoint33(V3_3Maximums[i], dates[i], SensorData.Voltage33Alarms));
                    }
                    else if (i == V3_3MinSpotIndex)
                    {
                        v33Points.Add(new VoltagePoint33(V3_3Minimums[i], dates[i], SensorData.Voltage33Alarms));
                    }
                    else
                    {
                        v33Points.Add(new VoltagePoint33(V3_3Averages[i], dates[i], SensorData.Voltage33Alarms));
                    }
                }

            }
            // This series takes every point. Most of the series below keep only the first 20000
            // rows in file order.
            SensorData.VoltagePoint33Collection.AddRange(v33Points);

            List<VoltagePoint12> v12Points = new List<VoltagePoint12>();
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == V12MaxSpotIndex)
                    {
                        v12Points.Add(new VoltagePoint12(V12Maximums[i], dates[i], SensorData.Voltage12Alarms));
                    }
                    else if (i == V12MinSpotIndex)
                    {
                        v12Points.Add(new VoltagePoint12(V12Minimums[i], dates[i], SensorData.Voltage12Alarms));
                    }
                    else
                    {
                        v12Points.Add(new VoltagePoint12(V12Averages[i], dates[i], SensorData.Voltage12Alarms));
                    }
                }

            }
            // Take(20000) keeps the earliest 20000 points and drops the rest.
            SensorData.VoltagePoint12Collection.AddRange(v12Points.Take(20000));

            List<HumidityPoint> humPoints = new List<HumidityPoint>();
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == humMaxSpotIndex)
                    {
                        humPoints.Add(new HumidityPoint(humMaximums[i], dates[i], SensorData.HumidityAlarms));
                    }
                    else if (i == humMinSpotIndex)
                    {
                        humPoints.Add(new HumidityPoint(humMinimums[i], dates[i], SensorData.HumidityAlarms));
                    }
                    else
                    {
                        humPoints.Add(new HumidityPoint(humAverages[i], dates[i], SensorData.HumidityAlarms));
                    }
                }

            }
            SensorData.HumidityPointCollection.AddRange(humPoints.Take(20000));

            List<TemperaturePoint> tempPoints = new List<TemperaturePoint>();
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == tempMaxSpotIndex)
                    {
                        tempPoints.Add(new TemperaturePoint(tempMaximums[i], dates[i], SensorData.TemperatureAlarms));
                    }
                    else if (i == tempMinSpotIndex)
                    {
                        tempPoints.Add(new TemperaturePoint(tempMinimums[i], dates[i], SensorData.TemperatureAlarms));
                    }
                    else
                    {
                        tempPoints.Add(new TemperaturePoint(tempAverages[i], dates[i], SensorData.TemperatureAlarms));
                    }
                }

            }
            SensorData.TemperaturePointCollection.AddRange(tempPoints.Take(20000));

            List<SpeedPoint> speedPoints = new List<SpeedPoint>();
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == speedMaxSpotIndex)
                    {
                        speedPoints.Add(new SpeedPoint(speedMaximums[i], dates[i], SensorData.SpeedAlarms));
                    }
                    else if (i == speedMinSpotIndex)
                    {
                        speedPoints.Add(new SpeedPoint(speedMinimums[i], dates[i], SensorData.SpeedAlarms));
                    }
                    else
                    {
                        speedPoints.Add(new SpeedPoint(speedAverages[i], dates[i], SensorData.SpeedAlarms));
                    }
                }

            }
            SensorData.SpeedPointCollection.AddRange(speedPoints.Take(20000));

            List<AccelerationPoint> accelerationPointsX = new List<AccelerationPoint>();
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == accelXMaxSpotIndex)
                    {
                        accelerationPointsX.Add(new AccelerationPoint(accelXMaximums[i], dates[i], SensorData.AccelerationAlarms));
                    }
                    else if (i == accelXMinSpotIndex)
                    {
                        accelerationPointsX.Add(new AccelerationPoint(accelXMinimums[i], dates[i], SensorData.AccelerationAlarms));
                    }
                    else
                    {
                        accelerationPointsX.Add(new AccelerationPoint(accelXAverages[i], dates[i], SensorData.AccelerationAlarms));
                    }
                }

            }
            SensorData.AccelerationPointCollectionX.AddRange(accelerationPointsX.Take(20000));


            List<AccelerationPoint> accelerationPointsY = new List<AccelerationPoint>();
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == accelYMaxSpotIndex)
                    {
                        accelerationPointsY.Add(new AccelerationPoint(accelYMaximums[i], dates[i], SensorData.AccelerationAlarms));
                    }
                    else if (i == accelYMinSpotIndex)
                    {
                        accelerationPointsY.Add(new AccelerationPoint(accelYMinimums[i], dates[i], SensorData.AccelerationAlarms));
                    }
                    else
                    {
                        accelerationPointsY.Add(new AccelerationPoint(accelYAverages[i], dates[i], SensorData.AccelerationAlarms));
                    }
                }

            }
            SensorData.AccelerationPointCollectionY.AddRange(accelerationPointsY.Take(20000));


            List<AccelerationPoint> accelerationPointsZ = new List<AccelerationPoint>();
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == accelZMaxSpotIndex)
                    {
                        accelerationPointsZ.Add(new AccelerationPoint(accelZMaximums[i], dates[i], SensorData.AccelerationAlarms));
                    }
                    else if (i == accelZMinSpotIndex)
                    {
                        accelerationPointsZ.Add(new AccelerationPoint(accelZMinimums[i], dates[i], SensorData.AccelerationAlarms));
                    }
                    else
                    {
                        accelerationPointsZ.Add(new AccelerationPoint(accelZAverages[i], dates[i], SensorData.AccelerationAlarms));
                    }
                }

            }
            SensorData.AccelerationPointCollectionZ.AddRange(accelerationPointsZ.Take(20000));

            List<LightPoint> lightPoints = new List<LightPoint>();
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == lightMaxSpotIndex)
                    {
                        lightPoints.Add(new LightPoint(lightMaximums[i], dates[i], SensorData.LightAlarms));
                    }
                    else if (i == lightMinSpotIndex)
                    {
                        lightPoints.Add(new LightPoint(lightMinimums[i], dates[i], SensorData.LightAlarms));
                    }
                    else
                    {
                        lightPoints.Add(new LightPoint(lightAverages[i], dates[i], SensorData.LightAlarms));
                    }
                }

            }
            SensorData.LightPointCollection.AddRange(lightPoints.Take(20000));


            List<VoltagePoint5> v5points = new List<VoltagePoint5>();
            for (int i = 0; i < dates.Length; i++)
            {
                // if i is not an index that failed to convert to double
                if (!rowsWithErrors.Contains(i))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == V5MaxSpotIndex)
                    {
                        v5points.Add(new VoltagePoint5(V5Maximums[i], dates[i], SensorData.Voltage5Alarms));
                    }
                    else if (i == V5MinSpotIndex)
                    {
                        v5points.Add(new VoltagePoint5(V5Minimums[i], dates[i], SensorData.Voltage5Alarms));
                    }
                    else
                    {
                        v5points.Add(new VoltagePoint5(V5Averages[i], dates[i], SensorData.Voltage5Alarms));
                    }
                }

            }
            // Take with the list's own count adds every point, as for the 3.3 V series.
            SensorData.VoltagePoint5Collection.AddRange(v5points.Take(v5points.Count));

            List<TemperaturePoint> tempPointsTC1 = new List<TemperaturePoint>();
            for (int i = 0; i < dates.Length; i++)
            {
                // TC rows whose average is FAULT are left out. In the other series a FAULT average
                // goes in as negative infinity.
                if (!rowsWithErrors.Contains(i) && (tempAvgTC1s[i] != Double.NegativeInfinity))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == tempMaxTC1SpotIndex)
                    {
                        tempPointsTC1.Add(new TemperaturePoint(tempMaxTC1s[i], dates[i], SensorData.TCAlarms));
                    }
                    else if (i == tempMinTC1SpotIndex)
                    {
                        tempPointsTC1.Add(new TemperaturePoint(tempMinTC1s[i], dates[i], SensorData.TCAlarms));
                    }
                    else
                    {
                        tempPointsTC1.Add(new TemperaturePoint(tempAvgTC1s[i], dates[i], SensorData.TCAlarms));
                    }
                }

            }
            SensorData.TC1PointCollection.AddRange(tempPointsTC1.Take(tempPointsTC1.Count));

            List<TemperaturePoint> tempPointsTC2 = new List<TemperaturePoint>();
            for (int i = 0; i < dates.Length; i++)
            {
                if (!rowsWithErrors.Contains(i) && (tempAvgTC2s[i] != Double.NegativeInfinity))
                {
                    // if i is an extrema of one of our sets, add max or min, otherwise add average
                    if (i == tempMaxTC2SpotIndex)
                    {
                        tempPointsTC2.Add(new TemperaturePoint(tempMaxTC2s[i], dates[i], SensorData.TCAlarms));
                    }
                    else if (i == tempMinTC2SpotIndex)
                    {
                        tempPointsTC2.Add(new TemperaturePoint(tempMinTC2s[i], dates[i], SensorData.TCAlarms));
                    }
                    else
                    {
                        tempPointsTC2.Add(new TemperaturePoint(tempAvgTC2s[i], dates[i], SensorData.TCAlarms));
                    }
                }

            }
            SensorData.TC2PointCollection.AddRange(tempPointsTC2.Take(tempPointsTC2.Count));

            this.LoadLogStatus = "Load Complete";
            // An empty property name tells WPF bindings that every property of SensorData may have
            // changed.
            SensorData.OnPropertyChanged(String.Empty);
        }

        /// <summary>
        /// Parses each string with the invariant culture and Float style. "FAULT" becomes negative
        /// infinity and is not an error; any other unparseable text becomes 0 and its index goes
        /// into errors. For example, ["1.5", "FAULT", "x"] gives [1.5, -infinity, 0] and errors
        /// [2].
        /// </summary>
        private double[] ConvertAllToDouble(string[] sArray, out List<int> errors)
        {
            errors = new List<int>();

            double[] d = new double[sArray.Length];
            for (int i = 0; i < sArray.Length; i++)
            {
                double parsingHead;
                if (sArray[i] == "FAULT")
                {
                    d[i] = Double.NegativeInfinity;
                }
                else if (Double.TryParse(sArray[i], NumberStyles.Float, CultureInfo.InvariantCulture, out parsingHead))
                    d[i] = parsingHead;
                else
                {
                    d[i] = 0.0f;
                    errors.Add(i);
                }
            }

            return d;
        }

        /// <summary>
        /// Packs a two-digit decimal number into one digit per nibble. For example, 47 gives 4 × 16
        /// + 7 = 0x47, which is 71.
        /// </summary>
        private UInt16 printIntAsHex(int val)
        {
            int upper = val / 10;
            int lower = val % 10;

            return (UInt16)((upper * 16) + lower);
        }

        /// <summary>
        /// Writes the PC clock from SensorData.CPUDate to the card as two RTU commands, date first
        /// and then time, with the refresh paused. Each command carries two words of nibble-packed
        /// digits. The method reports true whatever the commands return.
        /// </summary>
        public bool SyncClocks()
        {
            _dRController.PauseDataRefresh();

            // The first word holds the day in the high byte and the month in the low byte; the
            // second word holds the two-digit year.
            int[] date = new int[2] { 
                printIntAsHex(SensorData.CPUDate.Day) << 8 | printIntAsHex(SensorData.CPUDate.Month), 
                printIntAsHex(SensorData.CPUDate.Year - 2000) };
            // For 13:45:30 the first word is 0x30 << 8 | 0x45 = 0x3045 and the second is 0x13.
            int[] time = new int[2] { 
                printIntAsHex(SensorData.CPUDate.Second) << 8 | printIntAsHex(SensorData.CPUDate.Minute), 
                printIntAsHex(SensorData.CPUDate.Hour) };

            _dRController.RTUCommand(0x03, date);
            _dRController.RTUCommand(0x04, time);

            _dRController.StartDataRefresh();

            return true;
        }

        /// <summary>
        /// Stops rather than pauses the refresh around RTU command 0x10, then returns that
        /// command's result. ClearShockEventCommand runs this.
        /// </summary>
        public bool ClearShockEvent()
        {
            _dRController.StopDataRefresh();
            bool returnValue = _dRController.RTUCommand(0x10);
            _dRController.StartDataRefresh();
            return returnValue;
        }


        /// <summary>
        /// Stops the refresh and closes the old port. It then builds a new controller over the same
        /// tag groups with the new port, node, interval and baud, joins its events and starts it.
        /// </summary>
        public void UpdateDRController(string sp, int refresh, int node, int baud)
        {
            _dRController.StopDataRefresh();
            _dRController.SerialPort.Close();
            // Assigned through the property so PropertyChanged fires for the new controller.
            DRController = new DataRefreshController(sp, refresh, node, DefaultTimeout, _tagGroups, baud);
            JoinDRController();
            _dRController.StartDataRefresh();
        }

        /// <summary>
        /// Has the card follow its controller's refreshes: the assembly number, the card's own
        /// TagDataRefreshed, which its models listen to, the history, and whether local logging may run.
        /// </summary>
        private void JoinDRController()
        {
            // Handlers are added to whichever controller is in _dRController at the time of the
            // call, so this runs once per new controller. A second call on the same controller
            // would run every handler twice.
            _dRController.DataRefreshComplete += (o, s) => ReportAssemblyNo();
            _dRController.DataRefreshComplete += (o, s) => this.OnTagDataRefreshed();
            // A completed refresh ends any time-sync cool-down.
            _dRController.DataRefreshComplete += (o, s) => inCoolDown = false;
            _dRController.DataRefreshComplete += (o, s) => SensorData.UpdateCollections();
            // Whether local logging may run follows whether the controller's refresh is enabled.
            _dRController.DataRefreshDisabled += (o, s) => allowLocalLog = false;
            _dRController.DataRefreshEnabled += (o, s) => allowLocalLog = true;
        }

        /// <summary>
        /// Sends the new logging interval as RTU command 0x05, making up to three attempts; text
        /// that does not parse as an integer is sent as 0. After a failed attempt the refresh is
        /// stopped and the method waits one second. If any attempt failed, the cool-down is set.
        /// The refresh restarts in every case.
        /// </summary>
        public void UpdateLogIntvl(string logIntToBe)
        {
            // pause data refresh while the interval is written
            _dRController.PauseDataRefresh();

            int tries = 0;
            bool success = false;

            int val;
            int.TryParse(logIntToBe, out val);

            while (tries < 3 && !success)
            {
                success = _dRController.RTUCommand(0x05, val);

                if (!success)
                {
                    _dRController.StopDataRefresh();
                    Delay(1000);
                    tries++;
                }
            }

            // Success on the first attempt leaves tries at 0 and sets no cool-down. Two failures
            // followed by a success leave tries at 2 and set it.
            if (tries > 0)
            {
                inCoolDown = true;
            }

            _dRController.StartDataRefresh();
        }


        /// <summary>
        /// Runs after each refresh so SensorData holds the board's current assembly number.
        /// </summary>
        public void ReportAssemblyNo()
        {
            this.SensorData.assemblyNo = BoardInfo.AssemblyNumber;
        }

        /// <summary>
        /// Sends RTU command 0x0c with argument 0 while the refresh is paused. It then spins for
        /// 500 ms before resuming.
        /// </summary>
        public void ClearFlash()
        {
            _dRController.PauseDataRefresh();

            _dRController.RTUCommand(0x0c, 0x00);

            Delay(500);

            _dRController.StartDataRefresh();
        }



        /// <summary>
        /// Sends a new scalar for one ADC as a 4-byte float, using command 8 plus the channel, so
        /// channel 1 uses 9. The text is parsed with the current culture and becomes 0 if it does
        /// not parse. The refresh is paused and one second passes before the command goes out.
        /// </summary>
        public void UpdateADCScalar(string val, int ch)
        {
            Utilities.Unions.FloatUnion floatUnion = new global::Calvero.Model923.Diagnostics.Utilities.Unions.FloatUnion();

            int commandReference = 8 + ch;

            double realVal;
            double.TryParse(val, out realVal);

            floatUnion.Value = (float)realVal;

            int[] data = new int[4];
            // Array.Copy widens each of the first four bytes into its own int, so data holds one
            // byte value per element.
            Array.Copy(floatUnion.ToByteArray(), data, 4);

            _dRController.PauseDataRefresh();
            Delay(1000);
            _dRController.RTUCommand(commandReference, data);
            _dRController.StartDataRefresh();
        }

        /// <summary>
        /// Sends the new Modbus node as RTU command 0x11 and waits one second. Only then does the
        /// controller's ModbusNode change. Text that does not parse gives node 0.
        /// </summary>
        public void UpdateMDNode(string val)
        {
            _dRController.PauseDataRefresh();

            int val_int;
            int.TryParse(val, out val_int);

            _dRController.RTUCommand(0x11, val_int);
            Delay(1000);
            _dRController.ModbusNode = val_int;

            _dRController.StartDataRefresh();
        }

        /// <summary>
        /// Sends the baud rate as RTU command 0x12, split into two 16-bit halves. 115200 is
        /// 0x1C200, which gives 0xC200 (49664) and 1. The port's own rate changes only if the
        /// command succeeded, and only after a one-second wait.
        /// </summary>
        public void UpdateBaud(int val)
        {
            _dRController.PauseDataRefresh();
            bool success = _dRController.RTUCommand(0x12, val & 0xffff, val >> 16);
            Delay(1000);
            if (success)
            {
                _dRController.SerialPort.BaudRate = val;
            }
            _dRController.StartDataRefresh();
        }

        /// <summary>
        /// Each Init method hands its model the matching group and this card. Find returns null if
        /// the description is not in _tagGroups.
        /// </summary>
        private void InitBoardInfo()
        {
            _boardInfo = new BoardInfo("Board Info", _tagGroups.Find(g => g.Description == "Board Info Registers"), this);
        }

        private void InitSensorInfo()
        {
            _sensorData = new SensorData("Sensor Data", _tagGroups.Find(g => g.Description == "Sensor Data"), this);
        }

        private void InitFlashStatus()
        {
            _flashStatus = new FlashStatus("Flash Status", _tagGroups.Find(g => g.Description == "Flash Status Registers"), this);
        }

        private void InitShockEventData()
        {
            // Found by "Shock Data 1"; the model's own name differs from the group name.
            _shockEvent1Data = new ShockEventData("Shock Event 1 Data", _tagGroups.Find(t => t.Description == "Shock Data 1"), this);
        }

        /// <summary>
        /// Handles SensorData.TimeSyncNeeded. When syncing is allowed, there is no cool-down and no
        /// prompt is open, the first report only counts and the second opens a prompt comparing PC
        /// time with device time. Otherwise the report just clears the cool-down. The prompt runs
        /// with the refresh paused; afterwards the count resets, the history is cleared and the
        /// refresh restarts.
        /// </summary>
        void LaunchTimeSyncForm()
        {
            if (AllowTimeSync && !inCoolDown && !syncAnnoncementUp)
            {
                clockSyncCounter++;
                if (clockSyncCounter > 1)
                {
                    _dRController.PauseDataRefresh();
                    syncAnnoncementUp = true;
                    switch (TimeoutMessageBox.ShowBox("CPU Time: " + this.SensorData.CPUDate + "\r\n" + "Device Time: " + this.SensorData.Date + "\r\nWould you like to synchronize?\r\n", "Time Synchronization"))
                    {
                        // SyncClocks restarts the refresh itself and always returns true, so a Yes
                        // always sets the cool-down.
                        case MessageBoxResult.Yes: if (SyncClocks()) inCoolDown = true; syncAnnoncementUp = false; break;
                        // No turns time sync off until AllowTimeSync is set again.
                        case MessageBoxResult.No: AllowTimeSync = false; syncAnnoncementUp = false; break;
                        // Any other result also turns syncing off.
                        default: AllowTimeSync = false; syncAnnoncementUp = false; break;
                    }
                    clockSyncCounter = 0;
                    // The history is cleared after every prompt, whatever the answer.
                    SensorData.ClearCollections();
                    _dRController.StartDataRefresh();
                }

            }
            else
            {
                // Also reached when syncing is off or a prompt is open, so those reports clear the
                // cool-down as well.
                inCoolDown = false;
            }
        }
        /// <summary>
        /// Reads the release kind from GUIVersionKey.xml in the working directory, with XmlResolver
        /// set to null so the document loads no external resources. Any exception, including a
        /// missing file or node, gives KeyError. Text other than the three known values gives
        /// Unrecognized.
        /// </summary>
        GUIReleaseVersion GetVersionKey()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load("GUIVersionKey.xml");
                // The path is absolute, so the root element must itself be ReleaseVersion.
                // Otherwise SelectSingleNode returns null, reading InnerText throws, and the
                // result is KeyError.
                switch (doc.DocumentElement.SelectSingleNode("/ReleaseVersion").InnerText)
                {
                    case "Engineering": return GUIReleaseVersion.Engineering;
                    case "Production": return GUIReleaseVersion.Production;
                    case "Customer": return GUIReleaseVersion.Customer;
                    default: return GUIReleaseVersion.Unrecognized;
                }

            }
            catch (Exception e)
            {
                return GUIReleaseVersion.KeyError;
            }
        }
        #region Events

        // Data Changed
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local first, so an unsubscribe on another thread between the
        /// test and the call cannot leave a null to invoke.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Tag data Refreshed
        [field: NonSerialized]
        public event EventHandler TagDataRefreshed;
        /// <summary>
        /// Raised through JoinDRController after each completed controller refresh.
        /// </summary>
        protected virtual void OnTagDataRefreshed()
        {
            var handler = this.TagDataRefreshed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every two seconds once InitTimeoutTimer has armed the
        /// timer.
        /// </summary>
        private void TimeoutTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            timeoutFlag = true;
        }


        /// <summary>
        /// Ends a text-mode flash read. Each tick shows the elapsed time and compares BytesToRead
        /// with the last value: an unchanged count adds a quiet tick, and a change resets the
        /// count. The read finishes once timeCounter reaches FlashStatus.ReadTimeSec or ten ticks
        /// in a row pass with no new bytes.
        /// </summary>
        void flashReadTimer_Tick(object sender, EventArgs e)
        {
            if ((timeCounter < FlashStatus.ReadTimeSec) && (loopCounter < 10))
            {
                this.FlashReadStatusMessage = ("Read Time: " + TimeSpan.FromMilliseconds(readStopWatch.ElapsedMilliseconds).ToString(@"hh\:mm\:ss").ToString());
                Console.WriteLine(_dRController.SerialPort.BytesToRead);
                timeCounter++;
                // Example: counts of 100, 250 and 250 on three ticks leave loopCounter at 1 after
                // the third tick.
                if (oldBytesToRead == _dRController.SerialPort.BytesToRead)
                {
                    loopCounter++;
                }
                else
                {
                    oldBytesToRead = _dRController.SerialPort.BytesToRead;
                    loopCounter = 0;
                }
            }
            else
            {
                this.flashReadTimer.Stop();
                // Removing a new delegate for the same method on this instance detaches the
                // handler InitReadTimer added, because delegates compare by target and method.
                this.flashReadTimer.Tick -= new EventHandler(flashReadTimer_Tick);
                // The whole reply is taken from the port buffer at once and written as one block.
                // firstLine is still true, so the file is created afresh.
                string s = _dRController.SerialPort.ReadExisting();
                WriteLineToFile(s, this.FileName);
                readStopWatch.Stop();
                this.FlashReadStatusMessage = "Read Complete\n\rTotal Read Time: " + TimeSpan.FromMilliseconds(readStopWatch.ElapsedMilliseconds).ToString(@"hh\:mm\:ss").ToString();
                _dRController.SerialPort.DiscardInBuffer();
                // Sets the cool-down, clears the in-progress flag set by ReadFlashLog, and
                // restarts the refresh paused at the start of the read.
                inCoolDown = true;
                _dRController.FlashReadInProgressFlag = false;
                _dRController.StartDataRefresh();
            }

        }
        #endregion
    }
}
