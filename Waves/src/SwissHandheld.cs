/*
 * Drives a USB spectrometer over a framed command protocol, on either a WinUSB or a HID transport,
 * and feeds its spectra into the threaded acquisition of the base class. Every exchange goes
 * through one of the Write/Read helpers. Each builds a 64-byte frame with the command code in byte
 * 3, sends it and checks the reply through ReceiveFrame, all under a lock on the usb object, so
 * the port keep-alive thread and the acquisition thread never interleave frames. SearchDevices and
 * the constructor probe a device briefly and close it again, and Open must be called before any
 * further command. The acquisition thread calls threadStartExposure and then polls
 * threadReadStatusAndData, which sums spectra until the averaging count is reached and queues the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using RgbDriverKit;
using System.Globalization;
using ScienceKit;

namespace Waves
{
    /// <summary>
    /// Device layer over ThreadedCalibratedSpectrometer; inherited fields such as averaging,
    /// spectraQueue, threadSpecBuffer and threadAveraging are filled here, while this class
    /// supplies the wire protocol and the thread hooks.
    /// </summary>
    public class SwissHandheld : ThreadedCalibratedSpectrometer
    {
        /// <summary>
        /// Size in bytes of every frame sent or read: a 4-byte header (frame type, frames still to
        /// follow, an unused byte, command code) followed by 60 payload bytes. Open refuses a
        /// transport whose packet size differs.
        /// </summary>
        private const int frameSize = 64;
        /// <summary>
        /// Command bytes of the device protocol. Every value fits in one byte, which matters
        /// because the helpers store (byte)Command in the frame and ReceiveFrame compares the
        /// echoed byte against it.
        /// </summary>
        private enum CommandCodes : int{ 

            GetModelID = 0x01,
            GetSerialNo = 0x03,
            GetDeviceAddress = 0x05,
            GetManufacturer = 0x07,
            GetModelName = 0x09,

            Reset = 0x10,

            SetExposureTime = 0x12,
            GetExposureTime = 0x13,
        
            StartExposure = 0x14,
            CancelExposure = 0x16,
        
            GetStatus = 0x19,
        
            GetSpectrum = 0x1B,

            GetMinExposureTime = 0x21,
            GetMaxExposureTime = 0x23,
            GetDataCount = 0x25,
            GetMaxDataValue = 0x27,

            Bye = 0x30,

            GetTemperature = 0x33,

            SetAveraging = 0x34,
            GetAveraging = 0x35,
            GetMaxAveraging = 0x37,

            GetRawData = 0x3B,

            SetPortConfig = 0x40,
            GetPortConfig = 0x41,
            ReadPort = 0x43,
            SetTriggerConfig = 0x44,
            GetTriggerConfig = 0x45,
            SetTriggerEnabled = 0x46,
            GetTriggerEnabled = 0x47,
            GetNumPorts = 0x49,

            GetHardwareVersion = 0x51,
            GetSoftwareVersion = 0x53,
            GetPixelCount = 0x55,

            GetFirstPixel = 0x57,
            GetFirstDarkPixel = 0x59,
            GetNumDarkPixels = 0x5B,
            GetMirrorSpectrum = 0x5D,
            GetSensorType = 0x5F,

            SetDeviceSettings = 0x70,
            GetDeviceSettings = 0x71,
            GetNumDeviceSettings = 0x73,

            SetCalibrationData = 0x80,
            GetCalibrationData = 0x81,
            GetCalibrationDataNumPages = 0x83,
            GetCalibrationDataPageSize = 0x85,

            GetLightAssignment = 0x8A,
            SetCalLight = 0x8C,
            GetCalLight = 0x8D,
            SetAnalogLight = 0x8F,
            GetAnalogLight = 0x8E,
            GetIRTemp = 0x90,

            SetLed = 0xF0,
            StartFirmwareUpdate = 0xF2,
            SystemReset = 0xF4,
            EraseDrive = 0xF6,

            GetDebugWatch = 0xF7,
        }
        /// <summary>
        /// ID strings enumerated as WinUSB devices by SearchDevices; CheckDeviceRemoved does not
        /// use them and enumerates WinUSB paths by interfaceClassGuid alone.
        /// </summary>
        private static string[] WinUsbVendorProductIDs = new string[] {"Vid_04D8&Pid_0054", "Vid_04D8&Pid_F640"};
        /// <summary>
        /// ID strings enumerated as HID devices, by both SearchDevices and CheckDeviceRemoved.
        /// </summary>
        private static string[] HidVendorProductIDs = new string[] { "Vid_28B8&Pid_1102", "Vid_28B8&Pid_2102", "Vid_28B8&Pid_1103" };
        private static Guid interfaceClassGuid = new Guid("{58D07210-27C1-11DD-BD0B-0800200C9a66}");
        /// <summary>
        /// Builds one instance per matching path, WinUSB paths first and then HID, and keeps only
        /// those whose ModelName is not empty. The constructor has already opened and closed each
        /// candidate once. Returns an empty array when nothing matches.
        /// </summary>
        public static SwissHandheld[] SearchDevices()
        {
            List<SwissHandheld> res = new List<SwissHandheld>();

            foreach(string id in WinUsbVendorProductIDs) {
                string[] paths = WinUsbInterface.GetUsbDevicePaths(id, interfaceClassGuid);

                foreach (string path in paths) {
                    SwissHandheld spec = new SwissHandheld(path, false);
                    if (spec.ModelName != "") {
                        res.Add(spec);
                    }
                }
            }
            foreach (string id in HidVendorProductIDs) {
                string[] paths = HidInterface.GetUsbDevicePaths(id);

                foreach (string path in paths) {
                    SwissHandheld spec = new SwissHandheld(path, true);
                    if (spec.ModelName != "") {
                        res.Add(spec);
                    }
                }
            }
            return res.ToArray();
        }
        
        
        
        /// <summary>
        /// Transport chosen in the constructor. It is also the lock object that guards every frame
        /// exchange and the keep-alive port word.
        /// </summary>
        private UsbInterface usb;
        /// <summary>
        /// Numeric model ID parsed from the GetModelID reply after its first two characters; for
        /// example, "ID6201" gives 6201.
        /// </summary>
        private int model;
        /// <summary>
        /// Path the device was opened with; CheckDeviceRemoved looks for it among the currently
        /// enumerated paths.
        /// </summary>
        private string devicePath;
        /// <summary>
        /// Current exposure time in seconds; the device works in microseconds.
        /// </summary>
        private float exposureTime;
        private byte[] threadBuffer;
        private int threadNumValues;
        private int maxCcdValue;
        /// <summary>
        /// Static, so every instance shares it: once any device has been opened in this process,
        /// each later Open waits 3 seconds first.
        /// </summary>
        private static bool wasOpenBefore = false;
        /// <summary>
        /// Highest and lowest raw pixel values seen across the exposures summed for the current
        /// spectrum; together they give LoadLevel.
        /// </summary>
        private int threadMaxLevel;
        private int threadMinLevel;
        /// <summary>
        /// Exposures summed so far toward threadAveraging.
        /// </summary>
        private int threadNumExposures;
        /// <summary>
        /// Only its initializer sets it here, so temperature is read with every queued spectrum.
        /// </summary>
        private bool canReadTemperature = true;
        /// <summary>
        /// Key/value pairs from the .ini file on the matching mass-storage drive, or null when none
        /// was loaded.
        /// </summary>
        private Dictionary<string, string> calibrIni;
        /// <summary>
        /// Creates the transport for the path and copies the USB descriptor strings. It then opens
        /// the device briefly to fill in a missing serial number and the model ID. Any failure
        /// there is swallowed and the transport is always closed again, so a device that does not
        /// answer still yields an object, with model left at 0.
        /// </summary>
        public SwissHandheld(string DevicePath, bool IsHidDevice) {
            if (IsHidDevice) {
                usb = new HidInterface(DevicePath);
            } else {
                usb = new WinUsbInterface(DevicePath);
            }
            modelName = usb.Product;
            manufacturer = usb.Manufacturer;
            serialNo = usb.SerialNumber;
            devicePath = DevicePath;
            maxAveraging = 10000;
            numIOPins = 0;
            try {
                usb.Open();
                // The command helpers refuse to run unless isOpen is set, so it must be set before
                // the first ReadString.
                isOpen=true;
                // The device is asked for its serial number only when the USB descriptor gave an
                // empty one.
                if (serialNo == "") {
                    serialNo = ReadString(CommandCodes.GetSerialNo);
                }
                model = int.Parse(ReadString(CommandCodes.GetModelID).Substring(2), CultureInfo.InvariantCulture);
            }
            catch { }
            usb.Close();
            isOpen = false;
        }
        /// <summary>
        /// Two devices match when both are of this class and report the same serial number. A null
        /// argument throws NullReferenceException instead of returning false.
        /// </summary>
        public override bool IsSameDeviceAs(Device OtherDevice) {
            if (OtherDevice == null) {
                throw new NullReferenceException();
            }
            if (!(OtherDevice is SwissHandheld)) {
                return false;
            }
            return (OtherDevice as SwissHandheld).SerialNo == serialNo;
        }
        /// <summary>
        /// Setting the value also writes it to MaxCCDValue-&lt;model name&gt;&lt;serial&gt;.dat
        /// under CalibrationDataPath, the file Open reads back, so the value carries over to later
        /// sessions. A failed write propagates to the caller.
        /// </summary>
        public int MaxCCDValue {
            get {
                return maxCcdValue;
            }
            set {
                maxCcdValue = value;
                string fileName = Path.Combine(CalibratedSpectrometer.CalibrationDataPath, "MaxCCDValue-" + modelName + serialNo + ".dat");
                File.WriteAllText(fileName, maxCcdValue.ToString());
            }
        }
        /// <summary>
        /// Requires a 64-byte transport, closes any earlier session, then reads the device's
        /// identity, sizes and limits in a fixed order. On any failure it closes the device and
        /// rethrows the original exception.
        /// </summary>
        public override void Open() {
            if (usb.PacketSize != frameSize) {
                throw new DeviceCommunicationException("Invalid packet size");
            }
            // Closing first means a repeated Open starts from a released handle and a stopped
            // keep-alive thread.
            Close();
            if (wasOpenBefore) {
                System.Threading.Thread.Sleep(3000);
            }
            lock (usb) {
                usb.Open();
                isOpen = true;
                wasOpenBefore = true;
            }
            try {
                string modelId = "";
                // The reply's first two characters are skipped before parsing. A missing, short or
                // non-numeric reply becomes DeviceNotFoundException.
                try { modelId = ReadString(CommandCodes.GetModelID); model = int.Parse(modelId.Substring(2), CultureInfo.InvariantCulture); }
                catch (Exception e) { throw new DeviceNotFoundException("Device does not respond (" + e.Message + ")."); }
                // Only model IDs 6200 to 6299 pass, because integer division by 100 must give 62;
                // for example, 6201 passes and 6300 does not.
                if (model/100 != 62) {
                    throw new DeviceNotFoundException("Device " + modelId + " not supported.");
                }
                // The device's own name replaces the USB product name, except when the device
                // reports just "Spectrometer" and a product name already exists.
                string tmp = ReadString(CommandCodes.GetModelName);
                if (tmp != "Spectrometer" || this.modelName == "") {
                    this.modelName = tmp;
                }
                // The firmware version must be three dot-separated integers, such as 1.4.12. The
                // parses below only serve to throw on anything else, and their results are
                // discarded.
                string[] swver = this.SoftwareVersion.Split('.');
                if (swver.Length != 3) {
                    throw new DeviceCommunicationException("Can't parse firmware version");
                }
                int.Parse(swver[0]);    // should throw exception if invalid format
                int.Parse(swver[1], CultureInfo.InvariantCulture);
                int.Parse(swver[2], CultureInfo.InvariantCulture);

                numRealPixels = ReadInteger(CommandCodes.GetPixelCount);
                numDataValues = ReadInteger(CommandCodes.GetDataCount);
                firstDarkPixel = ReadInteger(CommandCodes.GetFirstDarkPixel);
                numDarkPixels = ReadInteger(CommandCodes.GetNumDarkPixels);
                firstRealPixel = ReadInteger(CommandCodes.GetFirstPixel);
                mirrorSpectrum = ReadInteger(CommandCodes.GetMirrorSpectrum) != 0;
                this.availableProcessingSteps = (SpectrometerProcessing)(1 + 2 + 8 + 0x40 + 0x80 + 0x100 + 0x800);
                this.defaultProcessingSteps = (SpectrometerProcessing)(1 + 8 + 0x40);
                this.ProcessingSteps = this.defaultProcessingSteps;
                // Limits arrive in microseconds and are stored in seconds; for example, 10 becomes
                // 1.0e-5 s. The ExposureTime setter checks new values against them.
                minExposureTime = 1.0e-6F * ReadInteger(CommandCodes.GetMinExposureTime);
                maxExposureTime = 1.0e-6F * ReadInteger(CommandCodes.GetMaxExposureTime);
                
                this.manufacturer = ReadString(CommandCodes.GetManufacturer);
                this.averaging = 1;
                exposureTime = ReadInteger(CommandCodes.GetExposureTime) * 1.0e-6F;
                // Must run after ModelName and SerialNo are known, because InitializePort builds
                // its light-intensity file name from them.
                InitializePort();
                // Default saturation level. The stored per-device value replaces it when that file
                // exists and parses; errors while reading the file are ignored.
                maxCcdValue = 65534;
                try {
                    string imname = Path.Combine(CalibratedSpectrometer.CalibrationDataPath, "MaxCCDValue-" + modelName + serialNo + ".dat");
                    if (File.Exists(imname)) {
                        maxCcdValue = int.Parse(File.ReadAllText(imname));
                    }
                }
                catch { }
                // Thread buffers are sized from numDataValues: two bytes per value for raw data,
                // one float per value for the running sum. threadExposureTime is zeroed so that a
                // device reporting status 0 before the first exposure reads as idle.
                threadBuffer = new byte[numDataValues * 2];
                threadNumValues = numDataValues;
                threadSpecBuffer = new float[threadNumValues];
                threadExposureTime = 0;
                // Base Open runs only after the buffers exist; the Reset command and calibration
                // loading follow it.
                base.Open();
                WriteCommand(CommandCodes.Reset);
                LoadUserCalibration();
                if (CanUseSensitivityCalibration) {
                    CalculateSensitivitySmoothing();
                }
            }
            catch {
                Close();
                throw;
            }
        }
        /// <summary>
        /// Clears pending USB data after a short pause, then calls CancelExposure and sends the
        /// device Reset command. WriteCommand throws if the device is closed.
        /// </summary>
        public void Reset() {
            lock (usb) {
                System.Threading.Thread.Sleep(10);
                usb.Purge();
            }
            CancelExposure();
            WriteCommand(CommandCodes.Reset);
            
        }
        /// <summary>
        /// Always marks the status Closed, but talks to the device only when it is open. It aborts
        /// the keep-alive thread, sends Bye while ignoring any error, and closes the transport. All
        /// of this happens under the usb lock, so no other thread is partway through a frame
        /// exchange at that moment.
        /// </summary>
        public override void Close() {
            SetStatus(SpectrometerStatus.Closed);
            if (isOpen) {
                lock (usb) {
                    if (LaserTimeoutThread != null) {
                        LaserTimeoutThread.Abort();
                        LaserTimeoutThread = null;
                    }
                    try {
                        WriteCommand(CommandCodes.Bye);
                    } catch { }
                    usb.Close();
                    isOpen = false;
                }
            }
        }
        /// <summary>
        /// Returns true only when the device was open and its path no longer appears in a fresh
        /// enumeration of the same transport type. It then marks the status Closed and closes the
        /// transport without sending Bye. A closed device always yields false.
        /// </summary>
        public override bool CheckDeviceRemoved() {
            if (!isOpen) {
                return false;
            }
            List<string> usbDevicePaths = new List<string>();
            if (usb is HidInterface) {
                foreach (string id in HidVendorProductIDs) {
                    usbDevicePaths.AddRange(HidInterface.GetUsbDevicePaths(id));
                }
            } else {
                // WinUSB paths are listed by interface class alone, with no ID filter.
                usbDevicePaths.AddRange(WinUsbInterface.GetUsbDevicePaths(null, interfaceClassGuid));
            }
            foreach (string i in usbDevicePaths) {
                if (i == devicePath) {
                    return false;
                }
            }
            SetStatus(SpectrometerStatus.Closed);
            usb.Close();
            isOpen = false;
            return true;
        }
        /// <summary>
        /// Tries a normal Open. If that fails, it opens the transport anyway, starts the base class
        /// and attempts a Reset, so the device can still be reached when its identity or setup
        /// checks fail.
        /// </summary>
        public void OpenForDebug() {
            try {
                this.Open();
            } catch {
                lock (usb) {
                    usb.Open();
                    base.Open();
                    isOpen = true;
                    try {
                        Reset();
                    } catch { }
                }
            }
        }
        /// <summary>
        /// Sends StartFirmwareUpdate with the given password, ignoring any error in the reply, then
        /// closes the transport without sending Bye. The status is set to Closed before the command
        /// goes out, and the device must already be open.
        /// </summary>
        public void StartBootloader(int password) {
            if (!this.isOpen) {
                throw new InvalidOperationException("Device connection is closed.");
            }
            SetStatus(SpectrometerStatus.Closed);
            try {
                WriteInteger(CommandCodes.StartFirmwareUpdate, password);
            } catch { }
            lock (usb) {
                usb.Close();
                isOpen = false;
            }
        }
        public void DeviceReset() {
            WriteCommand(CommandCodes.SystemReset);
        }
        /// <summary>
        /// Any failure, including a closed device, yields -1.
        /// </summary>
        public int DebugWatch {
            get {
                try {
                    return ReadInteger(CommandCodes.GetDebugWatch);
                }
                catch {
                    return -1;
                }
            }
        }
        /// <summary>
        /// Builds one line for each known key present in calibrIni, in a fixed order. Returns an
        /// empty string when no file was loaded or none of the keys exist.
        /// </summary>
        private string AdditionalInformation {
            get {
                string ret = "";
                if (calibrIni != null) {
                    string val = "";
                    if (calibrIni.TryGetValue("AccuAge", out val)) {
                        ret += "Battery date: " + val + Environment.NewLine;
                    }
                    if (calibrIni.TryGetValue("SpectroNr", out val)) {
                        ret += "Spectrometer s/n: " + val + Environment.NewLine;
                    }
                    if (calibrIni.TryGetValue("LaserNr", out val)) {
                        ret += "Laser s/n: " + val + Environment.NewLine;
                    }
                    if (calibrIni.TryGetValue("CustomerID", out val)) {
                        ret += "Customer ID: " + val + Environment.NewLine;
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// Both version strings are read from the device on every access, so the device must be
        /// open.
        /// </summary>
        public override string HardwareVersion {
            get { return ReadString(CommandCodes.GetHardwareVersion); }
        }
        public override string SoftwareVersion {
            get { return ReadString(CommandCodes.GetSoftwareVersion); }
        }
        /// <summary>
        /// Formats the parsed model number as "ID" plus four digits; for example, 6201 gives ID6201
        /// and 0 gives ID0000.
        /// </summary>
        public override string ModelID {
            get { return "ID" + model.ToString("0000", CultureInfo.InvariantCulture); }
        }
        public override bool CanReadTemperature {
            get { return canReadTemperature; }
        }
        public override float Temperature {
            get {
                float ret;
                lock (usb) {
                    ret = calcTemperature(ReadInteger(CommandCodes.GetTemperature));
                }
                return ret;
            }
        }
        /// <summary>
        /// Converts the reading to degrees Celsius. The count is scaled to a voltage over 1023
        /// steps of 3.3, turned into a resistance against 10e3, then passed through a logarithmic
        /// formula in kelvin, and 273.15 is subtracted. For example, a count of 512 gives U1 ≈
        /// 1.652 and R ≈ 10020, so log(R/10e3) ≈ 0.002 and the result is about 24.95. Counts of 0
        /// and 1023 both end at -273.15, through an infinite logarithm and an infinite resistance
        /// respectively.
        /// </summary>
        private float calcTemperature(int adval) {
            float U1 = (float)adval / 1023.0f * 3.3f;
            float R = 10e3f * U1 / (3.3f - U1);
            return 3428.0f * 298.15f / (3428.0f + (float)Math.Log((double)(R / 10e3f)) * 298.15f) - 273.15f;
        }
        /// <summary>
        /// Each flag is true when that calibration has no recorded temperature (NaN) or the current
        /// reading lies within 20 degrees of it, or within 12 for dark spectra. The result is true
        /// only if all four flags are. For example, with a calibration at 25 and a current reading
        /// of 38, darkSpectra fails (13 is not below 12) while the other three pass.
        /// </summary>
        public override bool CheckTemperature(out bool wavelengths, out bool nonlinearity, out bool darkSpectra, out bool sensitivity) {
            float temp = this.Temperature;
            wavelengths = float.IsNaN(this.calibrationTemperatureWavelengths) || Math.Abs(temp - this.calibrationTemperatureWavelengths) < 20;
            nonlinearity = float.IsNaN(this.calibrationTemperatureNonlinearity) || Math.Abs(temp - this.calibrationTemperatureNonlinearity) < 20;
            darkSpectra = float.IsNaN(this.calibrationTemperatureDarkSpectra) || Math.Abs(temp - this.calibrationTemperatureDarkSpectra) < 12;
            sensitivity = float.IsNaN(this.calibrationTemperatureSensitivity) || Math.Abs(temp - this.calibrationTemperatureSensitivity) < 20;
            return wavelengths && nonlinearity && darkSpectra && sensitivity;
        }
        public override float ExposureTime {
            get {
                return this.exposureTime;
            }
            // Allowed only while the host status is Idle and only within the limits read in Open.
            set {
                if (this.Status != SpectrometerStatus.Idle) {
                    throw new InvalidOperationException("Spectrometer is not idle");
                }
                if (value > this.maxExposureTime) {
                    throw new ArgumentOutOfRangeException("New exposure time is too large");
                }
                if (value < this.minExposureTime) {
                    throw new ArgumentOutOfRangeException("New exposure time is too small");
                }
                this.exposureTime = value;
                // The value is sent rounded to whole microseconds; for example, 0.0125 s is sent
                // as 12500.
                this.WriteInteger(CommandCodes.SetExposureTime, (int)Math.Round((double)(this.exposureTime * 1000000f)));
                OnExposureTimeChanged();
            }
        }
        /// <summary>
        /// Starts the first exposure, clears the running sum, and copies the current averaging and
        /// exposure time into the thread's own fields, so the averaging count for the spectrum in
        /// progress stays fixed. The minimum starts at 65536, above any 16-bit value, so the first
        /// pixel always lowers it.
        /// </summary>
        protected override void threadStartExposure(bool UseTrigger) {
            WriteCommand(CommandCodes.StartExposure);
            for (int i = 0; i < threadNumValues; i++) {
                threadSpecBuffer[i] = 0;
            }
            threadNumExposures = 0;
            threadAveraging = averaging;
            threadExposureTime = exposureTime;
            threadMaxLevel = 0;
            threadMinLevel = 65536;
        }
        protected override void threadCancelExposure() {
            WriteCommand(CommandCodes.CancelExposure);
        }
        /// <summary>
        /// Polled by the base thread. Device status 0 maps to Idle, 1 and 2 to Exposure, and 3
        /// reads out a spectrum; any other value throws. Each spectrum read out is added to the
        /// sum. Once threadAveraging spectra are summed, the result is queued and Idle is returned;
        /// otherwise a new exposure is started.
        /// </summary>
        protected override SpectrometerStatus threadReadStatusAndData(out bool NewSpectrumAvailable, out bool CanSleep) {
            NewSpectrumAvailable = false;
            CanSleep = false;
            int status = ReadInteger(CommandCodes.GetStatus);
            // Once an exposure time has been recorded since Open, a reported 0 is handled like
            // status 3 and the spectrum is read out.
            if (status == 0 && threadExposureTime != 0) {
                status = 3;
            }
            switch (status) {
                case 0:
                    // Status is the host-side status from the base class. Finding the device idle
                    // while the host status is above zero is reported as an interrupted exposure.
                    if (Status > 0) {
                        throw new InvalidOperationException("The exposure was interrupted.");
                    } else {
                        CanSleep = true;
                        return SpectrometerStatus.Idle;
                    }
                case 1:
                    return SpectrometerStatus.Exposure;
                case 2:
                    return SpectrometerStatus.Exposure;
                case 3:
                    byte[] Buffer = ReadData(CommandCodes.GetSpectrum);
                    int val;
                    // Pixel values are little-endian 16-bit pairs. Index 0 is skipped, copied from
                    // index 1 after the loop, and takes no part in the minimum or maximum. The
                    // reply must hold at least 2 × threadNumValues bytes.
                    for (int i = 1; i < threadNumValues; i++) {
                        val = Buffer[i * 2] + 256 * Buffer[i * 2 + 1];
                        threadSpecBuffer[i] += val;
                        if (val > threadMaxLevel) {
                            threadMaxLevel = val;
                        }
                        if (val < threadMinLevel) {
                            threadMinLevel = val;
                        }
                    }
                    threadSpecBuffer[0] = threadSpecBuffer[1];
                    threadNumExposures++;
                    if (threadNumExposures >= threadAveraging) {
                        SpectrumData data = new SpectrumData();
                        data.Spectrum = (float[])threadSpecBuffer.Clone();
                        data.ExposureTime = this.threadExposureTime;
                        data.Averaging = this.threadAveraging;
                        data.SaturationValue = maxCcdValue;
                        // Fraction of the range from the darkest pixel to saturation that the
                        // brightest pixel reaches, taken over all summed exposures. For example,
                        // min 1000, max 33767 and saturation 65534 give 32767 / 64534 ≈ 0.51.
                        data.LoadLevel = (float)(threadMaxLevel - threadMinLevel) / (float)(maxCcdValue - threadMinLevel);
                        if (canReadTemperature) {
                            data.Temperature = Temperature;
                        }
                        // The time stamp is set back by exposure time times averaging; for
                        // example, 0.1 s × 10 puts it 1 s before now.
                        data.TimeStamp = DateTime.Now - TimeSpan.FromSeconds((data.ExposureTime * data.Averaging));
                        // The queue is locked because other threads read it.
                        lock (spectraQueue) {
                            spectraQueue.Enqueue(data);
                        }
                        NewSpectrumAvailable = true;
                        CanSleep = true;
                        return SpectrometerStatus.Idle;
                    } else {
                        // More exposures are needed, so the next one starts at once and the sum
                        // keeps growing.
                        WriteCommand(CommandCodes.StartExposure);
                        return SpectrometerStatus.Exposure;
                    }
                default:
                    throw new Exception("Device status " + status.ToString() + " unknown");
            }
        }
        /// <summary>
        /// After the base calibration loads, searches every logical drive for a SCSI device whose
        /// vendor and product strings match the compared values, and reads the single .ini file in
        /// its root. Each line is split at its first colon into key and value. Keys CalA to CalD
        /// replace wavelength coefficients 0 to 3 and clear calibrationLoadError. Any error, such
        /// as a duplicate key or an unparsable number, leaves calibrIni null, but coefficients
        /// already set stay set.
        /// </summary>
        public override void LoadUserCalibration() {
            base.LoadUserCalibration();
            calibrIni = null;
            try {
                string[] Drives = Environment.GetLogicalDrives();
                foreach (string root in Drives) {
                    char driveLetter = root[0];
                    // This local serialNo hides the field of the same name.
                    string venID, proID, serialNo;
                    DeviceSupport.DriveTools.GetScsiDeviceIDs(driveLetter, out venID, out proID, out serialNo);
                    if (venID == "Microchp" && proID.TrimEnd() == "Mass Storage") {
                        string[] files = Directory.GetFiles(driveLetter + ":\\", "*.ini");
                        // A drive with no .ini file, or with more than one, is skipped. If several
                        // drives qualify, the last one read replaces calibrIni.
                        if (files.Length == 1) {
                            calibrIni = new Dictionary<string, string>();
                            string[] lines = File.ReadAllLines(files[0]);
                            foreach (string line in lines) {
                                int pos = line.IndexOf(":");
                                // Lines with no colon, or with a colon in first position, are
                                // ignored. A repeated key makes Add throw.
                                if (pos > 0) {
                                    calibrIni.Add(line.Substring(0, pos), line.Substring(pos + 1));
                                }
                            }
                            for (int i = 0; i < 4; i++) {
                                string val;
                                if (calibrIni.TryGetValue("Cal" + (char)('A' + i), out val)) {
                                    // Parsed with the invariant culture, so the decimal separator
                                    // is always a dot, whatever the system settings.
                                    this.wavelengthCoefficients[i] = double.Parse(val, CultureInfo.InvariantCulture);
                                }
                            }
                            this.calibrationLoadError = "";
                        }
                    }
                }
            } catch {
                this.calibrIni = null;
            }
        }
        /// <summary>
        /// Fetches device settings as 32-bit integers, passing the passcode as the parameter, and
        /// skips the first 4 bytes of the reply. The count comes from the whole reply at 60 bytes
        /// per frame, so padding is included; one frame gives 60 / 4 - 1 = 14 values.
        /// </summary>
        public int[] ReadSettings(int Passcode) {
            byte[] raw = ReadData(CommandCodes.GetDeviceSettings, Passcode);
            int[] ret = new int[raw.Length / 4 - 1];
            for (int i = 0; i < ret.Length; i++) {
                ret[i] = BitConverter.ToInt32(raw, i * 4 + 4);
            }
            return ret;
        }
        /// <summary>
        /// Lays out the settings after 4 zero bytes, matching the 4 bytes ReadSettings skips, and
        /// sends them with the passcode through WriteData. WriteData caps the block at 4096 bytes,
        /// so at most 1023 settings fit.
        /// </summary>
        public void WriteSettings(int Passcode, int[] Settings) {
            byte[] raw = new byte[Settings.Length * 4 + 4];
            for (int i = 0; i < Settings.Length; i++) {
                byte[] t = BitConverter.GetBytes(Settings[i]);
                raw[i * 4 + 4] = t[0];
                raw[i * 4 + 5] = t[1];
                raw[i * 4 + 6] = t[2];
                raw[i * 4 + 7] = t[3];
            }
            WriteData(CommandCodes.SetDeviceSettings, Passcode, raw);
        }
        /// <summary>
        /// One 4-bit configuration per pin, with pin 0 in the lowest nibble of the device's port
        /// word. 0 means input and any non-zero value counts as output.
        /// </summary>
        int[] portState;
        /// <summary>
        /// Reads the pin count and the port word, unpacks the nibbles, and pushes analog light
        /// intensities from a per-device ini file, or writes a template when that file is missing.
        /// It then starts the keep-alive thread when the device has pins. An error while reading
        /// the ports, or any light-step error other than an unknown-command reply, sets numIOPins
        /// to 0, and then no thread is started.
        /// </summary>
        private void InitializePort() {
            try {
                numIOPins = ReadInteger(CommandCodes.GetNumPorts);
                portState = new int[numIOPins];
                int config = ReadInteger(CommandCodes.GetPortConfig);
                lock (usb) {
                    // Saved for the keep-alive thread, under the same lock it takes.
                    laserTimeoutPortConfig = config;
                }
                for (int i = 0; i < numIOPins; i++) {
                    // For example, a word of 0x0F0 with three pins gives pin 0 = 0, pin 1 = 0xF
                    // and pin 2 = 0.
                    portState[i] = config & 0xF;
                    config >>= 4;
                }
                if (numIOPins > 0) {
                    try {
                        string fileName = "LightIntensities_" + base.ModelName;
                        // The serial number joins the file name only when it is present and
                        // contains no characters that are invalid in file names.
                        if (!string.IsNullOrEmpty(base.SerialNo) && base.SerialNo.IndexOfAny(Path.GetInvalidFileNameChars()) < 0) {
                            fileName += "_sn" + base.SerialNo;
                        }
                        fileName = Path.Combine(CalibratedSpectrometer.CalibrationDataPath, fileName + ".ini");
                        if (File.Exists(fileName)) {
                            IniFile ini = new IniFile(fileName);
                            for (int i = 0; i < numIOPins; i++) {
                                byte[] la = ReadData(CommandCodes.GetLightAssignment, i);
                                int type = BitConverter.ToInt32(la, 0);
                                // Only pins whose assignment type reads 2 take an intensity; the
                                // second integer in the reply is the largest allowed value.
                                if (type == 2) {
                                    int maxVal = BitConverter.ToInt32(la, 4);
                                    // A missing entry reads as -1 and leaves that light untouched.
                                    // A value above the maximum throws ArgumentException, which
                                    // the outer catch turns into numIOPins = 0.
                                    int val = ini.ReadInt("AnalogLightIntensities", "AnalogLight[" + i.ToString() + ']', -1);
                                    if (val >= 0) {
                                        if (val > maxVal) throw new ArgumentException("Intensity for analog light " + i + " is too large.");
                                        // Sends the pin, a fixed constant and the intensity as
                                        // three integers in one frame.
                                        WriteInteger(CommandCodes.SetAnalogLight, i, 0x56AA99AA, val);
                                    }
                                }
                            }
                        } else {
                            for (int i = 0; i < numIOPins; i++) {
                                byte[] la = ReadData(CommandCodes.GetLightAssignment, i);
                                int type = BitConverter.ToInt32(la, 0);
                                if (type == 2) {
                                    if (!Directory.Exists(CalibratedSpectrometer.CalibrationDataPath)) {
                                        Directory.CreateDirectory(CalibratedSpectrometer.CalibrationDataPath);
                                    }
                                    // The template is written at the first type-2 pin found, and
                                    // the loop then stops, so the file exists at the next Open.
                                    File.WriteAllText(fileName, "[AnalogLightIntensities]" + Environment.NewLine + "AnalogLight[0]=... (0...maxwert)" + Environment.NewLine + "...");
                                    break;
                                }
                            }
                        }
                    } catch (InvalidOperationException e) {
                        // An unknown-command reply from these light commands is tolerated, so the
                        // keep-alive thread still starts. The check matches the message text that
                        // ReceiveFrame builds.
                        if (!e.Message.StartsWith("Unknown command code")) throw;
                    }
                    LaserTimeoutThread = new System.Threading.Thread(LaserTimeoutLoop);
                    LaserTimeoutThread.Start();
                }
            } catch {
                numIOPins = 0;
            }
        }
        /// <summary>
        /// Keep-alive thread started by InitializePort and aborted by Close.
        /// </summary>
        private System.Threading.Thread LaserTimeoutThread;
        /// <summary>
        /// Port word that the keep-alive thread re-sends; it is only written under the usb lock.
        /// </summary>
        private int laserTimeoutPortConfig;
        
        /// <summary>
        /// Sets one pin to output (nibble 0xF) or input (0), rebuilds the port word, sends it, and
        /// updates the keep-alive copy. Any other configuration returns false and changes nothing.
        /// For example, pins 0xF, 0, 0xF give 0xF + (0 &lt;&lt; 4) + (0xF &lt;&lt; 8) = 0xF0F.
        /// </summary>
        public override bool SetIOPinConfiguration(int pin, SpectrometerIOConfiguration config) {
            if (pin < 0 || pin > (numIOPins - 1)) {
                throw new ArgumentOutOfRangeException("Port number out of range.");
            }
            switch (config) {
                case SpectrometerIOConfiguration.Output:
                    portState[pin] = 0xf;
                    break;
                case SpectrometerIOConfiguration.Input:
                    portState[pin] = 0x0;
                    break;
                default:
                    return false;
            }
            int val = 0;
            for (int i = 0; i < numIOPins; i++) {
                val += portState[i] << (4 * i);
            }
            WriteInteger(CommandCodes.SetPortConfig, val);
            lock (usb) {
                laserTimeoutPortConfig = val;
            }
            return true;
        }
        /// <summary>
        /// Any non-zero nibble reads as Output. The range check requires 0 &lt;= pin &lt;
        /// numIOPins.
        /// </summary>
        public override SpectrometerIOConfiguration GetIOPinConfiguration(int pin) {
            if (pin < 0 || pin > (numIOPins - 1)) {
                throw new ArgumentOutOfRangeException("Pin number out of range.");
            }
            if (portState[pin] > 0) {
                return SpectrometerIOConfiguration.Output;
            } else {
                return SpectrometerIOConfiguration.Input;
            }
        }
        /// <summary>
        /// Bit i is set when pin i is configured as output; for example, pins 0xF, 0, 0xF give
        /// 0b101 = 5.
        /// </summary>
        public override int IOPins {
            get {
                int ret = 0;
                for (int i = 0; i < numIOPins; i++) {
                    if (portState[i] > 0) {
                        ret += 1 << i;
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// While the transport reports open, re-sends the stored port word once per second whenever
        /// it is non-zero, holding the usb lock for the whole exchange. Any exception ends the
        /// thread, including the abort from Close.
        /// </summary>
        private void LaserTimeoutLoop() {
            try {
                while (usb.IsOpen) {
                    if (laserTimeoutPortConfig != 0) {
                        lock (usb) {
                            WriteInteger(CommandCodes.SetPortConfig, laserTimeoutPortConfig);
                        }
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            } catch { }
        }
        /// <summary>
        /// Sends a parameterless command and expects a single-frame acknowledgement: a
        /// remaining-frame count of 0 and a zero first payload byte. Holding the usb lock from
        /// write to read stops another thread from taking this reply.
        /// </summary>
        private void WriteCommand(CommandCodes Command) {
            if (!isOpen) {
                throw new InvalidOperationException("Device connection is closed.");
            }
            byte[] Buffer;
            lock (usb) {
                Buffer = new byte[frameSize];
                Buffer[3] = (byte)Command;
                usb.Write(Buffer);
                ReceiveFrame(Command, Buffer);
                if (Buffer[1] != 0) {
                    throw new DeviceCommunicationException("Unexpected FrameCount in device response");
                }
                if (Buffer[4] != 0) {
                    throw new DeviceCommunicationException("Unexpected data in device response");
                }
            }

        }
        /// <summary>
        /// Like WriteCommand, but the parameter fills payload bytes 4 to 7 in BitConverter's byte
        /// order.
        /// </summary>
        private void WriteInteger(CommandCodes Command, int Parameter) {

            if (!isOpen) {
                throw new InvalidOperationException("Device connection is closed.");
            }
            byte[] Buffer;
            lock (usb) {
                Buffer = new byte[frameSize];
                Buffer[3] = (byte)Command;
                byte[] t = BitConverter.GetBytes(Parameter);
                Buffer[4] = t[0];
                Buffer[5] = t[1];
                Buffer[6] = t[2];
                Buffer[7] = t[3];
                usb.Write(Buffer);
                ReceiveFrame(Command, Buffer);
                if (Buffer[1] != 0) {
                    throw new DeviceCommunicationException("Unexpected FrameCount in device response");
                }
                if (Buffer[4] != 0) {
                    throw new DeviceCommunicationException("Unexpected data in device response");
                }
            }
        }
        /// <summary>
        /// Three-parameter form: bytes 4 to 15 carry the parameters in order, with the same
        /// acknowledgement checks.
        /// </summary>
        private void WriteInteger(CommandCodes Command, int Parameter1, int Parameter2, int Parameter3)
        {

            if (!isOpen) {
                throw new InvalidOperationException("Device connection is closed.");
            }
            byte[] Buffer;
            lock (usb) {
                Buffer = new byte[frameSize];
                Buffer[3] = (byte)Command;
                byte[] t = BitConverter.GetBytes(Parameter1);
                Buffer[4] = t[0];
                Buffer[5] = t[1];
                Buffer[6] = t[2];
                Buffer[7] = t[3];
                t = BitConverter.GetBytes(Parameter2);
                Buffer[8] = t[0];
                Buffer[9] = t[1];
                Buffer[10] = t[2];
                Buffer[11] = t[3];
                t = BitConverter.GetBytes(Parameter3);
                Buffer[12] = t[0];
                Buffer[13] = t[1];
                Buffer[14] = t[2];
                Buffer[15] = t[3];
                usb.Write(Buffer);
                ReceiveFrame(Command, Buffer);
                if (Buffer[1] != 0) {
                    throw new DeviceCommunicationException("Unexpected FrameCount in device response");
                }
                if (Buffer[4] != 0) {
                    throw new DeviceCommunicationException("Unexpected data in device response");
                }
            }
        }
        /// <summary>
        /// Returns the first four payload bytes of a single-frame reply as an int. Unlike the write
        /// helpers, it does not require byte 4 to be zero.
        /// </summary>
        private int ReadInteger(CommandCodes Command) {

            if (!isOpen) {
                throw new InvalidOperationException("Device connection is closed.");
            }
            byte[] Buffer;
            int ret;
            lock (usb) {
                Buffer = new byte[frameSize];
                Buffer[3] = (byte)Command;
                usb.Write(Buffer);
                ReceiveFrame(Command, Buffer);
                if (Buffer[1] != 0) {
                    throw new DeviceCommunicationException("Unexpected FrameCount in device response");
                }
                ret = BitConverter.ToInt32(Buffer, 4);
            }
            return ret;
        }
        /// <summary>
        /// Returns the ASCII text from payload byte 4 up to the first zero byte; a zero at byte 4
        /// gives an empty string. If no zero byte follows byte 4, IndexOf returns -1 and GetString
        /// throws.
        /// </summary>
        private string ReadString(CommandCodes Command) {

            if (!isOpen) {
                throw new InvalidOperationException("Device connection is closed.");
            }
            byte[] Buffer;
            int len;
            string ret;
            lock (usb) {
                Buffer = new byte[frameSize];
                Buffer[3] = (byte)Command;
                usb.Write(Buffer);
                ReceiveFrame(Command, Buffer);
                if (Buffer[1] != 0) {
                    throw new DeviceCommunicationException("Unexpected FrameCount in device response");
                }
                len = Array.IndexOf<byte>(Buffer, 0, 4);
                ret = Encoding.ASCII.GetString(Buffer, 4, len - 4);
            }
            return ret;
        }

        /// <summary>
        /// Sends up to 4096 bytes spread over several frames. The first frame carries the parameter
        /// in bytes 4 to 7 and the first 56 data bytes; each later frame carries the next 60 bytes,
        /// zero-padded. Byte 1 counts down the frames still to follow and reaches 0 on the last
        /// one. A single acknowledgement is read after all frames are sent.
        /// </summary>
        private void WriteData(CommandCodes Command, int Parameter, byte[] Data) {
            if (!isOpen) {
                throw new InvalidOperationException("Device connection is closed.");
            }
            if (Data.Length > 4096) {
                throw new ArgumentOutOfRangeException("Too much data to send.");
            }
            lock (usb) {
                byte[] Buffer = new byte[frameSize];
                // Frames needed for the 4-byte parameter plus the data at 60 bytes per frame; for
                // example, 56 bytes gives 59 / 60 + 1 = 1, while 57 and 100 bytes give 2, and 0
                // bytes gives 1.
                int framenum = (Data.Length + 4 - 1) / 60 + 1;
                Buffer[3] = (byte)Command;
                byte[] t = BitConverter.GetBytes(Parameter);
                Buffer[4] = t[0];
                Buffer[5] = t[1];
                Buffer[6] = t[2];
                Buffer[7] = t[3];
                Array.Copy(Data, 0, Buffer, 8, Math.Min(56, Data.Length));
                Buffer[1] = (byte)(framenum - 1);
                usb.Write(Buffer);
                for (int i = 1; i < framenum; i++) {
                    for (int j = 0; j < 60; j++) {
                        if (i * 60 + j - 4 < Data.Length) {
                            // Frame i at payload offset j maps to data index 60 × i + j - 4,
                            // because the first frame held only 56 data bytes; frame 1 therefore
                            // starts at data index 56.
                            Buffer[j + 4] = Data[i * 60 + j - 4];
                        } else {
                            Buffer[j + 4] = 0;
                        }
                    }
                    Buffer[1] = (byte)(framenum - i - 1);
                    usb.Write(Buffer);
                }
                ReceiveFrame(Command, Buffer);
                if (Buffer[1] != 0) {
                    throw new DeviceCommunicationException("Unexpected FrameCount in device response");
                }
                if (Buffer[4] != 0) {
                    throw new DeviceCommunicationException("Unexpected data in device response");
                }
            }
        }
        /// <summary>
        /// Sends a command with one int parameter and collects a multi-frame reply. Byte 1 of the
        /// first frame says how many frames follow, and each later frame must count down by one to
        /// 0. The result holds 60 payload bytes per frame, padding included; for example, a byte 1
        /// of 2 means 3 frames and 180 bytes.
        /// </summary>
        private byte[] ReadData(CommandCodes Command, int Parameter) {
            if (!isOpen) {
                throw new InvalidOperationException("Device connection is closed.");
            }
            lock (usb) {
                byte[] Buffer = new byte[frameSize];
                Buffer[3] = (byte)Command;
                byte[] t = BitConverter.GetBytes(Parameter);
                Buffer[4] = t[0];
                Buffer[5] = t[1];
                Buffer[6] = t[2];
                Buffer[7] = t[3];
                usb.Write(Buffer);
                ReceiveFrame(Command, Buffer);
                int framenum = Buffer[1]+1;
                byte[] res = new byte[framenum * 60];
                Array.Copy(Buffer, 4, res, 0, 60);
                for (int i = 1; i < framenum; i++) {
                    ReceiveFrame(Command, Buffer);
                    if (Buffer[1] != framenum - i - 1) {
                        throw new DeviceCommunicationException("Unexpected FrameCount in frame " + (i + 1));
                    }
                    Array.Copy(Buffer, 4, res, i * 60, 60);
                }
                return res;
            }
        }
        /// <summary>
        /// Same multi-frame read as the overload above, for commands without a parameter;
        /// threadReadStatusAndData uses it to fetch spectra.
        /// </summary>
        private byte[] ReadData(CommandCodes Command) {
            if (!isOpen) {
                throw new InvalidOperationException("Device connection is closed.");
            }
            lock (usb) {
                byte[] Buffer = new byte[frameSize];
                Buffer[3] = (byte)Command;
                usb.Write(Buffer);
                ReceiveFrame(Command, Buffer);
                int framenum = Buffer[1] + 1;
                byte[] res = new byte[framenum * 60];
                Array.Copy(Buffer, 4, res, 0, 60);
                for (int i = 1; i < framenum; i++) {
                    ReceiveFrame(Command, Buffer);
                    if (Buffer[1] != framenum - i - 1) {
                        throw new DeviceCommunicationException("Unexpected FrameCount in frame " + (i + 1));
                    }
                    Array.Copy(Buffer, 4, res, i * 60, 60);
                }
                return res;
            }
        }
        /// <summary>
        /// Reads one frame into the caller's buffer and validates it. The echoed command byte must
        /// match, frame type 2 carries an error code in byte 4 that becomes an exception, and any
        /// type other than 1 is rejected. InitializePort relies on the "Unknown command code" text
        /// produced here.
        /// </summary>
        private void ReceiveFrame(CommandCodes Command, byte[] inoutbuffer) {
            usb.Read(inoutbuffer);
            if (inoutbuffer[3] != (byte)Command) {
                throw new DeviceCommunicationException("Command code in device response is wrong");
            }
            if (inoutbuffer[0] == 2) {
                string s = " (command code: 0x" + ((byte)Command).ToString("X2") + ')';
                switch (inoutbuffer[4]) {
                    case 1:
                        throw new InvalidOperationException("Unknown command code" + s);
                    case 2:
                        throw new ArgumentOutOfRangeException("Invalid parameter" + s);
                    case 3:
                        throw new InvalidOperationException("Invalid operation" + s);
                    case 4:
                        throw new InvalidOperationException("Function not supported" + s);
                    case 5:
                        throw new InvalidOperationException("Code invalid" + s);
                    case 6:
                        throw new DeviceCommunicationException("Communication error" + s);
                    default:
                        throw new InvalidOperationException("Unknown error code " + inoutbuffer[4].ToString() + " from device" + s);
                }
            }
            if (inoutbuffer[0] != 1) {
                throw new DeviceCommunicationException("Invalid FrameType " + inoutbuffer[0] + " in device response");
            }
        }
    }
}
