/*
 * Declares Win32 and COM entry points for device notification, mouse capture, the AutoPlay cancel
 * moniker and bind contexts, plus a helper that frees HGlobal memory and running object table flag
 * constants. Every member is static or constant, so no state is shared between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Calvirel.VelsaVex.Interop {
    #region Windows native calls
    [ComVisible(false)]
    public class Windows {

        public const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// These values match Win32 error codes, for comparing against Marshal.GetLastWin32Error
        /// after a call that sets the last error.
        /// </summary>
        public const int ERROR_NO_MORE_ITEMS = 259;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_INVALID_DATA = 13;

        /// <summary>
        /// SetLastError lets the caller read why registration failed when IntPtr.Zero comes back.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hReceipt, IntPtr NotificationFilter, DEV_NOTIFICATION_HANDLE Flags);

        [DllImport("user32.dll", EntryPoint = "SetCapture")]
        public static extern IntPtr SetCapture(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetCapture")]
        public static extern IntPtr GetCapture();

        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// The HRESULT comes back as an int instead of an exception, so callers must check it.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SHCreateQueryCancelAutoPlayMoniker(out IMoniker ppmoniker);

        [DllImport("ole32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);
    }
    #endregion

    #region Memory native calls
    [ComVisible(false)]
    public class Memory {
        /// <summary>
        /// Only the local copy is cleared; the caller's variable still holds the freed pointer
        /// after the call.
        /// </summary>
        public static void Free(IntPtr ptr) {
            // A zero pointer is skipped, so freeing an unallocated handle does nothing.
            if (ptr != IntPtr.Zero) {
                Marshal.FreeHGlobal(ptr);
                ptr = IntPtr.Zero;
            }
        }
    }
    #endregion

    public class ROT_CONSTANT {
        /// <summary>
        /// Each flag is a separate bit, so they combine with OR: 0x0001 | 0x0002 gives 0x0003.
        /// </summary>
        public const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 0x0001;
        public const int ROTFLAGS_ALLOWANYCLIENT = 0x0002;
        public const int ROT_COMPARE_MAX = 2048;
    }
}
