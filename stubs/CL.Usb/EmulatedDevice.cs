// Stand-in for the key device itself (its firmware), which a machine here doesn't have.
// One file in the folder that RRB_DEVICES names is one plugged device: the file's name is its
// serial number, and its text is its flash:
//   version 1.1.0
//   config  <60 bytes in hex, as ConfigVersion_0 reads them>
//   keys    <32 bytes in hex: 8 slots of id, key, modifier, mode; id FF is an empty slot>
// Every handle on one file shares one device state (RAM), loaded when the device appears.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TALVITOR.Utilities;

namespace CL.Usb
{
    internal class EmulatedDevice
    {
        public const int VendorId = 0x0091;
        public const int ProductId = 0x0001;

        const byte ACK = 0x01, NACK = 0x00;
        const int KEY_COUNT = 19, READY_LED = 20, SENSOR_PORT = 21, TRIGGER_DISABLE = 1;
        const byte STATUS_OFF = 0, STATUS_ARMED = 1, STATUS_CAPTURED = 2;

        static readonly Dictionary<string, EmulatedDevice> _plugged = new Dictionary<string, EmulatedDevice>();

        readonly string _file;
        int[] _version;
        byte[] _config, _keys;
        byte _triggerKey, _triggerMode = TRIGGER_DISABLE, _triggerStatus = STATUS_OFF;
        readonly Stopwatch _sinceArmed = new Stopwatch();
        ulong _capturedTicks;

        EmulatedDevice(string file)
        {
            _file = file;
            LoadFlash();
        }

        /// <summary>
        /// The device plugged at that path, loaded from its file when it appears on the bus.
        /// </summary>
        public static EmulatedDevice At(string file)
        {
            lock (_plugged)
            {
                EmulatedDevice d;
                if (!_plugged.TryGetValue(file, out d))
                    _plugged[file] = d = new EmulatedDevice(file);
                return d;
            }
        }

        public static void Unplug(string file)
        {
            lock (_plugged) _plugged.Remove(file);
        }

        /// <summary>
        /// True from the device's appearance until the bus sees it go away.
        /// </summary>
        public static bool IsPlugged(string file)
        {
            lock (_plugged) return _plugged.ContainsKey(file);
        }

        void LoadFlash()
        {
            var flash = File.ReadAllLines(_file)
                .Select(l => l.Trim().Split(new[] { ' ' }, 2))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => p[1]);
            _version = flash["version"].Split('.').Select(int.Parse).ToArray();
            _config = Utilities.ParseHexString(flash["config"]);
            _keys = Utilities.ParseHexString(flash["keys"]);
        }

        void StoreFlash()
        {
            File.WriteAllLines(_file, new[]
            {
                "version " + string.Join(".", _version),
                "config " + Utilities.ByteArrayToHexString(_config, " ").Trim(),
                "keys " + Utilities.ByteArrayToHexString(_keys, " ").Trim()
            });
        }

        /// <summary>
        /// Runs one command frame (command, length, ack, tag, payload) and returns the answer
        /// frame: the command and tag echoed, ACK or NACK, and the answer's payload; null for none.
        /// </summary>
        public byte[] Execute(byte[] frame)
        {
            byte command = frame[0];
            byte[] payload = frame.Skip(4).Take(frame[1] - 4).ToArray();
            byte[] answer = payload;
            bool ack = true;

            lock (this)
            {
                switch (command)
                {
                    case 0x00: // GetVersion: major, minor, revision little-endian
                        answer = new byte[] { (byte)_version[0], (byte)_version[1], (byte)_version[2], (byte)(_version[2] >> 8) };
                        break;
                    case 0x05: // Reset: the device restarts from its flash, with no answer
                        LoadFlash();
                        return null;
                    case 0x07: // SetKey: the key's slot is its id
                        ack = payload[0] < _config[KEY_COUNT];
                        if (ack) Array.Copy(payload, 0, _keys, payload[0] * 4, 4);
                        break;
                    case 0x08: // PingPong
                    case 0x0d: // DisableBenchmarkTrigger
                        break;
                    case 0x09: // SetDeviceName: length, then the name; 17 bytes from offset 2
                        Array.Clear(_config, 2, 17);
                        Array.Copy(payload, 1, _config, 2, payload[0]);
                        break;
                    case 0x0a: // GetDeviceConfig
                        answer = _config;
                        break;
                    case 0x0b: // GetKeysMap
                        answer = _keys;
                        break;
                    case 0x0c: // ArmBenchmarkTrigger: input id, trigger id
                        TypeKey(payload[0]);
                        break;
                    case 15: // ExtTriggerSet: key, mode
                        _triggerKey = payload[0];
                        _triggerMode = payload[1];
                        break;
                    case 16: // ExtTriggerArm
                        _triggerStatus = _triggerMode == TRIGGER_DISABLE ? STATUS_OFF : STATUS_ARMED;
                        _sinceArmed.Restart();
                        break;
                    case 17: // ExtTriggerGetStatus
                        answer = TriggerStatus();
                        break;
                    case 18: // SetSensorPort: direction, polarity
                        Array.Copy(payload, 0, _config, SENSOR_PORT, 2);
                        break;
                    case 19: // StoreCurrentConfig
                        StoreFlash();
                        break;
                    case 0x14: // SetLed
                        _config[READY_LED] = payload[0];
                        break;
                    default:
                        ack = false;
                        break;
                }
            }

            var reply = new byte[4 + answer.Length];
            reply[0] = command;
            reply[1] = (byte)reply.Length;
            reply[2] = ack ? ACK : NACK;
            reply[3] = frame[3];
            Array.Copy(answer, 0, reply, 4, answer.Length);
            return reply;
        }

        /// <summary>
        /// The trigger's output is looped back to its input, as by the loop cable: once armed,
        /// the next read finds the signal captured, with the 1.5 MHz ticks since arming.
        /// </summary>
        byte[] TriggerStatus()
        {
            if (_triggerStatus == STATUS_ARMED)
            {
                _capturedTicks = (ulong)(_sinceArmed.Elapsed.TotalSeconds * 1500000);
                _triggerStatus = STATUS_CAPTURED;
            }

            ulong high = _capturedTicks / 0x10000, low = _capturedTicks % 0x10000;
            return new byte[] { _triggerStatus, (byte)high, (byte)(high >> 8), (byte)(high >> 16), (byte)(high >> 24),
                (byte)low, (byte)(low >> 8), _triggerKey };
        }

        /// <summary>
        /// Types the character of the key mapped to that input into the program's open form, as
        /// the device's keyboard interface would; with no key mapped to the input, nothing comes.
        /// </summary>
        void TypeKey(byte input)
        {
            int slot = Enumerable.Range(0, _keys.Length / 4).Where(s => _keys[s * 4] == input && input != 0xFF)
                .DefaultIfEmpty(-1).First();
            if (slot < 0 || Application.OpenForms.Count == 0)
                return;

            Form form = Application.OpenForms[0];
            var key = (Keys)char.ToUpper((char)_keys[slot * 4 + 1]);
            form.BeginInvoke((Action)(() =>
            {
                var m = Message.Create(form.Handle, 0x0100 /* WM_KEYDOWN */, (IntPtr)(int)key, IntPtr.Zero);
                form.PreProcessMessage(ref m);
            }));
        }
    }
}
