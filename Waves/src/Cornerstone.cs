using System;
using System.Collections.Generic;
using RgbDriverKit;
using System.IO.Ports;
using System.Globalization;
using System.Threading;

namespace Waves
{
	/// <summary>
	/// Monochromator on a serial port at 9600 baud, 8N1, with CRLF line ends. With handshake mode
	/// on, every command is echoed, then optionally followed by an answer line, then by a confirm
	/// line that is "0" on success.
	/// </summary>
	public class Cornerstone: Monochromator
	{
		private const string DeviceID = "Model 74000 Cornerstone 130";
		private const int defaultTimeout = 8000;

		// Permissible error codes
		public enum ErrorCode : int
		{
			SystemError					= 0,
			InvalidCommand				= 1,
			BadParameter				= 2, 
			WavelengthPositionNotAllowed = 3,
			ScanSpeedTooHigh			= 4,
			ConstSpeedScanNotAllowed	= 5,
			AccessoryNotPresent			= 6,
			AccessoryAlreadyInPosition  = 7,
			CouldNotHomeWavelengthDrive = 8,
			LabelTooLong				= 9,
			NoError						= 100
		} ;
		
		SerialPort port;
		string[] gratingModel;
		double[] gratingFactor;
		double[] gratingOffset;
		int numShutters;
        
		double wavelength;
		int grating;
        bool shutterOpen;

        /// <summary>
        /// One instance is created per port name, and only those passing CheckPort are returned.
        /// </summary>
        public static Cornerstone[] SearchDevices(bool ActiveScan)
        {
            List<Cornerstone> devs = new List<Cornerstone>();
            string[] portNames = SerialPort.GetPortNames();
            foreach (string p in portNames)
            {
                Cornerstone cs = new Cornerstone(p);
                if (cs.CheckPort(ActiveScan)) devs.Add(cs);
            }
            return devs.ToArray();
        }

		/// <summary>
		/// Index 0 is the ruled grating and index 1 the holographic one. The factors and offsets
		/// here are written to the device on Open when they differ.
		/// </summary>
		public Cornerstone(string PortName)
		{
			portName = PortName;
			modelName = "Cornerstone 130";
			manufacturer = "Oriel Instruments";
			
			// See 74000 manual p. 3-9ff
			numGratings = 2;
			gratingModel = new string[numGratings];
			gratingName = new string[numGratings];
			minWavelength = new float[numGratings];
			maxWavelength = new float[numGratings];
			gratingModel[1] = "74023";
			gratingModel[0] = "74024";
			gratingName[1] = "Holo, 1200 l/mm, 250nm Blaze";
			gratingName[0] = "Ruled, 1200 l/mm, 350nm Blaze";
			minWavelength[1] = 180;
			minWavelength[0] = 200;
			maxWavelength[1] = 650;
			maxWavelength[0] = 1600;
			gratingFactor = new double[numGratings];
			gratingOffset = new double[numGratings];
			gratingFactor[1] = 1.0014;
			gratingFactor[0] = 0.99888;
			gratingOffset[1] = 0.031747;
			gratingOffset[0] = 0.028576;

			numShutters = 1;
		}
		/// <summary>
		/// Checks if the specified port has a Cornerstone 130 attached.
		/// </summary>
		/// <param name="ActiveScan">True: open port and verify if device is attached.
		/// False: Use heuristic which avoids opening port (and accidentally moving the device).</param>
		private bool CheckPort(bool ActiveScan)
		{
            if (isOpen) return true; // Port is open, so still using it.

            string ID;
            try
			{
				OpenPort(portName);
                try
                {
                    // With ActiveScan false, a port counts as found when opening, the handshake
                    // echo and closing all succeed. The info? query is skipped.
                    if (ActiveScan)
                    {
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        ID = ReadLine("info?");
                        string[] infostr = ID.Split(new char[] { ',' });
                        // The info? reply is comma-separated with the model name in field 1. A
                        // shorter reply throws, and the port is rejected.
                        ID = infostr[1];
                    }
                    else
                        ID = DeviceID;
                }
                finally
                {
                    ClosePort();
                }
			}
			catch { return false; }
			return ID == DeviceID;
		}		
		
