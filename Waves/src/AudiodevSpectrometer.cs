using System;
using System.Collections.Generic;
using System.Text;
using RgbDriverKit;
using System.Management;
using System.IO.Ports;
using System.IO;
using System.Threading;

namespace Waves
{
	/// <summary>
	/// An Audiodev spectrometer.
	/// </summary>
	public class AudiodevSpectrometer : CalibratedSpectrometer, ITemperatureControlled
    {
        #region Imports

        private enum CommandCodes
        {
            StartMeasurement    = 0x40,   // @
            ReadData            = 0x49,   // I
            ParamRead           = 0x4F,   // O
            ParamWrite          = 0x4E    // N
        }

        private enum ParameterID
        {
            // General device parameters
            Geraetetyp              = 0,    // 16
            Bezeichnung             = 1,    // 16
            Seriennummer            = 2,    // 16 readonly
            HardwareVersion         = 3,    // 8  readonly
            SoftwareVersion         = 4,    // 8  readonly
            Besonderheiten          = 5,    // 16
            Baudrate                = 6,    // 2  readonly
            CpuFrequenz             = 7,    // 2  readonly
            SoftwareSwitches        = 8,    // 16

            // Image data manager
            AnzahlKanaele           = 0x20, // 1  readonly
            AnzahlPixel             = 0x21, // 2  readonly
            Zeilentyp               = 0x22, // 1  readonly
            AdcBits                 = 0x23, // 1  readonly
            MinIntegrationszeit     = 0x24, // 4  readonly
            MaxIntegrationszeit     = 0x25, // 4  readonly

            // Spectrometer Commands
            Integrationszeit        = 0x8020, // 4
            Triggermode             = 0x8021, // 1
            Startpix                = 0x8023, // 2
            AnzahlMessungen         = 0x8024, // 2
            NumPix                  = 0x8025, // 2
            Sensitivity             = 0x8026, // 1
            Mittelung               = 0x8027, // 1
            TimestampConfig         = 0x8028, // 1
            FrameCounterConfig      = 0x8029, // 1

            // Other spectrometer functions
            UseFirstSpectrum        = 0x8035, // 1

            // Temperature sensors
            Temperatur1             = 0x400, // readonly
            Temperatur2             = 0x401, // readonly

            SollTemperatur          = 0x404, // 1
            TecStatus               = 0x405, // 1 readonly
            ArrayTemperature        = 0x801D // 4 readonly
        }

        #endregion    // Imports



		#region Variables

		/// <summary>
		/// Communication port the device is connected to.
		/// </summary>
		SerialPort port;

		/// <summary>
		/// Integration time in seconds.
		/// </summary>
		float exposureTime;

        /// <summary>
        /// Target temperature of the sensor.
        /// </summary>
        byte targetTemperature;

        /// <summary>
        /// Current state of the spectrometer.
        /// </summary>
        SpectrometerStatus status = SpectrometerStatus.Disconnected;

        /// <summary>
        /// Maximum value a pixel can take.
        /// </summary>
        int maxCcdValue = 65535;

        /// <summary>
        /// Buffer for the frame head of the communication protocol.
        /// </summary>
        byte[] frameHead = new byte[8];

        #endregion    // Variables



        #region Public Constructor and Initialization

        /// <summary>
        /// Find all supported spectrometers.
        /// </summary>
        /// <returns>
        /// Array of device objects of all supported spectrometers.
        /// </returns>
        public static AudiodevSpectrometer[] SearchDevices()
		{
            List<AudiodevSpectrometer> devices = new List<AudiodevSpectrometer>();

            using (ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Ports are matched by their Windows caption: "AudioDev USB Spektrometer
                    // (COM5)" yields "COM5". Captions without "(COM" are skipped, and no port is
                    // opened here.
                    string caption = queryObj["Caption"].ToString();
                    if (caption.StartsWith("AudioDev USB Spektrometer"))
                    {
                        int index = caption.IndexOf("(COM");
                        if (index >= 0)
                        {
                            string port = caption.Substring(index + 1).TrimEnd(')');
                            devices.Add(new AudiodevSpectrometer(port));
                        }
                    }
                }
            }

            return devices.ToArray();
        }



        /// <summary>
		/// Create an object representing a given Audiodev spectrometer.
		/// </summary>
		/// <param name="PortName">
		/// Name of the serial port the device is connected to.
		/// </param>
		public AudiodevSpectrometer(string PortName)
		{
			this.portName = PortName;
            this.modelName = "Audiodev USB Spektrometer";
            this.manufacturer = "Audiodev";

            // These limits apply until Open replaces them with the values read from the device.
            this.minExposureTime = 20E-6f;
			this.maxExposureTime = 60.0f;
            this.maxAveraging = 65535;
		}
        
