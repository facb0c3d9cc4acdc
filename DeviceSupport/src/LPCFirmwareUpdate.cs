using System;
using System.IO;
using System.Threading;
using RgbDriverKit;

namespace DeviceSupport
{
	/// <summary>
	/// Firmware update class for LPC microcontroller-based electronics. A new firmware image in binary format will be written to the microcontroller through its ISP boot loader.
	/// </summary>
	public class LpcFirmwareUpdate : FirmwareUpdate
	{
		string devicePath;
		string ftdiSerialNumber;
		byte[] newFirmware;
		bool thumbMode = true;
		
		/// <summary>
		/// Creates a new LPC firmware update class instance for the specified device ID string.
		/// </summary>
		/// <param name="DevicePath">USB device path in Windows notation, as it can be obtained with GetUsbDevicePaths(), or the name of a serial port starting with "COM". If this is an empty string, the communication is done through the FTDI chip with the given serial number.</param>
		/// <param name="FtdiSerialNumber">Serial number of the FTDI chip.</param>
		public LpcFirmwareUpdate(string DevicePath, string FtdiSerialNumber)
		{
			this.devicePath = DevicePath;
			this.ftdiSerialNumber = FtdiSerialNumber;
		}
		
		/// <summary>
		/// If true, the firmware update will restart the micro controller in Thumb mode, otherwise in ARM mode.
		/// </summary>
		public bool ThumbMode
		{
			get { return thumbMode; }
			set { thumbMode = value; }
		}

		/// <summary>
		/// Loads a new firmware image from a stream (for example use this to load built-in firmware from the application resources).
		/// </summary>
		/// <param name="FirmwareStream">Stream from which the new firmware should be read.</param>
		public override void LoadFirmwareStream(Stream FirmwareStream)
		{
			MemoryStream buffer = new MemoryStream();
			FirmwareUpdate.CopyStream(FirmwareStream, buffer);
			newFirmware = buffer.ToArray();
		}
		
		/// <summary>
		/// Loads new firmware from a file.
		/// </summary>
		/// <param name="Filename">Full name (including path) of the firmware file. Example: "C:\File.bin"</param>
		public override void LoadFirmwareFile(string Filename)
		{
			if (Path.GetExtension(Filename).ToLower() != ".bin")
				throw new ArgumentException("The firmware file extension must be '.bin'.");
			base.LoadFirmwareFile(Filename);
		}

