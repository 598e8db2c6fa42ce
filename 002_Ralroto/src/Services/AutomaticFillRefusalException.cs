using System;

namespace ralroto.Services
{
    /// <summary>
    /// A value that could be computed but would show wrong in SolidWorks, so the cell is left
    /// as it is and marked with the reason.
    /// </summary>
    internal sealed class AutomaticFillRefusalException : Exception
    {
        public AutomaticFillRefusalException(string message)
            : base(message)
        {
        }
    }
}
