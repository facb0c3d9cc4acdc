using System;
using System.Collections.Generic;
using RgbDriverKit;
using System.IO.Ports;

namespace Waves
{
	/// <summary>
	/// Control pins of a MSP430 FET Access Tool.
	/// </summary>
	class DTRInterface : DigitalInterface
	{
		#region Variables

		/// <summary>
		/// Communication port used for the device.
		/// </summary>
		SerialPort port;

		#endregion    // Variables



		#region Constructor and Initialization

		/// <summary>
		/// Create a new digital interface object.
		/// </summary>
		/// <param name="PortName">
		/// Name of the serial port the device is connected to.
		/// </param>
		public DTRInterface(string PortName)
		{
			this.portName = PortName;
			this.modelName = "Single bit digital interface";
			this.numPins = 2;
		}


		/// <summary>
		/// Find all available digital interfaces.
		/// </summary>
		/// <returns>
		/// Array of device objects of all serial ports that can be opened.
		/// </returns>
		public static DTRInterface[] SearchDevices()
		{
			// Search all serial ports
			List<DTRInterface> devices = new List<DTRInterface>();
			String[] ExistingPorts = System.IO.Ports.SerialPort.GetPortNames();
			DTRInterface TestDevice;
			foreach (String AvailablePort in ExistingPorts)
			{
				TestDevice = new DTRInterface(AvailablePort);
				// Any port that opens is listed, whatever is attached to it.
				if (TestDevice.CheckPort(false)) devices.Add(TestDevice);
			}

			return devices.ToArray();
		}


		/// <summary>
		/// Check if the given device is available.
		/// </summary>
		/// <param name="ActiveScan">
		/// Do not use this parameter, just specify False.
		/// </param>
		/// <returns>
		/// True if the device is available, otherwise false.
		/// </returns>
		private bool CheckPort(bool ActiveScan)
		{
			// Is the port open?
			if (isOpen) return true;

			// Ensure that no communication is performed before the
			// user has opened the device.
			if (ActiveScan) return false;

			// Try to open the port that the user specified
			try
			{
				// Opening and closing once tests that the port is free. A port held by another
				// program fails here and is left out of the search.
				OpenPort(this.portName);
				ClosePort();
			}
			catch
			{
				// The user-specified port could not be opened
				return false;
			}

			return true;
		}

		#endregion    // Constructor and Initialization



		#region Device Control

		/// <summary>
		/// Open the device.
		/// </summary>
		public override void Open()
		{
			// Open device
			Close();
			OpenPort(PortName);
			try
			{
				// Initialize pins
				this.AllPins = 0;
				// isOpen is set only after the pins have been written, so a failure here leaves
				// the object closed.
				this.isOpen = true;
			}
			catch (Exception ex)
			{
				ClosePort();
				this.isOpen = false;
				throw new Exception("Device not found on " + portName + " (" + ex.Message + ")");
			}
		}



		/// <summary>
		/// Close the device when it is no longer needed.
		/// </summary>
		public override void Close()
		{
			if (!isOpen) return;
			try
			{
				ClosePort();
			}
			catch
			{
				// Port is already closed
			}
			this.isOpen = false;
		}


		/// <summary>
		/// Get the current state of one pin.
		/// </summary>
		/// <param name="pin">
		/// Number of the pin in question.
		/// </param>
		/// <returns>
		/// True if the pin is set, false if the pin is cleared.
		/// </returns>
		public override bool GetPin(int pin)
		{
            // Pin 0 maps to RTS and pin 1 to DTR, matching bits 0 and 1 of AllPins.
            if (pin == 0) return port.RtsEnable;
			if (pin == 1) return port.DtrEnable;
			throw new Exception("Only two pins available");
		}



		/// <summary>
		/// Set the state of one pin.
		/// </summary>
		/// <param name="pin">
		/// Number of the pin in question.
		/// </param>
		/// <param name="state">
		/// True to set the pin, false to clear the pin.
		/// </param>
		public override void SetPin(int pin, bool state)
		{
            if (pin == 0) port.RtsEnable = state;
			else if (pin == 1) port.DtrEnable = state;
			else throw new Exception("Only two pins available");
			OnOutputChanged();
		}



		/// <summary>
		/// Get the current state of all pins.
		/// </summary>
		/// <returns>
		/// Bit 0 reflects the state of pin 0 and so on.
		/// Bits in excess of the pins of the interface are zero.
		/// </returns>
		public override int AllPins
		{
			get
			{
				return (port.DtrEnable ? 2 : 0)| (port.RtsEnable ? 1 : 0);
			}
			set
			{
                // Only bits 0 and 1 are used, so 3 sets both lines, 2 sets only DTR and higher
                // bits are ignored. A single change event is raised for both lines.
                port.DtrEnable = ((value & 2) > 0);
                port.RtsEnable = ((value & 1) > 0);
				OnOutputChanged();
			}
		}


		/// <summary>
		/// Open the serial port.
		/// </summary>
		/// <param name="portname">
		/// Name of the serial port to open.
		/// </param>
		private void OpenPort(string portname)
		{
			port = new SerialPort();
			port.PortName = portname;
			port.BaudRate = 115200;
			port.Parity = Parity.None;
			port.DataBits = 7;
			port.StopBits = StopBits.One;
			port.Handshake = Handshake.None;
			// Both lines are cleared before the port opens, so the outputs start low.
			port.DtrEnable = false;
			port.RtsEnable = false;
			port.Open();
			// The stream's finalizer is suppressed while the port is open. ClosePort re-registers
			// it first, so the two calls must stay paired.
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

		#endregion	// Device Control
	}
}
