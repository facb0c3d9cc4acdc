/*
 * Drives a USB spectrometer over WinUSB with a framed command/reply protocol, and maps the
 * device's big-endian configuration and spectra onto the CalibratedSpectrometer interface.
 * SearchDevices enumerates device paths and builds an instance for each one. Open reads the
 * identity and the full device configuration, derives the pixel layout from the sensor type,
 * resets the device and loads calibration. A measurement starts with StartExposure, which sends a
 * measurement configuration and a start command; repeated reads of Status then poll for the
 * unsolicited spectrum message and fill currentSpectrum. Every exchange goes through WriteReadData
 * under a lock on the USB object and uses the shared bufout and bufin buffers; a spectrum that
 * arrives during another command is parked in spectrumBuffer for the next poll.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using RgbDriverKit;

namespace Waves
{
    /// <summary>
    /// Holds one connection per device path. Most device I/O requires isOpen to be true, because
    /// WriteReadData and ReadSpectrum throw InvalidOperationException otherwise.
    /// </summary>
    public class AvantesSpectrometer : CalibratedSpectrometer
    {

        #region data structures and constants

        /// <summary>
        /// Packed layout of the get_ident reply. Only the first three bytes of each version array
        /// are shown to users. SerialNumber and UserFriendlyName are zero-terminated ASCII and are
        /// read through CstrToString.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct AvsIdentity
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] SoftwaveVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] FpgaVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] HardwareVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public byte[] SerialNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] UserFriendlyName;
        }

        /// <summary>
        /// All multi-byte fields arrive big-endian and are marshalled unchanged. Each must pass
        /// through swap16, swap32, swapsingle or swapdouble before use. Marshal.SizeOf of this struct is the
        /// read length, so any size change breaks get_device_configuration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct DeviceConfig
        {
            public UInt16 Length;                                          //         []   Size of data structur in bytes
            public UInt16 ConfigVersion;                                   //         []   Version of data structure
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[] UserFriendlyId;                                  //         []   User friendly name => do not use sprintf on this field !!!!
            public Byte Det_SensorType;                                     //    uc   []   SensorId
            public UInt16 Det_NumPixels;                                   //    us   []   nr of active pixels
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public float[] Det_WL_aFit;                                    // float[5]  []   wavelengthcalibration
            public Byte Det_NL_Enable;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public double[] DET_NLCorrect;
            public double Det_LowNLCounts;
            public double Det_HighNLCounts;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public float[] Det_Gain;                                       // float[2]  []   gainfactor of the electronics for reading out the sensor
            public float Det_Reserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public float[] Det_Offset;                                     // float[2]  []   offset for the first 2 hardware measurements
            public float Det_ExtOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxNumDefectivePixels)]
            public UInt16[] Det_DefectivePixels;
            public UInt16 Irrad_SpecCalibr_SmoothPix;
            public Byte Irrad_SpecCalibr_SmoothModel;
            public float Irrad_SpecCalibr_CalInttime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxNumPixels)]
            public float[] Irrad_SpecCalibr_ConversionTable;
            public Byte Irrad_CalibrationType;
            public UInt32 Irrad_FiberDiameter;
            public UInt16 Refl_SpecCalibr_SmoothPix;
            public Byte Refl_SpecCalibr_SmoothModel;
            public float Refl_SpecCalibr_CalInttime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxNumPixels)]
            public float[] Refl_SpecCalibr_ConversionTable;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxNumPixels)]
            public float[] SpectrumCorrect;                               // float[4096]
            public Byte StandAlone_Enable;
            public MeasConfig StandAlone_MeasConfig;
            public short StandAlone_Nmsr;                                  //   ss   -1 = infinite
            public Byte StandAlone_SDCard_Enable;
            public Byte StandAlone_SDCard_SpectrumType;                     //        0=raw. 1=processed, 2=both
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public char[] StandAlone_SDCard_aFileRootName;                // char[6]   with .0###1##7.ext extension
            public UInt16 StandAlone_SDCard_Date;                            //        = MkDaqDate (Day, Month, Year-2012)
            public UInt16 StandAlone_SDCard_Time;                            //        = MkDaqTime (Hour, Minute, Second)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public float[] TempSensor_CalibrCoeff;                        // float[15]
            public Byte TEC_Enable;
            public float TEC_Setpoint;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public float[] TEC_DacPolynomialCoeff;                        // float[2]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public float[] ProcessControl_AnalogLow;                      // float[2]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public float[] ProcessControl_AnalogHigh;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public float[] ProcessControl_DigitalLow;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public float[] ProcessControl_DigitalHigh;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13832)]
            public Byte[] Reserved;
        }

        /// <summary>
        /// Packed measurement settings that StartExposure serialises into the command payload; the
        /// same layout is embedded in DeviceConfig as StandAlone_MeasConfig. Every multi-byte field
        /// must be byte-swapped to big-endian before sending, as StartExposure does with swap16,
        /// swap32 and swapsingle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct MeasConfig
        {
            public UInt16 StartPixel;     //  first pixel to be read
            public UInt16 StopPixel;      //  last pixel to be read
            public float IntegrationTime; //  in milliseconds
            public UInt32 IntegrationDelay;//  NOT IMPLEMENTED
            public UInt32 NumAverages;    //  number of averages
            public Byte OffsetCorr_Enable; // 	0 = do not subtract offset and darkpixels
            //  1 = subtract offset and dark-pixels
            public Byte OffsetCorr_ForgetPercentage; // 	memory influence, 0-100%

            // Spectrum processing algorithm parameters
            public UInt16 Smoothing_SmoothPix; //  number of sample to average, 0 = no smoothing
            public Byte Smoothing_SmoothModel; //  method of averaging (NOT YET IMPLEMENTED)

            //  Saturation detection control parameters
            public Byte SaturationDetection; //  NOT YET IMPLEMENTED

            // Trigger parameters
            public Byte Trigger_Mode;      //  trigger mode (only software supported...)
            public Byte Trigger_Source;    //  trigger source
            public Byte Trigger_SourceType;//  source type control

            // External control parameters
            public UInt16 Control_StrobeControl; //  0 (= NOT YET IMPLEMENTED)
            public UInt32 Control_LaserDelay;    //  0 (= NOT YET IMPLEMENTED)
            public UInt32 Control_LaserWidth;    //  0 (= NOT YET IMPLEMENTED)
            public float Control_LaserWaveLength;//  wavelength for reflectance mode (if used)

            // Store to SD control
            public UInt16 Control_StoreToRam;    // 	add measured spectrum to spectrum ram with
            // this ID (0-9999, 0xffff=>no ram storage!)
        }

        /// <summary>
        /// The code goes into byte 4 of the request header. WriteReadData accepts a reply only if
        /// its byte 4 equals this code plus 0x80; for example, get_ident 0x13 must be answered with
        /// 0x93.
        /// </summary>
        private enum Commands
        {
            get_device_configuration = 0x01,
            prepare_measurement = 0x05,
            start_measurement = 0x06,
            get_analog_in = 0x0c,
            stop_measurement = 0x0f,
            get_ident = 0x13,
            set_trigger_mode = 0x1a
        }

        private const int numWavelengthCoefficients = 5;  // Internally only 4 or 5, broken for other platforms at least
        private const int numNonlinearityCoefficients = 8;// Only used if this flag is set in devcon.Det_NL_Enable
        /// <summary>
        /// Length of Det_DefectivePixels. AdditionalInformation scans every slot, so this must
        /// match the device's layout.
        /// </summary>
        private const int maxNumDefectivePixels = 30;
        /// <summary>
        /// Sizes the per-pixel tables inside DeviceConfig. Changing it changes
        /// Marshal.SizeOf(DeviceConfig) and therefore the byte count requested from the device.
        /// </summary>
        private const int maxNumPixels = 4096;

        #endregion
        #region initialisation

        /// <summary>
        /// Vendor/product filter strings. SearchDevices passes each one, together with
        /// interfaceClassGuid, to GetUsbDevicePaths in a separate search.
        /// </summary>
        private static string[] VendorProductIDs = new string[] 
        {
          "VID_1992&PID_0667",
          "VID_1992&PID_0668",
          "VID_0471&PID_0667"
        };
        private static Guid interfaceClassGuid = new Guid("{2967d846-1c91-4370-bab0-99a0b3711f75}");
        /// <summary>
        /// Constructing each candidate may briefly open the device to read its serial number. A
        /// candidate is kept only if its USB product string, and so its ModelName, is non-empty.
        /// </summary>
        public static AvantesSpectrometer[] SearchDevices()
        {
            List<AvantesSpectrometer> list = new List<AvantesSpectrometer>();

            foreach (string vidpid in VendorProductIDs)
            {
                string[] paths = WinUsbInterface.GetUsbDevicePaths(vidpid, interfaceClassGuid);
                foreach (string path in paths)
                {
                    AvantesSpectrometer spec = new AvantesSpectrometer(path);
                    if (spec.ModelName != "")
                    {
                        // Serial or version might have been set in the constructor
                        list.Add(spec);
                    }
                }
            }

            return list.ToArray();
        }

        private string devicePath;
        private AvantesUsbInterface usb;
        /// <summary>
        /// Reads the model, manufacturer and serial strings from the USB descriptors and sets
        /// default limits. It leaves the device closed, so Open must be called before any
        /// measurement.
        /// </summary>
        public AvantesSpectrometer(string DevicePath)
        {
            usb = new AvantesUsbInterface(DevicePath);

            modelName = usb.Product.TrimEnd();
            // The bare product string "AS5216" gets the "AvaSpec " prefix; every other product
            // string is used as reported.
            if (modelName == "AS5216")
            {
                modelName = "AvaSpec " + modelName;
            }
            manufacturer = usb.Manufacturer.TrimEnd();
            serialNo = usb.SerialNumber.TrimEnd();

            devicePath = DevicePath;

            // Limits are in seconds. Open may raise minExposureTime to 0.0011 for some sensors.
            maxExposureTime = 600;
            maxAveraging = int.MaxValue;
            numIOPins = 0;
            minExposureTime = 0.00001f;

            // The serial number falls back to the identity record only when the USB descriptor
            // gave an empty string.
            if (serialNo == "")
            {
                try
                {
                    usb.Open(6, 2);
                    usb.Timeout = 2000;
                    try
                    {
                        // WriteReadData refuses to run unless isOpen is true, so the flag is
                        // raised for this single query and reset in finally. The empty catch lets
                        // the object be constructed with an empty serial number if the query or
                        // the open fails.
                        isOpen = true;
                        AvsIdentity ident = ReadStruct<AvsIdentity>(Commands.get_ident);
                        serialNo = CstrToString(ident.SerialNumber);
                    }
                    finally
                    {
                        isOpen = false;
                        usb.Close();
                    }
                }
                catch
                { }
            }
        }

        string hardwareVersion = ""; // e.g. "8.110.0"
        public override string HardwareVersion { get { return hardwareVersion; } }
        string softwareVersion = ""; // e.g. "7.0.0"
        public override string SoftwareVersion { get { return softwareVersion; } }

        /// <summary>
        /// Order matters here. The port is opened before any ReadStruct; maxCcdValue is set before
        /// LoadUserCalibration; and Reset runs before ExposureTime is assigned, because the setter
        /// throws unless the status is Idling.
        /// </summary>
        public override void Open()
        {
            // Closing first makes a repeated Open start from a fresh connection and stops any
            // running measurement.
            Close();

            lock (usb)
            {
                usb.Open(6, 2);
                usb.Timeout = 1000;
                isOpen = true;
            }

            try
            {
                AvsIdentity ident = ReadStruct<AvsIdentity>(Commands.get_ident);
                // Builds "major.minor.patch" from the first three bytes, so bytes 7, 0, 0 give
                // "7.0.0"; the fourth byte is ignored.
                softwareVersion = ident.SoftwaveVersion[0].ToString() + "." +
                                  ident.SoftwaveVersion[1].ToString() + "." +
                                  ident.SoftwaveVersion[2].ToString();
                hardwareVersion = ident.HardwareVersion[0].ToString() + "." +
                                  ident.HardwareVersion[1].ToString() + "." +
                                  ident.HardwareVersion[2].ToString();

                devcon = ReadStruct<DeviceConfig>(Commands.get_device_configuration);

                byte sensortype = devcon.Det_SensorType;

                // Det_NumPixels arrives big-endian. For example, the raw value 0x0008 swaps to
                // 0x0800, which is 2048 pixels.
                numRealPixels = swap16(devcon.Det_NumPixels);
                firstDarkPixel = 0;
                // Sets where dark and active pixels sit in each transferred spectrum. For an
                // ILX511 (type 10) with 2048 active pixels, dark pixels start at index 2, active
                // pixels start at index 18, and numDataValues becomes 2048 + 18 = 2066. The sensor
                // type is a single byte, so it needs no swap.
                switch (sensortype)
                {
                    case 3: // ILX544
                    case 10: // ILX511
                        firstDarkPixel = 2;
                        numDarkPixels = 14;
                        firstRealPixel = 18;
                        minExposureTime = 0.0011f;
                        break;

                    case 5: // TCD1304
                        numDarkPixels = 12;
                        firstRealPixel = 13;
                        break;

                    case 9: // S9840
                        numDarkPixels = 8;
                        firstRealPixel = 8;
                        break;

                    case 11: // S10420-2048x64
                    case 12: // S11071-2048x64
                    case 13: // S7031-1024x122
                    case 14: // S7031-1024x58
                    case 15: // S11071-2048x16
                        numDarkPixels = 4;
                        firstRealPixel = 4;
                        break;

                    default: // Others have no dark pixel area
                        numDarkPixels = 0;
                        firstRealPixel = 0;
                        break;
                }
                numDataValues = numRealPixels + firstRealPixel;

                // Only these coefficients are byte-swapped in place, once, here. Temperature and
                // AdditionalInformation depend on that. Every other multi-byte field of devcon
                // stays big-endian and is swapped where it is used.
                for (int i = 0; i < devcon.TempSensor_CalibrCoeff.Length; i++)
                {
                    devcon.TempSensor_CalibrCoeff[i] = swapsingle(devcon.TempSensor_CalibrCoeff[i]);
                }

                readbuffer = new byte[numDataValues * 2 + 1];

                // Two lists are set: the processing steps the base class may enable, and a smaller
                // default set that excludes SamplNoDarktiming and AutoExposure. The default set is
                // applied immediately.
                availableProcessingSteps = SpectrometerProcessing.FriendlyFormat | SpectrometerProcessing.CorrectNonlin |
                                           SpectrometerProcessing.SpectralSmoothing | SpectrometerProcessing.CorrectSensitivity |
                                           SpectrometerProcessing.SamplNoDarktiming | SpectrometerProcessing.AutoExposure;
                defaultProcessingSteps = SpectrometerProcessing.FriendlyFormat | SpectrometerProcessing.CorrectNonlin |
                                         SpectrometerProcessing.SpectralSmoothing | SpectrometerProcessing.CorrectSensitivity;
                ProcessingSteps = defaultProcessingSteps;
                averaging = 1;

                InitializePort();

                // LoadUserCalibration scales the nonlinearity coefficients according to this
                // value, so it must be set first.
                maxCcdValue = 65534;

                Reset();

                // Writing the property runs OnExposureTimeChanged even when the backing field
                // already holds a value from an earlier session.
                ExposureTime = 0.01f; // Ensure exposuretime is really set after open

                LoadUserCalibration();
                if (CanUseSensitivityCalibration)
                    base.CalculateSensitivitySmoothing();
            }
            catch
            {
                // Any failure during initialisation closes the port before rethrowing, so a
                // half-initialised object never reports isOpen as true.
                Close();
                throw;
            }
        }

        /// <summary>
        /// Stops any measurement the device may still be running, then purges pending USB data so
        /// that no stale spectrum message is read later.
        /// </summary>
        public void Reset()
        {
            currentSpectrum = null;
            status = SpectrometerStatus.Idling;
            WriteCommand(Commands.stop_measurement);

            lock (usb)
            {
                usb.Purge();
            }
        }

        /// <summary>
        /// The status is set first so that Status returns without polling the device. A failing
        /// stop command is ignored so that a device that stopped responding can still be closed.
        /// </summary>
        public override void Close()
        {
            status = SpectrometerStatus.ClosedException;
            if (isOpen)
            {
                try
                {
                    WriteCommand(Commands.stop_measurement);
                }
                catch
                { }

                lock (usb)
                {
                    usb.Close();
                    isOpen = false;
                }
            }
        }

        public override bool CheckDeviceRemoved()
        {
            // Search for WinUsb device by path
            if (isOpen)
            {
                // Lists current device paths for the interface GUID alone, with no vendor/product
                // filter. The device counts as present only if its stored path appears exactly in
                // that list.
                string[] PathStrings = WinUsbInterface.GetUsbDevicePaths(null, interfaceClassGuid);

                foreach (string path in PathStrings)
                {
                    if (path == devicePath)
                    { return false; }
                }
                // No device found with same path
                status = SpectrometerStatus.ClosedException;
                // Once the device is gone, the port is closed and isOpen is cleared so that later
                // calls fail with InvalidOperationException instead of USB errors.
                usb.Close();
                isOpen = false;
                return true;
            }
            return false;
        }

        #endregion
        #region human readable information about device and it's operation

        /// <summary>
        /// Builds a multi-line report. Each read issues one get_ident command and thirteen
        /// analog-input reads, so the device must be open and idle.
        /// </summary>
        private string AdditionalInformation { get {
                AvsIdentity ident = ReadStruct<AvsIdentity>(Commands.get_ident);
                string fpgaver = ident.FpgaVersion[0].ToString() + "." + ident.FpgaVersion[1].ToString() + "." + ident.FpgaVersion[2].ToString();

                int numdefect = 0;
                for (int i = 0; i < maxNumDefectivePixels; i++)
                {
                    // Counts the defective-pixel slots whose swapped value differs from 0xFFF.
                    if (swap16(devcon.Det_DefectivePixels[i]) != 0xFFF)
                        numdefect++;
                }

                string tempdetector = "Detector temperature: ";
                float Vcalib = GetAnalogIn(0);
                // Reports the detector temperature only when analog input 0 reads below 4.9 V;
                // otherwise it shows "n/a".
                if (Vcalib < 4.9)
                {
                    var Cs = devcon.TempSensor_CalibrCoeff;
                    // Horner form of c10 + c11·V + c12·V² + c13·V³ + c14·V⁴, using coefficients 10
                    // to 14, which Open has already swapped.
                    float degC = Cs[10] + Vcalib * (Cs[11] + Vcalib * (Cs[12] + Vcalib * (Cs[13] + Vcalib * Cs[14])));
                    tempdetector += degC.ToString("0.0") + " °C";
                }
                else
                {
                    tempdetector += "n/a";
                }

                string analogIns = "";
                for (int i = 0; i < 7; i++)
                {
                    analogIns += Environment.NewLine + "Analog input " + i + ": " + GetAnalogIn(i).ToString("0.000");
                }

                return "Sensor: " + SensorName[devcon.Det_SensorType] + Environment.NewLine +
                    "Gain: " + swapsingle(devcon.Det_Gain[0]) + Environment.NewLine +
                    "Offset: " + swapsingle(devcon.Det_Offset[1]) + Environment.NewLine +
                    "External offset: " + swapsingle(devcon.Det_ExtOffset) + Environment.NewLine +
                    "Number of defective pixels: " + numdefect + Environment.NewLine +
                    "FPGA version: " + fpgaver + Environment.NewLine +
                    "Friendly name: " + CstrToString(ident.UserFriendlyName) + Environment.NewLine +
                    "TEC control: " + ((devcon.TEC_Enable != 0) ? "enabled" : "disabled") + Environment.NewLine +
                    tempdetector + Environment.NewLine +
                    "Supply Voltages: " + GetAnalogIn(1).ToString("0.000") + " V, " + GetAnalogIn(2).ToString("0.000") + " V (IO), " + GetAnalogIn(3).ToString("0.000") + " V (USB)" + Environment.NewLine +
                    "External analog inputs: AI1 = " + GetAnalogIn(5).ToString("0.000") + " V, AI2 = " + GetAnalogIn(4).ToString("0.000") + " V" + Environment.NewLine +
                    "Nonlinearity: " + ((devcon.Det_NL_Enable == 0) ? "Not stored in device" : "Using coefficients stored in device") + Environment.NewLine +
                    "Irradiance calibration: " + ((devcon.Irrad_SpecCalibr_CalInttime == 0) ? "Not stored in device" : "Stored in device (but not used)") + Environment.NewLine +
                    "Reflectance calibration: " + ((devcon.Refl_SpecCalibr_CalInttime == 0) ? "Not stored in device" : "Stored in device (but not used)");
            }
        }

        /// <summary>
        /// Indexed directly by Det_SensorType, so the order must match the type numbers used in the
        /// switch in Open; for example, index 10 is the ILX511 and index 5 is the TCD1304.
        /// </summary>
        private string[] SensorName = { "???", "Hamamatsu S8378-256", "Hamamatsu S8378-1024", "Sony ILX544", "Hamamatsu S9201", "Toshiba TCD1304", "TSL1301", "TSL1401", "Hamamatsu S8378-512", "Hamamatsu S9840", "Sony ILX511", "Hamamatsu S10420-2048x64", "Hamamatsu S11071-2048x64", "Hamamatsu S7031-1024x122", "Hamamatsu S7031-1024x58", "Hamamatsu S11071-2048x16", "Hamamatsu S11155", "SU256LSB", "SU512LDB" };

        public override bool CanReadTemperature { get { return true; } }
        /// <summary>
        /// Each read issues a device command. The value is the fourth-order polynomial of the
        /// analog input 6 voltage, using the already-swapped coefficients 0 to 4.
        /// </summary>
        public override float Temperature
        {
            get
            {
                float Vcalib = GetAnalogIn(6);
                float[] Cs = devcon.TempSensor_CalibrCoeff;
                return Cs[0] + Vcalib * (Cs[1] + Vcalib * (Cs[2] + Vcalib * (Cs[3] + Vcalib * Cs[4])));
            }
        }

        /// <summary>
        /// A calibration temperature of NaN counts as within range. Otherwise the limit is under 20
        /// degrees for wavelengths, nonlinearity and sensitivity, and under 12 for dark spectra.
        /// For example, dark spectra taken at 25 are rejected at 37 but accepted at 36.9. The
        /// result is true only if all four checks pass.
        /// </summary>
        public override bool CheckTemperature(out bool wavelengths, out bool nonlinearity, out bool darkSpectra, out bool sensitivity)
        {
            float temp = Temperature;
            wavelengths = float.IsNaN(calibrationTemperatureWavelengths) || Math.Abs(temp - calibrationTemperatureWavelengths) < 20;
            nonlinearity = float.IsNaN(calibrationTemperatureNonlinearity) || Math.Abs(temp - calibrationTemperatureNonlinearity) < 20;
            darkSpectra = float.IsNaN(calibrationTemperatureDarkSpectra) || Math.Abs(temp - calibrationTemperatureDarkSpectra) < 12;
            sensitivity = float.IsNaN(calibrationTemperatureSensitivity) || Math.Abs(temp - calibrationTemperatureSensitivity) < 20;
            return wavelengths && nonlinearity && darkSpectra && sensitivity;
        }

        /// <summary>
        /// Sends the pin number as a one-byte parameter and divides the 16-bit reading by 1000. On
        /// a little-endian host, reply bytes 0x13, 0x56 are read as 0x5613, and swap16 restores
        /// 0x1356 = 4950, which gives 4.95 V.
        /// </summary>
        public float GetAnalogIn(int Pin)
        {
            return (float)swap16(ReadShort(Commands.get_analog_in, (byte)Pin)) / 1000;
        }

        #endregion
        #region measurement control and operation

        /// <summary>
        /// Returns 1 only after Status has stored a spectrum in currentSpectrum. StartExposure and
        /// Reset bring the count back to 0.
        /// </summary>
        public override int AvailableSpectra
        {
            get
            {
                if (currentSpectrum != null && currentSpectrum.Spectrum != null)
                { return 1; }
                else
                { return 0; }
            }
        }

        private float exposureTime;
        /// <summary>
        /// In seconds. StartExposure converts the value to milliseconds for the device.
        /// </summary>
        public override float ExposureTime
        {
            get
            {
                return exposureTime;
            }
            set
            {
                // Changes are rejected while a measurement is running. The range check uses the
                // limits in force at the time, which Open may have tightened.
                if (Status != SpectrometerStatus.Idling)
                    throw new InvalidOperationException("Spectrometer is not idle");
                if (value > maxExposureTime)
                    throw new ArgumentOutOfRangeException("New exposure time is too large");
                if (value < minExposureTime)
                    throw new ArgumentOutOfRangeException("New exposure time is too small");
                exposureTime = value;
                OnExposureTimeChanged();
            }
        }
        /// <summary>
        /// Sends the measurement configuration and then the start command, and prepares an empty
        /// currentSpectrum. Callers then poll Status until it reports Idling.
        /// </summary>
        public override void StartExposure()
        {
            if (!isOpen)
            { throw new InvalidOperationException("Device connection is closed."); }
            status = SpectrometerStatus.AcquiringSpectrum;

            MeasConfig measconfig;
            measconfig.StartPixel = 0;
            // The stop pixel is the last active pixel, numRealPixels − 1, stored big-endian; for
            // 2048 pixels it is 2047. StartPixel is 0, so it needs no swap.
            measconfig.StopPixel = swap16((ushort)(numRealPixels - 1));
            // Converts seconds to milliseconds before the swap; for example, 0.01 s becomes 10 ms.
            measconfig.IntegrationTime = swapsingle(exposureTime * 1000); //  in milliseconds
            measconfig.IntegrationDelay = 0;
            measconfig.NumAverages = swap32((UInt32)averaging);
            // Offset correction is switched on exactly when the FriendlyFormat processing step is
            // active.
            measconfig.OffsetCorr_Enable = (((int)processingSteps & (int)SpectrometerProcessing.FriendlyFormat) == 0) ? (byte)0 : (byte)1;
            measconfig.OffsetCorr_ForgetPercentage = 50;
            measconfig.Smoothing_SmoothPix = 0;
            measconfig.Smoothing_SmoothModel = 0;
            measconfig.SaturationDetection = 0;
            measconfig.Trigger_Mode = 0;
            measconfig.Trigger_Source = 0;
            measconfig.Trigger_SourceType = 0;
            measconfig.Control_StrobeControl = 0;
            measconfig.Control_LaserDelay = 0;
            measconfig.Control_LaserWidth = 0;
            measconfig.Control_LaserWaveLength = 0;
            measconfig.Control_StoreToRam = 0;
            WriteStruct(Commands.prepare_measurement, measconfig);

            // Sends the start command with a 16-bit parameter of 1 in big-endian order.
            WriteShort(Commands.start_measurement, 1);

            currentSpectrum = new SpectrumData();
            currentSpectrum.ExposureTime = exposureTime;
            currentSpectrum.Averaging = averaging;

            // Drops any spectrum that was parked during earlier commands, so Status cannot return
            // data from before this start.
            spectrumBuffer = null;
        }

        /// <summary>
        /// Sends the stop command first, so a device error surfaces before the status is reset to
        /// Idling.
        /// </summary>
        public override void CancelExposure()
        {
            WriteCommand(Commands.stop_measurement);
            if (Status != SpectrometerStatus.Idling)
            {
                status = SpectrometerStatus.Idling;
            }
        }

        private DateTime timeStampLastSpec = DateTime.MinValue;

        /// <summary>
        /// Reading this property has side effects. While a measurement is pending, each read polls
        /// the USB port once, and when a spectrum arrives it stores the spectrum, timestamp, load
        /// level and temperature, then returns to Idling.
        /// </summary>
        public override SpectrometerStatus Status
        {
            get
            {
                // Any stored status ordered at or below Idling, including the closed state, is
                // returned without touching the device.
                if (status <= SpectrometerStatus.Idling)
                {
                    return status;
                }
                uint timestamp;
                float[] spec = ReadSpectrum(out timestamp);
                // No message has arrived yet, so the acquisition is still reported as running.
                if (spec == null)
                {
                    status = SpectrometerStatus.AcquiringSpectrum;
                }
                else
                {
                    // Find highest and lowest spectrum value for load level
                    float max = float.MinValue;
                    float min = float.MaxValue;
                    // The extremes are taken over all numDataValues entries, including the leading
                    // dark pixels.
                    for (int i = 0; i < numDataValues; i++)
                    {
                        if (spec[i] > max)
                        {
                            max = spec[i];
                        }
                        if (spec[i] < min)
                        {
                            min = spec[i];
                        }
                    }
                    // Save the spectrum
                    DateTime timeSpec = DateTime.Now;
                    // If more than 9 s passed since the previous spectrum, the device tick counter
                    // is re-anchored to the current clock time. Later timestamps are measured from
                    // that pair.
                    if ((timeSpec - timeStampLastSpec) > TimeSpan.FromSeconds(9))
                    {
                        timeStampSyncTick = timestamp;
                        timeStampSyncTime = timeSpec;
                    }
                    timeStampLastSpec = timeSpec;
                    // The device timestamp is converted to wall-clock time. For example, sync tick
                    // 1,000,000 and timestamp 1,500,000 give 5.0 s; with a 0.01 s exposure and 10
                    // averages, 0.1 s is subtracted, so the spectrum is stamped 4.9 s after the
                    // sync time.
                    currentSpectrum.TimeStamp = timeStampSyncTime +
                        TimeSpan.FromSeconds((timestamp - timeStampSyncTick) * 0.00001f - currentSpectrum.ExposureTime * currentSpectrum.Averaging);
                    currentSpectrum.Spectrum = spec;
                    currentSpectrum.SaturationValue = maxCcdValue;
                    // For example, max 40000, min 2000 and maxCcdValue 65534 with averaging 1 give
                    // 38000 / 63534 ≈ 0.598. The result is also divided by the averaging count.
                    currentSpectrum.LoadLevel = ((float)max - (float)min) / (maxCcdValue - min) / currentSpectrum.Averaging;
                    currentSpectrum.Temperature = Temperature; // Get temperature only after detector is idle

                    status = SpectrometerStatus.Idling;
                }
                return status;
            }
        }

        #endregion
        #region calibration data

        /// <summary>
        /// Runs the base loading first, then replaces wavelengthCoefficients with the device's
        /// swapped polynomial. The device nonlinearity coefficients replace
        /// nonlinearityCoefficients only when Det_NL_Enable is set.
        /// </summary>
        public override void LoadUserCalibration()
        {
            base.LoadUserCalibration();

            // Wavelength coefficients
            wavelengthCoefficients = new double[numWavelengthCoefficients];
            for (int i = 0; i < numWavelengthCoefficients; i++)
                wavelengthCoefficients[i] = swapsingle(devcon.Det_WL_aFit[i]);

            // Nonlinearity coefficients
            if (devcon.Det_NL_Enable != 0)
            {
                float factor = 1;
                // With maxCcdValue at 65534 (set in Open), the factor is 0.25. Coefficient i is
                // then multiplied by 0.25^i; for example, coefficient 2 is scaled by 1/16 and
                // coefficient 0 is left unchanged.
                if (maxCcdValue > 0x8000)
                    factor = 0.25f;
                nonlinearityCoefficients = new float[numNonlinearityCoefficients];
                float poweredFactor = 1;
                for (int i = 0; i < numNonlinearityCoefficients; i++)
                {
                    nonlinearityCoefficients[i] = (float)swapdouble(devcon.DET_NLCorrect[i]) * poweredFactor;
                    poweredFactor *= factor;
                }
            }

            // Any load error the base class reported is cleared.
            calibrationLoadError = "";
        }

        #endregion
        #region lamp control

        /// <summary>
        /// Exposes a single pin and starts with it configured as an input.
        /// </summary>
        private void InitializePort()
        {
            numIOPins = 1;
            lampEnabled = false;
        }

        private bool lampEnabled;

        /// <summary>
        /// Only pin 0 exists. The configuration is stored only in lampEnabled and no command is
        /// sent to the device. Configurations other than Output or Input return false and leave the
        /// state unchanged.
        /// </summary>
        public override bool SetIOPinConfiguration(int pin, SpectrometerIOConfiguration config)
        {
            if (pin != 0)
            { throw new ArgumentOutOfRangeException("Pin number out of range."); }
            if (config == SpectrometerIOConfiguration.Output)
            {
                lampEnabled = true;
                return true;
            }
            else if (config == SpectrometerIOConfiguration.Input)
            {
                lampEnabled = false;
                return true;
            }
            return false;
        }

        public override SpectrometerIOConfiguration GetIOPinConfiguration(int pin)
        {
            if (pin != 0)
            { throw new ArgumentOutOfRangeException("Pin number out of range."); }
            if (lampEnabled)
            {
                return SpectrometerIOConfiguration.Output;
            }
            return SpectrometerIOConfiguration.Input;
        }

        /// <summary>
        /// Reports one pin only while pin 0 is configured as an output.
        /// </summary>
        public override int IOPins
        {
            get
            {
                if (lampEnabled)
                { return 1; }
                else
                { return 0; }
            }
        }

        SpectrometerTriggerOptions triggerOption;

        /// <summary>
        /// The trigger option cannot be changed: the getter returns whatever value the field
        /// already holds, and the setter always throws.
        /// </summary>
        public override SpectrometerTriggerOptions TriggerOption
        {
            get { return triggerOption; }
            set { throw new NotSupportedException(); }
        }

        #endregion
        #region protocol handler

        /// <summary>
        /// The device configuration as received by Open. Only TempSensor_CalibrCoeff has been
        /// swapped to host order; all other multi-byte fields must be swapped at each use.
        /// </summary>
        private DeviceConfig devcon;

        private SpectrometerStatus status;

        /// <summary>
        /// Request buffer shared by all commands. Bytes 0 to 5 hold the frame header and the
        /// payload starts at byte 6, so a payload is limited to 250 bytes.
        /// </summary>
        private byte[] bufout = new byte[256];
        /// <summary>
        /// Reply buffer. Each reply overwrites it from index 0, and it is replaced by a larger
        /// array when a reply does not fit, for example the device configuration.
        /// </summary>
        private byte[] bufin = new byte[256];

        /// <summary>
        /// A spectrum that arrived unsolicited during another command waits here, with its
        /// timestamp in timeStampBuffer, until ReadSpectrum hands it out.
        /// </summary>
        private float[] spectrumBuffer;
        private uint timeStampBuffer;

        protected int maxCcdValue;

        /// <summary>
        /// Requests exactly Marshal.SizeOf(T) reply bytes. The reply must then match that length,
        /// or WriteReadData throws. The struct is then marshalled from the start of bufin.
        /// </summary>
        private T ReadStruct<T>(Commands Command) where T : struct
        {
            WriteReadData(Command, 0, Marshal.SizeOf(typeof(T)));
            return ByteArrayToStructure<T>(bufin);
        }
        /// <summary>
        /// Serialises the struct and copies its Marshal.SizeOf bytes into the payload area from
        /// byte 6 onward. It then performs an exchange that expects no reply data.
        /// </summary>
        private void WriteStruct<T>(Commands Command, T str) where T : struct
        {
            int len = Marshal.SizeOf(typeof(T));
            byte[] arr = StructureToByteArray(str);
            for (int i = 0; i < len; i++)
                bufout[i + 6] = arr[i];
            WriteReadData(Commands.prepare_measurement, len, 0);

        }

        /// <summary>
        /// The parameter is written high byte first, so 1 is sent as 0x00, 0x01.
        /// </summary>
        private void WriteShort(Commands Command, ushort Parameter)
        {
            bufout[6] = (byte)((Parameter >> 8) & 0xFF);
            bufout[7] = (byte)(Parameter & 0xFF);
            WriteReadData(Command, 2, 0);
        }
        private void WriteCommand(Commands Command)
        {
            WriteReadData(Command, 0, 0);
        }
        /// <summary>
        /// Sends a one-byte parameter and expects exactly two reply bytes. These are returned in
        /// host byte order, so callers such as GetAnalogIn apply swap16.
        /// </summary>
        private ushort ReadShort(Commands Command, byte Parameter)
        {
            bufout[6] = Parameter;
            WriteReadData(Command, 1, 2);
            return BitConverter.ToUInt16(bufin, 0);
        }

        protected float[] dataBuffer;

        /// <summary>
        /// Performs one request/reply exchange while holding the USB lock. The request is a 6-byte
        /// header plus numWriteBytes of payload already placed in bufout[6..]. The reply's declared
        /// length must equal numReadBytes, and its payload lands in bufin from index 0.
        /// </summary>
        private void WriteReadData(Commands Command, int numWriteBytes, int numReadBytes)
        {
            if (!isOpen)
            {
                throw new InvalidOperationException("Device connection is closed.");
            }
            lock (usb)
            {
                // Header layout: a type byte, a zero byte, a 16-bit length in little-endian order
                // counting the payload plus 2, the command code and a zero byte.
                bufout[0] = 0x20;
                bufout[1] = 0x00;
                int num = (numWriteBytes + 2);
                bufout[2] = (byte)(num & 0xFF);
                bufout[3] = (byte)((num >> 8) & 0xFF);
                bufout[4] = (byte)Command;
                bufout[5] = 0x00;
                // Writes the 6-byte header plus the payload. For WriteShort, num is 2 + 2 = 4, so
                // 8 bytes are sent.
                usb.Write(bufout, num + 4);
                int numread = usb.Read(bufin, 6);
                if (numread < 6)
                {
                    throw new DeviceCommunicationException("Timeout while waiting for device response.");
                }

                // A 0x21 header is an unsolicited spectrum that arrived before this reply. It is
                // read in full and parked, and then the real reply header is read.
                if (bufin[0] == 0x21)
                {
                    spectrumBuffer = ReadSpectrumContd(out timeStampBuffer);
                    numread = usb.Read(bufin, 6);
                    if (numread < 6)
                    {
                        throw new DeviceCommunicationException("Timeout while waiting for device response.");
                    }
                }

                if (bufin[0] != 0x20)
                {
                    throw new DeviceCommunicationException("Response type 0x" + bufin[0].ToString("X2") + " mismatch.");
                }
                // The declared length includes 2 bytes beyond the payload, so a header length of 4
                // means 2 data bytes.
                int numreply = (bufin[2] + 256 * bufin[3] - 2);
                if (numreply != numReadBytes)
                {
                    throw new DeviceCommunicationException(numReadBytes + " bytes requested, but " + numreply + " available.");
                }
                if (bufin[4] != (byte)Command + 0x80)
                {
                    throw new DeviceCommunicationException("Unexpected command code in reply.");
                }
                if (numreply == 85) // Only 44 + 28 + 12 configbytes are used in device configuration
                { // Prevent this to happen
                    numreply++;
                }
                // The buffer only grows, never shrinks, so later ReadStruct calls can marshal
                // large structures from it.
                if (numreply > bufin.Length)
                    bufin = new byte[numreply];
                if (numreply > 0)
                {
                    // Reads the payload into bufin from index 0, overwriting the header. A short
                    // read throws instead of returning partial data.
                    int num2 = usb.Read(bufin, numreply);
                    if (num2 != numreply)
                    {
                        throw new DeviceCommunicationException("Only " + num2 + " of " + numreply + " bytes received.");
                    }
                }
            }
        }

        private byte[] readbuffer;
        private uint timeStampSyncTick; // 10 µs period
        private DateTime timeStampSyncTime;
        /// <summary>
        /// Returns a parked spectrum first, if there is one. Otherwise it makes a single
        /// non-blocking attempt to read a message header and returns null with timestamp 0 when
        /// nothing has arrived. This lets Status poll without blocking.
        /// </summary>
        private float[] ReadSpectrum(out uint TimeStamp)
        {
            if (!isOpen)
            {
                throw new InvalidOperationException("Device connection is closed.");
            }
            if (spectrumBuffer != null)
            {
                float[] spec = spectrumBuffer;
                spectrumBuffer = null;
                TimeStamp = timeStampBuffer;
                return spec;
            }
            lock (usb)
            {
                // Whatever arrives must be an unsolicited 0x21 message, because no command is
                // outstanding between StartExposure and the arrival of the spectrum.
                int numread = usb.TryRead(bufin, 6); // Almost always 6 or 0
                if (numread == 0)
                {
                    TimeStamp = 0;
                    return null;
                }
                if (bufin[0] != 0x21)
                {
                    throw new DeviceCommunicationException("Not an unsolicited message.");
                }
                return ReadSpectrumContd(out TimeStamp);
            }
        }

        /// <summary>
        /// Expects bufin to hold the 6-byte header of an unsolicited message. It reads the rest of
        /// the message and decodes either 16-bit or 32-bit pixel values, depending on the echoed
        /// code.
        /// </summary>
        private float[] ReadSpectrumContd(out uint TimeStamp)
        {
            float[] spec = new float[numDataValues];
            int numwords;
            int numreply = (bufin[2] + 256 * bufin[3]);
            if (numreply > bufin.Length)
            {
                bufin = new byte[numreply];
            }
            // The code is saved before the read below overwrites bufin.
            int commandecho = bufin[4];
            usb.Read(bufin, numreply);
            // The first four data bytes form a big-endian tick counter, which Status converts to
            // wall-clock time.
            TimeStamp = ((uint)bufin[0] << 24) + ((uint)bufin[1] << 16) + ((uint)bufin[2] << 8) + bufin[3];

            switch (commandecho)
            {
                case 0xb0: // Not averaged
                    if ((numreply - 4) % 2 != 0)
                    {
                        throw new DeviceCommunicationException("Spectrum length mismatch.");
                    }
                    // For 2066 data values, a message length of 6 + 2 × 2066 = 4138 gives (4138 −
                    // 6) / 2 = 2066 words. Pixels are 16-bit big-endian values starting at byte 4.
                    numwords = (numreply - 6) / 2;
                    if (numwords != numDataValues)
                    {
                        throw new DeviceCommunicationException(numwords + " instead of " + numDataValues + " pixels in spectrum (no averaging).");
                    }
                    for (int i = 0; i < numDataValues; i++)
                    {
                        spec[i] = (float)(bufin[i * 2 + 4] * 256 + bufin[i * 2 + 5]);
                    }
                    break;

                case 0xb1: // Averaged
                    if ((numreply - 8) % 4 != 0)
                    {
                        throw new DeviceCommunicationException("Spectrum length mismatch.");
                    }
                    // Each pixel is a 32-bit big-endian value starting at byte 6; bytes 4 and 5
                    // are skipped by the decoding loop.
                    numwords = (numreply - 6) / 4;
                    if (numwords != numDataValues)
                    {
                        throw new DeviceCommunicationException(numwords + " instead of " + numDataValues + " pixels in spectrum (with averaging).");
                    }
                    for (int i = 0; i < numDataValues; i++)
                    {
                        spec[i] = (float)(uint)((bufin[i * 4 + 6] << 24) + (bufin[i * 4 + 7] << 16) + (bufin[i * 4 + 8] << 8) + bufin[i * 4 + 9]);
                    }
                    break;

                default:
                    throw new DeviceCommunicationException("Unexpected command code in unsolicited data.");
            }
            return spec;
        }

        /// <summary>
        /// Pins the array while it is marshalled. The array must hold at least Marshal.SizeOf(T)
        /// bytes, which ReadStruct ensures by requesting exactly that many.
        /// </summary>
        private T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            T stuff = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return stuff;
        }

        /// <summary>
        /// Marshals the struct into temporary unmanaged memory and copies it out as packed bytes in
        /// field order. The unmanaged memory is freed before returning.
        /// </summary>
        private byte[] StructureToByteArray<T>(T str) where T : struct
        {
            int lenstruct = Marshal.SizeOf(str);
            byte[] arrstruct = new byte[lenstruct];
            IntPtr ptr = Marshal.AllocHGlobal(lenstruct);
            Marshal.StructureToPtr(str, ptr, true);
            Marshal.Copy(ptr, arrstruct, 0, lenstruct);
            Marshal.FreeHGlobal(ptr);
            return arrstruct;
        }

        #endregion
        #region functions to fix endianness problem with the device

        /// <summary>
        /// For example, 0x1234 becomes 0x3412. The same function converts in either direction.
        /// </summary>
        private UInt16 swap16(UInt16 i)
        {
            // Swap high and low bytes
            return (UInt16)(((i & 0x00FF) << 8) + ((i & 0xFF00) >> 8));
        }

        /// <summary>
        /// For example, 0x11223344 becomes 0x44332211.
        /// </summary>
        private UInt32 swap32(UInt32 i)
        {
            // Swap high and low words, and swap bytes in each word
            return ((i & 0x000000FF) << 24) + ((i & 0x0000FF00) <<  8) + ((i & 0x00FF0000) >>  8) + ((i & 0xFF000000) >> 24);
        }

        /// <summary>
        /// Reverses the four bytes of the bit pattern, so a big-endian float marshalled as a host
        /// float becomes its real value. Applying it twice restores the original.
        /// </summary>
        private float swapsingle(float f)
        {
            // Swap high and low words, and swap bytes in each word
            byte[] a = BitConverter.GetBytes(f);
            Array.Reverse(a);
            return BitConverter.ToSingle(a, 0);
        }

        /// <summary>
        /// Used for the nonlinearity coefficients, which arrive as big-endian doubles.
        /// </summary>
        private double swapdouble(double d)
        {
            // Reverses all eight bytes.
            byte[] a = BitConverter.GetBytes(d);
            Array.Reverse(a);
            return BitConverter.ToDouble(a, 0);
        }

        /// <summary>
        /// Decodes ASCII up to the first zero byte; for example, bytes 'A', 'B', 0, 'C' give "AB".
        /// An array without a terminator is decoded in full.
        /// </summary>
        private string CstrToString(byte[] data)
        {
            int pos = Array.FindIndex(data, 0, (byte x) => x == 0);
            if (pos >= 0)
            { // Up until terminating zero
                return Encoding.ASCII.GetString(data, 0, pos);
            }
            else
            { // Complete array
                return Encoding.ASCII.GetString(data);
            }
        }

        #endregion

    }
}
