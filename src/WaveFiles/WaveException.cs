using System;
using System.Linq;

namespace WaveFiles
{
    /// <summary>
    /// Exception thrown by the Wave class when there is
    /// a problem with the wave file
    /// </summary>
    public class WaveException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Error message from loading or saving
        /// the Wave file</param>
        public WaveException(string message)
            : base(message)
        {
        }
    }
}
