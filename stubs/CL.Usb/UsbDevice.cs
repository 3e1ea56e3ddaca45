// Stand-in for the maker's CL.Usb.UsbDevice, which can't be had: a HID device found on the bus,
// spoken to through TALVITOR.Protocols' UsbHidGenericChannel over its handle.
using System;
using CL.Communication.Link;
using CL.Usb.WindowsNativeImpl;
using TALVITOR.Protocols;

namespace CL.Usb
{
    public class UsbDevice : UsbHidGenericChannel, IDisposable
    {
        readonly UsbHidDeviceImpl _handle;

        public UsbDevice(UsbHidDeviceImpl handle)
            : base(handle)
        {
            _handle = handle;
        }

        public int VendorId { get { return EmulatedDevice.VendorId; } }
        public int ProductId { get { return EmulatedDevice.ProductId; } }
        public string Path { get { return _handle.DevicePath; } }
        public string SerialNumber { get { return System.IO.Path.GetFileName(_handle.DevicePath); } }
        public Direction Direction { get { return LinkDirection; } }

        /// <summary>
        /// Closes the handle; the device can be opened again afterwards.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
