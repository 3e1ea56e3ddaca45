using System;
using System.Linq;

using CL.Communication.Link;
using TALVITOR.Utilities;

namespace TALVITOR.Protocols
{
    /// <summary>
    /// Abstract communication channel with a device, built on a link.
    /// This channel transports specific commands (GenericCommand specializations).
    /// </summary>
    public abstract class Channel
    {
        #region Attributes

        internal Link _link;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the direction of the Protocol communication channel.
        /// </summary>
        public Direction LinkDirection
        {
            get
            {
                return _link.LinkDirection;
            }
        }

        /// <summary>
        /// Returns the status of the channel: open or close.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return _link.IsOpen;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the communication channel with the device
        /// </summary>
        public virtual void Open()
        {
            if (_link != null && !_link.IsOpen)
                _link.Open();
        }

        /// <summary>
        /// Closes the communication channel with the device
        /// </summary>
        public virtual void Close()
        {
            if (_link != null && _link.IsOpen)
                _link.Close();
        }

        /// <summary>
        /// Sends a command to the device
        /// </summary>
        /// <param name="cmd">GenericCommand</param>
        /// <param name="report">HID report number</param>
        public virtual void Send(GenericCommand cmd, byte report)
        {
            var packet = cmd.Pack();

            Utilities.Assert.IsTrue(packet.Length <= _link.BufferOutSize,
                "UsbHidGenericProtocol payload buffer is too big. {0}", packet.Length);

            _link.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// Waits and then reads the response, unparses it and returns.
        /// </summary>
        /// <returns>The bufferIn, null if nothing read from device.</returns>
        public virtual GenericCommand Get<cmdType>()
        {
            // Allocate Bufferin
            var buffIn = new byte[_link.BufferInSize];

            // Read
            int read = _link.Read(buffIn, 0, buffIn.Length);
            if (read != buffIn.Length)
                return null;

            // Create command instance
            var inst = typeof(cmdType).GetConstructor(new Type[]{});
            var cmd = inst.Invoke(new object[] { }) as GenericCommand;

            // Unpack bytes received
            cmd.Unpack(buffIn);

            // Check if ack OK
            Utilities.Assert.IsTrue(cmd.Ack == GenericCommand.ACK, "Nack detected [{0}]", cmd.ToString());

            return cmd;
        }

        #endregion
    }

    /// <summary>
    /// Specialization of the Channel super class to implement the
    /// UsbHid generic channel communication channel.
    /// This channel transports HID reports, the first byte being the report number.
    /// </summary>
    public class UsbHidGenericChannel : Channel
    {
        #region Attributes

        private byte _lastTagSent = 0;

        #endregion

        /// <summary>
        /// UsbHid generic protocol constructor with an injected endpoint (Device Under Test)
        /// </summary>
        /// <param name="link">Endpoint</param>
        public UsbHidGenericChannel(Link link)
        {
            _link = link;
        }

        /// <summary>
        /// Sends a command to the device, command is packed, report added
        /// before being sent through the link.
        /// </summary>
        /// <param name="cmd">GenericCommand</param>
        /// <param name="report">HID report number</param>
        public override void Send(GenericCommand cmd, byte report)
        {
            var packet = cmd.Pack();

            Utilities.Assert.IsTrue(packet.Length <= _link.BufferOutSize,
                "UsbHidGenericProtocol payload buffer is too big. {0}", packet.Length);

            // Add report
            var write = new byte[_link.BufferOutSize];
            write[0] = report;
            Array.Copy(packet, 0, write, 1, packet.Length);

            _link.Write(write, 0, write.Length);
            _lastTagSent = cmd.Tag;
        }

        /// <summary>
        /// Waits and then reads the response, unparses it and returns.
        /// </summary>
        /// <returns>The bufferIn, null if nothing read from device.</returns>
        public override GenericCommand Get<cmdType>()
        {
            // Increase to support two get series.
            int tries = 0;

            GenericCommand cmd = null;
            byte command = 255;

            do {
                // Allocate Bufferin
                var bufferIn = new byte[_link.BufferInSize];

                // Read
                var read = _link.Read(bufferIn, 0, bufferIn.Length);
                if (read != bufferIn.Length)
                    return null;

                // Remove report byte
                bufferIn = bufferIn.Skip(1).ToArray();

                // Create command instance
                var inst = typeof(cmdType).GetConstructor(new Type[]{});
                cmd = inst.Invoke(new object[] { }) as GenericCommand;

                // Assign command code
                command = cmd.Command;

                // Unpack bytes received
                cmd.Unpack(bufferIn);

                // Check if ack OK
                Utilities.Assert.IsTrue<NackDetected>(cmd.Ack == GenericCommand.ACK,
                    "Nack detected [{0}]", cmd.ToString());
                tries++;
            } while (cmd.Tag != _lastTagSent && tries < 1);

            // Check Tag.
            Utilities.Assert.IsTrue(cmd.Tag == _lastTagSent, "Invalid tag [{0} vs {1}, {2}]", _lastTagSent, cmd.Tag, cmd.ToString());

            // Check command.
            Utilities.Assert.IsTrue(cmd.Command == command, "Invalid command [{0} vs {1}, {2}]", command, cmd.Command, cmd.ToString());

            return cmd;
        }
    }
}
