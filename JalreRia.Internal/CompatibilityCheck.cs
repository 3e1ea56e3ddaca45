/*
 * Decides whether a device's configuration can be used by this application.
 * GetConfigurationFromDevice reads the raw config block and key map over USB and turns a supported
 * layout version into a typed Config. GetUpdatedConfigForDevice checks an already loaded device's
 * config against the layout version that its firmware major.minor maps to. Both reject devices
 * whose firmware or layout version falls outside what is listed here.
 */
using System;
using System.Collections.Generic;
using CL.Usb;
using TALVITOR.Utilities;
using JalreRia.Public;

namespace JalreRia.Internal
{
    public static class CompatibilityCheck
    {
        /// <summary>
        /// Configuration version that this application supports
        /// </summary>
        public const int MinAllowedVersion = 0;
        /// <summary>
        /// Both bounds are 0, so only layout version 0 passes the range check in
        /// GetConfigurationFromDevice.
        /// </summary>
        public const int MaxAllowedVersion = 0;

        /// <summary>
        /// allows defining a minimum alid firmware version by specifying the mapping between firmware version and a configuration version.
        /// </summary>
        static Dictionary<string, int> _fwVersionToCfgMapping;
        static CompatibilityCheck()
        {
            _fwVersionToCfgMapping = new Dictionary<string, int>();

            _fwVersionToCfgMapping.Add("1.0", 0);
            _fwVersionToCfgMapping.Add("1.1", 0);            
        }

        public static Config GetUpdatedConfigForDevice(IxdeVexinternal rrb)
        {
            // A firmware with major version 0 has no usable config, so null is returned before any
            // lookup.
            if (rrb.Version.Major == 0)
                return null;

            Config cfg = rrb.Config;
            int minCfgVersion = -1;

            try
            {
                // For firmware 1.1.x the key is "1.1", which maps to 0. A firmware version with no
                // entry fails the lookup, and that failure is turned into the exception below.
                minCfgVersion = _fwVersionToCfgMapping[string.Format("{0}.{1}", rrb.Version.Major, rrb.Version.Minor)];
            }
            catch
            {
                throw new Exception("The image does not have a default config definition!");
            }

            // The config is returned only when its layout version equals the mapped one; otherwise
            // the result is null.
            if (cfg.Version == minCfgVersion)
                return cfg;

            return null;
        }


        public static Config GetConfigurationFromDevice(UsbDevice dev)
        {
            // Each request is sent just before its reply is read: the config first, then the key
            // map. A NACK on either one becomes InvalidConfiguration.
            dev.Send(new IxdeVexCommands.GetDeviceConfig(), 0);
            IxdeVexCommands.GetDeviceConfig cfg = null;
            IxdeVexCommands.GetKeysMap keys = null;

            int cfgVersion = -1;
            try
            {
                cfg = (IxdeVexCommands.GetDeviceConfig)dev.Get<IxdeVexCommands.GetDeviceConfig>();
                dev.Send(new IxdeVexCommands.GetKeysMap(), 0);
                keys = (IxdeVexCommands.GetKeysMap)dev.Get<IxdeVexCommands.GetKeysMap>();
                try
                {
                    cfgVersion = cfg.Version;
                }
                catch (NotImplementedException)
                {
                    cfgVersion = -1;
                }
            }
            catch (NackDetected)
            {
                throw new InvalidConfiguration("Invalid configuration content.");
            }

            Assert.IsFalse<InvalidConfiguration>(cfgVersion < MinAllowedVersion || cfgVersion > MaxAllowedVersion, "This program does not supported your hardware version. Please consult our website in order to find the correct software version you need.");

            switch (cfg.Version)
            {
                case 0:
                    // The config payload and the key map payload become ConfigData and KeysData of
                    // the version 0 layout.
                    return new ConfigVersion_0(cfg.Payload, keys.Payload);
                default:
                    throw new InvalidConfiguration("Invalid configuration version.");
            }
        }
    }
}
