// Stands in for the missing driver library RgbDriverKit: its exceptions.
using System;

namespace RgbDriverKit
{
    /// <summary>
    /// The device is not present or does not answer.
    /// </summary>
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// Communication with the device failed.
    /// </summary>
    public class DeviceCommunicationException : Exception
    {
        public DeviceCommunicationException(string message) : base(message) { }
    }

    /// <summary>
    /// The device firmware is too old for this driver.
    /// </summary>
    public class FirmwareTooOldException : Exception
    {
        public FirmwareTooOldException(string message) : base(message) { }
    }

    /// <summary>
    /// The device memory is full.
    /// </summary>
    public class DeviceMemoryFullException : Exception
    {
        public DeviceMemoryFullException(string message) : base(message) { }
    }
}
