using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Timers;
using Calvero.Model923.Diagnostics.Models;
using Calvero.Model923.Diagnostics.Utilities;

namespace Calvero.Model923.Diagnostics.Modbus
{
    /// <summary>
    /// The Modbus RTU master of the card: it polls the card's tag groups over a serial port at each
    /// refresh interval, and reads, writes and sends the card's numbered commands on request, one
    /// request at a time on the line.
    /// </summary>
    public class DataRefreshController : ITagGroupRefresher
    {
        /// <summary>The register number of holding register address 0.</summary>
        private const int FirstHoldingRegister = 40001;
        private const byte ReadHoldingRegisters = 0x03;
        private const byte WriteSingleRegister = 0x06;
        /// <summary>The user-defined function code under which the card takes its numbered commands.</summary>
        private const byte CardCommand = 0x41;

        #region Fields

        private SerialPort _serialPort;
        private System.Timers.Timer _refreshTimer;
        private List<TagGroup> _tagGroups;
        private int _modbusNode;
        private bool _flashReadInProgressFlag;

        private readonly object _lineLock = new object();
        private readonly object _refreshLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRefreshController"/> class on the named port
        /// (8 data bits, no parity, one stop bit). A port that cannot open is left closed.
        /// </summary>
        public DataRefreshController(string portName, int refreshInterval, int node, int timeout, List<TagGroup> tagGroups, int baud)
        {
            this._tagGroups = tagGroups;
            this._modbusNode = node;

            this._refreshTimer = new System.Timers.Timer(refreshInterval);
            this._refreshTimer.Elapsed += RefreshTimer_Elapsed;

            this._serialPort = new SerialPort(portName, baud, Parity.None, 8, StopBits.One);
            this._serialPort.ReadTimeout = timeout;
            this._serialPort.WriteTimeout = timeout;

            try
            {
                this._serialPort.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not open " + portName + ": " + ex.Message);
            }
        }

        #endregion

        #region Properties

        public SerialPort SerialPort
        {
            get { return this._serialPort; }
        }

        /// <summary>
        /// Gets or sets the node addressed.
        /// </summary>
        public int ModbusNode
        {
            get { return this._modbusNode; }
            set { this._modbusNode = value; }
        }

        /// <summary>
        /// Gets or sets whether the flash log is being read; the refresh skips while it is.
        /// </summary>
        public bool FlashReadInProgressFlag
        {
            get { return this._flashReadInProgressFlag; }
            set { this._flashReadInProgressFlag = value; }
        }

        #endregion

        #region Behaviors

        public void StartDataRefresh()
        {
            this._refreshTimer.Start();
            OnDataRefreshEnabled();
        }

        public void PauseDataRefresh()
        {
            this._refreshTimer.Stop();
            OnDataRefreshDisabled();
        }

        public void StopDataRefresh()
        {
            PauseDataRefresh();
        }

        /// <summary>
        /// Reads one register into its tag.
        /// </summary>
        public void RefreshTag(ModbusTag tag)
        {
            ReadTags(new List<ITag>() { tag });
        }

        /// <summary>
        /// Reads <paramref name="count"/> holding registers from register number <paramref name="start"/>
        /// (40001 is address 0) with function 03.
        /// </summary>
        /// <returns>The 2 × count data bytes as they came, or null if the read was lost.</returns>
        public byte[] ModBusRead(MBRegType regType, ushort start, ushort count)
        {
            int address = start - FirstHoldingRegister;
            byte[] response = Transact(new byte[] { ReadHoldingRegisters, (byte)(address >> 8), (byte)address, (byte)(count >> 8), (byte)count }, 5 + 2 * count);

            if (response == null || response[2] != 2 * count)
            {
                return null;
            }

            return response.Skip(3).Take(2 * count).ToArray();
        }