        #endregion    // Constructor and Initialization



		#region Public Spectrometer Interface

        /// <summary>
        /// Check whether this device is the same as a given one.
        /// </summary>
        /// <param name="OtherDevice">
        /// Device to compare this one to.
        /// </param>
        /// <returns>
        /// True if both device objects represent the same device.
        /// </returns>
        public override bool IsSameDeviceAs(Device OtherDevice)
        {
            if (!(OtherDevice is AudiodevSpectrometer)) return false;
            // Two objects count as the same device only when they use the same port name.
            if ((OtherDevice as AudiodevSpectrometer).PortName != this.portName)
                return false;
            return true;
        }



		/// <summary>
		/// Open the spectrometer.
		/// </summary>
		public override void Open()
		{
			// Open the device
			Close();
			// Close runs first, so any earlier port of this object is released.
			OpenPort(PortName);
			// isOpen must be true before the first read, because SendReceiveData throws on a
			// closed connection.
			isOpen = true;

			try
			{
				// Get device information
                string hwType = ReadString(CommandCodes.ParamRead, ParameterID.Geraetetyp, 16);
                // Any other device type ends Open, and the catch below closes the port again.
                if (hwType != "SPECTROMETER") throw new InvalidOperationException("Device is not a spectrometer.");

                string model = ReadString(CommandCodes.ParamRead, ParameterID.Bezeichnung, 16);
                // An empty name keeps the model name set in the constructor.
                if (model != "") this.modelName = model.Trim();

                this.serialNo = ReadString(CommandCodes.ParamRead, ParameterID.Seriennummer, 16).Trim();

                this.numDataValues = ReadWord(CommandCodes.ParamRead, ParameterID.AnzahlPixel);
                this.numRealPixels = this.numDataValues;

                // The device reports times in microseconds, so 20 becomes 20E-6 s. These values
                // replace the constructor limits.
                this.minExposureTime = (float)ReadDword(CommandCodes.ParamRead, ParameterID.MinIntegrationszeit) * 1E-6f;
                this.maxExposureTime = (float)ReadDword(CommandCodes.ParamRead, ParameterID.MaxIntegrationszeit) * 1E-6f;
                this.exposureTime = (float)ReadDword(CommandCodes.ParamRead, ParameterID.Integrationszeit) * 1E-6f;
                this.averaging = ReadWord(CommandCodes.ParamRead, ParameterID.Mittelung);

                this.targetTemperature = (byte)ReadByte(CommandCodes.ParamRead, ParameterID.SollTemperatur);

                this.availableProcessingSteps = SpectrometerProcessing.AutoWhiteBalance | SpectrometerProcessing.Sensitivity | SpectrometerProcessing.Interpolation | SpectrometerProcessing.Despike;
                this.defaultProcessingSteps = SpectrometerProcessing.Sensitivity | SpectrometerProcessing.Interpolation | SpectrometerProcessing.Despike;
                this.ProcessingSteps = defaultProcessingSteps;

                this.status = SpectrometerStatus.Idle;

                this.LoadUserCalibration();
                try
                {
                    // The file name uses modelName and serialNo, so it must be built after both
                    // are read. Only the text "yes", in any case, turns mirroring on. A missing or
                    // unreadable file leaves it off.
                    string path = System.IO.Path.Combine(CalibrationDataPath, "MirrorSpectrum-" + modelName + serialNo + ".dat");
                    mirrorSpectrum = false;
                    if (File.Exists(path) && File.ReadAllText(path).ToLower() == "yes")
                        mirrorSpectrum = true;
                }
                catch { }
                if (CanUseSensitivityCalibration) this.CalculateSensitivitySmoothing();
            }
			catch
			{
				// Close resets isOpen and the state, so a failed Open leaves the object
				// Disconnected and rethrows the original exception.
				Close();
				throw;
			}
		}



		/// <summary>
		/// Close the spectrometer.
		/// </summary>
		public override void Close()
		{
			if (isOpen)
			{
				try
				{
					ClosePort();
				}
				catch
				{
					// Port is already closed
				}
				isOpen = false;
			}
            // The state becomes Disconnected even when the port was not open.
            this.status = SpectrometerStatus.Disconnected;
		}


