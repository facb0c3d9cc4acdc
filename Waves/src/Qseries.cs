using System;
using System.Collections.Generic;
using System.Text;
using RgbDriverKit;
using System.Globalization;
using System.Drawing;

namespace Waves
{
    /// <summary>
    /// Driver for RGB Photonics Qseries spectrometers
    /// </summary>
    public class Qseries : CalibratedSpectrometer, ITemperatureControlled
    {
        private static string[] VendorProductIDs = new string[] { "Vid_276E&Pid_FE01" };
        private static Guid InterfaceClassGuid = new Guid("{95A48889-5E9F-4CB7-8BC6-0850288180F1}");

        private const int MinFirmwareVersionRequired = unchecked((int)0x02000000);

        private enum CommandCodes
        {
            GetModelID = 1,
            GetSerialNo = 3,
            GetDeviceAddress = 5,
            GetManufacturer = 7,
            GetModelName = 9,
            Reset = 0x10,
            SetExposureTime = 0x12,
            GetExposureTime = 0x13,
            StartExposure = 0x14,
            CancelExposure = 0x16,
            GetStatus = 0x19,
            Get16BitSpectrum = 0x1b,
            Get32BitSpectrum = 0x1d,
            GetMinExposureTime = 0x21,
            GetMaxExposureTime = 0x23,
            GetDataCount = 0x25,
            GetMaxDataValue = 0x27,
            Bye = 0x30,
            GetTemperature = 0x33,
            SetAveraging = 0x34,
            GetAveraging = 0x35,
            GetMaxAveraging = 0x37,
            GetRawData = 0x3b,
            SetPortConfig = 0x40,
            GetPortConfig = 0x41,
            ReadPort = 0x43,
            SetTriggerConfig = 0x44,
            GetTriggerConfig = 0x45,
            SetTriggerEnabled = 0x46,
            GetTriggerEnabled = 0x47,
            GetNumPorts = 0x49,
            SetProcessingSteps = 0x4a,
            GetProcessingSteps = 0x4b,
            GetHardwareVersion = 0x51,
            GetSoftwareVersion = 0x53,
            GetPixelCount = 0x55,
            GetFirstPixel = 0x57,
            GetFirstDarkPixel = 0x59,
            GetNumDarkPixels = 0x5b,
            GetMirrorSpectrum = 0x5d,
            GetSensorType = 0x5f,
            SetDeviceSettings = 0x70,
            GetDeviceSettings = 0x71,
            GetNumDeviceSettings = 0x73,
            SetCalibrationData = 0x80,
            GetCalibrationData = 0x81,
            GetCalibrationDataNumPages = 0x83,
            GetCalibrationDataPageSize = 0x85,
            GetSampleTemperature = 0x90,
            SetLed = 0xf0,
            StartFirmwareUpdate = 0xf2,
            SystemReset = 0xf4,
            EraseDrive = 0xf6,
            GetDebugWatch = 0xf7,
            SetLeds = 0xf8,
            SetBaudRate = 0xff00,
            GetTargetTemperature = 0xff01,
            GetFloatSpectrum = 0xff02
        }

        /// <summary>
        /// Returns all Qseries devices
        /// </summary>
        /// <returns>An array of all available devices</returns>
        public static Qseries[] SearchDevices()
        {
            return SearchDevices(true);
        }

        /// <summary>
        /// Returns all Qseries devices
        /// </summary>
        /// <param name="ActiveScan">If false, then the driver tries to open all
        /// possible serial ports</param>
        /// <returns>An array of all available devices</returns>
        public static Qseries[] SearchDevices(bool ActiveScan)
        {
            List<Qseries> Result = new List<Qseries>();
            foreach (string vendorProductID in VendorProductIDs)
            {
                string[] DeviceList = WinUsbInterface.GetUsbDevicePaths(vendorProductID, InterfaceClassGuid);
                foreach (string s in DeviceList)
                {
                    Qseries Device = new Qseries(s);
                    // USB entries with an empty product string are dropped.
                    if (Device.ModelName != "")
                        Result.Add(Device);
                }
            }
            // The serial probe runs only when ActiveScan is false.
            if (!ActiveScan)
            {
                string[] SerialPorts = System.IO.Ports.SerialPort.GetPortNames();
                foreach (string s in SerialPorts)
                {
                    // Any COM port that can be opened and closed is added without checking that a
                    // spectrometer answers on it. Busy or missing ports throw and are skipped.
                    if (s.StartsWith("COM"))
                    {
                        try
                        {
                            System.IO.Ports.SerialPort test = new System.IO.Ports.SerialPort();
                            test.PortName = s;
                            test.Open();
                            test.Close();
                            Qseries Device = new Qseries(s);
                            Result.Add(Device);
                        }
                        catch { }
                    }
                }
            }
            return Result.ToArray();
        }

        private string devicePath;
        /// <summary>
        /// Device path, that was passed to the constructor
        /// </summary>
        public string DevicePath
        {
            get { return devicePath; }
        }

        /// <summary>
        /// Tests whether the device and an instance refer to the same
        /// hardware device
        /// </summary>
        /// <param name="OtherDevice">The device to compare with</param>
        /// <returns></returns>
        public override bool IsSameDeviceAs(Device OtherDevice)
        {
            if (OtherDevice == null)
                throw new NullReferenceException();
            if (!(OtherDevice is Qseries))
                return false;
            // Two instances match only if their device paths are equal.
            return (OtherDevice as Qseries).DevicePath == devicePath;
        }

        /// <summary>
        /// Constructor for a Qseries device
        /// </summary>
        /// <param name="DevicePath">The device path</param>
        public Qseries(string DevicePath)
        {
            devicePath = DevicePath;
            // The "COM" prefix alone decides between the serial and the WinUSB interface.
            if (DevicePath.StartsWith("COM"))
            {
                portName = DevicePath;
                usb = new SerialPortInterface(portName);
                (usb as SerialPortInterface).BaudRate = 57600;
                usb.Timeout = 1000;
                modelName = "Qseries spectrometer";
                manufacturer = "RGB Photonics";
                model = 0xce;
            }
            else
            {
                usb = new WinUsbInterface(DevicePath);
                modelName = (usb as WinUsbInterface).Product;
                manufacturer = (usb as WinUsbInterface).Manufacturer;
                serialNo = (usb as WinUsbInterface).SerialNumber;
            }
            // This is a placeholder until Open reads the device maximum.
            maxAveraging = 65535;
            numIOPins = 0;
        }

