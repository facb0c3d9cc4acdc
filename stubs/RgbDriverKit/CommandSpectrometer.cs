// Stands in for the missing driver library RgbDriverKit: the USB spectrometers of the library
// (Qstick, RgbSpectrometer, OceanUsbSpectrometer). Their commands go through the USB stand-ins,
// so with no such device here a search finds none and Open throws DeviceNotFoundException.
using System;
using System.Globalization;

namespace RgbDriverKit
{
    /// <summary>
    /// Calibrated spectrometer driven by text commands ("NAME value", reply a number) over a connection.
    /// </summary>
    public abstract class CommandSpectrometer : CalibratedSpectrometer
    {
        protected CommunicationInterface connection;
        protected string devicePath;
        private float exposureTime = 0.1f;
        private string softwareVersion = "";
        private string hardwareVersion = "";

        protected CommandSpectrometer(string DevicePath, CommunicationInterface Connection)
        {
            devicePath = DevicePath;
            connection = Connection;
            if (Connection is UsbInterface)
            {
                modelName = (Connection as UsbInterface).Product;
                manufacturer = (Connection as UsbInterface).Manufacturer;
                serialNo = (Connection as UsbInterface).SerialNumber;
            }
        }

        /// <summary>
        /// Windows device path of the connection.
        /// </summary>
        public string DevicePath
        {
            get { return devicePath; }
        }

        /// <summary>
        /// Sends a command with a value and returns the number the device answers.
        /// </summary>
        public int WriteInteger(string Command, int Value)
        {
            lock (connection)
            {
                if (!isOpen)
                    throw new InvalidOperationException("Device connection is closed.");
                connection.WriteLine(Command + " " + Value.ToString(CultureInfo.InvariantCulture));
                string reply = connection.ReadLine();
                int result;
                if (!int.TryParse(reply, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                    throw new DeviceCommunicationException("Invalid reply to " + Command + ": " + reply);
                return result;
            }
        }

        public int ReadInteger(string Command)
        {
            return WriteInteger(Command, 0);
        }

        /// <summary>
        /// Opens the connection and reads the device parameters and the user calibration.
        /// </summary>
        public override void Open()
        {
            Close();
            connection.Open();
            isOpen = true;
            try
            {
                ReadParameters();
                LoadUserCalibration();
                ProcessingSteps = defaultProcessingSteps;
            }
            catch
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Opens the device even if its parameters can't be read (for firmware updates).
        /// </summary>
        public void OpenForDebug()
        {
            try
            {
                Open();
            }
            catch
            {
                connection.Open();
                isOpen = true;
            }
        }

        protected virtual void ReadParameters()
        {
            softwareVersion = VersionString(ReadInteger("VER"));
            hardwareVersion = VersionString(ReadInteger("HWV"));
            numDataValues = ReadInteger("NDV");
            numRealPixels = ReadInteger("NRP");
            firstRealPixel = ReadInteger("FRP");
            numDarkPixels = ReadInteger("NDP");
            firstDarkPixel = ReadInteger("FDP");
            minExposureTime = ReadInteger("MIN") * 1e-6f;
            maxExposureTime = ReadInteger("MAX") * 1e-6f;
            maxAveraging = ReadInteger("MAV");
            exposureTime = ReadInteger("EXP") * 1e-6f;
            averaging = ReadInteger("AVG");
            availableProcessingSteps = SpectrometerProcessing.All;
            defaultProcessingSteps = SpectrometerProcessing.AdjustOffset | SpectrometerProcessing.CorrectNonlinearity |
                SpectrometerProcessing.RemovePermanentBadPixels | SpectrometerProcessing.SubtractDark | SpectrometerProcessing.NormalizeExposureTime;
        }

        private static string VersionString(int code)
        {
            return ((code >> 16) & 0xff) + "." + ((code >> 8) & 0xff) + "." + (code & 0xff);
        }

        public override void Close()
        {
            if (isOpen)
                connection.Close();
            isOpen = false;
        }

        public override string SoftwareVersion
        {
            get { return softwareVersion; }
        }

        public override string HardwareVersion
        {
            get { return hardwareVersion; }
        }

        public override float ExposureTime
        {
            get { return exposureTime; }
            set
            {
                if (Status != SpectrometerStatus.Idle)
                    throw new InvalidOperationException("Spectrometer is not idle");
                if (value < minExposureTime || value > maxExposureTime)
                    throw new ArgumentOutOfRangeException("ExposureTime", "Exposure time out of range.");
                WriteInteger("EXP", (int)Math.Round(value * 1e6));
                exposureTime = value;
                OnExposureTimeChanged();
            }
        }

        public override int Averaging
        {
            get { return base.Averaging; }
            set
            {
                if (value >= 1 && value <= maxAveraging)
                    WriteInteger("AVG", value);
                base.Averaging = value;
            }
        }

        public override void StartExposure()
        {
            WriteInteger("STR", UseExternalTrigger ? 1 : 0);
        }

        public override void CancelExposure()
        {
            if (isOpen)
                WriteInteger("CAN", 0);
        }

        /// <summary>
        /// Device status; Closed while the connection is closed.
        /// </summary>
        public override SpectrometerStatus Status
        {
            get { return isOpen ? (SpectrometerStatus)ReadInteger("STA") : SpectrometerStatus.Closed; }
        }

        public override int AvailableSpectra
        {
            get { return ReadInteger("NSP"); }
        }

        /// <summary>
        /// Reads the next spectrum (sum of the averaged exposures) and processes it.
        /// </summary>
        public override SpectrumData GetSpectrumData()
        {
            if (AvailableSpectra == 0)
                throw new InvalidOperationException("No data to read.");
            SpectrumData d = new SpectrumData();
            d.ExposureTime = exposureTime;
            d.Averaging = averaging;
            d.TimeStamp = DateTime.Now - TimeSpan.FromSeconds(exposureTime * averaging);
            d.SaturationValue = ReadInteger("SAT");
            d.Spectrum = new float[numDataValues];
            float max = 0;
            for (int i = 0; i < numDataValues; i++)
            {
                d.Spectrum[i] = WriteInteger("PIX", i);
                max = Math.Max(max, d.Spectrum[i] / averaging);
            }
            d.LoadLevel = max / d.SaturationValue;
            currentSpectrum = d;
            return base.GetSpectrumData();
        }
    }
}
