using System;
using System.Collections.Generic;
using System.Text;
using RgbDriverKit;
using System.Runtime.InteropServices;

namespace Waves {

  /// <summary>
  /// Spectrometer control class for Ocean Optics STS spectrometers
  /// </summary>
  public class OceanStsSpectrometer: ThreadedCalibratedSpectrometer {

    /// <summary>
    /// Vendor/Product ID's that are known to indentify STS spectrometers.
    /// </summary>
    private static string[] VendorProductIDs = new String[] { 
      "Vid_2457&Pid_4000"
		};

    private static Guid interfaceClassGuid = new Guid("{DBBAD306-1786-4f2e-A8AB-340D45F0653F}");

    /// <summary>
    /// 16383. Reported as the saturation value and used as the top of the load-level scale.
    /// </summary>
    private const int maxCcdValue = 0x3FFF;

    private enum MessageTypes: int {
        Reset = 0x000000,
        ResetDefaults = 0x000001,
        GetHardwareRevision = 0x000080,
        GetFirmwareRevision = 0x000090,
        GetSerialNumber = 0x000100,
        GetSerialNumberLength = 0x000101,
        GetDeviceAlias = 0x000200,
        GetDeviceAliasLength = 0x000201,
        SetDeviceAlias = 0x000210,
        ConfigureStatusLED = 0x001010,
        GetCorrectedSpectrumNow = 0x101000,
        GetRawSpectrumNow = 0x101100,
        GetIntegrationTime = 0x110000,
        SetIntegrationTime = 0x110010,
        SetTriggerMode = 0x110110,
        SetLampEnable = 0x110410,
        SetTriggerDelay = 0x110510,
        GetAveraging = 0x120000,
        SetAveraging = 0x120010,
        GetShutterUsable = 0x110601,
        GetWavelengthCoeffCount = 0x180100,
        GetWavelengthCoeff = 0x180101,
        SetWavelengthCoeff = 0x180111,
        GetIrradianceCalibr = 0x182001,
        GetBenchID = 0x1B0000,
        GetBenchSerialNumber = 0x1B0100,
        GetSlitWidth = 0x1B0200,
        GetFiberDiameter = 0x1B0300,
        GetGrating = 0x1B0400,
        GetFilter = 0x1B0500,
        GetCoating = 0x1B0600,
        GetTemperatureSensor = 0x400001
    }

    /// <summary>
    /// Searches for connected STS spectrometers
    /// </summary>
    /// <returns>Control objects for all spectrometers found</returns>
    public static OceanStsSpectrometer[] SearchDevices() {
      var list = new List<OceanStsSpectrometer>();
      foreach (string id in VendorProductIDs) {
        string[] paths = WinUsbInterface.GetUsbDevicePaths(id, interfaceClassGuid);
        foreach (string path in paths) {
          OceanStsSpectrometer spectrometer = new OceanStsSpectrometer(path);
          // Devices whose product string is empty are skipped.
          if (spectrometer.ModelName != "") list.Add(spectrometer);
        }
      }
      return list.ToArray();
    }

    /// <summary>
    /// Creates a new Ocean Optics STS spectrometer control object
    /// </summary>
    /// <param name="DevicePath">Device path as returned by FindUsbDeviceFile function</param>
    public OceanStsSpectrometer(string DevicePath) {

      // Get model name
      usb = new WinUsbInterface(DevicePath);
      modelName = usb.Product;
      if (modelName == "?") modelName = "STS";

      // Get manufacturer
      manufacturer = usb.Manufacturer;
      if (manufacturer == "?") manufacturer = "Ocean Optics";

      // Get serial number
      serialNo = usb.SerialNumber;
      // SendReceiveData refuses to run while isOpen is false, so the flag is raised only for this
      // read and is always cleared again. Any failure leaves serialNo as "?".
      if (serialNo == "?") { 
        // If the OS can't tell it, read serial number from device
        try {
          usb.Open();
          try {
            isOpen = true;
            serialNo = this.ReadString(MessageTypes.GetSerialNumber);
          } finally {
            isOpen = false;
            usb.Close();
          }
        } catch {
          // Driver probably not installed yet, no need to handle further
        }
      }

      this.devicePath = DevicePath;
      minExposureTime = 0.00001f;
      maxExposureTime = 10;
      maxAveraging = 10000;
      numIOPins = 0;
      // Each pixel is two bytes, so a raw spectrum reply must be exactly 2048 bytes.
      numDataValues = 1024;
      numRealPixels = 1024;
    }

