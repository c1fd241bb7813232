/*
 * TagGroup holds a named set of ITag objects together with an update rate and an enable flag. Both
 * the update rate and the flag raise PropertyChanged when they change. The tag list is copied once
 * at construction and is then exposed only read-only; the class has no method to add or remove
 * tags. GroupConsecutiveTags sorts tags by Address and splits them into runs of contiguous
 * addresses, which lets a caller handle each run as one address block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Calvero.Model923.Diagnostics.Utilities;

namespace Calvero.Model923.Diagnostics.Modbus
{
   
    public class TagGroup : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the starting UpdateRate applied by every constructor. The code here gives it no
        /// unit.
        /// </summary>
        private const int DefaultUpdateRate = 1000;
        private const string DefaultDescription = "Tag Group";

        private string _description;
        private List<ITag> _tags;
        private int _updateRate;
        private bool _tagUpdatesEnabled;

        public TagGroup()
            : this(DefaultDescription)
        {
        }

        public TagGroup(string description)
            : this(description, new List<ITag>())
        {
        }

        public TagGroup(IEnumerable<ITag> tags)
            : this(DefaultDescription, tags)
        {
        }

        public TagGroup(string description, IEnumerable<ITag> tags)
        {
            this.Description = description;
            // ToList copies the tags, so later changes to the caller's collection do not reach the
            // group. A null sequence throws ArgumentNullException.
            this._tags = tags.ToList<ITag>();
            // TagUpdatesEnabled is not set, so it starts false.
            this.UpdateRate = DefaultUpdateRate;
        }

        public string Description
        {
            get { return this._description; }
            set
            {
                if (this._description != value)
                {
                    this._description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public ReadOnlyCollection<ITag> Tags
        {
            get
            {
                // Each call returns a new read-only wrapper over the same internal list.
                return this._tags.AsReadOnly();
            }
        }

        public int UpdateRate
        {
            get { return this._updateRate; }
            set
            {
                if (this._updateRate != value)
                {
                    this._updateRate = value;
                    OnPropertyChanged("UpdateRate");
                }
            }
        }

        public bool TagUpdatesEnabled
        {
            get { return this._tagUpdatesEnabled; }
            set
            {
                if (this._tagUpdatesEnabled != value)
                {
                    this._tagUpdatesEnabled = value;
                    OnPropertyChanged("TagUpdatesEnabled");
                }
            }
        }

        /// <summary>
        /// This is a lazy iterator, so it re-sorts on every enumeration. A tag joins the current
        /// run only when its address is exactly one above the previous tag's address. For example,
        /// addresses 3, 1, 2, 7, 8, 10 yield [1,2,3], [7,8] and [10]. Duplicate addresses differ by
        /// 0, so they start a new run. The ushort operands are promoted to int before subtracting,
        /// so no wraparound occurs.
        /// </summary>
        public virtual IEnumerable<IEnumerable<ITag>> GroupConsecutiveTags()
        {
            List<ITag> tmpList = new List<ITag>();

            foreach (ITag tag in this.Tags.OrderBy(t => t.Address))
            {
                if ((tmpList.Count == 0) || (tag.Address - tmpList[tmpList.Count - 1].Address) == 1)
                {
                    tmpList.Add(tag);
                }
                else
                {
                    yield return tmpList;
                    // The tag that broke the run becomes the first member of the next run.
                    tmpList = new List<ITag>() { tag };
                }
            }

            // tmpList is never null here. An empty group therefore yields one empty run.
            if (tmpList != null)
            {
                yield return tmpList;
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            // For a group "Pumps" with three tags, this returns "Pumps [3]".
            return this._description + " [" + this._tags.Count().ToString() + "]";
        }
    }

    /// <summary>
    /// ModbusTag implements this contract. Inside TagGroup, only Address is read, for sorting and
    /// grouping.
    /// </summary>
    public interface ITag
    {
        string Description { get; set; }
        ushort Address { get; set; }
        ushort Value { get; set; }
    }
}
