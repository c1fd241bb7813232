// Stand-in for DynamicDataDisplay's EnumerableDataSource (a WPF charting library, so a renderer, that no
// package registry serves): it holds the items and the two mappings a chart would plot, and draws nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>The points of a chart: its items and how each maps to x and y.</summary>
    public class EnumerableDataSource<T>
    {
        public EnumerableDataSource(IEnumerable<T> data)
        {
            this.Data = data;
        }

        public IEnumerable<T> Data { get; private set; }

        public Func<T, double> XMapping { get; private set; }

        public Func<T, double> YMapping { get; private set; }

        public void SetXMapping(Func<T, double> mapping)
        {
            this.XMapping = mapping;
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            this.YMapping = mapping;
        }
    }
}
