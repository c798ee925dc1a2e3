/*
 * Declares the Windows AutoPlay cancel COM interface; PreserveSig makes AllowAutoPlay return its
 * HRESULT as an int instead of throwing on failure.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Calvirel.VelsaVex.Interop {
    [ComImport, Guid("DDEFE873-6997-4e68-BE26-39B633ADBE12"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQueryCancelAutoPlay {
        [PreserveSig]
        int AllowAutoPlay([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPath, uint dwContentType, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszLabel, uint dwSerialNumber);
    }
}