		/// <summary>
		/// Writes the firmware that has been loaded to a device.
		/// </summary>
		public override void FlashFirmwareContinued()
		{
			int i;
			// The image is written as raw binary starting at flash address 0, in 512-byte blocks.
			// Any last partial block is padded with zeros.
			int programlength = newFirmware.Length;
			LPCBootloader lpc;
			if (string.IsNullOrEmpty(devicePath))
			    lpc = new LPCBootLoaderD2XX(ftdiSerialNumber);
			else if (devicePath.StartsWith("COM"))
			    lpc = new LPCBootloaderSerialPort(devicePath);
			else
			    lpc = new LPCBootloaderWinUSB(devicePath);
				
			AddLogNewLine("Starting ISP bootloader", 2);
			lpc.BaudRate = 115200;
			lpc.CrystalFrequency = 12000;
			lpc.Open();
			try
			{
			lpc.WriteStringBootloader(@"A 0");
			AddLogNewLine("Unlocking device for update", 3);
			// Flash write and erase commands are rejected until this unlock command has been sent.
			lpc.WriteStringBootloader(@"U 23130");

			// Preparing sectors for writing; this must be done before any write or erase command
			AddLogNewLine("Preparing sectors for write operation", 4);
			// The sector range 0 to 7 is hard-coded, so the image must fit in those sectors.
			lpc.WriteStringBootloader(@"P 0 " + (0x00000007).ToString());
			DoProcessMessages();
			// From the erase onward the old firmware is gone, so any later failure is reported as
			// leaving the device modified.
			firmwareModified = true;

			AddLogNewLine("Erasing all sectors", 5);
			lpc.WriteStringBootloader(@"E 0 " + (0x00000007).ToString());
			
			AddLogNewLine("Blank checking all sectors except first one", 6);
			// Sector 0 is skipped because it can hold bootloader-mapped content right after the
			// erase.
			lpc.WriteStringBootloader(@"I 1 " + (0x00000007).ToString());

			AddLogNewLine("Size of new firmware: " + programlength.ToString() + " / 0x" + programlength.ToString("X") + " bytes", 7);
			int chunkSize = 512;
			AddLogNewLine("Writing chunks of " + chunkSize.ToString() + " bytes", 7);

			AddLog("Writing new firmware ", 7);
			byte[] chunk = new byte[chunkSize];
			// Block 0 is written last. Until the whole image is in place, the vector checksum
			// doesn't validate, so a failed update leaves the chip booting into ISP rather than
			// into a half-written image.
			for (int addr = chunkSize; addr < programlength; addr += chunkSize)
			{
				// Progress runs from 7 to 93 percent across the blocks. For example, addr 5120 of
				// 10240 gives 7 + 43 = 50.
				AddLog(".", 7 + addr * 86 / programlength);
				for (i = 0; i < chunkSize; i++)
				{
					if ((addr + i) < programlength)
						chunk[i] = newFirmware[addr + i];
					else
						chunk[i] = 0;
				}
				byte[] outbuf;
				UUEncode(chunk, out outbuf);
				int checksum = 0;
				foreach (byte b in chunk)
					checksum += b;
				// Each block is staged in RAM at 0x10000300 and then copied to flash. Every copy
				// needs a fresh prepare command first.
				lpc.WriteStringBootloader(@"W " + (0x10000300).ToString() + " " + chunkSize.ToString());
				lpc.SendDataBootloader(outbuf, checksum);
				lpc.WriteStringBootloader(@"P 0 " + (0x00000007).ToString());
				lpc.WriteStringBootloader(@"C " + addr.ToString() + " " + (0x10000300).ToString() + " " + chunkSize.ToString());
				DoProcessMessages();
			}
			AddLogNewLine("", 93);

			// write first page
			AddLogNewLine("Writing first page", 93);
			for (i = 0; i < chunkSize; i++)
			{
				// This also covers images shorter than one block: the rest of the block is padded
				// with zeros.
				if (i < programlength)
					chunk[i] = newFirmware[i];
				else
					chunk[i] = 0;
			}
			{
				int checksum = 0;
				// The bootloader treats user code as valid only if the first eight 32-bit vectors
				// sum to zero. The slot at 0x14 is set to the negated sum of the other seven. This
				// reads newFirmware directly, so the image must be at least 32 bytes.
				for (int InterruptVectorAddress = 0; InterruptVectorAddress < 8 * 4; InterruptVectorAddress += 4)
					if (InterruptVectorAddress != 0x14)
						checksum += System.BitConverter.ToInt32(this.newFirmware, InterruptVectorAddress);
				checksum = -checksum;
				byte[] bb = System.BitConverter.GetBytes(checksum);
				AddLogNewLine("Writing interrupt vectors checksum to 0x14", 94);
				chunk[0x14] = bb[0];
				chunk[0x14+1] = bb[1];
				chunk[0x14+2] = bb[2];
				chunk[0x14+3] = bb[3];
			}
			byte[] firstPageEncoded;
			UUEncode(chunk, out firstPageEncoded);
			int chunksum = 0;
			foreach (byte b in chunk)
				chunksum += b;
			lpc.WriteStringBootloader(@"W " + (0x10000300).ToString() + " " + chunkSize.ToString());
			lpc.SendDataBootloader(firstPageEncoded, chunksum);
			lpc.WriteStringBootloader(@"P 0 " + (0x00000007).ToString());
			lpc.WriteStringBootloader(@"C " + (0).ToString() + " " + (0x10000300).ToString() + " " + chunkSize.ToString());
			AddLogNewLine("Restarting new firmware", 95);
			// "G 0 T" starts execution at address 0 in Thumb state and "A" in ARM state. The
			// device gives no reply because control leaves the bootloader.
			if (thumbMode)
				lpc.WriteStringBootloaderWithoutReply(@"G 0 T");
			else
				lpc.WriteStringBootloaderWithoutReply(@"G 0 A");
			}
			finally
			{
				lpc.Close();
			}
			DoProcessMessages();
			// Pausing while pumping messages lets the UI stay responsive as the device restarts.
			Thread.Sleep(500);
			DoProcessMessages();
			Thread.Sleep(500);
		}
		
