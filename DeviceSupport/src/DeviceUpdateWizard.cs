/*
 * Runs a modal wizard that writes new firmware to a connected device. It takes the image from a
 * user-chosen file or from a resource embedded in this assembly. Load picks the image and version
 * by device class and model ID, or disables Next when nothing fits. The first Next click does all
 * the work on the UI thread: it reads and checks the current version, enters the device's
 * bootloader, and flashes through a FirmwareUpdate subclass. It then waits for the device to come
 * back, reopens it to confirm the version, and adjusts stored settings for some older firmware.
 * The fields newfirmware, newversion, oldversion and panel carry state from Load to the Next
 * handler.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using RgbDriverKit;
using System.Reflection;
using ScienceKit;

namespace DeviceSupport
{
    /// <summary>
    /// Firmware update wizard
    /// </summary>
    public class DeviceUpdateWizard : System.Windows.Forms.Form
    {
        /// <summary>
        /// Designer-created controls; the progress bar and log box stay hidden until installation
        /// starts.
        /// </summary>
        System.Windows.Forms.Button cancelButton;
        System.Windows.Forms.Button nextButton;
        System.Windows.Forms.Label Label1;
        System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// Log sink for the whole update; it is also handed to the FirmwareUpdate object and to
        /// EjectQstickDrive so their messages land in the same box.
        /// </summary>
        LogTextBox logTextBox1;
        System.Windows.Forms.Label Label2;
        System.ComponentModel.IContainer components;

        /// <summary>
        /// The device being updated; after a Qstick flash it can be replaced by the instance found
        /// again by SearchDevices.
        /// </summary>
        Device device;
        public Device Device { get { return device; } }
        /// <summary>
        /// When true, Load asks for a firmware file instead of using an embedded image, and
        /// newversion stays null.
        /// </summary>
        bool browseForFirmwareFile;
        /// <summary>
        /// Target version string; null means unknown (custom file), which turns off the
        /// already-up-to-date prompt and the post-flash version comparison.
        /// </summary>
        string newversion;
        /// <summary>
        /// Firmware image opened in Load and consumed by LoadFirmwareStream; null means the device
        /// has no update, so Next stays disabled.
        /// </summary>
        Stream newfirmware;
        /// <summary>
        /// Version read before flashing; "0.0.0" for a bootloader-only device and null when it
        /// could not be read, which skips the post-update settings adjustments.
        /// </summary>
        string oldversion;
        /// <summary>
        /// Starts at 0, so the first Next click runs the installation; set to 2 only after success,
        /// when Next becomes Finish.
        /// </summary>
        int panel;      // current panel

        public DeviceUpdateWizard(Device dev, bool BrowseForFirmwareFile)
        {
            // Controls must exist before the fields are set, because Load reads both the controls
            // and these fields.
            InitializeComponent();
            device = dev;
            browseForFirmwareFile = BrowseForFirmwareFile;
        }//DeviceUpdateWizard

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// Releases designer components only on an explicit Dispose, not from the finalizer path.
		if( disposing )
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}//Dispose

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
	private void InitializeComponent()
	{
		this.cancelButton = new System.Windows.Forms.Button();
		this.nextButton = new System.Windows.Forms.Button();
		this.Label1 = new System.Windows.Forms.Label();
		this.progressBar1 = new System.Windows.Forms.ProgressBar();
		this.logTextBox1 = new ScienceKit.LogTextBox();
		this.Label2 = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// cancelButton
		// 
		this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
		this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.cancelButton.Location = new System.Drawing.Point(239, 246);
		this.cancelButton.Name = "cancelButton";
		this.cancelButton.Size = new System.Drawing.Size(75, 23);
		this.cancelButton.TabIndex = 4;
		this.cancelButton.Text = "Cancel";
		this.cancelButton.UseVisualStyleBackColor = true;
		this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
		// 
		// nextButton
		// 
		this.nextButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
		this.nextButton.Location = new System.Drawing.Point(320, 246);
		this.nextButton.Name = "nextButton";
		this.nextButton.Size = new System.Drawing.Size(75, 23);
		this.nextButton.TabIndex = 5;
		this.nextButton.Text = "Next >";
		this.nextButton.UseVisualStyleBackColor = true;
		this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
		// 
		// Label1
		// 
		this.Label1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right));
		this.Label1.Size = new System.Drawing.Size(354, 51);
		this.Label1.Location = new System.Drawing.Point(41, 23);
		this.Label1.Name = "Label1";
		this.Label1.TabIndex = 6;
		this.Label1.Text = "Get ready player one";
		// 
		// progressBar1
		// 
		this.progressBar1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right));
		this.progressBar1.Location = new System.Drawing.Point(41, 51);
		this.progressBar1.Name = "progressBar1";
		this.progressBar1.Size = new System.Drawing.Size(354, 23);
		this.progressBar1.Step = 1;
		this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
		this.progressBar1.TabIndex = 7;
		// 
		// logTextBox1
		// 
		this.logTextBox1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
		this.logTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.logTextBox1.Location = new System.Drawing.Point(41, 116);
		this.logTextBox1.Multiline = true;
		this.logTextBox1.Name = "logTextBox1";
		this.logTextBox1.ReadOnly = true;
		this.logTextBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		this.logTextBox1.Size = new System.Drawing.Size(354, 115);
		this.logTextBox1.TabIndex = 8;
		// 
		// Label2
		// 
		this.Label2.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right));
		this.Label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.Label2.Location = new System.Drawing.Point(41, 88);
		this.Label2.Name = "Label2";
		this.Label2.Size = new System.Drawing.Size(354, 125);
		this.Label2.TabIndex = 9;
		this.Label2.Text = "Do not interrupt!";
		// 
		// DeviceUpdateWizard
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.cancelButton;
		this.ClientSize = new System.Drawing.Size(432, 281);
		this.ControlBox = false;
		this.Controls.Add(this.logTextBox1);
		this.Controls.Add(this.progressBar1);
		this.Controls.Add(this.Label1);
		this.Controls.Add(this.nextButton);
		this.Controls.Add(this.cancelButton);
		this.Controls.Add(this.Label2);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "DeviceUpdateWizard";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Device Firmware Update";
		this.Load += new System.EventHandler(this.DeviceUpdateWizard_Load);
		this.ResumeLayout(false);
		this.PerformLayout();

	}//InitializeComponent
        #endregion

        /// <summary>
        /// Version/resource-name pairs for the embedded images; the names carry the
        /// "DeviceSupport." prefix because GetEmbeddedFirmware looks up manifest resource names as
        /// they stand.
        /// </summary>
        public static string SpectrometerEmbeddedFirmwareVersion = "1.7.7";
        public static string SpectrometerEmbeddedFirmwareFilename = "DeviceSupport.SpectrometerFirmware1.7.7.bin";

        public static string QstickEmbeddedFirmwareVersion = "1.5.0";
        public static string QstickEmbeddedFirmwareFilename = "DeviceSupport.QstickFirmware1.5.0.hex";
        /// <summary>
        /// SCSI product IDs that EjectQstickDrive matches exactly against each drive's product ID
        /// once trailing spaces are removed.
        /// </summary>
        public static string[] QstickMemoryDriveScsiIDs = new string[] { "Qstick drive", "NOD drive" };

        public static string Qwave2EmbeddedFirmwareVersion = "x.x.x";
        public static string Qwave2EmbeddedFirmwareFilename = "NotAvailableYet.bin";

        public static string PowerControllerEmbeddedFirmwareVersion = "1.22";
        public static string PowerControllerEmbeddedFirmwareFilename = "DeviceSupport.PowerControllerFirmware1.22.bin";
        public static string PowerBoxEmbeddedFirmwareVersion = "1.21";
        public static string PowerBoxEmbeddedFirmwareFilename = "DeviceSupport.PowerBoxFirmware1.21.bin";

        public static string MiniLasEmbeddedFirmwareVersion = "1.20";
        public static string MiniLasEmbeddedFirmwareFilename = "DeviceSupport.MiniLasFirmware1.20.bin";

        /// <summary>
        /// Chooses the firmware source and sets up the first page; it only prepares state, and all
        /// device I/O waits for the Next click.
        /// </summary>
        private void DeviceUpdateWizard_Load(object sender, System.EventArgs e)
        {
            progressBar1.Visible = false;
            logTextBox1.Visible = false;

            if(browseForFirmwareFile)
            {   // manual firmware file selection
                // Manual mode: the dialog opens in a "Firmware" folder beside the executable when
                // that folder exists, otherwise in its default location.
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Title = "Choose firmware file to write to device";
                dialog.CheckFileExists = true;
                String verzeichnispfad = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Firmware");
                if(Directory.Exists(verzeichnispfad)) dialog.InitialDirectory = verzeichnispfad;

                if(dialog.ShowDialog() != DialogResult.OK)
                {   // canceled
                    // Cancelling either the file dialog or the confirmation closes the wizard
                    // before any stream is opened.
                    Close();
                    return;
                }//if

                // Test if user really wants to do this:
                if(MessageBox.Show("Are you sure that the file " + Environment.NewLine + Path.GetFileName(dialog.FileName) + Environment.NewLine +
                    " contains the correct firmware for your " + device.DetailedDeviceName + "?" , "Confirm custom firmware file", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                {   // close this wizard now
                    Close();
                    return;
                }//if
                // The stream stays open for the rest of the wizard and is read later in
                // nextButton_Click.
                newfirmware = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read);
                }
                else if(device is RgbSpectrometer)
                {   // use embedded firmware
                    // Embedded mode: the resource lookup returns null for an unknown name, and
                    // that null leads to the "not supported" page below.
                    newversion = SpectrometerEmbeddedFirmwareVersion;
                    newfirmware = GetEmbeddedFirmware(SpectrometerEmbeddedFirmwareFilename);
                }
                else if(device is Qstick)
                {   // use embedded firmware
                    // Only model ID "ID0203" gets embedded firmware; any other Qstick model leaves
                    // newfirmware null.
                    if((device as Qstick).ModelID == "ID0203")
                    {   // Qstick
                        newversion = QstickEmbeddedFirmwareVersion;
                        newfirmware = GetEmbeddedFirmware(QstickEmbeddedFirmwareFilename); 
                    }
                }
                else if(device is QstickBootloader)
                {   // use embedded firmware
                    // A device already in bootloader mode reports its type instead of a model ID;
                    // only the Qstick type gets an image.
                    if((device as QstickBootloader).Type == DeviceType.Qstick)
                    {   // Qstick
                        newversion = QstickEmbeddedFirmwareVersion;
                        newfirmware = GetEmbeddedFirmware(QstickEmbeddedFirmwareFilename);
                    }
                }
                else if(device is RgbLaser)
                    switch((device as RgbLaser).ModelID)
                    {
                        case "ID0101" : // Qwave-2Controller
                        case "ID9001" : // Qwave-2Controller
                            newfirmware = GetEmbeddedFirmware(PowerControllerEmbeddedFirmwareFilename);
                            newversion = PowerControllerEmbeddedFirmwareVersion;
                            break;
                        case "ID0102" : // QwaveControllerBox
                        case "ID9003" : // QwaveControllerBox
                            newfirmware = GetEmbeddedFirmware(PowerBoxEmbeddedFirmwareFilename);
                            newversion = PowerBoxEmbeddedFirmwareVersion;
                            break;
                        case "ID0103" :
                        case "ID0104" :
                        case "ID9002" :
                            newfirmware = GetEmbeddedFirmware(MiniLasEmbeddedFirmwareFilename);
                            newversion = MiniLasEmbeddedFirmwareVersion;
                            break;
                    }

            // Shared outcome of every branch: a null image disables Next, so the Next handler
            // never runs without firmware.
            if(device == null || newfirmware == null)
            {   // case: closed already
                Label1.Text = "No firmware update supported for this device.";
                Label2.Text = "";
                nextButton.Enabled = false;
                }
                else
                {   // ready
                    // Null version occurs only for a browsed file, so the prompt cannot name a
                    // version.
                    if(newversion == null)
                        Label1.Text = "Click Next to install the selected firmware on your device.";
                    else
                        Label1.Text = "Click Next to install the new firmware version " + newversion + " on your device.";
                    // Shown before starting because flashing cannot be cancelled once it runs.
                    Label2.Text = "WARNING: If the update process gets interrupted, it might leave your device in an unuseable state. Please close all other applications first. If you're using a laptop, please connect it to an AC power source. Make sure all cables remain properly connected.";
            }//if
            }

        private void cancelButton_Click(object sender, System.EventArgs e)
	{
            // Closing the modal dialog with Cancel; the button is disabled while an update is in
            // progress.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Runs the whole update synchronously on the UI thread in three guarded stages: check,
        /// enter bootloader, flash and verify. Each stage failure returns with Next disabled and
        /// Cancel enabled.
        /// </summary>
        private void nextButton_Click(object sender, System.EventArgs e)
        {   switch(panel)
            {
                // An early return in this case leaves panel at 0; only the up-to-date prompt
                // leaves Next enabled, so the user can click it again.
                case 0: 
                    // OK, User said that the device is ready for the firmware update (It is plugged in and intact.)

                    int oldversioni = -1;
                    // 0 stands for unknown target version, and every later comparison against
                    // newversioni is skipped when it is 0.
                    int newversioni;
                    if (newversion == null)
                        newversioni = 0;
                    else
                        newversioni = NumberConversion.SoftwareVersionToInt(newversion);
                    // "?" remains when the model ID was never read, so neither post-update
                    // adjustment branch matches.
                    string modelID = "?";
                    // Holds the spectrometer's trigger option while triggering is disabled; it is
                    // restored after flashing under the same version condition.
                    SpectrometerTriggerOptions oldTriggerOption = 0;

                    // 1. Check current firmware version
                    try
                    {   
                        // Step 1: identify the device, read its current version and reject
                        // unsupported cases before touching the bootloader.
                        if (device is RgbSpectrometer)
                        {
                            // OpenForDebug is used only when the device is not already open, so an
                            // existing session is reused.
                            if (!device.IsOpen)
                                (device as RgbSpectrometer).OpenForDebug();

                            oldversion = (device as RgbSpectrometer).SoftwareVersion;
                            modelID = (device as RgbSpectrometer).ModelID;
                            // Below 1.3.3, external triggering is switched off and exposure is set
                            // to 0.1 before entering the bootloader.
                            if (NumberConversion.SoftwareVersionToInt(oldversion) < NumberConversion.SoftwareVersionToInt("1.3.3"))
                            {   // disable external triggering of old versions (for unknown reasons the spectrometer can lock up!)
                                oldTriggerOption = (device as Spectrometer).TriggerOption;
                                (device as Spectrometer).TriggerOption = 0;
                                (device as Spectrometer).ExposureTime = 0.1f;
                            }//if
                        }
                        else if(device is Qstick)
                        {
                            if (!device.IsOpen)
                                (device as Qstick).OpenForDebug();

                            oldversion = (device as Qstick).SoftwareVersion;
                            modelID = (device as Qstick).ModelID;
                            // Firmware older than 1.2.7 is rejected outright with Next disabled,
                            // since the bootloader route cannot be used.
                            if(NumberConversion.SoftwareVersionToInt(oldversion) < NumberConversion.SoftwareVersionToInt("1.2.7"))
                            {   // 1.2.7 was the version were the bootloader could be added
                                MessageBox.Show("Your device firmware version " + oldversion + " cannot be updated by this software. Please contact the manufacturer.", "Firmware version not supported for update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                nextButton.Enabled = false;
                                return;
                            }//if
                        }
                        else if(device is QstickBootloader)
                        {   
                            // A bootloader-only device cannot report its firmware, so "0.0.0"
                            // makes any known target version count as newer.
                            oldversion = "0.0.0";      // not readable
                        }
                        else if (device is RgbLaser)
                        {
                            if (!device.IsOpen)
                                (device as RgbLaser).OpenForDebug();

                            oldversion = (device as RgbLaser).SoftwareVersion;
                            modelID = (device as RgbLaser).ModelID;
                            // Load supplies embedded images for several laser model IDs, but only
                            // ID0102 gets past this check unless a file was browsed.
                            if (modelID != "ID0102" && !browseForFirmwareFile)
                            {
                                MessageBox.Show("Your device (" + modelID + ") is not supported for firmware updates. If you think you need a firmware update, please contact the manufacturer.", "Device ID not supported for firmeware update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                nextButton.Enabled = false;
                                return;
                            }//if
                            // Hardware revisions above "2.4" are refused regardless of firmware
                            // source.
                            if (NumberConversion.SoftwareVersionToInt((device as RgbLaser).HardwareVersion) > // hardware version number, not the FPGA version #
                                NumberConversion.SoftwareVersionToInt("2.4"))
                            {
                                MessageBox.Show("The hardware version of your device is not supported for firmware updates.", "Device not supported for firmeware update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                nextButton.Enabled = false;
                                return;
                            }//if
                        }
                        else if (device.GetType().Name == "SwissHandheld")
                        {
                            oldversion = (device as CalibratedSpectrometer).SoftwareVersion;
                            modelID = (device as CalibratedSpectrometer).ModelID;
                        }
                        else
                        {
                            // Any other device class ends here before anything is written.
                            MessageBox.Show("Your device is not supported for firmware updates. If you think you need a firmware update, please contact the manufacturer.", "Device not supported for firmeware update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            nextButton.Enabled = false;
                            return;
                        }

                        // Device is supported...

                        logTextBox1.LogAppendTextNewLine("Device: " + device.DetailedDeviceName);
                        // Example: old "1.7.7" and new "1.7.7" give equal integers, so the
                        // reinstall question appears; answering No returns with Next still
                        // enabled.
                        oldversioni = NumberConversion.SoftwareVersionToInt(oldversion);

                        if (newversioni != 0 && oldversioni >= newversioni)
                        {
                            if (MessageBox.Show("Your current firmware version " + oldversion + " is already up to date." +
                                Environment.NewLine + Environment.NewLine + "Are you really sure you want to reinstall the firmware version " + newversion + "?"
                                + Environment.NewLine + Environment.NewLine + "You should only do this if your device does not work properly with the current version.", "Device already up to date", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                                return;
                        }//if
                    }
                    catch
                    {   // could not determine the current firmware version because this is an update procedure and the current firmware does not support the new command
                        logTextBox1.LogAppendTextNewLine("Cannot read device information.");
                        oldversion = null;
                    }//catch

                    // From here on the wizard cannot be cancelled: both buttons are disabled until
                    // a stage fails or succeeds.
                    progressBar1.Visible = true;
                    logTextBox1.Visible = true;
                    Label1.Text = "Firmware installation in progress...";
                    Label2.Text = "Do not interrupt!";
                    Label2.Font = new Font(Label2.Font, FontStyle.Bold);
                    cancelButton.Enabled = false;
                    nextButton.Enabled = false;

                    // Forces a repaint now, because the following calls block the UI thread.
                    Update();

                    // Write new version via bootloader
                    FirmwareUpdate fup = null;
                    // Step 2: switch the device into its bootloader and create the matching
                    // FirmwareUpdate object; nothing has been flashed yet, as the error message
                    // below tells the user.
                    try
                    {   
                        if (device is RgbSpectrometer)
                        {
                            logTextBox1.LogAppendText("Entering bootloader via command ... ");

                            // Firmware 1.1 does not support firmware updates
                            (device as RgbSpectrometer).StartIspBootloader(12124);  // no answer

                            logTextBox1.LogAppendTextNewLine("OK");
                            logTextBox1.LogAppendTextNewLine("ISP bootloader now active (red LED on).");

                            // The LPC updater is given the device path and an empty second
                            // argument here; the laser branch passes the reverse.
                            fup = new LpcFirmwareUpdate((device as RgbSpectrometer).DevicePath, "");
                        }
                        else if(device is Qstick)
                        {
                            // Ejects the Qstick's mass-storage drive first; an eject the user
                            // refuses throws and lands in the catch below.
                            EjectQstickDrive(logTextBox1);  // needs about 1 second

                            logTextBox1.LogAppendText("Entering bootloader via command ... ");

                            (device as Qstick).StartBootloader(12124);  // no answer

                            logTextBox1.LogAppendTextNewLine("OK");

                            // Instead of AT90USB the new Qstick Handheld has a NXP LPC13xx embedded:
                            if(modelID == "ID6202")
                            {   // handheld 2 with middle button
                                logTextBox1.LogAppendTextNewLine("PLEASE PRESS THE MIDDLE BUTTON.");
                                fup = new QstickFirmwareUpdate(DeviceType.TalvoRoHandheld2);
                            }
                            else if(modelID == "ID6205")
                            {   // handheld 2 with power button
                                logTextBox1.LogAppendTextNewLine("PLEASE PRESS THE POWER BUTTON.");
                                fup = new QstickFirmwareUpdate(DeviceType.JalnovelHandheld2);
                            }
                            else
                            {   // Qstick
                                fup = new QstickFirmwareUpdate(DeviceType.Qstick);
                            }//if
                        }                        
                        else if(device is QstickBootloader)
                        {   
                            logTextBox1.LogAppendTextNewLine("Bootloader already active.");
                            // Already in bootloader mode, so the updater is built directly from
                            // the reported device type.
                            fup = new QstickFirmwareUpdate((device as QstickBootloader).Type);
                        }
                        else if(device is RgbLaser)
                        {
                            logTextBox1.LogAppendText("Entering bootloader via command ... ");

                            (device as RgbLaser).StartIspBootloader("1212456787");    // incorrect PCB revision will generate command error!

                            logTextBox1.LogAppendTextNewLine("OK");

                            // The laser's updater is addressed by its FTDI serial number rather
                            // than a device path.
                            fup = new LpcFirmwareUpdate("", (device as RgbLaser).FtdiSerialNo);
                        }
                        else if(device.GetType().Name == "SwissHandheld")
                        {
                            logTextBox1.LogAppendText("Entering bootloader via command ...");

                            // The bootloader method is found by reflection; a missing method or a
                            // failed Invoke throws into the catch below.
                            MethodInfo mi = device.GetType().GetMethod("StartBootloader");
                            if(mi == null)
                                throw new NotSupportedException("This device does not support entering the bootloader via a command.");

                            mi.Invoke(device, new object[] { 12124 });
                            logTextBox1.LogAppendTextNewLine("OK");
                            logTextBox1.LogAppendTextNewLine("PLEASE PRESS THE POWER BUTTON.");
                            fup = new QstickFirmwareUpdate(DeviceType.SwissHandheld2);
                        }
                        // Blocks the UI for one second so the device can reattach over USB before
                        // flashing.
                        Thread.Sleep(1000); // give the device some time to restart the USB interface
                    }
                    catch(Exception ex)
                    {
                        Label1.Text = "Click Cancel to close this window.";
                        Label2.Text = "Firmware update FAILED.";
                        cancelButton.Enabled = true;
                        
                        logTextBox1.LogAppendTextNewLine("Cannot enter bootloader: " + ex.Message);
                        Update();
                        MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + "No data has been written to the device yet. Please disconnect the power and USB cable. Your device should then be in the same state as before. You may try the firmware update once more. If it fails again, please contact customer support.", "Cannot enter bootloader", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }//catch

                    // Lets queued log and repaint messages through before the long flash starts.
                    Application.DoEvents();

                    // write new firmware to device
                    try
                    {
                        // The updater reports into the wizard's own log and progress bar, and
                        // raises ProcessMessages so the UI keeps repainting during the flash.
                        fup.LogBox = logTextBox1;
                        fup.ProgressBar = progressBar1;
                        fup.ProcessMessages += new EventHandler(ProcessMessages);
                        // The stream must be loaded before FlashFirmware is called.
                        fup.LoadFirmwareStream(newfirmware);

                        fup.FlashFirmware();
                    }
                    catch(Exception ex)
                    {   // Firmware writing failed
                        Label1.Text = "Click Cancel to close this window.";
                        Label2.Text = "Firmware update FAILED.";
                        cancelButton.Enabled = true;
                        
                        Update();
                        MessageBox.Show(ex.Message, "Firmware update error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // PROCESS SUCCESSFUL:
                    try
                    {
                        // Step 3: wait for the device to come back, reopen it and verify the
                        // version.
                        if (device is Qstick || device is QstickBootloader)
                        {   // wait for device to finish restart
                            DateTime start = DateTime.Now;
                            logTextBox1.LogAppendText("Waiting for device to restart ...");
                            string success = null;
                            string serialno = "";
                            if (device is Qstick)
                                serialno = (device as Qstick).SerialNo.TrimStart('0');  // remove leading zero
                            do
                            {   // wait for device to return
                                // Polls every 500 ms. An empty serial (bootloader start) accepts
                                // any Qstick found, the last in the list winning. The wait stops
                                // after roughly 30 s with "Timeout".
                                Qstick[] qs = Qstick.SearchDevices();

                                foreach (Qstick q in qs)
                                    if ((serialno == "") || (serialno == q.SerialNo))
                                    {
                                        // Replacing device with the rediscovered Qstick means a
                                        // former bootloader device is tested as a Qstick below;
                                        // after a timeout it stays a bootloader and the test is
                                        // skipped.
                                        device = q;
                                        success = " OK";
                                    }

                                Application.DoEvents();

                                Thread.Sleep(500);
                                if (DateTime.Now - start > TimeSpan.FromSeconds(30)) success = " Timeout";

                            } while (success == null);

                            logTextBox1.LogAppendTextNewLine(success);
                        }
                        else if (device is RgbLaser)
                        {
                            logTextBox1.LogAppendText("Waiting for device to restart ");
                            // Lasers are not polled; a fixed six one-second pauses, each adding a
                            // dot to the log, gives them time to restart.
                            for (int i = 0; i < 6; i++) // = 6s
                            {
                                Application.DoEvents();             // update the GUI
                                Thread.Sleep(1000);
                                logTextBox1.LogAppendText(".");
                            }
                            logTextBox1.LogAppendTextNewLine("");
                        }

                        // TEST:
                        logTextBox1.LogAppendText("Testing firmware ...");
                        // Closes the pre-update session so the reopen below talks to the new
                        // firmware.
                        device.Close();

                        if (device is QstickBootloader)
                        {   // embedded bootloader only
                            logTextBox1.LogAppendTextNewLine(" skipped");
                        }
                        else
                        {   
                            // Reopening is itself part of the test: an exception here lands in the
                            // catch and reports a failed test.
                            device.Open();

                            // versi stays 0 for device classes not listed, which only matters when
                            // a target version is known.
                            int versi = 0;
                            if (device is RgbSpectrometer)
                            {
                                versi = NumberConversion.SoftwareVersionToInt((device as RgbSpectrometer).SoftwareVersion);
                            }
                            else if (device is Qstick)
                            {
                                versi = NumberConversion.SoftwareVersionToInt((device as Qstick).SoftwareVersion);
                            }
                            else if (device is RgbLaser)
                            {
                                versi = NumberConversion.SoftwareVersionToInt((device as RgbLaser).SoftwareVersion);
                            }
                            // A mismatch is raised as an exception so it takes the same failure
                            // path as a failed reopen.
                            if ((newversioni != 0) && (versi != newversioni))
                                throw new Exception("Check for new version failed.");

                            logTextBox1.LogAppendTextNewLine(" OK");
                            logTextBox1.LogAppendTextNewLine("Device " + device.DetailedDeviceName + " reopened.");
                            if (oldversion != null)
                                logTextBox1.LogAppendTextNewLine("Old firmware version: " + oldversion);
                            logTextBox1.LogAppendTextNewLine("New firmware version: " + ((newversion == null) ? "unknown" : newversion));

                            // Post-firmware update adjustment:
                            if (device is Qstick && (device as Qstick).ModelID == "ID0203")
                            {
                                // Only when the old version was readable: a stored minimum
                                // exposure time of 5000 is rewritten as 5, then the device is
                                // reopened.
                                if (oldversion != null)
                                    if (QstickSettings.ReadSingleItem(device as Qstick, QstickSettings.Items.MinExpTime) == 5000)
                                    {   // minimum exposure time was 5ms for older Qstick-2 firmware versions
                                        QstickSettings.WriteSingleItem(device as Qstick, QstickSettings.Items.MinExpTime, 5);
                                        device.Open();
                                        logTextBox1.LogAppendTextNewLine("Device settings updated.");
                                    }

                            }
                            else if ((modelID == "ID0200") || (modelID == "ID0201"))
                            {
                                // Settings remapping for model IDs ID0200 and ID0201 updated from
                                // firmware older than 1.3.3; the nested thresholds apply
                                // cumulatively, so older firmware gets every inner step.
                                if (oldversion != null)
                                    if (oldversioni < NumberConversion.SoftwareVersionToInt("1.3.3")) // old versions had a strictly enforced trigger offset time of 1ms required, otherwise spectrometer locks up
                                    {
                                        (device as Spectrometer).TriggerOption = oldTriggerOption;

                                        // Below 1.2.7, MaxValue becomes MaxValue + 65535 −
                                        // InternalOffset, e.g. 60000 + 65535 − 2000 = 123535.
                                        if (oldversioni < NumberConversion.SoftwareVersionToInt("1.2.7"))
                                        {   // did not support noise cancelling, firmware 1.0.0 did support it
                                            // Remapping of the parameters was required!
                                            RgbSpectrometerSettings.WriteSingleItem(device as RgbSpectrometer, RgbSpectrometerSettings.Items.MaxValue,
                                                RgbSpectrometerSettings.ReadSingleItem(device as RgbSpectrometer, RgbSpectrometerSettings.Items.MaxValue) + 65535 -
                                                RgbSpectrometerSettings.ReadSingleItem(device as RgbSpectrometer, RgbSpectrometerSettings.Items.InternalOffset));

                                            // Below 1.2.0, the already remapped MaxValue is then
                                            // scaled by 0.91 and truncated, e.g. 10000 becomes
                                            // 9100.
                                            if (oldversioni < NumberConversion.SoftwareVersionToInt("1.2.0"))
                                            {   // different sampling of channel 12 and 13
                                                RgbSpectrometerSettings.WriteSingleItem(device as RgbSpectrometer, RgbSpectrometerSettings.Items.MaxValue,
                                                    (int)(RgbSpectrometerSettings.ReadSingleItem(device as RgbSpectrometer, RgbSpectrometerSettings.Items.MaxValue) * 0.91f));

                                                // Below 1.1.0, LowJitterCounts and FWHM are written
                                                // as 50 and 300 only if LowJitterCounts still reads
                                                // 0.
                                                if (oldversioni < NumberConversion.SoftwareVersionToInt("1.1.0"))
                                                    if (RgbSpectrometerSettings.ReadSingleItem(device as RgbSpectrometer, RgbSpectrometerSettings.Items.LowJitterCounts) == 0)
                                                    {   // did not write JITTER COUNTS into EEPROM, we're correcting this now:
                                                        RgbSpectrometerSettings.WriteSingleItem(device as RgbSpectrometer, RgbSpectrometerSettings.Items.LowJitterCounts, 50);
                                                        RgbSpectrometerSettings.WriteSingleItem(device as RgbSpectrometer, RgbSpectrometerSettings.Items.FWHM, 300);
                                                    }
                                            }
                                        }
                                        logTextBox1.LogAppendTextNewLine("Device settings updated.");
                                        // After changing stored settings the spectrometer must be
                                        // reconnected, so the session is closed here.
                                        MessageBox.Show("Please disconnect and reconnect your spectrometer.", "Device settings changed", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        device.Close();
                                    }
                            }
                        }//if
                        logTextBox1.LogAppendTextNewLine("Done.");
                    }
                    catch (Exception ex)
                    {   // Firmware test failed
                        Label1.Text = "Click Cancel to close this window.";
                        Label2.Text = "Firmware update FAILED.";
                        cancelButton.Enabled = true;

                        logTextBox1.LogAppendTextNewLine("Test of new firmware failed: " + ex.Message);
                        Update();
                        MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + 
                            "Writing the new firmware has finished but testing has failed." + Environment.NewLine + 
                            "Please disconnect the power and USB cable to the device,  then connect it again and open it from the main window. If it works and shows the new firmware version, everything should be fine." +
                            " Otherwise please try the firmware update once more. If it fails again, please contact customer support.", "Firmware update error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Success: Cancel stays disabled, and Next becomes Finish with panel 2 so the
                    // next click closes the dialog with OK.
                    Label1.Text = "Firmware update finished successfully.";
                    Label2.Text = "";
                    Label2.Font = new Font(Label2.Font, FontStyle.Regular);
                    cancelButton.Enabled = false;
                    nextButton.Text = "Finish";
                    nextButton.Enabled = true;
                    panel = 2;
                    break;

                case 2: // Finished...
                    // Closing with OK is the wizard's only success result.
                    DialogResult = DialogResult.OK;
                    break;
            }//switch
                
        }//nextButton_click

        /// <summary>
        /// Returns the manifest resource stream with exactly this name from the executing assembly,
        /// or null if no such resource exists; callers treat null as "no firmware".
        /// </summary>
        public static Stream GetEmbeddedFirmware(string Filename)
        {   
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            Stream input = myAssembly.GetManifestResourceStream(Filename);
            return input;
        }

        /// <summary>
        /// Handler for the updater's ProcessMessages event; pumping the message queue keeps the
        /// window repainting while flashing blocks the UI thread.
        /// </summary>
        private void ProcessMessages(object sender, EventArgs e)
        {
            Application.DoEvents();
        }

        /// <summary>
        /// Scans every logical drive, asks for its SCSI IDs, and ejects each drive whose trimmed
        /// product ID matches a QstickMemoryDriveScsiIDs entry. LogBox may be null.
        /// </summary>
        public static void EjectQstickDrive(LogTextBox LogBox)  // Qstick only (Has special internal USB drive cartridge)
        {   
            string[] drivelist = Environment.GetLogicalDrives();
            string vendorID;
            string productID;
            string serialNo;
            foreach (string drive in drivelist)
            {
                // Only the drive letter is used, e.g. "E:\" gives 'E'.
                char c = drive[0];
                DriveTools.GetScsiDeviceIDs(c, out vendorID, out productID, out serialNo);
                foreach (string qid in QstickMemoryDriveScsiIDs)
                {
                    if (productID.TrimEnd() == qid)
                    {
                        try
                        {
                            // The volume label is read only for the log; an IOException (typically
                            // an unformatted drive) is logged instead and does not stop the eject.
                            DriveInfo drv = new DriveInfo("" + c);
                            if (LogBox != null)
                                LogBox.LogAppendTextNewLine("Ejecting drive " + c + ":\\ (" + drv.VolumeLabel + ')');
                        }
                        catch (IOException)
                        {
                            if (LogBox != null)
                                LogBox.LogAppendTextNewLine("Ejecting drive " + c + ":\\ (does not seem to be formatted)");
                        }
                        // Drive eject operation usually times out in Windows XP SP3, but seems to work correctly
                        if (!DriveTools.EjectDrive(c))
                        {
                            // A failed eject lets the user continue anyway; answering No throws
                            // InvalidOperationException, which the wizard reports as a bootloader
                            // entry failure.
                            if (MessageBox.Show("Cannot eject Qstick mass storage drive " + c + ":\\." + Environment.NewLine + Environment.NewLine + "If you proceed, data may get lost (like if you unplug a USB flash drive without ejecting it)." +
                                Environment.NewLine + Environment.NewLine + "Dou you want to continue?", "Cannot eject drive", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                                throw new InvalidOperationException("Cannot eject Qstick mass storage drive");
                        }
                    }
                }//foreach
            }//foreach
            // Always waits two seconds, even when no drive matched, before the caller sends the
            // bootloader command.
            Thread.Sleep(2000);
        }//EjectQstickDrive

    }//class
}//namespace
