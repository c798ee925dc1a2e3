using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Calvirel.VelsaVex.Interop {
    public class Device {

        private Device() {
        }

        #region Constants
        public const int WM_DEVICECHANGE = 0x0219;

        internal const int INVALID_HANDLE_VALUE = -1;
        internal const int GENERIC_READ = 0;
        internal const int FILE_SHARE_READ = 1;
        internal const int FILE_SHARE_WRITE = 2;
        internal const int OPEN_EXISTING = 3;

        #endregion

        #region Static Functions

        /// <summary>
        /// The buffer capacity is in characters, and CharSet.Auto picks the wide variant.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetVolumeNameForVolumeMountPoint(string volumeName, StringBuilder uniqueVolumeName, int uniqueNameBufferCapacity);

        /// <summary>
        /// When the buffer is too small the call fails, and lpcchReturnLength reports the length
        /// needed.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetVolumePathNamesForVolumeName(string lpszVolumeName, StringBuilder lpszVolumePath, uint ccBufferLength, ref uint lpcchReturnLength);


        [DllImport("setupapi")]
        public static extern int CM_Get_Device_ID(uint dnDevInst, StringBuilder buffer, int bufferLen, int ulFlags);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int CM_Get_Parent(ref UInt32 pdnDevInst, uint dnDevInst, int ulFlags);
        /// <summary>
        /// Because enumerator is passed as an int, only zero can stand for no enumerator string.
        /// </summary>
        [DllImport("setupapi", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, int enumerator, IntPtr hwndParent, DEV_INFO_SET_OPTION flags);
        [DllImport("setupapi", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiOpenDeviceInfo(IntPtr deviceInfoSet, string deviceInstanceId, IntPtr hwndParent, int openFlags, ref SP_DEVINFO_DATA deviceInfoData);
        [DllImport("setupapi", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
        /// <summary>
        /// Call once with a zero buffer size to learn requiredSize, then allocate and call again.
        /// </summary>
        [DllImport("setupapi", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, IntPtr deviceInfoData, DeviceRegistryProperty property, ref UInt32 propertyRegDataType, IntPtr propertyBuffer, UInt32 propertyBufferSize, ref UInt32 requiredSize);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, IntPtr deviceInterfaceData, IntPtr deviceInterfaceDetailData, UInt32 deviceInterfaceDetailDataSize, ref UInt32 requiredSize, ref SP_DEVINFO_DATA deviceInfoData);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref System.Guid interfaceClassGuid, uint memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        /// <summary>
        /// Returns false when there is no connection; Description receives the connection flags.
        /// </summary>
        [DllImport("wininet.dll")]
        public static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// Passed to SetupDiGetClassDevs or to notification filters to pick the device interface
        /// class.
        /// </summary>
        public static readonly Guid VOL_DEVICE_CLASS_GUID = new Guid("53f5630d-b6bf-11d0-94f2-00a0c91efb8b");
        public static readonly Guid USB_DEVICE_CLASS_GUID = new Guid("a5dcbf10-6530-11d2-901f-00c04fb951ed");
        #endregion

    }

    #region Enums
    /// <summary>
    /// Values carried in wParam of WM_DEVICECHANGE.
    /// </summary>
    public enum DBT_DEVICE_EVENT : int {
        DBT_DEVICE_ARRIVAL = 0x8000,
        DBT_DEVICE_QUERY_REMOVE = 0x8001,
        DBT_DEVICE_QUERY_REMOVE_FAILED = 0x8002,
        DBT_DEVICE_REMOVE_PENDING = 0x8003,
        DBT_DEVICE_REMOVE_COMPLETE = 0x8004,
        DBT_DEVICE_TYPE_SPECIFIC = 0x8005,
        DBT_CUSTOM_EVENT = 0x8006
    }

    public enum DBT_DEVTYP : int {
        DBT_DEVTYP_OEM = 0x00000000,
        DBT_DEVTYP_DEVNODE = 0x00000001,
        DBT_DEVTYP_VOLUME = 0x00000002,
        DBT_DEVTYP_PORT = 0x00000003,
        DBT_DEVTYP_NET = 0x00000004,
        DBT_DEVTYP_DEVICEINTERFACE = 0x00000005,
        DBT_DEVTYP_HANDLE = 0x00000006
    }

    /// <summary>
    /// Flags may be combined, for example DIGCF_PRESENT | DIGCF_DEVICEINTERFACE gives 0x12.
    /// </summary>
    [Flags]
    public enum DEV_INFO_SET_OPTION : uint {
        DIGCF_DEFAULT = 0x00000001,
        DIGCF_PRESENT = 0x00000002,
        DIGCF_ALLCLASSES = 0x00000004,
        DIGCF_PROFILE = 0x00000008,
        DIGCF_DEVICEINTERFACE = 0x00000010
    }

    /// <summary>
    /// CONFIGRET values of the configuration manager calls.
    /// </summary>
    public enum CR_Codes : int {
        CR_SUCCESS = 0x00000000
    }

    public enum DEV_NOTIFICATION_HANDLE : int {
        DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000,
        DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001
    }

    public enum DeviceRegistryProperty : uint {
        SPDRP_DEVICEDESC = 0x000000000, // DeviceDesc (R/W)
        SPDRP_HARDWAREID = 0x000000001, // HardwareID (R/W)
        SPDRP_COMPATIBLEIDS = 0x000000002, // CompatibleIDs (R/W)
        SPDRP_UNUSED0 = 0x000000003, // unused
        SPDRP_SERVICE = 0x000000004, // Service (R/W)
        SPDRP_UNUSED1 = 0x000000005, // unused
        SPDRP_UNUSED2 = 0x000000006, // unused
        SPDRP_CLASS = 0x000000007, // Class (R--tied to ClassGUID)
        SPDRP_CLASSGUID = 0x000000008, // ClassGUID (R/W)
        SPDRP_DRIVER = 0x000000009, // Driver (R/W)
        SPDRP_CONFIGFLAGS = 0x00000000A, // ConfigFlags (R/W)
        SPDRP_MFG = 0x00000000B, // Mfg (R/W)
        SPDRP_FRIENDLYNAME = 0x00000000C, // FriendlyName (R/W)
        SPDRP_LOCATION_INFORMATION = 0x00000000D, // LocationInformation (R/W)
        SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x00000000E, // PhysicalDeviceObjectName (R)
        SPDRP_CAPABILITIES = 0x00000000F, // Capabilities (R)
        SPDRP_UI_NUMBER = 0x000000010, // UiNumber (R)
        SPDRP_UPPERFILTERS = 0x000000011, // UpperFilters (R/W)
        SPDRP_LOWERFILTERS = 0x000000012, // LowerFilters (R/W)
        SPDRP_BUSTYPEGUID = 0x000000013, // BusTypeGUID (R)
        SPDRP_LEGACYBUSTYPE = 0x000000014, // LegacyBusType (R)
        SPDRP_BUSNUMBER = 0x000000015, // BusNumber (R)
        SPDRP_ENUMERATOR_NAME = 0x000000016, // Enumerator Name (R)
        SPDRP_SECURITY = 0x000000017, // Security (R/W, binary form)
        SPDRP_SECURITY_SDS = 0x000000018, // Security (W, SDS form)
        SPDRP_DEVTYPE = 0x000000019, // Device Type (R/W)
        SPDRP_EXCLUSIVE = 0x00000001A, // Device is exclusive-access (R/W)
        SPDRP_CHARACTERISTICS = 0x00000001B, // Device Characteristics (R/W)
        SPDRP_ADDRESS = 0x00000001C, // Device Address (R)
        SPDRP_UI_NUMBER_DESC_FORMAT = 0X00000001D,// UiNumberDescFormat (R/W)
        SPDRP_DEVICE_POWER_DATA = 0x00000001E, // Device Power Data (R)
        SPDRP_REMOVAL_POLICY = 0x00000001F, // Removal Policy (R)
        SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x000000020, // Hardware Removal Policy (R)
        SPDRP_REMOVAL_POLICY_OVERRIDE = 0x000000021, // Removal Policy Override (RW)
        SPDRP_INSTALL_STATE = 0x000000022, // Device Install State (R)
        SPDRP_LOCATION_PATHS = 0x000000023, // Device Location Paths (R)
        SPDRP_MAXIMUM_PROPERTY = 0x000000024  // Upper bound on ordinals
    } // end of SPDRP_Values
    #endregion

    #region Structures
    /// <summary>
    /// cbSize must be set to the marshaled size of this struct before the SetupDi calls use it.
    /// </summary>
    public struct SP_DEVICE_INTERFACE_DATA {
        public uint cbSize;
        public Guid interfaceClassGuid;
        public uint flags;
        public IntPtr reserved;
    }

    /// <summary>
    /// Gives the fixed header of a variable-length record; the path text begins at devicePath and
    /// runs past the end of the struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct SP_DEVICE_INTERFACE_DETAIL_DATA {
        public uint cbSize;
        public short devicePath;
    }

    public struct SP_DEVINFO_DATA {
        public uint cbSize;
        public Guid classGuid;
        public uint devInst;
        public IntPtr reserved;
    }

    /// <summary>
    /// The name is fixed at 128 characters so the structure has a constant marshaled size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DEV_BROADCAST_DEVICEINTERFACE {

        /// <summary>
        /// Set this to the size of the structure, onece filled in
        /// </summary>
        public int dbcc_size;

        /// <summary>
        /// Device type details
        /// </summary>
        public DBT_DEVTYP dbcc_devicetype;

        /// <summary>
        /// Reserved - don't set
        /// </summary>
        public int dbcc_reserved;

        /// <summary>
        /// The device interface guid of the device, identifies the class of device (e.g.
        /// keybaord, floppy, mouse etc)
        /// </summary>
        public Guid dbcc_classguid;

        /// <summary>
        /// The name of the device.  Leave this blank as it might not always be included
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] dbcc_name;
    }

    /// <summary>
    /// Common leading fields of every broadcast structure; read it first to pick the full type from
    /// dbch_devicetype.
    /// </summary>
    public struct DEV_BROADCAST_HEADER {

        /// <summary>
        /// Set this to the size of the structure, onece filled in
        /// </summary>
        public int dbch_size;

        /// <summary>
        /// Device type details
        /// </summary>
        public DBT_DEVTYP dbch_devicetype;

        /// <summary>
        /// Reserved - don't set
        /// </summary>
        public int dbch_reserved;
    }
    #endregion
}
