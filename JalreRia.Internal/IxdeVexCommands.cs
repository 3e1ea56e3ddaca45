/*
 * Defines the command frames used to talk to the device beyond booting, along with the enums for
 * command codes, key modifiers, press modes and price segments. Each frame is a GenericCommand
 * subclass that fills in its command code, payload, total length and expected acknowledgement.
 * Constructors that take arguments build requests with a payload. Parameterless constructors on
 * some frames set only the command code. Typed properties decode payload bytes by fixed position.
 */
using System;
using System.Text;
using TALVITOR.Protocols;
using TALVITOR.Utilities;

namespace JalreRia.Internal
{
    public class IxdeVexCommands
    {         
        public class GetDeviceConfig : GenericCommand
        {
            /// <summary>
            /// Reads the layout version from the low 6 bits of the first payload byte, the same
            /// masking that Config.Version uses.
            /// </summary>
            public byte Version { get { return (byte)(Payload[0] & 0x3f); } }

            public GetDeviceConfig()
            {
                Command = (byte)Commands.GetDeviceConfig;
                Payload = new byte[] { };
                // Length is always the header plus the payload, so an empty request is just
                // HEADER_LEN.
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
        }

        public class GetKeysMap : GenericCommand
        {
            public GetKeysMap()
            {
                Command = (byte)Commands.GetKeysMap;
                Payload = new byte[] { };
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
        }

        public class SetKey : GenericCommand
        {
            /// <summary>
            /// Each key entry is 4 bytes: id, key code, modifier bits and press mode. This matches
            /// the layout of one entry in the key map.
            /// </summary>
            public const int SIZE = 4;

            public byte Id { get { return Payload[0]; } }
            public byte Key { get { return Payload[1]; } }
            /// <summary>
            /// LeftShift is removed on read, so a shift added by the constructor for an upper case
            /// letter does not appear in Modifier, although Payload[2] still holds it.
            /// </summary>
            public KeyModifier Modifier { get { return (KeyModifier)(Payload[2] & ~(int)KeyModifier.LeftShift); } }
            public PressMode Mode { get { return (PressMode)Payload[3]; } }

            public SetKey()
            {
                Command = (byte)Commands.SetKey;
            }

            public SetKey(byte id, byte key, KeyModifier modifier, PressMode mode)
            {
                Command = (byte)Commands.SetKey;
                              
                // Upper case letters are sent with the left shift modifier.
                if (key >= 'A' && key <= 'Z') modifier |= KeyModifier.LeftShift;
                // For example, key 'A' with modifier None is stored with modifier byte 0x02.
                Payload = new byte[] { id, key, (byte)modifier, (byte)mode };
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
        }

        public class SetDeviceName : GenericCommand
        {
            static readonly int MAX_LENGTH = 16;
            public byte NameLength { get { return Payload[0]; } }
            /// <summary>
            /// Decodes NameLength ASCII bytes that follow the length byte.
            /// </summary>
            public string Name { get { return System.Text.Encoding.ASCII.GetString(Payload, 1, NameLength); } }

            public SetDeviceName()
            {
                Command = (byte)Commands.SetDeviceName;
            }

            public SetDeviceName(string name)
            {
                Command = (byte)Commands.SetDeviceName;
                // Names must be 1 to 16 characters long.
                Assert.IsTrue(!string.IsNullOrEmpty(name) && !(name.Length > MAX_LENGTH), "The requested name is invalid or too long.");
                // The payload is a length byte followed by the ASCII text. "Desk" becomes [4, 'D',
                // 'e', 's', 'k'], and Length is HEADER_LEN + 5.
                Payload = new byte[1 + name.Length];
                Payload[0] = (byte)name.Length;
                Array.Copy(Encoding.ASCII.GetBytes(name), 0, Payload, 1, name.Length);
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
        }

        public class PingPong : GenericCommand
        {
            public PingPong()
            {
                Command = (byte)Commands.PingPong;
                Payload = new byte[] { };
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
        }


        public class DisableBenchmarkTrigger : GenericCommand
        {
            public DisableBenchmarkTrigger()
            {
                Command = (byte)Commands.DisableBenchmarkTrigger;
                Payload = new byte[] { };
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
        }

        public class ArmBenchmarkTrigger : GenericCommand
        {
            public ArmBenchmarkTrigger()
            {
                Command = (byte)Commands.ArmBenchmarkTrigger;
            }

            public ArmBenchmarkTrigger(byte triggerKeyId, byte inputKeyId)
            {
                Command = (byte)Commands.ArmBenchmarkTrigger;
                // The input id goes first even though it is the second parameter; KeyId reads it
                // back from byte 0.
                Payload = new byte[] { inputKeyId, triggerKeyId };
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
            public byte KeyId { get { return Payload[0]; } }
        }

        public class SetLed : GenericCommand
        {
            public SetLed()
            {
                Command = (byte)Commands.SetLed;
            }

            public SetLed(bool readyLedOn)
            {
                Command = (byte)Commands.SetLed;
                // A single byte holds 1 for on and 0 for off; ReadyLedOn treats only 1 as on.
                Payload = new byte[] { readyLedOn ? (byte)1 : (byte)0 };
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
            public bool ReadyLedOn { get { return Payload[0] == 1; } }
        }
		
        /// <summary>
        /// Wire codes that the constructors above place in Command.
        /// </summary>
        public enum Commands
        {
            SetKey = 0x07, 
            PingPong = 0x08,
            SetDeviceName = 0x9, 
            GetDeviceConfig = 0x0a, 
            GetKeysMap = 0x0b, 
            ArmBenchmarkTrigger = 0x0c, 
            DisableBenchmarkTrigger = 0x0d,
            SetLed = 0x14,
        }

        /// <summary>
        /// http://www.freebasic.net/wiki/KeyPgUsbScancodes
        /// 
        /// </summary>
        [Flags]
        public enum KeyModifier
        {
            /// <summary>
            /// Flag values combine bitwise, so LeftControl plus LeftShift is 0x03.
            /// </summary>
            None = 0x00,
            LeftControl = 0x01,
            LeftShift = 0x02,
            LeftAlt = 0x04,
            LeftGui = 0x08,
            RightControl = 0x10,
            RightShift = 0x20,
            RightAlt = 0x40,
            RightGui = 0x80,
        }

        public enum PressMode
        {
            onUp = 0x00,
            onDown = 0x01,
            Continuous = 0x02
        }

        /// <summary>
        /// The values fit in 2 bits, which is where the top of config byte 0 stores them.
        /// </summary>
        public enum PriceSegment
        {
            Invalid = 0,
            First = 1,
            Business = 2,
            Economy = 3
        }
    }
}