        /// <summary>
        /// Flag to set if the spectrum is mirrored by the firmware.
        /// </summary>
        public bool MirrorSpectrum
        {
            get { return mirrorSpectrum; }
            set
            {
                // The file is written before the flag changes, so a failed write leaves the flag
                // as it was.
                File.WriteAllText(Path.Combine(CalibrationDataPath, "MirrorSpectrum-" + modelName + serialNo + ".dat"), value ? "Yes" : "No");
                mirrorSpectrum = value;
            }
        }

		/// <summary>
		/// Version of the device hardware.
		/// </summary>
		public override string HardwareVersion
		{
			get 
			{
                return ReadString(CommandCodes.ParamRead, ParameterID.HardwareVersion, 8);
			}
		}



		/// <summary>
		/// Firmware version of the device.
		/// </summary>
		public override string SoftwareVersion
		{
			get 
			{
				return ReadString(CommandCodes.ParamRead, ParameterID.SoftwareVersion, 8);
			}
		}


        /// <summary>
        /// Get additional information about the device.
        /// </summary>
        string AdditionalInformation
        {
            get
            {
                string additionalinfo = ReadString(CommandCodes.ParamRead, ParameterID.Besonderheiten, 16);
                float temp2 = ReadFloat(CommandCodes.ParamRead, ParameterID.Temperatur2);

                if (additionalinfo == "") additionalinfo = "keine";

                string swswitch = ReadString(CommandCodes.ParamRead, ParameterID.SoftwareSwitches, 16);
                return "Besonderheiten: " + additionalinfo + Environment.NewLine +
                    "Baudrate: " + ReadWord(CommandCodes.ParamRead, ParameterID.Baudrate) + " kbps oder Mbps" + Environment.NewLine +
                    "CPU Frequenz: " + ReadWord(CommandCodes.ParamRead, ParameterID.CpuFrequenz) + " MHz" + Environment.NewLine +
                    "CPU Temperatur: " + ReadFloat(CommandCodes.ParamRead, ParameterID.Temperatur1).ToString("0.0") + " °C" + Environment.NewLine +
                    "Software switches: " + swswitch + Environment.NewLine +
                    "Kanäle: " + ReadByte(CommandCodes.ParamRead, ParameterID.AnzahlKanaele) + Environment.NewLine +
                    "Trigger mode: " + ReadByte(CommandCodes.ParamRead, ParameterID.Triggermode) + Environment.NewLine +
                    "Start pixel: " + ReadWord(CommandCodes.ParamRead, ParameterID.Startpix) + Environment.NewLine +
                    "Number of pixels: " + ReadWord(CommandCodes.ParamRead, ParameterID.NumPix) + Environment.NewLine +
                    "Sensitivity: " + ReadByte(CommandCodes.ParamRead, ParameterID.Sensitivity) + Environment.NewLine +
                    "Externer Temperatursensor: " + (float.IsNaN(temp2) ? "not present" : temp2.ToString("0.0") + " °C") + Environment.NewLine +
                    "TEC status: " + TemperatureControlStatus;
            }
        }



		/// <summary>
		/// Check whether the device can read its temperature sensor.
		/// </summary>
		/// <remarks>
		/// If this value is false, reading the Temperature property
		/// will always return 25 °C.
		/// </remarks>
		public override bool CanReadTemperature
		{
			get { return true; }
		}



		/// <summary>
		/// Current temperature of the sensor in degree Celsius.
		/// </summary>
		public override float Temperature
		{
			get
			{
                return ReadFloat(CommandCodes.ParamRead, ParameterID.ArrayTemperature);
			}
		}


