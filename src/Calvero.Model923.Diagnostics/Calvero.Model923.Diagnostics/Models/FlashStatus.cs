using System;
using Calvero.Model923.Diagnostics.Modbus;
using Calvero.Model923.Diagnostics.Utilities;

namespace Calvero.Model923.Diagnostics.Models
{
    /// <summary>
    /// The state of the card's flash log, from its "Flash Status Registers": the log's size and
    /// the handshake bits with which the log is read a page at a time.
    /// </summary>
    public class FlashStatus : FormattedData
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FlashStatus"/> class
        /// with the specified description, tag group, and parent refresher.
        /// </summary>
        public FlashStatus(String description, TagGroup tagGroup, ITagGroupRefresher parent)
            : base(tagGroup, parent)
        {
        }

        #endregion

        #region Tag group accessors

        /// <summary>
        /// Gets the size of the log in registers, from the two size registers.
        /// </summary>
        public uint LogFileSize
        {
            get { return GetLongFromTags(0, 2); }
        }

        /// <summary>
        /// Gets whether the card is ready to hand out its log (bit 0 of 40521).
        /// </summary>
        public bool UpdateReadyToLoadOrDone
        {
            get { return this._tagGroup.Tags[3].Value.BitIsSet(0); }
        }

        /// <summary>
        /// Gets whether a page that was asked for is still being loaded (bit 1 of 40522).
        /// </summary>
        public bool FWUpdatePageReadStatus
        {
            get { return this._tagGroup.Tags[4].Value.BitIsSet(1); }
        }

        /// <summary>
        /// Gets how many seconds a log streamed as text may take: five, and one more for each
        /// kilobyte (512 registers) of the log.
        /// </summary>
        public int ReadTimeSec
        {
            get { return 5 + (int)(this.LogFileSize / 512); }
        }

        #endregion
    }
}
