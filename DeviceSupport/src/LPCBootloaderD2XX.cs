using System;
using RgbDriverKit;

namespace DeviceSupport
{
	/// <summary>
	/// Class for firmware updates of devices that communicate with LPC bootloaders via an FTDI USB to serial port converter.
	/// </summary>
	class LPCBootLoaderD2XX : LPCBootloader
	{
		FtdiInterface ftdi;
		
		/// <summary>
		/// Creates a new LPC firmware update class instance without opening the device.
		/// </summary>
		/// <param name="FTDISerialNo">Serial number of the FTDI chip.</param>
		public LPCBootLoaderD2XX(string FTDISerialNo)
		{
			ftdi = new FtdiInterface(FTDISerialNo);
		}
		
		/// <summary>
		/// Opens the communication with the device.
		/// </summary>
		public override void Open()
		{
			ftdi.BaudRate = BaudRate;
			ftdi.Open();

			// syncronize baud rate
			ftdi.WriteLine(@"?");
			string retVal = ftdi.ReadLine();
			// Autobaud handshake: after "?" the bootloader answers "Synchronized". It then expects
			// "Synchronized" back, echoes it and replies "OK".
			if (retVal != "Synchronized")
				throw new Exception("Wrong reply to '?': '" + retVal + "'");

			ftdi.WriteLine("Synchronized");
			retVal = ftdi.ReadLine();
			// an added advantage of the "Synchronized" string is that you can use it
			// to find the baud rate.  If you send it at the default baud rate for the 
			// LPC2000 series - you will see "Synchronized" displayed on your terminal.
			// Note that if your LPC has already been programmed and is running - it may 
			// not work.  This is because the UART divisor latch values may have been changed.
			if (retVal != "Synchronized")
				throw new Exception("Wrong echo to 'Synchronized': '" + retVal + "'");
			retVal = ftdi.ReadLine();
			if (retVal != "OK")
				throw new Exception("Wrong reply to 'Synchronized': '" + retVal + "'");

			// synchronize crystal frequency
			ftdi.WriteLine(CrystalFrequency.ToString());
			retVal = ftdi.ReadLine();
			if (retVal != CrystalFrequency.ToString())
				throw new Exception("Wrong echo to crystal frequency: '" + retVal + "'");
			retVal = ftdi.ReadLine();
			if (retVal != "OK")
				throw new Exception("Wrong reply to crystal frequency: '" + retVal + "'");
		}

		/// <summary>
		/// Sends a command and checks the reply from the device.
		/// </summary>
		/// <param name="Command">Text-based command in the LPC format, for example: "G 0 T"</param>
		public override void WriteStringBootloader(string Command)
		{
			try
			{
				ftdi.WriteLine(Command);
			}
			catch (Exception exc)
			{
				throw new Exception(exc.Message + " while sending command '" + Command + "'");
			}
			string reply;
			try
			{
				reply = ftdi.ReadLine();
			}
			catch (Exception exc)
			{
				throw new Exception(exc.Message + " while reading reply to command '" + Command + "'");
			}
			// The bootloader may echo the command first, so the echo is skipped. Only a return
			// code of "0" counts as success.
			if (reply == Command)
				reply = ftdi.ReadLine();
			if (reply == "0")
				return;
			throw new Exception("ISP bootloader error '" + reply + "' when sending command '" + Command + "'");
		}
		
		/// <summary>
		/// Sends command to device without checking the reply.
		/// </summary>
		/// <param name="Command">Text-based command in the LPC format, for example: "G 0 T"</param>
		public override void WriteStringBootloaderWithoutReply(string Command)
		{
			try
			{
				ftdi.WriteLine(Command);
			}
			catch (Exception exc)
			{
				throw new Exception(exc.Message + " while sending command '" + Command + "'");
			}
		}

		/// <summary>
		/// Sends a block of data.
		/// </summary>
		/// <param name="outbytes">Complete block of data to be sent. This may be 512 data bytes combined with encoding overhead.</param>
		/// <param name="checksum">Checksum of the useful data bytes without any overhead.</param>
		public override void SendDataBootloader(byte[] outbytes, int checksum)
		{
			// The block plus checksum is retried up to three times while the device answers
			// "RESEND". Any other reply ends the attempt at once.
			for (int i = 0; i < 3; i++)
			{
				try
				{
					ftdi.Write(outbytes, outbytes.Length);
				}
				catch (Exception exc)
				{
					throw new Exception(exc.Message + " while sending data");
				}
				try
				{
					// The checksum is the plain sum of the raw, not encoded, data bytes, sent as
					// decimal text.
					ftdi.WriteLine(checksum.ToString());
				}
				catch (Exception exc)
				{
					throw new Exception(exc.Message + " while sending data checksum");
				}
				string reply;
				try
				{
					reply = ftdi.ReadLine();
				}
				catch (Exception exc)
				{
					throw new Exception(exc.Message + " while reading reply to data checksum");
				}
				if (reply == "OK")
					return;
				else if (reply != "RESEND")
					throw new Exception("Unexpected reply from device '" + reply + "' to data checksum");
			}
			throw new InvalidOperationException("Data checksum failed three times");
		}
		
		/// <summary>
		/// Closes the communication with the device.
		/// </summary>
		public override void Close()
		{
			ftdi.Close();
		}
		
		/// <summary>
		/// Returns true if the communication with the device is open.
		/// </summary>
		public override bool IsOpen
		{
			get { return ftdi.IsOpen; }
		}
	}
}
