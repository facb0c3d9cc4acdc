/*
 * Finds, opens and drives a spectrometer board reached through an FtdiInterface serial link, using
 * text commands that end in a carriage return. SearchDevices probes each matching USB device at
 * several baud rates, and the constructor opens the port once to read identity data. Open loads
 * the pixel count and calibration. Measurements run in two steps on the base class's worker
 * thread: threadStartExposure sends the measure command and keeps the ftdi lock, and
 * threadReadStatusAndData reads the binary spectrum, queues it and releases the lock.
 * GetSpectrumData then takes spectra from the queue and applies the corrections.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Globalization;
using RgbDriverKit;


namespace Waves
{
    /// <summary>
    /// Device driver built on ThreadedCalibratedSpectrometer; every exchange with the port locks on
    /// the ftdi object, so commands from different threads cannot interleave.
    /// </summary>
    public class VersaPicBoard : ThreadedCalibratedSpectrometer
    {
        #region Static Members

        public enum VersaPicDeviceType
        {
            Jeti,
            Insion
        };

        /// <summary>
        /// Compared with the ID field of each entry from FtdiInterface.GetDevices; only devices
        /// with this exact value are probed.
        /// </summary>
        private const int VendorProductID = 0x04036001;
        /// <summary>
        /// Used both as the reported saturation value and as the top of the range in the load-level
        /// calculation.
        /// </summary>
        protected const int maxCcdValue = 65534;
        static string[] DeviceID =  {"JETI_PIC_VERSA", "SDCM2"};
        /// <summary>
        /// Tried in this order during search, and the first rate that gives a valid answer is kept.
        /// </summary>
        static int[] baudRates = {921600, 115200, 38400};
        /// <summary>
        /// Searches for FTDI devices that contain Versa Pics.
        /// </summary>
        /// <returns>An array of VersaPicBoards</returns>
        public static VersaPicBoard[] SearchDevices()
        {
            List<VersaPicBoard> Boards = new List<VersaPicBoard>();

            FtdiInterface.FT_DEVICE_LIST_INFO_NODE[] deviceList = FtdiInterface.GetDevices();
            for (int i = 0; i < deviceList.Length; i++)
            {

                if (deviceList[i].ID == VendorProductID)
                {
                    FtdiInterface ftdiTemp = new FtdiInterface(deviceList[i].SerialNumber);
                    // A short timeout keeps probing fast at baud rates that get no reply; the
                    // constructor later uses 1000.
                    ftdiTemp.Timeout = 20;		// Faster timeout for searching this device

                    // Any exception while opening, writing or reading falls into the empty catch
                    // below, so the loop just moves on to the next baud rate.
                    for (int j = 0; j < baudRates.Length; j++ )
                    {
                        ftdiTemp.BaudRate = baudRates[j];

                        try
                        {
                            ftdiTemp.Open();
                            StringBuilder sb = new StringBuilder(256);

                            try
                            {
                                ftdiTemp.Write("*para:spnum?\r");

                                // Collects bytes until a carriage return (0x0d); the CR itself is
                                // not stored.
                                while (true)
                                {
                                    byte b = (byte)ftdiTemp.ReadByte();
                                    if (b == 0x0d)
                                        break;
                                    sb.Append((char)b);
                                }
                            }
                            finally
                            {
                                // The port is closed even after a read failure, so the constructor
                                // can open it again.
                                ftdiTemp.Close();
                            }

                            // The reply must begin with this exact text; the break keeps only the
                            // first rate that works for this device.
                            if (sb.ToString().StartsWith( "spectrometer number:"))
                            {
                                Boards.Add(new VersaPicBoard(deviceList[i].SerialNumber, baudRates[j]));
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return Boards.ToArray();
        }

        #endregion Static Members



        #region Public Members
        public string FtdiSerialNo { get; set; }
        #endregion Public Members



        #region Private Members
        /// <summary>
        /// Serial link to the board and also the lock object for every command exchange.
        /// </summary>
        FtdiInterface ftdi;

        private VersaPicDeviceType deviceType;
        private string softwareVersion;
        private DateTime productionDate;
        private float exposureTime;

        /// <summary>
        /// Raw reply bytes, two per pixel; sized in Open.
        /// </summary>
        private byte[] threadBuffer;
        private int threadNumValues;
        /// <summary>
        /// Highest and lowest pixel counts in the latest spectrum, used to compute the load level.
        /// </summary>
        private uint threadMaxLevel;
        private uint threadMinLevel;

        /// <summary>
        /// Indexed by the integer reply to *para:sens?; entries that only hold a digit string are
        /// that index's own number as text.
        /// </summary>
        string[] sensors = { "0", "1", "TSL 1301", "TSL1401", "Hamamatsu S8378-256",
		    "TSL1402", "MLX90255", "7", "8", "Hamamatsu S9227-512",
		    "LIS-1024", "LIS-1024 sg", "12", "13", "14",
		    "Hamamatsu S3901-256", "Hamamatsu S3901-512", "Hamamatsu S3901-1024", "18", "19",
		    "Sony ILX511", "21", "22", "23", "24",
		    "25", "ELIS-128", "ELIS_256", "ELIS-512", "ELIS-1024",
		    "30", "31", "ELIS-256 PB:", "Hamamatsu S9840", "Hamamatsu S9840-OS4",
		    "35", "G8160_1", "G8160_4", "38", "39",  "Sensor Unlimited SU256LSB_1", "Sensor Unlimited SU256LSB_4", "Hamamatsu S9840_OS4u"
        };


        /// <summary>
        /// Opens the port only to read identity data and closes it again. Any failure is swallowed,
        /// so the object keeps the defaults set before the try.
        /// </summary>
        public VersaPicBoard(string FTDISerialNo, int baudRate)
        {
            ftdi = new FtdiInterface(FTDISerialNo);

            ftdi.BaudRate = baudRate;
            ftdi.Timeout = 1000;
            this.FtdiSerialNo = FTDISerialNo;
            modelName = "VersaPic";
            manufacturer = "Jeti";
            deviceType = VersaPicDeviceType.Jeti;

            this.minExposureTime = 0.001f;
            this.maxExposureTime = 60;
            this.maxAveraging = 10000;

            try
            {
                ftdi.Open();

                // An exact reply of "SDCM2" switches to the second device type; any other reply
                // keeps the defaults.
                string Answer = ReadString("*IDN?");

                if (Answer == "SDCM2")
                {
                    modelName = "Insion Microspectrometer";
                    manufacturer = "Insion";
                    deviceType = VersaPicDeviceType.Insion;
                }

                serialNo = ReadString("*PARA:SERN?");

                // The version reply is split on spaces: item 0 becomes the model name, item 2 the
                // software version and item 3 the production date. A reply with fewer than four
                // items throws inside the try, and values already set stay as they are.
                Answer = ReadString("*vers?");
                string[] items = Answer.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
                modelName = items[0];
                softwareVersion = items[2];
                // Two date formats are accepted; if neither matches, DateTime.MinValue is stored
                // and AdditionalInformation shows "n/a".
                if (!DateTime.TryParseExact(items[3], new string[] { "dd.MM.yy", "ddMMyy" }, 
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out productionDate))
                    productionDate = DateTime.MinValue;
            }
            catch
            {
            }

            // Runs after the try/catch, so the port is closed whether the queries worked or not.
            ftdi.Close();
        }



        /// <summary>
        /// Returns true if the driver class represents the same device as OtherDevice.
        /// </summary>
        public override bool IsSameDeviceAs(Device OtherDevice)
        {
            // Another instance of this class: Compare serial number
            if (OtherDevice is VersaPicBoard)
            {
                // Two instances count as the same device only when their FTDI serial numbers match
                // exactly.
                if ((OtherDevice as VersaPicBoard).FtdiSerialNo != this.FtdiSerialNo)
                    return false;
            }
            else
                return false;

            return true;
        }



        /// <summary>
        /// Opens the spectrometer with the settings passed to the constructor.
        /// </summary>
        public override void Open()
        {
            // Make sure the spectrometer is closed
            Close();

            // Open the interface
            lock (ftdi)
            {
                // isOpen is set while the lock is held, so Close and CheckDeviceRemoved see a
                // state that matches the port.
                ftdi.Open();
                isOpen = true;
            }
            try
            {
                // Read values
                numRealPixels = ReadInt("*para:pix?");
                // Every pixel is a data value, so the buffers below get one entry per pixel.
                numDataValues = numRealPixels;

                // Both processing-step sets are fixed numeric flag values, and the default set is
                // applied right away.
                availableProcessingSteps = (SpectrometerProcessing)458;
                defaultProcessingSteps = (SpectrometerProcessing)74;

                this.ProcessingSteps = defaultProcessingSteps;

                this.Averaging = 1;

                exposureTime = 1.0f / 10;
                // Each pixel comes as two bytes, so 1024 pixels need a 2048-byte buffer.
                threadBuffer = new byte[numDataValues * 2];
                threadNumValues = numDataValues;
                threadSpecBuffer = new float[threadNumValues];

                base.Open();

                // Runs after base.Open because it queries the device over the open port for the
                // wavelength coefficients.
                LoadUserCalibration();

                if (CanUseSensitivityCalibration)
                {
                    CalculateSensitivitySmoothing();
                }
            }
            catch
            {
                // Any failure during setup closes the port and rethrows, so the object never stays
                // half open.
                Close();

                throw;
            }
        }



        /// <summary>
        /// Cancels any running exposure, then purges the port buffers under the lock so stale bytes
        /// cannot be read as part of the next reply.
        /// </summary>
        public void Reset()
        {
            CancelExposure();

            lock (ftdi)
            {
                ftdi.Purge();
            }
        }



        /// <summary>
        /// Closes the spectrometer if it was open. Can be called if the spectrometer is already closed.
        /// </summary>
        public override void Close()
        {
            // The status is reset even when the port is already closed, so calling Close more than
            // once is harmless.
            SetStatus(SpectrometerStatus.NotInitialized);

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
        /// Returns true only once: when the link reports it is closed while the driver thinks it is
        /// open, the driver is marked closed.
        /// </summary>
        public override bool CheckDeviceRemoved()
        {
            if (!isOpen)
                return false;

            lock (ftdi)
            {
                if (!ftdi.IsOpen)
                {
                    SetStatus(SpectrometerStatus.NotInitialized);
                    isOpen = false;

                    return true;
                }

                return false;
            }
        }




        public void DeviceReset()
        {
            // Sent through ReadString, so the call waits for a CR-terminated reply before the 200
            // ms pause and the buffer purge.
            ReadString("*rst");
            Thread.Sleep(200);
            Reset();
        }



        public override string ModelID
        {
            get
            {
                // Returns the enum name of the type found in the constructor, not the model name.
                return deviceType.ToString(); 
            }
        }



        public override string SoftwareVersion
        {
            get { return softwareVersion; }
        }



        /// <summary>
        /// Every field queries the device, so the port must be open; a failed query or parse throws
        /// out of the getter.
        /// </summary>
        string AdditionalInformation
        {
            get
            {

                // Sensor
                string sensor;
                int k = ReadInt("*para:sens?");
                // Codes outside the sensors table give "unknown" instead of an index error.
                if ((k >= 0) && (k < sensors.Length))
                    sensor = sensors[k];
                else
                    sensor = "unknown";

                string Comment = ReadCommentLine();
                if (Comment != "")
                    Comment = "Comment line: " + string.Join(", ", Comment.Split(new string[] { "*_", "_*", "__", "*" }, StringSplitOptions.RemoveEmptyEntries) );

                List<string> reply = ReadLines( "*PARA:BASIC?");
                // The first three lines of the BASIC reply are dropped, and the rest are joined
                // with commas.
                reply.RemoveAt(0);
                reply.RemoveAt(0);
                reply.RemoveAt(0);
                string Basic = string.Join(", ", reply.ToArray());

                reply = ReadLines("*PARA:EXTEND?");
                reply.RemoveAt(0);
                string Extend = string.Join(", ", reply.ToArray());


                return
                    "Production Date: " + (productionDate== DateTime.MinValue ? "n/a" : productionDate.ToShortDateString()) + Environment.NewLine +
                    "Sensor: " + sensor + Environment.NewLine +
                    "ADC resolution: " + ReadInt("*para:adcr?") + " bits" + Environment.NewLine +
                    "ADC input voltage range: " + (ReadInt("*para:adcv?") == 1 ? "2" : "4") + " V" + Environment.NewLine +
                    "ADC offset: " + ReadFloat("*para:offs?") + " mV" + Environment.NewLine +
                    "ADC gain: " + ReadFloat("*para:gain?") + Environment.NewLine
                    + "Detector gain: " + (ReadInt("*para:pdag?") == 0 ? "low" : "high") + Environment.NewLine +
                    "Trigger delay: " + ReadFloat("*para:sdel?") + " ms" + Environment.NewLine +
                    "Lamp: " + (ReadInt("*para:lampe?") == 1 ? "enabled" : "disabled") + Environment.NewLine +
                    "Lamp polarity: " + (ReadInt("*para:lampp?") == 0 ? "high" : "low") + Environment.NewLine +
                    "Spectrometer number: " + ReadInt("*para:spnum?") + Environment.NewLine +
                    "IDN string: " + ReadString("*IDN?") + Environment.NewLine + 
                    "Baud rate: " + ftdi.BaudRate.ToString() + Environment.NewLine +
                    "Basic parameters: " + Basic + Environment.NewLine +
                    "Extended parameters: " + Extend + Environment.NewLine +
                    Comment;
            }
        }



        public override float ExposureTime
        {
            get { return exposureTime; }
            set
            {
                // Changes are refused while a measurement is running, so the value used by the
                // thread cannot change mid-exposure.
                if (Status != SpectrometerStatus.Idle)
                    throw new Exception("Spectrometer is not idle");
                if (value > maxExposureTime)
                    throw new Exception("New exposure time is too large");

                // Values below the minimum are raised to it, for example 0.0005 s becomes 0.001 s,
                // while values above the maximum throw.
                if (value < minExposureTime )	// Round to maximum possible value
                    exposureTime = minExposureTime;
                else
                    exposureTime = value;

                OnExposureTimeChanged();
            }
        }

//------------------------------------------------------------------
// ThreadedCalibratedSpectrometer implementation
//------------------------------------------------------------------

        protected override void threadStartExposure(bool UseTrigger)
        {
            // Averaging and exposure are copied now so the spectrum is labelled with the settings
            // it was measured with.
            threadAveraging = averaging;
            threadExposureTime = exposureTime;

            // The lock is taken by hand because it must stay held until threadReadStatusAndData
            // has read the spectrum.
            Monitor.Enter(ftdi);
            try
            {
                // Exposure is sent in whole milliseconds, rounded: 0.1 s gives "*meas:light 100 1
                // 3" when averaging is 1.
                ftdi.Write("*meas:light " + (int)(exposureTime * 1000 + 0.5f) + ' ' + averaging + " 3\r");     // Trigger = 3: Trigger input is set as trigger.

                // 0x15 (NAK) means the device refused the command; anything other than 0x06 (ACK)
                // is a protocol error.
                int ret = ftdi.ReadByte();
                if (ret == 0x15)
                    throw new InvalidOperationException("Start exposure not acknowledged by device.");
                if (ret != 0x06)
                    throw new DeviceCommunicationException("Invalid return code from device.");
            }
            catch
            {
                // On failure the lock is released here, because no read step will follow to
                // release it.
                Monitor.Exit(ftdi);

                throw;
            }
            // Don't release lock, but exit exposure function instead. Will be released after reading the answer.
        }



        /// <summary>
        /// Intentionally empty: nothing is sent to the device, so a started measurement still runs
        /// to the end.
        /// </summary>
        protected override void threadCancelExposure()
        {
            // Don't do anything
        }



        protected override SpectrometerStatus threadReadStatusAndData(out bool NewSpectrumAvailable, out bool CanSleep)
        {
            // When idle, the method returns before the read block, so the ftdi lock is neither
            // used nor released.
            if (Status == SpectrometerStatus.Idle)
            {
                CanSleep = true;
                NewSpectrumAvailable = false;
                return SpectrometerStatus.Idle;
            }


            try
            {
                // Read answer
                DateTime start = DateTime.Now;
                // Waits up to the total exposure plus one second: 0.1 s with averaging 10 gives 2
                // s, polling every 10 ms.
                TimeSpan maxTime = TimeSpan.FromSeconds(exposureTime * averaging + 1.0);

                while (ftdi.BytesToRead == 0)
                {
                    if (DateTime.Now - start >= maxTime)
                        break;
                    Thread.Sleep(10);
                }


                // After the wait, whether data arrived or not, the first byte must be 0x07 to
                // start a spectrum block.
                int ackByte = ftdi.ReadByte();
                if (ackByte != 0x07)
                    throw new DeviceCommunicationException("Unexpected byte 0x" + ackByte.ToString("X2") + " returned.");

                // The byte count is little-endian: 0x00 then 0x08 gives 2048, which matches 1024
                // pixels.
                int count = ftdi.ReadByte() + 256 * ftdi.ReadByte();
                if (count != threadNumValues * 2)
                    throw new InvalidOperationException("Spectrum size is " + count + ", but should be " + numDataValues + ".");

                ftdi.Read(threadBuffer, numDataValues * 2);
                // The two checksum bytes are read so they do not stay in the buffer, but they are
                // not checked.
                ftdi.ReadByte();	// CRC
                ftdi.ReadByte();	// CRC

                threadMaxLevel = 0;
                threadMinLevel = UInt32.MaxValue;

                // Convert data to floats
                for (int i = 0; i < threadNumValues; i++)
                {
                    // Each pixel is two little-endian bytes: 0x34 then 0x12 gives 0x1234 = 4660.
                    uint v = (uint)(threadBuffer[2 * i] + 256 * threadBuffer[2 * i + 1]);
                    threadSpecBuffer[i] = (float)v;

                    if (v > threadMaxLevel)
                        threadMaxLevel = v;
                    if (v < threadMinLevel)
                        threadMinLevel = v;
                }

                SpectrumData result = new SpectrumData();
                // Cloned because threadSpecBuffer is reused by the next read.
                result.Spectrum = (float[])threadSpecBuffer.Clone();
                result.ExposureTime = threadExposureTime;
                result.Averaging = threadAveraging;
                result.SaturationValue = maxCcdValue;
                // The load level is the signal span relative to the headroom above the minimum:
                // min 1000 and max 33267 give 32267 / 64534 = 0.5.
                result.LoadLevel = (float)(threadMaxLevel - threadMinLevel) / (float)(maxCcdValue - threadMinLevel);
                // The timestamp is moved back by the total exposure time, so it marks roughly when
                // the measurement started.
                result.TimeStamp = DateTime.Now - TimeSpan.FromSeconds(result.ExposureTime * result.Averaging);

                lock (spectraQueue)
                    spectraQueue.Enqueue(result);
            }
            finally
            {
                // Releases the lock taken in threadStartExposure, on success and on every
                // exception.
                Monitor.Exit(ftdi);
            }

            NewSpectrumAvailable = true;
            CanSleep = true;

            return SpectrometerStatus.Idle;
        }


        public override SpectrumData GetSpectrumData()
        {
            // Errors caught on the worker thread are rethrown to the caller here.
            if (Status == SpectrometerStatus.Exception)
                throw exposureThreadException;

            SpectrumData buffer;

            lock (spectraQueue)
            {
                if (spectraQueue.Count == 0)
                    throw new InvalidOperationException("No data to read.");

                buffer = spectraQueue.Dequeue();
            }

            if (buffer.Spectrum == null)
                throw new InvalidOperationException("No data to read.");

            // Corrections run in this order on each spectrum as it leaves the queue: nonlinearity,
            // then dark, then intensity.
            DoCorrectNonlinearity(buffer);
            DoCorrectDark(buffer);
            DoIntensityCalculation(buffer);

            loadLevel = buffer.LoadLevel;
            timeStamp = buffer.TimeStamp;

            return buffer;
        }



        /// <summary>
        /// The base calibration is loaded first, then the four wavelength coefficients are
        /// overwritten with values from the device, and any load error is cleared.
        /// </summary>
        public override void LoadUserCalibration()
        {
            base.LoadUserCalibration();

            // Read wavelength calibration from device as well
            wavelengthCoefficients[0] = ReadFloat("*para:fit0?");
            wavelengthCoefficients[1] = ReadFloat("*para:fit1?");
            wavelengthCoefficients[2] = ReadFloat("*para:fit2?");
            wavelengthCoefficients[3] = ReadFloat("*para:fit3?");

            calibrationLoadError = "";
        }
        #endregion Private Members



        #region Private Functions
        /// <summary>
        /// Reads one byte at a time until a carriage return. If the reply has a tab, only the text
        /// after the first tab is returned, so "pix\t1024" gives "1024".
        /// </summary>
        string ReadString(string command)
        {
            lock (ftdi)
            {
                ftdi.Write(command + "\r");
                StringBuilder sb = new StringBuilder(256);
                while (true)
                {
                    ftdi.Read(bb, 1);
                    if (bb[0] == 0x0d)
                        break;
                    sb.Append((char)bb[0]);
                }
                string s = sb.ToString();

                int index = s.IndexOf('\t');

                if (index >= 0)
                    s = s.Substring(index + 1);

                return s;
            }
        }

        /// <summary>
        /// Shared one-byte read buffer; it is only used inside ReadString while the ftdi lock is
        /// held.
        /// </summary>
        byte[] bb = new byte[1];

        int ReadInt(string command)
        {
            // Parsed with the invariant culture, so the device's number format does not depend on
            // the PC's locale.
            return int.Parse(ReadString(command), NumberFormatInfo.InvariantInfo);
        }

        float ReadFloat(string command)
        {
            return float.Parse(ReadString(command), NumberFormatInfo.InvariantInfo);
        }



        /// <summary>
        /// Expects exactly 1024 bytes. A block made only of 0xFF bytes counts as no comment;
        /// otherwise the whole block is decoded as ASCII.
        /// </summary>
        string ReadCommentLine()
        {
            lock (ftdi)
            {
                byte[] buffer = new byte[1024];

                ftdi.Write("C\r");
                int bytesRead = ftdi.Read(buffer);
                if (bytesRead != buffer.Length)
                    throw new DeviceCommunicationException("Not enough bytes read.");

                for (int i = 0; i < bytesRead; i++ )
                    if ( buffer[i] != (byte)0xFF)
                        return System.Text.Encoding.ASCII.GetString(buffer);

                return "";
            }
        }

        /// <summary>
        /// Waits 100 ms and then reads only the bytes that have arrived by then. Lines are split at
        /// CR, LF is dropped and runs of spaces become one space.
        /// </summary>
        List<string> ReadLines(string command)
        {
            lock (ftdi)
            {
                ftdi.Write(command + "\r");
                StringBuilder sb = new StringBuilder(256);
                Thread.Sleep(100);
                int count = ftdi.BytesToRead;
                byte[] buffer = new byte[count];
                ftdi.Read(buffer, count);

                List<string> Lines = new List<string>();
                bool LastCharIsSpace = false;

                for (int i = 0; i < count; i++)
                {
                    if (buffer[i] == 0x0d)
                    {
                        // A line is stored only when its CR arrives, so any text after the last CR
                        // is left out of the result.
                        Lines.Add(sb.ToString());
                        sb.Length = 0;
                    }
                    else if (buffer[i] == 0x20)
                    {
                        if (!LastCharIsSpace)
                            sb.Append(' ');
                        LastCharIsSpace = true;
                    }
                    else if (buffer[i] == 0x0a) { } // Ignore new-line
                    else
                    {
                        sb.Append((char)buffer[i]);
                        LastCharIsSpace = false;
                    }
                }
                return Lines;
            }
        }
        #endregion Private Functions
    }
}
