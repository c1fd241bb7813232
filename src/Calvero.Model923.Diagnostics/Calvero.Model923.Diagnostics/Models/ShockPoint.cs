/*
 * Pairs one scaled shock sample with its position on the plot's x axis.
 */
using System;

namespace Calvero.Model923.Diagnostics.Models
{
    public class ShockPoint
    {
        public Int32 Point { get; set; }

        public Double Shock { get; set; }

        /// <summary>
        /// Takes the shock value first and the position second, the reverse of the property order.
        /// </summary>
        public ShockPoint(Double shock, Int32 num)
        {
            Point = num;
            Shock = shock;
        }
    }
}