		/// <summary>
		/// Check whether calibration temperatures match current temperature.
		/// </summary>
        /// <param name="wavelengths">
        /// Output parameter. Gets set to true if wavelength calibration is OK.
        /// </param>
        /// <param name="nonlinearity">
        /// Output parameter. Gets set to true if nonlinearity correction is OK.
        /// </param>
        /// <param name="darkSpectra">
        /// Output parameter. Gets set to true if dark spectra are OK.
        /// </param>
        /// <param name="sensitivity">
        /// Output parameter. Gets set to true if sensitivity calibration is OK.
        /// </param>
		/// <returns>
		/// True if all calibrations were recorded in a temperature range
        /// that is close to the current temperature.</returns>
		public override bool CheckTemperature(out bool wavelengths, out bool nonlinearity, out bool darkSpectra, out bool sensitivity)
		{
			float currentTemperature = Temperature;
			// NaN means no calibration temperature was stored, and it counts as a match. Dark
			// spectra allow 12 °C and the rest 20 °C: with a calibration at 25 °C, 36 °C still
			// passes for dark spectra but 38 °C does not.
			wavelengths = float.IsNaN(calibrationTemperatureWavelengths) ? true :
				(Math.Abs(currentTemperature - calibrationTemperatureWavelengths) < 20.0f);
			nonlinearity = float.IsNaN(calibrationTemperatureNonlinearity) ? true :
				(Math.Abs(currentTemperature - calibrationTemperatureNonlinearity) < 20.0f);
			darkSpectra = float.IsNaN(calibrationTemperatureDarkSpectra) ? true :
				(Math.Abs(currentTemperature - calibrationTemperatureDarkSpectra) < 12.0f);
			sensitivity = float.IsNaN(calibrationTemperatureSensitivity) ? true :
				(Math.Abs(currentTemperature - calibrationTemperatureSensitivity) < 20.0f);
			// True only when all four checks pass.
			if (wavelengths && nonlinearity && darkSpectra) return sensitivity;
			return false;
		}

		#endregion    // Public Spectrometer Interface



		#region Specific Spectrometer Control

		/// <summary>
		/// Integration time in seconds.
		/// </summary>
		/// <remarks>
		/// If the value is set lower than the minimum exposure time, it is
		/// automatically set to the minimum. If the value is larger than the
		/// maximum exposure time, an error is returned.
		/// 
		/// Spectrometer must be idle when calling this function.
		/// </remarks>
		public override float ExposureTime
		{
			get
			{
				return exposureTime;
            }
			set
			{
				// Status is read through the property, which may finish a pending measurement
				// before the check.
				if (Status != SpectrometerStatus.Idle)
					throw new Exception("Spectrometer is not idle");
				if (value > maxExposureTime)
					throw new Exception("New exposure time is too large");
				if (value < minExposureTime)
					exposureTime = minExposureTime;
				else
					exposureTime = value;
                // The time is sent in whole microseconds, rounded: 0.0123456 s becomes 12346.
                // Values below the minimum are raised to it rather than rejected.
                WriteDword(CommandCodes.ParamWrite, ParameterID.Integrationszeit, (uint)(exposureTime*1E6f + 0.5f));
                OnExposureTimeChanged();
			}
		}


        /// <summary>
		/// Averaging mode.
		/// </summary>
		/// <remarks>
		/// Averaging can be adjusted between 1 and the maximum
		/// averaging of the device.<br />
		/// 
		/// Be aware that heavy averaging requires additional
		/// measuring time depending on the integration time.
		/// As a guideline, the time needed for averaging is
		/// Averaging * (IntegrationTime + 10 ms).
		/// </remarks>
		public override int Averaging
		{
			get
			{
				return averaging;
			}
			set
			{
                // Only 1 to maxAveraging is accepted. A rejected value leaves both the stored
                // value and the device unchanged.
                if (value > maxAveraging)
                    throw new ArgumentOutOfRangeException("Averaging is too large");
                if (value < 1)
                    throw new ArgumentOutOfRangeException("Averaging must be positive");
                averaging = value;
                WriteWord(CommandCodes.ParamWrite, ParameterID.Mittelung, (ushort)averaging);
                OnAveragingChanged();
			}
		}


        /// <summary>
        /// Start recording a spectrum.
        /// </summary>
        public override void StartExposure()
        {
            try
            {
                frameHead[0] = 0xaa;
                frameHead[1] = (byte)CommandCodes.StartMeasurement;
                frameHead[2] = 0;
                frameHead[3] = 0;
                frameHead[4] = 0;
                frameHead[5] = 0;
                frameHead[6] = 0;
                // With all other fields zero, the byte sum of bytes 1 to 6 equals the command
                // code. The reply is read later by Status, so this call returns while the device
                // is measuring.
                frameHead[7] = frameHead[1];
                port.Write(frameHead, 0, 8);
                status = SpectrometerStatus.Recording;
                // A new SpectrumData is created for each exposure with the settings in effect at
                // the start. Status fills in the samples later.
                currentSpectrum = new SpectrumData();
                currentSpectrum.ExposureTime = this.exposureTime;
                currentSpectrum.Averaging = this.averaging;
                currentSpectrum.TimeStamp = DateTime.Now;
            }
            catch
            {
                // If the write fails, the state becomes Error and no spectrum is kept.
                status = SpectrometerStatus.Error;
                currentSpectrum = null;
                throw;
            }
        }