    private string devicePath;
    private WinUsbInterface usb;

    /// <summary>
    /// Holds one 64-byte packet: the 44-byte header plus 20 bytes of immediate reply data.
    /// </summary>
    private byte[] inbuffer = new byte[64];
    private float exposureTime;
    private byte[] threadBuffer;
    private int threadNumValues;
    private int threadMaxLevel,threadMinLevel, threadNumExposures;
    private SpectrometerTriggerOptions triggerOption;

    public override void Open() {

      // Replies are read in 64-byte packets into inbuffer, so any other packet size is rejected
      // before opening.
      if (usb.PacketSize != 64)
          throw new DeviceCommunicationException("Invalid packet size");

      Close();
      lock (usb) {
        usb.Open();
        // 11 s, longer than the 10 s maximum exposure time.
        usb.Timeout = 11000;
        isOpen = true;
      }

      try {
        availableProcessingSteps = SpectrometerProcessing.NormalizeToMax | SpectrometerProcessing.SubtractDark | SpectrometerProcessing.ApplyCalibration;
        defaultProcessingSteps = SpectrometerProcessing.ApplyCalibration | SpectrometerProcessing.SubtractDark;
        ProcessingSteps = defaultProcessingSteps;

        averaging = 1;
        // The setter sends the value to the device, so isOpen must already be true at this point.
        ExposureTime = 0.1f;
        threadBuffer = new byte[numDataValues * 2];

        threadNumValues = numDataValues;
        threadSpecBuffer = new float[threadNumValues];
        base.Open();
        LoadUserCalibration();

        if (CanUseSensitivityCalibration) CalculateSensitivitySmoothing();

      } catch {
        Close();
        throw;
      }
    }

    /// <summary>
    /// Resets spectrometer
    /// </summary>
    /// <exception cref="DeviceCommunicationException">Cannot reset the device</exception>
    /// <exception cref="InvalidOperationException">Connection to spectrometer is closed</exception>
    public void Reset() {
      CancelExposure();
      lock (usb) {
        // The usb lock is held through the whole reset, so no other command can reach the device
        // during the 1200 ms settling time.
        System.Threading.Thread.Sleep(10);
        usb.Purge();
        WriteCommand(MessageTypes.Reset);
        System.Threading.Thread.Sleep(1200);
      }
    }

    public override void Close() {
      SetStatus(SpectrometerStatus.Closed);
      // Taking the lock waits for any transfer in progress before the handle is closed.
      if (isOpen) lock (usb) { usb.Close(); isOpen = false; }
    }

    public override bool CheckDeviceRemoved() {
      if (!isOpen) return false;

      // Check presence
      foreach (string p in WinUsbInterface.GetUsbDevicePaths(null, interfaceClassGuid))
        if (p == devicePath) return false;

      // Device no longer present
      SetStatus(SpectrometerStatus.Closed);
      usb.Close();
      isOpen = false;
      return true;
    }

    private String AdditionalInformation {
      get {
        string s =
          "Microcontroller temperature: " + ReadFloat(MessageTypes.GetTemperatureSensor, 2).ToString("0.0") + " °C" + Environment.NewLine +
          "Bench serial number: " + ReadString(MessageTypes.GetBenchSerialNumber) + Environment.NewLine +
          "Slit width: " + ReadInteger(MessageTypes.GetSlitWidth) + " μm" + Environment.NewLine +
          "Fiber diameter: " + ReadInteger(MessageTypes.GetFiberDiameter) + " μm" + Environment.NewLine +
          "Grating: " + ReadString(MessageTypes.GetGrating) + Environment.NewLine +
          "Filter: " + ReadString(MessageTypes.GetFilter) + Environment.NewLine +
          "Coating: " + ReadString(MessageTypes.GetCoating);

        // Shutter and alias queries are optional. If the device rejects them, the lines are left
        // out instead of failing the whole text.
        try { s += Environment.NewLine + "Shutter: " + (ReadInteger(MessageTypes.GetShutterUsable) == 1 ? "Enabled" : "Not available"); }
        catch { }

        try {
          String alias = ReadString(MessageTypes.GetDeviceAlias);
          if (alias != "") s += Environment.NewLine + "Device alias: " + alias;
        } catch { }

        return s;
      }
    }

