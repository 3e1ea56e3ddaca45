using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CL.Communication.Link;
using CL.Usb.WindowsNativeImpl;
using JalreRia.Internal;
using JalreRia.Public;
using TALVITOR.Protocols;
using TALVITOR.UsbWindowsNotifier;
using TALVITOR.Utilities;
using Xunit;
using Check = TALVITOR.Utilities.Assert;
using Assert = Xunit.Assert;
using Cmd = JalreRia.Internal.IxdeVexCommands;
using Pub = JalreRia.Public.IxdeVexCommands;

namespace Rrb.Tests
{
    /// <summary>
    /// A link that answers each write with the frame that the test sets.
    /// </summary>
    class AnsweringLink : Link
    {
        /// <summary>
        /// Gets the frame without its leading report byte and returns the answer frame, also
        /// without it.
        /// </summary>
        public Func<byte[], byte[]> Answer;
        public byte[] Written;
        byte[] _pending;

        public override Direction LinkDirection { get { return Direction.In; } }
        public override bool IsOpen { get { return true; } }
        public override int BufferInSize { get { return 65; } }
        public override int BufferOutSize { get { return 65; } }
        public override void Open() { }
        public override void Close() { }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Keeps the report byte at index 0, so tests can check which report number was
            // written.
            Written = buffer.Skip(offset).Take(count).ToArray();
            var answer = Answer(Written.Skip(1).ToArray());
            _pending = new byte[65];
            // The answer goes after a zero report byte in a 65-byte report; an answer over 64
            // bytes makes Array.Copy throw.
            Array.Copy(answer, 0, _pending, 1, answer.Length);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Each write answers exactly one read; a second read gets 0 bytes.
            if (_pending == null) return 0;
            Array.Copy(_pending, 0, buffer, offset, count);
            _pending = null;
            return count;
        }
    }

    public class ProtocolsTests
    {
        [Fact]
        public void GenericCommandPacksHeaderAndPayloadAndUnpacksThemBack()
        {
            var name = new Cmd.SetDeviceName("Desk");
            byte[] packed = name.Pack();
            // Length counts the whole command. PingPong's 4 is the header alone (command, length,
            // ACK, tag); here it is 4 header bytes plus a payload of 5 bytes, the name's length
            // and its letters, making 9.
            Assert.Equal(new byte[] { 0x09, 9, GenericCommand.ACK, name.Tag, 4, (byte)'D', (byte)'e', (byte)'s', (byte)'k' }, packed);

            var back = new GenericCommand(packed);
            Assert.Equal(new object[] { name.Command, name.Length, name.Tag }, new object[] { back.Command, back.Length, back.Tag });
            Assert.Equal(name.Payload, back.Payload);

            // Two bytes where the length says 9 are refused.
            Assert.Throws<ClException>(() => new GenericCommand(new byte[] { 0x09, 9 }));
        }

        [Fact]
        public void UsbHidGenericChannelSendsTheReportAndChecksAckTagAndCommand()
        {
            // An echo answers with the same command, ACK and tag, so Get accepts it.
            var link = new AnsweringLink { Answer = frame => frame };
            var channel = new UsbHidGenericChannel(link);

            var ping = new Cmd.PingPong();
            // The second argument becomes the report byte in front of the frame.
            channel.Send(ping, 3);
            Assert.Equal(new byte[] { 3, 0x08, 4, 1, ping.Tag, 0 }, link.Written.Take(6));
            Assert.Equal(ping.Tag, channel.Get<Cmd.PingPong>().Tag);

            // Byte 2 of the frame is the ACK byte.
            link.Answer = frame => { var a = (byte[])frame.Clone(); a[2] = GenericCommand.NACK; return a; };
            channel.Send(new Cmd.PingPong(), 0);
            Assert.Throws<NackDetected>(() => channel.Get<Cmd.PingPong>());

            // Byte 3 is the tag.
            link.Answer = frame => { var a = (byte[])frame.Clone(); a[3]++; return a; };
            channel.Send(new Cmd.PingPong(), 0);
            Assert.StartsWith("Invalid tag", Assert.Throws<AssertionViolated>(() => channel.Get<Cmd.PingPong>()).Message);

            link.Answer = frame => frame;
            channel.Send(new Cmd.PingPong(), 0);
            Assert.StartsWith("Invalid command", Assert.Throws<AssertionViolated>(() => channel.Get<Cmd.GetKeysMap>()).Message);

            // The failed Get above still used up the only answer, so nothing is left to read.
            Assert.Null(channel.Get<Cmd.PingPong>());
            // A 70-byte command cannot fit in a 65-byte report.
            var tooBig = new byte[70];
            tooBig[1] = 70;
            Assert.Throws<AssertionViolated>(() => channel.Send(new GenericCommand(tooBig), 0));
        }

        [Fact]
        public void KeyboardCommandsBuildTheirPayloads()
        {
            var key = new RennovoKeyboardCommands.SetKey(2, (byte)'A', RennovoKeyboardCommands.KeyModifier.LeftControl, RennovoKeyboardCommands.PressMode.Continuous);
            // The payload is id, key, modifier, mode. Upper-case 'A' adds shift: LeftControl 0x01
            // | shift 0x02 = 0x03. Modifier still reads back as LeftControl.
            Assert.Equal(new byte[] { 2, (byte)'A', 0x03, 2 }, key.Payload);
            Assert.Equal(RennovoKeyboardCommands.KeyModifier.LeftControl, key.Modifier);
            // A lower-case letter adds no shift, so RightAlt's byte stays as it is.
            Assert.Equal(0x40, new RennovoKeyboardCommands.SetKey(2, (byte)'a', RennovoKeyboardCommands.KeyModifier.RightAlt, RennovoKeyboardCommands.PressMode.Continuous).Payload[2]);

            Assert.Throws<AssertionViolated>(() => new RennovoKeyboardCommands.SetDeviceName(new string('x', 17)));
            Assert.Equal("Desk", new RennovoKeyboardCommands.SetDeviceName("Desk").Name);

            // The serial is a fixed prefix, the segment letter and the four digits; three digits
            // are refused.
            Assert.Equal("100000044-F0001", new RennovoKeyboardCommands.SetSerialNumber("0001", RennovoKeyboardCommands.PriceSegment.First).Serial);
            Assert.Throws<AssertionViolated>(() => new RennovoKeyboardCommands.SetSerialNumber("001", RennovoKeyboardCommands.PriceSegment.First));
            Assert.True(RennovoKeyboardCommands.SetSerialNumber.ParseAsciiSerial("100000044-B0001", out var segment));
            Assert.Equal(RennovoKeyboardCommands.PriceSegment.Business, segment);

            // The frame holds the header, segment letter B, a 17-byte name field that ends at its
            // first zero, the key count 2, and then the key settings: 4 + 1 + 17 + 1 + 3 = 26,
            // matching the length byte.
            var frame = new byte[] { 4, 26, 1, 0, (byte)'B', (byte)'K', (byte)'b', (byte)'d' }.Concat(new byte[14]).Concat(new byte[] { 2, 0xAA, 0xBB, 0xCC }).ToArray();
            var config = new RennovoKeyboardCommands.GetDeviceConfig();
            config.Unpack(frame);
            Assert.Equal(RennovoKeyboardCommands.PriceSegment.Business, config.PriceSegment);
            Assert.Equal("Kbd", config.Name);
            Assert.Equal(2, config.KeyNumber);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, config.KeysSettings);
        }
    }

    public class InternalTests
    {
        [Fact]
        public void ConfigVersion0ReadsAndWritesItsFieldsAndKeys()
        {
            var config = new ConfigVersion_0();
            config.Name = "Desk";
            config.PriceSegment = Cmd.PriceSegment.Business;
            config.ReadyLedOn = true;
            config.SensorPortDirection = Pub.SensorPortDirection.Sensor;
            config.SensorPortPolarity = Pub.SensorPortPolarity.HighToLow;
            config.KeyNumber = 2;
            Assert.Equal(new byte[] { 0x80, 0, (byte)'D', (byte)'e', (byte)'s', (byte)'k' }, config.ConfigData.Take(6));
            Assert.Equal(new byte[] { 2, 1, 3, 1 }, config.ConfigData.Skip(19).Take(4));
            Assert.Equal(new object[] { "Desk", Cmd.PriceSegment.Business, (byte)0 }, new object[] { config.Name, config.PriceSegment, config.Version });

            // An empty key map is refused.
            Assert.Throws<AssertionViolated>(() => config.Keys = new Dictionary<string, Cmd.SetKey>());
            config.Keys = new Dictionary<string, Cmd.SetKey>
            {
                { "Input Left", new Cmd.SetKey(0, (byte)'a', Cmd.KeyModifier.None, Cmd.PressMode.onDown) },
                { "Input Right", new Cmd.SetKey(1, (byte)'B', Cmd.KeyModifier.LeftAlt, Cmd.PressMode.onUp) },
            };
            // 4 bytes per key: id, key, modifier, mode. 'B' with LeftAlt gives 0x04 | shift 0x02 =
            // 6.
            Assert.Equal(new byte[] { 0, (byte)'a', 0, 1, 1, (byte)'B', 6, 0 }, config.KeysData);

            // An empty slot (id FF) reads as a default key numbered by its place.
            var read = new ConfigVersion_0(config.ConfigData, new byte[] { 0, (byte)'a', 0, 1, 0xFF, 0xFF, 0xFF, 0xFF });
            Assert.Equal(new[] { "Input Left", "Input Right" }, read.Keys.Keys);
            Assert.Equal(new object[] { (byte)1, (byte)63, Cmd.PressMode.onDown }, new object[] { read.Keys["Input Right"].Id, read.Keys["Input Right"].Key, read.Keys["Input Right"].Mode });

            var twice = new ConfigVersion_0(config.ConfigData, new byte[] { 0, (byte)'a', 0, 1, 0, (byte)'b', 0, 1 });
            // Two keys with the same id 0 fail with error 0x201, and every later read fails again.
            Assert.Contains("Err=0x201", Assert.Throws<Exception>(() => twice.Keys).Message);
            Assert.Throws<Exception>(() => twice.Keys);
        }

        [Fact]
        public void CompatibilityCheckAcceptsOnlyTheSupportedVersions()
        {
            using (var bus = new Bus(Bus.First))
            {
                var rrb = new IxdeVexinternal(Bus.First);
                // A configuration that is already current comes back as the same object.
                Assert.Same(rrb.Config, CompatibilityCheck.GetUpdatedConfigForDevice(rrb));
                rrb.Close();

                bus.Plug(Bus.Economy, Bus.Sample(Bus.Economy).Replace("config C0", "config C1"));
                var device = IxdeVexinternal.GetAllRrbGHIDDevices().Single(d => d.SerialNumber == Bus.Economy);
                device.Open();
                Assert.Throws<InvalidConfiguration>(() => CompatibilityCheck.GetConfigurationFromDevice(device));
                // Opening that device by its serial fails in the constructor.
                Assert.Throws<NotSupportedException>(() => new IxdeVexinternal(Bus.Economy));

                bus.Unplug(Bus.Economy);
                bus.Plug("100000044-E003", Bus.Sample(Bus.Economy).Replace("version 1.1.0", "version 1.2.0"));
                var newer = new IxdeVexinternal("100000044-E003");
                Assert.Equal("The image does not have a default config definition!",
                    Assert.Throws<Exception>(() => CompatibilityCheck.GetUpdatedConfigForDevice(newer)).Message);
            }
        }

        [Fact]
        public void ImageVersionParsesMajorMinorRevision()
        {
            var version = new RennovoBootCommands.ImageVersion("1.2.300");
            Assert.Equal("1.2.300", version.ToString());
            Assert.Equal(new[] { 1, 2, 300 }, new[] { version.Major, version.Minor, version.Revision });
            Assert.Equal("Invalid RRB version: \"1.2\"", Assert.Throws<ClException>(() => new RennovoBootCommands.ImageVersion("1.2")).Message);

            var answer = new RennovoBootCommands.GetVersion();
            answer.Unpack(new byte[] { 0, 8, 1, 0, 1, 1, 0x34, 0x12 });
            // The revision is stored low byte first: 0x1234 = 4660.
            Assert.Equal("1.1.4660", answer.Version.ToString());
        }

        [Fact]
        public void RebootDropsWhatWasNotStored()
        {
            using (var bus = new Bus(Bus.First))
            {
                var rrb = new IxdeVexinternal(Bus.First);
                rrb.SetName("Unsaved");
                // The new name shows to a second handle at once, but it is not stored: the reboot
                // brings back the name held in the device file.
                Assert.Equal("Unsaved", new IxdeVexinternal(Bus.First).Config.Name);

                rrb.Reboot();
                Assert.Equal("Bench-First", new IxdeVexinternal(Bus.First).Config.Name);
            }
        }
    }

    public class PublicTests
    {
        [Fact]
        public void ArmedTriggerIsCapturedWithTheElapsedTime()
        {
            using (var bus = new Bus(Bus.First))
            {
                var rrb = new IxdeVexpublic(Bus.First);
                rrb.SetSensorPort(Pub.SensorPortDirection.TriggerIn, Pub.SensorPortPolarity.LowToHigh);
                rrb.SetTrigger(2, Pub.ExtTriggerMode.Single);
                rrb.ArmTrigger();
                // The elapsed time has to cover this sleep, hence the lower bound of 20000 µs.
                Thread.Sleep(20);

                var status = rrb.WaitAcquisition();
                Assert.Equal(Pub.ExtTriggerStatus.Captured, status.Status);
                Assert.Equal(2, status.Source);
                Assert.InRange(status.ElapsedTimeUs, 20000UL, 10000000UL);
                // ElapsedTime agrees with the microseconds truncated to whole milliseconds, as in
                // 20500 µs = 20 ms.
                Assert.Equal((long)status.ElapsedTimeUs / 1000, (long)status.ElapsedTime.TotalMilliseconds);

                rrb.SetTrigger(2, Pub.ExtTriggerMode.Disable);
                rrb.ArmTrigger();
                // With the trigger disabled, nothing is captured and the wait gives null.
                Assert.Null(rrb.WaitAcquisition());
                rrb.Close();

                Assert.Throws<DeviceNotFound>(() => new IxdeVexpublic("100000044-X999"));
                Assert.False(Pub.KeyModifier.RightAlt.HasFlag(Pub.KeyModifier.LeftAlt));
            }
        }
    }

    public class UtilitiesTests
    {
        [Fact]
        public void HexHelpersConvertBothWays()
        {
            byte[] bytes = { 0x01, 0x0A, 0xFF, 0x30 };
            // Starts at offset 1, takes 2 bytes, and puts a separator after every 2 bytes:
            // "0AFF-".
            Assert.Equal("0AFF-", Utilities.ByteArrayToHexString(bytes, 1, 2, "-", 2));
            // The separator also follows the last group.
            Assert.Equal("010A-FF30-", Utilities.ByteArrayToHexString(bytes, "-", 2));
            Assert.Equal(bytes, Utilities.ParseHexString("01 0a FF 30"));
            Assert.Equal(bytes, Utilities.ParseHexString(new[] { "010a", "ff30" }));
            // An odd number of hex digits is refused.
            Assert.Throws<AssertionViolated>(() => Utilities.ParseHexString("0a1"));
            Assert.Equal(0x0F, Utilities.HexStringToByte("0F"));
            Assert.Throws<AssertionViolated>(() => Utilities.HexStringToByte("F"));
            // Bytes are reversed within groups of the given size; a size that does not divide the
            // length is refused.
            Assert.Equal(new byte[] { 0x30, 0xFF, 0x0A, 0x01 }, Utilities.EndianessSwap(bytes, 4));
            Assert.Equal(new byte[] { 0x0A, 0x01, 0x30, 0xFF }, Utilities.EndianessSwap(bytes, 2));
            Assert.Throws<AssertionViolated>(() => Utilities.EndianessSwap(bytes, 3));
            // Reading stops at the first zero byte.
            Assert.Equal("AB", Utilities.GetAnsiString(new byte[] { 0x41, 0x42, 0, 0x43 }, 0, 4));
        }

        [Fact]
        public void EnumHelpersMatchNamesIgnoringCase()
        {
            // Surrounding spaces and case are ignored, and a number is not accepted in place of a
            // name.
            Assert.Equal(Cmd.PressMode.Continuous, Utilities.ParseEnum<Cmd.PressMode>(" continuous "));
            Assert.Throws<ArgumentException>(() => Utilities.ParseEnum<Cmd.PressMode>("2"));
            // Null names are skipped and the rest are ORed together: LeftControl 0x01 | LeftAlt
            // 0x04 = 0x05.
            Assert.Equal(0x05, Utilities.GetEnum<Cmd.KeyModifier>("leftcontrol", null, "LeftAlt"));
        }

        [Fact]
        public void AssertThrowsTheRequestedExceptionWithItsMessage()
        {
            Check.IsTrue(true, "never {0}", 1);
            Check.IsFalse(false, "never");
            Assert.Equal("bad 7", Assert.Throws<AssertionViolated>(() => Check.IsTrue(false, "bad {0}", 7)).Message);
            Assert.Equal("bad", Assert.Throws<NackDetected>(() => Check.IsFalse<NackDetected>(true, "bad")).Message);
        }

        class Private : Singleton<Private> { private Private() { } }
        public class Public : Singleton<Public> { public Public() { } }

        [Fact]
        public void SingletonNeedsAPrivateOrProtectedConstructor()
        {
            Assert.Same(Singleton<Private>.Instance, Singleton<Private>.Instance);
            // A public constructor would let other instances be made, so it is refused.
            Assert.Throws<NotSupportedException>(() => Singleton<Public>.Instance);
        }

        [Fact]
        public void TimeoutTimerFiresOnceUnlessAborted()
        {
            int fired = 0;
            var timer = new TimeoutTimer(30, () => Interlocked.Increment(ref fired));
            timer.Start();
            // A 30 ms timer has long fired by 200 ms, and it fires exactly once.
            Thread.Sleep(200);
            Assert.Equal(1, fired);

            timer.Start();
            // Aborting right after a restart keeps it from firing again.
            timer.Abort();
            Thread.Sleep(100);
            Assert.Equal(1, fired);
        }
    }

    public class NotifierTests
    {
        static Message Broadcast(int eventType, string path, int deviceType = UsbHidNative.DBT_DEVTYP_DEVICEINTERFACE)
        {
            var b = new UsbHidNative.DEV_BROADCAST_DEVICEINTERFACE_1 { dbcc_size = 32 + 2 * path.Length, dbcc_devicetype = deviceType, dbcc_name = new char[255] };
            path.CopyTo(0, b.dbcc_name, 0, path.Length);
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(b));
            Marshal.StructureToPtr(b, lParam, false);
            return Message.Create(IntPtr.Zero, UsbHidNative.WM_DEVICECHANGE, new IntPtr(eventType), lParam);
        }

        [Fact]
        public void NotificationsAreRaisedAndMatchedByDevicePath()
        {
            using (var notifier = new UsbNotifierControl())
            {
                var seen = new List<string>();
                notifier.OnUsbDeviceConnected += (s, e) => seen.Add("arrival");
                notifier.OnUsbDeviceDisconnected += (s, e) => seen.Add("removal");

                var arrival = Broadcast(0x8000, "/dev/RRB1");
                notifier.handleDeviceNotificationMessages(arrival);
                notifier.handleDeviceNotificationMessages(Broadcast(0x8004, "/dev/RRB1"));
                // Only the first two event types raise events; the third raises neither.
                notifier.handleDeviceNotificationMessages(Broadcast(0x0007, "/dev/RRB1"));
                Assert.Equal(new[] { "arrival", "removal" }, seen);

                // Paths are compared ignoring case.
                Assert.True(notifier.IsNotificationForTargetDevice("/DEV/rrb1", arrival));
                Assert.False(notifier.IsNotificationForTargetDevice("/dev/RRB2", arrival));
                // A broadcast of any device type other than a device interface never matches.
                Assert.False(notifier.IsNotificationForTargetDevice("/dev/RRB1", Broadcast(0x8000, "/dev/RRB1", 3)));
            }
        }
    }
}
