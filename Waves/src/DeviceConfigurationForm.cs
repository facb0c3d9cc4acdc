/*
 * A modal dialog that shows only the settings the assigned spectrometer supports, and edits them.
 * Spectr must be set before the form loads. Load then checks the device's capabilities, reveals
 * the matching sections and hides NothingLabel. I/O pin modes and trigger settings are written to
 * the device as soon as a control changes, except while InitIOPort is copying device values into
 * the controls (the updatingIOPort flag). A timer polls the pin levels while the form is open. The
 * processing steps and mirroring are written back in FormClosed only when the result is OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DeviceSupport;
using RgbDriverKit;

namespace Waves {
    public class DeviceConfigurationForm : Form {
        /// <summary>
        /// There are five sets of pin controls; devices with more pins show only the first five.
        /// </summary>
        private const int maxNumPins = 5;
        /// <summary>
        /// Device being configured. While it is null, Load returns early and NothingLabel stays the
        /// only visible text.
        /// </summary>
        private Spectrometer spectr;
        private CalibratedSpectrometer extSpectr;
        private ComboBox[] PinModeComboBoxes;
        private Label[] PinStateLabels;
        private Label[] PinLabels;
        /// <summary>
        /// Count of pins shown, which is NumIOPins capped at maxNumPins. Every per-pin loop in
        /// polling and in the combo handler uses this count, so pins at index 5 and above are never
        /// read or written here. It stays 0 until InitIOPort runs, so UpdateIOPortInputs changes no
        /// labels before then.
        /// </summary>
        private int numPins;
        /// <summary>
        /// True only while InitIOPort is loading device values into the controls. Each change
        /// handler checks it to skip sending those values back.
        /// </summary>
        private bool updatingIOPort;
        /// <summary>
        /// Set once the update wizard has been shown and read by the caller through FirmwareUpdated
        /// after the dialog closes.
        /// </summary>
        private bool firmwareUpdated;
        /// <summary>
        /// Container that owns timer1, so Dispose releases the timer together with the form.
        /// </summary>
        private IContainer components = null;
        private Button cancelButton;
        private Button okButton;
        private GroupBox ExternalTriggerGroupBox;
        private RadioButton RisingEdgeRadioButton;
        private RadioButton FallingEdgeRadioButton;
        private NumericUpDown TriggerPinNumericUpDown;
        private Label label11;
        private Button FirmwareUpdateButton;
        private CheckBox RemoveSpikesCheckBox;
        private GroupBox RestoreFactoryGroupBox;
        private Label RestoreStatusLabel;
        private Button RestoreButton;
        private CheckBox RestoreSensCheckBox;
        private CheckBox RestoreDarkCheckBox;
        private CheckBox RestoreWavelengthsCheckBox;
        private GroupBox TriggerOptionGroupBox;
        private RadioButton HardwareTriggerRadioButton;
        private RadioButton TriggerEndRadioButton;
        private RadioButton TriggerStartRadioButton;
        private GroupBox IOPortGroupBox;
        private Label label12;
        private Label Pin3InputLabel;
        private Label Pin2InputLabel;
        private ComboBox Pin3ModeComboBox;
        private Label Pin3Label;
        private Label Pin1InputLabel;
        private ComboBox Pin2ModeComboBox;
        private Label Pin2Label;
        private Label Pin0InputLabel;
        private ComboBox Pin1ModeComboBox;
        private Label Pin1Label;
        private ComboBox Pin0ModeComboBox;
        private Label Pin0Label;
        private Label label6;
        private Label NothingLabel;
        private CheckBox MirrorSpectrumCheckBox;
        private Timer timer1;
        private CheckBox SensitivitySmoothingCheckBox;
        private Label Pin4InputLabel;
        private ComboBox Pin4ModeComboBox;
        private Label Pin4Label;
        private CheckBox RestoreNonlinearityCheckBox;

        /// <summary>
        /// The three pin arrays can only be built after InitializeComponent, because the pin
        /// controls they hold are created there.
        /// </summary>
        public DeviceConfigurationForm() {
            InitializeComponent();
            // Index i in these three arrays belongs to pin i.
            PinModeComboBoxes = new ComboBox[] { Pin0ModeComboBox, Pin1ModeComboBox, Pin2ModeComboBox, Pin3ModeComboBox, Pin4ModeComboBox };
            PinStateLabels = new Label[] { Pin0InputLabel, Pin1InputLabel, Pin2InputLabel, Pin3InputLabel, Pin4InputLabel };
            PinLabels = new Label[] { Pin0Label, Pin1Label, Pin2Label, Pin3Label, Pin4Label };
        }

        /// <summary>
        /// Load reads spectr and extSpectr once to decide what to show, so a device assigned after
        /// the form has loaded is only picked up by code that runs later, such as the firmware
        /// update handler.
        /// </summary>
        public RgbDriverKit.Spectrometer Spectr {
            get { return spectr; } set {
                spectr = value;
                // extSpectr is the same object as spectr when it is a CalibratedSpectrometer,
                // otherwise null; calibration, processing and pin-configuration calls go through
                // it.
                if (spectr is CalibratedSpectrometer) { extSpectr = spectr as RgbDriverKit.CalibratedSpectrometer; } else { extSpectr = null; }
            }
        }

        //-------------------------------------- Init ---------------------------------------------

        private void DeviceConfigurationForm_Load(object sender, EventArgs e) {
            // With no device, every section stays hidden and only NothingLabel shows.
            if (spectr == null) { return; }

            //spectrometer-specific options
            if (extSpectr != null) {
                //restore factory calibration
                if (extSpectr.CanRestoreFactoryCalibration) {
                    RestoreFactoryGroupBox.Visible = true;
                    RestoreStatusLabel.Text = "";
                    // NothingLabel is hidden as soon as any section is revealed.
                    NothingLabel.Visible = false;
                }

                // Each processing checkbox appears only when its bit is set in
                // AvailableProcessingSteps. It starts checked when the same bit is already set in
                // ProcessingSteps.
                if ((extSpectr.AvailableProcessingSteps & SpectrometerProcessing.RemoveSpikes) != 0) {
                    RemoveSpikesCheckBox.Visible = true;
                    NothingLabel.Visible = false;
                    RemoveSpikesCheckBox.Checked = (extSpectr.ProcessingSteps & SpectrometerProcessing.RemoveSpikes) != 0;
                }

                if ((extSpectr.AvailableProcessingSteps & SpectrometerProcessing.SensitivitySmoothing) != 0) {
                    SensitivitySmoothingCheckBox.Visible = true;
                    NothingLabel.Visible = false;
                    SensitivitySmoothingCheckBox.Checked = (extSpectr.ProcessingSteps & SpectrometerProcessing.SensitivitySmoothing) != 0;
                }
            }
            
            //port configuration
            if (spectr.NumIOPins > 0) {
                IOPortGroupBox.Visible = true;
                NothingLabel.Visible = false;
                // Pins are numbered from zero; e.g. 4 pins give a trigger pin range of 0..3. Set
                // before InitIOPort loads the trigger pin into the control.
                TriggerPinNumericUpDown.Maximum = spectr.NumIOPins - 1;
                // InitIOPort has to run before the timer starts, so that numPins is set and the
                // combos hold the device modes before the first poll.
                InitIOPort();
                // Pin levels are polled every 500 ms, the designer interval, until the form closes
                // or the firmware handler pauses the timer.
                timer1.Enabled = true;

                //external trigger
                ExternalTriggerGroupBox.Visible = spectr.CanUseExternalTrigger;
            }

            //trigger options
            TriggerEndRadioButton.Enabled = spectr.TriggerOptionAvailable(SpectrometerTriggerOptions.TriggerEnd);
            TriggerStartRadioButton.Enabled = spectr.TriggerOptionAvailable(SpectrometerTriggerOptions.TriggerStart);
            HardwareTriggerRadioButton.Enabled = spectr.TriggerOptionAvailable(SpectrometerTriggerOptions.Hardware);

            // c counts the enabled trigger options. For example, if TriggerEnd and Hardware are
            // available, c is 2, so the group is shown with TriggerStart greyed out.
            int c = 0;
            if (TriggerEndRadioButton.Enabled) { c++; }
            if (TriggerStartRadioButton.Enabled) { c++; }
            if (HardwareTriggerRadioButton.Enabled) { c++; }

            // The group is shown only when there is a real choice; one available option leaves
            // nothing to pick.
            if (c > 1) {
                TriggerOptionGroupBox.Visible = true;
                NothingLabel.Visible = false;
            }


            // The type checks run in this order and the first match wins. Mirroring applies only
            // to SpectronicDevicesBoard, and the firmware button applies to the other three types.
            if (spectr is SpectronicDevicesBoard) {
                MirrorSpectrumCheckBox.Visible = true;
                NothingLabel.Visible = false;
                MirrorSpectrumCheckBox.Checked = (spectr as SpectronicDevicesBoard).MirrorSpectrum;
            } else if (spectr is RgbSpectrometer) {
                FirmwareUpdateButton.Visible = true;
                NothingLabel.Visible = false;
            } else if (spectr is Qstick) {
                // The update button appears only for Qstick software versions strictly above
                // 1.2.6.
                if (ScienceKit.NumberConversion.SoftwareVersionToInt(extSpectr.SoftwareVersion) > ScienceKit.NumberConversion.SoftwareVersionToInt("1.2.6")) {
                    FirmwareUpdateButton.Visible = true;
                    NothingLabel.Visible = false;
                }
            } else if (spectr is SwissHandheld) {
                FirmwareUpdateButton.Visible = true;
                NothingLabel.Visible = false;
            }
        }

        /// <summary>
        /// Mirror, spike removal and smoothing are written only on OK. Pin modes, trigger option,
        /// trigger edge and trigger pin are sent to the device as soon as they change, and Cancel
        /// does not undo them.
        /// </summary>
        private void DeviceConfigurationForm_FormClosed(Object sender, FormClosedEventArgs e) {
            // Any result other than OK, including Cancel, skips the write-back entirely.
            if (this.DialogResult == DialogResult.OK) {
                if (spectr is SpectronicDevicesBoard) {
                    (spectr as SpectronicDevicesBoard).MirrorSpectrum = MirrorSpectrumCheckBox.Checked;
                }

                // RemoveSpikesCheckBox and SensitivitySmoothingCheckBox are made visible only when
                // extSpectr is set, so this check also ties the write-back to options that Load
                // offered.
                if (RemoveSpikesCheckBox.Visible) {
                    // Only the one bit is set or cleared, so the other steps in ProcessingSteps
                    // keep their current values.
                    if (RemoveSpikesCheckBox.Checked) { extSpectr.ProcessingSteps |= SpectrometerProcessing.RemoveSpikes; } else { extSpectr.ProcessingSteps &= ~SpectrometerProcessing.RemoveSpikes; }
                }
                if (SensitivitySmoothingCheckBox.Visible) {
                    if (SensitivitySmoothingCheckBox.Checked) { extSpectr.ProcessingSteps |= SpectrometerProcessing.SensitivitySmoothing; } else { extSpectr.ProcessingSteps &= ~SpectrometerProcessing.SensitivitySmoothing; }
                }
            }
            // Stops polling so ticks do not read the device after the dialog has closed.
            timer1.Enabled = false;
        }

        //------------------------------ Factory Calibration --------------------------------------

        private void RestoreButton_Click(Object sender, EventArgs e) {
            // At least one of the four parts must be ticked. If none is, the device is not called
            // at all.
            if (!RestoreWavelengthsCheckBox.Checked && !RestoreNonlinearityCheckBox.Checked && !RestoreDarkCheckBox.Checked && !RestoreSensCheckBox.Checked) {
                MessageBox.Show("Please select which values you wish to restore to their factory defaults.", "Nothing to restore", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // The cursor is set back to the default on every exit after this point, including both
            // failure branches.
            Cursor.Current = Cursors.WaitCursor;

            RestoreStatusLabel.Text = "Loading factory calibration ...";
            // The load and the save are in separate try blocks, so the status label and the
            // message can tell a failed load apart from a failed save.
            try {
                // The restore call blocks the UI thread, so the label is repainted by hand before
                // it runs.
                RestoreStatusLabel.Update();
                extSpectr.RestoreFactoryCalibration(RestoreWavelengthsCheckBox.Checked, RestoreNonlinearityCheckBox.Checked, RestoreDarkCheckBox.Checked, RestoreSensCheckBox.Checked);
            }
            catch (Exception ex) {
                Cursor.Current = Cursors.Default;
                RestoreStatusLabel.Text = "Factory calibration not restored.";
                // This step failed, so the message asks for a restart to reload the user
                // calibration.
                MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + "Please restart the application to reload the user calibration.", "Can't restore factory calibration.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            // This step is reached only after the restore succeeded, so it stores the freshly
            // loaded factory values as the user calibration.
            try {
                RestoreStatusLabel.Text = "Saving as new user calibration ...";
                RestoreStatusLabel.Update();
                extSpectr.SaveUserCalibration();
            }
            catch (Exception ex) {
                Cursor.Current = Cursors.Default;
                RestoreStatusLabel.Text = "Factory calibration not restored.";
                // The factory values were loaded but not saved as the user calibration.
                MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + "Please recalibrate.", "Can't restore factory calibration", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            // This text is set only when both the restore and the save succeeded.
            RestoreStatusLabel.Text = "Factory calibration restored.";
            Cursor.Current = Cursors.Default;
        }

        //------------------------------ IO Port --------------------------------------------------

        private void InitIOPort() {
            numPins = spectr.NumIOPins;
            // For example, a device with 8 pins gives numPins = 5, and its pins 5 to 7 get no
            // controls.
            if (numPins > maxNumPins) { numPins = maxNumPins; }

            // Setting SelectedIndex, Value and Checked below raises the change handlers; this flag
            // stops them writing the loaded values straight back to the device.
            updatingIOPort = true;
            // The loop runs over all five control slots, not just numPins, so unused slots are
            // hidden. For example, with 3 pins, slots 3 and 4 are hidden.
            for (int i = 0; i < maxNumPins; i++) {
                if (i < numPins) {
                    int index = (int)extSpectr.GetIOPinConfiguration(i);
                    // Combo positions 0-4 match the enum values directly, but the two pulsed modes
                    // sit at positions 5 and 6, so they are remapped here and mapped back in
                    // PinModeComboBox_SelectedIndexChanged. Both mappings must stay in step with
                    // the item order in InitializeComponent.
                    if (index == (int)SpectrometerIOConfiguration.WriteAlwaysLowPulsed) { index = 5; }
                    if (index == (int)SpectrometerIOConfiguration.WriteExposurePulsed) { index = 6; }
                    PinModeComboBoxes[i].SelectedIndex = index;
                    PinModeComboBoxes[i].Visible = true;
                    PinStateLabels[i].Visible = true;
                    PinLabels[i].Visible = true;
                } else {
                    PinModeComboBoxes[i].Visible = false;
                    PinStateLabels[i].Visible = false;
                    PinLabels[i].Visible = false;
                }
            }

            // The trigger pin and edge are loaded only when the device supports an external
            // trigger. Otherwise the controls keep their designer state: value 0 and falling edge.
            if (spectr.CanUseExternalTrigger) {
                // The value must lie between 0 and Maximum, which Load set to NumIOPins - 1 before
                // this call. NumericUpDown throws when Value is set outside that range.
                TriggerPinNumericUpDown.Value = extSpectr.ExternalTriggerSource;
                if (spectr.ExternalTriggerRisingEdge) { RisingEdgeRadioButton.Checked = true; } else { FallingEdgeRadioButton.Checked = true; }
            }

            // Setting Checked here raises TriggerRadioButton_CheckedChanged, which returns early
            // because the flag is still set. An option other than these three leaves the buttons
            // as they were.
            switch (extSpectr.TriggerOption) {
            case SpectrometerTriggerOptions.TriggerEnd: TriggerEndRadioButton.Checked = true; break;
            case SpectrometerTriggerOptions.TriggerStart: TriggerStartRadioButton.Checked = true; break;
            case SpectrometerTriggerOptions.Hardware: HardwareTriggerRadioButton.Checked = true; break;
            }

            // The flag is cleared only after every control holds the device's value, so changes
            // made by the user from here on are written to the device.
            updatingIOPort = false;
        }

        private void PinModeComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            int index = (sender as ComboBox).SelectedIndex;
            // SelectedIndex is -1 when no item is selected, and then nothing is mapped, refreshed
            // or sent.
            if (index < 0) { return; }
            // Reverse of the mapping in InitIOPort: turns combo positions 5 and 6 back into the
            // pulsed enum values before they are sent to the device.
            if (index == 5) { index = (int)SpectrometerIOConfiguration.WriteAlwaysLowPulsed; }
            if (index == 6) { index = (int)SpectrometerIOConfiguration.WriteExposurePulsed; }

            // Runs before the updatingIOPort check so the state labels also refresh while
            // InitIOPort fills the combos.
            UpdateIOPortInputs();

            if (updatingIOPort) { return; }

            // The sender's position in PinModeComboBoxes gives the pin number. Only the first
            // numPins combos can match.
            for (int i = 0; i < numPins; i++) {
                if (sender == PinModeComboBoxes[i]) {
                    // If the device rejects the mode, every pin is reloaded from the device. That
                    // puts this combo back to the real setting, and because InitIOPort sets
                    // updatingIOPort, the reset does not write again.
                    if (!extSpectr.SetIOPinConfiguration(i, (SpectrometerIOConfiguration)index)) {
                        InitIOPort();
                        return;
                    }
                    // Each combo belongs to exactly one pin, so the search stops at the first
                    // match.
                    break;
                }
            }
        }

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so it can update the labels
        /// directly.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e) {
            UpdateIOPortInputs();
        }

        /// <summary>
        /// Reads the level bitmask once and then each shown pin's mode, setting one state label per
        /// pin. It is called both from the timer and from combo changes.
        /// </summary>
        private void UpdateIOPortInputs() {
            int pins;
            try {
                // A single IOPins read serves every pin, so all labels come from the same sample.
                pins = spectr.IOPins;
                for (int i = 0; i < numPins; i++) {
                    RgbDriverKit.SpectrometerIOConfiguration f;
                    f = spectr.GetIOPinConfiguration(i);
                    // Pulsed pins show "pulsed" instead of the sampled bit.
                    if (f == RgbDriverKit.SpectrometerIOConfiguration.WriteAlwaysLowPulsed || f == RgbDriverKit.SpectrometerIOConfiguration.WriteExposurePulsed) {
                        PinStateLabels[i].Text = "pulsed";
                    } else {
                        // Bit i of IOPins is the level of pin i; e.g. pins = 5 (binary 101) shows
                        // pin 0 high, pin 1 low, pin 2 high.
                        if ((pins & (1 << i)) == 0) {
                            PinStateLabels[i].Text = "low";
                        } else {
                            PinStateLabels[i].Text = "high";
                        }
                    }
                }
            } catch {
                // If the device throws on any call, every shown pin is marked error instead of
                // keeping levels that are out of date. The next tick tries again.
                for (int i = 0; i < numPins; i++) {
                    PinStateLabels[i].Text = "error";
                }
            }
        }

        private void TriggerEdgeRadioButton_CheckedChanged(object sender, EventArgs e) {
            if (updatingIOPort) { return; }
            // Only FallingEdgeRadioButton is wired to this handler; since the two buttons share a
            // group, any change flips it, and RisingEdgeRadioButton then holds the new edge.
            spectr.ExternalTriggerRisingEdge = RisingEdgeRadioButton.Checked;
        }

        /// <summary>
        /// This handler is shared by the three trigger option buttons, and the sender tells which
        /// one changed.
        /// </summary>
        private void TriggerRadioButton_CheckedChanged(object sender, EventArgs e) {
            if (updatingIOPort) { return; }
            // CheckedChanged fires for the button being cleared and for the one being set; only
            // the newly checked button writes the option.
            if ((sender as RadioButton).Checked) {
                // Only buttons that Load enabled can be checked by the user, so only trigger
                // options the device reported as available are sent from here.
                if (sender == TriggerEndRadioButton) {
                    spectr.TriggerOption = SpectrometerTriggerOptions.TriggerEnd;
                } else if (sender == TriggerStartRadioButton) {
                    spectr.TriggerOption = SpectrometerTriggerOptions.TriggerStart;
                } else if (sender == HardwareTriggerRadioButton) {
                    spectr.TriggerOption = SpectrometerTriggerOptions.Hardware;
                }
            }
        }

        /// <summary>
        /// The control holds a decimal limited to 0..Maximum with no fraction, so the cast gives a
        /// pin index from 0 to NumIOPins - 1.
        /// </summary>
        private void TriggerPinNumericUpDown_ValueChanged(object sender, EventArgs e) {
            if (updatingIOPort) { return; }
            extSpectr.ExternalTriggerSource = (int)TriggerPinNumericUpDown.Value;
        }

        //-------------------------------------- Firmware -----------------------------------------

        public bool FirmwareUpdated { get { return firmwareUpdated; } }

        private void FirmwareUpdateButton_Click(Object sender, EventArgs e) {
            // Polling is paused while the wizard has the device and set back to its previous state
            // afterwards.
            bool time = timer1.Enabled;
            timer1.Enabled = false;
            // Holding Shift when the button is clicked passes true to the wizard.
            using (DeviceUpdateWizard d = new DeviceUpdateWizard(spectr, Control.ModifierKeys == Keys.Shift)) {
                // This call blocks until the wizard closes. The wizard's own dialog result is not
                // checked.
                d.ShowDialog();
                // Goes through the Spectr setter so extSpectr is recomputed for the device the
                // wizard returns.
                Spectr = d.Device as RgbDriverKit.Spectrometer;
                // Set whenever the wizard was shown, whatever its outcome.
                firmwareUpdated = true;
            }
            // Polling goes back to the state it had before, so it stays off for devices without
            // I/O pins.
            timer1.Enabled = time;

            // A device that is no longer open cannot be configured here, so the dialog closes.
            if (!spectr.IsOpen) {
                MessageBox.Show("Please open the device again using the 'Device Setup' window.", "Device settings changed", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // A form closed this way has a DialogResult other than OK, so FormClosed writes
                // nothing back and only stops the timer.
                this.Close();
            }
        }

        //------------------------------ Protected Methods ----------------------------------------

        protected override void Dispose(bool disposing) {
            // components holds timer1, so disposing it also releases the timer.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every top-level control hidden except NothingLabel and the OK and Cancel buttons,
        /// and Load reveals what the device supports. OK and Cancel close the dialog through their
        /// DialogResult values, which FormClosed reads. The trigger pin Maximum of 3 set here is
        /// replaced in Load. The item order in each pin combo must match the index mapping in
        /// InitIOPort and PinModeComboBox_SelectedIndexChanged.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.ExternalTriggerGroupBox = new System.Windows.Forms.GroupBox();
            this.RisingEdgeRadioButton = new System.Windows.Forms.RadioButton();
            this.FallingEdgeRadioButton = new System.Windows.Forms.RadioButton();
            this.TriggerPinNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.FirmwareUpdateButton = new System.Windows.Forms.Button();
            this.RemoveSpikesCheckBox = new System.Windows.Forms.CheckBox();
            this.RestoreFactoryGroupBox = new System.Windows.Forms.GroupBox();
            this.RestoreNonlinearityCheckBox = new System.Windows.Forms.CheckBox();
            this.RestoreStatusLabel = new System.Windows.Forms.Label();
            this.RestoreButton = new System.Windows.Forms.Button();
            this.RestoreSensCheckBox = new System.Windows.Forms.CheckBox();
            this.RestoreDarkCheckBox = new System.Windows.Forms.CheckBox();
            this.RestoreWavelengthsCheckBox = new System.Windows.Forms.CheckBox();
            this.TriggerOptionGroupBox = new System.Windows.Forms.GroupBox();
            this.HardwareTriggerRadioButton = new System.Windows.Forms.RadioButton();
            this.TriggerEndRadioButton = new System.Windows.Forms.RadioButton();
            this.TriggerStartRadioButton = new System.Windows.Forms.RadioButton();
            this.IOPortGroupBox = new System.Windows.Forms.GroupBox();
            this.Pin4InputLabel = new System.Windows.Forms.Label();
            this.Pin4ModeComboBox = new System.Windows.Forms.ComboBox();
            this.Pin4Label = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.Pin3InputLabel = new System.Windows.Forms.Label();
            this.Pin2InputLabel = new System.Windows.Forms.Label();
            this.Pin3ModeComboBox = new System.Windows.Forms.ComboBox();
            this.Pin3Label = new System.Windows.Forms.Label();
            this.Pin1InputLabel = new System.Windows.Forms.Label();
            this.Pin2ModeComboBox = new System.Windows.Forms.ComboBox();
            this.Pin2Label = new System.Windows.Forms.Label();
            this.Pin0InputLabel = new System.Windows.Forms.Label();
            this.Pin1ModeComboBox = new System.Windows.Forms.ComboBox();
            this.Pin1Label = new System.Windows.Forms.Label();
            this.Pin0ModeComboBox = new System.Windows.Forms.ComboBox();
            this.Pin0Label = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.NothingLabel = new System.Windows.Forms.Label();
            this.MirrorSpectrumCheckBox = new System.Windows.Forms.CheckBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SensitivitySmoothingCheckBox = new System.Windows.Forms.CheckBox();
            this.ExternalTriggerGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TriggerPinNumericUpDown)).BeginInit();
            this.RestoreFactoryGroupBox.SuspendLayout();
            this.TriggerOptionGroupBox.SuspendLayout();
            this.IOPortGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(93, 289);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 11;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(12, 289);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 10;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // ExternalTriggerGroupBox
            // 
            this.ExternalTriggerGroupBox.Controls.Add(this.RisingEdgeRadioButton);
            this.ExternalTriggerGroupBox.Controls.Add(this.FallingEdgeRadioButton);
            this.ExternalTriggerGroupBox.Controls.Add(this.TriggerPinNumericUpDown);
            this.ExternalTriggerGroupBox.Controls.Add(this.label11);
            this.ExternalTriggerGroupBox.Location = new System.Drawing.Point(271, 181);
            this.ExternalTriggerGroupBox.Name = "ExternalTriggerGroupBox";
            this.ExternalTriggerGroupBox.Size = new System.Drawing.Size(107, 86);
            this.ExternalTriggerGroupBox.TabIndex = 22;
            this.ExternalTriggerGroupBox.TabStop = false;
            this.ExternalTriggerGroupBox.Text = "External Trigger";
            this.ExternalTriggerGroupBox.Visible = false;
            // 
            // RisingEdgeRadioButton
            // 
            this.RisingEdgeRadioButton.AutoSize = true;
            this.RisingEdgeRadioButton.Location = new System.Drawing.Point(12, 60);
            this.RisingEdgeRadioButton.Name = "RisingEdgeRadioButton";
            this.RisingEdgeRadioButton.Size = new System.Drawing.Size(82, 17);
            this.RisingEdgeRadioButton.TabIndex = 1;
            this.RisingEdgeRadioButton.TabStop = true;
            this.RisingEdgeRadioButton.Text = "Rising Edge";
            this.RisingEdgeRadioButton.UseVisualStyleBackColor = true;
            // 
            // FallingEdgeRadioButton
            // 
            this.FallingEdgeRadioButton.AutoSize = true;
            this.FallingEdgeRadioButton.Checked = true;
            this.FallingEdgeRadioButton.Location = new System.Drawing.Point(12, 42);
            this.FallingEdgeRadioButton.Name = "FallingEdgeRadioButton";
            this.FallingEdgeRadioButton.Size = new System.Drawing.Size(83, 17);
            this.FallingEdgeRadioButton.TabIndex = 0;
            this.FallingEdgeRadioButton.TabStop = true;
            this.FallingEdgeRadioButton.Text = "Falling Edge";
            this.FallingEdgeRadioButton.UseVisualStyleBackColor = true;
            this.FallingEdgeRadioButton.CheckedChanged += new System.EventHandler(this.TriggerEdgeRadioButton_CheckedChanged);
            // 
            // TriggerPinNumericUpDown
            // 
            this.TriggerPinNumericUpDown.Location = new System.Drawing.Point(38, 18);
            this.TriggerPinNumericUpDown.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.TriggerPinNumericUpDown.Name = "TriggerPinNumericUpDown";
            this.TriggerPinNumericUpDown.Size = new System.Drawing.Size(38, 20);
            this.TriggerPinNumericUpDown.TabIndex = 3;
            this.TriggerPinNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TriggerPinNumericUpDown.ValueChanged += new System.EventHandler(this.TriggerPinNumericUpDown_ValueChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(9, 20);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(25, 13);
            this.label11.TabIndex = 2;
            this.label11.Text = "Pin:";
            // 
            // FirmwareUpdateButton
            // 
            this.FirmwareUpdateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.FirmwareUpdateButton.Location = new System.Drawing.Point(450, 289);
            this.FirmwareUpdateButton.Name = "FirmwareUpdateButton";
            this.FirmwareUpdateButton.Size = new System.Drawing.Size(96, 23);
            this.FirmwareUpdateButton.TabIndex = 21;
            this.FirmwareUpdateButton.Text = "Firmware Update";
            this.FirmwareUpdateButton.UseVisualStyleBackColor = true;
            this.FirmwareUpdateButton.Visible = false;
            this.FirmwareUpdateButton.Click += new System.EventHandler(this.FirmwareUpdateButton_Click);
            // 
            // RemoveSpikesCheckBox
            // 
            this.RemoveSpikesCheckBox.AutoSize = true;
            this.RemoveSpikesCheckBox.Location = new System.Drawing.Point(395, 196);
            this.RemoveSpikesCheckBox.Name = "RemoveSpikesCheckBox";
            this.RemoveSpikesCheckBox.Size = new System.Drawing.Size(153, 17);
            this.RemoveSpikesCheckBox.TabIndex = 20;
            this.RemoveSpikesCheckBox.Text = "Remove single pixel spikes";
            this.RemoveSpikesCheckBox.UseVisualStyleBackColor = true;
            this.RemoveSpikesCheckBox.Visible = false;
            // 
            // RestoreFactoryGroupBox
            // 
            this.RestoreFactoryGroupBox.Controls.Add(this.RestoreNonlinearityCheckBox);
            this.RestoreFactoryGroupBox.Controls.Add(this.RestoreStatusLabel);
            this.RestoreFactoryGroupBox.Controls.Add(this.RestoreButton);
            this.RestoreFactoryGroupBox.Controls.Add(this.RestoreSensCheckBox);
            this.RestoreFactoryGroupBox.Controls.Add(this.RestoreDarkCheckBox);
            this.RestoreFactoryGroupBox.Controls.Add(this.RestoreWavelengthsCheckBox);
            this.RestoreFactoryGroupBox.Location = new System.Drawing.Point(353, 12);
            this.RestoreFactoryGroupBox.Name = "RestoreFactoryGroupBox";
            this.RestoreFactoryGroupBox.Size = new System.Drawing.Size(192, 158);
            this.RestoreFactoryGroupBox.TabIndex = 19;
            this.RestoreFactoryGroupBox.TabStop = false;
            this.RestoreFactoryGroupBox.Text = "Restore Factory Calibration";
            this.RestoreFactoryGroupBox.Visible = false;
            // 
            // RestoreNonlinearityCheckBox
            // 
            this.RestoreNonlinearityCheckBox.AutoSize = true;
            this.RestoreNonlinearityCheckBox.Location = new System.Drawing.Point(16, 42);
            this.RestoreNonlinearityCheckBox.Name = "RestoreNonlinearityCheckBox";
            this.RestoreNonlinearityCheckBox.Size = new System.Drawing.Size(81, 17);
            this.RestoreNonlinearityCheckBox.TabIndex = 5;
            this.RestoreNonlinearityCheckBox.Text = "Nonlinearity";
            this.RestoreNonlinearityCheckBox.UseVisualStyleBackColor = true;
            // 
            // RestoreStatusLabel
            // 
            this.RestoreStatusLabel.AutoSize = true;
            this.RestoreStatusLabel.Location = new System.Drawing.Point(14, 110);
            this.RestoreStatusLabel.Name = "RestoreStatusLabel";
            this.RestoreStatusLabel.Size = new System.Drawing.Size(16, 13);
            this.RestoreStatusLabel.TabIndex = 4;
            this.RestoreStatusLabel.Text = "...";
            // 
            // RestoreButton
            // 
            this.RestoreButton.Location = new System.Drawing.Point(16, 127);
            this.RestoreButton.Name = "RestoreButton";
            this.RestoreButton.Size = new System.Drawing.Size(75, 23);
            this.RestoreButton.TabIndex = 3;
            this.RestoreButton.Text = "Restore";
            this.RestoreButton.UseVisualStyleBackColor = true;
            this.RestoreButton.Click += new System.EventHandler(this.RestoreButton_Click);
            // 
            // RestoreSensCheckBox
            // 
            this.RestoreSensCheckBox.AutoSize = true;
            this.RestoreSensCheckBox.Location = new System.Drawing.Point(16, 84);
            this.RestoreSensCheckBox.Name = "RestoreSensCheckBox";
            this.RestoreSensCheckBox.Size = new System.Drawing.Size(166, 17);
            this.RestoreSensCheckBox.TabIndex = 2;
            this.RestoreSensCheckBox.Text = "Spectral sensitivity and power";
            this.RestoreSensCheckBox.UseVisualStyleBackColor = true;
            // 
            // RestoreDarkCheckBox
            // 
            this.RestoreDarkCheckBox.AutoSize = true;
            this.RestoreDarkCheckBox.Location = new System.Drawing.Point(16, 63);
            this.RestoreDarkCheckBox.Name = "RestoreDarkCheckBox";
            this.RestoreDarkCheckBox.Size = new System.Drawing.Size(87, 17);
            this.RestoreDarkCheckBox.TabIndex = 1;
            this.RestoreDarkCheckBox.Text = "Dark spectra";
            this.RestoreDarkCheckBox.UseVisualStyleBackColor = true;
            // 
            // RestoreWavelengthsCheckBox
            // 
            this.RestoreWavelengthsCheckBox.AutoSize = true;
            this.RestoreWavelengthsCheckBox.Location = new System.Drawing.Point(16, 21);
            this.RestoreWavelengthsCheckBox.Name = "RestoreWavelengthsCheckBox";
            this.RestoreWavelengthsCheckBox.Size = new System.Drawing.Size(89, 17);
            this.RestoreWavelengthsCheckBox.TabIndex = 0;
            this.RestoreWavelengthsCheckBox.Text = "Wavelengths";
            this.RestoreWavelengthsCheckBox.UseVisualStyleBackColor = true;
            // 
            // TriggerOptionGroupBox
            // 
            this.TriggerOptionGroupBox.Controls.Add(this.HardwareTriggerRadioButton);
            this.TriggerOptionGroupBox.Controls.Add(this.TriggerEndRadioButton);
            this.TriggerOptionGroupBox.Controls.Add(this.TriggerStartRadioButton);
            this.TriggerOptionGroupBox.Location = new System.Drawing.Point(13, 181);
            this.TriggerOptionGroupBox.Name = "TriggerOptionGroupBox";
            this.TriggerOptionGroupBox.Size = new System.Drawing.Size(252, 86);
            this.TriggerOptionGroupBox.TabIndex = 18;
            this.TriggerOptionGroupBox.TabStop = false;
            this.TriggerOptionGroupBox.Text = "Trigger Option";
            this.TriggerOptionGroupBox.Visible = false;
            // 
            // HardwareTriggerRadioButton
            // 
            this.HardwareTriggerRadioButton.AutoSize = true;
            this.HardwareTriggerRadioButton.Location = new System.Drawing.Point(12, 60);
            this.HardwareTriggerRadioButton.Name = "HardwareTriggerRadioButton";
            this.HardwareTriggerRadioButton.Size = new System.Drawing.Size(162, 17);
            this.HardwareTriggerRadioButton.TabIndex = 5;
            this.HardwareTriggerRadioButton.Text = "Hardware triggered (low jitter)";
            this.HardwareTriggerRadioButton.UseVisualStyleBackColor = true;
            this.HardwareTriggerRadioButton.CheckedChanged += new System.EventHandler(this.TriggerRadioButton_CheckedChanged);
            // 
            // TriggerEndRadioButton
            // 
            this.TriggerEndRadioButton.AutoSize = true;
            this.TriggerEndRadioButton.Checked = true;
            this.TriggerEndRadioButton.Location = new System.Drawing.Point(12, 39);
            this.TriggerEndRadioButton.Name = "TriggerEndRadioButton";
            this.TriggerEndRadioButton.Size = new System.Drawing.Size(220, 17);
            this.TriggerEndRadioButton.TabIndex = 1;
            this.TriggerEndRadioButton.TabStop = true;
            this.TriggerEndRadioButton.Text = "Free-running - Trigger on end of exposure";
            this.TriggerEndRadioButton.UseVisualStyleBackColor = true;
            this.TriggerEndRadioButton.CheckedChanged += new System.EventHandler(this.TriggerRadioButton_CheckedChanged);
            // 
            // TriggerStartRadioButton
            // 
            this.TriggerStartRadioButton.AutoSize = true;
            this.TriggerStartRadioButton.Location = new System.Drawing.Point(12, 18);
            this.TriggerStartRadioButton.Name = "TriggerStartRadioButton";
            this.TriggerStartRadioButton.Size = new System.Drawing.Size(222, 17);
            this.TriggerStartRadioButton.TabIndex = 0;
            this.TriggerStartRadioButton.Text = "Free-running - Trigger on start of exposure";
            this.TriggerStartRadioButton.UseVisualStyleBackColor = true;
            this.TriggerStartRadioButton.CheckedChanged += new System.EventHandler(this.TriggerRadioButton_CheckedChanged);
            // 
            // IOPortGroupBox
            // 
            this.IOPortGroupBox.Controls.Add(this.Pin4InputLabel);
            this.IOPortGroupBox.Controls.Add(this.Pin4ModeComboBox);
            this.IOPortGroupBox.Controls.Add(this.Pin4Label);
            this.IOPortGroupBox.Controls.Add(this.label12);
            this.IOPortGroupBox.Controls.Add(this.Pin3InputLabel);
            this.IOPortGroupBox.Controls.Add(this.Pin2InputLabel);
            this.IOPortGroupBox.Controls.Add(this.Pin3ModeComboBox);
            this.IOPortGroupBox.Controls.Add(this.Pin3Label);
            this.IOPortGroupBox.Controls.Add(this.Pin1InputLabel);
            this.IOPortGroupBox.Controls.Add(this.Pin2ModeComboBox);
            this.IOPortGroupBox.Controls.Add(this.Pin2Label);
            this.IOPortGroupBox.Controls.Add(this.Pin0InputLabel);
            this.IOPortGroupBox.Controls.Add(this.Pin1ModeComboBox);
            this.IOPortGroupBox.Controls.Add(this.Pin1Label);
            this.IOPortGroupBox.Controls.Add(this.Pin0ModeComboBox);
            this.IOPortGroupBox.Controls.Add(this.Pin0Label);
            this.IOPortGroupBox.Controls.Add(this.label6);
            this.IOPortGroupBox.Location = new System.Drawing.Point(13, 12);
            this.IOPortGroupBox.Name = "IOPortGroupBox";
            this.IOPortGroupBox.Size = new System.Drawing.Size(310, 158);
            this.IOPortGroupBox.TabIndex = 17;
            this.IOPortGroupBox.TabStop = false;
            this.IOPortGroupBox.Text = "I/O Port";
            this.IOPortGroupBox.Visible = false;
            // 
            // Pin4InputLabel
            // 
            this.Pin4InputLabel.AutoSize = true;
            this.Pin4InputLabel.Location = new System.Drawing.Point(264, 132);
            this.Pin4InputLabel.Name = "Pin4InputLabel";
            this.Pin4InputLabel.Size = new System.Drawing.Size(27, 13);
            this.Pin4InputLabel.TabIndex = 18;
            this.Pin4InputLabel.Text = "high";
            // 
            // Pin4ModeComboBox
            // 
            this.Pin4ModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Pin4ModeComboBox.FormattingEnabled = true;
            this.Pin4ModeComboBox.Items.AddRange(new object[] {
            "Output - Always Low",
            "Output - Always High",
            "Output - Low During Exposure",
            "Output - High During Exposure",
            "Input",
            "Output - Pulsed",
            "Output - Pulsed During Exposure"});
            this.Pin4ModeComboBox.Location = new System.Drawing.Point(49, 129);
            this.Pin4ModeComboBox.Name = "Pin4ModeComboBox";
            this.Pin4ModeComboBox.Size = new System.Drawing.Size(194, 21);
            this.Pin4ModeComboBox.TabIndex = 16;
            this.Pin4ModeComboBox.SelectedIndexChanged += new System.EventHandler(this.PinModeComboBox_SelectedIndexChanged);
            // 
            // Pin4Label
            // 
            this.Pin4Label.AutoSize = true;
            this.Pin4Label.Location = new System.Drawing.Point(9, 132);
            this.Pin4Label.Name = "Pin4Label";
            this.Pin4Label.Size = new System.Drawing.Size(34, 13);
            this.Pin4Label.TabIndex = 17;
            this.Pin4Label.Text = "Pin 4:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.Location = new System.Drawing.Point(260, 10);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(35, 13);
            this.label12.TabIndex = 15;
            this.label12.Text = "State:";
            // 
            // Pin3InputLabel
            // 
            this.Pin3InputLabel.AutoSize = true;
            this.Pin3InputLabel.Location = new System.Drawing.Point(264, 107);
            this.Pin3InputLabel.Name = "Pin3InputLabel";
            this.Pin3InputLabel.Size = new System.Drawing.Size(27, 13);
            this.Pin3InputLabel.TabIndex = 14;
            this.Pin3InputLabel.Text = "high";
            // 
            // Pin2InputLabel
            // 
            this.Pin2InputLabel.AutoSize = true;
            this.Pin2InputLabel.Location = new System.Drawing.Point(264, 82);
            this.Pin2InputLabel.Name = "Pin2InputLabel";
            this.Pin2InputLabel.Size = new System.Drawing.Size(27, 13);
            this.Pin2InputLabel.TabIndex = 14;
            this.Pin2InputLabel.Text = "high";
            // 
            // Pin3ModeComboBox
            // 
            this.Pin3ModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Pin3ModeComboBox.FormattingEnabled = true;
            this.Pin3ModeComboBox.Items.AddRange(new object[] {
            "Output - Always Low",
            "Output - Always High",
            "Output - Low During Exposure",
            "Output - High During Exposure",
            "Input",
            "Output - Pulsed",
            "Output - Pulsed During Exposure"});
            this.Pin3ModeComboBox.Location = new System.Drawing.Point(49, 104);
            this.Pin3ModeComboBox.Name = "Pin3ModeComboBox";
            this.Pin3ModeComboBox.Size = new System.Drawing.Size(194, 21);
            this.Pin3ModeComboBox.TabIndex = 3;
            this.Pin3ModeComboBox.SelectedIndexChanged += new System.EventHandler(this.PinModeComboBox_SelectedIndexChanged);
            // 
            // Pin3Label
            // 
            this.Pin3Label.AutoSize = true;
            this.Pin3Label.Location = new System.Drawing.Point(9, 107);
            this.Pin3Label.Name = "Pin3Label";
            this.Pin3Label.Size = new System.Drawing.Size(34, 13);
            this.Pin3Label.TabIndex = 13;
            this.Pin3Label.Text = "Pin 3:";
            // 
            // Pin1InputLabel
            // 
            this.Pin1InputLabel.AutoSize = true;
            this.Pin1InputLabel.Location = new System.Drawing.Point(264, 57);
            this.Pin1InputLabel.Name = "Pin1InputLabel";
            this.Pin1InputLabel.Size = new System.Drawing.Size(27, 13);
            this.Pin1InputLabel.TabIndex = 14;
            this.Pin1InputLabel.Text = "high";
            // 
            // Pin2ModeComboBox
            // 
            this.Pin2ModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Pin2ModeComboBox.FormattingEnabled = true;
            this.Pin2ModeComboBox.Items.AddRange(new object[] {
            "Output - Always Low",
            "Output - Always High",
            "Output - Low During Exposure",
            "Output - High During Exposure",
            "Input",
            "Output - Pulsed",
            "Output - Pulsed During Exposure"});
            this.Pin2ModeComboBox.Location = new System.Drawing.Point(49, 79);
            this.Pin2ModeComboBox.Name = "Pin2ModeComboBox";
            this.Pin2ModeComboBox.Size = new System.Drawing.Size(194, 21);
            this.Pin2ModeComboBox.TabIndex = 3;
            this.Pin2ModeComboBox.SelectedIndexChanged += new System.EventHandler(this.PinModeComboBox_SelectedIndexChanged);
            // 
            // Pin2Label
            // 
            this.Pin2Label.AutoSize = true;
            this.Pin2Label.Location = new System.Drawing.Point(9, 82);
            this.Pin2Label.Name = "Pin2Label";
            this.Pin2Label.Size = new System.Drawing.Size(34, 13);
            this.Pin2Label.TabIndex = 13;
            this.Pin2Label.Text = "Pin 2:";
            // 
            // Pin0InputLabel
            // 
            this.Pin0InputLabel.AutoSize = true;
            this.Pin0InputLabel.Location = new System.Drawing.Point(264, 32);
            this.Pin0InputLabel.Name = "Pin0InputLabel";
            this.Pin0InputLabel.Size = new System.Drawing.Size(27, 13);
            this.Pin0InputLabel.TabIndex = 13;
            this.Pin0InputLabel.Text = "high";
            // 
            // Pin1ModeComboBox
            // 
            this.Pin1ModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Pin1ModeComboBox.FormattingEnabled = true;
            this.Pin1ModeComboBox.Items.AddRange(new object[] {
            "Output - Always Low",
            "Output - Always High",
            "Output - Low During Exposure",
            "Output - High During Exposure",
            "Input",
            "Output - Pulsed",
            "Output - Pulsed During Exposure"});
            this.Pin1ModeComboBox.Location = new System.Drawing.Point(49, 54);
            this.Pin1ModeComboBox.Name = "Pin1ModeComboBox";
            this.Pin1ModeComboBox.Size = new System.Drawing.Size(194, 21);
            this.Pin1ModeComboBox.TabIndex = 3;
            this.Pin1ModeComboBox.SelectedIndexChanged += new System.EventHandler(this.PinModeComboBox_SelectedIndexChanged);
            // 
            // Pin1Label
            // 
            this.Pin1Label.AutoSize = true;
            this.Pin1Label.Location = new System.Drawing.Point(9, 57);
            this.Pin1Label.Name = "Pin1Label";
            this.Pin1Label.Size = new System.Drawing.Size(34, 13);
            this.Pin1Label.TabIndex = 13;
            this.Pin1Label.Text = "Pin 1:";
            // 
            // Pin0ModeComboBox
            // 
            this.Pin0ModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Pin0ModeComboBox.FormattingEnabled = true;
            this.Pin0ModeComboBox.Items.AddRange(new object[] {
            "Output - Always Low",
            "Output - Always High",
            "Output - Low During Exposure",
            "Output - High During Exposure",
            "Input",
            "Output - Pulsed",
            "Output - Pulsed During Exposure"});
            this.Pin0ModeComboBox.Location = new System.Drawing.Point(49, 29);
            this.Pin0ModeComboBox.Name = "Pin0ModeComboBox";
            this.Pin0ModeComboBox.Size = new System.Drawing.Size(194, 21);
            this.Pin0ModeComboBox.TabIndex = 3;
            this.Pin0ModeComboBox.SelectedIndexChanged += new System.EventHandler(this.PinModeComboBox_SelectedIndexChanged);
            // 
            // Pin0Label
            // 
            this.Pin0Label.AutoSize = true;
            this.Pin0Label.Location = new System.Drawing.Point(9, 32);
            this.Pin0Label.Name = "Pin0Label";
            this.Pin0Label.Size = new System.Drawing.Size(34, 13);
            this.Pin0Label.TabIndex = 12;
            this.Pin0Label.Text = "Pin 0:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(16, 29);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(0, 13);
            this.label6.TabIndex = 0;
            // 
            // NothingLabel
            // 
            this.NothingLabel.AutoSize = true;
            this.NothingLabel.Location = new System.Drawing.Point(185, 135);
            this.NothingLabel.Name = "NothingLabel";
            this.NothingLabel.Size = new System.Drawing.Size(198, 13);
            this.NothingLabel.TabIndex = 16;
            this.NothingLabel.Text = "This device has no configurable options.";
            // 
            // MirrorSpectrumCheckBox
            // 
            this.MirrorSpectrumCheckBox.AutoSize = true;
            this.MirrorSpectrumCheckBox.Location = new System.Drawing.Point(395, 239);
            this.MirrorSpectrumCheckBox.Name = "MirrorSpectrumCheckBox";
            this.MirrorSpectrumCheckBox.Size = new System.Drawing.Size(98, 17);
            this.MirrorSpectrumCheckBox.TabIndex = 15;
            this.MirrorSpectrumCheckBox.Text = "Mirror spectrum";
            this.MirrorSpectrumCheckBox.UseVisualStyleBackColor = true;
            this.MirrorSpectrumCheckBox.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // SensitivitySmoothingCheckBox
            // 
            this.SensitivitySmoothingCheckBox.AutoSize = true;
            this.SensitivitySmoothingCheckBox.Location = new System.Drawing.Point(395, 218);
            this.SensitivitySmoothingCheckBox.Name = "SensitivitySmoothingCheckBox";
            this.SensitivitySmoothingCheckBox.Size = new System.Drawing.Size(144, 17);
            this.SensitivitySmoothingCheckBox.TabIndex = 23;
            this.SensitivitySmoothingCheckBox.Text = "Use sensitivity smoothing";
            this.SensitivitySmoothingCheckBox.UseVisualStyleBackColor = true;
            this.SensitivitySmoothingCheckBox.Visible = false;
            // 
            // DeviceConfigurationForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(566, 324);
            this.Controls.Add(this.SensitivitySmoothingCheckBox);
            this.Controls.Add(this.ExternalTriggerGroupBox);
            this.Controls.Add(this.FirmwareUpdateButton);
            this.Controls.Add(this.RemoveSpikesCheckBox);
            this.Controls.Add(this.RestoreFactoryGroupBox);
            this.Controls.Add(this.TriggerOptionGroupBox);
            this.Controls.Add(this.IOPortGroupBox);
            this.Controls.Add(this.NothingLabel);
            this.Controls.Add(this.MirrorSpectrumCheckBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceConfigurationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Device Configuration";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DeviceConfigurationForm_FormClosed);
            this.Load += new System.EventHandler(this.DeviceConfigurationForm_Load);
            this.ExternalTriggerGroupBox.ResumeLayout(false);
            this.ExternalTriggerGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TriggerPinNumericUpDown)).EndInit();
            this.RestoreFactoryGroupBox.ResumeLayout(false);
            this.RestoreFactoryGroupBox.PerformLayout();
            this.TriggerOptionGroupBox.ResumeLayout(false);
            this.TriggerOptionGroupBox.PerformLayout();
            this.IOPortGroupBox.ResumeLayout(false);
            this.IOPortGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
