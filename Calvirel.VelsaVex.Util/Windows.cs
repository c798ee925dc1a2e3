/*
 * Holds two Windows helpers for the client. One registers a window to receive device-interface
 * notices for the USB class through a filter structure marshalled into unmanaged memory. The other
 * asks whether the machine currently has an internet connection.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Calvirel.VelsaVex.Interop;

namespace Calvirel.VelsaVex.Util
{
    public static class Windows
    {
        /// <summary>
        /// Registers the control's window for device-interface notices of USB devices; throws
        /// Win32Exception with the last error when Windows refuses.
        /// </summary>
        public static void RegisterWindowsForUsbDeviceNotification(Control control)
        {
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_devicetype = DBT_DEVTYP.DBT_DEVTYP_DEVICEINTERFACE;
            filter.dbcc_classguid = Interop.Device.USB_DEVICE_CLASS_GUID;
            filter.dbcc_name = new char[128];
            // The size is measured after every field is set and then stored in dbcc_size, so
            // Windows gets the marshalled size of the whole filter.
            int size = Marshal.SizeOf(filter);
            filter.dbcc_size = size;

            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                IntPtr handle = Interop.Windows.RegisterDeviceNotification(control.Handle, buffer,
                    DEV_NOTIFICATION_HANDLE.DEVICE_NOTIFY_WINDOW_HANDLE);
                if (handle == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // The filter buffer is freed once registration returns; the returned notification
                // handle is not kept.
                Memory.Free(buffer);
            }
        }

        public static bool IsConnectedToInternet()
        {
            int flags;
            // The connection flags are discarded; only the true or false result is returned.
            return Interop.Device.InternetGetConnectedState(out flags, 0);
        }
    }
}
