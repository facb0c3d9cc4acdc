using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using Microsoft.Win32;
using System.Threading;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using ScienceKit;
using System.IO;
using System.Globalization;
using RgbDriverKit;

namespace Waves
{
	/// <summary>
	/// Controls a Thorlabs PM100USB optical powermeter.
	/// </summary>
	/// <remarks>If you are looking to write your own powermeter driver, this is a good example
	/// of how to add the VISA and SerialNo properties to the parent device class.</remarks>
	public class PM100USB : OpticalPowermeter
	{
		//device identification
		private const string DeviceID = "PM100USB";
		/// <summary>
		/// Matched against WMI device strings to find the meter's USB VID/PID.
		/// </summary>
		private const string VIDPID = @"VID_1313&PID_8072";
		/// <summary>
		/// VISA search pattern with the same manufacturer and model codes as VIDPID.
		/// </summary>
		private const string FindPatternPM100USB = "USB?*INSTR{VI_ATTR_MANF_ID==0x1313 && VI_ATTR_MODEL_CODE==0x8072}";

		private string resourceName;
		private string softwareVersion;
		private string sensor;
		private float sensorMaxPower;

		//driver types
		private Type resourceManagerType;
		/// <summary>
		/// Types are loaded by reflection from the interop assembly found at runtime, so there is
		/// no compile-time reference to VISA.
		/// </summary>
		private Type formattedIO488Type;

		//instances of driver types
		private object rMgr;
		private object dev;
		private object IO;

		//accessible .NET properties of driver
		private PropertyInfo dev_IO;
		private MethodInfo rMgr_Open;
		private PropertyInfo dev_IO_Timeout;
		private MethodInfo dev_IO_Clear;
		private MethodInfo dev_IO_Close;
		private MethodInfo dev_WriteString;
		private MethodInfo dev_ReadString;
		private PropertyInfo dev_IO_LastStatus;
		private string sensorString = "";

		/// <summary>
		/// Creates a new instance for the given VISA resource.
		/// </summary>
		/// <remarks>The Visa driver must already be installed. Otherwise an exception is thrown.</remarks>
		public PM100USB(string ResourceName)
		{
			//try loading the VISA driver
			Assembly visaDriver = GetIviAssembly();
			// A null result means the NI-VISA registry key or InstDir value is missing.
			if (visaDriver == null)
				throw new Exception("NI-VISA runtime is not installed.");

			//Get .NET types that we need
			resourceManagerType = visaDriver.GetType("Ivi.Visa.Interop.ResourceManagerClass");
			formattedIO488Type = visaDriver.GetType("Ivi.Visa.Interop.FormattedIO488Class");
			Type IType = visaDriver.GetType("Ivi.Visa.Interop.IMessage");

			//Get.NET methods we need for communicating with the device
			rMgr_Open = resourceManagerType.GetMethod("Open");
			dev_WriteString = formattedIO488Type.GetMethod("WriteString");
			dev_ReadString = formattedIO488Type.GetMethod("ReadString");
			dev_IO = formattedIO488Type.GetProperty("IO");
			dev_IO_Timeout = IType.GetProperty("Timeout");
			dev_IO_Clear = IType.GetMethod("Clear");
			dev_IO_Close = IType.GetMethod("Close");
			dev_IO_LastStatus = IType.GetProperty("LastStatus");

			//set resource name
			resourceName = ResourceName;

			//parse serial number
			String[] results = Regex.Split(ResourceName, "::");
			// The resource name must have at least four "::" parts. Part 0 is the interface and
			// part 3 is the serial number, as in "USB0::0x1313::0x8072::SERIAL::INSTR".
			portName = results[0];
			serialNo = results[3];
			modelName = DeviceID;
			manufacturer = "Thorlabs";
		}

		public enum PowermeterSensorType
		{
			None = 0,
			Photodiode = 1,
			Thermo = 2,
			Pyro = 3
		}