        /// <summary>
        /// Writes one register with function 06.
        /// </summary>
        /// <returns>Whether the card echoed the request.</returns>
        public bool ModBusWrite(ModbusTag tag, short value)
        {
            int address = tag.Address - FirstHoldingRegister;
            byte[] pdu = new byte[] { WriteSingleRegister, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
            byte[] response = Transact(pdu, 8);

            return response != null && response.Skip(1).Take(pdu.Length).SequenceEqual(pdu);
        }

        /// <summary>
        /// Sends one of the card's numbered commands, with its data as 16-bit words:
        /// node, CardCommand, command, word count, the words (upper byte first), CRC.
        /// The card acknowledges with node, CardCommand, command, CRC.
        /// </summary>
        /// <returns>Whether the card acknowledged the command.</returns>
        public bool RTUCommand(int command, params int[] data)
        {
            List<byte> pdu = new List<byte>() { CardCommand, (byte)command, (byte)data.Length };

            foreach (int word in data)
            {
                pdu.Add((byte)(word >> 8));
                pdu.Add((byte)word);
            }

            byte[] response = Transact(pdu.ToArray(), 5);

            return response != null && response[2] == (byte)command;
        }

        /// <summary>
        /// Reads every tag group, one request per run of consecutive registers, then tells the
        /// listeners if anything was read. Skips while the flash log is read or a refresh still runs.
        /// </summary>
        private void RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.FlashReadInProgressFlag || !Monitor.TryEnter(this._refreshLock))
            {
                return;
            }

            try
            {
                bool anyRead = false;

                foreach (TagGroup group in this._tagGroups)
                {
                    foreach (IEnumerable<ITag> run in group.GroupConsecutiveTags())
                    {
                        anyRead |= ReadTags(run.ToList());
                    }
                }

                if (anyRead)
                {
                    OnTagDataRefreshed();
                    OnDataRefreshComplete();
                }
            }
            finally
            {
                Monitor.Exit(this._refreshLock);
            }
        }

        /// <summary>
        /// Reads consecutive registers into their tags.
        /// </summary>
        /// <returns>Whether the read succeeded.</returns>
        private bool ReadTags(List<ITag> tags)
        {
            byte[] data = ModBusRead(MBRegType.Holding, tags[0].Address, (ushort)tags.Count);

            if (data == null)
            {
                return false;
            }

            for (int i = 0; i < tags.Count; i++)
            {
                tags[i].Value = data.ToUInt16((uint)(2 * i), true);
            }

            return true;
        }

        /// <summary>
        /// Sends the PDU to the node addressed, framed with its CRC, and waits for the answer.
        /// </summary>
        /// <returns>The answer, or null if the port is closed, the card is silent or the answer is bad.</returns>
        private byte[] Transact(byte[] pdu, int responseLength)
        {
            byte[] request = new byte[pdu.Length + 3];
            request[0] = (byte)this.ModbusNode;
            pdu.CopyTo(request, 1);
            AppendCRC(request);

            lock (this._lineLock)
            {
                try
                {
                    this._serialPort.DiscardInBuffer();
                    this._serialPort.Write(request, 0, request.Length);

                    byte[] response = new byte[responseLength];
                    for (int read = 0; read < responseLength; )
                    {
                        read += this._serialPort.Read(response, read, responseLength - read);
                    }

                    byte[] check = (byte[])response.Clone();
                    AppendCRC(check);

                    if (response[0] == request[0] && response[1] == request[1] && check.SequenceEqual(response))
                    {
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Modbus request lost: " + ex.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Writes the CRC of the frame's other bytes into its last two, low byte first.
        /// </summary>
        private static void AppendCRC(byte[] frame)
        {
            int crc = CRC.CalcCRC16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        #endregion

        #region Events

        [field: NonSerialized]
        public event EventHandler TagDataRefreshed;
        protected virtual void OnTagDataRefreshed()
        {
            var handler = this.TagDataRefreshed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        [field: NonSerialized]
        public event EventHandler DataRefreshComplete;
        protected virtual void OnDataRefreshComplete()
        {
            var handler = this.DataRefreshComplete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        [field: NonSerialized]
        public event EventHandler DataRefreshEnabled;
        protected virtual void OnDataRefreshEnabled()
        {
            var handler = this.DataRefreshEnabled;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        [field: NonSerialized]
        public event EventHandler DataRefreshDisabled;
        protected virtual void OnDataRefreshDisabled()
        {
            var handler = this.DataRefreshDisabled;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
