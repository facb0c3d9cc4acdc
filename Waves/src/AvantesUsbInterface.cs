using System;
using RgbDriverKit;

namespace Waves {
  /// <summary>
  /// Special USB Interface that allows tries with timeouts
  /// </summary>
  public class AvantesUsbInterface : RgbDriverKit.WinUsbInterface {

    /// <summary>Creates a new device connection</summary>
    /// <param name="DevicePath">Path the device (see FindUsbDeviceFile function)</param>
    public AvantesUsbInterface(string DevicePath)
      : base(DevicePath) {
    }

    /// <summary>
    /// Tries to read from the device and returns the amount of read bytes, including zero bytes
    /// </summary>
    /// <param name="buffer">Buffer for the incoming data</param>
    /// <param name="maxLength">Maximum amount of bytes returned</param>
    /// <returns>Amount of bytes read (including padding bytes)</returns>
    /// <exception cref="DeviceCommunicationException">USB error</exception>
    /// <exception cref="InvalidOperationException">USB connection is closed</exception>
    /// <exception cref="ObjectDisposedException">Critical error</exception>
    /// <exception cref="AccessViolationException">Critical error</exception>
    public virtual int TryRead(byte[] buffer, int maxLength) {

      // Checked first, because the pipe policy calls below need an open interface handle.
      if (!isOpen) throw new InvalidOperationException("USB connection is closed.");

      // The success flag of WinUsb_ReadPipe is not checked, so a read that times out returns the
      // count reached, possibly zero, instead of throwing.
      uint byteCount;

      // Set a short read timeout
      uint policyValue=5;
      // WinUSB takes this timeout as a 4-byte value in milliseconds, so a read from an empty pipe
      // returns after about 5 ms.
      if (!Win32.WinUsb_SetPipePolicy(interfaceHandle, readPipe, Win32.PIPE_TRANSFER_TIMEOUT, 4, ref policyValue))
        throw new DeviceCommunicationException("Cannot set USB read timeout (" + Win32Error.ErrorString() + ")");

      // Read (synchronously)
      Win32.WinUsb_ReadPipe(interfaceHandle, readPipe, buffer, (uint)maxLength, out byteCount, IntPtr.Zero);

      // Set read timeout back to default
      policyValue = (uint)timeout;
      // Restores the connection's normal timeout. If this call fails, the pipe keeps the 5 ms
      // timeout.
      if (!Win32.WinUsb_SetPipePolicy(interfaceHandle, readPipe, Win32.PIPE_TRANSFER_TIMEOUT, 4, ref policyValue))
        throw new DeviceCommunicationException("Cannot set USB read timeout (" + Win32Error.ErrorString() + ")");

      // Return amount of real data read
      return (int)byteCount;

    }

  }
}
