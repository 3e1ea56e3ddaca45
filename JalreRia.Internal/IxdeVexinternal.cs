/*
 * Wraps an opened device and caches its firmware version and configuration. Init reads the version
 * with a boot GetVersion command, then reads the configuration through CompatibilityCheck, and
 * throws if no configuration results. Init runs on construction unless disabled, and again after
 * commands that change stored settings, so the cached Config follows the device. The other methods
 * send single commands over the device handle held by the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALVITOR.Protocols;
using CL.Usb;
using CL.Usb.WindowsNativeImpl;
using TALVITOR.Utilities;

namespace JalreRia.Internal
{
    public class IxdeVexinternal : JalreRia.Public.IxdeVexpublic
    {
        Config _config = null;
        RennovoBootCommands.ImageVersion _version;


        public IxdeVexinternal(string serialNumber, bool init = true)
            : base(serialNumber)
        {
            if (init)
                Init();
        }

        public IxdeVexinternal(UsbDevice dev, bool init = true)
            : base(dev)
        {
            if (init)
                Init();
        }

        #region Properties

        public bool IsDeviceOpen { get { return _device != null && _device.IsOpen; } }
        /// <summary>
        /// True only after a config read has succeeded and while the device remains open.
        /// </summary>
        public bool IsDeviceConfigured { get { return IsDeviceOpen && (_config != null); } }
        /// <summary>
        /// Barcode for the device. It contains the last 4 chars from the serialCode
        /// </summary>
        public string SerialCode { get { return _device.SerialNumber.Substring(SerialNumber.Length-4); } }

        /// <summary>
        /// Device serial code
        /// </summary>
        public string SerialNumber { get { return _device.SerialNumber; } }
        public Config Config { get { return _config; } protected set { _config = value; } }
        public RennovoBootCommands.ImageVersion Version { get { return _version; } protected set { _version = value; } }
        /// <summary>
        /// USB path assingend by the OS to the Rennovo
        /// </summary>
        public string UsbPath { get { return _device.Path; } }
        #endregion

        /// <summary>
        /// Any failure during the version or config read is reported as NotSupportedException,
        /// with the original cause as its inner exception.
        /// </summary>
        protected virtual void Init()
        {
            // Clearing first means a failed read leaves no stale config. The null check below
            // turns any failure, or a firmware with major version 0, into NotSupportedException.
            _config = null;
            Exception cause = null;
            try
            {
                RennovoBootCommands.GetVersion cmd = (RennovoBootCommands.GetVersion)this.ExecuteCommand<RennovoBootCommands.GetVersion>(_device, new RennovoBootCommands.GetVersion());
                _version = cmd.Version;
                _config = GetDeviceConfiguration();
            }
            catch (Exception e) { cause = e; }

            if (_config == null)
                throw new NotSupportedException("Invalid configuration version", cause);
        }

        protected Config GetDeviceConfiguration()
        {
            Assert.IsTrue(IsDeviceOpen, "Invalid device");
            // A major version of 0 returns null here, which Init treats as unsupported.
            _config = null;
            if (_version.Major == 0)
                return null;
            
            return CompatibilityCheck.GetConfigurationFromDevice(_device);
        }

        public static List<UsbDevice> GetAllRrbGHIDDevices()
        {
            // Lists HID devices with the class's VID and PID and keeps those that pass IsRrb_GHID.
            return UsbHidDeviceImpl.FindAll(VID, PID).Where(x => IsRrb_GHID(x)).ToList();
        }

        /// <summary>
        /// sets a specific keyID with a given assignment:
        /// </summary>
        public void SetKey(IxdeVexCommands.SetKey key)
        {
            this.ExecuteCommand<IxdeVexCommands.SetKey>(_device, key);
            // Re-reading after the write refreshes Version and Config. If that re-read fails, Init
            // throws even though the key has already been sent.
            Init();
        }

        public void SetName(string name)
        {
            // Skips the round trip when the cached name already matches.
            if (name == this.Config.Name) return;
            IxdeVexCommands.SetDeviceName response = (IxdeVexCommands.SetDeviceName)this.ExecuteCommand<IxdeVexCommands.SetDeviceName>(_device, new IxdeVexCommands.SetDeviceName(name));
            // The reply carries the name back; a mismatch fails the assertion before the cache is
            // updated.
            Assert.IsTrue(response.Name == name, "Wrong  device name in the response {0}", response.Name);
            // Keeps the cached config in step, so a later call compares with the device's name.
            this.Config.Name = name;
        }

        public void SetReadyLed(bool readyLedOn)
        {
            this.ExecuteCommand<IxdeVexCommands.SetLed>(_device, new IxdeVexCommands.SetLed(readyLedOn));
        }

        public void Reboot()
        {
            // Sends the reset without reading any reply.
            _device.Send(new RennovoBootCommands.Reset(), 0);
        }
        public void PingPong(GenericCommand cmd)
        {
            // Sends whatever command the caller supplies, then reads one reply as PingPong and
            // discards it.
            _device.Send(cmd, 0);
            _device.Get<IxdeVexCommands.PingPong>();
        }

        public void ArmBenchmark(GenericCommand cmd)
        {
            _device.Send(cmd, 0);
            // Sends the caller's command and reads one reply as ArmBenchmarkTrigger, which is
            // discarded.
            _device.Get<IxdeVexCommands.ArmBenchmarkTrigger>();
        }

        public void DisableBenchmark()
        {
            this.ExecuteCommand<IxdeVexCommands.DisableBenchmarkTrigger>(_device, new IxdeVexCommands.DisableBenchmarkTrigger());
        }

        public override void StoreCurrentConfig()
        {
            this.ExecuteCommand<JalreRia.Public.IxdeVexCommands.StoreCurrentConfig>(_device, new JalreRia.Public.IxdeVexCommands.StoreCurrentConfig());
            // After storing, Init reloads the version and config from the device.
            Init();
        }
    }
}
