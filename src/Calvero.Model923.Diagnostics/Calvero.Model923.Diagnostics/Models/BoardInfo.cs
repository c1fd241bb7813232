using System;
using System.Text;
using Calvero.Model923.Diagnostics.Modbus;

namespace Calvero.Model923.Diagnostics.Models
{
    /// <summary>
    /// The card's identity, from its "Board Info Registers": four texts of eight registers each.
    /// </summary>
    public class BoardInfo : FormattedData
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardInfo"/> class
        /// with the specified description, tag group, and parent refresher.
        /// </summary>
        public BoardInfo(String description, TagGroup tagGroup, ITagGroupRefresher parent)
            : base(tagGroup, parent)
        {
        }

        #endregion

        #region Tag group accessors

        public string SerialNumber
        {
            get { return GetTextFromTags(0); }
        }

        public string DateCode
        {
            get { return GetTextFromTags(8); }
        }

        public string AssemblyNumber
        {
            get { return GetTextFromTags(16); }
        }

        public string PCBNumber
        {
            get { return GetTextFromTags(24); }
        }

        #endregion

        /// <summary>
        /// Gets the text held in the eight registers from <paramref name="index"/> on, two characters
        /// in each register, the first in bits 15:8; the text ends at its first NUL.
        /// </summary>
        private string GetTextFromTags(int index)
        {
            StringBuilder text = new StringBuilder();

            for (int i = index; i < index + 8; i++)
            {
                ushort value = this._tagGroup.Tags[i].Value;

                text.Append((char)(value >> 8));
                text.Append((char)(value & 0x00FF));
            }

            return text.ToString().Split('\0')[0];
        }
    }
}
