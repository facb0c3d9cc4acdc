using System;
using System.Windows.Forms;

using RgbDriverKit;
using ScienceKit;

namespace Waves
{
    /// <summary>
    /// Dialog that shows the detector temperature of a temperature controlled spectrometer and
    /// sets its target temperature and temperature control.
    /// </summary>
    public class TemperatureControlForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label ActualTempLabel;
        private Label label2;
        private FloatTextBox TargetTempTextBox;
        private Button DefaultButton;
        private CheckBox ControlEnabledCheckBox;
        private Label StatusLabel;
        private Button CloseButton;
        private Timer UpdateTimer;

        private ITemperatureControlled device;

        public TemperatureControlForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.ActualTempLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.TargetTempTextBox = new ScienceKit.FloatTextBox();
            this.DefaultButton = new System.Windows.Forms.Button();
            this.ControlEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.CloseButton = new System.Windows.Forms.Button();
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Actual temperature:";
            // 
            // ActualTempLabel
            // 
            this.ActualTempLabel.AutoSize = true;
            this.ActualTempLabel.Location = new System.Drawing.Point(130, 15);
            this.ActualTempLabel.Name = "ActualTempLabel";
            this.ActualTempLabel.Text = "...";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 44);
            this.label2.Name = "label2";
            this.label2.Text = "Target temperature [°C]:";
            // 
            // TargetTempTextBox
            // 
            this.TargetTempTextBox.Location = new System.Drawing.Point(133, 41);
            this.TargetTempTextBox.Name = "TargetTempTextBox";
            this.TargetTempTextBox.Size = new System.Drawing.Size(50, 20);
            this.TargetTempTextBox.TabIndex = 1;
            this.TargetTempTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TargetTempTextBox.ValueChangedByUser += new System.EventHandler(this.TargetTempTextBox_ValueChangedByUser);
            // 
            // DefaultButton
            // 
            this.DefaultButton.Location = new System.Drawing.Point(189, 39);
            this.DefaultButton.Name = "DefaultButton";
            this.DefaultButton.Size = new System.Drawing.Size(60, 23);
            this.DefaultButton.TabIndex = 2;
            this.DefaultButton.Text = "Default";
            this.DefaultButton.UseVisualStyleBackColor = true;
            this.DefaultButton.Click += new System.EventHandler(this.DefaultButton_Click);
            // 
            // ControlEnabledCheckBox
            // 
            this.ControlEnabledCheckBox.AutoSize = true;
            this.ControlEnabledCheckBox.Location = new System.Drawing.Point(15, 71);
            this.ControlEnabledCheckBox.Name = "ControlEnabledCheckBox";
            this.ControlEnabledCheckBox.TabIndex = 3;
            this.ControlEnabledCheckBox.Text = "Temperature control enabled";
            this.ControlEnabledCheckBox.UseVisualStyleBackColor = true;
            this.ControlEnabledCheckBox.Click += new System.EventHandler(this.ControlEnabledCheckBox_Click);
            // 
            // StatusLabel
            // 
            this.StatusLabel.Location = new System.Drawing.Point(12, 97);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(240, 30);
            this.StatusLabel.Text = "";
            // 
            // CloseButton
            // 
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Location = new System.Drawing.Point(177, 130);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 4;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // UpdateTimer
            // 
            this.UpdateTimer.Interval = 1000;
            this.UpdateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
            // 
            // TemperatureControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.ClientSize = new System.Drawing.Size(264, 165);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ActualTempLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.TargetTempTextBox);
            this.Controls.Add(this.DefaultButton);
            this.Controls.Add(this.ControlEnabledCheckBox);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TemperatureControlForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Temperature Control";
            this.Load += new System.EventHandler(this.TemperatureControlForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TemperatureControlForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// The spectrometer to control; a device without temperature control leaves every control
        /// disabled.
        /// </summary>
        public Spectrometer Spectrometer
        {
            get { return device as Spectrometer; }
            // A device without ITemperatureControlled is stored as null, and the getter then
            // returns null.
            set { device = value as ITemperatureControlled; }
        }

        private void TemperatureControlForm_Load(object sender, EventArgs e)
        {
            bool canSet = false;
            try
            {
                // With no device canSet stays false, so all three controls end up disabled.
                canSet = device != null && device.CanSetTargetTemperature;
                if (canSet)
                {
                    // The limits are read first, so that the value is clamped to the device range.
                    TargetTempTextBox.Minimum = device.MinTemperature;
                    TargetTempTextBox.Maximum = device.MaxTemperature;
                    TargetTempTextBox.Value = device.TargetTemperature;
                    ControlEnabledCheckBox.Checked = device.TemperatureControlEnabled;
                }
                else
                {
                    StatusLabel.Text = "The target temperature of this device can't be set.";
                }
            }
            catch (Exception ex)
            {
                // A failure midway disables the controls even if some limits or values were
                // already applied.
                canSet = false;
                StatusLabel.Text = "ERROR: " + ex.Message;
            }
            TargetTempTextBox.Enabled = canSet;
            DefaultButton.Enabled = canSet;
            ControlEnabledCheckBox.Enabled = canSet;

            // This shows a reading at once rather than "..." for the first 1000 ms interval; with
            // no device it shows "not available".
            UpdateTimer_Tick(this, EventArgs.Empty);
            // Polling runs even when the target can't be set, since only the actual temperature is
            // read.
            UpdateTimer.Enabled = device != null;
        }

        private void TemperatureControlForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // No more ticks query the device once the dialog is closed.
            UpdateTimer.Enabled = false;
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            if (device == null)
            {
                ActualTempLabel.Text = "not available";
                return;
            }
            try
            {
                string text = device.ActualTemperature.ToString("0.0") + " °C";
                // The target state is shown only while the control box is checked.
                if (ControlEnabledCheckBox.Checked)
                {
                    text += device.TargetTemperatureReached ? " (target reached)" : " (approaching target)";
                }
                ActualTempLabel.Text = text;
            }
            catch (Exception ex)
            {
                // A failing device is polled no more; the message stays visible.
                UpdateTimer.Enabled = false;
                ActualTempLabel.Text = "?";
                StatusLabel.Text = "ERROR: " + ex.Message;
            }
        }

        private void TargetTempTextBox_ValueChangedByUser(object sender, EventArgs e)
        {
            SetTargetTemperature(TargetTempTextBox.Value);
        }

        private void DefaultButton_Click(object sender, EventArgs e)
        {
            // device is not null here, because the button is enabled only when canSet held at
            // load.
            SetTargetTemperature(device.DefaultTemperature);
        }

        private void SetTargetTemperature(float temperature)
        {
            try
            {
                device.TargetTemperature = temperature;
                StatusLabel.Text = "";
            }
            catch (Exception ex)
            {
                StatusLabel.Text = "ERROR: " + ex.Message;
            }
            // Shows the value the device holds now, which is the old one after an error.
            TargetTempTextBox.Value = device.TargetTemperature;
        }

        /// <summary>
        /// This handles Click, not CheckedChanged, so setting Checked in code at load or below
        /// doesn't write to the device.
        /// </summary>
        private void ControlEnabledCheckBox_Click(object sender, EventArgs e)
        {
            try
            {
                device.TemperatureControlEnabled = ControlEnabledCheckBox.Checked;
                StatusLabel.Text = "";
            }
            catch (Exception ex)
            {
                StatusLabel.Text = "ERROR: " + ex.Message;
            }
            // This re-reads so the box shows the device's state, which is the old one after a
            // failed write.
            ControlEnabledCheckBox.Checked = device.TemperatureControlEnabled;
        }
    }
}
