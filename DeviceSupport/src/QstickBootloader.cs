using System;
using System.Threading;
using RgbDriverKit;

namespace DeviceSupport
{
	/// <summary>
	/// Device class for open Microchip USB bootloaders of the Qstick brand devices.
	/// </summary>
	public class QstickBootloader : Device
	{
		/// <summary>
		/// Commands for accessing the device's flash via its communication protocol.
		/// </summary>
		public enum Command
		{
			ReadBootInfo = 1,
			EraseFlash = 2,
			ProgramFlash = 3,
			ReadCRC = 4,
			JumpToApp = 5,
		}

		public const byte SOH = 1;
		public const byte EOT = 4;
		public const byte DLE = 16;

		HidInterface usb;
		string vendorProductID;
		DeviceType type;
		public HexFirmwareFile HexFile;

		/// <summary>
		/// The device type.
		/// </summary>
		public DeviceType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Creates an array which contains one instance of this class for each Qstick HID bootloader detected.
		/// </summary>
		/// <returns>Array of HID bootloader devices that were found.</returns>
		public static QstickBootloader[] SearchDevices()
		{
			System.Guid HidGuid;
			Win32.HidD_GetHidGuid(out HidGuid);
			// The IDs are tried in a fixed order and only the first match is returned, so a single
			// instance comes back even if several kinds of bootloader are attached.
			string[] matchingDevices = WinUsbInterface.GetUsbDevicePaths("Vid_276E&Pid_FF01", HidGuid);
			if (matchingDevices.Length > 0)
				return new QstickBootloader[] { new QstickBootloader(DeviceType.Qstick) };
			matchingDevices = WinUsbInterface.GetUsbDevicePaths("Vid_276E&Pid_FF02", HidGuid);
			if (matchingDevices.Length > 0)
				return new QstickBootloader[] { new QstickBootloader(DeviceType.TalvoRoHandheld2) };
			matchingDevices = WinUsbInterface.GetUsbDevicePaths("Vid_276E&Pid_FF03", HidGuid);
			if (matchingDevices.Length > 0)
				return new QstickBootloader[] { new QstickBootloader(DeviceType.JalnovelHandheld2) };
			matchingDevices = WinUsbInterface.GetUsbDevicePaths("Vid_04D8&Pid_003C", HidGuid);
			if (matchingDevices.Length > 0)
				return new QstickBootloader[] { new QstickBootloader(DeviceType.SwissHandheld2) };
			// Nothing matched; callers get an empty array rather than null.
			return new QstickBootloader[] { };
		}

		/// <summary>
		/// Creates a new instance of the QstickBootloader class without opening the device. 
		/// </summary>
		public QstickBootloader(DeviceType Type)
		{
			type = Type;
			manufacturer = "Example Optics";
			switch (Type)
			{
				case DeviceType.Qstick:
					modelName = "Qstick Bootloader";
					vendorProductID = "Vid_276E&Pid_FF01";
					break;
				case DeviceType.SwissHandheld2:
					modelName = "Generic Microchip Bootloader";
					vendorProductID = "Vid_04D8&Pid_003C";
					break;
				case DeviceType.TalvoRoHandheld2:
					modelName = "TalvoRo Bootloader";
					vendorProductID = "Vid_276E&Pid_FF02";
					break;
				case DeviceType.JalnovelHandheld2:
					modelName = "Jalnovel Bootloader";
					vendorProductID = "Vid_276E&Pid_FF03";
					break;
			}
		}

		/// <summary>
		/// Opens the device.
		/// </summary>
		public override void Open()
		{
			string[] matchingDevices;
			Guid HidGuid;
			DateTime EndTime;

			Win32.HidD_GetHidGuid(out HidGuid);
			// The loop polls every 500 ms for up to 30 seconds, because the device needs time to
			// re-enumerate after switching into its bootloader.
			EndTime = DateTime.Now + TimeSpan.FromSeconds(30);
			do
			{
				matchingDevices = WinUsbInterface.GetUsbDevicePaths(vendorProductID, HidGuid);
				if (matchingDevices.Length == 0)
				{	// some devices are not supported by Qstick .NET code and thus don't report themselves to have activated bootloader
					if (type == DeviceType.JalnovelHandheld2)
						matchingDevices = WinUsbInterface.GetUsbDevicePaths("Vid_04D8&Pid_003C", HidGuid);
					else if (type == DeviceType.SwissHandheld2)
						matchingDevices = WinUsbInterface.GetUsbDevicePaths("Vid_276E&Pid_FF03", HidGuid);
				}
				if (matchingDevices.Length > 0)
					break;
				Thread.Sleep(500);
			}
			while (DateTime.Now < EndTime);
			if (matchingDevices.Length == 0)
				throw new DeviceNotFoundException("No device with activated bootloader found.");
			// Refusing more than one match means the update never picks between several connected
			// bootloaders.
			if (matchingDevices.Length > 1)
				throw new DeviceNotFoundException(matchingDevices.Length.ToString() + " bootloader devices found. Make sure only one is connected.");
			usb = new HidInterface(matchingDevices[0]);
			usb.Open();
		}

		/// <summary>
		/// Closes the device.
		/// </summary>
		public override void Close()
		{
			if (usb != null)
				usb.Close();
		}

		/// <summary>
		/// Returns true if the device is currently open.
		/// </summary>
		public override bool IsOpen
		{
			get { return (usb != null) && usb.IsOpen; }
		}

