using System;
using System.Windows.Forms;

using DeviceSupport;
using RgbDriverKit;
using ScienceKit;
using SpectrumKit;

namespace Waves
{
    /// <summary>
    /// Controls a laser and measures its spectrum at a series of output powers through the
    /// TakeSpectrum event. The settings of an RgbLaser can be saved to an INI file.
    /// </summary>
    public class LaserControlForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button OpenButton;
        private Label LaserLabel;
        private CheckBox OnCheckBox;
        private Label label1;
        private FloatTextBox PowerTextBox;
        private Button SaveSettingsButton;
        private GroupBox groupBox1;
        private Label label2;
        private FloatTextBox FromTextBox;
        private Label label3;
        private FloatTextBox ToTextBox;
        private Label label4;
        private NumericUpDown StepsNumericUpDown;
        private Label label5;
        private FloatTextBox AutoExpTextBox;
        private Button GoButton;
        private Button StopButton;
        private Label StatusLabel;

        private AdjustableLightSource laser;
        private bool inProgress;
        private bool stopButtonClicked;

        /// <summary>
        /// Raised at each power of a series to take and keep a spectrum.
        /// </summary>
        public event TakeSpectrumEventHandler TakeSpectrum;

        public LaserControlForm()
        {
            InitializeComponent();
            UpdateControls();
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
            this.OpenButton = new System.Windows.Forms.Button();
            this.LaserLabel = new System.Windows.Forms.Label();
            this.OnCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.PowerTextBox = new ScienceKit.FloatTextBox();
            this.SaveSettingsButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.FromTextBox = new ScienceKit.FloatTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ToTextBox = new ScienceKit.FloatTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.StepsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.AutoExpTextBox = new ScienceKit.FloatTextBox();
            this.GoButton = new System.Windows.Forms.Button();
            this.StopButton = new System.Windows.Forms.Button();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StepsNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // OpenButton
            // 
            this.OpenButton.Location = new System.Drawing.Point(12, 10);
            this.OpenButton.Name = "OpenButton";
            this.OpenButton.Size = new System.Drawing.Size(75, 23);
            this.OpenButton.TabIndex = 0;
            this.OpenButton.Text = "Open";
            this.OpenButton.UseVisualStyleBackColor = true;
            this.OpenButton.Click += new System.EventHandler(this.OpenButton_Click);
            // 
            // LaserLabel
            // 
            this.LaserLabel.AutoSize = true;
            this.LaserLabel.Location = new System.Drawing.Point(93, 15);
            this.LaserLabel.Name = "LaserLabel";
            this.LaserLabel.Text = "...";
            // 
            // OnCheckBox
            // 
            this.OnCheckBox.AutoSize = true;
            this.OnCheckBox.Location = new System.Drawing.Point(15, 44);
            this.OnCheckBox.Name = "OnCheckBox";
            this.OnCheckBox.TabIndex = 1;
            this.OnCheckBox.Text = "Laser on";
            this.OnCheckBox.UseVisualStyleBackColor = true;
            this.OnCheckBox.Click += new System.EventHandler(this.OnCheckBox_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(100, 45);
            this.label1.Name = "label1";
            this.label1.Text = "Power [mW]:";
            // 
            // PowerTextBox
            // 
            this.PowerTextBox.Location = new System.Drawing.Point(175, 42);
            this.PowerTextBox.Name = "PowerTextBox";
            this.PowerTextBox.Size = new System.Drawing.Size(55, 20);
            this.PowerTextBox.TabIndex = 2;
            this.PowerTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.PowerTextBox.ValueChangedByUser += new System.EventHandler(this.PowerTextBox_ValueChangedByUser);
            // 
            // SaveSettingsButton
            // 
            this.SaveSettingsButton.Location = new System.Drawing.Point(236, 40);
            this.SaveSettingsButton.Name = "SaveSettingsButton";
            this.SaveSettingsButton.Size = new System.Drawing.Size(90, 23);
            this.SaveSettingsButton.TabIndex = 3;
            this.SaveSettingsButton.Text = "Save settings";
            this.SaveSettingsButton.UseVisualStyleBackColor = true;
            this.SaveSettingsButton.Click += new System.EventHandler(this.SaveSettingsButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.FromTextBox);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.ToTextBox);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.StepsNumericUpDown);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.AutoExpTextBox);
            this.groupBox1.Location = new System.Drawing.Point(12, 72);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(314, 75);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Power Series";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 22);
            this.label2.Name = "label2";
            this.label2.Text = "From [mW]:";
            // 
            // FromTextBox
            // 
            this.FromTextBox.Location = new System.Drawing.Point(75, 19);
            this.FromTextBox.Name = "FromTextBox";
            this.FromTextBox.Size = new System.Drawing.Size(50, 20);
            this.FromTextBox.TabIndex = 1;
            this.FromTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(140, 22);
            this.label3.Name = "label3";
            this.label3.Text = "To [mW]:";
            // 
            // ToTextBox
            // 
            this.ToTextBox.Location = new System.Drawing.Point(200, 19);
            this.ToTextBox.Name = "ToTextBox";
            this.ToTextBox.Size = new System.Drawing.Size(50, 20);
            this.ToTextBox.TabIndex = 2;
            this.ToTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 48);
            this.label4.Name = "label4";
            this.label4.Text = "Steps:";
            // 
            // StepsNumericUpDown
            // 
            this.StepsNumericUpDown.Location = new System.Drawing.Point(75, 46);
            this.StepsNumericUpDown.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            this.StepsNumericUpDown.Name = "StepsNumericUpDown";
            this.StepsNumericUpDown.Size = new System.Drawing.Size(50, 20);
            this.StepsNumericUpDown.TabIndex = 3;
            this.StepsNumericUpDown.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(140, 48);
            this.label5.Name = "label5";
            this.label5.Text = "Auto exp. [s]:";
            // 
            // AutoExpTextBox
            // 
            this.AutoExpTextBox.Location = new System.Drawing.Point(225, 45);
            this.AutoExpTextBox.Maximum = 60F;
            this.AutoExpTextBox.Name = "AutoExpTextBox";
            this.AutoExpTextBox.Size = new System.Drawing.Size(50, 20);
            this.AutoExpTextBox.TabIndex = 4;
            this.AutoExpTextBox.Text = "1";
            this.AutoExpTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.AutoExpTextBox.Value = 1F;
            // 
            // GoButton
            // 
            this.GoButton.Location = new System.Drawing.Point(12, 155);
            this.GoButton.Name = "GoButton";
            this.GoButton.Size = new System.Drawing.Size(75, 23);
            this.GoButton.TabIndex = 5;
            this.GoButton.Text = "Go";
            this.GoButton.UseVisualStyleBackColor = true;
            this.GoButton.Click += new System.EventHandler(this.GoButton_Click);
            // 
            // StopButton
            // 
            this.StopButton.Location = new System.Drawing.Point(93, 155);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(75, 23);
            this.StopButton.TabIndex = 6;
            this.StopButton.Text = "Stop";
            this.StopButton.UseVisualStyleBackColor = true;
            this.StopButton.Visible = false;
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(12, 186);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Text = "Status: idle";
            // 
            // LaserControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(338, 208);
            this.Controls.Add(this.OpenButton);
            this.Controls.Add(this.LaserLabel);
            this.Controls.Add(this.OnCheckBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PowerTextBox);
            this.Controls.Add(this.SaveSettingsButton);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.GoButton);
            this.Controls.Add(this.StopButton);
            this.Controls.Add(this.StatusLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "LaserControlForm";
            this.ShowInTaskbar = false;
            this.Text = "Laser Control";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LaserControlForm_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StepsNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Closes the laser; it is switched off first.
        /// </summary>
        public void CloseDriver()
        {
            stopButtonClicked = true;
            if (laser != null)
            {
                try
                {
                    laser.Enabled = false;
                }
                catch
                {
                    // The laser is closed even if it can't be switched off any more.
                }
                laser.Close();
                laser = null;
            }
            UpdateControls();
        }

        /// <summary>
        /// A close by the user only hides the window, so it can be shown again with the same laser.
        /// </summary>
        private void LaserControlForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (inProgress)
            {
                stopButtonClicked = true;
            }
            Hide();
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
        }

        private void UpdateControls()
        {
            bool open = laser != null && laser.IsOpen;
            LaserLabel.Text = open ? laser.DetailedDeviceName + ", " + laser.Wavelength + " nm" : "No laser open.";
            OpenButton.Enabled = !inProgress;
            OnCheckBox.Enabled = open && !inProgress;
            PowerTextBox.Enabled = open && !inProgress;
            SaveSettingsButton.Enabled = open && !inProgress && laser is RgbLaser;
            groupBox1.Enabled = open && !inProgress;
            GoButton.Enabled = open && !inProgress;
            StopButton.Visible = inProgress;
            if (open)
            {
                OnCheckBox.Checked = laser.Enabled;
                PowerTextBox.Value = laser.OutputPower;
            }
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            CloseDriver();
            using (DeviceSelectForm selectForm = new DeviceSelectForm(new Type[] { typeof(RgbLaser), typeof(SimulatedLaser) }))
            {
                selectForm.WindowTitle = "Select laser";
                selectForm.AutoScan = true;
                selectForm.UpdateList();
                if (selectForm.ShowDialog() != DialogResult.OK || selectForm.SelectedDevice == null)
                {
                    return;
                }
                try
                {
                    laser = (AdjustableLightSource)selectForm.SelectedDevice;
                    laser.Open();
                    laser.ModulationMode = ModulationModes.ConstantPowerMode;
                    // The power limits follow the device; a series runs from a tenth to full power.
                    PowerTextBox.Maximum = laser.MaxOutputPower;
                    FromTextBox.Maximum = laser.MaxOutputPower;
                    ToTextBox.Maximum = laser.MaxOutputPower;
                    FromTextBox.Value = laser.MaxOutputPower / 10;
                    ToTextBox.Value = laser.MaxOutputPower;
                }
                catch (Exception ex)
                {
                    try
                    {
                        laser.Close();
                    }
                    catch
                    {
                    }
                    laser = null;
                    MessageBox.Show(ex.Message, "Cannot open laser", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            UpdateControls();
        }

        private void OnCheckBox_Click(object sender, EventArgs e)
        {
            try
            {
                laser.Enabled = OnCheckBox.Checked;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Laser error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            UpdateControls();
        }

        private void PowerTextBox_ValueChangedByUser(object sender, EventArgs e)
        {
            try
            {
                laser.OutputPower = PowerTextBox.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Laser error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            UpdateControls();
        }

        /// <summary>
        /// Reads the settings from the RgbLaser and writes them to an INI file, in a section named
        /// after the laser.
        /// </summary>
        private void SaveSettingsButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Settings files (*.ini)|*.ini|All files (*.*)|*.*";
                dialog.FileName = laser.ModelName + "_" + laser.SerialNo + ".ini";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    LaserSettings settings = new LaserSettings();
                    settings.Laser = (RgbLaser)laser;
                    settings.ReadFromDevice();
                    settings.SaveToIniFile(new IniFile(dialog.FileName), laser.DetailedDeviceName);
                    StatusLabel.Text = "Status: Settings saved";
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Can't save laser settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void GoButton_Click(object sender, EventArgs e)
        {
            inProgress = true;
            stopButtonClicked = false;
            UpdateControls();
            int steps = (int)StepsNumericUpDown.Value;
            try
            {
                laser.Enabled = true;
                for (int i = 0; i < steps; i++)
                {
                    float power = FromTextBox.Value + (ToTextBox.Value - FromTextBox.Value) * i / (steps - 1);
                    StatusLabel.Text = "Status: Spectrum " + (i + 1) + " of " + steps + " at " + power.ToString("0.###") + " mW";
                    StatusLabel.Update();
                    laser.OutputPower = power;
                    // The laser gets a second to settle; the Stop button is read meanwhile.
                    DateTime settled = DateTime.Now.AddSeconds(1);
                    while (DateTime.Now < settled)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }
                    if (stopButtonClicked)
                    {
                        StatusLabel.Text = "Status: Cancelled by user";
                        return;
                    }
                    if (TakeSpectrum != null)
                    {
                        TakeSpectrum(this, new TakeSpectrumEventArgs("Laser at " + laser.OutputPower.ToString("0.###") + " mW", AutoExpTextBox.Value));
                    }
                }
                StatusLabel.Text = "Status: Done";
            }
            catch (Exception ex)
            {
                StatusLabel.Text = "Status: Error";
                MessageBox.Show(ex.Message, "Power series stopped", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                inProgress = false;
                UpdateControls();
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            stopButtonClicked = true;
        }
    }
}