		// uuencode for LPC21xx bootloader.
		private void UUEncode(byte[] inbytes, out byte[] outbytes)
		{
			// ` (96) and ! (33) to _ (95) are the characters used for encoding,
			// decode using (c - 32) & 0x3F expression.
			byte[] enctable =
			{
				96, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50,
				51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69,
				70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88,
				89, 90, 91, 92, 93, 94, 95
			};
			int inptr = 0;
			int outptr = 0;
			int lsize = 45;
			byte[] crlf = { 13, 10 };

			// The buffer size allows 4 characters per 3 input bytes plus, per line of 45 bytes, a
			// length character and CR LF. For 512 bytes that is 684 + 12 × 3 = 720.
			outbytes = new byte[((inbytes.Length + 2) / 3)*4 + ((inbytes.Length + lsize - 1) / lsize) * (crlf.Length + 1)];
			// Every full 45-byte line is written except the last line, which may be short and is
			// handled below.
			while (inptr + lsize < inbytes.Length)
			{
				outbytes[outptr++] = enctable[lsize];
				int inmax = inptr + lsize;
				for (; inptr < inmax; inptr += 3)
				{
					byte b0 = inbytes[inptr];
					byte b1 = inbytes[inptr + 1];
					byte b2 = inbytes[inptr + 2];
					outbytes[outptr++] = enctable[(b0 >> 2) & 0x3f];
					outbytes[outptr++] = enctable[((b1 >> 4) & 0xf) | ((b0 << 4) & 0x3f)];
					outbytes[outptr++] = enctable[((b2 >> 6) & 0x3) | ((b1 << 2) & 0x3f)];
					outbytes[outptr++] = enctable[b2 & 0x3f];
				}

				for (int z = 0; z < crlf.Length; z++)
					outbytes[outptr++] = crlf[z];

			}
			// The length character of the final line counts only its real bytes. Missing bytes at
			// the end are padded with `, which stands for zero.
			outbytes[outptr++] = enctable[inbytes.Length - inptr];

			for (; inptr + 2 < inbytes.Length; inptr += 3)
			{
				byte b0 = inbytes[inptr];
				byte b1 = inbytes[inptr + 1];
				byte b2 = inbytes[inptr + 2];
				outbytes[outptr++] = enctable[(b0 >> 2) & 0x3f];
				outbytes[outptr++] = enctable[((b1 >>	4) & 0x0f) | ((b0 << 4) & 0x3f)];
				outbytes[outptr++] = enctable[((b2 >>	6) & 0x03) | ((b1 << 2) & 0x3f)];
				outbytes[outptr++] = enctable[b2 & 0x3f];
			}

			if (inptr < inbytes.Length - 1)
			{
				byte b0 = inbytes[inptr];
				byte b1 = inbytes[inptr + 1];
				outbytes[outptr++] = enctable[(b0 >> 2) & 0x3f];
				outbytes[outptr++] = enctable[((b1 >> 4) & 0x0f) | ((b0 << 4) & 0x3f)];
				outbytes[outptr++] = enctable[((b1 << 2) & 0x3f)];
				outbytes[outptr++] = enctable[0];
			}
			else if (inptr < inbytes.Length)
			{
				byte b0 = inbytes[inptr];
				outbytes[outptr++] = enctable[(b0 >> 2) & 0x3f];
				outbytes[outptr++] = enctable[(b0 << 4) & 0x3f];
				outbytes[outptr++] = enctable[0];
				outbytes[outptr++] = enctable[0];
			}
			for (int z = 0; z < crlf.Length; z++)
				outbytes[outptr++] = crlf[z];
		}
	}
}