    public override string HardwareVersion { get { return ReadInteger(MessageTypes.GetHardwareRevision).ToString(); } }

    public override string SoftwareVersion { get { return ReadInteger(MessageTypes.GetFirmwareRevision).ToString("X4"); } }

    public override string ModelID { get { return ReadString(MessageTypes.GetBenchID); } }

    public override Boolean CanReadTemperature { get { return true; } }

    public override float Temperature { get { return ReadFloat(MessageTypes.GetTemperatureSensor, 0); } }

    public override bool CheckTemperature(out bool wavelengths, out bool nonlinearity, out bool darkSpectra, out bool sensitivity) {
      float temp = Temperature;
      // An uncalibrated value (NaN) always passes. Tolerance is 20 °C, except 12 °C for dark
      // spectra.
      wavelengths = float.IsNaN(calibrationTemperatureWavelengths) || Math.Abs(temp - calibrationTemperatureWavelengths) < 20;
      nonlinearity = float.IsNaN(calibrationTemperatureNonlinearity) || Math.Abs(temp - calibrationTemperatureNonlinearity) < 20;
      darkSpectra = float.IsNaN(calibrationTemperatureDarkSpectra) || Math.Abs(temp - calibrationTemperatureDarkSpectra) < 12;
      sensitivity = float.IsNaN(calibrationTemperatureSensitivity) || Math.Abs(temp - calibrationTemperatureSensitivity) < 20;
      return wavelengths && nonlinearity && darkSpectra && sensitivity;
    }

    public override float ExposureTime {
      get {
          return exposureTime;
      }
      set {
          // Checked in this order: not exposing, then the range. The field and the device change
          // only if every check passes.
          if ((Status == SpectrometerStatus.WaitingForTrigger) || (Status == SpectrometerStatus.Armed)) throw new InvalidOperationException("Spectrometer is not idle");
          if (value > maxExposureTime) throw new ArgumentOutOfRangeException("New exposure time is too large");
          if (value < minExposureTime) throw new ArgumentOutOfRangeException("New exposure time is too small");
          exposureTime = value;
          // Sent in microseconds, for example 0.1 s becomes 100000. The minimum of 0.00001 s
          // becomes 10.
          WriteInteger(MessageTypes.SetIntegrationTime, (int)Math.Round(exposureTime * 1000000));
          this.OnExposureTimeChanged();
      }
    }

    /// <summary>
    /// Starts the exposure thread.
    /// Executed within the buffer lock, so thread variables may be used.
    /// </summary>
    /// <param name="UseTrigger">If true, take the next hardware trigger event. If false, start exposure now</param>
    protected override void threadStartExposure(bool UseTrigger) {
      for (int i = 0; i < threadNumValues; i++)
        threadSpecBuffer[i] = 0;
      threadNumExposures = 0;
      threadAveraging = averaging;
      threadExposureTime = exposureTime;
      threadMaxLevel = 0;
      // Starts above any 16-bit value, so the first pixel read always replaces it.
      threadMinLevel = 65536;
    }

    /// <summary>
    /// Cancels the exposure thread
    /// </summary>
    protected override void threadCancelExposure() {
    }

