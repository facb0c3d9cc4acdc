// Stands in for the missing driver library RgbDriverKit: Qstick and RgbSpectrometer spectrometers,
// through the USB stand-ins (no device is found here).
using System;
using System.Collections.Generic;

namespace RgbDriverKit
{
    /// <summary>
    /// Qstick spectrometer (WinUSB).
    /// </summary>
    public class Qstick : CommandSpectrometer
    {
        private static readonly Guid interfaceClassGuid = new Guid("{95A48889-5E9F-4CB7-8BC6-0850288180F1}");
        private const int CalibrUserStartPage = 64;
        private const int CalibrPageSize = 4096;
        private const int SettingsPasscode = 0x67CF;

        protected WinUsbInterface usb;
        protected int model;
        /// <summary>Model IDs Open accepts; null: any.</summary>
        protected int[] supportedDeviceIDs;
        protected float previousOffset;
        private bool doNotProcessInDevice;

        public static Qstick[] SearchDevices()
        {
            List<Qstick> result = new List<Qstick>();
            foreach (string path in WinUsbInterface.GetUsbDevicePaths(null, interfaceClassGuid))
            {
                Qstick q = new Qstick(path);
                if (q.ModelName != "")
                    result.Add(q);
            }
            return result.ToArray();
        }

        public Qstick(string DevicePath)
            : this(new WinUsbInterface(DevicePath), DevicePath)
        {
        }

        private Qstick(WinUsbInterface Usb, string DevicePath)
            : base(DevicePath, Usb)
        {
            usb = Usb;
            maxAveraging = 1000;
        }

        protected override void ReadParameters()
        {
            model = ReadInteger("MID");
            if (supportedDeviceIDs != null && Array.IndexOf(supportedDeviceIDs, model) < 0)
                throw new DeviceNotFoundException("Device model " + model + " not supported.");
            base.ReadParameters();
        }

        public override string ModelID
        {
            get { return "ID" + model.ToString("0000"); }
        }

        /// <summary>
        /// Restarts the device in its bootloader; the connection closes.
        /// </summary>
        public void StartBootloader(int password)
        {
            WriteInteger("BOO", password);
            Close();
        }

        /// <summary>
        /// Reads the block of device settings.
        /// </summary>
        public int[] ReadSettings(int Passcode)
        {
            CheckPasscode(Passcode);
            int[] settings = new int[ReadInteger("NSE")];
            for (int i = 0; i < settings.Length; i++)
                settings[i] = WriteInteger("GSE", i);
            return settings;
        }

        /// <summary>
        /// Writes the block of device settings.
        /// </summary>
        public void WriteSettings(int Passcode, int[] Settings)
        {
            CheckPasscode(Passcode);
            for (int i = 0; i < Settings.Length; i++)
            {
                WriteInteger("SSI", i);
                WriteInteger("SSE", Settings[i]);
            }
        }

        private static void CheckPasscode(int Passcode)
        {
            if (Passcode != SettingsPasscode)
                throw new ArgumentException("Wrong passcode.");
        }

        /// <summary>
        /// If true, spectra are processed on the PC instead of in the device.
        /// </summary>
        public bool DoNotProcessInDevice
        {
            get { return doNotProcessInDevice; }
            set { doNotProcessInDevice = value; }
        }

        public virtual bool CanReadSampleTemperature
        {
            get { return false; }
        }

        /// <summary>
        /// Temperature of the sample in °C, if a sensor is mounted.
        /// </summary>
        public virtual float SampleTemperature
        {
            get
            {
                if (!CanReadSampleTemperature)
                    throw new NotSupportedException("This device does not have a sample temperature sensor.");
                return ReadInteger("STE") * 0.01f;
            }
        }

        public override void SaveUserCalibration()
        {
            SaveCalibration(CalibrUserStartPage);
        }

        /// <summary>
        /// Writes the serialized calibration into the device memory from StartPage on.
        /// </summary>
        protected virtual void SaveCalibration(int StartPage)
        {
            if (Status != SpectrometerStatus.Idle)
                throw new InvalidOperationException("Spectrometer is not idle");
            WriteCalibrPages(SerializeCalibrationData(515), StartPage);
        }

        /// <summary>
        /// Writes data into calibration pages: the length first, then the bytes.
        /// </summary>
        protected void WriteCalibrPages(byte[] data, int StartPage)
        {
            if (data.Length + 4 > CalibrPageSize * 63)
                throw new DeviceMemoryFullException("Calibration data too large.");
            WriteInteger("CPG", StartPage);
            WriteInteger("CLN", data.Length);
            foreach (byte b in data)
                WriteInteger("CWB", b);
        }

        public override void LoadUserCalibration()
        {
            if (!isOpen)
            {
                base.LoadUserCalibration();
                return;
            }
            WriteInteger("CPG", CalibrUserStartPage);
            byte[] data = new byte[Math.Max(0, ReadInteger("CLN"))];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)WriteInteger("CRB", i);
            DeserializeCalibrationData(data, true, true, true, true, true);
            if (CanUseSensitivityCalibration)
                CalculateSensitivitySmoothing();
        }
    }

    /// <summary>
    /// RGB spectrometer (FTDI over WinUSB, text commands).
    /// </summary>
    public class RgbSpectrometer : CommandSpectrometer
    {
        public static RgbSpectrometer[] SearchDevices()
        {
            List<RgbSpectrometer> result = new List<RgbSpectrometer>();
            foreach (string path in WinUsbInterface.GetUsbDevicePaths("Vid_0403", Guid.Empty))
                result.Add(new RgbSpectrometer(path));
            return result.ToArray();
        }

        public RgbSpectrometer(string DevicePath)
            : base(DevicePath, new FtdiWinUsbInterface(DevicePath))
        {
            modelName = "RGB spectrometer";
            manufacturer = "RGB Photonics";
            maxAveraging = 1000;
        }

        /// <summary>
        /// Restarts the device after settings have been written.
        /// </summary>
        public void Reset()
        {
            WriteInteger("RST", 0);
        }

        /// <summary>
        /// Starts the LPC ISP bootloader; the connection closes.
        /// </summary>
        public void StartIspBootloader(int password)
        {
            WriteInteger("ISP", password);
            Close();
        }
    }

    /// <summary>
    /// Ocean Optics USB spectrometer (WinUSB).
    /// </summary>
    public class OceanUsbSpectrometer : CommandSpectrometer
    {
        public static OceanUsbSpectrometer[] SearchDevices()
        {
            List<OceanUsbSpectrometer> result = new List<OceanUsbSpectrometer>();
            foreach (string path in WinUsbInterface.GetUsbDevicePaths("Vid_2457", Guid.Empty))
                result.Add(new OceanUsbSpectrometer(path));
            return result.ToArray();
        }

        public OceanUsbSpectrometer(string DevicePath)
            : base(DevicePath, new WinUsbInterface(DevicePath))
        {
            maxAveraging = 1000;
        }
    }
}
