/*
 * Drives a temperature chamber over a serial line by writing single-letter commands and fixed
 * binary frames, sleeping after each command. SearchDevices tries each system port by opening and
 * closing it. Open asks the user to switch the chamber to external mode, reads a status frame
 * through ActualTemp, then sends a target temperature and turns active control on. Temperatures
 * travel as two bytes, low byte first, holding degrees times ten plus 999; the TargetTemp setter
 * and Temp convert each way. The last 12-character reply stays in retchars and is reused by Open
 * and DiagnoseString, so ActualTemp must have been read first.
 */
using RgbDriverKit;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace Waves
{
    /// <summary>
    /// Driver for Votsch/Weiss VMT temperatur chambers.
    /// </summary>
    public class VoetschTestChamberDriver : TempController
    {
        /// <summary>
        /// Milliseconds slept after each write, giving the chamber time to react before the next
        /// read or write.
        /// </summary>
        private const int WaitAfterCommand = 300;
        private SerialPort port;
        private float targetTemp;
        /// <summary>
        /// Last reply to "J", read with the encoding set in OpenPort so each char holds one raw
        /// byte value.
        /// </summary>
        private string retchars;
        private bool activeControl;

        public VoetschTestChamberDriver(String PortName)
        {
            this.portName = PortName;
            this.modelName = "Heraeus Voetsch Test Chamber";
            this.minTemp = -40;
            this.maxTemp = 180;
        }

        /// <summary>
        /// No bytes are sent while probing, so every port that opens and closes without error is
        /// returned, whether or not a chamber is attached.
        /// </summary>
        public static VoetschTestChamberDriver[] SearchDevices()
        {
            List<VoetschTestChamberDriver> controllers =
                new List<VoetschTestChamberDriver>();

            String[] ports = SerialPort.GetPortNames();

            foreach (String s in ports)
            {
                VoetschTestChamberDriver c = new VoetschTestChamberDriver(s);
                if (c.CheckPort(false)) controllers.Add(c);
            }

            return controllers.ToArray();
        }

        /// <summary>
        /// An already open driver counts as found; with ActiveScan true the port is never tried and
        /// the result is false.
        /// </summary>
        private bool CheckPort(bool ActiveScan)
        {
            if (isOpen) return true;
            if (ActiveScan) return false;

            try
            {
                OpenPort(this.portName);
                ClosePort();
            }
            catch 
            {
                return false;
            }

            return true;
        }


        public override void Open()
        {
            // Calling Close first releases a port left open by an earlier Open before a new
            // SerialPort replaces the field.
            Close();

            OpenPort(this.PortName);
         
            try
            {
                this.port.ReadTimeout = 500;
                this.port.WriteTimeout = 500;

                if (MessageBox.Show("Please set test chamber to external mode" +
                                    Environment.NewLine +
                                    "by pressing the 'Ext' soft key.",
                                    "Initializing test chamber",
                                    MessageBoxButtons.OKCancel,
                                    MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                {
                    throw new Exception("User cancelled initialization.");
                }

                this.port.Write("B");
                System.Threading.Thread.Sleep(WaitAfterCommand);

                isOpen = true;

                // NaN turns off the target-echo check in ActualTemp, since no target has been sent
                // yet.
                this.targetTemp = float.NaN;
                float temp = this.ActualTemp; //we need a value for this.retchars

                // ActualTemp returns the actual temperature, so the target field (bytes 0-1) is
                // decoded again from the stored frame; if the chamber marks it invalid, 25 °C is
                // sent instead.
                temp = Temp(this.retchars[0], this.retchars[1]);

                if (float.IsNaN(temp))
                {
                    this.TargetTemp = 25.0f;
                }
                else
                {
                    this.TargetTemp = temp;
                }

                // Clearing the field first makes the setter below see a change and actually write
                // "L".
                activeControl = false;
                this.ActiveControl = true;

                this.manufacturer = "Heraeus Vötsch";
                this.modelName = "Test Chamber VMT 04-35";
            }
            catch (Exception e)
            {
                // Any failure, including the user pressing Cancel, releases the port and rethrows
                // with the port name added.
                ClosePort();
                isOpen = false;
                throw new Exception("Device not found on " + this.portName + " (" + e.Message + ")");
            }
        }

        public override void Close()
        {
            if (!isOpen) return;

            try
            {
                // With control handed back (false), "M" and then "F" are written before closing;
                // errors are swallowed so isOpen still ends false.
                if (!activeControl)
                {
                    this.port.Write("M");
                    System.Threading.Thread.Sleep(WaitAfterCommand);

                    this.port.Write("F");
                }

                ClosePort();
            }
            catch
            {
            }

            this.isOpen = false;
        }

        public override float TargetTemp
        {
            get
            {
                return this.targetTemp;
            }
            set
            {
                byte[] a = new byte[7];
                // The cast truncates toward zero, so 23.57 °C becomes 235; 235 + 999 = 1234, sent
                // as low byte 210 and high byte 4.
                int word = ((int)(value * 10.0f)) + 999;

                // °C*10 + 999
                a[0] = (byte)(word % 256);
                a[1] = (byte)(word / 256);

                //Time [min]
                a[2] = 0;

                //Lower boundary
                word = ((int)(this.minTemp * 10.0f)) + 999;
                a[3] = (byte)(word % 256);
                a[4] = (byte)(word / 256);

                //Upper boundary
                word = ((int)(this.maxTemp * 10.0f)) + 999;
                a[5] = (byte)(word % 256);
                a[6] = (byte)(word / 256);

                // The 7-byte frame follows "I": target, a zero time byte, then lower and upper
                // bounds from minTemp and maxTemp.
                this.port.Write("I"); //activate program mode
                System.Threading.Thread.Sleep(WaitAfterCommand);

                this.port.Write(a, 0, 7);
                System.Threading.Thread.Sleep(WaitAfterCommand);

                // The stored target is decoded back from the sent bytes, so it matches what the
                // chamber echoes and the check in ActualTemp passes despite truncation.
                this.targetTemp = ((a[0] + a[1] * 256) - 999) / 10.0f;
            }
        }

        public override float ActualTemp
        {
            get
            {
                this.port.Write("J"); // Activate blockwise data call

                System.Threading.Thread.Sleep(WaitAfterCommand);
               
                // ReadExisting returns only what has arrived during the sleep, so a slow or
                // partial reply has fewer than 12 chars and throws below.
                retchars = this.port.ReadExisting(); // always 12 characters
               
                System.Threading.Thread.Sleep(WaitAfterCommand);
                
                if (retchars == null || retchars.Length == 0) throw new Exception("No answer from device.");
                if (retchars.Length != 12) throw new Exception( retchars.Length.ToString() +
                                                               " bytes returned, but 12 expected.");

                // The echoed target must equal the stored one unless either is NaN; a mismatch
                // throws instead of returning a reading.
                float tt = Temp(retchars[0], retchars[1]);

                if (!float.IsNaN(tt) && !float.IsNaN(targetTemp) && tt != targetTemp)
                {
                    throw new Exception("Wrong target temperature in reply from device (" +
                                        tt.ToString() + " °C)");
                }

                return Temp(retchars[5], retchars[6]);
            }
        }

        public override bool SensorOK
        {
            get
            {
                return true;
            }
        }
        
        public string DiagnoseString()
        {
            string ac;
            // The last byte modulo 8 selects the status: 1 is off, 3 cooling, 5 and 7 heating,
            // anything else Stopped. Example: byte 13 gives 5, "Heating".
            int val = (retchars[11] % 8);

            switch (val)
            {
                case 1:
                    ac = "Control off";
                    break;
                case 3:
                    ac = "Cooling";
                    break;
                case 5:
                    ac = "Heating";
                    break;
                case 7:
                    ac = "Heating";
                    break;
                default:
                    ac = "Stopped";
                    break;
            }

            // Reads the frame kept from the last ActualTemp call, so it throws if none has been
            // read yet.
            return "Target temperature: " + Temp(retchars[0], retchars[1]).ToString("0.0") + Environment.NewLine +
                   "Elapsed time: " + Time(retchars[3], retchars[4]).ToString() + " min" + Environment.NewLine +
                   "Actual temperature: " + Temp(retchars[5], retchars[6]).ToString("0.0") + Environment.NewLine +
                   "Range: " + Temp(retchars[7], retchars[8]).ToString("0.0") + " to " +
                               Temp(retchars[9], retchars[10]).ToString("0.0") + Environment.NewLine +
                   "Status: " + ac;
        }

    

        private float Temp(char lowByte, char highByte)
        {
            // A '?' low byte with high byte 3, 4 or 5 decodes as NaN; anything else is (low +
            // high*256 - 999) / 10, e.g. 210 and 4 give 23.5.
            if (lowByte == '?' && highByte == 4) return float.NaN; //no answer
            if (lowByte == '?' && highByte == 5) return float.NaN; //sensor broken
            if (lowByte == '?' && highByte == 3) return float.NaN; //value not valid
            return ((((byte)lowByte) + ((byte)highByte) * 256) - 999) / 10.0f;
        }

        private float Time(char lowByte, char highByte)
        {
            // Elapsed minutes are a plain two-byte count, low byte first, with '?' in either byte
            // giving NaN.
            if (lowByte == '?' || highByte == '?') return float.NaN;
            return ((((byte)lowByte) + ((byte)highByte) * 256));
        }

        public override bool ActiveControl
        {
            get
            {
                return activeControl;
            }
            set
            {
                // Setting the current value sends nothing.
                if (this.activeControl == value) return;

                this.activeControl = value;

                if (this.activeControl)
                {
                    this.port.Write("L"); // set UC active
                }
                else 
                {
                    this.port.Write("M"); // set EC active
                }

                System.Threading.Thread.Sleep(WaitAfterCommand);
            }
        }

        public override bool TargetReached
        {
            // Always true; the chamber is not asked whether the target has been reached.
            get { return true; }
        }

        private void OpenPort(String portname)
        {
            this.port           = new SerialPort();
            this.port.PortName  = portname;
            this.port.BaudRate  = 9600;
            this.port.Parity    = Parity.None;
            this.port.DataBits  = 8;
            this.port.StopBits  = StopBits.One;
            this.port.Handshake = Handshake.None;
            // Code page 28591 maps each byte 0-255 to the char of the same value, so the (byte)
            // casts in Temp recover the raw bytes.
            this.port.Encoding  = System.Text.Encoding.GetEncoding(28591);
            this.port.Open();
                              
            // The base stream's finalizer stays suppressed while the port is open and is
            // re-registered in ClosePort before closing, so every OpenPort must be paired with a
            // ClosePort.
            GC.SuppressFinalize(this.port.BaseStream);
        }

        private void ClosePort()
        {
            GC.ReRegisterForFinalize(this.port.BaseStream);
            this.port.Close();
        }
    }
}