    /// <summary>
    /// Reads status and data from the device, and stores it in data buffer if a new spectrum was available.
    /// Executed within the buffer lock, so thread variables may be used.
    /// </summary>
    /// <param name="NewSpectrumAvailable">True if a new spectrum is available...</param>
    /// <param name="CanSleep">True if the thread may sleep for a while</param>
    /// <returns>
    /// The new status of the spectrometer</returns>
    protected override SpectrometerStatus threadReadStatusAndData(out bool NewSpectrumAvailable, out bool CanSleep) {
      int i;
      int val;

      // One call acquires one exposure. The sums in threadSpecBuffer are divided by the averaging
      // count only in GetSpectrumData.
      byte[] specBuffer = ReadData(MessageTypes.GetRawSpectrumNow);

      if (specBuffer.Length != numDataValues * 2)
        throw new DeviceCommunicationException("Wrong number of values in spectrum.");

      // Calculate raw sum-spectrum
      for (i = 0; i < threadNumValues; i++) {
        // Little-endian 16-bit pixel value, from 0 to 65535.
        val = (specBuffer[i * 2] + 256 * specBuffer[i * 2 + 1]);
        threadSpecBuffer[i] += val;
        if (val > threadMaxLevel) threadMaxLevel = val;
        if (val < threadMinLevel) threadMinLevel = val;
      }
      threadNumExposures += 1;

      // Test for averaging complete
      if (threadNumExposures >= threadAveraging) {

        // Store new spectrum in queue
        SpectrumData S = new SpectrumData();
        // Cloned because threadStartExposure clears threadSpecBuffer for the next exposure while
        // this copy waits in the queue.
        S.Spectrum = (float[])threadSpecBuffer.Clone();
        S.ExposureTime = threadExposureTime;
        S.Averaging = threadAveraging;
        S.SaturationValue = maxCcdValue;
        // Minimum and maximum cover all averaged exposures. For example, min 1000 and max 9000
        // give 8000 / 15383, about 0.52.
        S.LoadLevel = ((float)(threadMaxLevel - threadMinLevel)) / (float)(maxCcdValue - threadMinLevel);
        // Queries the device from the exposure thread; SendReceiveData serialises this through the
        // usb lock.
        S.Temperature = Temperature;
        // Back-dated to the start of acquisition. With 0.1 s exposure and 10 averages, the stamp
        // is 1 s before now.
        S.TimeStamp = DateTime.Now - TimeSpan.FromSeconds(S.ExposureTime * S.Averaging);
        lock (spectraQueue) {
          spectraQueue.Enqueue(S);
        }

        NewSpectrumAvailable = true;
        CanSleep = true;
        return SpectrometerStatus.Idle;

      } else {
        NewSpectrumAvailable = false;
        // CanSleep is false, so the thread goes straight on to the next exposure of the average.
        CanSleep = false;
        return SpectrometerStatus.WaitingForTrigger;
      }
    }

    /// <summary>
    /// Returns a spectrum from the queue. Throws an InvalidOperationException when there is no data
    /// </summary>
    /// <returns>Spectrum data</returns>
    public override SpectrumData GetSpectrumData() {

      // If the thread died, do it here
      if (Status == SpectrometerStatus.Failed) throw exposureThreadException;

      SpectrumData d;
      lock (spectraQueue) {
        if (spectraQueue.Count == 0) throw new InvalidOperationException("No data to read.");

        // Read data
        d = spectraQueue.Dequeue();
      }
      if (d.Spectrum == null) throw new InvalidOperationException("No data to read.");
      // Turns the sum into a mean. This comes before dark correction and intensity calculation, so
      // both receive the per-exposure mean.
      for (int i = 0; i < numDataValues; i++) d.Spectrum[i] = d.Spectrum[i] / d.Averaging;
      DoCorrectDark(d);
      DoIntensityCalculation(d);

      // Get load level and time info
      loadLevel = d.LoadLevel;
      timeStamp = d.TimeStamp;

      return d;
    }

    public override void LoadUserCalibration() {
      base.LoadUserCalibration();

      // Read wavelength calibration

      if (ReadInteger(MessageTypes.GetWavelengthCoeffCount) != wavelengthCoefficients.Length) throw new ArgumentOutOfRangeException("Wavelength coefficient count not supported.");
      // The coefficient index is sent as the one-byte parameter.
      for (int i = 0; i < wavelengthCoefficients.Length; i++) wavelengthCoefficients[i] = ReadFloat(MessageTypes.GetWavelengthCoeff, (byte)i);

      // Read sensitivity calibration
      try {
        byte[] calSpec = ReadData(MessageTypes.GetIrradianceCalibr);

        // Four bytes per pixel, one float each. Any other length keeps the sensitivity calibration
        // loaded by the base class.
        if (calSpec.Length == pixelCount * 4) { // Only use correct calibration data
          float v;
          for (int i = 0; i < pixelCount; i++) {
            v = BitConverter.ToSingle(calSpec, i * 4);
            // Stored as reciprocals, so 0.5 becomes 2. Zero entries become 1 to avoid dividing by
            // zero.
            if (v == 0) sensitivityCalibration[i] = 1; else sensitivityCalibration[i] = 1 / v;
          }
        }
      } catch { /* We're done if no sensititivy calibration is available */ }

      // Successfully loaded calibration
      calibrationLoadError = "";

    }

