// Stand-in for the maker's Windows native declarations (hid.dll, user32.dll), which can't be had:
// managed members with the same names, and no Windows DLL. RegisterDeviceNotification watches the
// RRB_DEVICES folder and sends the registered window WM_DEVICECHANGE, on its UI thread, when a
// device file appears (DBT_DEVICEARRIVAL) or goes away (DBT_DEVICEREMOVECOMPLETE), until
// UnregisterDeviceNotification.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Timer = System.Threading.Timer;
using System.Windows.Forms;

namespace CL.Usb.WindowsNativeImpl
{
    public static class UsbHidNative
    {
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        const int DBT_DEVICEARRIVAL = 0x8000, DBT_DEVICEREMOVECOMPLETE = 0x8004;
        const int POLL_MS = 200;

        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DEV_BROADCAST_DEVICEINTERFACE_1
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public char[] dbcc_name;
        }

        /// <summary>
        /// The class GUID of HID devices.
        /// </summary>
        public static void HidD_GetHidGuid(ref Guid hidGuid)
        {
            hidGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");
        }

        static int _registrations;
        static readonly Dictionary<IntPtr, Timer> _polls = new Dictionary<IntPtr, Timer>();

        public static IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags)
        {
            string[] known = UsbHidDeviceImpl.PluggedPaths();
            Timer poll = null;
            poll = new Timer(_ =>
            {
                Control window = Control.FromHandle(recipient);
                if (window == null || window.IsDisposed)
                {
                    poll.Dispose();
                    return;
                }

                string[] now = UsbHidDeviceImpl.PluggedPaths();
                foreach (string gone in known.Except(now))
                    Send(window, DBT_DEVICEREMOVECOMPLETE, gone);
                foreach (string arrived in now.Except(known))
                    Send(window, DBT_DEVICEARRIVAL, arrived);
                known = now;
            }, null, POLL_MS, POLL_MS);

            IntPtr handle = new IntPtr(Interlocked.Increment(ref _registrations));
            lock (_polls) _polls[handle] = poll;
            return handle;
        }

        public static bool UnregisterDeviceNotification(IntPtr handle)
        {
            Timer poll;
            lock (_polls)
            {
                if (!_polls.TryGetValue(handle, out poll)) return false;
                _polls.Remove(handle);
            }
            poll.Dispose();
            return true;
        }

        /// <summary>
        /// Delivers WM_DEVICECHANGE to the window's WndProc on its UI thread, with an LParam that
        /// holds a device interface broadcast naming the device's path. A removed device's
        /// handles fail once the window has been told.
        /// </summary>
        static void Send(Control window, int eventType, string path)
        {
            var broadcast = new DEV_BROADCAST_DEVICEINTERFACE_1();
            broadcast.dbcc_size = 32 + 2 * path.Length;
            broadcast.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            broadcast.dbcc_name = new char[255];
            path.CopyTo(0, broadcast.dbcc_name, 0, Math.Min(path.Length, 254));

            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            window.BeginInvoke((Action)(() =>
            {
                IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(broadcast));
                try
                {
                    Marshal.StructureToPtr(broadcast, lParam, false);
                    var m = Message.Create(window.Handle, WM_DEVICECHANGE, new IntPtr(eventType), lParam);
                    wndProc.Invoke(window, new object[] { m });
                }
                finally
                {
                    if (eventType == DBT_DEVICEREMOVECOMPLETE)
                        EmulatedDevice.Unplug(path);
                    Marshal.FreeHGlobal(lParam);
                }
            }));
        }
    }
}
