using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Calvirel.VelsaVex.Interop;
using System.ComponentModel;

namespace Calvirel.VelsaVex.Model
{
    /// <summary>
    /// MOdel for Device
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// The name of the driver associated with a device instance
        /// </summary>
        /// <remarks>
        /// This method retrieves the value of driver property from the vendor-specified SW branch of the device's hardware key
        /// </remarks>
        string Driver { get; }
        /// <summary>
        /// Gets the name of the service associated with a device instance.
        /// </summary>
        string Service { get; }


        /// <summary>
        /// Gets the device ID of this device.
        /// </summary>
        string DeviceID { get; }

        /// <summary>
        /// Gets the Hardware Ids for this device.
        /// </summary>
        ICollection<string> HardwareID { get; }

        /// <summary>
        /// Gets the compatible ids for this device.
        /// </summary>
        ICollection<string> CompatibleIDs { get; }

        /// <summary>
        /// Gets the device interface GUID.
        /// </summary>
        Guid DeviceInterfaceGuid { get; }

        /// <summary>
        /// Gets the class name of this device.
        /// </summary>
        string Class { get; }

        /// <summary>
        /// Gets the class GUID of this device. 
        /// </summary>
        Guid ClassGuid { get; }

        /// <summary>
        /// Gets the instance handle for this device.
        /// </summary>
        uint InstanceHandle { get; }

        /// <summary>
        /// Gets the device's description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the logical drives (or volumes) that are created for the given device.
        /// </summary>
        string LogicalDrive { get; }

        /// <summary>
        /// Gets the physical location for this device.  For non-physical 
        /// device this can be default for other protocol, i.e., something like 'USB Port 1'
        /// </summary>
        string Location { get; }

        /// <summary>
        /// Gets the device class associated for this device.
        /// </summary>
        IDeviceClass DeviceClass { get; }

        /// <summary>
        /// Gets the device info data associated for this device.
        /// </summary>
        SP_DEVINFO_DATA DeviceInfoData { get; }

