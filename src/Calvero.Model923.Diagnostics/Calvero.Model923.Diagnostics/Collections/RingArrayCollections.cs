/*
 * Defines seven fixed-capacity collections, one per sensor point type, each a DynamicDataDisplay
 * RingArray created with room for 300 points. As ring buffers, once a collection is full, newer
 * points take the place of the oldest. Each class passes its capacity to the base constructor and
 * adds no behaviour of its own.
 */
using Calvero.Model923.Diagnostics;
using Calvero.Model923.Diagnostics.Models;

namespace Calvero.Model923.Diagnostics.Collections
{
    public class AccelerationPointCollection : Microsoft.Research.DynamicDataDisplay.Common.RingArray<AccelerationPoint>
    {
        /// <summary>
        /// This is the capacity passed to the RingArray base. Each class holds its own copy, so
        /// changing one sensor's window leaves the other six at 300.
        /// </summary>
        private const int TOTAL_POINTS = 300;
        public AccelerationPointCollection()
            : base(TOTAL_POINTS)
        {

        }
    }
    public class HumidityPointCollection : Microsoft.Research.DynamicDataDisplay.Common.RingArray<HumidityPoint>
    {
        private const int TOTAL_POINTS = 300;
        public HumidityPointCollection()
            : base(TOTAL_POINTS)
        {

        }
    }
    public class LightPointCollection : Microsoft.Research.DynamicDataDisplay.Common.RingArray<LightPoint>
    {
        private const int TOTAL_POINTS = 300;
        public LightPointCollection()
            : base(TOTAL_POINTS)
        {

        }
    }
    public class PressurePointCollection : Microsoft.Research.DynamicDataDisplay.Common.RingArray<PressurePoint>
    {
        private const int TOTAL_POINTS = 300;
        public PressurePointCollection()
            : base(TOTAL_POINTS)
        {

        }
    }
    public class SpeedPointCollection : Microsoft.Research.DynamicDataDisplay.Common.RingArray<SpeedPoint>
    {
        private const int TOTAL_POINTS = 300;
        public SpeedPointCollection()
            : base(TOTAL_POINTS)
        {

        }
    }
    public class TemperaturePointCollection : Microsoft.Research.DynamicDataDisplay.Common.RingArray<TemperaturePoint>
    {
        private const int TOTAL_POINTS = 300;
        public TemperaturePointCollection()
            : base(TOTAL_POINTS)
        {

        }
    }
    /// <summary>
    /// The element type is VoltagePoint33, so this collection only accepts that point type.
    /// </summary>
    public class VoltagePointCollection : Microsoft.Research.DynamicDataDisplay.Common.RingArray<VoltagePoint33>
    {
        private const int TOTAL_POINTS = 300;
        public VoltagePointCollection()
            : base(TOTAL_POINTS)
        {

        }
    }
}
