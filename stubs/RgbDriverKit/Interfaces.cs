// Stands in for the missing driver library RgbDriverKit: the communication interfaces.
// USB, HID, FTDI and WinUSB are device stand-ins: no such device is found here, and opening one throws
// DeviceNotFoundException. SerialPortInterface works over System.IO.Ports.
using System;
using System.IO.Ports;
using System.Text;

namespace RgbDriverKit
{
    /// <summary>
    /// Byte and line oriented connection to a device.
    /// </summary>
    public abstract class CommunicationInterface
    {
        protected bool isOpen;
        /// <summary>Read timeout in ms.</summary>
        protected int timeout = 1000;

        public virtual bool IsOpen
        {
            get { return isOpen; }
        }

        public abstract void Open();

        public abstract void Close();

        /// <summary>
        /// Reads up to maxLength bytes, waiting until data arrives or the timeout passes; returns the count.
        /// </summary>
        public abstract int Read(byte[] buffer, int maxLength);

        public int Read(byte[] buffer)
        {
            return Read(buffer, buffer.Length);
        }

        public abstract void Write(byte[] buffer, int length);

        public void Write(byte[] buffer)
        {
            Write(buffer, buffer.Length);
        }

        public void Write(string text)
        {
            Write(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// Reads one line; the line end (CR LF or LF) is removed.
        /// </summary>
        public abstract string ReadLine();

        /// <summary>
        /// Writes text followed by CR LF.
        /// </summary>
        public void WriteLine(string line)
        {
            Write(line + "\r\n");
        }

        /// <summary>
        /// Discards buffered input and output.
        /// </summary>
        public abstract void Purge();

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
    }

    /// <summary>
    /// Stand-in for a connection to a device path that is not present: it cannot be opened.
    /// </summary>
    public abstract class DeviceStandInInterface : CommunicationInterface
    {
        protected string devicePath;

        protected DeviceStandInInterface(string DevicePath)
        {
            devicePath = DevicePath;
        }

        public override void Open()
        {
            throw new DeviceNotFoundException("Device " + devicePath + " not found.");
        }

        public override void Close()
        {
            isOpen = false;
        }

        public override int Read(byte[] buffer, int maxLength)
        {
            throw new InvalidOperationException("Device connection is closed.");
        }

        public override void Write(byte[] buffer, int length)
        {
            throw new InvalidOperationException("Device connection is closed.");
        }

        public override string ReadLine()
        {
            throw new InvalidOperationException("Device connection is closed.");
        }

        public override void Purge()
        {
            if (!isOpen)
                throw new InvalidOperationException("Device connection is closed.");
        }
    }

    /// <summary>
    /// USB device with its descriptor strings (empty, as no device is read here).
    /// </summary>
    public abstract class UsbInterface : DeviceStandInInterface
    {
        protected UsbInterface(string DevicePath) : base(DevicePath) { }

        public string Manufacturer
        {
            get { return ""; }
        }

        public string Product
        {
            get { return ""; }
        }

        public string SerialNumber
        {
            get { return ""; }
        }

        /// <summary>Size of an endpoint packet in bytes.</summary>
        public int PacketSize
        {
            get { return 64; }
        }
    }

    /// <summary>
    /// USB device through WinUSB.
    /// </summary>
    public class WinUsbInterface : UsbInterface
    {
        protected IntPtr interfaceHandle = IntPtr.Zero;
        protected byte readPipe;

        public WinUsbInterface(string DevicePath) : base(DevicePath) { }

        /// <summary>
        /// Paths of the present devices with the ID "Vid_xxxx&amp;Pid_yyyy" (null: any) and interface class (Guid.Empty: any).
        /// </summary>
        public static string[] GetUsbDevicePaths(string VendorProductID, Guid InterfaceClassGuid)
        {
            return new string[0];
        }

        /// <summary>
        /// Opens the device with the given read and write pipes.
        /// </summary>
        public void Open(int ReadPipe, int WritePipe)
        {
            readPipe = (byte)ReadPipe;
            Open();
        }
    }

    /// <summary>
    /// USB HID device.
    /// </summary>
    public class HidInterface : UsbInterface
    {
        public HidInterface(string DevicePath) : base(DevicePath) { }

        public static string[] GetUsbDevicePaths(string VendorProductID)
        {
            return new string[0];
        }
    }

    /// <summary>
    /// FTDI device through the D2XX driver, opened by its serial number.
    /// </summary>
    public class FtdiInterface : DeviceStandInInterface
    {
        /// <summary>
        /// Entry of the FTDI device list.
        /// </summary>
        public class FT_DEVICE_LIST_INFO_NODE
        {
            /// <summary>Vendor ID in the high word, product ID in the low word.</summary>
            public uint ID;
            public string SerialNumber;
            public string Description;
        }

        public FtdiInterface(string SerialNo) : base(SerialNo) { }

        public static FT_DEVICE_LIST_INFO_NODE[] GetDevices()
        {
            return new FT_DEVICE_LIST_INFO_NODE[0];
        }

        public int BaudRate { get; set; } = 9600;

        public int BytesToRead
        {
            get { throw new InvalidOperationException("Device connection is closed."); }
        }

        /// <summary>
        /// Reads one byte, -1 on timeout.
        /// </summary>
        public int ReadByte()
        {
            byte[] b = new byte[1];
            return Read(b, 1) == 1 ? b[0] : -1;
        }
    }

    /// <summary>
    /// FTDI device through WinUSB, opened by its device path.
    /// </summary>
    public class FtdiWinUsbInterface : DeviceStandInInterface
    {
        public FtdiWinUsbInterface(string DevicePath) : base(DevicePath) { }

        public int BaudRate { get; set; } = 9600;

        public bool SoftwareFlowControl { get; set; }

        /// <summary>
        /// Discards buffered data without waiting for the device.
        /// </summary>
        public void PurgeQuickly()
        {
            Purge();
        }
    }

    /// <summary>
    /// Serial (COM) port.
    /// </summary>
    public class SerialPortInterface : CommunicationInterface
    {
        private SerialPort port = new SerialPort();

        public SerialPortInterface(string PortName)
        {
            port.PortName = PortName;
            port.BaudRate = 57600;
        }

        public int BaudRate
        {
            get { return port.BaudRate; }
            set { port.BaudRate = value; }
        }

        public override bool IsOpen
        {
            get { return port.IsOpen; }
        }

        public override void Open()
        {
            port.ReadTimeout = timeout;
            port.WriteTimeout = timeout;
            port.Open();
        }

        public override void Close()
        {
            if (port.IsOpen)
                port.Close();
        }

        public override int Read(byte[] buffer, int maxLength)
        {
            port.ReadTimeout = timeout;
            try
            {
                return port.Read(buffer, 0, maxLength);
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }

        public override void Write(byte[] buffer, int length)
        {
            port.Write(buffer, 0, length);
        }

        public override string ReadLine()
        {
            port.ReadTimeout = timeout;
            port.NewLine = "\n";
            return port.ReadLine().TrimEnd('\r');
        }

        public override void Purge()
        {
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
        }
    }
}
