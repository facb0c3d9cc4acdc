/*
 * Drives a family of USB spectrometers found by three vendor/product ID strings, on top of the
 * Qstick base class, and adds a pixel replacement table and a per-pixel wavelength table. These
 * tables come from an XML calibration file, from the calibration data read back from the device,
 * or from identity defaults. SerializeCalibrationData appends them to the base calibration record.
 * DoAdjustOffset uses the replacement table to reorder raw pixels into wavelength order while it
 * subtracts a dark offset, and GetWavelengths returns the matching table. A nested class carries a
 * line-based auxiliary channel over the same USB connection in 64-byte command frames, locking the
 * shared usb object for each exchange.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using ScienceKit;
using RgbDriverKit;

namespace Waves
{
    public class NodNanoStick : Qstick
    {   
        /// <summary>
        /// For output index i, in ascending wavelength order, this holds the raw pixel index to
        /// read. It is kept the same length as nodWavelengths and numRealPixels.
        /// </summary>
        private int[] nodReplacementTable;
        private double[] nodWavelengths;
        private auxInterfaceClass auxInterface;

        /// <summary>
        /// Builds a candidate for every device path under every ID and keeps those with a non-empty
        /// model name. The constructor blanks the name for prototype-ID devices whose serial number
        /// is out of range, so those are left out.
        /// </summary>
        public static NodNanoStick[] SearchDevices()
        {
            List<NodNanoStick> Instances = new List<NodNanoStick>();
            foreach (string id in VendorProductIDs)
            {
                string[] DeviceList = WinUsbInterface.GetUsbDevicePaths(id, interfaceClassGuid);
                foreach(string path in DeviceList)
                {
                    NodNanoStick candidate = new NodNanoStick(path);
                    if (candidate.ModelName != "")
                        Instances.Add(candidate);
                }
            }

            return Instances.ToArray();
        }

        
        public NodNanoStick(string DevicePath)
            : base(DevicePath)
        {
            this.supportedDeviceIDs = new int[] { 7203, 7102 };
            this.auxInterface = new auxInterfaceClass(this.usb);
            // Paths are compared in upper case because VendorProductIDs uses mixed case. PID_A0CA
            // maps to model 7102, and every other path maps to 7203.
            if (DevicePath.ToUpper().Contains("VID_276E&PID_90CD"))
            {
                int serialno = 10;
                // Only serial numbers 1 to 8 count as a prototype: "3" passes, while "12" or
                // non-numeric text gives an empty model name.
                if (int.TryParse(serialNo, out serialno) && serialno < 9 && serialno > 0)
                {
                    this.manufacturer = "Nano Optic Devices";
                    this.modelName = "NOD spectrometer prototype";
                }
                else
                    this.modelName = "";
                this.model = 7203;
            }
            else
                if (DevicePath.ToUpper().Contains("VID_276E&PID_A0CA"))
                    this.model = 7102;
                else
                    this.model = 7203;
        }

        /// <summary>
        /// Equality is by serial number, and only against another NodNanoStick. A null argument
        /// throws instead of returning false.
        /// </summary>
        public override bool IsSameDeviceAs(Device OtherDevice)
        {
            if(OtherDevice==null)
                throw new NullReferenceException();
            if (!(OtherDevice is NodNanoStick))
                return false;
            return ((NodNanoStick)OtherDevice).SerialNo == this.serialNo;
        }

        public override void Open()
        {
            // Purge throws unless the USB connection reports open, so it must run after base.Open.
            // It clears any stale auxiliary data.
            base.Open();
            this.auxInterface.Purge();
        }

        private static string[] VendorProductIDs = {"Vid_276E&Pid_A0CD", "Vid_276E&Pid_90CD", "Vid_276E&Pid_A0CA"};
        private static Guid interfaceClassGuid = new Guid("{061C8487-23FF-439F-9771-62B45BB64B39}");

        #region XML support

        /// <summary>
        /// One calibration row: raw pixel number, its wavelength, and its sensitivity denominator.
        /// </summary>
        struct PixelLambdaSens
        {
            public int Pixel;
            public double Lambda;
            public double Sens;
            public PixelLambdaSens(int p, double l, double s)
            {
                this.Pixel = p;
                this.Lambda = l;
                this.Sens = s;
            }
        }

        /// <summary>
        /// Load spectrum calibration data from XML file supplied by NOD
        /// SIDE EFFECT: Updates the following properties:
        ///    NumRealPixels
        ///    wavelengths
        ///    sensitivityCalibration
        /// </summary>
        /// <param name="Filename">Path to the file</param>
        public void LoadXmlCalibrationFile(string Filename)
        {
            // Any failure loads the user calibration back instead: a missing element, a number
            // that fails to parse, or fewer than two rows.
            try
            {
                XDocument doc = XDocument.Load(Filename);
                var q = from b in doc.Descendants("loadabledata").Descendants("cal").Descendants("calibr")
                        select b;
                List<PixelLambdaSens> cal = new List<PixelLambdaSens>(4000);
                foreach (var element in q)
                {
                    int pixel = int.Parse(element.Element("pixelnumber").Value);
                    cal.Add(new PixelLambdaSens(pixel,
                                                double.Parse(element.Element("wavelength").Value, CultureInfo.InvariantCulture),
                                                double.Parse(element.Element("denominator").Value, CultureInfo.InvariantCulture)
                                               )
                           );
                }

                if (cal.Count < 2)
                    throw new Exception("File does not seem to contain spectrum data.");

                // After sorting, the output order follows wavelength. For example, rows (pixel 5,
                // 500) and (pixel 3, 400) give table [3, 5] and wavelengths [400, 500].
                cal.Sort(delegate(PixelLambdaSens x, PixelLambdaSens y)
                {
                    return x.Lambda.CompareTo(y.Lambda);
                });

                this.numRealPixels = cal.Count;
                this.nodReplacementTable = new int[this.numRealPixels];
                this.nodWavelengths = new double[this.numRealPixels];
                this.sensitivityCalibration = new float[this.numRealPixels];
                for (int i = 0; i < this.numRealPixels; i++)
                {
                    this.nodReplacementTable[i] = cal[i].Pixel;
                    this.nodWavelengths[i] = cal[i].Lambda;
                    this.sensitivityCalibration[i] = (float)cal[i].Sens;
                }
                base.DarkInit(0);
                // Dark and nonlinearity temperatures are marked NaN, and sensitivity and
                // wavelength temperatures are set to 25. The result is then persisted with
                // SaveUserCalibration.
                this.calibrationTemperatureDarkSpectra = Single.NaN;
                this.calibrationTemperatureNonlinearity = Single.NaN;
                this.calibrationTemperatureSensitivity = 25;
                this.calibrationTemperatureWavelengths = 25;
                this.SaveUserCalibration();
            }
            catch { this.LoadUserCalibration(); }
            // Runs on both the success and the fallback path.
            this.ProcessingSteps = processingSteps;
        }
        #endregion

        /// <summary>
        /// With OffsetCorrect, the offset is the mean of the dark pixels after dividing by
        /// averaging. The spectrum is then rebuilt in replacement-table order with that offset
        /// subtracted. Without it, values are only divided in place and keep raw order, and the
        /// offset stays 0.
        /// </summary>
        protected override void DoAdjustOffset(SpectrumData spdata)
        {
            float offset = 0;
            float rmserror = 0;
            float[] spectrum = spdata.Spectrum;
            int averaging=spdata.Averaging;
            if ((this.ProcessingSteps & SpectrometerProcessing.OffsetCorrect) != 0)
            {
                if (numDarkPixels > 0)
                {
                    float acc = 0;
                    float accsq = 0;
                    for (int i = firstDarkPixel; i < firstDarkPixel + this.numDarkPixels; i++)
                    {
                        float intensity = spectrum[i] / averaging;

                        acc += intensity;
                        accsq += intensity * intensity;
                    }
                    offset = acc / this.numDarkPixels;

                    if (this.numDarkPixels > 1)
                    {
                        // This is the sample variance (Σx² − (Σx)²/n)/(n−1). Dark values 10 and 12
                        // give acc 22 and accsq 244, so (244 − 242)/1 = 2, with a standard
                        // deviation of about 1.41 and an offset of 11. Negative results from float
                        // rounding are clamped to 0.
                        rmserror = (accsq - acc * acc / this.numDarkPixels) / (this.numDarkPixels - 1);
                        if (rmserror < 0)
                            rmserror = 0;
                        else
                            rmserror = (float)Math.Sqrt(rmserror);

                        // A new offset within one standard deviation of the previous one is
                        // averaged with it. With previous 10.5, |0.5/1.41| < 1 gives 10.75. When
                        // rmserror is 0, the ratio is infinite or NaN, the test fails, and the new
                        // offset is used unchanged.
                        if (Math.Abs((offset - previousOffset) / rmserror) < 1)
                            offset = (offset + previousOffset) / 2;
                    }
                    previousOffset = offset;
                }

                // The output has numRealPixels entries, which can differ from the raw spectrum
                // length.
                float[] processedSpectrum = new float[this.numRealPixels];

                for (int i = 0; i < this.numRealPixels; i++)
                    processedSpectrum[i] = spectrum[nodReplacementTable[i]] / averaging - offset;

                spdata.Spectrum = processedSpectrum;
                spdata.AppliedProcessingSteps |= SpectrometerProcessing.OffsetCorrect;
            }
            else
            {
                int len = spectrum.Length;
                for (int i = 0; i < len; i++)
                    spectrum[i] = spectrum[i] / averaging;
            }

            // The saturation level drops by the subtracted offset. A result at or below zero
            // throws.
            spdata.SaturationValue = spdata.SaturationValue - offset;
            if (spdata.SaturationValue <= 0)
                throw new InvalidOperationException("Invalid saturation value.");
            return;
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, when the pixel count matches numRealPixels.
        /// Otherwise it returns a 1-based ramp, for example [1, 2, 3] for three pixels. The base
        /// result is used only when no table exists.
        /// </summary>
        public override double[] GetWavelengths()
        {
            if (this.nodWavelengths != null)
                if (this.pixelCount == this.numRealPixels)
                    return this.nodWavelengths;
                else
                {
                    double[] wavelength = new double[this.pixelCount];
                    for (int i = 0; i < this.pixelCount; i++)
                        wavelength[i] = i + 1;
                    return wavelength;
                }
            else
                return base.GetWavelengths();
        }

        /// <summary>
        /// Serialize calibration data
        /// </summary>
        protected override byte[] SerializeCalibrationData(ushort Version)
        {
            //new calibr.dat format: 515
            byte[] wdata = base.SerializeCalibrationData(515);

            //append pixel replacement table and wavelength data
            int cursor = wdata.Length;
            //Add pixel replacement table
            Array.Resize(ref wdata, cursor + this.numRealPixels * 6);
            // The tail is 6 bytes per pixel: first all 2-byte indices, then all 4-byte float
            // wavelengths. If either table is missing, the tail is zero-filled. The Version
            // argument is ignored; the base record is always written as 515, which is 0x203.
            if (this.nodReplacementTable != null && this.nodWavelengths != null)
            {
                for (int i = 0; i < this.numRealPixels; i++)
                {
                    // Low byte first, so index 300 becomes 44, 1. Only indices below 65536
                    // survive.
                    wdata[cursor++] = (byte)(this.nodReplacementTable[i] % 256);
                    wdata[cursor++] = (byte)(this.nodReplacementTable[i] / 256);
                }
                //Add wavelength table
                for (int i = 0; i < this.numRealPixels; i++)
                {
                    // Wavelengths are narrowed to float, so precision beyond single precision is
                    // lost.
                    Buffer.BlockCopy(BitConverter.GetBytes((float)this.nodWavelengths[i]), 0, wdata, cursor, 4);
                    cursor += 4;
                }
            }
            else
                for (int i = 0; i < this.numRealPixels * 6; i++)
                    wdata[cursor++] = 0;

            // The cursor must land exactly at the end of the resized buffer.
            if (cursor != wdata.Length)
                throw new Exception("Internal error: calibration data size mismatch.");
            return wdata;
        }

        /// <summary>
        /// Parse calibration data received from device
        /// SIDE EFFECT: Updates the following properties:
        ///    NumRealPixels
        ///    wavelengths
        ///    calibrationTemperatureWavelengths
        ///    calibrationTemperatureNonlinearity
        ///    calibrationTemperatureGenericDark
        ///    firstDarkPixel
        ///    numDarkpixels
        ///    nonlinearity
        /// </summary>
        /// <param name="bytedata"></param>
        /// <returns>
        /// 0 if unsuccessful (defaults are loaded), otherwise
        /// size of part of input buffer that was successfully read
        /// </returns> 
        /// <param name="wavelengths">True: load wavelengths etc</param>
        /// <param name="nonlinearity">True: load nonlinearity etc</param>
        /// <param name="dark">True: load dark and dark process params etc</param>
        /// <param name="sensitivity">True: load spectral sensitivity cal and process params</param>
        /// <param name="userdata">True: load included user calibration info</param>
        protected override int DeserializeCalibrationData(Byte[] bytedata, bool wavelengths, bool nonlinearity, bool dark, bool sensitivity, bool userdata)
        {
            // Header bytes 0–1 hold the pixel count and bytes 2–3 the format version, both low
            // byte first. Bytes 0x03, 0x02 give 0x203.
            calibrationLoadError = "";            
            if (bytedata == null || bytedata.Length < 4)
            {
                LoadDefaultCalibration("No calibration data available.");
                return 0;
            }

            //identify format version
            int formatVersion = bytedata[2] + 256 * bytedata[3];
            // Versions below 0x200 carry no NOD tables. An identity table with 1-based wavelengths
            // is built from the current numRealPixels, and the base parser handles the rest.
            if (formatVersion < 0x0200)
            {
                this.nodReplacementTable = new int[this.numRealPixels];
                this.nodWavelengths = new double[this.numRealPixels];
                for (int i = 0; i < this.numRealPixels; i++)
                {
                    this.nodReplacementTable[i] = i;
                    this.nodWavelengths[i] = i + 1;
                }
                return base.DeserializeCalibrationData(bytedata, wavelengths, nonlinearity, dark, sensitivity, userdata);
            }

            try
            {
                // From 0x200 upward, only 0x203 is accepted. Any other version throws and ends in
                // defaults.
                if (formatVersion != 0x203)
                    throw new ArgumentException("Invalid calibration data format version");
                // The pixel count comes from the header before the base parser runs, so the tables
                // below are sized from the data itself.
                this.numRealPixels = bytedata[0] + 256 * bytedata[1];
                int cursor = base.DeserializeCalibrationData(bytedata, wavelengths, nonlinearity, dark, sensitivity, userdata);
                if (cursor == 0)
                    return 0;
                // Exactly 6 bytes per pixel must remain after the base part.
                if (cursor + this.numRealPixels * 6 != bytedata.Length)
                    throw new Exception("Internal error: calibration data size mismatch.");

                // When wavelengths is false, the tables keep their previous contents. The returned
                // cursor then stops before the NOD tail.
                if (wavelengths)
                {
                    this.nodReplacementTable = new int[this.numRealPixels];
                    for (int i = 0; i < this.numRealPixels; i++)
                        this.nodReplacementTable[i] = bytedata[cursor++] + 256 * bytedata[cursor++]; 

                    this.nodWavelengths = new double[this.numRealPixels];
                    for (int i = 0; i < this.numRealPixels; i++)
                    {
                        this.nodWavelengths[i] = (double)BitConverter.ToSingle(bytedata, cursor);
                        cursor += 4;
                    }
                    // Two leading zero indices mean zero-filled tables. These are replaced by an
                    // identity table with wavelengths i+100, so pixels 0, 1, 2 get 100, 101, 102.
                    if (this.nodReplacementTable[0] == 0 && this.nodReplacementTable[1] == 0)
                    {
                        for (int i = 0; i < this.numRealPixels; i++)
                        {
                            this.nodReplacementTable[i] = i;
                            this.nodWavelengths[i] = i + 100;
                        }
                    }

                    // Wavelengths must rise strictly; a violation throws and loads defaults.
                    for (int i = 1; i < this.numRealPixels; i++)
                        if (this.nodWavelengths[i] <= this.nodWavelengths[i - 1])
                            throw new Exception("Internal error: NOD wavelengths not increasing.");
                }

                return cursor;
            }
            catch (Exception ex)
            {
                // The version is appended as major.minor, so 0x0204 reads "V2.4".
                LoadDefaultCalibration(string.Format("{0} (V{1}.{2})", ex.Message, formatVersion >> 8, formatVersion & 0xFF));
                return 0;
            }
        }

        protected override void LoadDefaultCalibration(string Reason)
        {
            base.LoadDefaultCalibration(Reason);
            // The tables are sized from numRealPixels as left by the base defaults, with the same
            // identity mapping used for old formats.
            this.nodReplacementTable = new int[this.numRealPixels];
            this.nodWavelengths = new double[this.numRealPixels];
            for (int i = 0; i < this.numRealPixels; i++)
            {
                this.nodReplacementTable[i] = i;
                this.nodWavelengths[i] = i + 1;
            }
        }

        protected override void SaveCalibration(int StartPage)
        {
            // Calibration pages are written only while the spectrometer is idle. The record is
            // serialized in format 0x203 and written starting at StartPage.
            if (this.Status != SpectrometerStatus.Idle)
                throw new InvalidOperationException("Spectrometer is not idle");

            byte[] bytedata = this.SerializeCalibrationData(0x203);
            this.WriteCalibrPages(bytedata, StartPage);
        }

        public override AuxInterfaces AuxInterfaceType
        {
            get { return AuxInterfaces.NodAuxInterface; }
        }

        public override CommunicationInterface AuxInterface
        {
            get { return this.auxInterface; }
        }

  
		/// <summary>
		/// Frames are 64 bytes. Byte 3 holds the command code ('L' write, 'M' read), and the
		/// payload starts at byte 4. A reply needs frame type 1 in byte 0 (type 2 is an error, with
		/// its code in byte 4) and 0 in byte 1. Open and Close are unsupported, because this
		/// channel lives on the spectrometer's USB connection.
		/// </summary>
		private class auxInterfaceClass : CommunicationInterface
		{
			private const byte WriteCommandCode = (byte)'L';
			private const byte ReadCommandCode = (byte)'M';
			private const int FrameSize = 64;

 			/// <summary>
 			/// Holds received bytes that have not yet been returned as lines; linebuffercount is
 			/// the number of valid bytes.
 			/// </summary>
 			private byte[] linebuffer=new byte[256];
			private int linebuffercount;

			private WinUsbInterface usb;

			public auxInterfaceClass(WinUsbInterface Usb)
			{
				this.usb = Usb;
			}

			public override bool IsOpen
			{
				get { return this.usb.IsOpen; }
			}

			public override void Open()
			{
				throw new NotSupportedException();
			}

			public override void Close()
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Polls device reads, appending to the buffer, until a line feed appears. It throws if
			/// the buffer fills with no line feed, or if more than one second passes. A trailing CR
			/// is removed, and the bytes after the LF are shifted to the front. For example,
			/// "OK\r\nX" with count 5 returns "OK" and leaves "X" with count 1.
			/// </summary>
			public override string ReadLine()
			{
				int receivedLength = Array.IndexOf(this.linebuffer, (byte)10,	0, this.linebuffercount);
				DateTime timeout = DateTime.Now;
				while(receivedLength < 0)
				{
					if(this.linebuffercount >= this.linebuffer.Length)
						throw new DeviceCommunicationException("Line buffer overflow.");
					// The out value is the LF position in buffer coordinates, or -1 if this read
					// had none. A read that returns no bytes just loops again.
					this.linebuffercount += this.Read(this.linebuffer,						this.linebuffercount, this.linebuffer.Length - this.linebuffercount,						out receivedLength);
					if (DateTime.Now - timeout> TimeSpan.FromSeconds(1))
						throw new DeviceCommunicationException("Timeout while reading line from auxiliary interface.");
				}
				string line;
				if (receivedLength > 0 && this.linebuffer[receivedLength - 1] == 13) //new NOD protocol
					line = Encoding.ASCII.GetString(this.linebuffer, 0, receivedLength - 1);
				else //old NOD protocol (useless, but oh well)
					line = Encoding.ASCII.GetString(this.linebuffer, 0, receivedLength);
				receivedLength++;
				Array.Copy(this.linebuffer, receivedLength, this.linebuffer,					0, this.linebuffer.Length - receivedLength);
				this.linebuffercount -= receivedLength;
				return line;
			}

			public override int Read(byte[] buffer, int maxLength)
			{
				int LFPosition;
				return this.Read(buffer, 0, maxLength, out LFPosition);
			}
				
			/// <summary>
			/// Sends one read command and reuses the same array for the reply. The lock keeps the
			/// request and reply paired against other code that locks the same usb object.
			/// </summary>
			private int Read(byte[] buffer, int start, int maxCount,
				out int LFPosition)
			{
				if(!this.IsOpen)
					throw new InvalidOperationException(
						"Device connection is closed.");
				lock(this.usb)
				{
					byte[] readCommand = new byte[FrameSize];
					readCommand[3] = ReadCommandCode;
					this.usb.Write(readCommand);
					this.usb.Read(readCommand);


					if (readCommand[3] != ReadCommandCode)
						throw new DeviceCommunicationException(
							"Command code in device response is wrong.");
					if (readCommand[0] == 0x02)
						throw new DeviceCommunicationException("Error "+
							readCommand[4]+" returned while reading from "+
							"auxiliary interface.");
					if (readCommand[0] != 0x01) //not A CMD_RES packet
						throw new DeviceCommunicationException(
							"Invalid FrameType in device response.");
					if (readCommand[1] != 0x00) //not Packet TOTAL 0
						throw new DeviceCommunicationException(
							"Too many frames in device response.");

					LFPosition = -1;
					int i=0;
					for (; i < maxCount; i++)
					{
						// The payload area is offsets 4 to 63, which is 60 bytes. Copying also
						// stops at the first zero byte, so zero bytes cannot be passed through.
						if (i == 60)
							break;
						byte c = readCommand[4 + i];
						if (c == 0)
							break;
						// Only the first LF is recorded, offset by start so ReadLine can use it
						// directly.
						if(c == 0x0A && LFPosition < 0)
							LFPosition = start + i;
						buffer[start + i] = c;
					}
					return i;
				}
			}

			/// <summary>
			/// Sends at most 59 bytes in one frame, with the rest of the frame left zero. The reply
			/// must echo 'L', be a single type-1 frame, and have a zero at byte 4.
			/// </summary>
			public override void Write(byte[] buffer, int length)
			{
				if(!this.IsOpen)
					throw new InvalidOperationException(
						"Device connection is closed.");
				if (length > 59)
					throw new ArgumentOutOfRangeException(
						"Too much data to send.");
				lock(this.usb)
				{
					byte[] writeCommand = new byte[FrameSize];
					writeCommand[3] = WriteCommandCode;

					Array.Copy(buffer, 0, writeCommand, 4, length);
					this.usb.Write(writeCommand);
					this.usb.Read(writeCommand);


					if(writeCommand[3] != WriteCommandCode)
						throw new DeviceCommunicationException(
							"Command code in device response is wrong.");
					if(writeCommand[0] == 0x02)
						throw new DeviceCommunicationException("Error "+
							writeCommand[4]+" returned while reading from "+
							"auxiliary interface.");
					if(writeCommand[0] != 0x01) //not A CMD_RES packet
						throw new DeviceCommunicationException(
							"Invalid FrameType in device response.");
					if (writeCommand[1] != 0x00) //not Packet TOTAL 0
						throw new DeviceCommunicationException(
							"Too many frames in device response.");
					if (writeCommand[4] != 0x00) //not empty data section
						throw new DeviceCommunicationException(
							"Unexpected data in device response");
				}
			}
	
			public override void Purge()
			{
				// The line buffer is cleared before the open check, so buffered data is dropped
				// even when this throws. A single read exchange then runs, and its reply is
				// discarded without checks.
				linebuffercount = 0;
				if(!this.IsOpen)
					throw new InvalidOperationException(
						"Device connection is closed.");
				byte[] readCommand = new byte[FrameSize];
				readCommand[3] = ReadCommandCode;
				this.usb.Write(readCommand);
				this.usb.Read(readCommand);
			}
		}
	}
}
