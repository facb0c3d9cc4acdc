using System;
using System.Windows.Forms;
using ScienceKit;

namespace DeviceSupport
{
	/// <summary>
	/// Base class for device specific classes that perform firmware updates.
	/// </summary>
	public abstract class FirmwareUpdate
	{
		/// <summary>
		/// Control that receives progress messages from this firmware update class.
		/// </summary>
		protected LogTextBox logBox;
		
		/// <summary>
		/// Control that receives progress percent messages from this firmware update class.
		/// </summary>
		protected ProgressBar progressBar;
		
		/// <summary>
		/// Optional event handler can be enabled by the implementing class to process progress messages in the main thread when they are asynchronously started by another thread.
		/// </summary>
		public event EventHandler ProcessMessages;
		
		/// <summary>
		/// Flag is set to true as soon as the firmware was modified. A firmware update cannot be stopped after the device working firmware has been erased.
		/// </summary>
		protected bool firmwareModified;
		
		/// <summary>
		/// Control that receives progress messages from this firmware update class.
		/// </summary>
		public LogTextBox LogBox
		{
			get { return logBox; }
			set { logBox = value; }
		}
		
		/// <summary>
		/// Control that receives progress percent messages from this firmware update class.
		/// </summary>
		public ProgressBar ProgressBar
		{
			get { return progressBar; }
			set { progressBar = value; }
		}

		/// <summary>
		/// Loads a new firmware image from a stream (for example use this to load built-in firmware from the application resources).
		/// </summary>
		/// <param name="FirmwareStream">Stream from which the new firmware should be read.</param>
		public abstract void LoadFirmwareStream(System.IO.Stream FirmwareStream);

		/// <summary>
		/// Performs the device specific steps of writing the loaded firmware to a device.
		/// </summary>
		public abstract void FlashFirmwareContinued();
		
		/// <summary>
		/// Loads new firmware from a file.
		/// </summary>
		/// <param name="Filename">Full name (including path) of the firmware file. Example: "C:\File.bin"</param>
		public virtual void LoadFirmwareFile(string Filename)
		{
			this.AddLogNewLine("Loading new firmware from file " + Filename, 1);
			// The FileStream is handed to LoadFirmwareStream and is not disposed here.
			this.LoadFirmwareStream(new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read));
		}

		/// <summary>
		/// Writes the firmware that has been loaded to a device.
		/// </summary>
		public virtual void FlashFirmware()
		{
			// The flag is reset on every attempt so a failure is only blamed on writes made during
			// this attempt.
			firmwareModified = false;
			try
			{
				this.FlashFirmwareContinued();
				this.AddLogNewLine("Firmware update finished.", 100);
			}
			catch (Exception exc)
			{
				string errorMessage;
				errorMessage = "Firmware update failed: " + exc.Message;
				// -1 leaves the progress bar at its current value.
				this.AddLogNewLine(errorMessage, -1);
				if (firmwareModified)
				{
					errorMessage += Environment.NewLine + Environment.NewLine;
					errorMessage += "Unfortunately some data has already been written to the device. It is probably not operational now. Please disconnect the power and USB cable to the device, then connect it again and try the firmare update once more. If if fails again, please contact customer support.";
					this.AddLogNewLine("Firmware was modified and is probably not operational now.", 0);
				}
				else
				{
					errorMessage += Environment.NewLine + Environment.NewLine;
					errorMessage += "No data has been written to the device yet. Please disconnect the power and USB cable. Your device should then be in the same state as before. You may try the firmware update once more. If it fails again, please contact customer support.";
					this.AddLogNewLine("Firmware was not modified.", 0);
				}
				throw new InvalidOperationException(errorMessage);
			}
		}

		/// <summary>
		/// Fires a ProcessMessages event.
		/// </summary>
		protected virtual void DoProcessMessages()
		{
			// The handler is only raised if someone has subscribed; without a subscriber it does
			// nothing.
			if (ProcessMessages!= null)
				ProcessMessages(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Sends a progress message that will appear in the LogBox and ProgressBar of whatever the user interface is.
		/// </summary>
		/// <param name="Text">Text to append to the LogBox.</param>
		/// <param name="PercentComplete">Percentage that the firmware update is complete; this will be shown in the ProgressBar.</param>
		protected void AddLog(string Text, int PercentComplete)
		{
			if (logBox!= null)
				logBox.LogAppendText(Text);
			
			// Negative percentages mean "don't change the bar". Values above the bar's Maximum
			// would make the ProgressBar throw.
			if (progressBar != null && PercentComplete >= 0)
				progressBar.Value = PercentComplete;
		}
		
		/// <summary>
		/// Sends a progress message that will appear in the LogBox (on a new line) and ProgressBar of whatever the user interface is.
		/// </summary>
		/// <param name="Text">Text to append to the LogBox.</param>
		/// <param name="PercentComplete">Percentage that the firmware update is complete; this will be shown in the ProgressBar.</param>
		protected void AddLogNewLine(string Text, int PercentComplete)
		{
			if (logBox!= null)
				logBox.LogAppendTextNewLine(Text);
			
			if (progressBar != null && PercentComplete >= 0)
				progressBar.Value = PercentComplete;
		}

		/// <summary>
		/// Copies all bytes from an input stream to an output stream.
		/// </summary>
		/// <param name="input">Stream in which bytes are read from.</param>
		/// <param name="output">Stream in which the read bytes are written to.</param>
		protected static void CopyStream(System.IO.Stream input, System.IO.Stream output)
		{
			byte[] buffer = new byte[4096];
			int bytesRead;
			while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
				output.Write(buffer, 0, bytesRead);
		}
	}
}