		/// <summary>
		/// Looks for connected devices of the correct make/model.
		/// </summary>
		public static new PM100USB[] SearchDevices()
		{
			//get all devices usb connected
			List<PM100USB> deviceList = new List<PM100USB>();

			// WMI only decides whether any meter is attached. The first match runs one VISA search
			// that returns every matching meter, then stops, so each meter is added once. Any
			// exception yields the list gathered so far.
			using (ManagementObjectSearcher usbDevices = new ManagementObjectSearcher("Select * From Win32_USBControllerDevice"))
				try
				{
					using (ManagementObjectCollection usbDevicesCollection = usbDevices.Get())
					{
						foreach (var usbDevice in usbDevicesCollection)
						{
							if (usbDevice.ToString().Contains(VIDPID))
							{
								//ask visa for the correct serial number
								Assembly visaDriver = GetIviAssembly();
								if (visaDriver == null)
									break;
								Type rMgr = visaDriver.GetType("Ivi.Visa.Interop.ResourceManagerClass");
								Object rMgrInstance = Activator.CreateInstance(rMgr);
								MethodInfo rMgr_FindRsrc = rMgr.GetMethod("FindRsrc");

								string[] names = (string[])rMgr_FindRsrc.Invoke(rMgrInstance, new object[] { FindPatternPM100USB });

								foreach (string name in names)
									deviceList.Add(new PM100USB(name));
								break;
							}
						}
					}
				}
				catch (Exception)
				{
				}
			return deviceList.ToArray();
		}


		//get the directory where the IVI/COM driver is located
		private static Assembly GetIviAssembly()
		{
			//looking for the 64-bit version?
			string RegistryPath;
			string DllPath;
			// The process bitness selects both the registry key and the interop DLL folder.
			if (SystemProperties.RunningAs64Bit)
			{
				RegistryPath = @"Software\National Instruments\NI-VISA";
				DllPath = @"VisaCom64\Primary Interop Assemblies\Ivi.Visa.Interop.dll";
			}
			else
			{
				RegistryPath = @"Software\National Instruments\NI-VISA for Windows 95/NT";
				DllPath = @"VisaCom\Primary Interop Assemblies\Ivi.Visa.Interop.dll";
			}

			//get driver path
			string driverDir = GetRegKey(RegistryHive.LocalMachine, RegistryPath, "InstDir");
			if (driverDir == null)
				return null;
			string driverPath = Path.Combine(driverDir, DllPath);

			//try loading the driver
			return Assembly.LoadFile(driverPath);
		}


		/// <summary>
		/// Reads a registry key.
		/// </summary>
		/// <param name="RegHive">Registry hive.</param>
		/// <param name="KeyName">Full path of the key.</param>
		/// <param name="PropertyName">Name of the property within the key to return.</param>
		/// <returns>Returns a the value of the property.</returns>
		private static string GetRegKey(RegistryHive RegHive, string KeyName, string PropertyName)
		{
			// An empty machine name opens the local registry.
			RegistryKey key = RegistryKey.OpenRemoteBaseKey(RegHive, "").OpenSubKey(KeyName);
			if (key == null)
				return null;

			object val = key.GetValue(PropertyName);
			if (val == null)
				return null;

			return val.ToString();
		}


		/// <summary>
		/// Version information from the device (Firmware in Thorlabs' lingo).
		/// </summary>
		public virtual string SoftwareVersion
		{
			get { return softwareVersion; }
		}