        /// <summary>
        /// Cancel any recording or transfer currently in progress.
        /// </summary>
        public override void CancelExposure()
        {
            if (status == SpectrometerStatus.Disconnected) return;

            // A running measurement is waited for, so its reply is consumed before any later
            // command. The spectrum is then dropped.
            if (status == SpectrometerStatus.Recording)
                WaitForReadout();

            else status = SpectrometerStatus.Idle;

            currentSpectrum = null;
        }


        /// <summary>
        /// Wait for the device to finish the current measurement.
        /// </summary>
        private void WaitForReadout()
        {
            if (Status != SpectrometerStatus.Recording) return;
            // Allows each averaged exposure plus 10 ms, plus a 2 s margin: 0.1 s with averaging 10
            // gives 3.1 s. On timeout the state becomes Error, which also ends the loop.
            TimeSpan timeout = TimeSpan.FromSeconds((double)((currentSpectrum.ExposureTime + 0.01f) * currentSpectrum.Averaging + 2.0f));
            DateTime StartTime = DateTime.Now;
            // Each read of Status may consume the reply and fetch the spectrum.
            while (Status == SpectrometerStatus.Recording)
            {
                Thread.Sleep(10);
                if (DateTime.Now - StartTime > timeout)
                {
                    status = SpectrometerStatus.Error;
                    return;
                }
            }
        }



        /// <summary>
        /// Number of spectra available.
        /// </summary>
        public override int AvailableSpectra
        {
            get
            {
                // At most one spectrum is held, and none while a measurement is still running.
                if (currentSpectrum == null ||
                    status == SpectrometerStatus.Recording) return 0;
                return 1;
            }
        }



		/// <summary>
		/// Check if available data are ready for readout.
		/// </summary>
		public override SpectrometerStatus Status
		{
			get
			{
                // A started measurement answers with an 8-byte head, so nothing is read until all
                // 8 bytes are waiting. Reading this property is what moves the state from
                // Recording to Idle and fills currentSpectrum.
                if (status == SpectrometerStatus.Recording && port.BytesToRead > 7)
                {
                    port.Read(frameHead, 0, 8);
                    if (frameHead[0] != 0xaa) throw new DeviceCommunicationException("Syncbyte is " + frameHead[0] + " instead of 0xAA.");
                    // The checksum byte equals the command byte only because the address and
                    // length fields of this reply head are zero.
                    if (frameHead[7] != frameHead[1]) throw new DeviceCommunicationException("Incorrect checksum in reply from device.");
                    if (frameHead[1] == 0) throw new Exception("Error after starting measurement.");
                    if (frameHead[1] != (byte)CommandCodes.StartMeasurement) throw new DeviceCommunicationException("Incorrect command code in reply from device.");

                    // Read actual spectrum
                    status = SpectrometerStatus.Idle;
                    // status is already Idle here, so the WaitForReadout inside SendReceiveData
                    // returns at once instead of re-entering this getter. The reply holds two
                    // bytes per pixel, so 2048 pixels request 4096 bytes, sent as 0x00, 0x10.
                    int numBytes = numDataValues * 2;
                    byte[] Data = SendReceiveData((byte)CommandCodes.ReadData, 0, new byte[] { (byte)(numBytes & 0xff), (byte)(numBytes >> 8) });
                    float[] s = new float[numDataValues];
                    float maxValue = float.MinValue;
                    for (int i = 0; i < numDataValues; i++)
                    {
                        // Samples are 16-bit, low byte first: the bytes 0x34, 0x12 give 4660.
                        s[i] = Data[i * 2] + 256 * Data[i * 2 + 1];
                        if (s[i] > maxValue) maxValue = s[i];
                    }
                    currentSpectrum.Spectrum = s;
                    currentSpectrum.SaturationValue = maxCcdValue;
                    // LoadLevel is the largest sample divided by 65535, so a peak of 32768 gives
                    // about 0.5.
                    currentSpectrum.LoadLevel = maxValue / maxCcdValue;
                    currentSpectrum.Temperature = Temperature;
                }

                return status;
			}
		}


        /// <summary>
        /// Get the recorded spectrum.
        /// </summary>
        /// <returns>
        /// Spectrum data of the last measurement.
        /// </returns>
        public override SpectrumData GetSpectrumData()
        {
            return base.GetSpectrumData();
        }

		#endregion    // Specific Spectrometer Control



		#region Temperature Control

        /// <summary>
		/// Read the actual temperature of the thermoelement.
		/// </summary>
		public float ActualTemperature
		{
			get
			{
				return Temperature;
			}
        }
        