        public override void Open()
        {
            Close();

            OpenPort(this.PortName);
            try
            {
                // Replaces the 100 ms probe timeouts set by OpenPort for normal commands.
                port.ReadTimeout = defaultTimeout;
                port.WriteTimeout = defaultTimeout;
                port.DiscardInBuffer();
                port.DiscardOutBuffer();

                modelName = ReadLine("info?");
                string[] infostr = modelName.Split(new char[] { ',' });
                modelName = infostr[1];
                // Field 2 of the info? reply is the serial number.
                serialNo = infostr[2];

                // Retrieve current wavelength for maintaining software consistency
                wavelength = float.Parse(ReadLine("WAVE?"), CultureInfo.InvariantCulture);

                // Retrieve current grating for maintaining software consistency
                string grat = ReadLine("GRAT?");
                grat = grat.Split(',')[0];
                // The device numbers gratings from 1. They are stored zero-based.
                grating = int.Parse(grat) - 1;

                // Retrieve current shutter state for maintaining software consistency
                shutterOpen = char.Parse(ReadLine("SHUTTER?")) == 'O';

                // Set gratings factors and offsets
                if (GetGratingFactor(0) != gratingFactor[0])
                    SetGratingFactor(0, gratingFactor[0]);
                if (GetGratingFactor(1) != gratingFactor[1])
                    SetGratingFactor(1, gratingFactor[1]);
                if (GetGratingOffset(0) != gratingOffset[0])
                    SetGratingOffset(0, gratingOffset[0]);
                if (GetGratingOffset(1) != gratingOffset[1])
                    SetGratingOffset(1, gratingOffset[1]);

                OnWavelengthChanged();
                // isOpen is set last, so a failure part-way leaves the instrument closed. Every
                // failure is rethrown as DeviceNotFoundException.
                isOpen = true;
            }
            catch (Exception E)
            {
                ClosePort();
                isOpen = false;
                throw new DeviceNotFoundException("Device not found on " + portName + " (" + E.Message + ")");
            }
        }

        public override void Close()
        {
            if (!isOpen) return;
            // Errors while closing are swallowed, so isOpen is always cleared.
            try
            {
                ClosePort();
            }
            catch { };
            isOpen = false;
        }
		
		public override double Wavelength
		{
			get
			{
				return wavelength;
			}
			set
			{
				// Sent with three decimals, so 532.12345 goes out as "GOWAVE 532.123", while the
				// field keeps the unrounded value.
				ReadLine("GOWAVE " + value.ToString("0.000", CultureInfo.InvariantCulture));
				wavelength = value;
				OnWavelengthChanged();
			}
		}
		
		public override bool WavelengthReached { get { return true; } }
		
		public float Calibrate
		{
			set{ ReadLine("CALIBRATE " + value.ToString("0.000", CultureInfo.InvariantCulture)); }
		}

		/// <summary>
        /// Halts motion if any. Equivalent to pressing the STOP key on the front panel.
		/// </summary>
		public void Abort()
		{
			ReadLine("ABORT");
		}
		
		public void FindHome()
		{
			ReadLine("FINDHOME");
		}
		
		// Step numSteps in the current direction (either with or against motor step's increasing direction)
		public void Step(int numSteps)
		{
			ReadLine("STEP " + numSteps);
		}

		public string GratingModel(int grating)
		{
			return gratingModel[grating];
		}
		
		public override int Grating
		{
			get { return grating; }
			set 
			{
				if (value > numGratings || value < 0) throw new ArgumentException("Invalid grating number.");
				if (value != grating)
				{
					// Changing gratings closes the shutter first and restores its old state last.
					// If the GRAT command fails, the shutter stays closed and the grating field is
					// unchanged.
					bool oldShutterState = shutterOpen;
					ShutterOpen = false;
					// Grating moves get 20 s instead of the 8 s default, and the default is
					// restored even on failure.
					port.ReadTimeout = 20000;
					try
					{
						// Software indices 0 and 1 map to device gratings 1 and 2.
						ReadLine("GRAT " + (value + 1));
					}
					finally { port.ReadTimeout = defaultTimeout; }
					grating = value;
					Thread.Sleep(50);
					// The wavelength is re-sent only if the new grating covers it. For example,
					// 1000 nm is kept for grating 0 (200–1600 nm), but for grating 1 (180–650 nm)
					// the device's own wavelength is read back.
					if (wavelength >= minWavelength[grating] && wavelength <= maxWavelength[grating])
						this.Wavelength = wavelength;
					else
					{
						wavelength = float.Parse(ReadLine("WAVE?"), CultureInfo.InvariantCulture);
						OnWavelengthChanged();
					}
					Thread.Sleep(50);
					ShutterOpen = oldShutterState;
				}
			}
		}
		