    private void InitializePort() {
    }

    public override SpectrometerTriggerOptions TriggerOption { 
      get {return triggerOption;} 
      set { throw new NotSupportedException();} 
    }

    /// <summary>
    /// Sends some data to and/or reads some data from the device
    /// </summary>
    /// <param name="MessageType">Type of message to send (and to receive)</param>
    /// <param name="Payload">Data to send (null if nothing to send)</param>
    /// <param name="ReadReply">If true, reply from device will be read</param>
    /// <returns>Received payload data</returns>
    private unsafe byte[] SendReceiveData(MessageTypes MessageType, byte[] Payload, bool ReadReply) {
      // Frame layout: 44-byte header, then any payload over 16 bytes, then 16 zero bytes and 4
      // closing bytes. bytes_remaining counts everything after the header, so a plain request is
      // 44 + 20 = 64 bytes.
      if (!isOpen) throw new InvalidOperationException("Device connection is closed.");

      lock (usb) {

        // Create message header:
        ooi_binary_protocol_header OutMessage = new ooi_binary_protocol_header();
        OutMessage.start_bytes = 0xc001;
        OutMessage.protocol_version = 0x1100;
        OutMessage.checksum_type = 0;
        OutMessage.bytes_remaining = 20;
        // Set when no reply data is wanted. The reply header is still read and checked below.
        if (!ReadReply) OutMessage.flags |= 0x0004;
        OutMessage.message_type = (uint)MessageType;

        byte[] payload = null;
        if (Payload != null) {
          // Payloads of up to 16 bytes travel in the header's immediate_data field and do not
          // change bytes_remaining.
          if (Payload.Length <= 16) {
            for (int i = 0; i < Payload.Length; i++) OutMessage.immediate_data[i] = Payload[i];
            OutMessage.immediate_data_length = (byte)Payload.Length;
          } else {
            payload = Payload;
            OutMessage.bytes_remaining += (uint)Payload.Length;
          }
        }

        // Send the data
        byte[] buffer = new byte[44 + OutMessage.bytes_remaining];
        int k = 0;
        for (int i = 0; i < 44; i++) buffer[k++] = OutMessage.as_array[i];
        if (payload != null) for (int i = 0; i < payload.Length; i++) buffer[k++] = payload[i];
        for (int i = 0; i < 16; i++) buffer[k++] = 0;
        buffer[k++] = 0xc5;
        buffer[k++] = 0xc4;
        buffer[k++] = 0xc3;
        buffer[k++] = 0xc2;

        usb.Write(buffer);
        // Only the first 64 bytes of the reply are read here. They are parsed by overlaying them
        // on the same header struct.
        usb.Read(inbuffer);

        // Check incoming message
        for (int i = 0; i < 44; i++) OutMessage.as_array[i] = inbuffer[i];

        // A message from device may be not a response!
        if ((OutMessage.flags & 0x0001) == 0)
          throw new ArgumentOutOfRangeException("Message from device is not a response.");

        if ((OutMessage.flags & 0x0008) != 0)
          throw new ArgumentOutOfRangeException("NACK error " + OutMessage.errno + " from device.");

        if ((OutMessage.flags & 0x0010) != 0)
          throw new ArgumentOutOfRangeException("Exception error " + OutMessage.errno + " from device.");

        if ((OutMessage.flags & 0x0020) != 0)
          throw new InvalidOperationException("Communication protocol not supported by device.");

        // Rejects a reply that belongs to a different command.
        if (OutMessage.message_type != (uint)MessageType)
          throw new DeviceCommunicationException("Message type in reply does not match.");

        if (!ReadReply) return null;

        // Read additional data
        int readBytes = (int)(OutMessage.bytes_remaining)-20;
        // Larger replies spill past the first packet. For example, a 2048-byte spectrum has
        // bytes_remaining 2068: inbuffer carries the first 20 data bytes, and usb.Read gets the
        // other 2028 plus the 20 closing bytes. The loop shifts the 2028 bytes up by 20, dropping
        // the closing bytes, and runs downward so the overlapping copy does not overwrite bytes it
        // still has to move. The first 20 bytes then fill the gap.
        if (readBytes > 20) {
          // Too much data for immediate reply, read the rest
          byte[] b = new byte[readBytes];
          usb.Read(b);

          // Copy regular immediate data
          for (int i = readBytes - 20 - 1; i >= 0; i--) b[i + 20] = b[i];
          for (int i = 0; i < 20; i++) b[i] = inbuffer[i+44];
          return b;

        } else {

          // All data is in header
          byte[] result = new byte[(int)OutMessage.immediate_data_length];
          for (int i = 0; i < OutMessage.immediate_data_length; i++) result[i] = OutMessage.immediate_data[i];
          return result;
        }
      }
    }