		/// <summary>
		/// Sends a command to the device and returns the reply.
		/// </summary>
		/// <param name="cmd">Command code.</param>
		/// <param name="data">Data associated with the command.</param>
		/// <returns>Reply data which the device sent back, or null for the jump to application command. Contains the command code of the sent command in the first position.</returns>
		public byte[] SendCommand(Command cmd, byte[] data)
		{
			byte[] rxframe = new byte[1000];
			byte[] txframe = new byte[1000];
			byte[] buffer;
			int i, length;
			uint startaddr, progLen;
			ushort hexCrc;
			ushort crc;

			// copy command code into transmit buffer
			i = 0;
			txframe[i++] = (byte)cmd;

			// copy additional data that defines each command to transmit buffer
			switch (cmd)
			{
				case Command.ProgramFlash:
					// For ProgramFlash the caller's data goes in as it is; with the command byte,
					// the CRC and escaping it must fit the 1000-byte buffers.
					Array.Copy(data, 0, txframe, i, data.Length);
					i += data.Length;
					break;
				case Command.ReadCRC:
					// ReadCRC needs HexFile to be set, since the address range is taken from it.
					// Sent little-endian: the 32-bit start address and length, then the 16-bit
					// CRC of the image.
					HexFile.VerifyFlash(out startaddr, out progLen, out hexCrc);
					txframe[i++] = (byte)(startaddr);
					txframe[i++] = (byte)(startaddr >> 8);
					txframe[i++] = (byte)(startaddr >> 16);
					txframe[i++] = (byte)(startaddr >> 24);
					txframe[i++] = (byte)(progLen);
					txframe[i++] = (byte)(progLen >> 8);
					txframe[i++] = (byte)(progLen >> 16);
					txframe[i++] = (byte)(progLen >> 24);
					txframe[i++] = (byte)(hexCrc);
					txframe[i++] = (byte)(hexCrc >> 8);
					break;
			}

			// add CRC over all bytes in transmit frame
			crc = CalculateCrc(txframe, 0, i);
			txframe[i++] = (byte)crc;
			txframe[i++] = (byte)(crc >> 8);

			// add escape codes to transmit frame
			buffer = new byte[1000];
			length = 0;
			buffer[length++] = SOH;
			for (int j = 0; j < i; j++)
			{
				// Any payload or CRC byte equal to SOH, EOT or DLE gets a DLE prefix so the
				// receiver never takes it for a frame marker. For example, a byte of 4 is sent as
				// 16, 4.
				if ((txframe[j] == EOT) || (txframe[j] == SOH) || (txframe[j] == DLE))
					buffer[length++] = DLE;
				buffer[length++] = txframe[j];
			}
			buffer[length++] = EOT;

			// special case for jump to app command - device does not respond
			if (cmd == Command.JumpToApp)
			{
				try
				{
					usb.Write(buffer, length);
				}
				catch
				{
					// expected
				}
				return null;
			}

			usb.Write(buffer, length);
			// The reply is read in 64-byte reports, and one empty read is retried once. Only a
			// frame that fits in a single report is decoded.
			i = usb.Read(rxframe, 64);
			if (i == 0)
				i = usb.Read(rxframe, 64);

			// copy reply with removed escape codes
			if (rxframe[0] != SOH)
				throw new Exception("SOH missing");
			bool ddle = false;
			int k = 0;
			// Unescaping is done in place. Because k never passes j, the write never overtakes the
			// read, and the copy stops at the first unescaped EOT.
			for (int j = 1; j < i; j++)
			{
				byte b = rxframe[j];
				if (ddle)
				{
					rxframe[k++] = b;
					ddle = false;
				}
				else
				{
					if (b == DLE)
						ddle = true;
					else
					{
						rxframe[k++] = b;
						if (b == EOT)
							break;
					}
				}
			}
			// k counts the bytes copied including EOT, so i becomes the length without EOT:
			// command byte, payload and two CRC bytes.
			i = k - 1;

			// check for reply errors
			if (i < 3)
				throw new DeviceCommunicationException("RX frame has only " + (i - 1) + " bytes.");
			// The CRC is stored low byte first and covers every byte before it, the same as on
			// transmit.
			crc = (ushort)(rxframe[i - 2] & 0xFF);
			crc |= (ushort)((rxframe[i - 1] << 8) & 0xFF00);
			if (CalculateCrc(rxframe, 0, i - 2) != crc)
				throw new DeviceCommunicationException("CRC mismatch in RX frame.");
			if (rxframe[0] != ((byte)cmd))
				throw new DeviceCommunicationException("Wrong command code in RX frame.");

			return rxframe;
		}

		/// <summary>
		/// This is a 16-entry table for a CRC that handles four bits at a time. It must match the
		/// bootloader's table exactly.
		/// </summary>
		static ushort[] crc_table =
		{ 0,  4129,  8258, 12387, 16516, 20645, 24774, 28903,
		  33032, 37161, 41290, 45419, 49548, 53677, 57806, 61935 };

		/// <summary>
		/// Calculates CRC over an area of bytes. The boot loader also uses this method.
		/// </summary>
		/// <param name="data">Data array where the CRC should be calculated from. For example, the transmit or receive frames.</param>
		/// <param name="offset">Offset inside data array.</param>
		/// <param name="length">Number of bytes to include in CRC calculation.</param>
		/// <returns>16 bit CRC.</returns>
		public static ushort CalculateCrc(byte[] data, int offset, int length)
		{
			ushort crc = 0;

			// Each byte is processed as its high nibble, then its low nibble. The CRC starts at 0.
			for (int j = offset; j < length + offset; j++)
			{
				uint da = ((uint)crc >> 12) ^ ((uint)data[j] >> 4);
				crc = (ushort)(crc_table[da & 0xF] ^ ((uint)crc << 4));
				da = ((uint)crc >> 12) ^ ((uint)data[j]);
				crc = (ushort)(crc_table[da & 0xF] ^ ((uint)crc << 4));
			}

			return (ushort)(crc & 0xFFFF);
		}
	}
}