        protected CommunicationInterface usb;
        protected int model = 0;
        private int versioncode;
        private string softwareVersion;
        private bool doNotProcessInDevice = false;
        private float exposureTime;
        private float targetTemperature = 0.0f;
        
        /// <summary>
        /// Opens the device connection and initializes the device
        /// </summary>
        public override void Open()
        {
            Close();
            lock (usb)
            {
                usb.Open();
                // isOpen must be true before the first command, because SendReceiveData refuses to
                // run while the connection is closed.
                isOpen = true;
            }
            try
            {
                int response = 0;
                try
                {
                    response = ReadInteger(CommandCodes.GetModelID);
                    model = response;
                }
                catch (Exception ex)
                {
                    // A failure on the first command is reported as DeviceNotFoundException,
                    // because it means nothing usable answered on this path.
                    throw new DeviceNotFoundException("Device does not respond (" + ex.Message + ").");
                }
                versioncode = ReadInteger(CommandCodes.GetSoftwareVersion);
                softwareVersion = (((versioncode >> 24) & 0xff).ToString() + '.' +
                                ((versioncode >> 16) & 0xff).ToString() + '.' +
                                ((versioncode >> 8) & 0xff).ToString() + '.' +
                                (versioncode & 0xff).ToString());
                if (versioncode < MinFirmwareVersionRequired)
                    throw new FirmwareTooOldException("The device firmware version " + softwareVersion + " is too old for this driver.");

                if (usb is SerialPortInterface)
                {
                    // The device is told the new rate while both sides still use 57600. Only then
                    // does the host switch, and the 50 ms pause gives the device time to follow.
                    WriteInteger(CommandCodes.SetBaudRate, 230400);
                    (usb as SerialPortInterface).BaudRate = 230400;
                    System.Threading.Thread.Sleep(50);
                    // Over serial, the constructor filled in placeholder identity values. They are
                    // replaced here with what the device reports.
                    model = ReadInteger(CommandCodes.GetModelID);
                    modelName = ReadString(CommandCodes.GetModelName);
                    serialNo = ReadString(CommandCodes.GetSerialNo);
                    manufacturer = ReadString(CommandCodes.GetManufacturer);
                }
                numRealPixels = ReadInteger(CommandCodes.GetPixelCount);
                numDataValues = ReadInteger(CommandCodes.GetDataCount);
                firstDarkPixel = ReadInteger(CommandCodes.GetFirstDarkPixel);
                numDarkPixels = ReadInteger(CommandCodes.GetNumDarkPixels);
                firstRealPixel = ReadInteger(CommandCodes.GetFirstPixel);
                mirrorSpectrum = (ReadInteger(CommandCodes.GetMirrorSpectrum) != 0);
                availableProcessingSteps = (SpectrometerProcessing)0x9DB;
                defaultProcessingSteps = (SpectrometerProcessing)0x14B;
                int currentProcessingSteps = ReadInteger(CommandCodes.GetProcessingSteps);
                // Only the bits in 0x190 are taken from the device, and 0x4B is always forced on.
                // Assigning the field before the property means the setter sees no change, sends
                // nothing, and only recomputes pixelCount.
                processingSteps = (SpectrometerProcessing)(0x4B | (currentProcessingSteps & 0x190));
                ProcessingSteps = processingSteps; // also resets pixelCount
                minExposureTime = ReadInteger(CommandCodes.GetMinExposureTime) * 1e-6f;
                maxExposureTime = ReadInteger(CommandCodes.GetMaxExposureTime) * 1e-6f;
                maxAveraging = ReadInteger(CommandCodes.GetMaxAveraging);
                exposureTime = ReadInteger(CommandCodes.GetExposureTime) * 1e-6f;
                averaging = ReadInteger(CommandCodes.GetAveraging);
                if (CanSetTargetTemperature)
                    targetTemperature = ReadInteger(CommandCodes.GetTargetTemperature);
                
                // In case the driver was used with other software before:
                WriteCommand(CommandCodes.Reset);
                // Read in the nonlinearity and wavelength calibration
                LoadUserCalibration();
                // If processingSteps still equals the stored value, this sends nothing and only
                // refreshes pixelCount.
                ProcessingSteps = processingSteps;

                // Check whether there is factory calibration in memory
                canRestoreFactoryCalibration = (ReadCalibrPages(CalibrFactoryStartPage) != null);

                // Compute the sensitivity smoothing, and send it to the device
                if (CanUseSensitivityCalibration) CalculateSensitivitySmoothing();
            }
            catch
            {
                // Any failure after the port opened closes it again, so a half-initialised device
                // never stays open.
                Close();
                throw;
            }
        }

        /// <summary>
        /// Resets the device and clears all buffers
        /// </summary>
        public void Reset()
        {
            lock (usb)
            {
                usb.Purge(); // Not really necessary, but better not to read any unnecessary bytes here!
            }
            // The device is asked to cancel an exposure before the reset command is sent.
            CancelExposure();
            WriteCommand(CommandCodes.Reset);
        }
        
