using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RgbDriverKit;

namespace Waves
{
	/// <summary>
	/// Lists the properties of the open spectrometer beside its picture.
	/// </summary>
	public class DevicePropertiesForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ListView propertiesListView;
		private System.Windows.Forms.ColumnHeader nameColumnHeader;
		private System.Windows.Forms.ColumnHeader valueColumnHeader;
		private System.Windows.Forms.Button okButton;
		private Spectrometer spectr;

		public DevicePropertiesForm() {
			InitializeComponent();
		}

		public Spectrometer Spectr {
			get { return spectr; }
			// Each assignment rebuilds the list; the device is queried here, not when the form is
			// shown.
			set {
				spectr = value;
				propertiesListView.Items.Clear();
				// A null or closed device gets one row and no device calls.
				if (spectr == null || !spectr.IsOpen) {
					AddProperty("Device", "No spectrometer connected.");
					return;
				}
				pictureBox1.Image = GetDevicePicture(spectr);
				AddProperty("Manufacturer", spectr.Manufacturer);
				AddProperty("Model", spectr.ModelName);
				AddProperty("Model ID", spectr.ModelID);
				AddProperty("Serial number", spectr.SerialNo);
				if (!string.IsNullOrEmpty(spectr.PortName))
					AddProperty("Port", spectr.PortName);
				AddProperty("Hardware version", spectr.HardwareVersion);
				AddProperty("Firmware version", spectr.SoftwareVersion);
				AddProperty("Pixels", spectr.PixelCount.ToString());
				double[] lambdas = spectr.GetWavelengths();
				// The range comes from the first and last entries, so GetWavelengths must return
				// at least one value.
				AddProperty("Wavelength range", lambdas[0].ToString("0.0") + " - " + lambdas[lambdas.Length - 1].ToString("0.0") + " nm");
				// The minimum keeps six decimals so microsecond times stay visible: 0.000005 s
				// would show as 0 with three.
				AddProperty("Exposure time", spectr.MinExposureTime.ToString("0.######") + " - " + spectr.MaxExposureTime.ToString("0.###") + " s");
				AddProperty("Maximum averaging", spectr.MaxAveraging.ToString());
				AddProperty("I/O pins", spectr.NumIOPins.ToString());
				if (spectr.CanReadTemperature)
					AddProperty("Temperature", spectr.Temperature.ToString("0.0") + " °C");
				if (spectr is CalibratedSpectrometer)
					AddProperty("Calibration data folder", CalibratedSpectrometer.CalibrationDataPath);
			}
		}

		private void AddProperty(string name, string value) {
			propertiesListView.Items.Add(new ListViewItem(new string[] { name, value }));
		}

		/// <summary>
		/// The picture of a spectrometer family from the embedded resources, or null for other
		/// devices.
		/// </summary>
		public static Image GetDevicePicture(Spectrometer spectr) {
			Stream img_stream = null;
			// GetManifestResourceStream returns null for an unknown name, so a misnamed resource
			// gives no picture rather than an error.
			if (spectr is Qstick)
				img_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Waves.Hardware.Qstick.png");
			else if (spectr is RgbSpectrometer)
				img_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Waves.Hardware.Qwave.png");
			// GDI+ needs the stream for as long as the image lives, so it is not closed here.
			return img_stream == null ? null : Image.FromStream(img_stream);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.propertiesListView = new System.Windows.Forms.ListView();
			this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.valueColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.okButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(12, 12);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(160, 160);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// propertiesListView
			// 
			this.propertiesListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.propertiesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.nameColumnHeader,
			this.valueColumnHeader});
			this.propertiesListView.FullRowSelect = true;
			this.propertiesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.propertiesListView.Location = new System.Drawing.Point(180, 12);
			this.propertiesListView.Name = "propertiesListView";
			this.propertiesListView.Size = new System.Drawing.Size(340, 280);
			this.propertiesListView.TabIndex = 1;
			this.propertiesListView.View = System.Windows.Forms.View.Details;
			// 
			// nameColumnHeader
			// 
			this.nameColumnHeader.Text = "Property";
			this.nameColumnHeader.Width = 130;
			// 
			// valueColumnHeader
			// 
			this.valueColumnHeader.Text = "Value";
			this.valueColumnHeader.Width = 200;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(445, 300);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// DevicePropertiesForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(532, 335);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.propertiesListView);
			this.Controls.Add(this.pictureBox1);
			this.MinimizeBox = false;
			this.Name = "DevicePropertiesForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Device properties";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
