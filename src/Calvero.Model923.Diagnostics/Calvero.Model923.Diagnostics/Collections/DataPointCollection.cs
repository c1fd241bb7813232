/*
 * Declares an internal class, DataPointCollection, whose only member is an empty parameterless
 * constructor.
 */
using Calvero.Model923.Diagnostics;
using Calvero.Model923.Diagnostics.Models;


namespace Calvero.Model923.Diagnostics.Collections
{
    class DataPointCollection
    {
        public DataPointCollection()
        {

        }
    }
}
