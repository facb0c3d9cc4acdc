/*
 * Drives a Grundig FG 100 function generator over a serial port with text commands, as a
 * FrequencyGenerator subclass. OpenPort and ClosePort bracket every session and set up the line.
 * Queries go out as the command plus '?' through ReadString, and ReadFloat and ReadInteger parse
 * the part of the reply after its first space. Each property setter writes its command and then
 * calls CheckErrorStatus, which asks for the device error code and throws on any nonzero value.
 * The properties all use the port that Open leaves open, while SearchDevices probes ports with
 * short-lived connections that it closes again.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using RgbDriverKit;

namespace Waves
{
    /// <summary>
    /// Reports its limits to the base class through maxFrequency, maxVoltage and waveformAvailable,
    /// and keeps one SerialPort that each OpenPort call replaces.
    /// </summary>
    public class GrundigFunctionGenerator : FrequencyGenerator
    {
        #region constructors
        /// <summary>
        /// Only sets fields; no port is touched until CheckPort or Open runs. Only Rectangular is
        /// flagged available here, even though the Waveform property maps five waveforms.
        /// </summary>
        public GrundigFunctionGenerator(string PortName)
        {
            base.maxFrequency = 20000000;
            base.maxVoltage = 10;
            base.waveformAvailable[(int)Waveforms.Rectangular] = true;

            this.portName = PortName;
            this.modelName = "FG 100";
            this.manufacturer = "Grundig";
        }
        /// <summary>
        /// Tries every serial port name the system reports and keeps each one whose port opens and
        /// closes without an exception. The check is passive and sends no identification query, so
        /// a listed port may hold any device.
        /// </summary>
        public static GrundigFunctionGenerator[] SearchDevices()
        {
            List<GrundigFunctionGenerator> devices = new List<GrundigFunctionGenerator>();
            string[] portNames = SerialPort.GetPortNames();
            foreach (string portName in portNames)
            {
                GrundigFunctionGenerator fg = new GrundigFunctionGenerator(portName);
                if (fg.CheckPort(false)) devices.Add(fg);
            }
            return devices.ToArray();
        }
        #endregion
        /// <summary>
        /// An identification reply must start with this. Open takes the serial number from the
        /// third comma-separated field, so a reply shaped like GRUNDIG,FG100,x yields x.
        /// </summary>
        private const string DeviceID = "GRUNDIG,FG100";
        /// <summary>
        /// Null until the first OpenPort call, which replaces it with a new instance.
        /// </summary>
        private SerialPort port;
        /// <summary>
        /// Returns true at once when the device is already open. With ActiveScan false, Response is
        /// preset to DeviceID, so the result only says whether the port opened and closed; with it
        /// true, the *IDN? reply is compared. The 100 ms timeouts keep a silent port from stalling
        /// the probe, and any exception, including one from ClosePort, yields false.
        /// </summary>
        private bool CheckPort(bool ActiveScan)
        {
            if (this.isOpen) return true;
            string Response;
            try
            {
                this.OpenPort(this.portName);
                try
                {
                    this.port.ReadTimeout = 100;
                    this.port.WriteTimeout = 100;
                    if (ActiveScan) Response = this.ReadString("*IDN");
                    else Response = GrundigFunctionGenerator.DeviceID;
                }
                finally
                {
                    this.ClosePort();
                }
            }
            catch
            {
                return false;
            }
            return Response.StartsWith(GrundigFunctionGenerator.DeviceID);
        }
        /// <summary>
        /// Closes any earlier session first, then identifies the device with 5 s timeouts and turns
        /// sweep mode off. Any failure inside, including an unsupported reply or one with fewer
        /// than three fields, closes the port and is rethrown as DeviceNotFoundException carrying
        /// the inner message. isOpen is set only after the error check passes.
        /// </summary>
        public override void Open()
        {
            this.Close();
            this.OpenPort(this.PortName);
            try
            {
                this.port.ReadTimeout = 5000;
                this.port.WriteTimeout = 5000;
                string Response = this.ReadString("*IDN");
                if (!Response.StartsWith(GrundigFunctionGenerator.DeviceID))
                    throw new DeviceNotFoundException("Device " + Response + " not supported");
                string[] parts = Response.Split(',');
                this.serialNo = parts[2];
                // Switch the sweep mode off.
                this.WriteString("SWP_OFF");
                this.CheckErrorStatus();
                this.isOpen = true;
            }
            catch (Exception ex)
            {
                this.ClosePort();
                this.isOpen = false;
                throw new DeviceNotFoundException("Device not found on " + this.portName + " (" + ex.Message + ")");
            }
        }
        /// <summary>
        /// Does nothing unless open. Errors while closing are swallowed, so isOpen always ends
        /// false.
        /// </summary>
        public override void Close()
        {
            if (!this.isOpen) return;
            try
            {
                this.ClosePort();
            }
            catch { }
            this.isOpen = false;
        }
        /// <summary>
        /// The setter sends the value in invariant-culture form, for example FREQ 1000.5, and then
        /// checks the error code.
        /// </summary>
        public override float Frequency
        {
            get
            {
                return this.ReadFloat("FREQ");
            }
            set
            {
                this.WriteFloat("FREQ", value);
                this.CheckErrorStatus();
            }
        }

        /// <summary>
        /// Follows the same query and write pattern as Frequency, using the OFFSET command.
        /// </summary>
        public override float OffsetVoltage
        {
            get
            {
                return this.ReadFloat("OFFSET");
            }
            set
            {
                this.WriteFloat("OFFSET", value);
                this.CheckErrorStatus();
            }
        }

        public override float Voltage
        {
            get
            {
                return this.ReadFloat("LEVEL");
            }
            set
            {
                this.WriteFloat("LEVEL", value);
                this.CheckErrorStatus();
            }
        }

        /// <summary>
        /// Reads true only when the OUT? reply is exactly OUT_ON. The setter sends an OUT and an
        /// SOUT command and checks the error code once, after both, so a failure of either shows up
        /// there.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return (this.ReadString("OUT") == "OUT_ON");
            }
            set
            {
                if (value)
                {
                    this.WriteString("OUT_ON");
                    this.WriteString("SOUT_POS");
                }
                else
                {
                    this.WriteString("OUT_OFF");
                    this.WriteString("SOUT_OFF");
                }
                this.CheckErrorStatus();
            }
        }

        /// <summary>
        /// The getter maps the five WAVE? replies and throws on anything else. For a value outside
        /// those five, the setter sends nothing but still checks the error code.
        /// </summary>
        public override Waveforms Waveform
        {
            get
            {
                switch (this.ReadString("WAVE"))
                {
                    case "W_SINE": return Waveforms.Sinusoidal;
                    case "W_SQUARE": return Waveforms.Rectangular;
                    case "W_TRIANGLE": return Waveforms.Triangle;
                    case "W_RAMPUP": return Waveforms.RampUp;
                    case "W_RAMPDN": return Waveforms.RampDown;
                }
                throw new DeviceCommunicationException("Invalid waveform reply from device");
            }
            set
            {
                switch (value)
                {
                    case Waveforms.Sinusoidal: this.WriteString("W_SINE"); break;
                    case Waveforms.Rectangular: this.WriteString("W_SQUARE"); break;
                    case Waveforms.Triangle: this.WriteString("W_TRIANGLE"); break;
                    case Waveforms.RampUp: this.WriteString("W_RAMPUP"); break;
                    case Waveforms.RampDown: this.WriteString("W_RAMPDN"); break;
                }
                this.CheckErrorStatus();
            }
        }
        /// <summary>
        /// The device takes whole percent and this property uses fractions. The setter rounds to
        /// the nearest percent: 0.5 gives 50.5, truncated to 50, and 0.86 gives 86 and is rejected.
        /// The getter divides, so a DCY reply of 50 gives 0.5.
        /// </summary>
        public override float DutyCycle
        {
            get
            {
                int val = this.ReadInteger("DCY");
                return val / 100f;
            }
            set
            {
                // Limit the input
                int val = (int)(value * 100 + 0.5f);
                if (val < 15 || val > 85)
                    throw new ArgumentOutOfRangeException("This device only allows duty cycles between 15 and 85.");
                this.WriteString("DCY " + val.ToString());
                this.CheckErrorStatus();
            }
        }
        #region Low level commands
        /// <summary>
        /// Creates a fresh SerialPort on each call and opens it at 9600 baud, 8 data bits, no
        /// parity, one stop bit and no handshake. WriteLine and ReadLine use CRLF line endings.
        /// ClosePort must undo the finalizer suppression made here.
        /// </summary>
        private void OpenPort(string portname)
        {
            this.port = new SerialPort();
            this.port.PortName = portname;
            this.port.BaudRate = 9600;
            this.port.Parity = Parity.None;
            this.port.DataBits = 8;
            this.port.StopBits = StopBits.One;
            this.port.Handshake = Handshake.None;
            this.port.NewLine = "\r\n";
            this.port.Open();
            // Proper command reception is hampered by the buffering in the interfacing cable
            // Magically bypassed by fooling the library to delay reading of the serial port stream.
            GC.SuppressFinalize(this.port.BaseStream);
            // Send a tab to flush out the garbage in the input buffer and to flush the output buffer valid commands
            this.port.Write('\t'.ToString());
            // Wakeup the device
            this.port.Write(((char)0x14).ToString());
        }
        /// <summary>
        /// The sleep byte is best-effort, so the port still closes if writing it fails.
        /// Re-registering the base stream for finalization pairs with the suppression in OpenPort.
        /// </summary>
        private void ClosePort()
        {
            // Sleep
            try
            {
                this.port.Write(((char)0x01).ToString());
            }
            catch { }
            GC.ReRegisterForFinalize(this.port.BaseStream);
            this.port.Close();
        }
        /// <summary>
        /// Appends '?' to the command, so *IDN is sent as *IDN?, and returns the next line.
        /// ReadLine throws TimeoutException once the current ReadTimeout passes.
        /// </summary>
        private string ReadString(string command)
        {
            this.port.WriteLine(command + '?');
            string Response = this.port.ReadLine();
            return Response;
        }
        /// <summary>
        /// Keeps only the text after the first space when that space exists and is not the last
        /// character. So FREQ 1000 parses as 1000, and a bare 1000 is parsed whole. The invariant
        /// culture makes the point the decimal separator.
        /// </summary>
        private float ReadFloat(string command)
        {
            string Response = this.ReadString(command);
            int p = Response.IndexOf(' ');
            if (p >= 0 && p < Response.Length - 1)
                Response = Response.Substring(p + 1);
            return float.Parse(Response, System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Strips the reply the same way as ReadFloat, then parses a whole number.
        /// </summary>
        private int ReadInteger(string command)
        {
            string Response = this.ReadString(command);
            int p = Response.IndexOf(' ');
            if (p >= 0 && p < Response.Length - 1)
                Response = Response.Substring(p + 1);
            return int.Parse(Response);
        }
        private void WriteString(string command)
        {
            this.port.WriteLine(command);
        }
        private void WriteFloat(string command, float val)
        {
            this.WriteString(command + ' ' + val.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Queries ERR? and throws a plain Exception carrying any nonzero code. Each setter calls
        /// this after writing, so a rejected setting fails at the property that caused it.
        /// </summary>
        private void CheckErrorStatus()
        {
            int val = this.ReadInteger("ERR");
            if (val != 0) throw new Exception("FG 100 operation error (code: " + val.ToString() + ')');
        }
        #endregion
    }
}