        /// <summary>
        /// Closes the device connection
        /// </summary>
        public override void Close()
        {
            if (isOpen)
            {
                lock (usb)
                {
                    try
                    {
                        WriteCommand(CommandCodes.Bye);
                        if (usb is SerialPortInterface)
                        {
                            // Over serial, the rate goes back to 57600 because the constructor and
                            // the next Open start at that rate. Errors are ignored so that the
                            // port is always closed.
                            WriteInteger(CommandCodes.SetBaudRate, 57600);
                            (usb as SerialPortInterface).BaudRate = 57600;
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    catch { }
                    usb.Close();
                    isOpen = false;
                }
            }
        }

        /// <summary>
        /// Checks whether the represented device has been removed.
        /// </summary>
        /// <returns>True, if the device was removed</returns>
        public override bool CheckDeviceRemoved()
        {
            if (!isOpen)
                return false;
            // A serial device counts as removed once its port is no longer open. A USB device
            // counts as removed once its path is no longer enumerated. In both cases the port is
            // closed without sending Bye.
            if (usb is SerialPortInterface)
            {
                if (usb.IsOpen)
                    return false;
            }
            else
            {
                foreach (string vendorProductID in VendorProductIDs)
                {
                    string[] usbDevicePaths = WinUsbInterface.
                        GetUsbDevicePaths(vendorProductID, InterfaceClassGuid);
                    foreach (string s in usbDevicePaths)
                        if (s == devicePath)
                            return false;
                }
            }
            usb.Close();
            isOpen = false;
            return true;
        }
        
        /// <summary>
        /// Reset the device
        /// </summary>
        public void OpenForDebug()
        {
            try
            {
                Open();
            }
            catch
            {
                // If Open fails, the raw connection is opened and marked open without reading any
                // device parameters, so only Reset is attempted. Errors from Reset are ignored,
                // and the instance stays open.
                lock (usb)
                {
                    usb.Open();
                    isOpen = true;
                    try { Reset(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Restart the device in bootloader mode
        /// </summary>
        /// <param name="password">Password required for entering the bootloader, see firmware manual</param>
        public void StartBootloader(int password)
        {
            if (!isOpen)
                throw new InvalidOperationException("Device connection is closed.");
            WriteInteger(CommandCodes.StartFirmwareUpdate, password);
            lock (usb)
            {
                // The device restarts after this command, so the connection is marked closed
                // without sending Bye.
                usb.Close();
                isOpen = false;
            }
        }

        /// <summary>
        /// Sends a reset command
        /// </summary>
        public void DeviceReset()
        {
            WriteCommand(CommandCodes.SystemReset);
        }

        /// <summary>
        /// Reads the content of a special debug register
        /// </summary>
        public int DebugWatch
        {
            // only for debugging
            get
            {
                // A return value of -1 covers any failure, so it cannot be told apart from a
                // register that actually holds -1.
                try { return ReadInteger(CommandCodes.GetDebugWatch); }
                catch { return -1; }
            }
        }

        /// <summary>
        /// Writes random data to the calibration memory, and reads it back
        /// to verify that the device supports calibration memory
        /// </summary>
        /// <param name="QuickTest">If true, the test runs faster, but does not
        /// write all pages</param>
        public void TestCalibrationMemory(bool QuickTest)
        {
            // Both passes use seed 0, so the read pass can rebuild the exact byte sequence that
            // was written without storing it. The test overwrites the factory pages (from 0) and
            // the user pages (from 64). Any stored calibration is lost.
            Random rnd = new Random(0);
            byte[] TestData = new byte[CalibrPageSize];
            int PageIncrement = 1;
            // A quick test touches pages 0, 62 and 124 only. A full test touches all pages 0..125.
            if (QuickTest)
                PageIncrement = 62;
            for (int page = 0; page < 2 * CalibrMaxPages; page += PageIncrement)
            {
                rnd.NextBytes(TestData);
                try { WriteData(CommandCodes.SetCalibrationData, page, TestData); }
                catch (Exception ex) { throw new Exception(ex.Message + " while reading page " + page); }
            }
            // The generator must be re-seeded, and pages must be visited in the same order, or the
            // expected data will not match what was written.
            rnd = new Random(0);
            for (int page = 0; page < 2 * CalibrMaxPages; page += PageIncrement)
            {
                rnd.NextBytes(TestData);
                System.Threading.Thread.Sleep(20);
                byte[] ReadBack;
                try { ReadBack = ReadData(CommandCodes.GetCalibrationData, page); }
                catch (Exception ex) { throw new Exception(ex.Message + " while reading page " + page); }
                
                System.Threading.Thread.Sleep(20);

                if (ReadBack.Length < TestData.Length)
                    throw new Exception("Size of returned calibration page is " + ReadBack.Length + ", but should be " + TestData.Length);
                for (int i = 0; i < TestData.Length; i++)
                    if (ReadBack[i] != TestData[i])
                        throw new Exception("Wrong data in calibration page " + page + " at pos. " + i + ": " + ReadBack[i] + " instead of " + TestData[i]);
            }
        }

        /// <summary>
        /// The hardware version of the spectrometer
        /// </summary>
        public override string HardwareVersion
        {
            get { return ReadString(CommandCodes.GetHardwareVersion); }
        }

        /// <summary>
        /// The software version of the spectrometer firmware
        /// </summary>
        public override string SoftwareVersion
        {
            get { return softwareVersion; }
        }

        /// <summary>
        /// The numerical model ID of the spectrometer
        /// </summary>
        public override string ModelID
        {
            // The model number is zero-padded to four digits, so model 42 becomes "ID0042".
            get { return "ID" + model.ToString("0000", CultureInfo.InvariantCulture); }
        }
        
        /// <summary>
        /// The data processing steps that are performed in the spectrometer.
        /// This setting affects the size of a spectrum that is returned by GetSpectrumData() and may affect
        /// whether an exposure is started while another is in progress.
        /// </summary>
        public override SpectrometerProcessing ProcessingSteps
        {
            get
            {
                return processingSteps;
            }
            set
            {
                // A command is sent only when the value changes. pixelCount is recomputed on every
                // set.
                if (value != processingSteps)
                {
                    if (doNotProcessInDevice)
                        WriteInteger(CommandCodes.SetProcessingSteps, 0);
                    else
                        WriteInteger(CommandCodes.SetProcessingSteps, (int)value);
                    processingSteps = value;
                }
                // With bad pixels removed, a spectrum has numRealPixels values. Otherwise it has
                // numDataValues values, so this must match what GetSpectrumData receives.
                if ((processingSteps & SpectrometerProcessing.RemoveBadPixels) != 0)
                    pixelCount = numRealPixels;
                else
                    pixelCount = numDataValues;
            }
        }

        /// <summary>
        /// Do not process spectrum in the device, but in software.
        /// Don't use this option if you are not sure.
        /// </summary>
        public bool DoNotProcessInDevice
        {
            get { return doNotProcessInDevice; }
            set
            {
                doNotProcessInDevice = value;
                SpectrometerProcessing p = processingSteps;
                // Clearing the field forces the setter to resend the steps (0 in software mode).
                // If the current steps are already None, nothing is sent.
                processingSteps = SpectrometerProcessing.None;
                ProcessingSteps = p;
            }
        }

        /// <summary>
        /// The current exposure time in seconds
        /// </summary>
        public override float ExposureTime
        {
            get
            {
                return exposureTime;
            }
            set
            {
                if (Status != SpectrometerStatus.Idle)
                    throw new InvalidOperationException("Spectrometer is not idle");
                if (value > maxExposureTime)
                    throw new ArgumentOutOfRangeException("New exposure time is too large");
                if (value < minExposureTime)
                    throw new ArgumentOutOfRangeException("New exposure time is too small");
                exposureTime = value;
                // Seconds are sent as whole microseconds, so 0.0125 s is sent as 12500. Any change
                // requires the Idle state, and the value must stay within the range read in Open.
                WriteInteger(CommandCodes.SetExposureTime, (int)Math.Round(exposureTime * 1e6));
                OnExposureTimeChanged();
            }
        }

        /// <summary>
        /// The number of spectra that are averaged for each exposure
        /// </summary>
        public override int Averaging
        {
            get { return averaging; }
            set
            {
                // Valid range is 1..maxAveraging.
                if (value > maxAveraging)
                    throw new ArgumentOutOfRangeException("Averaging is too large");
                if (value < 1)
                    throw new ArgumentOutOfRangeException("Averaging must be positive");
                averaging = value;
                WriteInteger(CommandCodes.SetAveraging, averaging);
                OnAveragingChanged();
            }
        }

        /// <summary>
        /// Start a new exposure
        /// </summary>
        public override void StartExposure()
        {
            WriteInteger(CommandCodes.StartExposure, 1);
        }

        /// <summary>
        /// Start a sequence of several exposures
        /// </summary>
        /// <param name="NumExposures">The number of exposures</param>
        public virtual void StartExposure(int NumExposures)
        {
            WriteInteger(CommandCodes.StartExposure, NumExposures);
        }
        
        /// <summary>
        /// Stops an ongoing exposure
        /// </summary>
        public override void CancelExposure()
        {
            if (!isOpen)
                return;
            WriteCommand(CommandCodes.CancelExposure);
        }

        /// <summary>
        /// The number of spectra of which data is available
        /// </summary>
        public override int AvailableSpectra
        {
            get
            {
                // Bits 8 and up of the status word give the spectrum count. For example, 0x0300
                // means 3 spectra with status 0.
                int result = ReadInteger(CommandCodes.GetStatus) >> 8;
                return result;
            }
        }
        
        /// <summary>
        /// The current spectrometer status
        /// </summary>
        public override SpectrometerStatus Status
        {
            get
            {
                // When closed, -4 is returned without contacting the device.
                if (isOpen)
                    return (SpectrometerStatus)(ReadInteger(CommandCodes.GetStatus) & 0xff);
                else
                    return SpectrometerStatus.Closed;
            }
        }

        /// <summary>
        /// This is the index of the checksum byte in each page.
        /// </summary>
        private int CalibrPageSizeMinusOne = 4095;
        private const int CalibrPageSize = 4096;
        private const int CalibrMaxPages = 63; // Not counting the first page, because it also holds the total size!
        private const int CalibrFactoryStartPage = 0;
        private const int CalibrUserStartPage = 64;
            
        /// <summary>
        /// Returns the data of the last available spectrum
        /// </summary>
        /// <returns></returns>
        public override SpectrumData GetSpectrumData()
        {
            // Reply layout, with offsets counted after the status byte: 0 exposure time in µs
            // (UInt32), 4 averaging, 12 load level, 16 temperature, 20 pixel count (Int16), 23
            // pixel format, 24 applied processing steps (Int16), 28 saturation value, and pixel
            // data from 32 at 4 bytes per pixel. For example, 1024 pixels need 32 + 4096 = 4128
            // bytes.
            byte[] response = ReadData(CommandCodes.GetFloatSpectrum);
            SpectrumData result = new SpectrumData();
            result.ExposureTime = BitConverter.ToUInt32(response, 0) * 1e-6f;
            result.Averaging = BitConverter.ToInt32(response, 4);
            // The timestamp is the host time when the reply is decoded, not a time reported by the
            // device.
            result.TimeStamp = DateTime.Now;
            result.LoadLevel = BitConverter.ToSingle(response, 12);
            result.Temperature = BitConverter.ToSingle(response, 16);
            int numpixels = BitConverter.ToInt16(response, 20);
            int pixelFormat = response[23];
            result.AppliedProcessingSteps = (SpectrometerProcessing)BitConverter.ToInt16(response, 24);
            result.SaturationValue = BitConverter.ToSingle(response, 28);
            float[] spec = new float[numpixels];
            int offset = 32;
            switch (pixelFormat)
            {
                case 0: // IEEE 754 32-bit float
                    for (int i = 0; i < numpixels; i++)
                    {
                        spec[i] = BitConverter.ToSingle(response, offset);
                        offset += 4;
                    }
                    break;
                case 2: // unsigned 32-bit int
                    for (int i = 0; i < numpixels; i++)
                    {
                        spec[i] = BitConverter.ToInt32(response, offset);
                        offset += 4;
                    }
                    break;
                default:
                    throw new InvalidOperationException("Pixel format " + pixelFormat + " not supported.");
            }
            result.Spectrum = spec;
            // additional processing steps
            if (doNotProcessInDevice)
            {
                // In this mode the device was told to do no processing (see ProcessingSteps), so
                // the steps run here instead, in this order.
                DoAdjustOffset(result);
                DoCorrectNonlinearity(result);
                DoCorrectDark(result);
                DoRemoveTemporaryBadPixels(result);
                DoIntensityCalculation(result);
            }
            loadLevel = result.LoadLevel;
            timeStamp = result.TimeStamp;
            return result;
        }

        /// <summary>
        /// If true, the spectrometer has a temperature sensor, and the
        /// Temperature property is supported
        /// </summary>
        public override bool CanReadTemperature
        {
            get { return true; }
        }

        /// <summary>
        /// The spectrometer temperature, if available
        /// </summary>
        public override float Temperature
        {
            get
            {
                float adcreads = 0f;
                lock (usb)
                {
                        adcreads = ReadInteger(CommandCodes.GetTemperature);
                }
                // This converts a 10-bit ADC count to a divider voltage on a 3.3 V scale, then to
                // a 10 kΩ thermistor resistance, then uses the Beta equation with B = 3380 and 25
                // °C as reference. For example, a count of 465 gives 1.5 V and 10 000 Ω, which is
                // 25 °C.
                float temp = (adcreads / (1024f - 1f)) * 3.3f;
                float resistance = (10000f) * temp / (3f - temp);   // in ohms
                return 1 / (1 / (273.15f + 25f) + (float)(Math.Log(resistance / 10000f)) / 3380) - 273.15f;
            }
        }

        /// <summary>
        /// Call this method every now and then from your main thread event handler
        /// </summary>
        /// <param name="wavelengths"></param>
        /// <param name="nonlinearity"></param>
        /// <param name="darkSpectra"></param>
        /// <param name="sensitivity"></param>
        /// <returns></returns>
        public override bool CheckTemperature(out bool wavelengths, out bool nonlinearity, out bool darkSpectra, out bool sensitivity)
        {
            float temp = Temperature;
            // A NaN calibration temperature counts as within range. Dark spectra allow 12 K of
            // drift, and the other calibrations allow 20 K.
            wavelengths = float.IsNaN(calibrationTemperatureWavelengths) ||
                Math.Abs(temp - calibrationTemperatureWavelengths) < 20f;
            nonlinearity = float.IsNaN(calibrationTemperatureNonlinearity) ||
                Math.Abs(temp - calibrationTemperatureNonlinearity) < 20f;
            darkSpectra = float.IsNaN(calibrationTemperatureDarkSpectra) ||
                Math.Abs(temp - calibrationTemperatureDarkSpectra) < 12f;
            sensitivity = float.IsNaN(calibrationTemperatureSensitivity) ||
                Math.Abs(temp - calibrationTemperatureSensitivity) < 20f;
            return wavelengths && nonlinearity && darkSpectra && sensitivity;
        }

        #region ITemperatureControlled Members

        /// <summary>
        /// The current temperature of the spectrometer
        /// </summary>
        public float ActualTemperature
        {
            get { return Temperature; }
        }

        /// <summary>
        /// Returns true if the spectrometer can control its temperature
        /// </summary>
        public bool CanSetTargetTemperature
        {
            get { return false; }
        }

        /// <summary>
        /// The target temperature for a Peltier cooler
        /// </summary>
        public float TargetTemperature
        {
            get { return targetTemperature; }
            set { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Signaled when the target temperature has changed
        /// </summary>
        public event EventHandler TargetTemperatureChanged;

        /// <summary>
        /// The minimal allowed target temperature for a Peltier cooler
        /// </summary>
        public float MinTemperature
        {
            get { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// The maximum allowed target temperature for a Peltier cooler
        /// </summary>
        public float MaxTemperature
        {
            get { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// The default target temperature for a Peltier cooler
        /// </summary>
        public float DefaultTemperature
        {
            get { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Tells whether the detector has reached the target temperature and is stable
        /// </summary>
        public bool TargetTemperatureReached
        {
            get { return true; }
        }

        /// <summary>
        /// Enables the temperature control
        /// </summary>
        public bool TemperatureControlEnabled
        {
            get { return false; }
            set { throw new InvalidOperationException(); }
        }

        #endregion

        /// <summary>
        /// True, if a sensor is mounted on the sample holder, and the
        /// SampleTemperature rproperty can be read
        /// </summary>
        public virtual bool CanReadSampleTemperature
        {
            get { return false; }
        }

        /// <summary>
        /// The temperature of the sample, if available
        /// </summary>
        public virtual float SampleTemperature
        {
            get
            {
                if (!CanReadSampleTemperature)
                    throw new NotSupportedException("This device does not have a sample temperature sensor.");
                float tempReading;
                lock (usb)
                {
                    tempReading = ReadInteger(CommandCodes.GetSampleTemperature);
                }
                // The reading is in 0.02 K steps. For example, 14908 gives 298.16 K, which is
                // 25.01 °C.
                return tempReading * 0.02f - 273.15f;
            }
        }

        /// <summary>
        /// Loads user wavelength and NLC calibration from memory
        /// </summary>
        public override void LoadUserCalibration()
        {
            LoadCalibration(true, true, true, true, true, CalibrUserStartPage);
        }

        /// <summary>
        /// Restores factory wavelength and NLC calibration from memory
        /// </summary>
        public override void RestoreFactoryCalibration(bool restoreWavelengths, bool restoreNonlinearity,
            bool restoreDarkSpectra, bool restoreSpectralSensitivity)
        {
            if (!canRestoreFactoryCalibration)
            throw new InvalidOperationException("No factory calibration available.");
            // Factory loads never restore user data.
            LoadCalibration(restoreWavelengths, restoreNonlinearity, restoreDarkSpectra, restoreSpectralSensitivity, false, 0);
        }

        private void LoadCalibration(bool wavelengths, bool nonlinearity, bool dark, bool sensitivity, bool userdata, int StartPage)
        {
            // The device must be idle, and checking that costs one status round trip.
            if (Status != SpectrometerStatus.Idle)
                throw new InvalidOperationException("Spectrometer is not idle");
            byte[] ReadBytes = ReadCalibrPages(StartPage);
            DeserializeCalibrationData(ReadBytes, wavelengths, nonlinearity, dark, sensitivity, userdata);
        }

        /// <summary>
        /// Reads pages from the device until all data has been read
        /// </summary>
        /// <param name="StartPage">This is 0 for factory data or 64 for user data</param>
        /// <returns></returns>
        private byte[] ReadCalibrPages(int StartPage)
        {
            // Calibration block layout. Every page is 4096 bytes, and its last byte (index 4095)
            // is a checksum. Page 0 starts with the total payload size as a little-endian Int32,
            // so it carries payload in bytes 4..4094. Later pages carry payload in bytes 0..4094.
            // A 5000-byte block therefore fills bytes 4..4094 of page 0 (4091 bytes) and bytes
            // 0..908 of page 1 (909 bytes).
            int PageByteOffset = CalibrPageSizeMinusOne; // Force reading the first page
            byte[] Result = null;
            int PageNumber = 0;
            int CalibrDataBlockSize = 1;
            byte[] Page = null;
            // The loop bound starts at 1 and is replaced by the stored size once page 0 has been
            // read, so the loop runs exactly as many times as the block has payload bytes.
            for (int i = 0; i < CalibrDataBlockSize; i++)
            {
                if (PageByteOffset == CalibrPageSizeMinusOne)
                {
                    Page = ReadData(CommandCodes.GetCalibrationData, StartPage + PageNumber);
                    // A page is accepted only if 1 plus its first 4095 bytes, taken modulo 256,
                    // equals byte 4095. A single bad page makes the whole read return null, and
                    // Open uses that null to decide whether a factory calibration exists.
                    uint TestSum = Page[CalibrPageSizeMinusOne];
                    uint CalcSum = 1;
                    for (int j = 0; j < CalibrPageSizeMinusOne; j++)
                        CalcSum += Page[j];
                    if ((CalcSum % 256u) != TestSum)
                        return null;
                    if (PageNumber == 0)
                    {
                        CalibrDataBlockSize = BitConverter.ToInt32(Page, 0); // Total size of all blocks
                        Result = new byte[CalibrDataBlockSize];
                        PageByteOffset = 4; // This is where the actual payload begins
                    }
                    else
                        PageByteOffset = 0;
                    PageNumber++;
                }
                Result[i] = Page[PageByteOffset];
                PageByteOffset++;
            }
            return Result;
        }

        /// <summary>
        /// Writes the current wavelength calibration, nonlinearity correction factors and
        /// dark spectra to the device memory.
        /// This may be useful in RGB's firmware and calibration updater, but is not required
        /// to change settings in regular use of the device and driver.
        /// </summary>
        public override void SaveUserCalibration()
        {
            SaveCalibration(CalibrUserStartPage);
        }

        /// <summary>
        /// Writes the current wavelength calibration, nonlinearity correction factors and
        /// dark spectra to the device memory.
        /// This may be useful in RGB's firmware and calibration updater, but is not required
        /// to change settings in regular use of the device and driver.
        /// </summary>
        public void SaveFactoryCalibration()
        {
            SaveCalibration(CalibrFactoryStartPage);
            // The flag is set without reading the pages back.
            canRestoreFactoryCalibration = true;
        }

        /// <param name="StartPage">This is 0 for factory data or 64 for user data</param>
        protected virtual void SaveCalibration(int StartPage)
        {
            if (Status != SpectrometerStatus.Idle)
                throw new InvalidOperationException("Spectrometer is not idle");
            // The whole block must stay within CalibrMaxPages pages, otherwise WriteCalibrPages
            // throws.
            byte[] bytedata = SerializeCalibrationData(513);
            WriteCalibrPages(bytedata, StartPage);
        }

        protected void WriteCalibrPages(byte[] bytedata, int StartPage)
        {
            // Mirror of ReadCalibrPages. The size goes into bytes 0..3 of page 0, payload fills
            // every page up to index 4094, and WriteCalibrPage then writes the checksum into index
            // 4095. The same 4096-byte buffer is reused for every page.
            if (bytedata.Length > CalibrMaxPages * CalibrPageSizeMinusOne)
                throw new DeviceMemoryFullException("Calibration data is too large for device memory.");
            byte[] CalibrPayloadBytes = new byte[CalibrPageSize];
            int PageNumber = 0;
            byte[] CalibrSizeBytes = BitConverter.GetBytes(bytedata.Length);
            Buffer.BlockCopy(CalibrSizeBytes, 0, CalibrPayloadBytes, 0, 4);
            int PageOffset = 4;
            for (int i = 0; i < bytedata.Length; i++)
            {
                CalibrPayloadBytes[PageOffset] = bytedata[i];
                PageOffset++;
                if (PageOffset == CalibrPageSizeMinusOne)
                {
                    WriteCalibrPage(PageNumber + StartPage, CalibrPayloadBytes);
                    PageNumber++;
                    // This stops the write once CalibrMaxPages pages are written and bytes are
                    // still left over. Blocks are therefore limited to pages 0..62 from the start
                    // page, so a factory block (start 0) cannot run into the user block (start
                    // 64).
                    if (PageNumber >= CalibrMaxPages && i < bytedata.Length - 1)
                        throw new DeviceMemoryFullException("Device memory full.");
                    PageOffset = 0;
                }
            }
            // The last page is partly filled. Its tail is zero-padded so that bytes left over from
            // the previous page never end up in the checksum or the payload.
            if (PageOffset > 0)
            {
                while (PageOffset < CalibrPageSizeMinusOne)
                {
                    CalibrPayloadBytes[PageOffset] = 0;
                    PageOffset++;
                }
                WriteCalibrPage(PageNumber + StartPage, CalibrPayloadBytes);
            }
        }

        private void WriteCalibrPage(int page, byte[] data)
        {
                // The checksum starts at 1, not 0, and keeps only the low byte. For example, if
                // the first two bytes are 0xFF and 0x02 and the rest are 0, the sum is 258 and
                // byte 4095 gets 0x02. ReadCalibrPages checks the same rule, so both must change
                // together.
                uint sum = 1u;
                for (int i = 0; i < CalibrPageSizeMinusOne; i++)
                    sum += data[i];
                data[CalibrPageSizeMinusOne] = (byte)sum;
                WriteData(CommandCodes.SetCalibrationData, page, data);
        }

        /// <summary>
        /// Reads a set of custom device settings. These are arbitrary 32-bit integers that can
        /// be interpreted by a user-loaded firmware.
        /// </summary>
        /// <param name="Passcode"></param>
        /// <returns></returns>
        public int[] ReadSettings(int Passcode)
        {
            byte[] Response = ReadData(CommandCodes.GetDeviceSettings, Passcode);
            // The first 4 reply bytes are skipped, and each following 4 bytes form one setting.
            // For example, 20 bytes give 4 settings.
            int[] Settings = new int[Response.Length / 4 - 1];
            for (int i = 0; i < Settings.Length; i++)
                Settings[i] = BitConverter.ToInt32(Response, 4 * i + 4);
            return Settings;
        }

        /// <summary>
        /// Writes a set of custom device settings. These are arbitrary 32-bit integers that can
        /// be interpreted by a user-loaded firmware.
        /// </summary>
        /// <param name="Passcode"></param>
        /// <param name="Settings"></param>
        public void WriteSettings(int Passcode, int[] Settings)
        {
            // The first 4 bytes stay zero, matching the layout ReadSettings expects. For example,
            // 3 settings take 16 bytes.
            byte[] Data = new byte[Settings.Length * 4 + 4];
            for (int i = 0; i < Settings.Length; i++)
            {
                byte[] b = BitConverter.GetBytes(Settings[i]);
                Data[4 * i + 4] = b[0];
                Data[4 * i + 5] = b[1];
                Data[4 * i + 6] = b[2];
                Data[4 * i + 7] = b[3];
            }
            WriteData(CommandCodes.SetDeviceSettings, Passcode, Data);
        }

        private int[] portState = null;

        private void InitializePort()
        {
            try
            {
                numIOPins = ReadInteger(CommandCodes.GetNumPorts);
                portState = new int[numIOPins];
                int state = ReadInteger(CommandCodes.GetPortConfig);
                for (int i = 0; i < numIOPins; i++)
                {
                    portState[i] = state & 0xf;
                    state >>= 4;
                }
            }
            catch { numIOPins = 0; }
        }
        
        /// <summary>
        /// Configures the output of an output pin.
        /// </summary>
        /// <param name="pin">The pin to configure, between 0 and NumIOPins-1</param>
        /// <param name="config">The configuration, SpectrometerIOConfiguration.Low or
        /// SpectrometerIOConfiguration.High presently</param>
        public override bool SetIOPinConfiguration(int pin, SpectrometerIOConfiguration config)
        {
            if ((pin < 0) || (pin > numIOPins - 1))
                throw new ArgumentOutOfRangeException("Port number out of range.");
            switch(config)
            {
                case SpectrometerIOConfiguration.High: portState[pin] = 15; break;
                case SpectrometerIOConfiguration.Low: portState[pin] = 0; break;
                default: return false;
            }
            // Each pin takes 4 bits, High = 15 and Low = 0, with pin i at bits 4i..4i+3. For
            // example, pins 0 and 2 high and pin 1 low give 0xF0F.
            int newState = 0;
            for (int i = 0; i < numIOPins; i++)
                newState += portState[i] << (i*4);
            WriteInteger(CommandCodes.SetPortConfig, newState);
            return true;
        }

        /// <summary>
        /// Ges the I/O configuration of a given pin
        /// </summary>
        /// <param name="pin">The pin to read from, between 0 and NumIOPins-1</param>
        /// <returns></returns>
        public override SpectrometerIOConfiguration GetIOPinConfiguration(int pin)
        {
            if ((pin < 0) || (pin > numIOPins - 1))
                throw new ArgumentOutOfRangeException("Pin number out of range.");
            if (portState[pin] > 0)
                return SpectrometerIOConfiguration.High;
            else
                return SpectrometerIOConfiguration.Low;
        }

        /// <summary>
        /// The current state of all I/O pins
        /// </summary>
        public override int IOPins
        {
            get
            {
                // This uses one bit per pin. For the same example the result is 0b101 = 5.
                int result = 0;
                for (int i = 0; i < numIOPins; i++)
                    if (portState[i] > 0)
                        result += (1 << i);
                return result;
            }
        }

        private SpectrometerTriggerOptions triggerOption;
        /// <summary>
        /// Configures the triggering behavior of the device
        /// </summary>
        public override SpectrometerTriggerOptions TriggerOption
        {
            get { return triggerOption; }
            set { throw new NotSupportedException(); }
        }

        private int SendReceiveData(byte[] txData, int numBytesToSend, byte[] rxDataBuffer)
        {
            if (!isOpen)
                throw new InvalidOperationException("Device connection is closed.");
            if (usb is WinUsbInterface)
            {
                usb.Write(txData, numBytesToSend);
                return (int)usb.Read(rxDataBuffer);
            }
            else
            {
                usb.Write(txData, numBytesToSend);
                usb.Write("\r\n");
                int b = 0;
                return b;
            }
        }

        private byte[] dataBuffer = new byte[maxRxDataLength];
        private const int maxRxDataLength = 16384; // Actually the FX3 firmware buffer size is 16384-1 = 16383

        private void WriteCommand(CommandCodes Command)
        {
            lock (usb)
            {
                // Wire format: the command code goes out as 4 little-endian bytes, and some
                // commands append a 4-byte little-endian parameter. The reply is written into the
                // same shared buffer, so the request bytes are gone once SendReceiveData returns.
                // Every helper holds lock(usb) to keep that buffer to one caller at a time.
                uint Code = (uint)Command;
                dataBuffer[0] = (byte)(Code);
                dataBuffer[1] = (byte)(Code >> 8);
                dataBuffer[2] = (byte)(Code >> 16);
                dataBuffer[3] = (byte)(Code >> 24);

                int received = SendReceiveData(dataBuffer, 4, dataBuffer);
                // Write-type commands reply with exactly one status byte, and 0 means success.
                if (received != 1)
                    throw new DeviceCommunicationException(received.ToString() + " instead of 1 byte received.");
                if (dataBuffer[0] != 0x00)
                    throw new InvalidOperationException("Error code " + dataBuffer[0] + " received from device.");
            }
        }

        private void WriteInteger(CommandCodes Command, int Value)
        {
            lock (usb)
            {
                uint Code = (uint)Command;
                dataBuffer[0] = (byte)(Code);
                dataBuffer[1] = (byte)(Code >> 8);
                dataBuffer[2] = (byte)(Code >> 16);
                dataBuffer[3] = (byte)(Code >> 24);
                dataBuffer[4] = (byte)(Value);
                dataBuffer[5] = (byte)(Value >> 8);
                dataBuffer[6] = (byte)(Value >> 16);
                dataBuffer[7] = (byte)(Value >> 24);

                int received = SendReceiveData(dataBuffer, 8, dataBuffer);
                if (received != 1)
                    throw new DeviceCommunicationException(received.ToString() + " instead of 1 byte received.");
                if (dataBuffer[0] != 0x00)
                    throw new InvalidOperationException("Error code " + dataBuffer[0] + " received from device.");
            }
        }
        
        private int ReadInteger(CommandCodes Command)
        {
            lock (usb)
            {
                uint Code = (uint)Command;
                dataBuffer[0] = (byte)(Code);
                dataBuffer[1] = (byte)(Code >> 8);
                dataBuffer[2] = (byte)(Code >> 16);
                dataBuffer[3] = (byte)(Code >> 24);

                int received = SendReceiveData(dataBuffer, 4, dataBuffer);
                // For read-type commands, a 1-byte reply means the device sent an error code
                // instead of data. Otherwise byte 0 is the status and the payload starts at index
                // 1. An integer reply must therefore be exactly 5 bytes.
                if (received == 1)
                    throw new InvalidOperationException("Error code " + dataBuffer[0] + " received from device.");
                if (received != 5)
                    throw new DeviceCommunicationException(received.ToString() + " instead of 5 byte received.");

                return BitConverter.ToInt32(dataBuffer, 1);
            }
        }

        private string ReadString(CommandCodes Command)
        {
            lock (usb)
            {
                uint Code = (uint)Command;
                dataBuffer[0] = (byte)(Code);
                dataBuffer[1] = (byte)(Code >> 8);
                dataBuffer[2] = (byte)(Code >> 16);
                dataBuffer[3] = (byte)(Code >> 24);

                int received = SendReceiveData(dataBuffer, 4, dataBuffer);
                if (received == 1)
                    throw new InvalidOperationException("Error code " + dataBuffer[0] + " received from device.");
                if (received == 0)
                    throw new DeviceCommunicationException("No bytes received.");

                // The reply minus its status byte is decoded as ASCII. A 1-byte reply is an error
                // and never yields an empty string.
                return Encoding.ASCII.GetString(dataBuffer, 1, received - 1);
            }
        }

        private void WriteData(CommandCodes Command, int Parameter, byte[] Data)
        {
            lock (usb)
            {
                uint Code = (uint)Command;
                dataBuffer[0] = (byte)(Code);
                dataBuffer[1] = (byte)(Code >> 8);
                dataBuffer[2] = (byte)(Code >> 16);
                dataBuffer[3] = (byte)(Code >> 24);
                dataBuffer[4] = (byte)(Parameter);
                dataBuffer[5] = (byte)(Parameter >> 8);
                dataBuffer[6] = (byte)(Parameter >> 16);
                dataBuffer[7] = (byte)(Parameter >> 24);
                // Data is placed after the 8-byte header in the 16384-byte shared buffer, so
                // Data.Length must not exceed 16376. A calibration page (4096 bytes) fits.
                Buffer.BlockCopy(Data, 0, dataBuffer, 8, Data.Length);

                int received = SendReceiveData(dataBuffer, 8 + Data.Length, dataBuffer);
                if (received != 1)
                    throw new DeviceCommunicationException(received.ToString() + " instead of 1 byte received.");
                if (dataBuffer[0] != 0x00)
                    throw new InvalidOperationException("Error code " + dataBuffer[0] + " received from device.");
            }
        }
        
        private byte[] ReadData(CommandCodes Command, int Parameter)
        {
            lock (usb)
            {
                uint Code = (uint)Command;
                dataBuffer[0] = (byte)(Code);
                dataBuffer[1] = (byte)(Code >> 8);
                dataBuffer[2] = (byte)(Code >> 16);
                dataBuffer[3] = (byte)(Code >> 24);
                dataBuffer[4] = (byte)(Parameter);
                dataBuffer[5] = (byte)(Parameter >> 8);
                dataBuffer[6] = (byte)(Parameter >> 16);
                dataBuffer[7] = (byte)(Parameter >> 24);

                int received = SendReceiveData(dataBuffer, 8, dataBuffer);
                if (received == 1)
                    throw new InvalidOperationException("Error code " + dataBuffer[0] + " received from device.");
                if (received == 0)
                    throw new DeviceCommunicationException("No bytes received.");

                // The result is a fresh copy without the status byte, so callers may keep it after
                // the shared buffer is reused.
                byte[] Result = new byte[received - 1];
                Buffer.BlockCopy(dataBuffer, 1, Result, 0, received - 1);
                return Result;
            }
        }

        private byte[] ReadData(CommandCodes Command)
        {
            lock (usb)
            {
                uint Code = (uint)Command;
                dataBuffer[0] = (byte)(Code);
                dataBuffer[1] = (byte)(Code >> 8);
                dataBuffer[2] = (byte)(Code >> 16);
                dataBuffer[3] = (byte)(Code >> 24);

                int received = SendReceiveData(dataBuffer, 4, dataBuffer);
                if (received == 1)
                    throw new InvalidOperationException("Error code " + dataBuffer[0] + " received from device.");
                if (received == 0)
                    throw new DeviceCommunicationException("No bytes received.");

                byte[] Result = new byte[received - 1];
                Buffer.BlockCopy(dataBuffer, 1, Result, 0, received - 1);
                return Result;
            }
        }
    }
}
