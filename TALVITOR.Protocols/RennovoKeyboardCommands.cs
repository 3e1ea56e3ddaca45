using System;
using System.Text;

using TALVITOR.Utilities;

namespace TALVITOR.Protocols
{
    /// <summary>
    /// Command collection for the keyboard firmware, standard UsbHidGeneric channel values.
    /// </summary>
    public class RennovoKeyboardCommands
    {
        #region Enumerations

        /// <summary>
        /// Defines the command list enum
        /// </summary>
        public enum Commands { SetKey, PingPong, SetSerial, SetDeviceName, GetDeviceConfig };

        /// <summary>
        /// Keyboard modifier keys allowed.
        /// </summary>
        public enum KeyModifier
        {
            None = 0x00,
            LeftControl = 0x01,
            LeftShift = 0x02,
            LeftAlt = 0x04,
            LeftGui = 0x08,
            RightControl = 0x10,
            RightShift = 0x20,
            RightAlt = 0x40,
            RightGui = 0x80
        }

        /// <summary>
        /// Key PressMode.
        /// </summary>
        public enum PressMode
        {
            onUp = 0,
            onDown = 1,
            Continuous = 2
        }

        /// <summary>
        /// Price segments
        /// </summary>
        public enum PriceSegment
        {
            Economy = 'E',
            Business = 'B',
            First = 'F'
        }

        #endregion

        #region Commands Nested Class

        /// <summary>
        /// Device info request command class, contains only a request command.
        /// </summary>
        public class GetDeviceConfig : GenericCommand
        {
            #region Attributes

            private byte[] _kSettings = null;

            #endregion

            #region Public Properties

            /// <summary>
            /// Device reported Name
            /// </summary>
            public string Name
            {
                get { return Utilities.Utilities.GetAnsiString(Payload, 1, 17); }
            }

            /// <summary>
            /// Device Price Segment
            /// </summary>
            public PriceSegment PriceSegment
            {
                get {
                    foreach (var v in Enum.GetValues(typeof(PriceSegment)))
                        if ((int)v == Payload[0]) return (PriceSegment)v;

                    return PriceSegment.Economy;
                }
            }

            /// <summary>
            /// Device reported configured keys number. min 1, max 255
            /// </summary>
            public byte KeyNumber
            {
                get { return Payload[18]; }
            }

            /// <summary>
            /// Keys settings (Usages and modifiers) byte array of each key
            /// </summary>
            public byte[] KeysSettings
            {
                get {
                    if (_kSettings == null) {
                        _kSettings = new byte[Length - HEADER_LEN - 19];
                        Array.Copy(Payload, 19, _kSettings, 0, _kSettings.Length);
                    }
                    return _kSettings;
                }
            }

            #endregion

            public GetDeviceConfig()
            {
                Command = (byte)Commands.GetDeviceConfig;
                Payload = new byte[0];
                Length = HEADER_LEN + Payload.Length;
                Ack = GenericCommand.ACK;
            }
        }

        /// <summary>
        /// Key set request command class.
        /// </summary>
        public class SetKey : GenericCommand
        {
            #region Public Properties

            public byte Id { get { return Payload[0]; } }
            public byte Key { get { return Payload[1]; } }
            public KeyModifier Modifier { get { return (KeyModifier)(Payload[2] & ~(byte)KeyModifier.LeftShift); } }
            public PressMode Mode { get { return (PressMode)Payload[3]; } }

            #endregion

            /// <summary>
            /// Default constructor, initializes the command code.
            /// The payload must be filled manually with the content before sending.
            /// </summary>
            public SetKey()
            {
                Command = (byte)Commands.SetKey;
            }

            /// <summary>
            /// Constructor to perform a Key-action
            /// </summary>
            /// <param name="id">Key index (min 1 to MAX_COMBINATION)</param>
            /// <param name="key">HID Usage of the key</param>
            /// <param name="modifier">Keyboard modifier</param>
            /// <param name="mode">Press mode for that key (Click, repeated, maintained).</param>
            public SetKey(byte id, byte key, KeyModifier modifier, PressMode mode)
            {
                // Set command code
                Command = (byte)Commands.SetKey;
                // Uppercase char adds a LeftShift modifier
                if (key >= 'A' && key <= 'Z')
                    modifier |= KeyModifier.LeftShift;
                // Prepare command payload
                Payload = new byte[4] { id, key, (byte)modifier, (byte)mode };
                // Set command length
                Length = HEADER_LEN + Payload.Length;
                // Init ack to default, will be replaced with received NACK value
                Ack = GenericCommand.ACK;
            }
        }

