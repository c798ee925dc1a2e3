using System;
using System.Collections.Generic;
using Calvirel.VelsaVex.Interop;
using System.Windows.Forms;

namespace Calvirel.VelsaVex.Model
{
    public class DorneDorDeviceFactory
    {
        private DorneDorDeviceFactory()
        {
        }

        /// <summary>
        /// Finds every volume whose hardware ID matches and groups them by the device ID two levels
        /// up (the grandparent). Each group becomes one DorneDorDevice. With no matches, an empty
        /// array is returned.
        /// </summary>
        public static IBGirlsDevice[] Load()
        {
            DeviceClass deviceClass =
                new DeviceClass(Interop.Device.VOL_DEVICE_CLASS_GUID);
            
            IDevice[] foundDevices = deviceClass.GetDevices(DorneDorDevice.HARDWARE_ID);

            Util.Trace.Information(
                "DeviceClass.GetDevices(HardwareId).Count: " + foundDevices.Length);
            Dictionary<string, IList<IDevice>> toys = 
                new Dictionary<string, IList<IDevice>>();

            Util.Trace.Information("Start loading devices....");
            foreach (IDevice device in foundDevices)
            {
                Util.Trace.Information(
                "Logical Drive: {0}", device.LogicalDrive);

                Util.Trace.Verbose(
                    "Device ID: {0}", device.DeviceID);

                Util.Trace.Verbose(
                    "Parent Device ID: {0}", device.Parent.DeviceID);

                Util.Trace.Verbose(
                    "Parent Parent Device ID: {0}", device.Parent.Parent.DeviceID);

                // Volumes of one physical toy share a grandparent device ID, so this key gathers
                // them together. Two toys produce two separate entries.
                if (toys.ContainsKey(device.Parent.Parent.DeviceID))
                {
                    toys[device.Parent.Parent.DeviceID].Add(device);
                }
                else
                {
                    IList<IDevice> list = new List<IDevice>();
                    list.Add(device);
                    toys.Add(device.Parent.Parent.DeviceID, list);
                }
            }

            IBGirlsDevice[] result = new IBGirlsDevice[toys.Count];
            int i = 0;
            foreach (string toyId in toys.Keys)
            {
                IList<IDevice> volumes = toys[toyId];
                IDevice[] volumeArray = new IDevice[volumes.Count];
                foreach (IDevice d in volumes)
                {
                    // The volume's slot is the last character of the last backslash-separated
                    // segment of its parent's device ID. For example, a segment "ABC&0001" gives
                    // index 1.
                    string[] tok = d.Parent.DeviceID.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
                    string segment = tok[tok.Length - 1];
                    // Only one digit is read, so at most ten slots exist. The index must be below
                    // the group's volume count, or volumeArray[index] throws. If two volumes share an
                    // index, the later one overwrites the earlier and its slot is left null. A
                    // non-digit makes int.Parse throw FormatException.
                    int index = int.Parse(segment.Substring(segment.Length - 1, 1));
                    Util.Trace.Information("{0} index = {1}", segment, index);
                    volumeArray[index] = d;
                }
                // Slot 0 becomes the primary device, so the volume whose parent ID ends in 0 is
                // the one that holds the flag files.
                result[i] = new DorneDorDevice(volumeArray);
                i++;
            }

            Util.Trace.Information("End loading devices....");

            return result;
        }
    
    
    }
}
