/*
 * Defines ClException, a base exception whose constructors accept either a plain message or a
 * format string with arguments. Its subclasses only forward those constructors, so callers can
 * catch the whole group through the base type. Each subclass keeps a single-string constructor,
 * which lets Assert.Check create it by reflection. DeviceNotFound also keeps the serial number it
 * was raised for.
 */
using System;

namespace TALVITOR.Utilities
{
    public class ClException : Exception
    {
        #region Constructor
        public ClException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message is formatted with String.Format before it reaches Exception, so the
        /// placeholders in format must match args or formatting throws FormatException.
        /// </summary>
        public ClException(string format, params object[] args)
            : base(String.Format(format, args))
        {
        }
        #endregion
    }

    /// <summary>
    /// Default type thrown by the non-generic Assert overloads.
    /// </summary>
    public class AssertionViolated : ClException
    {
        #region Constructor
        public AssertionViolated(string message)
            : base(message)
        {
        }

        public AssertionViolated(string format, params object[] args)
            : base(format, args)
        {
        }

        #endregion
    }

    public class NackDetected : ClException
    {
        #region Constructor
        public NackDetected(string message)
            : base(message)
        {
        }

        public NackDetected(string format, params object[] args)
            : base(format, args)
        {
        }
        #endregion
    }

    public class UsbWriteException : ClException
    {
        #region Constructor
        public UsbWriteException(string message)
            : base(message)
        {
        }

        public UsbWriteException(string format, params object[] args)
            : base(format, args)
        {
        }
        #endregion
    }

    public class UsbReadException : ClException
    {
        #region Constructor
        public UsbReadException(string message)
            : base(message)
        {
        }

        public UsbReadException(string format, params Object[] args)
            : base(format, args)
        {
        }
        #endregion
    }

    public class InvalidConfiguration : ClException
    {
        #region Constructor
        public InvalidConfiguration(string message)
            : base(message)
        {
        }

        public InvalidConfiguration(string format, params object[] args)
            : base(format, args)
        {
        }
        #endregion
    }

    /// <summary>
    /// This exception is thrown when no device was
    /// found with the desired serial number
    /// </summary>
    public class DeviceNotFound : ClException
    {
        public string SerialNumber { get; protected set; }

        /// <summary>
        /// Builds a message such as "Device not found [#1234]" for serial number 1234 and keeps the
        /// raw serial number in SerialNumber for handlers.
        /// </summary>
        public DeviceNotFound(string serialNumber)
            : base("Device not found [#{0}]", serialNumber)
        {
            this.SerialNumber = serialNumber;
        }
    }
}
