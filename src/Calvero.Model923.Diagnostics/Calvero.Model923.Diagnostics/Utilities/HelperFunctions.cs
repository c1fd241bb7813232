/*
 * GUIReleaseVersion ranks release levels from Engineering (5) down to KeyError (1), so numeric
 * comparisons order them. Each level's display name comes from its Description attribute.
 */
using System.ComponentModel;

namespace Calvero.Model923.Diagnostics.Utilities
{
    public enum GUIReleaseVersion : int
    {
        //Lower rank is of a higher Developer privilege 
        [Description("Engineering")]
        Engineering = 5,

        [Description("Production")]
        Production = 4,

        [Description("Customer")]
        Customer = 3,

        [Description("Unrecognized")]
        Unrecognized = 2,

        [Description("KeyError")]
        KeyError = 1
    }
}