		public int GratingLines
		{
			get 
			{
				if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
				// Reads or writes the line count of the currently selected grating, with a device
				// round trip each time.
				return int.Parse(ReadLine("GRAT" + (Grating + 1) + "LINES?"));
			}
			set 
			{
				if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
				ReadLine("GRAT" + (Grating + 1) + "LINES " + value);
			}
		}
		
		public int GetGratingLines(int Grating)
		{
			if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
			if (Grating == 0)
				return int.Parse(ReadLine("GRAT1LINES?"),  CultureInfo.InvariantCulture);
			else
				return int.Parse(ReadLine("GRAT2LINES?"), CultureInfo.InvariantCulture);
		}

		public double GratingFactor
		{
			// normally 1.0000 always for both gratings
			get 
			{
				if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
				return double.Parse(ReadLine("GRAT" + (Grating + 1) + "FACTOR?"), CultureInfo.InvariantCulture);
			}
			set 
			{
				if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
				// Factors and offsets go out with six decimals: 0.99888 becomes "0.998880".
				ReadLine("GRAT" + (Grating + 1) + "FACTOR " + value.ToString("0.000000", CultureInfo.InvariantCulture));
			}
		}
		
		// Query grating correction factor even if it is not selected. Grating is 0 or 1.
		public double GetGratingFactor(int Grating)
		{
			if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
			return double.Parse(ReadLine("GRAT" + (Grating+1) + "FACTOR?"), CultureInfo.InvariantCulture);
		}

		// Set grating factor even if the grating is currently not selected. Grating is 0 or 1.
		public void SetGratingFactor(int Grating, double factor)
		{
			if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
			ReadLine("GRAT" + (Grating + 1) + "FACTOR " + factor.ToString("0.000000", CultureInfo.InvariantCulture));
		}
		
		public double GratingOffset
		{
            // normally either 0.0 or 10.0 depending on the grating.
			get 
			{
				if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
				return double.Parse(ReadLine("GRAT" + (Grating+1) + "OFFSET?"), CultureInfo.InvariantCulture);
			}
			set 
			{
				if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
				ReadLine("GRAT" + (Grating+1) + "OFFSET " + value.ToString("0.000000", CultureInfo.InvariantCulture));
			}
		}
		
		public double GetGratingOffset(int Grating)
		{
			if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
			return double.Parse(ReadLine("GRAT" + (Grating+1) + "OFFSET?"), CultureInfo.InvariantCulture);
		}
		
		public void SetGratingOffset(int Grating, double offset)
		{
			if (Grating > numGratings || Grating < 0) throw new ArgumentException("Invalid grating number.");
			ReadLine("GRAT" + (Grating+1) + "OFFSET " + offset.ToString("0.000000", CultureInfo.InvariantCulture));
		}
		
		public int NumShutters { get { return numShutters; } }		

		public bool ShutterOpen
		{
			get { return shutterOpen; }
			set
			{
				if (value)
					ReadLine("SHUTTER O");
				else
					ReadLine("SHUTTER C");
				// The cached state changes only after the device has confirmed the command.
				shutterOpen = value;
			}
		}

		/// <summary>
		/// [OPTIONAL/RECOMMENDED] CORNERSTONE HANDSHAKING mode.  When ON, most commands provide
		/// control of asynchronous-mode operation and force the CS130 to echo the command before
		/// executing the command.The response message does not begin with the command echo, but with the response (if any) specified by the command.The most important operation in this
		/// mode is that the CS130 checks for errors and sends a message if it detects one. 
		/// </summary>
		/// <param name="Mode">True to switch ON, False to switch OFF</param>
		private bool CornerstoneHandshakeMode
		{
			set
			{
				// Convert.ToInt32 yields "HANDSHAKE 1" or "HANDSHAKE 0". The extra confirm line is
				// read only when switching on.
				string cmd = "HANDSHAKE " + Convert.ToInt32(value);
				port.WriteLine(cmd);
				string answer = port.ReadLine();
				if (answer != cmd)
					throw new DeviceCommunicationException("Invalid Echo from device.");
				if (value)
				{
					// If handshake ON, then also read response
					port.ReadLine().TrimEnd();
				}
			}
		}
		