		/// <summary>
		/// Opens communication with the device. Must be closed later.
		/// </summary>
		public override void Open()
		{
			//in case it was open before
			Close();

			// Calling Close first releases COM objects left from an earlier open.
			try
			{
				//Start communication through .NET
				rMgr = Activator.CreateInstance(resourceManagerType);
				dev = Activator.CreateInstance(formattedIO488Type);

				//Open device and configure communication
				IO = rMgr_Open.Invoke(rMgr, new object[] { resourceName, 0, 2000, "" });

				dev_IO.SetValue(dev, IO, null);
				dev_IO_Timeout.SetValue(IO, 2000, null);
				dev_IO_Clear.Invoke(IO, null);

				// Set before the queries below, because ReadString refuses to run while isOpen is
				// false.
				isOpen = true;

				//get some device info
				Thread.Sleep(100);
				// The *IDN? reply is comma separated, and field 3 is the firmware. It keeps its
				// trailing newline, which is trimmed.
				string[] result = ReadString("*IDN?").Split(',');
				manufacturer = result[0];
				modelName = result[1];
				softwareVersion = result[3].TrimEnd('\n');

				//get sensor info
				result = ReadString("SYST:SENS:IDN?").Split(',');
				sensor = result[0];
				sensorMaxPower = ReadFloat("SENS:POW:RANG:UPP? MAX");
				maxWavelength = ReadFloat("SENS:CORR:WAV? MAX");
				minWavelength = ReadFloat("SENS:CORR:WAV? MIN");
				// Type times 256 plus subtype, so type 1 with subtype 2 gives 0x102 "Single
				// photodiode".
				int sensorType = int.Parse(result[3]) * 256 + int.Parse(result[4]);
				string sensorTypeString;
				switch (sensorType)
				{
					case 0: sensorTypeString = "No sensor";
						break;
					case 0x101: sensorTypeString = "Photodiode adapter";
						break;
					case 0x102: sensorTypeString = "Single photodiode";
						break;
					case 0x103: sensorTypeString = "Single photodiode with filter switch";
						break;
					case 0x112: sensorTypeString = "Single photodiode with temperature sensor";
						break;
					case 0x201: sensorTypeString = "Thermopile adapter";
						break;
					case 0x202: sensorTypeString = "Thermopile sensor";
						break;
					case 0x212: sensorTypeString = "Thermopile sensor with temperature sensor";
						break;
					case 0x301: sensorTypeString = "Pyroelectric adapter";
						break;
					case 0x302: sensorTypeString = "Pyroelectric sensor";
						break;
					case 0x312: sensorTypeString = "Pyroelectric sensor with temperature sensor";
						break;
					default:
						sensorTypeString = "Sensor type: " + result[3] + ", subtype: " + result[4];
						break;
				}

				//Turn on low-pass filter for photodiode sensors
				if (int.Parse(result[3]) == 1)
					SendCommand("INP:PDI:FILT:LPAS:STAT ON");

				//get sensor capabilities
				int sensorFlags = int.Parse(result[5]);
				// Each set bit appends ", name". Substring(2) drops the leading separator, so
				// flags 0x21 give "power sensor, wavelength settable".
				string sensorFlagsString = "";
				if ((sensorFlags & 1) != 0) sensorFlagsString += ", power sensor";
				if ((sensorFlags & 2) != 0) sensorFlagsString += ", energy sensor";
				if ((sensorFlags & 0x10) != 0) sensorFlagsString += ", responsivity settable";
				if ((sensorFlags & 0x20) != 0) sensorFlagsString += ", wavelength settable";
				if ((sensorFlags & 0x40) != 0) sensorFlagsString += ", time constant settable";
				if ((sensorFlags & 0x100) != 0) sensorFlagsString += ", temperature sensor";
				if (sensorFlagsString == "")
					sensorFlagsString = "(none)";
				else sensorFlagsString = sensorFlagsString.Substring(2);

				// Built before the overrides below, so this string shows the device-reported
				// maximum power.
				sensorString = sensor + Environment.NewLine + result[1] + Environment.NewLine + result[2] + Environment.NewLine       // name, serial#
					+ sensorTypeString + Environment.NewLine + sensorFlagsString + Environment.NewLine + sensorMaxPower + Environment.NewLine;    // max power

				// For these two sensor names, the aperture and maximum power are replaced with
				// fixed values after sensorString is built.
				if (Sensor == "S142C")
				{
					apertureSize = (float)(6 * 2 * Math.PI);
					sensorMaxPower = 5;
				}
				if (Sensor == "S130VC")
				{
					apertureSize = (float)(4.75 * 2 * Math.PI);
					sensorMaxPower = .05f;
				}
			}
			catch (TargetInvocationException ex)
			{
				// Reflection wraps VISA errors in TargetInvocationException, so the inner
				// exception is rethrown for callers.
				isOpen = false;
				throw ex.InnerException;
			}
			catch
			{
				isOpen = false;
				throw;
			}
		}


		/// <summary>
		/// Closes the connection with the device, if open.
		/// </summary>
		/// <seealso cref="Open"/>
		public override void Close()
		{
			//make sure not to do it twice
			if (!isOpen)
				return;
				
			//Close device communication
			try
			{
				// Each release step has its own try, so one failure does not stop the others and
				// isOpen is still cleared.
				dev_IO_Close.Invoke(IO, null);
			}
			catch (Exception) { }

			//Release .NET instances
			try
			{
				Marshal.ReleaseComObject(dev);
			}
			catch (Exception) { }

			try
			{
				Marshal.ReleaseComObject(rMgr);
			}
			catch (Exception) { }

			isOpen = false;
		}


		/// <summary>
		/// Measured optical power of sensor.
		/// </summary>
		/// <remarks>Value may depend on selected wavelength and spectral calibration.</remarks>
		public override float Power
		{
			get
			{
				// Every read is a full query plus an error-queue check, so each read costs several
				// round trips.
				float ret = ReadFloat("MEAS:SCAL:POW?");
				return ret;
			}
		}

		/// <summary>
		/// Range in which powermeter is measuring.
		/// </summary>
		/// <value>Full Scale power of current range.</value>
		public virtual float PowerRange
		{
			get { return ReadFloat("SENS:POW:RANG?"); }
		}

