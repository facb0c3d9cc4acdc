using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

using RgbDriverKit;
using SpectrumKit;

namespace Waves
{
    /// <summary>
    /// Dialog that takes one spectrum for each exposure time of a list. The spectra are taken and
    /// kept by the owner of the TakeSpectrum event.
    /// </summary>
    public class MeasurementSeriesForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private TextBox ExpTimesTextBox;
        private Label label2;
        private NumericUpDown AveragingNumericUpDown;
        private Label StatusLabel;
        private ProgressBar progressBar1;
        private Button GoButton;
        private Button StopButton;
        private Button CloseButton;

        private Spectrometer spectr;
        private bool inProgress;
        private bool stopButtonClicked;

        /// <summary>
        /// Raised once for each exposure time, after the time has been set on the spectrometer.
        /// </summary>
        public event TakeSpectrumEventHandler TakeSpectrum;

        public MeasurementSeriesForm()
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
            this.label1 = new System.Windows.Forms.Label();
            this.ExpTimesTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.AveragingNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.GoButton = new System.Windows.Forms.Button();
            this.StopButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.AveragingNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Text = "Exposure times [ms], separated by spaces:";
            // 
            // ExpTimesTextBox
            // 
            this.ExpTimesTextBox.Location = new System.Drawing.Point(15, 30);
            this.ExpTimesTextBox.Name = "ExpTimesTextBox";
            this.ExpTimesTextBox.Size = new System.Drawing.Size(300, 20);
            this.ExpTimesTextBox.TabIndex = 1;
            this.ExpTimesTextBox.Text = "10 20 50 100 200 500 1000";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 62);
            this.label2.Name = "label2";
            this.label2.Text = "Averaging:";
            // 
            // AveragingNumericUpDown
            // 
            this.AveragingNumericUpDown.Location = new System.Drawing.Point(80, 60);
            this.AveragingNumericUpDown.Maximum = new decimal(new int[] { 1, 0, 0, 0 });
            this.AveragingNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.AveragingNumericUpDown.Name = "AveragingNumericUpDown";
            this.AveragingNumericUpDown.Size = new System.Drawing.Size(60, 20);
            this.AveragingNumericUpDown.TabIndex = 2;
            this.AveragingNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.AveragingNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(12, 92);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Text = "Status: idle";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(15, 110);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(300, 12);
            // 
            // GoButton
            // 
            this.GoButton.Location = new System.Drawing.Point(15, 132);
            this.GoButton.Name = "GoButton";
            this.GoButton.Size = new System.Drawing.Size(75, 23);
            this.GoButton.TabIndex = 3;
            this.GoButton.Text = "Go";
            this.GoButton.UseVisualStyleBackColor = true;
            this.GoButton.Click += new System.EventHandler(this.GoButton_Click);
            // 
            // StopButton
            // 
            this.StopButton.Location = new System.Drawing.Point(96, 132);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(75, 23);
            this.StopButton.TabIndex = 4;
            this.StopButton.Text = "Stop";
            this.StopButton.UseVisualStyleBackColor = true;
            this.StopButton.Visible = false;
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // CloseButton
            // 
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Location = new System.Drawing.Point(240, 132);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 5;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // MeasurementSeriesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.ClientSize = new System.Drawing.Size(330, 167);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ExpTimesTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.AveragingNumericUpDown);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.GoButton);
            this.Controls.Add(this.StopButton);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MeasurementSeriesForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Exposure Time Series";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MeasurementSeriesForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.AveragingNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// The spectrometer whose exposure time the series sets; its averaging is the default.
        /// </summary>
        public Spectrometer Spectrometer
        {
            get { return spectr; }
            set
            {
                spectr = value;
                // Maximum must be raised before Value is set, since the designer leaves both at 1
                // and a Value above Maximum throws.
                AveragingNumericUpDown.Maximum = spectr.MaxAveraging;
                AveragingNumericUpDown.Value = spectr.Averaging;
            }
        }

        private void GoButton_Click(object sender, EventArgs e)
        {
            // Times stay in ms here and are divided by 1000 for the spectrometer, which works in
            // seconds: "2,5" becomes 2.5 ms, sent as 0.0025 s.
            List<float> times = new List<float>();
            // Comma and point are both read as the decimal point, so spaces and semicolons
            // separate the values.
            foreach (string s in ExpTimesTextBox.Text.Replace(',', '.').Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                float ms;
                // One invalid entry rejects the whole list before any spectrum is taken.
                if (!float.TryParse(s, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out ms)
                    || ms / 1000 < spectr.MinExposureTime || ms / 1000 > spectr.MaxExposureTime)
                {
                    MessageBox.Show("'" + s + "' is no exposure time between " + spectr.MinExposureTime * 1000
                        + " and " + spectr.MaxExposureTime * 1000 + " ms.", "Invalid exposure time",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                times.Add(ms);
            }
            // Empty or blank input starts no series.
            if (times.Count == 0)
            {
                return;
            }

            // This also clears a Stop left over from before the series.
            SetInProgress(true);
            progressBar1.Maximum = times.Count;
            try
            {
                for (int i = 0; i < times.Count; i++)
                {
                    // The Stop button is read between two spectra; a running exposure finishes.
                    Application.DoEvents();
                    if (stopButtonClicked)
                    {
                        StatusLabel.Text = "Status: Cancelled by user";
                        // The finally block still re-enables the controls.
                        return;
                    }
                    StatusLabel.Text = "Status: Spectrum " + (i + 1) + " of " + times.Count + " at " + times[i] + " ms";
                    StatusLabel.Update();
                    // The exposure time is set before the event, so the handler takes its spectrum
                    // at that time.
                    spectr.ExposureTime = times[i] / 1000;
                    TakeSpectrumEventArgs args = new TakeSpectrumEventArgs("t = " + times[i] + " ms", 0);
                    args.Averaging = (int)AveragingNumericUpDown.Value;
                    // Without a handler the series only steps through the exposure times.
                    if (TakeSpectrum != null)
                    {
                        TakeSpectrum(this, args);
                    }
                    progressBar1.Value = i + 1;
                }
                StatusLabel.Text = "Status: Done";
            }
            catch (Exception ex)
            {
                // A failure from the spectrometer or the handler ends the series, and the later
                // times are skipped.
                StatusLabel.Text = "Status: Error";
                MessageBox.Show(ex.Message, "Can't take exposure time series", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        private void SetInProgress(bool InProgress)
        {
            inProgress = InProgress;
            // Go, Close and the inputs stay disabled for the whole series, so DoEvents cannot
            // start the loop a second time.
            GoButton.Enabled = !inProgress;
            CloseButton.Enabled = !inProgress;
            ExpTimesTextBox.Enabled = !inProgress;
            AveragingNumericUpDown.Enabled = !inProgress;
            StopButton.Visible = inProgress;
            stopButtonClicked = false;
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            stopButtonClicked = true;
        }

        /// <summary>
        /// A user close during a series stops it instead of closing the dialog.
        /// </summary>
        private void MeasurementSeriesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user closes are held back; other close reasons still close the dialog during a
            // series.
            if (inProgress && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                stopButtonClicked = true;
            }
        }
    }
}
