using System;
using System.Windows.Forms;

using RgbDriverKit;
using ScienceKit;
using SpectrumKit;

namespace Waves
{
    /// <summary>
    /// Control window of a PWM light source that the noise analysis uses: output power, its
    /// spectrum, and in image sensor mode the photons that reach one pixel.
    /// </summary>
    public class QwavePwmLightSourceForm : Form
    {
        /// <summary>
        /// Energy of a photon in J times its wavelength in nm (h*c / 1 nm).
        /// </summary>
        private const double PhotonEnergyTimesLambda = 1.98644568e-16;

        private System.ComponentModel.IContainer components = null;
        private Label DeviceLabel;
        private CheckBox OnCheckBox;
        private Label label1;
        private FloatTextBox PowerTextBox;
        private Button TakeSpectrumButton;
        private Button AddReferenceButton;
        private CheckBox ImageSensorCheckBox;
        private Label label2;
        private FloatTextBox PixelSizeTextBox;
        private Label label3;
        private FloatTextBox SpotAreaTextBox;
        private Label PhotonsLabel;

        private QwavePwmLightSource lightsource;
        private float photonsPerPixelAtFullIntensity;

        /// <summary>
        /// Raised by the Take Spectrum button to take and keep a spectrum of the light.
        /// </summary>
        public event TakeSpectrumEventHandler TakeSpectrum;

