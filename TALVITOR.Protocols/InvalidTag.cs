using System;

using TALVITOR.Utilities;

namespace TALVITOR.Protocols
{
    /// <summary>
    /// Thrown when the parsed request has an invalid tag (receive one without having sent it)
    /// </summary>
    public class InvalidTag : ClException
    {
        #region Public Methods

        public InvalidTag(string message) : base(message) { }

        /// <summary>
        /// Message lists the expected tag first, then the received one, as raw byte values.
        /// </summary>
        public InvalidTag(Byte excpected, Byte received)
            : base("Invalid tag [{0} vs {1}]", excpected, received)
        {
        }

        #endregion
    }
}
