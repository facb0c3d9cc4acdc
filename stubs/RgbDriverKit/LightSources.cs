// Stands in for the missing driver library RgbDriverKit: light sources. RgbLaser and QwavePwmLightSource
// talk through the FTDI stand-in (no device is found here); SimulatedLaser needs no hardware.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RgbDriverKit
{
    /// <summary>
    /// Light source with adjustable output power.
    /// </summary>
    public abstract class AdjustableLightSource : Device
    {
        protected bool enabled;
        protected float maxOutputPower;
        protected float outputPower;
        protected ModulationModes modulationMode = ModulationModes.ConstantPowerMode;
        protected LightSourceStatusFlags status = LightSourceStatusFlags.NoError;
        protected LightSourceType type = LightSourceType.Unknown;
        protected float wavelength;

        /// <summary>Output on or off.</summary>
        public virtual bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>Maximum output power in mW.</summary>
        public float MaxOutputPower
        {
            get { return maxOutputPower; }
        }

        /// <summary>Output power in mW, 0 to MaxOutputPower.</summary>
        public virtual float OutputPower
        {
            get { return outputPower; }
            set
            {
                if (value < 0 || value > maxOutputPower)
                    throw new ArgumentOutOfRangeException("OutputPower", "Output power out of range.");
                outputPower = value;
            }
        }

        public virtual ModulationModes ModulationMode
        {
            get { return modulationMode; }
            set { modulationMode = value; }
        }

        public virtual LightSourceStatusFlags Status
        {
            get { return status; }
        }

        public LightSourceType Type
        {
            get { return type; }
        }

        /// <summary>Emission wavelength in nm.</summary>
        public float Wavelength
        {
            get { return wavelength; }
        }
    }

    /// <summary>
    /// Laser with a text command interface over FTDI.
    /// </summary>
    public class RgbLaser : AdjustableLightSource
    {
        private const uint VendorProductID = 0x04036001;
        private FtdiInterface ftdi;
        private string ftdiSerialNo;

        public static RgbLaser[] SearchDevices()
        {
            List<RgbLaser> result = new List<RgbLaser>();
            foreach (FtdiInterface.FT_DEVICE_LIST_INFO_NODE node in FtdiInterface.GetDevices())
                if (node.ID == VendorProductID)
                    result.Add(new RgbLaser(node.SerialNumber, node.Description));
            return result.ToArray();
        }

        public RgbLaser(string FtdiSerialNo, string Description)
        {
            ftdiSerialNo = FtdiSerialNo;
            ftdi = new FtdiInterface(FtdiSerialNo);
            serialNo = FtdiSerialNo;
            modelName = Description;
            manufacturer = "RGB Photonics";
        }

        public string FtdiSerialNo
        {
            get { return ftdiSerialNo; }
        }

        public override void Open()
        {
            Close();
            ftdi.Open();
            isOpen = true;
            try
            {
                maxOutputPower = ParseFloat(ReadString("MAXP"));
                wavelength = ParseFloat(ReadString("WL"));
                outputPower = ParseFloat(ReadString("P"));
                enabled = ReadString("ON") == "1";
            }
            catch
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Opens the connection without reading the laser parameters (for firmware updates).
        /// </summary>
        public void OpenForDebug()
        {
            Close();
            ftdi.Open();
            isOpen = true;
        }

        public override void Close()
        {
            if (isOpen)
                ftdi.Close();
            isOpen = false;
        }

        public override bool Enabled
        {
            get { return enabled; }
            set
            {
                WriteString("ON", value ? "1" : "0");
                enabled = value;
            }
        }

        public override float OutputPower
        {
            get { return outputPower; }
            set
            {
                WriteString("P", value.ToString(CultureInfo.InvariantCulture));
                base.OutputPower = value;
            }
        }

        public override string SoftwareVersion
        {
            get { return ReadString("VER"); }
        }

        public override string HardwareVersion
        {
            get { return ReadString("HWV"); }
        }

        public override string ModelID
        {
            get { return ReadString("MID"); }
        }

        /// <summary>
        /// Starts the LPC ISP bootloader; the connection closes.
        /// </summary>
        public void StartIspBootloader(string password)
        {
            WriteString("ISP", password);
            Close();
        }

        /// <summary>
        /// Sends "Command Value" and expects "OK".
        /// </summary>
        public void WriteString(string Command, string Value)
        {
            string reply = Send(Command + " " + Value);
            if (reply != "OK")
                throw new DeviceCommunicationException("Command " + Command + " failed: " + reply);
        }

        /// <summary>
        /// Sends "Command?" and returns the answer.
        /// </summary>
        public string ReadString(string Command)
        {
            return Send(Command + "?");
        }

        private string Send(string line)
        {
            lock (ftdi)
            {
                if (!isOpen)
                    throw new InvalidOperationException("Device connection is closed.");
                ftdi.WriteLine(line);
                return ftdi.ReadLine();
            }
        }

        private static float ParseFloat(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Pulse-width modulated lamp over FTDI, with its reference emission spectrum.
    /// </summary>
    public class QwavePwmLightSource : AdjustableLightSource
    {
        private const uint VendorProductID = 0x04036015;
        private FtdiInterface ftdi;
        private float frequency;
        private double[] refLambda = new double[0];
        private double[] refValue = new double[0];

        public static QwavePwmLightSource[] SearchDevices()
        {
            List<QwavePwmLightSource> result = new List<QwavePwmLightSource>();
            foreach (FtdiInterface.FT_DEVICE_LIST_INFO_NODE node in FtdiInterface.GetDevices())
                if (node.ID == VendorProductID)
                    result.Add(new QwavePwmLightSource(node.SerialNumber, node.Description));
            return result.ToArray();
        }

        public QwavePwmLightSource(string FtdiSerialNo, string Description)
        {
            ftdi = new FtdiInterface(FtdiSerialNo);
            serialNo = FtdiSerialNo;
            modelName = Description;
            maxOutputPower = 100;
        }

        public override void Open()
        {
            Close();
            ftdi.Open();
            isOpen = true;
            try
            {
                frequency = int.Parse(Send("F?"), CultureInfo.InvariantCulture);
                int n = int.Parse(Send("N?"), CultureInfo.InvariantCulture);
                refLambda = new double[n];
                refValue = new double[n];
                for (int i = 0; i < n; i++)
                {
                    string[] pair = Send("R? " + i).Split(' ');
                    refLambda[i] = double.Parse(pair[0], CultureInfo.InvariantCulture);
                    refValue[i] = double.Parse(pair[1], CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                Close();
                throw;
            }
        }

        public override void Close()
        {
            if (isOpen)
                ftdi.Close();
            isOpen = false;
        }

        /// <summary>PWM frequency in Hz.</summary>
        public float Frequency
        {
            get { return frequency; }
        }

        /// <summary>Output power in percent of the duty cycle.</summary>
        public override float OutputPower
        {
            get { return outputPower; }
            set
            {
                Send("P " + value.ToString(CultureInfo.InvariantCulture));
                base.OutputPower = value;
            }
        }

        public override bool Enabled
        {
            get { return enabled; }
            set
            {
                Send("ON " + (value ? "1" : "0"));
                enabled = value;
            }
        }

        /// <summary>
        /// Reference emission spectrum of the lamp at a wavelength (nm), linearly interpolated; 0 outside.
        /// </summary>
        public double InterpolateRefSpectrumValue(double wavelength)
        {
            int i = Array.BinarySearch(refLambda, wavelength);
            if (i >= 0)
                return refValue[i];
            i = ~i;
            if (i == 0 || i >= refLambda.Length)
                return 0;
            double w = (wavelength - refLambda[i - 1]) / (refLambda[i] - refLambda[i - 1]);
            return refValue[i - 1] + w * (refValue[i] - refValue[i - 1]);
        }

        private string Send(string line)
        {
            lock (ftdi)
            {
                if (!isOpen)
                    throw new InvalidOperationException("Device connection is closed.");
                ftdi.WriteLine(line);
                return ftdi.ReadLine();
            }
        }
    }

    /// <summary>
    /// Simulated laser at 532 nm, up to 100 mW, no hardware. The simulated spectrometer sees its light
    /// while it is open and switched on.
    /// </summary>
    public class SimulatedLaser : AdjustableLightSource
    {
        private static readonly List<SimulatedLaser> openLasers = new List<SimulatedLaser>();

        /// <summary>
        /// Finds the one simulated laser.
        /// </summary>
        public static SimulatedLaser[] SearchDevices()
        {
            return new SimulatedLaser[] { new SimulatedLaser() };
        }

        public SimulatedLaser()
        {
            modelName = "Simulated laser";
            manufacturer = "Simulation";
            serialNo = "1";
            wavelength = 532;
            maxOutputPower = 100;
            outputPower = 10;
        }

        public override bool IsSameDeviceAs(Device OtherDevice)
        {
            return OtherDevice is SimulatedLaser;
        }

        public override void Open()
        {
            lock (openLasers)
                if (!openLasers.Contains(this))
                    openLasers.Add(this);
            isOpen = true;
        }

        public override void Close()
        {
            lock (openLasers)
                openLasers.Remove(this);
            enabled = false;
            isOpen = false;
        }

        /// <summary>
        /// Sum of the output power (mW) of the open, switched-on simulated lasers.
        /// </summary>
        internal static float EmittedPower
        {
            get
            {
                float p = 0;
                lock (openLasers)
                    foreach (SimulatedLaser l in openLasers)
                        if (l.enabled)
                            p += l.outputPower;
                return p;
            }
        }
    }
}