    /// <summary>
    /// Reads a string from the device
    /// </summary>
    /// <param name="MessageType">Type of message for the request</param>
    /// <returns>Requested string</returns>
    private string ReadString(MessageTypes MessageType) {
      // Decoded with the system's ANSI code page.
      return Encoding.Default.GetString(SendReceiveData(MessageType, null, true));
    }

    /// <summary>
    /// Reads an integer from the device
    /// </summary>
    /// <param name="MessageType">Type of message for the request</param>
    /// <returns>Requested integer</returns>
    private int ReadInteger(MessageTypes MessageType) {
      byte[] B = SendReceiveData(MessageType, null, true);
      // A one-byte reply is read as unsigned. Two bytes are read as signed Int16 and
      // sign-extended.
      switch (B.Length) {
        case 1: return B[0];
        case 2: return BitConverter.ToInt16(B, 0);
        case 4: return BitConverter.ToInt32(B, 0);
        default: throw new DeviceCommunicationException("Unexpected number of bytes " + B.Length + " in device reply.");
      }
    }

    /// <summary>
    /// Reads a float from the device
    /// </summary>
    /// <param name="MessageType">Type of message for the request</param>
    /// <param name="Parameter">One-byte message parameter</param>
    /// <returns>Requested float value</returns>
    private float ReadFloat(MessageTypes MessageType, byte Parameter) {
      byte[] b=new byte[] {Parameter};
      // Throws if the reply is shorter than 4 bytes.
      return BitConverter.ToSingle(SendReceiveData(MessageType, b, true),0);
    }

    /// <summary>
    /// Writes a message without payload to the device
    /// </summary>
    /// <param name="MessageType">Type of message to send</param>
    private void WriteCommand(MessageTypes MessageType) {
      SendReceiveData(MessageType, null, false);
    }

    /// <summary>
    /// Writes an integer to the device (4 bytes, little-endian)
    /// </summary>
    /// <param name="MessageType">Type of message for the new value</param>
    /// <param name="Parameter">The 32-bit parameter</param>
    private void WriteInteger(MessageTypes MessageType, int Parameter) {
      // Four bytes, so the value always fits in the header's immediate data.
      SendReceiveData(MessageType, BitConverter.GetBytes(Parameter), false);
    }

    /// <summary>
    /// Reads a variable-length data field from the device
    /// </summary>
    /// <param name="MessageType">Type of message for the request</param>
    /// <returns>Requested data field</returns>
    private byte[] ReadData(MessageTypes MessageType) {
      return SendReceiveData(MessageType, null, true);
    }

    /// <summary>
    /// The 44-byte array overlays the typed fields, so the header can be copied to and from the
    /// wire byte by byte. Offsets must match the protocol, and multi-byte fields are stored in
    /// machine byte order.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private unsafe struct ooi_binary_protocol_header {
      [FieldOffsetAttribute(0)]
      public fixed byte as_array[44];
      [FieldOffsetAttribute(0)]
      public ushort start_bytes;
      [FieldOffsetAttribute(2)]
      public ushort protocol_version;
      [FieldOffsetAttribute(4)]
      public ushort flags;
      [FieldOffsetAttribute(6)]
      public ushort errno;
      [FieldOffsetAttribute(8)]
      public uint message_type;
      [FieldOffsetAttribute(12)]
      public uint regarding;
      [FieldOffsetAttribute(16)]
      public fixed byte reserved[6];
      [FieldOffsetAttribute(22)]
      public byte checksum_type;
      [FieldOffsetAttribute(23)]
      public byte immediate_data_length;
      [FieldOffsetAttribute(24)]
      public fixed byte immediate_data[16];
      [FieldOffsetAttribute(40)]
      public uint bytes_remaining;

    }


  }
}
