/*
 * Defines the command messages for a trigger device reached over USB and a client that sends them.
 * Each nested command class sets a code from Commands, packs its arguments into Payload and sets
 * Length and Ack, while reply classes decode fields from the returned Payload. IxdeVexpublic keeps
 * one device in _device, and each public operation passes through ExecuteCommand. ExecuteCommand
 * sends the command, retries once after finding the device again by serial number if the write
 * fails, and then reads back a reply of the requested command type. WaitAcquisition polls
 * GetTriggerStatus until the trigger is captured or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Contracts;

using CL.Communication.Link;
using TALVITOR.Protocols;
using TALVITOR.Utilities;
using CL.Usb;
using UsbWindows = CL.Usb.WindowsNativeImpl.UsbHidDeviceImpl;

namespace JalreRia.Public
{
    public class IxdeVexCommands
    {
        /// <summary>
        /// Numeric codes written into each command's Command field; they identify the request on
        /// the wire, so changing a value changes what the device receives.
        /// </summary>
        public enum Commands
        {
            ExtTriggerSet = 15,
            ExtTriggerArm = 16,
            ExtTriggerGetStatus = 17,
            SetSensorPort = 18,
            StoreCurrentConfig = 19,
        }

        /// <summary>
        /// Each modifier occupies its own bit, so several can be combined with bitwise OR, for
        /// example LeftShift | RightAlt gives 2 + 64 = 66.
        /// </summary>
        public enum KeyModifier
        {
            None = 0,
            LeftControl = 1,
            LeftShift = 2,
            LeftAlt = 4,
            LeftGui = 8,
            RightControl = 1 << 4,
            RightShift = 1 << 5,
            RightAlt = 1 << 6,
            RightGui = 1 << 7,
        }

        public enum ExtTriggerMode
        {
            Disable = 1,
            Muted = 2,
            Single = 0x10,
            Normal = 0x20
        }
        /// <summary>
        /// Decoded from byte 0 of a status reply: 0 is Off, 1 is Armed and 2 is Captured.
        /// </summary>
        public enum ExtTriggerStatus
        {
            Off = 0,
            Armed,
            Captured
        }
        /// <summary>
        /// The values are corresponding to the product specifications
        /// </summary>
        public enum SensorPortDirection
        {
            None = 0,
            TriggerIn,
            TriggerOut,
            Sensor,
        }
        public enum SensorPortPolarity {
            LowToHigh = 0,
            HighToLow,
        }

        /// <summary>
        /// Configures which key the external trigger produces and in which mode, sending a two-byte
        /// payload of key ID then mode.
        /// </summary>
        public class SetExtTrigger : GenericCommand
        {
            public byte Source { get { return Payload[0]; } }
            public ExtTriggerMode Mode { get { return (ExtTriggerMode)Payload[1]; } }

            /// <summary>
            /// Sets only the command code; Source and Mode read Payload, so they need a payload
            /// filled in elsewhere before use.
            /// </summary>
            public SetExtTrigger()
            {
                Command = (int)Commands.ExtTriggerSet;
            }
            public SetExtTrigger(byte triggerKeyId, ExtTriggerMode mode)
            {
                Command = (int)Commands.ExtTriggerSet;
                Payload = new byte[] { triggerKeyId, (byte)mode };

                // Length counts header plus payload, so this two-byte payload gives HEADER_LEN +
                // 2.
                Length = HEADER_LEN + Payload.Length;
                Ack = GenericCommand.ACK;
            }
        }



        /// <summary>
        /// Arms the external trigger; it carries an empty payload, so Length equals HEADER_LEN.
        /// </summary>
        public class ArmExtTrigger : GenericCommand
        {
            public ArmExtTrigger()
            {
                Command = (int)Commands.ExtTriggerArm;
                Payload = new byte[] { };

                Length = HEADER_LEN + Payload.Length;
                Ack = GenericCommand.ACK;
            }
        }



        /// <summary>
        /// Reply to a status request, whose payload layout is byte 0 status, bytes 1 to 6 a tick
        /// count and byte 7 the trigger source, so at least eight bytes are read.
        /// </summary>
        public class GetExtTriggerStatus : GenericCommand
        {
            public ExtTriggerStatus Status { get { return (ExtTriggerStatus)Payload[0]; } }
            public byte Source { get { return Payload[7]; } }

            private TimeSpan _time = new TimeSpan();

            public ulong Ticks
            {
                get
                {
                    // Bytes 1 to 4 form the high 32-bit part, least significant byte first, and
                    // bytes 5 and 6 form the low 16 bits; shifting the high part by 16 bits
                    // (multiplying by 0x10000) joins them.
                    ulong word1 = (ulong)(Payload[4] << 24 | Payload[3] << 16 | Payload[2] << 8 | Payload[1]);
                    ulong word2 = (ulong)(Payload[6] << 8 | Payload[5]);

                    return word1 * 0x10000UL + word2;
                }
            }

            /// <summary>
            /// Elapsed time since the start of the trigger
            /// </summary>
            public TimeSpan ElapsedTime
            {
                get
                {
                    if (Status == ExtTriggerStatus.Captured)
                    {
                        // The converted time is cached in _time, and a zero tick count is treated
                        // as not yet computed, so the conversion is done again each time while the
                        // result stays zero.
                        if (_time.Ticks == 0)
                        {
                            // MCU ticks at 1.5 MHz converted to 100 ns units
                            _time = new TimeSpan((long)((double)Ticks * 10 / 1.5));
                        }
                    }

                    return _time;
                }
            }
            /// <summary>
            /// Returns 0 unless the status is Captured; 1,500,000 ticks give 1,000,000
            /// microseconds.
            /// </summary>
            public ulong ElapsedTimeUs
            {
                get
                {
                    if (Status == ExtTriggerStatus.Captured)
                    {
                        return ((ulong)(Ticks * 1000000 / 1500000.0)); // in usec
                    }
                    else return 0;
                }
            }


            public GetExtTriggerStatus()
            {
                Command = (int)Commands.ExtTriggerGetStatus;
                Payload = new byte[] { };

                Length = HEADER_LEN + Payload.Length;
                Ack = GenericCommand.ACK;
            }
        }


        /// <summary>
        /// Sets the pin role and edge polarity, sending a two-byte payload of direction then
        /// polarity.
        /// </summary>
        public class SetSensorPort : GenericCommand
        {
            public SensorPortDirection Direction {  get { return (SensorPortDirection)Payload[0]; } }
            public SensorPortPolarity Mode {  get { return (SensorPortPolarity)Payload[1]; } }

            public SetSensorPort()
            {
                Command = (int)Commands.SetSensorPort;
            }
            public SetSensorPort(SensorPortDirection dir, SensorPortPolarity p)
            {
                Command = (int)Commands.SetSensorPort;

                Payload = new byte[] { (byte)dir, (byte)p };

                Length = HEADER_LEN + Payload.Length;
                Ack = GenericCommand.ACK;
            }
        }


        /// <summary>
        /// Asks the device to store its current settings and takes no arguments.
        /// </summary>
        public class StoreCurrentConfig : GenericCommand
        {
            public StoreCurrentConfig()
            {
                Command = (int)Commands.StoreCurrentConfig;
                Payload = new byte[] { };

                Length = HEADER_LEN + Payload.Length;
                Ack = GenericCommand.ACK;
            }
        }
    }


    /// <summary>
    /// Let you communicate with a Trigger device connected to a computer.
    /// </summary>
    public class IxdeVexpublic
    {
        protected CL.Usb.UsbDevice _device;
        /// <summary>
        /// Devices are matched on this vendor and product ID pair together with an input direction.
        /// </summary>
        protected static readonly int VID = 0x0091;
        protected static readonly int PID = 0x0001;

        protected IxdeVexpublic(UsbDevice dev)
        {
            // The device must pass the ID check before it is stored and opened.
            Assert.IsTrue(IsRrb_GHID(dev), "The provided device is invalid");
            _device = dev;
            _device.Open();
        }
        public IxdeVexpublic(string serialNumber)
        {
            // Throws DeviceNotFound unless exactly one matching device carries this serial number.
            _device = GetRrbDeviceGHID(serialNumber);
        }
        ~IxdeVexpublic()
        {
            if (_device != null)
                _device.Close();
        }

        protected static bool IsRrb_GHID(CL.Usb.UsbDevice d)
        {
            using (d)
            {
                d.Open();
                // Accepts the device only if the vendor ID, product ID and an input direction all
                // match.
                return d.VendorId == VID && d.ProductId == PID && d.Direction == Direction.In;
            }
        }
        /// <summary>
        /// Finds the RRB device corresponding to the serial
        /// </summary>
        private UsbDevice GetRrbDeviceGHID(string serial)
        {
            // Keeps only the devices with this serial number that also pass the ID and direction
            // check.
            List<UsbDevice> rrbDevs = (from x in UsbWindows.FindAll(VID, PID, serial)
                                           where IsRrb_GHID(x) 
                                           select x).ToList();

            Assert.IsTrue<DeviceNotFound>(rrbDevs.Count == 1, serial);

            UsbDevice d = rrbDevs[0];
            Assert.IsTrue<DeviceNotFound>(d != null, serial);
            d.Open();
            return d;
        }

        protected GenericCommand ExecuteCommand<cmdType>(UsbDevice dev, GenericCommand cmd)
        {
            Exception err = null;
            int tries = 0;
            // A write failure on the first send leads to a second try on a freshly located device;
            // two failures end the loop with tries equal to 2.
            while(tries < 2) // retry after reopening the device if pipe error
            {
                try
                {
                    dev.Send(cmd, 0);
                }
                catch (UsbWriteException e) // forcibly replug the device
                {
                    dev.Close();
                    dev = GetRrbDeviceGHID(dev.SerialNumber);
                    dev.Open();
                    // The device found again replaces the stored one, so later calls use it.
                    this._device = dev;
                    err = e;
                    tries++;
                    continue;
                }
                break;
            }
            if (tries == 2)
                throw new Exception("Invalid device.", err);

            try
            {
                return dev.Get<cmdType>();
            }
            catch (NackDetected)
            {
                // A device NACK becomes an ArgumentException naming the command type without its
                // enclosing class prefix, for example "ArmExtTrigger".
                throw new ArgumentException(string.Format("Invalid parameter or prerequisite for the command {0}.", 
                    typeof(cmdType).ToString().Replace("JalreRia.Public.IxdeVexCommands+", "")));
            }
        }

        /// <summary>
        /// Terminate the connection. If you call a command after closing the device, the connection will auto-open again.
        /// </summary>
        public void Close()
        {
            // Does nothing if there is no device or it is already closed.
            if (_device != null && _device.IsOpen)
                _device.Close();
        }

        public void ArmTrigger()
        {
            ExecuteCommand<IxdeVexCommands.ArmExtTrigger>(_device, new IxdeVexCommands.ArmExtTrigger());
        }
        public IxdeVexCommands.GetExtTriggerStatus GetTriggerStatus()
        {
            var cmd = new IxdeVexCommands.GetExtTriggerStatus();
            // The reply from ExecuteCommand is cast back to the status type so that its decoded
            // fields can be read.
            return (IxdeVexCommands.GetExtTriggerStatus)ExecuteCommand<IxdeVexCommands.GetExtTriggerStatus>(_device, cmd);
        }
        /// <summary>
        /// Waits for the trigger to be captured and returns the status if captured, else returns null.
        /// </summary>
        public IxdeVexCommands.GetExtTriggerStatus WaitAcquisition()
        {
            IxdeVexCommands.GetExtTriggerStatus status = null;
            // Armed keeps the loop running, checking every 50 ms with no time limit, so the call
            // blocks until the state becomes Captured or Off.
            while (true)
            {
                status = GetTriggerStatus();
                if (status.Status == IxdeVexCommands.ExtTriggerStatus.Captured)
                    return status;
                else if (status.Status == IxdeVexCommands.ExtTriggerStatus.Off)
                    return null;

                System.Threading.Thread.Sleep(50);
            }
        }
        /// <summary>
        /// Sets the device to generate a key press that depends on the external trigger mode
        /// </summary>
        /// <param name="key">ID of the key</param>
        /// <param name="mode">Single: One press occurs rising edge. Normal: One press per rising edge while the signal is low</param>
        public void SetTrigger(byte key, IxdeVexCommands.ExtTriggerMode mode)
        {
            // A NACK from the device surfaces as ArgumentException through ExecuteCommand.
            ExecuteCommand<IxdeVexCommands.SetExtTrigger>(_device, new IxdeVexCommands.SetExtTrigger(key, mode));
        }
        /// <summary>
        /// Sets the role of the MCU pin controlling the external trigger.
        /// </summary>
        public void SetSensorPort(IxdeVexCommands.SensorPortDirection dir, IxdeVexCommands.SensorPortPolarity p)
        {
            // Sends the direction and polarity as raw enum bytes, so the enum values must match
            // the codes the device expects.
            ExecuteCommand<IxdeVexCommands.SetSensorPort>(_device, new IxdeVexCommands.SetSensorPort(dir, p));
        }

        /// <summary>
        /// Mostly useless since the settings does not change after awhile.
        /// But still for debugging purpose
        /// </summary>
        public virtual void StoreCurrentConfig()
        {
            // Virtual, so a subclass can replace how the store request is issued.
            ExecuteCommand<IxdeVexCommands.StoreCurrentConfig>(_device, new IxdeVexCommands.StoreCurrentConfig());
        }        
    }
}
