/*
 * Holds the boot-level commands, a version query and a reset, plus the ImageVersion type that
 * describes a firmware version. GetVersion decodes a 4-byte reply into major, minor and a 16-bit
 * revision, and IxdeVexinternal and CompatibilityCheck use the major and minor parts to decide
 * support.
 */
using System;
using CL.Usb;
using TALVITOR.Protocols;

namespace JalreRia.Internal
{
    public class RennovoBootCommands
    {
        public class ImageVersion
        {
            public int Major { get; private set; }
            public int Minor { get; private set; }
            public int Revision { get; private set; }
            public ImageVersion(int major, int minor, int revision){ Major = major; Minor = minor; Revision = revision; }
            /// <summary>
            /// "1.1.3" gives 1, 1 and 3. Fewer than three parts, or any non-number, raises a
            /// ClException; parts after the third are ignored.
            /// </summary>
            public ImageVersion(string version)
            {
                try
                {
                    string[] versionElements = version.Split('.');
                    Major = int.Parse(versionElements[0]);
                    Minor = int.Parse(versionElements[1]);
                    Revision = int.Parse(versionElements[2]);
                }
                catch
                {
                    throw new TALVITOR.Utilities.ClException("Invalid RRB version: \"{0}\"", version);
                }
            }
            public override string ToString()
            {
                // Prints the same dotted form that the string constructor parses.
                return string.Format("{0}.{1}.{2}", Major, Minor, Revision);
            }
        }
        public class GetVersion : GenericCommand
        {
            /// <summary>
            /// Byte 0 is the major version, byte 1 the minor, and bytes 2 and 3 a little-endian
            /// revision: [1, 1, 0x2C, 0x01] gives 1.1.300.
            /// </summary>
            public ImageVersion Version { get { return new ImageVersion(Payload[0],Payload[1],(Payload[3]<<8)+Payload[2]); } }
            public GetVersion()
            {
                Command = (byte)Commands.GetVersion;
                Payload = new byte[] { };
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
        }
        public class Reset : GenericCommand
        {
            public Reset()
            {
                Command = (byte)Commands.Reset;
                Payload = new byte[] { };
                Length = HEADER_LEN + Payload.Length;
                Ack = ACK;
            }
        }

        public enum Commands
        {
            GetVersion = 0x00,
            Reset = 0x05
        }
    }
}
