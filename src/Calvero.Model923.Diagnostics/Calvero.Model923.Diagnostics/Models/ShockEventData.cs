/*
 * Reads one stored shock event out of the Modbus tag group held by the FormattedData base and
 * turns it into values for display: a peak acceleration tag, a current peak, three 32-sample axis
 * traces and the event's date and time parts. Every property reads the tags again on each get. The
 * axis collection getters convert raw 16-bit words with TwosComplimentToDouble and AccelScale,
 * then store the result in the matching private field and public list. The ShockXData, ShockYData
 * and ShockZData getters wrap a freshly read collection in a plot data source.
 */
using System;
using System.Collections.Generic;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Calvero.Model923.Diagnostics.Models
{
    /// <summary>
    /// provides methods applicable to all Model 923 ShockEvents
    /// </summary>
    public class ShockEventData : FormattedData
    {
        private const string DefaultDescription = "Shock Event Data";
        /// <summary>
        /// Filled only as a side effect of reading ShockXCollection, ShockYCollection or
        /// ShockZCollection; until then each list is empty, and afterwards it holds the 32 scaled
        /// values from the last read.
        /// </summary>
        public List<Double> xs = new List<Double>();
        public List<Double> ys = new List<Double>();
        public List<Double> zs = new List<Double>();

        private RangedObservableCollection<ShockPoint> _shockXCollection = new RangedObservableCollection<ShockPoint>();
        private RangedObservableCollection<ShockPoint> _shockYCollection = new RangedObservableCollection<ShockPoint>();
        private RangedObservableCollection<ShockPoint> _shockZCollection = new RangedObservableCollection<ShockPoint>();

        /// <summary>
        /// Set to the data source most recently built by the matching Data getter; each get builds
        /// a new one.
        /// </summary>
        private EnumerableDataSource<ShockPoint> _shockXData;
        private EnumerableDataSource<ShockPoint> _shockYData;
        private EnumerableDataSource<ShockPoint> _shockZData;
        public ShockEventData()
            : this(new Modbus.TagGroup())
        { }

        public ShockEventData(Modbus.TagGroup tagGroup)
            : this(DefaultDescription, tagGroup)
        { }

        public ShockEventData(string description, Modbus.TagGroup tagGroup)
            : this(description, tagGroup, null)
        { }

        /// <summary>
        /// All shorter constructors end here; only tagGroup and parent are passed on to the base
        /// class.
        /// </summary>
        public ShockEventData(string description, Modbus.TagGroup tagGroup, ITagGroupRefresher parent)
            : base(tagGroup, parent)
        { }

        /// <summary>
        /// Multiplier per raw count applied to every axis sample: a raw word of 100 becomes 4.9.
        /// </summary>
        public double AccelScale
        {
            get
            {
                return 0.049;
            }
        }

        /// <summary>
        /// Builds a new AnalogTag on every get, with fixed limits of ±15 for warnings and ±20 for
        /// alarms, and its Measured value taken from the float that GetFloatUnionFromTags(0, 2)
        /// yields.
        /// </summary>
        public AnalogTag MaxShock
        {
            get
            {
                return new AnalogTag("Peak Acceleration", "g")
                {
                    HighAlarm = 20,
                    HighWarning = 15,
                    LowWarning = -15,
                    LowAlarm = -20,
                    Measured = GetFloatUnionFromTags(0, 2).Value
                };
            }
        }

        /// <summary>
        /// Read the same way as MaxShock but from offset 2, returned as a bare number with no
        /// limits.
        /// </summary>
        public double CurrentMaxShock
        {
            get
            {
                return GetFloatUnionFromTags(2, 2).Value;
            }
        }

        #region Shock Arguments
        /// <summary>
        /// Each get builds a new source over a freshly read ShockXCollection, so it re-reads the
        /// tags; the plot's x is the sample's Point and its y is the Shock value.
        /// </summary>
        public EnumerableDataSource<ShockPoint> ShockXData
        {
            get
            {
                EnumerableDataSource<ShockPoint> temp = new EnumerableDataSource<ShockPoint>(ShockXCollection);
                temp.SetXMapping(x => x.Point);
                temp.SetYMapping(y => y.Shock);
                _shockXData = temp;
                return _shockXData;
            }
        }

        public EnumerableDataSource<ShockPoint> ShockYData
        {
            get
            {
                EnumerableDataSource<ShockPoint> temp = new EnumerableDataSource<ShockPoint>(ShockYCollection);
                temp.SetXMapping(x => x.Point);
                temp.SetYMapping(y => y.Shock);
                _shockYData = temp;
                return _shockYData;
            }
        }

        public EnumerableDataSource<ShockPoint> ShockZData
        {
            get
            {
                EnumerableDataSource<ShockPoint> temp = new EnumerableDataSource<ShockPoint>(ShockZCollection);
                temp.SetXMapping(x => x.Point);
                temp.SetYMapping(y => y.Shock);
                _shockZData = temp;
                return _shockZData;
            }
        }

        /// <summary>
        /// Reads 32 words from tags 10 to 41, converts each as a signed 16-bit value times
        /// AccelScale and pairs it with a Point of i * 5, giving Points 0, 5, ... 155. Example: raw
        /// 65535 becomes -0.049 and raw 200 becomes 9.8.
        /// </summary>
        public RangedObservableCollection<ShockPoint> ShockXCollection
        {
            get
            {
                RangedObservableCollection<ShockPoint> xCollection = new RangedObservableCollection<ShockPoint>();
                for (int i = 0; i < 32; i++)
                {
                    UInt16 temp = GetUInt16FromTags(10 + i, 1, 2);
                    double temp2 = TwosComplimentToDouble(temp, 16, AccelScale);

                    xCollection.Add(new ShockPoint(temp2, i * 5));
                }

                // Publishes the new collection to the field and rebuilds xs from it; if anything
                // here throws, the locally built points are still returned.
                try
                {
                    _shockXCollection = xCollection;
                    xs.Clear();
                    foreach (ShockPoint i in _shockXCollection)
                    {
                        xs.Add(i.Shock);
                    }
                    return _shockXCollection;
                }
                catch (Exception)
                {
                    return xCollection;
                }
            }
        }


        /// <summary>
        /// Same as ShockXCollection but from the 32 tags at 42 to 73, and it refills ys.
        /// </summary>
        public RangedObservableCollection<ShockPoint> ShockYCollection
        {
            get
            {
                RangedObservableCollection<ShockPoint> yCollection = new RangedObservableCollection<ShockPoint>();

                for (int i = 0; i < 32; i++)
                {
                    UInt16 temp = GetUInt16FromTags(42 + i, 1, 2);
                    double temp2 = TwosComplimentToDouble(temp, 16, AccelScale);

                    yCollection.Add(new ShockPoint(temp2, i * 5));
                }

                try
                {
                    _shockYCollection = yCollection;
                    ys.Clear();
                    foreach (ShockPoint i in _shockYCollection)
                    {
                        ys.Add(i.Shock);
                    }
                    return _shockYCollection;
                }
                catch (Exception)
                {
                    return yCollection;
                }
            }
        }

        /// <summary>
        /// Same as ShockXCollection but from the 32 tags at 74 to 105, and it refills zs.
        /// </summary>
        public RangedObservableCollection<ShockPoint> ShockZCollection
        {
            get
            {
                RangedObservableCollection<ShockPoint> zCollection = new RangedObservableCollection<ShockPoint>();
                for (int i = 0; i < 32; i++)
                {
                    UInt16 temp = GetUInt16FromTags(74 + i, 1, 2);
                    double temp2 = TwosComplimentToDouble(temp, 16, AccelScale);
                    temp2 = temp > 32767 ? (65535 - temp + 1) * AccelScale * -1 : temp * AccelScale;

                    zCollection.Add(new ShockPoint(temp2, i * 5));
                }

                try
                {
                    _shockZCollection = zCollection;
                    zs.Clear();
                    foreach (ShockPoint i in _shockZCollection)
                    {
                        zs.Add(i.Shock);
                    }
                    return _shockZCollection;
                }
                catch (Exception)
                {
                    return zCollection;
                }
            }
        }

        /// <summary>
        /// Day and month share tag 106 and differ only in the last argument passed to
        /// GetStringAsIsFromTags; seconds and minutes likewise share tag 108, while year and hours
        /// come from 107 and 109.
        /// </summary>
        public String ShockDay
        {
            get
            {
                return GetStringAsIsFromTags(106, 1, 0);
            }
        }

        public String ShockMonth
        {
            get
            {
                return GetStringAsIsFromTags(106, 1, 1);
            }
        }

        public String ShockYear
        {
            get
            {
                return GetStringAsIsFromTags(107, 1, 2);
            }
        }

        public String ShockSeconds
        {
            get
            {
                return GetStringAsIsFromTags(108, 1, 1);
            }
        }

        public String ShockMinutes
        {
            get
            {
                return GetStringAsIsFromTags(108, 1, 0);
            }
        }

        public String ShockHours
        {
            get
            {
                return GetStringAsIsFromTags(109, 1, 1);
            }
        }
        #endregion
        /// <summary>
        /// Reads raw as a thres-bit two's-complement number times scalar, so values at or above
        /// 2^(thres-1) come out negative. With thres 16 and scalar 0.049, raw 32767 gives 1605.583,
        /// and raw 65535 gives (65536 - 65535) * 0.049 * -1 = -0.049.
        /// </summary>
        public Double TwosComplimentToDouble(UInt16 raw, int thres, Double scalar)
        {
            if (raw >= Math.Pow(2, thres - 1))
            {
                return (Math.Pow(2, thres) - raw) * scalar * -1;
            }
            else
            {
                return raw * scalar;
            }

        }
    }
}
