/*
 * Declares an interface whose only member is the EventHandler event TagDataRefreshed.
 */
using System;
using Calvero.Model923.Diagnostics.Models;

namespace Calvero.Model923.Diagnostics.Models
{
    public interface ITagGroupRefresher
    {
        event EventHandler TagDataRefreshed;
    }
}