		/// <summary>
		/// Determines if the range of the powermeter is set automatically.
		/// </summary>
		public virtual bool AutoRanging
		{
			get { return ReadInteger("SENS:POW:RANG:AUTO?") != 0; }
			set { SendCommand("SENS:POW:RANG:AUTO " + (value ? "1" : "0")); }
		}

		/// <summary>
		/// Sets number data points collected and averaged to reduce noise.
		/// </summary>
		/// <value>Number of data points.</value>
		public int Averaging
		{
			get { return ReadInteger("SENS:AVER:COUN?"); }
			set { SendCommand("SENS:AVER:COUN " + value); }
		}


		/// <summary>
		/// Wavelength (in nm) used for calibrated measurements.
		/// </summary>
		public override float Wavelength
		{
			get
			{
				float ret = ReadFloat("SENS:CORR:WAV?");
				return ret;
			}
			set
			{
				// Limits come from the sensor queries in Open.
				if (value > maxWavelength || value < minWavelength)
					throw new ArgumentException("Wavelength out of range.");
				// Invariant formatting keeps '.' as the decimal separator whatever the PC's
				// culture.
				SendCommand("SENS:CORR:WAV " + value.ToString(NumberFormatInfo.InvariantInfo));
			}
		}

		/// <summary>
		/// Model and range informatin of the connected probe head.
		/// </summary>
		public string SensorString
		{
			get { return sensorString; }
		}


		/// <summary>
		/// Idetifcation string of the sensor.
		/// </summary>
		public string Sensor
		{
			get { return sensor; }
		}

		/// <summary>
		/// Maximum power that can be measured by the sensor.
		/// </summary>
		public float SensorMaxPower
		{
			get { return sensorMaxPower; }
		}


		/// <summary>
		/// Resets detector to 0.
		/// </summary>
		public void ZeroAdjust()
		{
			// Zeroing runs on the device. Status is polled every 100 ms until it is no longer 1,
			// and an exception is thrown after 5 s.
			SendCommand("SENS:CORR:COLL:ZERO:INIT");

			DateTime timeOut = DateTime.Now;
			do
			{
				Thread.Sleep(100);
				if (DateTime.Now - timeOut > TimeSpan.FromSeconds(5))
					throw new Exception("Timeout during Zero Adjust.");
			}
			while (ReadInteger("SENS:CORR:COLL:ZERO:STAT?") == 1);
		}


		/// <summary>
		/// Sends a command to the device.
		/// </summary>
		/// <param name="command">Command as defined in the programmer's guide.</param>
		private void SendCommand(string command)
		{
			try
			{
				// Short pause before each command, and the same pause is used in ReadString and
				// CheckError.
				Thread.Sleep(10);
				
				if (!isOpen)
					throw new InvalidOperationException("Device connection is closed.");
				
				dev_WriteString.Invoke(dev, new object[] { command, true });

				// check if device is ok after command
				CheckError();
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}


		private string ReadString(string command)
		{
			try
			{
				Thread.Sleep(10);
				
				if (!isOpen)
					throw new InvalidOperationException("Device connection is closed.");
				
				dev_WriteString.Invoke(dev, new object[] { command, true });
				string ret = (string)dev_ReadString.Invoke(dev, null);
				
				// check if device is ok after command
				CheckError();

				return ret;
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}


		private float ReadFloat(string command)
		{
			string val = ReadString(command);
			return float.Parse(val, NumberFormatInfo.InvariantInfo);
		}


		private int ReadInteger(string command)
		{
			string val = ReadString(command);
			return int.Parse(val);
		}


		/// <summary>
		/// Check error status of device.
		/// </summary>
		private void CheckError()
		{
			// A negative VISA status fails immediately without reading the device error queue.
			int deviceError = (int)dev_IO_LastStatus.GetValue(IO, null);
			if (deviceError < 0)
				throw new DeviceCommunicationException("Communication error " + deviceError);

			try
			{
				string allErrors = null;

				// The error queue is read until a reply whose code before the first comma is 0.
				// All non-zero replies are concatenated and thrown as one exception.
				while (true)
				{
					Thread.Sleep(10);

					dev_WriteString.Invoke(dev, new object[] { "SYST:ERR?", true });
					string newError = (string)dev_ReadString.Invoke(dev, null);

					if (int.Parse(newError.Substring(0, newError.IndexOf(','))) == 0)
						break;

					if (allErrors == null)
						allErrors = newError;
					else
						allErrors += newError;
				}

				if (allErrors != null)
					throw new InvalidOperationException(allErrors);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}
	}
}
