using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RgbDriverKit;
using ScienceKit;
using SpectrumKit;

namespace Waves
{
    /// <summary>
    /// Runs a temperature series in a climate chamber: the chamber steps through the temperatures,
    /// and once each is reached and held for the settling time, a spectrum is taken through the
    /// TakeSpectrum event. The series runs on a timer, so the window stays usable.
    /// </summary>
    public class ClimateChangeForm : Form
    {
        /// <summary>
        /// The chamber counts as at its target within this many degrees.
        /// </summary>
        private const float TemperatureTolerance = 0.5f;

        private System.ComponentModel.IContainer components;
        private Button OpenButton;
        private Label ChamberLabel;
        private Label ActualTempLabel;
        private GroupBox groupBox1;
        private Label label1;
        private FloatTextBox FromTextBox;
        private Label label2;
        private FloatTextBox ToTextBox;
        private Label label3;
        private FloatTextBox StepTextBox;
        private Label label4;
        private FloatTextBox SettleTimeTextBox;
        private Label label5;
        private FloatTextBox AutoExpTextBox;
        private Button StartButton;
        private Button StopButton;
        private Label StatusLabel;
        private Timer SeriesTimer;

        private Spectrometer spectr;
        private VoetschTestChamberDriver chamber;
        private List<float> temperatures = new List<float>();
        private int step;
        private DateTime targetReachedTime;
        private bool targetReached;
        private bool inProgress;

        /// <summary>
        /// Raised at each temperature of the series to take and keep a spectrum.
        /// </summary>
        public event TakeSpectrumEventHandler TakeSpectrum;

