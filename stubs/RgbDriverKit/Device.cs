// Stands in for the missing driver library RgbDriverKit: the base class of every device driver.
using System;

namespace RgbDriverKit
{
    /// <summary>
    /// Base class of all devices: identity, connection state and versions.
    /// </summary>
    public abstract class Device
    {
        protected bool isOpen;
        protected string manufacturer = "";
        protected string modelName = "";
        protected string serialNo = "";
        protected string portName = "";

        /// <summary>
        /// Opens the connection to the device and initializes it.
        /// </summary>
        public abstract void Open();

        /// <summary>
        /// Closes the connection; does nothing if it is closed already.
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// True while the connection is open.
        /// </summary>
        public virtual bool IsOpen
        {
            get { return isOpen; }
        }

        /// <summary>
        /// True if the other object represents the same physical device.
        /// </summary>
        public virtual bool IsSameDeviceAs(Device OtherDevice)
        {
            if (OtherDevice == null || OtherDevice.GetType() != GetType())
                return false;
            return OtherDevice.modelName == modelName && OtherDevice.serialNo == serialNo &&
                OtherDevice.portName == portName;
        }

        /// <summary>
        /// Checks whether the device has been removed; the driver closes itself then.
        /// </summary>
        public virtual bool CheckDeviceRemoved()
        {
            return false;
        }

        public virtual string HardwareVersion
        {
            get { return ""; }
        }

        public virtual string SoftwareVersion
        {
            get { return ""; }
        }

        public virtual string ModelID
        {
            get { return ""; }
        }

        /// <summary>
        /// Model name with serial number and port, as shown in device lists.
        /// </summary>
        public virtual string DetailedDeviceName
        {
            get
            {
                string s = modelName;
                if (!string.IsNullOrEmpty(serialNo))
                    s += " s/n " + serialNo;
                if (!string.IsNullOrEmpty(portName))
                    s += " (" + portName + ")";
                return s;
            }
        }

        public string Manufacturer
        {
            get { return manufacturer; }
        }

        public string ModelName
        {
            get { return modelName; }
        }

        public string SerialNo
        {
            get { return serialNo; }
        }

        public string PortName
        {
            get { return portName; }
        }
    }
}