        /// <summary>
		/// Check whether the target temperature can be changed.
		/// </summary>
		/// <remarks>
		/// The target temperature can not be changed when the device
		/// reports that no temperature controller is present.
		/// </remarks>
		public bool CanSetTargetTemperature
		{
			get
			{
                int config = ReadByte(CommandCodes.ParamRead, ParameterID.TecStatus);
                // TecStatus bit 0x08 set means no temperature controller is present.
                return (config & 0x08) == 0;
            }
		}

		/// <summary>
		/// Target temperature.
		/// </summary>
		/// <remarks>
		/// The value must lie between MinTemperature and MaxTemperature.
		/// </remarks>
		public float TargetTemperature
		{
			get
            {
                return targetTemperature;
            }
			set
			{
                // The value is rounded to whole degrees before the range check: 49.6 becomes 50
                // and passes, while 50.5 becomes 51 and fails.
                byte temp = (byte)(value + 0.5f);
                if (temp < this.MinTemperature || temp > this.MaxTemperature)
                    throw new ArgumentOutOfRangeException("Target temperature out of range.");
                WriteByte(CommandCodes.ParamWrite, ParameterID.SollTemperatur, (byte)temp);
                // The cached value changes only after the device has accepted the write.
                targetTemperature = temp;
                if (TargetTemperatureChanged != null)
                    TargetTemperatureChanged(this, EventArgs.Empty);
			}
		}

        /// <summary>
		/// Event occurring when the target temperature was changed.
		/// </summary>
		public event EventHandler TargetTemperatureChanged;

        /// <summary>
        /// Minimum allowed temperature.
        /// </summary>
        public float MinTemperature
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Maximum allowed temperature.
        /// </summary>
        public float MaxTemperature
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// Default temperature.
        /// </summary>
        public float DefaultTemperature
        {
            get
            {
                return 10;
            }
        }


        /// <summary>
		/// Check whether the target temperature was reached.
		/// </summary>
		public bool TargetTemperatureReached
		{
			get 
			{
                int config = ReadByte(CommandCodes.ParamRead, ParameterID.TecStatus);
                // Bit 0x80 is cleared once the target temperature is reached.
                return (config & 0x80) == 0;
            }
        }

		/// <summary>
		/// Switch the Peltier power supply for standalone temperature regulation on.
		/// </summary>
		/// <remarks>
		/// If this property is set true, the device will perform temperature regulation
		/// on its own and keep the thermoelement temperature close to the target
		/// temperature.
		/// </remarks>
		public bool TemperatureControlEnabled
		{
			get
			{
				int config = ReadByte(CommandCodes.ParamRead, ParameterID.TecStatus);
				return ((config & 0x01) > 0);
			}
			set
			{
                int config = ReadByte(CommandCodes.ParamRead, ParameterID.TecStatus);
                if (value)
                    config = (config & 0xFE) | 0x01;
                else
                    config &= 0xFE;
                WriteByte(CommandCodes.ParamWrite, ParameterID.TecStatus, (byte)config);
			}
		}

        /// <summary>
        /// String describing current temperature control status.
        /// </summary>
        public string TemperatureControlStatus
        {
            get
            {
                int config = ReadByte(CommandCodes.ParamRead, ParameterID.TecStatus);
                // The raw byte is shown in hex, followed by the decoded bits. Bit 0x80 is not
                // listed.
                string statusString = "0x" + config.ToString("X2") + ": " + (((config & 0x01) == 0) ? "Off" : "On");
                if ((config & 0x02) != 0) statusString += ", reference error";
                if ((config & 0x04) != 0) statusString += ", hardware error";
                if ((config & 0x08) != 0) statusString += ", not present";
                if ((config & 0x10) != 0) statusString += ", temperature ADC not present";
                if ((config & 0x20) != 0) statusString += ", temperature read error";
                return statusString;
            }
        }

		#endregion	// Temperature Control



		#region Private Communication Methods

		/// <summary>
		/// Open the serial port the spectrometer is connected to.
		/// </summary>
		/// <param name="portname"></param>
		private void OpenPort(string portname)
		{
			port = new SerialPort();
            port.PortName = portname;
			port.Open();
			// The stream's finalizer is suppressed while the port is open. ClosePort re-registers
			// it before closing, so the two calls must stay paired.
			GC.SuppressFinalize(port.BaseStream);
		}


		/// <summary>
		/// Close the serial port.
		/// </summary>
		private void ClosePort()
		{
			GC.ReRegisterForFinalize(port.BaseStream);
            port.Close();
		}


