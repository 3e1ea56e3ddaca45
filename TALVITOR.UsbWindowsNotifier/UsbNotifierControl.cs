namespace TALVITOR.UsbWindowsNotifier
{
    #region using

    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using CL.Usb.WindowsNativeImpl;

    #endregion

    /// <summary>
    /// A control designed to be used in a Windows form or behavior, it receives windows notification when a USB device is plugged / unplugged.
    /// </summary>
    public class UsbNotifierControl : Control
    {
        #region Constructor
        public UsbNotifierControl()
        {
            // Reading Handle creates the window, so registration happens as soon as the control is
            // constructed.
            RegisterForDeviceNotifications(this.Handle);
        }

        /// <summary>
        /// Ends the device notifications that the constructor registered.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_notificationHandle != IntPtr.Zero)
            {
                UsbHidNative.UnregisterDeviceNotification(_notificationHandle);
                _notificationHandle = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Registers the control for device Notifications.
        /// </summary>
        // Registers an HDEVNOTIFY to receive notifications when a device is inserted or removed.
        // RegisterDeviceNotification requires a window handle and a pointer to a DeviceBroadcastInterface structure.
        private void RegisterForDeviceNotifications(IntPtr windowHandle)
        {
            UsbHidNative.DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new UsbHidNative.DEV_BROADCAST_DEVICEINTERFACE();  // stores data for Windows to identify the type of device to watch for
            IntPtr devBroadcastDeviceInterfaceBuffer = IntPtr.Zero;  // a pointer to the above structure
            Int32 size = 0;  // stores the size of the structure
            Guid hidGuid;  // stores a GUID supplied by Windows that indicates a generic HID device

            hidGuid = new Guid();

            // Put the HID class GUID in the structure.
            UsbHidNative.HidD_GetHidGuid(ref hidGuid);

            try
            {
                // Put the required information into devBroadcastDeviceInterface 
                size = Marshal.SizeOf(devBroadcastDeviceInterface);
                // dbcc_size must hold the marshalled size of the structure for the registration to
                // accept it.
                devBroadcastDeviceInterface.dbcc_size = size;
                devBroadcastDeviceInterface.dbcc_devicetype = UsbHidNative.DBT_DEVTYP_DEVICEINTERFACE;
                devBroadcastDeviceInterface.dbcc_reserved = 0;
                devBroadcastDeviceInterface.dbcc_classguid = hidGuid;

                // Allocate memory for devBroadcastDeviceInterface
                devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(size);

                // Copy the information in devBroadcastDeviceInterface to the buffer pointed to by devBroadcastDeviceInterfaceBuffer
                Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

                _notificationHandle = UsbHidNative.RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceBuffer, 0);
                // The structure is read back from the buffer before the finally block frees it.
                Marshal.PtrToStructure(devBroadcastDeviceInterfaceBuffer, devBroadcastDeviceInterface);

                // Assertion that the notification has been registered.
                TALVITOR.Utilities.Assert.IsTrue(_notificationHandle != IntPtr.Zero, "Unable to register the device for notifications");
            }
            catch (Exception e)
            {
                // Any failure, including the assertion above, surfaces as one wrapping exception
                // with the cause as inner exception.
                throw new Exception("An exception has been thrown during the USB notification registration.", e);
            }

            finally
            {
                // Free the memory allocated previously by AllocHGlobal.
                if (devBroadcastDeviceInterfaceBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Handels Windows messages.
        /// </summary>
        /// <param name="m">Message object.</param>
        protected override void WndProc(ref Message m)
        {
            // Notifications are raised before default processing, so handlers run before the base
            // control sees the message.
            handleDeviceNotificationMessages(m);

            base.WndProc(ref m);
        }
        #endregion

        public void handleDeviceNotificationMessages(Message m)
        {
            // Processes WM_DEVICECHANGE messages.
            if (m.Msg == UsbHidNative.WM_DEVICECHANGE)
            {
                // Only arrival and complete removal raise events; every other WM_DEVICECHANGE code
                // is ignored.
                switch (m.WParam.ToInt32())
                {
                    case 0x8000: // DBT_DEVICEARRIVAL
                        // The raw message travels with the event, so a handler can pass it to
                        // IsNotificationForTargetDevice.
                        this.OnUsbDeviceConnected?.Invoke(this, new UsbEventArgs(m));
                        break;
                    case 0x8004: // DBT_DEVICEREMOVECOMPLETE
                        this.OnUsbDeviceDisconnected?.Invoke(this, new UsbEventArgs(m));
                        break;
                }
            }
        }

        public bool IsNotificationForTargetDevice(
            string path,
            Message m)
        {
            int SizeOfDevBroadcastDeviceInterface = 32;

            var deviceInterface = new UsbHidNative.DEV_BROADCAST_DEVICEINTERFACE_1();
            var devType = new UsbHidNative.DEV_BROADCAST_HDR();

            // Only the common header is read first, so the device type can be checked before the
            // message is treated as a device interface broadcast.
            Marshal.PtrToStructure(m.LParam, devType);

            // Messages whose header carries any other device type never match, whatever the path.
            if (devType.dbch_devicetype == UsbHidNative.DBT_DEVTYP_DEVICEINTERFACE)
            {
                // The header size counts the fixed 32-byte part plus the UTF-16 name, two bytes
                // per char; e.g. dbch_size 112 gives (112 - 32) / 2 = 40 chars, which may include
                // the terminator.
                var strSize = (devType.dbch_size - SizeOfDevBroadcastDeviceInterface) / 2;
                // One extra char keeps the array at least as large as the name read from the
                // message.
                deviceInterface.dbcc_name = new char[strSize + 1];

                Marshal.PtrToStructure(m.LParam, deviceInterface);

                // Only strSize chars are taken, so the extra slot added above never reaches the
                // compared string.
                var deviceNameString = new string(deviceInterface.dbcc_name, 0, strSize);

                // Both sides are lowered with a fixed culture and compared ignoring case, so the
                // result does not depend on the machine's current culture; a null path throws
                // here.
                if (string.Compare(deviceNameString.ToLower(new CultureInfo("en-US")), path.ToLower(new CultureInfo("en-US")), true) == 0)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        #region Events
        public delegate void UsbEventsHandler(object sender, UsbEventArgs e);

        public class UsbEventArgs : EventArgs
        {
            public Message Message { get; private set; }

            public UsbEventArgs(Message m)
            {
                this.Message = m;
            }
        }

        public event UsbEventsHandler OnUsbDeviceConnected;
        public event UsbEventsHandler OnUsbDeviceDisconnected;
        #endregion

        #region Fields

        /// <summary>
        /// Stores a handle to a device notification.
        /// </summary>
        private IntPtr _notificationHandle;

        private CL.Usb.UsbDevice _dev;

        #endregion
    }
}