		/// <summary>
		/// WARNING: Not implemented! Would disrupt the system calibration, and is therefore only available in system mode.
		/// Reset the CORNERSTONE to its (completely uncalibrated) factory setting.
		/// </summary>
		public void Reset()
		{
			throw new NotImplementedException("Not implemented! Warning: This will disrupt system calibration.");
		}

		/// <summary>
		/// Retrieve the last error code, if any.
		/// </summary>
		/// <returns>Last error code (which is</returns>
		public ErrorCode GetErrorCode()
		{
			// Talks to the port directly instead of through ReadLine, because ReadLine calls this
			// method on a non-zero confirm and would recurse.
			port.WriteLine("ERROR?");
			port.ReadLine(); // Assume first response line is an echo of the command, call it "old" errorcode
			string s = port.ReadLine(); // Response line is either empty (no error), comes shortly after the echo line (if there is an error), 
										// or comes after a substantial delay (if this is an old error code)
			port.ReadLine().TrimEnd(); // Confirmation line 
			// An empty code line means no error.
			if (s == "")
				return ErrorCode.NoError;
			else
				return (ErrorCode)int.Parse(s);
		}
		
		#region Port Communication

		private void OpenPort(string portname)
		{
			// A new SerialPort is created on every open.
			port = new SerialPort();
			port.PortName = portname;
			port.BaudRate = 9600;
			port.Parity = Parity.None;
			port.DataBits = 8;
			port.StopBits = StopBits.One;
			port.Handshake = Handshake.None;
			port.NewLine = "\r\n";
			port.Open();
            // Supress Finalization to prevent exceptions when garbage collector tries to close file.
            // In .NET 2.0 SerialPort.Close() will invoke GC.Setup for FileStream, and the GC will not 
            // call at exit the Finalize() of SerialStream, causing trouble. In .NET 1.0 SerialPort.Close()
            // will not call GC.ReregisterForFinalize()
            GC.SuppressFinalize(port.BaseStream);
            try
            {
            Thread.Sleep(50);
			// Short timeouts make probing a port without the instrument fail fast. Open raises
			// them to 8 s.
			port.ReadTimeout = 100;
			port.WriteTimeout = 100;
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
            // Handshake mode must be on before any ReadLine(command), since that method expects
            // the echo and confirm lines.
            CornerstoneHandshakeMode = true;
            GetErrorCode(); // Flush initial error
            }
            catch
            {
                ClosePort();
                throw;
            }
		}

		/// <summary>
		/// Pairs with OpenPort by restoring the finalizer that OpenPort suppressed.
		/// </summary>
		private void ClosePort()
		{
            // Supress Finalization to prevent exceptions when garbage collector tries to close file.
            // In .NET 2.0 SerialPort.Close() will invoke GC.Setup for FileStream, and the GC will not 
            // call at exit the Finalize() of SerialStream, causing trouble. In .NET 1.0 SerialPort.Close()
            // will not call GC.ReregisterForFinalize()
			GC.ReRegisterForFinalize(port.BaseStream);
			port.Close();
		}	
		
		/// <summary>
		/// Sends a command and returns result.
		/// </summary>
		/// <param name="command">ASCII string to send to device, with trailing \r\n</param>
		/// <returns>The ASCII result sent by device, without trailing \r\n.</returns>
		private string ReadLine(string command)
		{
			port.WriteLine(command);
			string echo = port.ReadLine();
			if (echo != command) throw new DeviceCommunicationException("Invalid Echo from device.");
			string answer = "";
			// Only commands ending in "?" (or exactly "...") get an answer line, which is trimmed.
			// Other commands return an empty string.
			if (command.EndsWith("?") || command == "...") answer = port.ReadLine().TrimEnd();
			string confirm = port.ReadLine();
			// Any confirm other than "0" triggers an ERROR? query.
			if (confirm != "0") 
			{
				GetErrorCode();
			}
			return answer;
		}
		#endregion
	}
}
