/*
 * Drives a spectrometer board reached through an FTDI interface: it finds boards by device ID,
 * opens and configures them with short text commands ended by a carriage return, and reads spectra
 * on the base class's exposure thread. WriteString expects the device to echo the command, while
 * ReadString expects a reply that does not start with "E:". threadStartExposure enters the ftdi
 * lock, and the finally block of threadReadStatusAndData leaves it, so no other command
 * interleaves with a spectrum transfer. Raw spectra are queued and then processed when
 * GetSpectrumData dequeues them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using RgbDriverKit;

namespace Waves
{
	public class SpectronicDevicesBoard: ThreadedCalibratedSpectrometer
	{
		private RgbDriverKit.FtdiInterface ftdi;
        private float exposureTime;
        
        /// <summary>
        /// Only builds objects for matching entries and does not open them, so the serial number
        /// and description come from the FTDI device list.
        /// </summary>
        public static SpectronicDevicesBoard[] SearchDevices()
        {
            List<SpectronicDevicesBoard> devs = new List<SpectronicDevicesBoard>();
            FtdiInterface.FT_DEVICE_LIST_INFO_NODE[] list = FtdiInterface.GetDevices();
            for (int i = 0; i < list.Length; i++)
                if (list[i].ID == VendorProductID)
                {
                    SpectronicDevicesBoard dev = new SpectronicDevicesBoard(list[i].SerialNumber, list[i].Description);
                    devs.Add(dev);
                }
            return devs.ToArray();
        }

		public string FtdiSerialNo { get; set; }


		public SpectronicDevicesBoard(string FTDISerialNo, string Description)
		{
			ftdi = new FtdiInterface(FTDISerialNo);
			FtdiSerialNo = FTDISerialNo;
			serialNo = FTDISerialNo;
			modelName = Description;
			manufacturer = "Spectronic Devices";
			minExposureTime = 0.001f;
            maxExposureTime = 60f;
			maxAveraging = 1024;
		}
        /// <summary>
        /// Compared with each listed device's ID in SearchDevices; only entries with an equal ID
        /// are returned.
        /// </summary>
        private const int VendorProductID = 0x04036006;
		/// <summary>
		/// Trailing pixel values read after each frame and discarded; 0 unless Open sees the 3803
		/// pixel count.
		/// </summary>
		private int dumpPixels;
		
		/// <summary>
		/// Identity rests only on the FTDI serial number, not on the model name or calibration.
		/// </summary>
		public override bool IsSameDeviceAs(Device OtherDevice)
		{
			if (!(OtherDevice is SpectronicDevicesBoard)) return false;
			if ((OtherDevice as SpectronicDevicesBoard).FtdiSerialNo != FtdiSerialNo) return false;

			return true;
		}

        /// <summary>
        /// isOpen is set before the first command because ReadString and WriteString return without
        /// doing anything while it is false.
        /// </summary>
        public override void Open()
        {
            Close();

            lock (ftdi)
            {
                ftdi.BaudRate = 115200;
                ftdi.Open();
                isOpen = true;
            }

            try
            {
                // The "T" reply must have exactly three fields, used as pixel count, ADC bits and
                // clock speed; an empty reply from a closed port splits to zero fields and is
                // rejected.
                string[] devinfo = ReadString("T").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (devinfo.Length != 3) throw new Exception("Unknown device");
                dumpPixels = 0;
                pixelCount = int.Parse(devinfo[0]);
                // Example: the device reports 3803, so pixelCount becomes 3648 and the remaining
                // 3803 - 3648 = 155 values are read and dropped per frame.
                if (pixelCount == 3803) // Some devices (Sahara) always return array size of 3803 instead of 3648
                {
                    dumpPixels = 155;
                    pixelCount = 3648;
                }

                numRealPixels = pixelCount;
                numDataValues = pixelCount;
                availableProcessingSteps = SpectrometerProcessing.WavelengthCalibration |
                    SpectrometerProcessing.Denoise |
                    SpectrometerProcessing.DarkCorrection |
                    SpectrometerProcessing.IntensityCalibration |
                    SpectrometerProcessing.CorectNonlinearity;

                defaultProcessingSteps = SpectrometerProcessing.WavelengthCalibration |
                    SpectrometerProcessing.Denoise |
                    SpectrometerProcessing.DarkCorrection;

                ProcessingSteps = defaultProcessingSteps;

                WriteString("E1");
                WriteString("F0");

                // The ADC bit count gives the full-scale value: 12 bits gives 4095, 16 bits gives
                // 65535.
                maxCcdValue = (1 << int.Parse(devinfo[1])) - 1;

                // Two bytes per pixel, matching the byte pairs parsed in threadReadStatusAndData.
                threadBuffer = new byte[numDataValues * 2];
                threadNumValues = numDataValues;
                threadSpecBuffer = new float[threadNumValues];

                // Call base class implementation first, so default processing steps are applied
                base.Open();

                // Reset device
                Averaging = 1;
                ExposureTime = 0.1f;

                LoadUserCalibration();

                // The flag file is read case-insensitively, so "Yes" written by MirrorSpectrum
                // matches; any I/O failure leaves mirroring off.
                try
                {
                    string mfile = System.IO.Path.Combine(CalibratedSpectrometer.CalibrationDataPath, "MirrorSpectrum-" + modelName + serialNo + ".dat");
                    mirrorSpectrum = false;
                    if (System.IO.File.Exists(mfile)) if (System.IO.File.ReadAllText(mfile).ToLower() == "yes")
                        {
                            mirrorSpectrum = true;
                        }
                }
                catch
                {
                }

                if (CanUseSensitivityCalibration)
                    CalculateSensitivitySmoothing();
            }
            catch
            {
                // Any failure after the port opened closes it again before rethrowing, so isOpen
                // does not stay true for a half-configured device.
                Close();
                throw;
            }
        }

        public override void Close()
		{
			// Status becomes Closed even when the port was never open.
			SetStatus(SpectrometerStatus.Closed);
			if (isOpen)
			{
                lock (ftdi)
                {
                    ftdi.Close();
                    isOpen = false;
                }
			}
		}

        /// <summary>
        /// Reports removal once, when the interface has closed underneath while isOpen is still
        /// true; it then clears isOpen so later calls return false.
        /// </summary>
        public override bool CheckDeviceRemoved()
        {
            if (!isOpen) return false;
            lock (ftdi)
            {
                if (!ftdi.IsOpen)
                {
                    SetStatus(SpectrometerStatus.Closed);
                    isOpen = false;
                    return true;
                }
            }
            return false;
        }
		
		public bool MirrorSpectrum 
		{
			get { return mirrorSpectrum; }
			set 
			{ 
				// Persists to the same file Open reads, so the setting survives reopening for this
				// model and serial number.
				System.IO.File.WriteAllText(System.IO.Path.Combine(CalibratedSpectrometer.CalibrationDataPath, "MirrorSpectrum-" + modelName + serialNo + ".dat"), value ? "Yes" : "No");
				mirrorSpectrum = value;
			}
		}
		
		private string AdditionalInformation
		{
			get 
			{
				string[] devinfo = ReadString("T").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				return "Pixel count reported from device: " + devinfo[0] + System.Environment.NewLine +
					"ADC resolution: " + devinfo[1] + " bits" + System.Environment.NewLine +
					"Clock speed: " + devinfo[2];
			}
		}

		#region Implementation of Spectrometer

		public override float ExposureTime 
		{
			get { return exposureTime; }
			set 
			{
                // Example: 0.0004 s is raised to 0.001 s and sent as "I1"; 0.1 s becomes "I100",
                // because the value is converted to milliseconds rounded half up.
                if (Status != SpectrometerStatus.Idle) throw new Exception("Spectrometer is not idle");
                if (value > maxExposureTime) throw new Exception("New exposure time is too large");
				if (value < minExposureTime)
					exposureTime  = minExposureTime;
				else
					exposureTime = value; 
				WriteString("I" + ((int)(exposureTime * 1000 + 0.5f)).ToString());
				OnExposureTimeChanged(); 
			}
		}
		
		public override int Averaging
		{
			get { return averaging; }
			set
			{
				// Accepted range is 1 to maxAveraging (1024 from the constructor).
				if (value > maxAveraging) throw new ArgumentOutOfRangeException("Averaging is too large");
				if (value < 1) throw new ArgumentOutOfRangeException("Averaging must be positive");
				averaging = value;
				WriteString("R" + averaging.ToString());
				OnAveragingChanged();
			}
		}

		/// <summary>
		/// Copies settings so the queued spectrum is labelled with the values in force when the
		/// exposure started. The lock is released here only if the write fails.
		/// </summary>
		protected override void threadStartExposure(bool UseTrigger)
		{
			threadAveraging = averaging;
			threadExposureTime = exposureTime;

            Monitor.Enter(ftdi);
            try { ftdi.Write("S\r"); }
            catch { Monitor.Exit(ftdi); throw; }
		}

		protected override void threadCancelExposure()
		{
		}

		byte[] threadBuffer;
		int threadNumValues;
		private int maxCcdValue;
        protected override SpectrometerStatus threadReadStatusAndData(out bool NewSpectrumAvailable, out bool CanSleep)
		{
			if (Status == SpectrometerStatus.Idle)
			{
				CanSleep = true;
				NewSpectrumAvailable = false;
				return SpectrometerStatus.Idle;
			}

			try
			{
				// Wait for spectrometer to finish (but only for a limited amount of time)
                DateTime t = DateTime.Now;
                // Example: 0.1 s exposure with averaging 10 allows (0.1 + 0.05) × 10 + 1 = 2.5 s.
                // ReadLine runs after the loop even if no byte has arrived.
                TimeSpan maxWait = TimeSpan.FromSeconds((exposureTime + 0.05f) * averaging + 1);
                while (ftdi.BytesToRead == 0 && DateTime.Now - t < maxWait)
                    System.Threading.Thread.Sleep(10);

				string replystr = ReadLine();
				// "E:S" is the device's error reply to the start command and is reported as a
				// missing trigger.
				if (replystr == "E:S")
					throw new Exception("Trigger not set.");
				if (replystr != "DONE")
					throw new Exception("Device does not say it's 'Done'");
				
				// Each spectrum needs a new array because the previous one was handed to a queued
				// SpectrumData; reusing it would overwrite spectra not yet dequeued.
				threadSpecBuffer = new float[threadNumValues];
				uint maxVal = 0;
				
				// Read data from spectrometer and average
				for (int avgloop = 0; avgloop < threadAveraging; avgloop++)
				{
					// Retrieve data from spectrometer
					ftdi.Write("G\r");

                    t = DateTime.Now;
					// Each frame must fully arrive within 500 ms of its "G" request.
					while (ftdi.BytesToRead < pixelCount * 2)
                    {
						System.Threading.Thread.Sleep(1);
                        if (DateTime.Now - t > TimeSpan.FromMilliseconds(500))
                            throw new Exception("Spectrum transfer timeout (only " + ftdi.BytesToRead + " bytes tranferred)");
                    }
					
					ftdi.Read(threadBuffer, numDataValues * 2);
					uint val;
					for (int i = 0; i < threadNumValues; i++)
					{
						// Big-endian pairs: bytes 0x12, 0x34 give 4660. The buffer holds the sum
						// over all averaged frames, while maxVal tracks the highest single
						// reading.
						val = threadBuffer[i*2] * (uint)(256) + threadBuffer[i*2+1];
						threadSpecBuffer[i] += val;
						if (val > maxVal) maxVal = val;
					}

					// Handle unreaded pixels after last saturated pixel (Sahara SP300 models will return 3803 Pixels instead of 3648)
					if (dumpPixels > 0) 
					{
						// This wait shares the 500 ms limit that started with the frame's request.
						while (ftdi.BytesToRead < dumpPixels * 2)
						{
							System.Threading.Thread.Sleep(1);
                            if (DateTime.Now - t > TimeSpan.FromMilliseconds(500))
                                throw new Exception("Spectrum transfer timeout (only " + ftdi.BytesToRead + " bytes tranferred)");
                        }

						// The extra values overwrite the start of threadBuffer only after that
						// frame has been summed.
						ftdi.Read(threadBuffer, dumpPixels * 2);
					}
				}
				
				// Package spectrum and place into spectra queue
				SpectrumData s = new SpectrumData();
				s.Spectrum = threadSpecBuffer;
				s.ExposureTime = threadExposureTime;
				s.Averaging = threadAveraging;
				s.SaturationValue = maxCcdValue;
				// Example: a peak of 3276 with a 4095 full scale gives a load level of about 0.8.
				s.LoadLevel = (float)maxVal / maxCcdValue;
				// The timestamp is moved back by the whole acquisition time: 0.1 s × 10 = 1 s
				// before now.
				s.TimeStamp = DateTime.Now - TimeSpan.FromSeconds(s.ExposureTime * s.Averaging);
				
				lock (spectraQueue)
				{
					spectraQueue.Enqueue(s);
				}
			}
			finally
			{
				Monitor.Exit(ftdi);
			}

			NewSpectrumAvailable = true;
			CanSleep = true;
			return SpectrometerStatus.Idle;
		}

		public override SpectrumData GetSpectrumData()
		{
			// Surfaces an exception raised on the exposure thread to the caller.
			if (Status == SpectrometerStatus.ExceptionInExposureThread)
				throw exposureThreadException;

			SpectrumData s;
			lock (spectraQueue)
			{
				if (spectraQueue.Count == 0) throw new InvalidOperationException("No data to read.");
				s = (SpectrumData)spectraQueue.Dequeue();
			}

			// Processing order is fixed: mirror, nonlinearity, dark, bad pixels, then intensity,
			// applied to the dequeued spectrum.
			if (mirrorSpectrum)
				DoMirrorSpectrum(s.Spectrum);
			
			DoCorrectNonlinearity(s);
			DoCorrectDark(s);
			DoRemoveTemporaryBadPixels(s);
			DoIntensityCalculation(s);
			
			loadLevel = s.LoadLevel;
			timeStamp = s.TimeStamp;
			
			return s;
		}

		#endregion
		
		#region Serial I/O

        private string ReadString(string Command)
        {
            string str;

            lock (ftdi)
            {
                if (!isOpen) return "";

                ftdi.Write(Command + "\r");
                str = ReadLine();
                // A reply beginning with "E:" is the device's error form and becomes an exception
                // that includes the command.
                if (str[0] == 'E' && str[1] == ':')
                    throw new Exception("Error sending command " + Command + " (reply: " + str + ')');
            }
            return str;
        }
		
		private void WriteString (string Command)
		{
            string str;
            lock (ftdi)
            {
                if (!isOpen) return;

                ftdi.Write(Command + "\r");
                str = ReadLine();
                // The reply must equal the command exactly; the echo is the device's only
                // acknowledgement.
                if (str != Command)
                    throw new Exception("Wrong echo sending command " + Command + ": " + str);
            }
		}
		
		/// <summary>
		/// Reads one byte at a time until a carriage return, which is not returned; for example
		/// "DONE\r" gives "DONE". More than 255 bytes without one throws.
		/// </summary>
		private string ReadLine ()
		{ 
            byte[] oneByte = new byte[1];
			byte[] readBuffer = new byte[256];
			int readBufferIndex = 0;
			do
			{
				ftdi.Read(oneByte, 1);
				if (oneByte[0] == '\r') return System.Text.Encoding.ASCII.GetString(readBuffer, 0, readBufferIndex);
				readBuffer[readBufferIndex] = oneByte[0];
				readBufferIndex++;
			} while (readBufferIndex < 255);
			throw new Exception("Line to be read exceeds maximum of 256 bytes.");
		}

    #endregion
    }
}