        /// <summary>
        /// Device Name Set command class.
        /// </summary>
        public class SetDeviceName : GenericCommand
        {
            #region Fields

            private static readonly int MAX_LENGTH = 16;

            #endregion

            #region Public Properties

            public byte NameLength { get { return Payload[0]; } }
            public String Name { get { return Encoding.ASCII.GetString(Payload, 1, NameLength); } }

            #endregion

            /// <summary>
            /// Default constructor, initializes the command code.
            /// The payload must be filled manually with the content before sending.
            /// </summary>
            public SetDeviceName() {
                Command = (byte)Commands.SetDeviceName;
            }

            /// <summary>
            /// Device Name Set Constructor.
            /// </summary>
            /// <param name="name">Device name</param>
            public SetDeviceName(string name)
            {
                // Set command code
                Command = (byte)Commands.SetDeviceName;

                // Assert name len
                Utilities.Assert.IsTrue(!String.IsNullOrEmpty(name) && !(name.Length > MAX_LENGTH),
                    "The requested name is invalid or too long.");

                // Prepare command payload
                Payload = new byte[1 + name.Length];
                Payload[0] = ((byte)name.Length);
                Array.Copy(Encoding.ASCII.GetBytes(name), 0, Payload, 1, name.Length);
                Length = HEADER_LEN + Payload.Length;

                // Init ack to default, will be replaced with received NACK value
                Ack = GenericCommand.ACK;
            }
        }
        /// <summary>
        /// Ping/Pong command class.
        /// </summary>
        public class PingPong : GenericCommand
        {
            /// <summary>
            /// Ping/pong constructor.
            /// </summary>
            public PingPong()
            {
                Command = (byte)Commands.PingPong;
                Payload = new byte[0];
                Length = HEADER_LEN + Payload.Length;
                Ack = GenericCommand.ACK;
            }
        }

        /// <summary>
        /// Serial Set command class.
        /// </summary>
        public class SetSerialNumber : GenericCommand
        {
            #region Fields

            public static readonly String BaseSerialnumber = "100000044";
            private static byte[] _magic = { 0xAB, 0xAD, 0xBA, 0xBE };

            #endregion

            #region Public Properties

            public String Serial { get { byte[] b = new byte[_serialLen]; Array.Copy(Payload, _magic.Length, b, 0, _serialLen); return Encoding.Unicode.GetString(b); } }

            #endregion

            #region Attributes

            private int _serialLen = 30;

            #endregion

            #region Public Methods

            public static bool ParseAsciiSerial(string serial, out PriceSegment priceSegment)
            {
                priceSegment = PriceSegment.Economy;
                string[] split = serial.Split('-');
                if (split.Length != 2) return false;
                if (split[0] != BaseSerialnumber) return false;
                // The suffix is the segment letter and the 4 digits that the constructor joins.
                if (split[1].Length != 5) return false;
                PriceSegment p = (PriceSegment)split[1][0];
                if (!Enum.IsDefined(typeof(PriceSegment), p)) return false;
                priceSegment = p;
                return true;
            }

            #endregion

            /// <summary>
            /// Default constructor, initializes the command code.
            /// The payload must be filled manually with the content before sending.
            /// </summary>
            public SetSerialNumber() {
                Command = (byte)Commands.SetSerial;
            }

            /// <summary>
            /// Serial Set Constructor.
            /// </summary>
            /// <param name="serial">Serial number suffix</param>
            /// <param name="pSegment">Price segment</param>
            public SetSerialNumber(String serial, PriceSegment pSegment)
            {
                Command = (byte)Commands.SetSerial;

                serial = String.Format("{0}-{1}{2}", BaseSerialnumber, (char)pSegment, serial);

                Byte[] serialBytes = Encoding.Unicode.GetBytes(serial);

                Utilities.Assert.IsTrue(serialBytes.Length == _serialLen, "Invalid serial number");

                Payload = new byte[_magic.Length + serialBytes.Length];
                Array.Copy(_magic, Payload, _magic.Length);
                Array.Copy(serialBytes, 0, Payload, _magic.Length, serialBytes.Length);

                Length = HEADER_LEN + Payload.Length;

                Ack = GenericCommand.ACK;
            }
        }

        #endregion
    }
}