        /// <summary>
        /// Send a command array to the device and read see what it has to say about it.
        /// </summary>
        /// <param name="Command">
        /// Command code to send.
        /// </param>
        /// <param name="Address">
        /// 24 bit address field of the frame head.
        /// </param>
        /// <param name="DataToSend">
        /// Parameter array.
        /// </param>
        /// <returns>
        /// Data replied by the device.
        /// </returns>
        private byte[] SendReceiveData(byte Command, int Address, byte[] DataToSend)
        {
            if (!isOpen) throw new Exception("Device connection is closed.");
            // A pending measurement reply must be consumed first, or its 8-byte head would be
            // taken as the reply to this command.
            WaitForReadout();

            byte checksum = 0;
            frameHead[0] = 0xaa;
            frameHead[1] = Command;
            frameHead[2] = (byte)(Address & 0xff);
            frameHead[3] = (byte)((Address >> 8) & 0xff);
            frameHead[4] = (byte)((Address >> 16) & 0xff);
            // A null DataToSend is sent as a zero length field with no data bytes.
            int length = ((DataToSend == null) ? 0 : DataToSend.Length);
            frameHead[5] = (byte)(length & 0xff);
            frameHead[6] = (byte)((length >> 8) & 0xff);
            port.Write(frameHead, 0, 7);
            // The checksum is the byte sum, modulo 256, of head bytes 1 to 6 and all data bytes;
            // the sync byte is not included. Example: command 0x4F, address 0x21, length 2 and
            // data 2, 0 give 0x74.
            for (int i = 1; i < 7; i++) checksum += (byte)(frameHead[i]);
            if (length > 0)
            {
                port.Write(DataToSend, 0, length);
                for (int i = 0; i < length; i++) checksum += (byte)(DataToSend[i]);
            }
            // The sync byte has already been sent, so byte 0 of the buffer is reused to send the
            // checksum.
            frameHead[0] = checksum;
            port.Write(frameHead, 0, 1);

            // Expected output is a 7-byte frame head
            checksum = 0;
            DateTime timeoutStart = DateTime.Now;
            // This 2 s limit covers only the reply head. The data loop below waits on port.Read.
            while (port.BytesToRead < 7)
            {
                Thread.Sleep(1);
                if (DateTime.Now - timeoutStart > TimeSpan.FromSeconds(2.0)) throw new DeviceCommunicationException("Communication timeout.");
            }
            // The reply head has the same 7-byte layout, with its length field low byte first.
            port.Read(frameHead, 0, 7);
            if (frameHead[0] != 0xaa) throw new DeviceCommunicationException("Syncbyte is " + frameHead[0] + " instead of 0xAA.");

            // Check for consistency
            length = frameHead[5] + 256 * frameHead[6];
            for (int i = 1; i < 7; i++) checksum += (byte)(frameHead[i]);

            // Check if the device sent the data we requested
            byte[] Data = new byte[length];
            int bytesRead = 0;
            // port.Read may return fewer bytes than asked for, so it is repeated until the whole
            // reply has arrived.
            while (bytesRead < length)
                bytesRead += port.Read(Data, bytesRead, length - bytesRead);
            for (int i = 0; i < length; i++) checksum += Data[i];

            if (port.ReadByte() != checksum) throw new DeviceCommunicationException("Incorrect checksum in reply from device.");
            // A command code of 0 marks an error reply. With no data, the device rejected the
            // checksum of the request; otherwise Data[0] holds the code of the failed command. The
            // reply checksum is checked first, so a corrupted reply is reported as such.
            if (frameHead[1] == 0)
            {
                if (length == 0) throw new DeviceCommunicationException("Device detected checksum error.");
                throw new Exception("Error after sending command " + Data[0] + ".");
            }
            if (frameHead[1] != Command) throw new DeviceCommunicationException("Incorrect command code in reply from device (0x" + frameHead[1].ToString("X2") + " instead of 0x" + Command.ToString("X2") + ").");

            return Data;
        }


        /// <summary>
        /// Send a command to the device that does not return data.
        /// </summary>
        /// <param name="Command">
        /// Command code to send.
        /// </param>
        private void SendCommand(CommandCodes Command)
        {
            SendReceiveData((byte)Command, 0, null);
        }


