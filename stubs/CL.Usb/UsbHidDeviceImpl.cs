// Stand-in for the maker's Windows HID implementation (CL.Usb.WindowsNativeImpl), which can't be
// had: the bus is the folder that the environment variable RRB_DEVICES names, one file a plugged
// device (see EmulatedDevice). No variable or no file: no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CL.Communication.Link;
using TALVITOR.Utilities;

namespace CL.Usb.WindowsNativeImpl
{
    /// <summary>
    /// One open handle on a HID device: 65-byte reports, the report byte first.
    /// </summary>
    public class UsbHidDeviceImpl : Link
    {
        const int REPORT_SIZE = 65;

        readonly Queue<byte[]> _answers = new Queue<byte[]>();
        bool _open;

        public string DevicePath { get; private set; }

        public UsbHidDeviceImpl(string path)
        {
            DevicePath = path;
        }

        public static string BusFolder
        {
            get { return Environment.GetEnvironmentVariable("RRB_DEVICES"); }
        }

        /// <summary>
        /// The paths of the devices plugged now.
        /// </summary>
        public static string[] PluggedPaths()
        {
            string bus = BusFolder;
            if (string.IsNullOrEmpty(bus) || !Directory.Exists(bus))
                return new string[0];
            return Directory.GetFiles(bus).Select(System.IO.Path.GetFullPath).OrderBy(p => p).ToArray();
        }

        public static List<UsbDevice> FindAll(int vid, int pid)
        {
            if (vid != EmulatedDevice.VendorId || pid != EmulatedDevice.ProductId)
                return new List<UsbDevice>();
            return PluggedPaths().Select(p =>
            {
                EmulatedDevice.At(p);
                return new UsbDevice(new UsbHidDeviceImpl(p));
            }).ToList();
        }

        public static List<UsbDevice> FindAll(int vid, int pid, string serial)
        {
            return FindAll(vid, pid).Where(d => d.SerialNumber == serial).ToList();
        }

        public override Direction LinkDirection { get { return Direction.In; } }
        public override bool IsOpen { get { return _open; } }
        public override int BufferInSize { get { return REPORT_SIZE; } }
        public override int BufferOutSize { get { return REPORT_SIZE; } }

        public override void Open()
        {
            _open = true;
        }

        public override void Close()
        {
            _open = false;
            _answers.Clear();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!_open || !EmulatedDevice.IsPlugged(DevicePath))
                throw new UsbWriteException("Unable to write to the device {0}", DevicePath);

            byte[] frame = new byte[count - 1];
            Array.Copy(buffer, offset + 1, frame, 0, frame.Length);
            byte[] answer = EmulatedDevice.At(DevicePath).Execute(frame);
            if (answer == null)
                return;

            byte[] report = new byte[REPORT_SIZE];
            Array.Copy(answer, 0, report, 1, answer.Length);
            lock (_answers) _answers.Enqueue(report);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!_open || !EmulatedDevice.IsPlugged(DevicePath))
                throw new UsbReadException("Unable to read from the device {0}", DevicePath);

            byte[] report;
            lock (_answers)
            {
                if (_answers.Count == 0)
                    return 0;
                report = _answers.Dequeue();
            }
            int n = Math.Min(count, report.Length);
            Array.Copy(report, 0, buffer, offset, n);
            return n;
        }
    }
}
