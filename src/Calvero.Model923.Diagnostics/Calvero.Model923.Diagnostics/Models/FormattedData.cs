using System;
using System.ComponentModel;
using Calvero.Model923.Diagnostics.Modbus;
using Calvero.Model923.Diagnostics.Utilities.Unions;

namespace Calvero.Model923.Diagnostics.Models
{
    /// <summary>
    /// The base of the models that decode a tag group of the card: it decodes the group's registers
    /// and tells its views to read them again each time the parent has refreshed them.
    /// </summary>
    public abstract class FormattedData : INotifyPropertyChanged
    {
        protected TagGroup _tagGroup;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattedData"/> class over the specified
        /// tag group, refreshed by the specified parent (which may be null).
        /// </summary>
        protected FormattedData(TagGroup tagGroup, ITagGroupRefresher parent)
        {
            this._tagGroup = tagGroup;

            if (parent != null)
            {
                parent.TagDataRefreshed += (o, e) => OnPropertyChanged(String.Empty);
            }
        }

        #endregion

        #region Decoders

        /// <summary>
        /// Gets the bits of <paramref name="count"/> registers from <paramref name="index"/> on, the first
        /// register in the highest bits. Part 0 takes bits 7:0 of each register, part 1 bits 15:8, any
        /// other part the whole register.
        /// </summary>
        private ulong GetBitsFromTags(int index, int count, int part)
        {
            ulong bits = 0;

            for (int i = index; i < index + count; i++)
            {
                ushort value = this._tagGroup.Tags[i].Value;

                switch (part)
                {
                    case 0:
                        bits = (bits << 8) | (byte)value;
                        break;
                    case 1:
                        bits = (bits << 8) | (byte)(value >> 8);
                        break;
                    default:
                        bits = (bits << 16) | value;
                        break;
                }
            }

            return bits;
        }

        protected ushort GetUInt16FromTags(int index, int count, int part)
        {
            return (ushort)GetBitsFromTags(index, count, part);
        }

        protected double GetDoubleFromTags(int index, int count, int part)
        {
            return GetBitsFromTags(index, count, part);
        }

        /// <summary>
        /// Gets the value of the registers as a decimal number.
        /// </summary>
        protected string GetStringFromTags(int index, int count, int part)
        {
            return GetBitsFromTags(index, count, part).ToString();
        }

        /// <summary>
        /// Gets the hexadecimal digits of the registers as they stand: the BCD digits the card stores,
        /// two for each byte taken.
        /// </summary>
        protected string GetStringAsIsFromTags(int index, int count, int part)
        {
            int digits = (part == 0 || part == 1) ? 2 * count : 4 * count;

            return GetBitsFromTags(index, count, part).ToString("X" + digits);
        }

        /// <summary>
        /// Gets a 32-bit value from two registers, the first holding the lower word.
        /// </summary>
        protected uint GetLongFromTags(int index, int count)
        {
            return (uint)(this._tagGroup.Tags[index + 1].Value << 16 | this._tagGroup.Tags[index].Value);
        }

        /// <summary>
        /// Gets a 32-bit value from two registers, the first holding the upper word.
        /// </summary>
        protected uint GetSpecialLongFromTags(int index, int count)
        {
            return (uint)GetBitsFromTags(index, count, 2);
        }

        /// <summary>
        /// Gets the float held in two registers, the first holding its lower bytes.
        /// </summary>
        protected FloatUnion GetFloatUnionFromTags(int index, int count)
        {
            FloatUnion v = new FloatUnion();

            v.Byte0 = (byte)(this._tagGroup.Tags[index].Value & 0x00FF);
            v.Byte1 = (byte)((this._tagGroup.Tags[index].Value & 0xFF00) >> 8);
            v.Byte2 = (byte)(this._tagGroup.Tags[index + 1].Value & 0x00FF);
            v.Byte3 = (byte)((this._tagGroup.Tags[index + 1].Value & 0xFF00) >> 8);

            return v;
        }

        protected float GetFloatFromTags(int index, int count)
        {
            return GetFloatUnionFromTags(index, count).Value;
        }

        #endregion

        #region Events

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
