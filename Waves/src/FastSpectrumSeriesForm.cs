using System;
using System.Windows.Forms;

using RgbDriverKit;
using ScienceKit;
using SpectrumKit;

namespace Waves
{
    /// <summary>
    /// Dialog that takes a series of spectra back to back into the buffer of the spectrometer and
    /// then lets the owner read them all out through ReadAllSpectra.
    /// </summary>
    public class FastSpectrumSeriesForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private NumericUpDown NumSpectraNumericUpDown;
        private Label label2;
        private FloatTextBox ExpTimeTextBox;
        private Label StatusLabel;
        private Button GoButton;
        private Button StopButton;
        private Button CloseButton;

        private ThreadedCalibratedSpectrometer spectr;
        private bool inProgress;
        private bool stopButtonClicked;

        /// <summary>
        /// Raised after the series, while the spectra wait in the buffer of the spectrometer.
        /// </summary>
        public event EventHandler ReadAllSpectra;

        public FastSpectrumSeriesForm()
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
            this.NumSpectraNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.ExpTimeTextBox = new ScienceKit.FloatTextBox();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.GoButton = new System.Windows.Forms.Button();
            this.StopButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.NumSpectraNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 14);
            this.label1.Name = "label1";
            this.label1.Text = "Number of spectra:";
            // 
            // NumSpectraNumericUpDown
            // 
            this.NumSpectraNumericUpDown.Location = new System.Drawing.Point(130, 12);
            this.NumSpectraNumericUpDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.NumSpectraNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.NumSpectraNumericUpDown.Name = "NumSpectraNumericUpDown";
            this.NumSpectraNumericUpDown.Size = new System.Drawing.Size(60, 20);
            this.NumSpectraNumericUpDown.TabIndex = 1;
            this.NumSpectraNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.NumSpectraNumericUpDown.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 40);
            this.label2.Name = "label2";
            this.label2.Text = "Exposure time [ms]:";
            // 
            // ExpTimeTextBox
            // 
            this.ExpTimeTextBox.Location = new System.Drawing.Point(130, 37);
            this.ExpTimeTextBox.Maximum = 60000F;
            this.ExpTimeTextBox.Name = "ExpTimeTextBox";
            this.ExpTimeTextBox.Size = new System.Drawing.Size(60, 20);
            this.ExpTimeTextBox.TabIndex = 2;
            this.ExpTimeTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(12, 68);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Text = "Status: idle";
            // 
            // GoButton
            // 
            this.GoButton.Location = new System.Drawing.Point(15, 92);
            this.GoButton.Name = "GoButton";
            this.GoButton.Size = new System.Drawing.Size(75, 23);
            this.GoButton.TabIndex = 3;
            this.GoButton.Text = "Go";
            this.GoButton.UseVisualStyleBackColor = true;
            this.GoButton.Click += new System.EventHandler(this.GoButton_Click);
            // 
            // StopButton
            // 
            this.StopButton.Location = new System.Drawing.Point(96, 92);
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
            this.CloseButton.Location = new System.Drawing.Point(187, 92);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 5;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // FastSpectrumSeriesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.ClientSize = new System.Drawing.Size(276, 127);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.NumSpectraNumericUpDown);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ExpTimeTextBox);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.GoButton);
            this.Controls.Add(this.StopButton);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FastSpectrumSeriesForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Fast Spectrum Series";
            this.Load += new System.EventHandler(this.FastSpectrumSeriesForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FastSpectrumSeriesForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.NumSpectraNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// The spectrometer that buffers the spectra; null if the device can't.
        /// </summary>
        public ThreadedCalibratedSpectrometer Spectrometer
        {
            get { return spectr; }
            set { spectr = value; }
        }

        /// <summary>
        /// The list the owner adds the spectra to; only its count is read here.
        /// </summary>
        public SpectraSet DataSet { get; set; }

        private void FastSpectrumSeriesForm_Load(object sender, EventArgs e)
        {
            // Go stays disabled here, so GoButton_Click never runs with a null or closed
            // spectrometer.
            if (spectr == null || !spectr.IsOpen)
            {
                StatusLabel.Text = "This spectrometer can't buffer spectra.";
                GoButton.Enabled = false;
                return;
            }
            // The box works in milliseconds and the device in seconds: 0.01 s shows as 10.
            ExpTimeTextBox.Minimum = spectr.MinExposureTime * 1000;
            ExpTimeTextBox.Maximum = spectr.MaxExposureTime * 1000;
            ExpTimeTextBox.Value = spectr.ExposureTime * 1000;
        }

        private void GoButton_Click(object sender, EventArgs e)
        {
            // This also clears any earlier stop request, so a stale click can't end the new series
            // at once.
            SetInProgress(true);
            int count = (int)NumSpectraNumericUpDown.Value;
            int taken = 0;
            try
            {
                // Back to seconds: 250 ms becomes 0.25 s.
                spectr.ExposureTime = ExpTimeTextBox.Value / 1000;
                // Each exposure starts as soon as the previous one has ended; the spectra stay in
                // the buffer, unread and unprocessed, until the whole series is done.
                for (; taken < count && !stopButtonClicked; taken++)
                {
                    StatusLabel.Text = "Status: Taking spectrum " + (taken + 1) + " of " + count;
                    StatusLabel.Update();
                    spectr.StartExposure();
                    // Relies on the order of SpectrometerStatus: above Idle is busy, below Idle a
                    // fault. DoEvents keeps Stop and closing responsive, and the stop flag is only
                    // checked between exposures, so the current one always finishes.
                    while (spectr.Status > SpectrometerStatus.Idle)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(1);
                    }
                    if (spectr.Status < SpectrometerStatus.Idle)
                    {
                        throw new InvalidOperationException("The spectrometer stopped with status " + spectr.Status + ".");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Can't take spectrum series", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Spectra taken before a stop or an error are read out as well.
            StatusLabel.Text = "Status: Reading " + spectr.AvailableSpectra + " spectra";
            StatusLabel.Update();
            // DataSet must be set by the owner, and the handler must add the spectra synchronously
            // for this difference to count them.
            int oldCount = DataSet.Count;
            try
            {
                // Without a subscriber nothing is read and the status reports 0 added.
                if (ReadAllSpectra != null)
                {
                    ReadAllSpectra(this, EventArgs.Empty);
                }
                StatusLabel.Text = "Status: " + (DataSet.Count - oldCount) + " spectra added to the list";
            }
            catch (Exception ex)
            {
                StatusLabel.Text = "Status: Error";
                MessageBox.Show(ex.Message, "Can't read spectrum series", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs even when reading fails, so Go and Close are enabled again.
                SetInProgress(false);
            }
        }

        private void SetInProgress(bool InProgress)
        {
            inProgress = InProgress;
            GoButton.Enabled = !inProgress;
            CloseButton.Enabled = !inProgress;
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
        private void FastSpectrumSeriesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user closes are turned into a stop; other close reasons go through. The spectra
            // taken so far are still read out, and the dialog needs a second close.
            if (inProgress && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                stopButtonClicked = true;
            }
        }
    }
}
