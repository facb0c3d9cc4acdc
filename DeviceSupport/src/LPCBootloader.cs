using RgbDriverKit;

namespace DeviceSupport
{
	/// <summary>
	/// Class for firmware updates of devices that communicate with LPC bootloaders.
	/// </summary>
	abstract class LPCBootloader : Device
	{
		/// <summary>
		/// Baudrate of serial port communication.
		/// </summary>
		public virtual int BaudRate { get; set; }
		
		/// <summary>
		/// Crystal frequency in kHz (such as 12000 or 14432) that is used by the device for firmware updates.
		/// </summary>
		public virtual int CrystalFrequency { get; set; }

		/// <summary>
		/// Sends a command and checks the reply from the device.
		/// </summary>
		/// <param name="Command">Text-based command in the LPC format, for example: "G 0 T"</param>
		public abstract void WriteStringBootloader(string Command);
		
		/// <summary>
		/// Sends command to device without checking the reply.
		/// </summary>
		/// <param name="Command">Text-based command in the LPC format, for example: "G 0 T"</param>
		public abstract void WriteStringBootloaderWithoutReply(string Command);
		
		/// <summary>
		/// Sends a block of data.
		/// </summary>
		/// <param name="outbytes">Complete block of data to be sent. This may be 512 data bytes combined with encoding overhead.</param>
		/// <param name="checksum">Checksum of the useful data bytes without any overhead.</param>
		public abstract void SendDataBootloader(byte[] outbytes, int checksum);
	}
}