        public ClimateChangeForm()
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
            this.components = new System.ComponentModel.Container();
            this.OpenButton = new System.Windows.Forms.Button();
            this.ChamberLabel = new System.Windows.Forms.Label();
            this.ActualTempLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.FromTextBox = new ScienceKit.FloatTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ToTextBox = new ScienceKit.FloatTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.StepTextBox = new ScienceKit.FloatTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.SettleTimeTextBox = new ScienceKit.FloatTextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.AutoExpTextBox = new ScienceKit.FloatTextBox();
            this.StartButton = new System.Windows.Forms.Button();
            this.StopButton = new System.Windows.Forms.Button();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.SeriesTimer = new System.Windows.Forms.Timer(this.components);
            this.groupBox1.SuspendLayout();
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
            // ChamberLabel
            // 
            this.ChamberLabel.AutoSize = true;
            this.ChamberLabel.Location = new System.Drawing.Point(93, 9);
            this.ChamberLabel.Name = "ChamberLabel";
            this.ChamberLabel.Text = "...";
            // 
            // ActualTempLabel
            // 
            this.ActualTempLabel.AutoSize = true;
            this.ActualTempLabel.Location = new System.Drawing.Point(93, 25);
            this.ActualTempLabel.Name = "ActualTempLabel";
            this.ActualTempLabel.Text = "";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.FromTextBox);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.ToTextBox);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.StepTextBox);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.SettleTimeTextBox);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.AutoExpTextBox);
            this.groupBox1.Location = new System.Drawing.Point(12, 45);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(290, 100);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Temperature Series";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Text = "From [°C]:";
            // 
            // FromTextBox
            // 
            this.FromTextBox.Location = new System.Drawing.Point(70, 19);
            this.FromTextBox.Maximum = 180F;
            this.FromTextBox.Minimum = -40F;
            this.FromTextBox.Name = "FromTextBox";
            this.FromTextBox.Size = new System.Drawing.Size(45, 20);
            this.FromTextBox.TabIndex = 1;
            this.FromTextBox.Text = "20";
            this.FromTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.FromTextBox.Value = 20F;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(140, 22);
            this.label2.Name = "label2";
            this.label2.Text = "To [°C]:";
            // 
            // ToTextBox
            // 
            this.ToTextBox.Location = new System.Drawing.Point(225, 19);
            this.ToTextBox.Maximum = 180F;
            this.ToTextBox.Minimum = -40F;
            this.ToTextBox.Name = "ToTextBox";
            this.ToTextBox.Size = new System.Drawing.Size(45, 20);
            this.ToTextBox.TabIndex = 2;
            this.ToTextBox.Text = "60";
            this.ToTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ToTextBox.Value = 60F;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 48);
            this.label3.Name = "label3";
            this.label3.Text = "Step [°C]:";
            // 
            // StepTextBox
            // 
            this.StepTextBox.Location = new System.Drawing.Point(70, 45);
            this.StepTextBox.Maximum = 220F;
            this.StepTextBox.Minimum = 0.1F;
            this.StepTextBox.Name = "StepTextBox";
            this.StepTextBox.Size = new System.Drawing.Size(45, 20);
            this.StepTextBox.TabIndex = 3;
            this.StepTextBox.Text = "10";
            this.StepTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.StepTextBox.Value = 10F;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(140, 48);
            this.label4.Name = "label4";
            this.label4.Text = "Settling [min]:";
            // 
            // SettleTimeTextBox
            // 
            this.SettleTimeTextBox.Location = new System.Drawing.Point(225, 45);
            this.SettleTimeTextBox.Maximum = 1000F;
            this.SettleTimeTextBox.Name = "SettleTimeTextBox";
            this.SettleTimeTextBox.Size = new System.Drawing.Size(45, 20);
            this.SettleTimeTextBox.TabIndex = 4;
            this.SettleTimeTextBox.Text = "10";
            this.SettleTimeTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.SettleTimeTextBox.Value = 10F;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 74);
            this.label5.Name = "label5";
            this.label5.Text = "Auto exposure up to [s] (0 = off):";
            // 
            // AutoExpTextBox
            // 
            this.AutoExpTextBox.Location = new System.Drawing.Point(225, 71);
            this.AutoExpTextBox.Maximum = 60F;
            this.AutoExpTextBox.Name = "AutoExpTextBox";
            this.AutoExpTextBox.Size = new System.Drawing.Size(45, 20);
            this.AutoExpTextBox.TabIndex = 5;
            this.AutoExpTextBox.Text = "0";
            this.AutoExpTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // StartButton
            // 
            this.StartButton.Location = new System.Drawing.Point(12, 153);
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new System.Drawing.Size(75, 23);
            this.StartButton.TabIndex = 2;
            this.StartButton.Text = "Start";
            this.StartButton.UseVisualStyleBackColor = true;
            this.StartButton.Click += new System.EventHandler(this.StartButton_Click);
            // 
            // StopButton
            // 
            this.StopButton.Location = new System.Drawing.Point(93, 153);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(75, 23);
            this.StopButton.TabIndex = 3;
            this.StopButton.Text = "Stop";
            this.StopButton.UseVisualStyleBackColor = true;
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // StatusLabel
            // 
            this.StatusLabel.Location = new System.Drawing.Point(12, 182);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(290, 30);
            this.StatusLabel.Text = "Status: idle";
            // 
            // SeriesTimer
            // 
            this.SeriesTimer.Interval = 5000;
            this.SeriesTimer.Tick += new System.EventHandler(this.SeriesTimer_Tick);
            // 
            // ClimateChangeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 218);
            this.Controls.Add(this.OpenButton);
            this.Controls.Add(this.ChamberLabel);
            this.Controls.Add(this.ActualTempLabel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.StartButton);
            this.Controls.Add(this.StopButton);
            this.Controls.Add(this.StatusLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ClimateChangeForm";
            this.ShowInTaskbar = false;
            this.Text = "Climate Chamber";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ClimateChangeForm_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// The spectrometer that takes the spectra; a series starts only while it is open.
        /// </summary>
        public Spectrometer Spectrometer
        {
            get { return spectr; }
            set
            {
                spectr = value;
                UpdateControls();
            }
        }

        /// <summary>
        /// Stops a running series and closes the chamber.
        /// </summary>
        public void CloseDriver()
        {
            StopSeries("Status: idle");
            if (chamber != null)
            {
                chamber.Close();
                chamber = null;
            }
            UpdateControls();
        }

        /// <summary>
        /// A close by the user only hides the window; a running series goes on.
        /// </summary>
        private void ClimateChangeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Hide();
            // Only a user close is cancelled; other close reasons let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
        }

        private void UpdateControls()
        {
            bool open = chamber != null && chamber.IsOpen;
            ChamberLabel.Text = open ? chamber.DetailedDeviceName : "No climate chamber open.";
            if (!open)
            {
                ActualTempLabel.Text = "";
            }
            OpenButton.Enabled = !inProgress;
            groupBox1.Enabled = !inProgress;
            StartButton.Enabled = !inProgress && open && spectr != null && spectr.IsOpen;
            StopButton.Enabled = inProgress;
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            // Any old chamber is closed and a running series stopped before selecting, so after a
            // cancel, no chamber is open.
            CloseDriver();
            using (DeviceSelectForm selectForm = new DeviceSelectForm(new Type[] { typeof(VoetschTestChamberDriver) }))
            {
                selectForm.WindowTitle = "Select climate chamber";
                selectForm.UpdateList();
                if (selectForm.ShowDialog() != DialogResult.OK || selectForm.SelectedDevice == null)
                {
                    return;
                }
                try
                {
                    chamber = (VoetschTestChamberDriver)selectForm.SelectedDevice;
                    chamber.Open();
                    ActualTempLabel.Text = "Actual temperature: " + chamber.ActualTemp.ToString("0.0") + " °C";
                }
                catch (Exception ex)
                {
                    // On a failed open, chamber is cleared so UpdateControls reports no chamber
                    // and Start stays disabled.
                    chamber = null;
                    MessageBox.Show(ex.Message, "Cannot open climate chamber", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            UpdateControls();
        }

        private void StartButton_Click(object sender, EventArgs e)
        {
            // The list runs from From towards To in steps of Step, To included.
            temperatures.Clear();
            // When From equals To, direction is 1 and n is 0, so the series has that one
            // temperature.
            float direction = ToTextBox.Value >= FromTextBox.Value ? 1 : -1;
            // Adding 1e-3 before truncating keeps a quotient that float division leaves just under
            // a whole number from losing a step. With From 20, To 60 and Step 10, n = 4, giving
            // 20, 30, 40, 50, 60. With To 55, n = 3 and the list ends at 50, so To is reached only
            // when the range is a whole multiple of Step.
            int n = (int)(Math.Abs(ToTextBox.Value - FromTextBox.Value) / StepTextBox.Value + 1e-3);
            for (int i = 0; i <= n; i++)
            {
                temperatures.Add(FromTextBox.Value + direction * i * StepTextBox.Value);
            }
            // inProgress is set before UpdateControls so the settings and Open are locked while
            // the list is in use.
            inProgress = true;
            UpdateControls();
            step = 0;
            // If SetTarget fails, it has already stopped the series, so the timer is left off.
            if (SetTarget())
            {
                SeriesTimer.Enabled = true;
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            StopSeries("Status: Stopped by user");
        }

        private void StopSeries(string status)
        {
            SeriesTimer.Enabled = false;
            inProgress = false;
            StatusLabel.Text = status;
            UpdateControls();
        }

        /// <summary>
        /// Sends the temperature of the current step to the chamber; false if that failed and the
        /// series stopped.
        /// </summary>
        private bool SetTarget()
        {
            try
            {
                chamber.TargetTemp = temperatures[step];
                // Every new target restarts the settling wait.
                targetReached = false;
                StatusLabel.Text = "Status: Step " + (step + 1) + " of " + temperatures.Count + ", heading for "
                    + temperatures[step].ToString("0.0") + " °C";
                return true;
            }
            catch (Exception ex)
            {
                StopSeries("Status: Error");
                MessageBox.Show(ex.Message, "Climate chamber error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private void SeriesTimer_Tick(object sender, EventArgs e)
        {
            // The timer stays off during the tick, so a slow TakeSpectrum handler or a modal
            // message box cannot let another tick start on the same step.
            SeriesTimer.Enabled = false;
            float target = temperatures[step];
            try
            {
                float actual = chamber.ActualTemp;
                ActualTempLabel.Text = "Actual temperature: " + actual.ToString("0.0") + " °C";
                if (Math.Abs(actual - target) > TemperatureTolerance)
                {
                    // Leaving the tolerance band restarts the settling time.
                    targetReached = false;
                }
                else if (!targetReached)
                {
                    targetReached = true;
                    // Settling is timed from the first tick seen inside the band, so with the 5 s
                    // interval it can start up to 5 s after the chamber actually got there.
                    targetReachedTime = DateTime.Now;
                    StatusLabel.Text = "Status: Step " + (step + 1) + " of " + temperatures.Count + ", settling at "
                        + target.ToString("0.0") + " °C";
                }
                else if ((DateTime.Now - targetReachedTime).TotalMinutes >= SettleTimeTextBox.Value)
                {
                    StatusLabel.Text = "Status: Taking spectrum at " + target.ToString("0.0") + " °C";
                    // This forces a repaint because the handler blocks the UI thread while the
                    // spectrum is taken.
                    StatusLabel.Update();
                    if (TakeSpectrum != null)
                    {
                        TakeSpectrum(this, new TakeSpectrumEventArgs("T = " + target.ToString("0.0") + " °C", AutoExpTextBox.Value));
                    }
                    step++;
                    // Once the last temperature is done, step equals Count, and temperatures[step]
                    // must not be read again.
                    if (step == temperatures.Count)
                    {
                        StopSeries("Status: Done");
                        return;
                    }
                    if (!SetTarget())
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                StopSeries("Status: Error");
                MessageBox.Show(ex.Message, "Climate series stopped", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The timer restarts only if the series is still running, so a stop made during this
            // tick, such as from the TakeSpectrum handler, stays in effect.
            SeriesTimer.Enabled = inProgress;
        }
    }
}
