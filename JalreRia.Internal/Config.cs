/*
 * Models a device configuration as two raw byte buffers, the config block and the key map, with
 * typed properties that read and write fields at fixed offsets. The abstract Config gives a common
 * property set, ConfigVersion_0 maps it onto layout version 0, and Pack joins both buffers.
 * Property setters change the buffers in place, so Pack reflects every edit. The key map is parsed
 * on first read into a cached dictionary, and setting the dictionary rebuilds KeysData from it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TALVITOR.Protocols;
using TALVITOR.Utilities;
using JalreRia.Public;

namespace JalreRia.Internal
{
    /// <summary>
    /// This class acts as interface for the specific configuration versions
    /// It should expose all the possible parameters with consistent names
    /// For the parameters that do not exists in a firmware version accessing a specific getter or setter should throw <code>NotImplementesException</code>
    /// </summary>
    public abstract class Config: ICloneable
    {
        public byte[] ConfigData { get; internal set; }
        public byte[] KeysData { get; internal set; }

        public abstract string Name { get; set; }
        public abstract bool ReadyLedOn { get; set; }
        public abstract IxdeVexCommands.PriceSegment PriceSegment { get; set; }
        public abstract byte Version { get; }
        public abstract byte DebounceThreshold { get; set; }
        public abstract byte KeyNumber { get; set; }
        public abstract Dictionary<string, IxdeVexCommands.SetKey> Keys { get; set; }
        public abstract JalreRia.Public.IxdeVexCommands.SensorPortDirection SensorPortDirection { get; set; }
        public abstract JalreRia.Public.IxdeVexCommands.SensorPortPolarity SensorPortPolarity { get; set; }

        public Config(byte[] cfgData, byte[] keysData)
        {
            ConfigData = cfgData;
            KeysData = keysData;
        }

        /// <summary>
        /// ConfigData goes first and KeysData right after it. For a default version 0 object that
        /// is 60 + 32 = 92 bytes.
        /// </summary>
        public byte[] Pack()
        {
            byte[] cfgFields = new byte[ConfigData.Length + KeysData.Length];
            Array.Copy(ConfigData, 0, cfgFields, 0, ConfigData.Length);
            Array.Copy(KeysData, 0, cfgFields, ConfigData.Length, KeysData.Length);
            return cfgFields;
        }

        /// <summary>
        /// MemberwiseClone copies shallowly, so the clone shares the ConfigData and KeysData
        /// arrays, and any cached key dictionary, with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class ConfigVersion_0 : Config
    {
        private Dictionary<string, IxdeVexCommands.SetKey> _keys = null;
        private const byte VERSION = 0;
        private const int CONF_MAX_KEY_N = 8;
        private const int CONF_DATA_LENGTH = 60;
        private const int KEY_DATA_LENGTH = 32;

        public ConfigVersion_0(byte[] cfgData, byte[] keysData)
            : base(cfgData, keysData)
        {
        }

        /// <summary>
        /// Builds an empty version 0 layout with zero-filled buffers, so KeyNumber is 0 and
        /// PriceSegment reads as Invalid.
        /// </summary>
        public ConfigVersion_0()
            : base(new byte[CONF_DATA_LENGTH], new byte[KEY_DATA_LENGTH])
        {
            ConfigData[0] = VERSION;
        }

        public override string Name
        {
            get
            {
                // Reads the 17 bytes that the setter writes, which end before KeyNumber (byte 19).
                return TALVITOR.Utilities.Utilities.GetAnsiString(ConfigData, 2, 17);
            }
            set
            {
                // The name is padded with zero bytes to 17 and only the first 17 bytes are copied.
                // Longer names are cut, and shorter ones clear any leftover characters.
                Array.Copy(System.Text.Encoding.ASCII.GetBytes(value.PadRight(17, '\x00')), 0, ConfigData, 2, 17);
            }
        }
        /// <summary>
        /// Byte 0 holds the layout version in its low 6 bits and the price segment in its top 2
        /// bits. For example, 0xC0 gives version 0 and segment 3.
        /// </summary>
        public override byte Version { get { return (byte)(ConfigData[0] & 0x3f); } }

        /// <summary>
        ///  CFG[1]
        /// </summary>
        public override byte DebounceThreshold
        {
            get { return ConfigData[1]; }
            set { ConfigData[1] = value; }
        }

        public override IxdeVexCommands.PriceSegment PriceSegment
        {
            get 
            {
                // The shift leaves a value from 0 to 3, which is matched against the enum values
                // by number.
                Byte seg = (Byte)(ConfigData[0] >> 6);
                foreach (IxdeVexCommands.PriceSegment value in Enum.GetValues(typeof(IxdeVexCommands.PriceSegment)))
                {
                    if((Byte)value == seg) return value;
                    
                }
                return IxdeVexCommands.PriceSegment.Economy;
                
            }
            set 
            {
                // Keeps the version bits and writes the segment into the top 2 bits: Economy (3)
                // on a byte of 0x00 gives 0xC0.
                ConfigData[0] = (Byte)((ConfigData[0] & 0x3f) | ((Int32)value << 6));
            }
        }

        /// <summary>
        /// KeyNumber sets how many 4-byte entries the Keys getter reads and how large a buffer the
        /// Keys setter allocates.
        /// </summary>
        public override byte KeyNumber
        {
            get
            {
                return ConfigData[19];
            }
            set
            {
                ConfigData[19] = value;
            }
        }

        public override bool ReadyLedOn
        {
            get { return ConfigData[20] == 1; }
            set { ConfigData[20] = value ? (byte)1 : (byte)0; }
        }

        public override JalreRia.Public.IxdeVexCommands.SensorPortDirection SensorPortDirection
        {
            get { return (JalreRia.Public.IxdeVexCommands.SensorPortDirection)ConfigData[21]; }
            set { ConfigData[21] = (Byte)value; }
        }

        public override JalreRia.Public.IxdeVexCommands.SensorPortPolarity SensorPortPolarity
        {
            get { return (JalreRia.Public.IxdeVexCommands.SensorPortPolarity)ConfigData[22]; }
            set { ConfigData[22] = (Byte)value; }
        }

        public override Dictionary<string, IxdeVexCommands.SetKey> Keys
        {
            get 
            {
                // The cached dictionary is returned once parsed; it is replaced only by the Keys
                // setter or cleared by a failed parse.
                if (_keys != null) return _keys;
                
                try
                {
                    _keys = new Dictionary<string, IxdeVexCommands.SetKey>();

                    // i counts entries and d is the byte offset. Each entry is SetKey.SIZE bytes,
                    // so KeyNumber 8 reads bytes 0 to 31, the whole 32-byte key map.
                    for (int i = 0, d = 0; d < KeyNumber * IxdeVexCommands.SetKey.SIZE; i++)
                    {
                        IxdeVexCommands.SetKey k = new IxdeVexCommands.SetKey(KeysData[d], KeysData[d + 1], (IxdeVexCommands.KeyModifier)KeysData[d + 2], (IxdeVexCommands.PressMode)KeysData[d + 3]);
                        // An id of 0xff is replaced with a default key whose id is the entry index
                        // i.
                        if (k.Id == 0xff)
                        {
                            // Create a default key which leaves the input as keyboard input 
                            k = new IxdeVexCommands.SetKey((byte)i, 63, IxdeVexCommands.KeyModifier.None, IxdeVexCommands.PressMode.onDown);
                        }
                        // Ids 0 and 1 get fixed names and all others get "Input n", so id 5
                        // becomes "Input 5". This name is the dictionary key.
                        string keyId = ""; 
                        if (k.Id == 0x00) keyId = "Input Left"; //important! KeyId has to match WDevDllSupport 
                        else if (k.Id == 0x01) keyId = "Input Right";
                        else keyId = String.Format("Input {0}", k.Id);
                        _keys.Add(keyId, k);

                        // Advances by the payload length, which is 4 for every SetKey built by the
                        // four-argument constructor.
                        d += k.Payload.Length;
                    }
                }
                catch
                {
                    // Any failure while parsing, including reading past KeysData or a duplicate
                    // id, is reported as an unprogrammed device, and no partial set is cached.
                    _keys = null;
                    throw new Exception("Device not properly programmed. Please contact the us! [Err=0x201]");
                }
                return _keys;
            }
            set
            {
                // The dictionary must hold exactly KeyNumber entries, so KeyNumber has to be set
                // first when the key count changes.
                Assert.IsTrue(value.Count == KeyNumber, "Invalid data length for the current number of keys by setting the property KeysSettings");
                _keys = value;

                // KeysData is replaced with a new array of KeyNumber * 4 bytes. It is filled in
                // the dictionary's enumeration order, so the stored order follows the dictionary,
                // not the key ids.
                KeysData = new byte[KeyNumber * IxdeVexCommands.SetKey.SIZE];
                UInt16 offset = 0;

                foreach (KeyValuePair<string, IxdeVexCommands.SetKey> pair in _keys)
                {
                    byte[] payload = pair.Value.Payload;
                    Array.Copy(payload, 0, KeysData, offset, payload.Length);                    
                    offset += (byte)payload.Length;    
                }
            }
        }
    }
}
