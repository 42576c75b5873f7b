/*
 * Reports serial ports appearing and disappearing by hooking the window procedure of a WPF window.
 * Initialize attaches the hook once, and WndProc picks out device-arrival and removal-complete
 * notifications. HandlePortName reads the broadcast header and, for port devices only, the UTF-16
 * port name that follows it. DeviceStateChanged then gets the first number in that name, with true
 * for arrival and false for removal.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace RalvaNix.Core
{
    public static class SerialPortNotifications
    {
        public enum WM_DEVICECHANGE
        {
            DBT_DEVICEARRIVAL = 0x8000,
            DBT_DEVICEREMOVECOMPLETE = 0x8004,

            DBT_DEVTYP_OEM = 0x00000000,    // OEM or proprietary device
            DBT_DEVTYP_VOLUME = 0x00000002,    // drive letter
            DBT_DEVTYP_PORT = 0x00000003,    // serial, parallel
            DBT_DEVTYP_DEVICEINTERFACE = 0x00000005,    // device interface class
            DBT_DEVTYP_HANDLE = 0x00000006,    // file system handle

            /// <summary>
            /// Twelve bytes: the three uint fields of DEV_BROADCAST_HDR, after which a port
            /// broadcast carries its name.
            /// </summary>
            SIZE_OF_DBH = sizeof(uint) + sizeof(uint) + sizeof(uint)
        }

        public enum WndMessage 
        { 
            WM_DEVICECHANGE = 0x0219
        } 

        private static bool _isInitialized = false;

        public static Action<int, bool> DeviceStateChanged;

        public static void Initialize(Visual visual)
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;
            // The visual must already be shown in a window backed by an HwndSource, because the
            // cast result is used without a check.
            var source = PresentationSource.FromVisual(visual) as HwndSource;
            source.AddHook(WndProc);
        }

        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)WndMessage.WM_DEVICECHANGE)
            {
                switch ((WM_DEVICECHANGE)(int)wParam)
                {
                    case WM_DEVICECHANGE.DBT_DEVICEARRIVAL:
                        HandlePortName(lParam, true);
                        break;
                    case WM_DEVICECHANGE.DBT_DEVICEREMOVECOMPLETE:
                        HandlePortName(lParam, false);
                        break;
                }
            }
            // handled is never set, so the message still goes on to the window's own handling.
            return IntPtr.Zero;
        }

        private static DEV_BROADCAST_HDR HandlePortName(IntPtr lParam, bool isConnected)
        {
            DEV_BROADCAST_HDR hdr = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));
            if (hdr.dbch_devicetype == (uint)WM_DEVICECHANGE.DBT_DEVTYP_PORT)
            {
                // The name takes up the broadcast size minus the header; "COM5" with its
                // terminating null takes ten bytes.
                var bytes = new byte[(int)hdr.dbch_size - (int)WM_DEVICECHANGE.SIZE_OF_DBH];
                Marshal.Copy(lParam + (int)WM_DEVICECHANGE.SIZE_OF_DBH, bytes, 0, bytes.Length);

                string portName = System.Text.Encoding.Unicode.GetString(bytes).TrimEnd('\0');
                if (!string.IsNullOrWhiteSpace(portName))
                {
                    // Only the first run of digits counts, so "COM12" gives 12. A name without
                    // digits, or with the number 0, raises nothing.
                    var match = Regex.Match(portName, @"\d+"); // "COM5" -> "5" if match.Success
                    if (match.Success)
                    {
                        int number = match.Value.ToInt(0);
                        if (number > 0)
                        {
                            DeviceStateChanged?.Invoke(number, isConnected);
                        }
                    }
                }
            }

            return hdr;
        }

        /// <summary>
        /// The fields follow the native header order of size, device type and reserved, which
        /// PtrToStructure reads in sequence.
        /// </summary>
        public struct DEV_BROADCAST_HDR
        {
            internal uint dbch_size;
            internal uint dbch_devicetype;
            internal uint dbch_reserved;

            public DEV_BROADCAST_HDR(uint dbch_size, uint dbch_devicetype, uint dbch_reserved)
            {
                this.dbch_size = dbch_size;
                this.dbch_devicetype = dbch_devicetype;
                this.dbch_reserved = dbch_reserved;
            }
        }
    }
}
