using System;
using System.Windows.Forms;

namespace Waves
{
	/// <summary>
	/// Asks for the size of an exported diagram in millimetres and, for raster images, its
	/// resolution. OK keeps the values as the next defaults.
	/// </summary>
	public class SelectImageSizeForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label resolutionLabel;
		private ScienceKit.FloatTextBox widthTextBox;
		private ScienceKit.FloatTextBox heightTextBox;
		private ScienceKit.FloatTextBox resolutionTextBox;
		private System.Windows.Forms.Label pixelsLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		public SelectImageSizeForm() {
			InitializeComponent();
		}

		/// <summary>
		/// The boxes take 10 to 2000 mm for width and height, and 30 to 2400 dpi for resolution.
		/// </summary>
		public float ImageWidth {
			get { return widthTextBox.Value; }
			set { widthTextBox.Value = value; }
		}

		public float ImageHeight {
			get { return heightTextBox.Value; }
			set { heightTextBox.Value = value; }
		}

		public float ImageResolution {
			get { return resolutionTextBox.Value; }
			set { resolutionTextBox.Value = value; }
		}

		/// <summary>
		/// This only hides the fields; ImageResolution still feeds the pixel count and is saved on
		/// OK.
		/// </summary>
		public bool ShowResolution {
			set {
				resolutionLabel.Visible = value;
				resolutionTextBox.Visible = value;
				pixelsLabel.Visible = value;
			}
		}

		/// <summary>
		/// Shows the pixel size the export will get, rounded as the export rounds it: 160 mm at
		/// 300 dpi gives 1890 pixels.
		/// </summary>
		private void size_ValueChanged(object sender, EventArgs e) {
			// There are 25.4 mm per inch; adding 0.5 before the cast rounds to nearest, as all
			// values are positive.
			pixelsLabel.Text = (int)(ImageWidth / 25.4f * ImageResolution + 0.5f) + " x " +
				(int)(ImageHeight / 25.4f * ImageResolution + 0.5f) + " pixels";
		}

		private void SelectImageSizeForm_FormClosing(object sender, FormClosingEventArgs e) {
			// Cancel, Esc or the close box leave the saved defaults unchanged.
			if (DialogResult != DialogResult.OK)
				return;
			// All three boxes are evaluated before any value is copied to the settings.
			widthTextBox.Evaluate();
			heightTextBox.Evaluate();
			resolutionTextBox.Evaluate();
			Properties.Settings.Default.ExportImageWidth = ImageWidth;
			Properties.Settings.Default.ExportImageHeight = ImageHeight;
			Properties.Settings.Default.ExportImageResolution = ImageResolution;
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.resolutionLabel = new System.Windows.Forms.Label();
			this.widthTextBox = new ScienceKit.FloatTextBox();
			this.heightTextBox = new ScienceKit.FloatTextBox();
			this.resolutionTextBox = new ScienceKit.FloatTextBox();
			this.pixelsLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Width [mm]:";
			// 
			// widthTextBox
			// 
			this.widthTextBox.Location = new System.Drawing.Point(110, 12);
			this.widthTextBox.Maximum = 2000F;
			this.widthTextBox.Minimum = 10F;
			this.widthTextBox.Name = "widthTextBox";
			this.widthTextBox.Size = new System.Drawing.Size(60, 20);
			this.widthTextBox.TabIndex = 1;
			this.widthTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.widthTextBox.ValueChanged += new System.EventHandler(this.size_ValueChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 41);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(68, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Height [mm]:";
			// 
			// heightTextBox
			// 
			this.heightTextBox.Location = new System.Drawing.Point(110, 38);
			this.heightTextBox.Maximum = 2000F;
			this.heightTextBox.Minimum = 10F;
			this.heightTextBox.Name = "heightTextBox";
			this.heightTextBox.Size = new System.Drawing.Size(60, 20);
			this.heightTextBox.TabIndex = 3;
			this.heightTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.heightTextBox.ValueChanged += new System.EventHandler(this.size_ValueChanged);
			// 
			// resolutionLabel
			// 
			this.resolutionLabel.AutoSize = true;
			this.resolutionLabel.Location = new System.Drawing.Point(12, 67);
			this.resolutionLabel.Name = "resolutionLabel";
			this.resolutionLabel.Size = new System.Drawing.Size(86, 13);
			this.resolutionLabel.TabIndex = 4;
			this.resolutionLabel.Text = "Resolution [dpi]:";
			// 
			// resolutionTextBox
			// 
			this.resolutionTextBox.Location = new System.Drawing.Point(110, 64);
			this.resolutionTextBox.Maximum = 2400F;
			this.resolutionTextBox.Minimum = 30F;
			this.resolutionTextBox.Name = "resolutionTextBox";
			this.resolutionTextBox.Size = new System.Drawing.Size(60, 20);
			this.resolutionTextBox.TabIndex = 5;
			this.resolutionTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.resolutionTextBox.ValueChanged += new System.EventHandler(this.size_ValueChanged);
			// 
			// pixelsLabel
			// 
			this.pixelsLabel.AutoSize = true;
			this.pixelsLabel.Location = new System.Drawing.Point(12, 92);
			this.pixelsLabel.Name = "pixelsLabel";
			this.pixelsLabel.Size = new System.Drawing.Size(0, 13);
			this.pixelsLabel.TabIndex = 6;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(12, 116);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 7;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(95, 116);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// SelectImageSizeForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(184, 151);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.pixelsLabel);
			this.Controls.Add(this.resolutionTextBox);
			this.Controls.Add(this.resolutionLabel);
			this.Controls.Add(this.heightTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.widthTextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectImageSizeForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Image size";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectImageSizeForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