        /// <summary>
        /// Gets the path to this device.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets the parent of this device.
        /// </summary>
        IDevice Parent { get; }
    }

    /// <summary>
    /// Model for Device Class
    /// </summary>
    public interface IDeviceClass
    {
        /// <summary>
        /// Exposed to callers as each Device's DeviceInterfaceGuid, so every device built from one
        /// class object reports the same GUID.
        /// </summary>
        Guid ClassGuid { get; }
        /// <summary>
        /// Parent uses this to build the info data for a parent instance handle returned by
        /// CM_Get_Parent.
        /// </summary>
        SP_DEVINFO_DATA GetInfo(uint dnDevInst);

        /// <summary>
        /// The property getters cache whatever this returns, including null, for the life of the
        /// Device.
        /// </summary>
        ICollection<string> GetMultiStringDeviceProperty(IDevice device, DeviceRegistryProperty propName);
        string GetStringDeviceProperty(IDevice device, DeviceRegistryProperty propName);
        T GetTypedDeviceProperty<T>(IDevice device, DeviceRegistryProperty propName)
                where T : struct;
    }

    /// <summary>
    /// A class which wraps a device.
    /// </summary>
    public class Device : IDevice
    {

        /// <summary>
        /// Never null; the constructor throws otherwise, and every registry-backed property reads
        /// through it.
        /// </summary>
        IDeviceClass m_deviceClass;    // Encapsulate its own class
        /// <summary>
        /// Parent creates devices with a null path, so callers of Path must allow null as well as
        /// empty.
        /// </summary>
        string m_path = String.Empty;  // Only for present device
        SP_DEVINFO_DATA m_devInfoData; // Device Info Data
        /// <summary>
        /// -1 when no index was given, which covers both the short constructor and parent devices.
        /// </summary>
        int m_index = -1;               
        IDevice m_parent = null;
        /// <summary>
        /// Empty means "not fetched yet"; because the check is IsNullOrEmpty, an empty result would
        /// be fetched again on every read.
        /// </summary>
        string m_deviceID = string.Empty; // Cached device ID
        /// <summary>
        /// Cache of registry properties keyed by property. ContainsKey is true even for a stored
        /// null, so a null result is also fetched only once per instance.
        /// </summary>
        Dictionary<DeviceRegistryProperty, object> m_properties = null;

        /// <summary>
        /// Creates the device object based on specified device infor data
        /// </summary>
        /// <param name="deviceClass">The device class.</param>
        /// <param name="devInfoData">The device info data.</param>
        internal Device(IDeviceClass deviceClass, SP_DEVINFO_DATA devInfoData)
            : this(deviceClass, devInfoData, string.Empty, -1)
        {  
        }


        /// <summary>
        /// Creates the device object based on specified device infor data
        /// </summary>
        /// <param name="deviceClass">The device class.</param>
        /// <param name="devInfoData">The device info data.</param>
        /// <param name="path">The path to this device or empty string if device is not connected</param>
        /// <param name="index">The device index if device is detached.</param>
        internal Device(IDeviceClass deviceClass, SP_DEVINFO_DATA devInfoData, string path, int index)
        {
            // Checked first so no field is assigned for an object that cannot be used.
            if (deviceClass == null) throw new ArgumentNullException("deviceClass");

            m_deviceClass = deviceClass;
            m_path = path;
            m_devInfoData = devInfoData;
            m_index = index;

            // allocate the dictionary here.  Lazy loading at get-prop-statements
            m_properties = new Dictionary<DeviceRegistryProperty, object>();

        } 

        /// <summary>
        /// Gets the device ID of this device.
        /// </summary>
        public string DeviceID
        {
            get
            {
                if (string.IsNullOrEmpty(m_deviceID))
                {
                    // 1024-character buffer; its capacity is passed as the maximum length
                    // CM_Get_Device_ID may write.
                    StringBuilder sbDeviceId = new StringBuilder(1024);
                    int ret = Interop.Device.CM_Get_Device_ID(m_devInfoData.devInst, sbDeviceId, sbDeviceId.Capacity, 0);
                    // Any nonzero CONFIGRET is a failure. The error is traced, then the same
                    // exception is thrown, and m_deviceID stays empty so the next read tries
                    // again.
                    if (ret != 0)
                    {
                        Win32Exception ex = new Win32Exception(ret);
                        Util.Trace.Error("Failed to obtain device ID", ex);
                        throw ex;
                    }
                    m_deviceID = sbDeviceId.ToString();
                }
                return m_deviceID;
            }
        }

        /// <summary>
        /// Gets the parent of this device.
        /// </summary>
        public IDevice Parent
        {
            get
            {
                // Null means not resolved yet or a previous lookup failed; a failed lookup returns
                // null and is retried on the next read.
                if (m_parent == null)
                {
                    // Get parent inst
                    uint parentInstance = 0;
                    int ret = Interop.Device.CM_Get_Parent(ref parentInstance, m_devInfoData.devInst, 0);
                    if (ret == (int)CR_Codes.CR_SUCCESS)
                    {
                        // The parent shares this device's class object, has no path and index -1,
                        // so its Path is null.
                        m_parent = new Device(m_deviceClass, m_deviceClass.GetInfo(parentInstance), null, -1);
                    }
                }
                return m_parent;                
            }
        }


        /// <summary>
        /// Gets the device path associated with this device.
        /// </summary>
        /// <remarks>
        /// This path allows us to get the device information for this device, if device is found to be connected
        /// </remarks>
        public string Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// Gets SP_DEVINFO_DATA object for this device.
        /// </summary>
        public SP_DEVINFO_DATA DeviceInfoData
        {
            get { return m_devInfoData; }
        }

        /// <summary>
        /// Gets device instance handle for this device.
        /// </summary>
        public uint InstanceHandle
        {
            get { return m_devInfoData.devInst; }
        }

        /// <summary>
        /// Gets the device interface GUID.
        /// </summary>
        public Guid DeviceInterfaceGuid
        {
            get
            {
                // This is device interface class Guid for connected device, encapsulate class Guid here.
                return m_deviceClass.ClassGuid;
            }
        }

        /// <summary>
        /// Gets device description
        /// </summary>
        /// <remarks>
        /// This method retrieves a description for the device instance
        /// </remarks>
        public string Description
        {
            get
            {
                string value = string.Empty;
                DeviceRegistryProperty property = DeviceRegistryProperty.SPDRP_DEVICEDESC;
                // Same lazy pattern as the other registry properties: first read queries the class
                // and stores the result, later reads use the cached value.
                if (m_properties.ContainsKey(property))
                {
                    value = (string)m_properties[property];
                }
                else
                {
                    value = this.DeviceClass.GetStringDeviceProperty(this, property);
                    m_properties.Add(property, value);
                }
                return value;
            }
        }

        /// <summary>
        /// Gets the logical drives (or volumes) that are created for the given device.
        /// </summary>
        public string LogicalDrive
        {
            get
            {
                StringBuilder sbVolumeName = new StringBuilder(1024);
                // The trailing backslash is appended because a mount point path must end with one.
                // The return value is not checked, so on failure the buffer stays as it was.
                Interop.Device.GetVolumeNameForVolumeMountPoint(m_path + @"\", sbVolumeName, sbVolumeName.Capacity);
            
                uint pathNamesLen = 1024;
                uint retLength = 0;
                StringBuilder sbPathNames = new StringBuilder((int)pathNamesLen);
                
                
                // The volume name from the previous call is the input here; retLength receives the
                // size needed when the buffer is too small.
                bool ret = Interop.Device.GetVolumePathNamesForVolumeName(sbVolumeName.ToString(), sbPathNames, pathNamesLen, ref retLength);
                if(!ret)
                {
                    // try again with a large buffer
                    int errorCode = Marshal.GetLastWin32Error();
                    // Only ERROR_INSUFFICIENT_BUFFER triggers a retry. Any other failure falls
                    // through and returns the buffer contents as they stand, with no exception.
                    if(errorCode == Interop.Windows.ERROR_INSUFFICIENT_BUFFER)
                    {
                        // The buffer is resized to the length reported by the first call.
                        sbPathNames = new StringBuilder((int)retLength);
                        ret = Interop.Device.GetVolumePathNamesForVolumeName(sbVolumeName.ToString(), sbPathNames, retLength, ref retLength);
                        if(!ret)
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }

                // Re-evaluated on every read; unlike the registry properties this is never cached.
                return sbPathNames.ToString();
            }
        }

        /// <summary>
        /// Gets the device class associated for this device.
        /// </summary>
        public IDeviceClass DeviceClass
        {
            get
            {
                return m_deviceClass;
            }
        }

                /// <summary>
        /// Gets the Hardware Ids for this device.
        /// </summary>
        public ICollection<string> HardwareID
        {
            get
            {
                ICollection<string> value = null;
                DeviceRegistryProperty property = DeviceRegistryProperty.SPDRP_HARDWAREID;
                // Multi-string property; the returned collection object itself is cached and
                // handed to every caller.
                if (m_properties.ContainsKey(property))
                {
                    value = (ICollection<string>)m_properties[property];
                }
                else
                {
                    value = this.DeviceClass.GetMultiStringDeviceProperty(this, property);
                    m_properties.Add(property, value);
                }
                return value;
            }
        }

        /// <summary>
        /// Gets the physical location for this device.  For non-physical 
        /// device this can be default for other protocol, i.e., something like 'USB Port 1'
        /// </summary>
        public string Location
        {
            get
            {
                string value = string.Empty;
                DeviceRegistryProperty property = DeviceRegistryProperty.SPDRP_LOCATION_INFORMATION;
                if (m_properties.ContainsKey(property))
                {
                    value = (string)m_properties[property];
                }
                else
                {
                    value = this.DeviceClass.GetStringDeviceProperty(this, property);
                    m_properties.Add(property, value);
                }
                return value;                
            }
        }

        /// <summary>
        /// Gets the class GUID of this device. 
        /// </summary>
        public Guid ClassGuid
        {
            get
            {
                string value = String.Empty;
                DeviceRegistryProperty property = DeviceRegistryProperty.SPDRP_CLASSGUID;
                // The GUID is cached as its registry string and parsed again on each read.
                if (m_properties.ContainsKey(property))
                {
                    value = (string)m_properties[property];
                }
                else
                {
                    value = this.DeviceClass.GetStringDeviceProperty(this, property);
                    m_properties.Add(property, value);
                }

                // An empty or null string maps to Guid.Empty; a non-empty string that is not a
                // GUID makes the Guid constructor throw FormatException.
                return String.IsNullOrEmpty(value) ? Guid.Empty : new Guid(value);
            }
        }

        /// <summary>
        /// Gets the class name of this device.
        /// </summary>
        public string Class
        {
            get
            {
                string value = String.Empty;
                DeviceRegistryProperty property = DeviceRegistryProperty.SPDRP_CLASS;
                if (m_properties.ContainsKey(property))
                {
                    // Cached class name string, as read from the registry on first access.
                    value = (string)m_properties[property];
                }
                else
                {
                    value = this.DeviceClass.GetStringDeviceProperty(this, property);
                    m_properties.Add(property, value);
                }
                return value;

            }
        }


        /// <summary>
        /// Gets the compatible ids for this device.
        /// </summary>

        public ICollection<string> CompatibleIDs
        {
            get
            {
                ICollection<string> value = null;
                DeviceRegistryProperty property = DeviceRegistryProperty.SPDRP_COMPATIBLEIDS;
                // Same caching as HardwareID, a shared collection per instance.
                if (m_properties.ContainsKey(property))
                {
                    value = (ICollection<string>)m_properties[property];
                }
                else
                {
                    value = this.DeviceClass.GetMultiStringDeviceProperty(this, property);
                    m_properties.Add(property, value);
                }
                return value;
            }
        }

        /// <summary>
        /// Gets the driver associated with a device instance.
        /// 
        /// This method retrieves the value of driver property from the vendor-specified SW branch of 
        /// the device's hardware key
        /// </summary>
        public string Driver
        {
            get
            {
                string value = string.Empty;
                DeviceRegistryProperty property = DeviceRegistryProperty.SPDRP_DRIVER;
                // Driver value is read once per instance and then served from the cache.
                if (m_properties.ContainsKey(property))
                {
                    value = (string)m_properties[property];
                }
                else
                {
                    value = this.DeviceClass.GetStringDeviceProperty(this, property);
                    m_properties.Add(property, value);
                }
                return value;
            }
        }

        /// <summary>
        /// Gets the name of service associated with a device instance.
        /// </summary>
        public string Service
        {
            get
            {
                string value = string.Empty;
                DeviceRegistryProperty property = DeviceRegistryProperty.SPDRP_SERVICE;
                // Service name is read once per instance and then served from the cache.
                if (m_properties.ContainsKey(property))
                {
                    value = (string)m_properties[property];
                }
                else
                {
                    value = this.DeviceClass.GetStringDeviceProperty(this, property);
                    m_properties.Add(property, value);
                }
                return value;
            }
        }


    }


}
