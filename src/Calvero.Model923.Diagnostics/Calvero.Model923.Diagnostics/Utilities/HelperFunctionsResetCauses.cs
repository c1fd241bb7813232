/*
 * ResetCause maps reset-cause codes to enum members and keeps their display names in Description
 * attributes. Code 0x1 has no member, and Unknown is 0xFFF, so casting other numbers yields
 * undefined enum values.
 */
using System.ComponentModel;

namespace Calvero.Model923.Diagnostics.Utilities
{
    public enum ResetCause : int
    {
        [Description("Power-up")]
        PowerUp = 0x0,

        [Description("Watchdog")]
        Watchdog = 0x2,

        [Description("Software")]
        Software = 0x3,

        [Description("User (NRST pin)")]
        UserNRST = 0x4,

        [Description("Brownout")]
        Brownout = 0x5,

        [Description("Unknown")]
        Unknown = 0xFFF,
    }
}