        /// <summary>
        /// Read a string parameter from the device.
        /// </summary>
        /// <param name="Command">
        /// Command code.
        /// </param>
        /// <param name="Address">
        /// 24 bit address.
        /// </param>
        /// <param name="Length">
        /// Maximum length of the string.
        /// </param>
        /// <returns></returns>
        private string ReadString(CommandCodes Command, ParameterID Address, int Length)
        {
            // A read request carries the wanted reply length as two bytes, low byte first.
            // Trailing NULs of a padded string are removed, and an empty reply gives an empty
            // string.
            byte[] data = SendReceiveData((byte)Command, (int)Address, new byte[] { (byte)(Length & 0xff), (byte)(Length >> 8) });
            string str = System.Text.Encoding.ASCII.GetString(data);
            return str.TrimEnd('\0');
        }


        /// <summary>
        /// Read a 16-bit number from the device.
        /// </summary>
        /// <param name="Command">
        /// Command code.
        /// </param>
        /// <param name="Address">
        /// 24 bit address.
        /// </param>
        /// <returns>
        /// Issued number.
        /// </returns>
        private int ReadWord(CommandCodes Command, ParameterID Address)
        {
            byte[] data = SendReceiveData((byte)Command, (int)Address, new byte[] { 2, 0 });
            // BitConverter throws when the reply is shorter than the requested size.
            return BitConverter.ToUInt16(data, 0);
        }


        /// <summary>
        /// Read a 32-bit number from the device.
        /// </summary>
        /// <param name="Command">
        /// Command code.
        /// </param>
        /// <param name="Address">
        /// 24 bit address.
        /// </param>
        /// <returns>
        /// Issued number.
        /// </returns>
        private uint ReadDword(CommandCodes Command, ParameterID Address)
        {
            byte[] data = SendReceiveData((byte)Command, (int)Address, new byte[] { 4, 0 });
            return BitConverter.ToUInt32(data, 0);
        }


        /// <summary>
        /// Read an 8-bit number from the device.
        /// </summary>
        /// <param name="Command">
        /// Command code.
        /// </param>
        /// <param name="Address">
        /// 24 bit address.
        /// </param>
        /// <returns>
        /// Issued number.
        /// </returns>
        private int ReadByte(CommandCodes Command, ParameterID Address)
        {
            byte[] data = SendReceiveData((byte)Command, (int)Address, new byte[] { 1, 0 });
            return data[0];
        }


        /// <summary>
        /// Read a single float point number from the device.
        /// </summary>
        /// <param name="Command">
        /// Command code.
        /// </param>
        /// <param name="Address">
        /// 24 bit address.
        /// </param>
        /// <returns>
        /// Issued number.
        /// </returns>
        private float ReadFloat(CommandCodes Command, ParameterID Address)
        {
            byte[] data = SendReceiveData((byte)Command, (int)Address, new byte[] { 4, 0 });
            // An empty reply gives NaN rather than an exception. AdditionalInformation shows that
            // as a sensor that is not present.
            if (data.Length == 0) return float.NaN;
            return BitConverter.ToSingle(data, 0);
        }


        /// <summary>
        /// Write a 16-bit number to the device.
        /// </summary>
        /// <param name="Command">
        /// Command code.
        /// </param>
        /// <param name="Address">
        /// 24 bit address.
        /// </param>
        /// <param name="Value">
        /// Number to send to the device.
        /// </param>
        private void WriteWord(CommandCodes Command, ParameterID Address, ushort Value)
        {
            // BitConverter writes in machine byte order, which matches the low-byte-first order
            // used when reading on little-endian hosts.
            SendReceiveData((byte)Command, (int)Address, BitConverter.GetBytes(Value));
        }


        /// <summary>
        /// Write a 32-bit number to the device.
        /// </summary>
        /// <param name="Command">
        /// Command code.
        /// </param>
        /// <param name="Address">
        /// 24 bit address.
        /// </param>
        /// <param name="Value">
        /// Number to send to the device.
        /// </param>
        private void WriteDword(CommandCodes Command, ParameterID Address, uint Value)
        {
            SendReceiveData((byte)Command, (int)Address, BitConverter.GetBytes(Value));
        }


        /// <summary>
        /// Write an 8-bit number to the device.
        /// </summary>
        /// <param name="Command">
        /// Command code.
        /// </param>
        /// <param name="Address">
        /// 24 bit address.
        /// </param>
        /// <param name="Value">
        /// Number to send to the device.
        /// </param>
        private void WriteByte(CommandCodes Command, ParameterID Address, byte Value)
        {
            SendReceiveData((byte)Command, (int)Address, new byte[] { Value });
        }

        #endregion    // Private Communication Methods
    }
}
