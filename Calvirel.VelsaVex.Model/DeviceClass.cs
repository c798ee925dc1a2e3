/*
 * Lists the present device interfaces of one class through the SetupDi calls and keeps only those
 * whose parent device has a given hardware ID. It also reads registry properties of a device as
 * raw bytes and decodes them as strings, string lists or structures. Every call opens its own
 * device information set and destroys it before returning or throwing. No set is kept between
 * calls. Property reads look the device up by its ID in a set of all classes, so they work for any
 * device, not only the interfaces found by GetDevices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Calvirel.VelsaVex.Interop;

namespace Calvirel.VelsaVex.Model
{
    /// <summary>
    /// A device interface class (for example the volumes), read through the SetupDi calls.
    /// </summary>
    public class DeviceClass : IDeviceClass
    {
        /// <summary>
        /// Not readonly, because it is passed by ref to SetupDiGetClassDevs and
        /// SetupDiEnumDeviceInterfaces.
        /// </summary>
        private Guid m_classGuid;

        public DeviceClass(Guid classGuid)
        {
            m_classGuid = classGuid;
        }

        public Guid ClassGuid
        {
            get { return m_classGuid; }
        }

        /// <summary>
        /// The present interfaces of this class whose parent lists hardwareId among its hardware
        /// IDs.
        /// </summary>
        public IDevice[] GetDevices(string hardwareId)
        {
            List<IDevice> devices = new List<IDevice>();
            // DIGCF_PRESENT with DIGCF_DEVICEINTERFACE limits the set to interfaces of this class
            // on devices that are attached now.
            IntPtr devInfoSet = Interop.Device.SetupDiGetClassDevs(ref m_classGuid, 0, IntPtr.Zero,
                DEV_INFO_SET_OPTION.DIGCF_PRESENT | DEV_INFO_SET_OPTION.DIGCF_DEVICEINTERFACE);
            if (devInfoSet.ToInt64() == Interop.Windows.INVALID_HANDLE_VALUE)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // One unmanaged SP_DEVICE_INTERFACE_DATA buffer is reused for every index; it and the
            // set are released in the finally, also when a Win32Exception leaves the loop.
            IntPtr interfaceData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA)));
            try
            {
                // The loop has no bound of its own: it ends only on ERROR_NO_MORE_ITEMS, and any
                // other enumeration error throws.
                for (uint index = 0; ; index++)
                {
                    SP_DEVICE_INTERFACE_DATA itf = new SP_DEVICE_INTERFACE_DATA();
                    // cbSize must be set on every fresh structure before the call, or the
                    // enumeration call fails.
                    itf.cbSize = (uint)Marshal.SizeOf(itf);
                    if (!Interop.Device.SetupDiEnumDeviceInterfaces(devInfoSet, IntPtr.Zero, ref m_classGuid, index, ref itf))
                    {
                        int error = Marshal.GetLastWin32Error();
                        if (error == Interop.Windows.ERROR_NO_MORE_ITEMS)
                        {
                            break;
                        }
                        throw new Win32Exception(error);
                    }
                    // The detail call takes the interface data as a pointer, so the struct is
                    // copied into the reused buffer, overwriting the previous index's contents.
                    Marshal.StructureToPtr(itf, interfaceData, false);

                    SP_DEVINFO_DATA devInfo = new SP_DEVINFO_DATA();
                    devInfo.cbSize = (uint)Marshal.SizeOf(devInfo);
                    // devInfo is filled in by the detail call and then identifies the owning
                    // device for the Device object.
                    string path = GetInterfacePath(devInfoSet, interfaceData, ref devInfo);

                    Device device = new Device(this, devInfo, path, (int)index);
                    IDevice parent = device.Parent;
                    // Interfaces whose parent is missing or has no hardware IDs are skipped rather
                    // than treated as matches.
                    if (parent != null && parent.HardwareID != null && parent.HardwareID.Contains(hardwareId))
                    {
                        devices.Add(device);
                    }
                }
            }
            finally
            {
                Memory.Free(interfaceData);
                Interop.Device.SetupDiDestroyDeviceInfoList(devInfoSet);
            }
            // Returns an empty array, not null, when nothing matches.
            return devices.ToArray();
        }

        /// <summary>
        /// Uses two calls: the first passes no buffer only to learn the required size, and the
        /// second fills a buffer of that size.
        /// </summary>
        private static string GetInterfacePath(IntPtr devInfoSet, IntPtr interfaceData, ref SP_DEVINFO_DATA devInfo)
        {
            uint size = 0;
            Interop.Device.SetupDiGetDeviceInterfaceDetail(devInfoSet, interfaceData, IntPtr.Zero, 0, ref size, ref devInfo);
            // The last error is read at once, before anything else can overwrite it; a size of 0
            // means the size query itself failed.
            int error = Marshal.GetLastWin32Error();
            if (size == 0)
            {
                throw new Win32Exception(error);
            }
            IntPtr detail = Marshal.AllocHGlobal((int)size);
            try
            {
                // cbSize is the size of the fixed part: 8 on 64-bit Windows, else the packed size.
                Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DETAIL_DATA)));
                if (!Interop.Device.SetupDiGetDeviceInterfaceDetail(devInfoSet, interfaceData, detail, size, ref size, ref devInfo))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // The path starts 4 bytes in, right after the Int32 cbSize written at offset 0,
                // and is read up to its terminating null.
                return Marshal.PtrToStringAuto(new IntPtr(detail.ToInt64() + 4));
            }
            finally
            {
                Memory.Free(detail);
            }
        }

        /// <summary>
        /// Opens the device by its ID in a set of all classes.
        /// </summary>
        public SP_DEVINFO_DATA GetInfo(uint dnDevInst)
        {
            // The set is destroyed right away; only the SP_DEVINFO_DATA struct value is returned
            // to the caller.
            IntPtr devInfoSet = OpenDevice(DeviceId(dnDevInst), out SP_DEVINFO_DATA devInfo);
            Interop.Device.SetupDiDestroyDeviceInfoList(devInfoSet);
            return devInfo;
        }

        public ICollection<string> GetMultiStringDeviceProperty(IDevice device, DeviceRegistryProperty propName)
        {
            byte[] data = GetDeviceProperty(device, propName);
            if (data == null)
            {
                return null;
            }
            List<string> values = new List<string>();
            // Splitting on NUL and dropping empty pieces removes the list's terminators. For
            // example, "A\0B\0\0" gives ["A", "B"]. Data made only of NULs gives an empty list,
            // while a missing property gives null.
            foreach (string s in DecodeString(data).Split('\0'))
            {
                if (s.Length > 0)
                {
                    values.Add(s);
                }
            }
            return values;
        }

        public string GetStringDeviceProperty(IDevice device, DeviceRegistryProperty propName)
        {
            byte[] data = GetDeviceProperty(device, propName);
            // Only the text before the first NUL is kept, so "abc\0" gives "abc".
            return data == null ? null : DecodeString(data).Split('\0')[0];
        }

        public T GetTypedDeviceProperty<T>(IDevice device, DeviceRegistryProperty propName)
            where T : struct
        {
            byte[] data = GetDeviceProperty(device, propName);
            if (data == null)
            {
                // A missing property gives default(T), which callers cannot tell apart from a real
                // zero value.
                return default(T);
            }
            // The array is pinned so its address stays fixed while PtrToStructure reads T from the
            // first bytes.
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Strings come in the Auto character set: UTF-16 on Windows, UTF-8 elsewhere.
        /// </summary>
        private static string DecodeString(byte[] data)
        {
            return Marshal.SystemDefaultCharSize == 2 ? Encoding.Unicode.GetString(data) : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Reads a registry property: first its size, then its bytes. Null when the device has no
        /// such property.
        /// </summary>
        private byte[] GetDeviceProperty(IDevice device, DeviceRegistryProperty propName)
        {
            // This method owns the set returned by OpenDevice and destroys it in the finally.
            IntPtr devInfoSet = OpenDevice(device.DeviceID, out SP_DEVINFO_DATA devInfo);
            IntPtr pDevInfo = Marshal.AllocHGlobal(Marshal.SizeOf(devInfo));
            // It stays IntPtr.Zero if the size query returns or throws before the data buffer is
            // allocated.
            IntPtr buffer = IntPtr.Zero;
            try
            {
                Marshal.StructureToPtr(devInfo, pDevInfo, false);
                uint type = 0;
                uint size = 0;
                // This first call passes no buffer, only to learn the property's size in bytes.
                Interop.Device.SetupDiGetDeviceRegistryProperty(devInfoSet, pDevInfo, propName, ref type, IntPtr.Zero, 0, ref size);
                int error = Marshal.GetLastWin32Error();
                if (size == 0)
                {
                    // A size of 0 with ERROR_INVALID_DATA means the device has no such property,
                    // which gives null. Any other error is thrown.
                    if (error == Interop.Windows.ERROR_INVALID_DATA)
                    {
                        return null;
                    }
                    throw new Win32Exception(error);
                }
                buffer = Marshal.AllocHGlobal((int)size);
                if (!Interop.Device.SetupDiGetDeviceRegistryProperty(devInfoSet, pDevInfo, propName, ref type, buffer, size, ref size))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // The array uses the size reported by the second call, so it holds exactly the
                // bytes that were returned.
                byte[] data = new byte[size];
                Marshal.Copy(buffer, data, 0, (int)size);
                return data;
            }
            finally
            {
                Memory.Free(buffer);
                Memory.Free(pDevInfo);
                Interop.Device.SetupDiDestroyDeviceInfoList(devInfoSet);
            }
        }

        private static string DeviceId(uint dnDevInst)
        {
            // The builder's capacity is passed as the buffer length that CM_Get_Device_ID may
            // fill.
            StringBuilder id = new StringBuilder(1024);
            int ret = Interop.Device.CM_Get_Device_ID(dnDevInst, id, id.Capacity, 0);
            if (ret != (int)CR_Codes.CR_SUCCESS)
            {
                // The CR code itself is what gets passed to Win32Exception.
                throw new Win32Exception(ret);
            }
            return id.ToString();
        }

        /// <summary>
        /// A set of all classes with the device opened in it; the caller destroys the set.
        /// </summary>
        private IntPtr OpenDevice(string deviceId, out SP_DEVINFO_DATA devInfo)
        {
            // The local copy is what gets passed by ref. With DIGCF_ALLCLASSES the GUID does not
            // narrow the set.
            Guid guid = m_classGuid;
            IntPtr devInfoSet = Interop.Device.SetupDiGetClassDevs(ref guid, 0, IntPtr.Zero, DEV_INFO_SET_OPTION.DIGCF_ALLCLASSES);
            if (devInfoSet.ToInt64() == Interop.Windows.INVALID_HANDLE_VALUE)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            devInfo = new SP_DEVINFO_DATA();
            devInfo.cbSize = (uint)Marshal.SizeOf(devInfo);
            if (!Interop.Device.SetupDiOpenDeviceInfo(devInfoSet, deviceId, IntPtr.Zero, 0, ref devInfo))
            {
                // The error is read before the set is destroyed, so the cleanup call cannot
                // overwrite it, and the set does not leak on failure.
                int error = Marshal.GetLastWin32Error();
                Interop.Device.SetupDiDestroyDeviceInfoList(devInfoSet);
                throw new Win32Exception(error);
            }
            return devInfoSet;
        }
    }
}
