/*
 * ModbusTag is a Modbus register tag: an address, a description, a 16-bit value and a register
 * kind. Every setter raises PropertyChanged only when the stored value actually changes, so bound
 * views refresh without redundant events. All three constructors chain into the three-argument
 * one, which assigns through the properties. The MBRegType enum carries human-readable register
 * ranges in Description attributes for display.
 */
using System;
using System.ComponentModel;

namespace Calvero.Model923.Diagnostics.Modbus
{
    public class ModbusTag : ITag, INotifyPropertyChanged
    {
        private const ushort DefaultAddress = 1;
        private const string DefaultDescription = "Modbus Tag";
        private const MBRegType DefaultRegType = MBRegType.Holding;

        private string _description;
        private ushort _address;
        private ushort _value;
        private MBRegType _registerType;
       
        /// <summary>
        /// Chains to address 1, description "Modbus Tag" and Holding register type.
        /// </summary>
        public ModbusTag()
            : this(DefaultAddress, DefaultRegType)
        {
        }

        public ModbusTag(ushort address, MBRegType registerType)
            : this(address, DefaultDescription, registerType)
        {
        }

        public ModbusTag(ushort address, string description, MBRegType registerType)
        {
            // This assigns through the properties rather than the fields. No handler can be
            // attached yet, so no events fire during construction.
            this.Address = address;
            this.Description = description;
            this.RegisterType = registerType;
        }

        public string Description
        {
            get { return this._description; }
            set
            {
                // This is a string equality check. Assigning the same text again raises no event.
                if (this._description != value)
                {
                    this._description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public ushort Address
        {
            get
            {
                return this._address;
            }

            set
            {
                if (this._address != value)
                {
                    this._address = value;
                    OnPropertyChanged("Address");
                }
            }
        }

        /// <summary>
        /// The value is stored raw as an unsigned 16-bit word, 0 to 65535, with no scaling or
        /// register-type check.
        /// </summary>
        public ushort Value
        {
            get
            {
                return this._value;
            }

            set
            {
                if (this._value != value)
                {
                    this._value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public MBRegType RegisterType
        {
            get
            {
                return this._registerType;
            }

            set
            {
                if (this._registerType != value)
                {
                    this._registerType = value;
                    OnPropertyChanged("RegisterType");
                }
            }
        }

        /// <summary>
        /// NonSerialized is applied to the event's backing field, so subscribers are excluded from
        /// serialization of the tag.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This does nothing when no handler is attached. Subclasses may override it to intercept
        /// notifications.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            // For address 12 and description "Pump", this returns "12 - Pump".
            return this._address.ToString() + " - " + this._description;
        }
    }

    #region Modbus register types
    /// <summary>
    /// The members have default ordinals 0 to 3. The Description texts are for display only, and
    /// nothing here checks an Address against them.
    /// </summary>
    public enum MBRegType
    {
        [Description("Discrete Output Coils (00000-09999")]
        Coil,

        [Description("Discrete Input Contacts (10000-19999")]
        DiscreteInput,

        [Description("Analog Input Registers (30000-39999")]
        AnalogInput,

        [Description("Holding Registers (40000-49999")]
        Holding,
    }
    #endregion Modbus register types
}
