using System;
using TALVITOR.Utilities;

namespace TALVITOR.Protocols
{
    /// <summary>
    /// Abstract definition of a generic command.
    /// Contains an action (member from Commands specialization),
    /// a payload of which composition depends of the type of command, and its expected size.
    /// </summary>
    public class GenericCommand
    {
        #region Attributes

        private byte[] _payload;

        private byte _command;

        private byte _ack;

        private byte _commandTag;

        private Int32 _length;

        #endregion

        #region Fields

        /// <summary>
        /// Header length in bytes for all commands (command, length, ack, tag)
        /// </summary>
        public static readonly byte HEADER_LEN = 4;

        /// <summary>
        /// Acknowledged response
        /// </summary>
        public static readonly byte ACK = 0x01;

        /// <summary>
        /// Not acknowledged response
        /// </summary>
        public static readonly byte NACK = 0x00;

        /// <summary>
        /// Command tag generator, incremented at each command instanciation
        /// </summary>
        private static byte _tag = 0;

        #endregion

        #region Public Properties

        public byte[] Payload { get => _payload; internal set => _payload = value; }

        /// <summary>
        /// Command id, must implement a defined command identifier.
        /// </summary>
        public byte Command { get => _command; internal set => _command = value; }

        /// <summary>
        /// Command response
        /// </summary>
        public byte Ack { get => _ack; internal set => _ack = value; }

        /// <summary>
        /// Unique command tag used to link response to command at reception.
        /// Auto-populated during instanciation.
        /// Dependant on Channel type of comm. See channel.Get<commandType> implementation.
        /// </summary>
        public byte Tag { get => _commandTag; internal set => _commandTag = value; }

        public Int32 Length { get => _length; internal set => _length = value; }

        #endregion

        /// <summary>
        /// GenericCommand constructor.
        /// </summary>
        public GenericCommand() {
            // Incremented by 1 every GenericCommand construction
            Tag = GenericCommand._tag++;
        }

        /// <summary>
        /// GenericCommand constructor, initialize command members from a byte buffer.
        /// </summary>
        /// <param name="content">Byte buffer, command</param>
        public GenericCommand(byte[] content)
        {
            Unpack(content);
        }

        /// <summary>
        /// Pack serializes the command into an array of bytes
        /// </summary>
        /// <returns>a byte array containing the command</returns>
        public virtual byte[] Pack()
        {
            var b = new byte[Length];

            b[0] = Command;

            b[1] = (byte)Length;

            b[2] = Ack;

            b[3] = Tag;

            Array.Copy(Payload, 0, b, HEADER_LEN, Payload.Length);

            return b;
        }

        /// <summary>
        /// Unpack changes the comand out of a byte array
        /// </summary>
        /// <param name="b">The buffer that must be unpacked.</param>
        public virtual void Unpack(byte[] b)
        {
            try {
                Command = b[0];

                Length = b[1];

                Ack = b[2];

                Tag = b[3];

                Payload = new byte[Length - HEADER_LEN];

                Array.Copy(b, HEADER_LEN, Payload, 0, Payload.Length);
            }
            catch {
                throw new ClException("Invalid command buffer");
            }
        }
    }
}