        public QwavePwmLightSourceForm()
        {
            InitializeComponent();
            ImageSensorCheckBox_CheckedChanged(this, EventArgs.Empty);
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
            this.DeviceLabel = new System.Windows.Forms.Label();
            this.OnCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.PowerTextBox = new ScienceKit.FloatTextBox();
            this.TakeSpectrumButton = new System.Windows.Forms.Button();
            this.AddReferenceButton = new System.Windows.Forms.Button();
            this.ImageSensorCheckBox = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.PixelSizeTextBox = new ScienceKit.FloatTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SpotAreaTextBox = new ScienceKit.FloatTextBox();
            this.PhotonsLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // DeviceLabel
            // 
            this.DeviceLabel.AutoSize = true;
            this.DeviceLabel.Location = new System.Drawing.Point(12, 9);
            this.DeviceLabel.Name = "DeviceLabel";
            this.DeviceLabel.Text = "...";
            // 
            // OnCheckBox
            // 
            this.OnCheckBox.AutoSize = true;
            this.OnCheckBox.Location = new System.Drawing.Point(15, 32);
            this.OnCheckBox.Name = "OnCheckBox";
            this.OnCheckBox.TabIndex = 0;
            this.OnCheckBox.Text = "Light on";
            this.OnCheckBox.UseVisualStyleBackColor = true;
            this.OnCheckBox.Click += new System.EventHandler(this.OnCheckBox_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(100, 33);
            this.label1.Name = "label1";
            this.label1.Text = "Output power [%]:";
            // 
            // PowerTextBox
            // 
            this.PowerTextBox.Location = new System.Drawing.Point(200, 30);
            this.PowerTextBox.Name = "PowerTextBox";
            this.PowerTextBox.Size = new System.Drawing.Size(50, 20);
            this.PowerTextBox.TabIndex = 1;
            this.PowerTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.PowerTextBox.ValueChangedByUser += new System.EventHandler(this.PowerTextBox_ValueChangedByUser);
            // 
            // TakeSpectrumButton
            // 
            this.TakeSpectrumButton.Location = new System.Drawing.Point(15, 58);
            this.TakeSpectrumButton.Name = "TakeSpectrumButton";
            this.TakeSpectrumButton.Size = new System.Drawing.Size(115, 23);
            this.TakeSpectrumButton.TabIndex = 2;
            this.TakeSpectrumButton.Text = "Take spectrum";
            this.TakeSpectrumButton.UseVisualStyleBackColor = true;
            this.TakeSpectrumButton.Click += new System.EventHandler(this.TakeSpectrumButton_Click);
            // 
            // AddReferenceButton
            // 
            this.AddReferenceButton.Location = new System.Drawing.Point(136, 58);
            this.AddReferenceButton.Name = "AddReferenceButton";
            this.AddReferenceButton.Size = new System.Drawing.Size(140, 23);
            this.AddReferenceButton.TabIndex = 3;
            this.AddReferenceButton.Text = "Add reference spectrum";
            this.AddReferenceButton.UseVisualStyleBackColor = true;
            this.AddReferenceButton.Click += new System.EventHandler(this.AddReferenceButton_Click);
            // 
            // ImageSensorCheckBox
            // 
            this.ImageSensorCheckBox.AutoSize = true;
            this.ImageSensorCheckBox.Location = new System.Drawing.Point(15, 92);
            this.ImageSensorCheckBox.Name = "ImageSensorCheckBox";
            this.ImageSensorCheckBox.TabIndex = 4;
            this.ImageSensorCheckBox.Text = "Image sensor mode";
            this.ImageSensorCheckBox.UseVisualStyleBackColor = true;
            this.ImageSensorCheckBox.CheckedChanged += new System.EventHandler(this.ImageSensorCheckBox_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 118);
            this.label2.Name = "label2";
            this.label2.Text = "Pixel size [µm]:";
            // 
            // PixelSizeTextBox
            // 
            this.PixelSizeTextBox.Location = new System.Drawing.Point(110, 115);
            this.PixelSizeTextBox.Maximum = 1000F;
            this.PixelSizeTextBox.Minimum = 0.1F;
            this.PixelSizeTextBox.Name = "PixelSizeTextBox";
            this.PixelSizeTextBox.Size = new System.Drawing.Size(50, 20);
            this.PixelSizeTextBox.TabIndex = 5;
            this.PixelSizeTextBox.Text = "5";
            this.PixelSizeTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.PixelSizeTextBox.Value = 5F;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 144);
            this.label3.Name = "label3";
            this.label3.Text = "Light spot area [mm²]:";
            // 
            // SpotAreaTextBox
            // 
            this.SpotAreaTextBox.Location = new System.Drawing.Point(130, 141);
            this.SpotAreaTextBox.Maximum = 100000F;
            this.SpotAreaTextBox.Minimum = 0.001F;
            this.SpotAreaTextBox.Name = "SpotAreaTextBox";
            this.SpotAreaTextBox.Size = new System.Drawing.Size(50, 20);
            this.SpotAreaTextBox.TabIndex = 6;
            this.SpotAreaTextBox.Text = "100";
            this.SpotAreaTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.SpotAreaTextBox.Value = 100F;
            // 
            // PhotonsLabel
            // 
            this.PhotonsLabel.AutoSize = true;
            this.PhotonsLabel.Location = new System.Drawing.Point(12, 170);
            this.PhotonsLabel.Name = "PhotonsLabel";
            this.PhotonsLabel.Text = "";
            // 
            // QwavePwmLightSourceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(290, 195);
            this.Controls.Add(this.DeviceLabel);
            this.Controls.Add(this.OnCheckBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PowerTextBox);
            this.Controls.Add(this.TakeSpectrumButton);
            this.Controls.Add(this.AddReferenceButton);
            this.Controls.Add(this.ImageSensorCheckBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.PixelSizeTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.SpotAreaTextBox);
            this.Controls.Add(this.PhotonsLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "QwavePwmLightSourceForm";
            this.ShowInTaskbar = false;
            this.Text = "PWM Light Source";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// The spectrometer that takes the spectra; its exposure time enters the photon count.
        /// </summary>
        public Spectrometer Spectr { get; set; }

        /// <summary>
        /// The list the reference spectrum is added to; its wavelengths are used.
        /// </summary>
        public SpectraSet DataSet { get; set; }

        /// <summary>
        /// The open light source this window controls.
        /// </summary>
        public QwavePwmLightSource Lightsource
        {
            get { return lightsource; }
            set
            {
                lightsource = value;
                DeviceLabel.Text = lightsource.ModelName + ", PWM frequency " + lightsource.Frequency + " Hz";
                OnCheckBox.Checked = lightsource.Enabled;
                PowerTextBox.Value = lightsource.OutputPower;
            }
        }

        /// <summary>
        /// True if the light goes to an image sensor rather than a spectrometer, so that the noise
        /// analysis counts photons per pixel.
        /// </summary>
        public bool ImageSensorMode
        {
            get { return ImageSensorCheckBox.Checked; }
        }

        /// <summary>
        /// Photons that reach one pixel during one exposure at 100 % output power, as computed by
        /// the last CalcPhotonsPerPixel.
        /// </summary>
        public float PhotonsPerPixelAtFullIntensity
        {
            get { return photonsPerPixelAtFullIntensity; }
        }

        /// <summary>
        /// Computes the photons per pixel at full intensity from the reference spectrum of the light
        /// source, the exposure time of the spectrometer and the share of the light spot that falls
        /// on one pixel.
        /// </summary>
        /// <param name="fraction">The output power now, as a fraction of full power; only shown.</param>
        public void CalcPhotonsPerPixel(float fraction)
        {
            // Photons per second of the whole light spot, summed in 1 nm steps over the reference
            // spectrum in nW/nm.
            double photonsPerSecond = 0;
            for (int lambda = 300; lambda <= 1100; lambda++)
            {
                photonsPerSecond += lightsource.InterpolateRefSpectrumValue(lambda) * 1e-9 * lambda / PhotonEnergyTimesLambda;
            }
            // Pixel size in µm squared over spot area in mm², both in m².
            double pixelShare = Math.Pow(PixelSizeTextBox.Value * 1e-6, 2) / (SpotAreaTextBox.Value * 1e-6);
            photonsPerPixelAtFullIntensity = (float)(photonsPerSecond * pixelShare * Spectr.ExposureTime);
            PhotonsLabel.Text = photonsPerPixelAtFullIntensity.ToString("0.###e0") + " photons/pixel at 100 %, "
                + (photonsPerPixelAtFullIntensity * fraction).ToString("0.###e0") + " at " + (fraction * 100).ToString("0.#") + " %";
        }

        private void OnCheckBox_Click(object sender, EventArgs e)
        {
            try
            {
                lightsource.Enabled = OnCheckBox.Checked;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Light source error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            OnCheckBox.Checked = lightsource.Enabled;
        }

        private void PowerTextBox_ValueChangedByUser(object sender, EventArgs e)
        {
            try
            {
                lightsource.OutputPower = PowerTextBox.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Light source error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Shows the power the device has set.
            PowerTextBox.Value = lightsource.OutputPower;
        }

        private void TakeSpectrumButton_Click(object sender, EventArgs e)
        {
            if (TakeSpectrum == null)
            {
                return;
            }
            try
            {
                // Auto exposure up to 10 s; the light is measured calibrated if the device can.
                CalibratedSpectrometer cal = Spectr as CalibratedSpectrometer;
                bool calibrated = cal != null && cal.CanUseSensitivityCalibration;
                TakeSpectrum(this, new TakeSpectrumEventArgs("Light at " + PowerTextBox.Value + " %",
                    Math.Min(10f, Spectr.MaxExposureTime), -1, calibrated));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Can't take spectrum", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds the reference spectrum of the light source at the power set now to the list, on
        /// the wavelengths of the list.
        /// </summary>
        private void AddReferenceButton_Click(object sender, EventArgs e)
        {
            if (DataSet.Lambdas == null)
            {
                MessageBox.Show("The list has no wavelengths yet; take a spectrum first.", "No wavelengths",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            float fraction = lightsource.OutputPower / 100;
            Spectrum sp = new Spectrum(DataSet.Lambdas);
            for (int i = 0; i < sp.Length; i++)
            {
                sp.Value[i] = lightsource.InterpolateRefSpectrumValue(DataSet.Lambdas.Lambda[i]) * fraction;
            }
            sp.Name = "Reference of " + lightsource.ModelName + " at " + lightsource.OutputPower + " %";
            sp.Date = DateTime.Now;
            sp.IntensityUnit = IntensityUnits.nWnm;
            sp.CalcNewValues();
            DataSet.AddItem(sp, false);
        }

        private void ImageSensorCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            PixelSizeTextBox.Enabled = ImageSensorCheckBox.Checked;
            SpotAreaTextBox.Enabled = ImageSensorCheckBox.Checked;
        }
    }
}
