namespace Calvero.Model923.Diagnostics.Models
{
    /// <summary>
    /// A pressure reading: the card has no pressure sensor yet, so only PressurePointCollection names it.
    /// </summary>
    public class PressurePoint
    {
    }
}
