using System;
using Calvirel.VelsaVex.Interop;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Calvirel.VelsaVex.Model
{
    /// <summary>
    /// Enacaptulates the devices notification message WM_DEVICECHANGE
    /// </summary>
    [ComVisible(false)] //Marking in for managed classes.
    public interface IWndMsg
    {
        /// <summary>
        /// Returns true, if this is the device change message
        /// </summary>
        bool IsDeviceChangeMessage { get; }

        /// <summary>
        /// Self evident, I hope.
        /// </summary>
        bool IsUsbDeviceType { get; }

        /// <summary>
        /// Self evident, I hope.
        /// </summary>
        bool IsArrivalMessage { get; }

        /// <summary>
        /// Self evident, I hope.
        /// </summary>
        bool IsRemovalMessage { get; }

        /// <summary>
        /// The actual windows message
        /// </summary>
        Message Message { get; }

        /// <summary>
        /// The device interface of this message
        /// </summary>
        DEV_BROADCAST_DEVICEINTERFACE UsbDeviceInterface { get; }
    }



    /// <summary>
    /// Implemenation for the IWndMsg interface
    /// </summary>
    public class MessageHelper : IWndMsg
    {
        Message m_msg;

        /// <summary>
        /// Initialize this object to handle the device notification (WM_DEVICECHANGE)
        /// </summary>
        /// <param name="m"></param>
        public MessageHelper(Message m)
        {
            // Only WM_DEVICECHANGE is accepted, so for any constructed instance
            // IsDeviceChangeMessage is always true.
            if (m.Msg != Interop.Device.WM_DEVICECHANGE)
            {
                throw new NotImplementedException("non-WM_DEVICECHANGE message are not implemented");
            }

            m_msg = m;
        }


        #region IWndMsg Members

        /// <summary>
        /// Returns the wrapped message
        /// </summary>
        public Message Message
        {
            get { return m_msg; }
        }
        /// <summary>
        /// Returns true, if this is the device change message
        /// </summary>
        public bool IsDeviceChangeMessage
        {
            get 
            {
                // Kept as a check even though the constructor already enforces it.
                return m_msg.Msg == Interop.Device.WM_DEVICECHANGE;                
            }
        }

        /// <summary>
        /// Self evident, I hope.
        /// </summary>
        public bool IsUsbDeviceType
        {
            get
            {
                bool isUsbDevice = false;
                // LParam is only read for arrival and removal events, which carry a broadcast
                // header; other device-change events may carry no structure at all.
                if (IsDeviceChangeMessage &&
                    (IsArrivalMessage || IsRemovalMessage))
                {
                    // Only the common header is read first, to learn the real structure type
                    // before touching the rest of the memory.
                    DEV_BROADCAST_HEADER dbt = (DEV_BROADCAST_HEADER)Marshal.PtrToStructure(m_msg.LParam, typeof(DEV_BROADCAST_HEADER));
                    // Any device-interface broadcast counts as USB here; no further check on the
                    // interface class is made.
                    isUsbDevice = (dbt.dbch_devicetype == DBT_DEVTYP.DBT_DEVTYP_DEVICEINTERFACE);
                }
                return isUsbDevice;
            }
        }

        /// <summary>
        /// Self evident, I hope.
        /// </summary>
        public bool IsArrivalMessage
        {
            get
            {
                // For WM_DEVICECHANGE, WParam holds the event code.
                return (m_msg.WParam.ToInt32() == (int)DBT_DEVICE_EVENT.DBT_DEVICE_ARRIVAL);
            }
        }

        /// <summary>
        /// Self evident, I hope.
        /// </summary>
        public bool IsRemovalMessage
        {
            get
            {
                return (m_msg.WParam.ToInt32() == (int)DBT_DEVICE_EVENT.DBT_DEVICE_REMOVE_COMPLETE);
            }
        }

        /// <summary>
        /// Convert to device interface wrapper
        /// </summary>
        /// <remarks>
        /// Throws exception if message is not a USB Device.
        /// </remarks>
        public DEV_BROADCAST_DEVICEINTERFACE UsbDeviceInterface
        {
            get
            {
                // Guarded so LParam is read as the full interface structure only when the header
                // says it is one; reading a different broadcast type as this structure would
                // misread memory.
                if (!IsUsbDeviceType)
                {
                    throw new InvalidOperationException("Cannot get usb device interface for non-usb-device");
                }

                // A new copy is marshalled on every read of this property.
                return (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(m_msg.LParam, 
                    typeof(DEV_BROADCAST_DEVICEINTERFACE));

            }
        }
        #endregion
    }

}
