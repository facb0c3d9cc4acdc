using System;
using System.Windows.Forms;

namespace Waves
{
	/// <summary>
	/// Edits the four peak finder settings. Every change is stored at once and reported through
	/// AnyValueChanged, so that the peaks are found again while the sliders move.
	/// </summary>
	public class PeakSliderForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private Waves.ValueSlider absThresholdSlider;
		private Waves.ValueSlider relThresholdSlider;
		private Waves.ValueSlider posThresholdSlider;
		private Waves.ValueSlider widthHeightSlider;
		private bool loading = true;

		public event EventHandler AnyValueChanged;

		public PeakSliderForm() {
			InitializeComponent();
			// The relative settings are fractions; the sliders show them in percent, so 0.8 is
			// 80 %.
			absThresholdSlider.Value = Properties.Settings.Default.PeakAbsThreshold;
			relThresholdSlider.Value = Properties.Settings.Default.PeakRelThreshold * 100;
			posThresholdSlider.Value = Properties.Settings.Default.PeakPosThreshold * 100;
			widthHeightSlider.Value = Properties.Settings.Default.PeakWidthHeight * 100;
			loading = false;
		}

		void slider_ValueChanged(object sender, EventArgs e) {
			if (loading) return;
			Properties.Settings.Default.PeakAbsThreshold = absThresholdSlider.Value;
			Properties.Settings.Default.PeakRelThreshold = relThresholdSlider.Value / 100;
			Properties.Settings.Default.PeakPosThreshold = posThresholdSlider.Value / 100;
			Properties.Settings.Default.PeakWidthHeight = widthHeightSlider.Value / 100;
			if (AnyValueChanged != null)
				AnyValueChanged(this, EventArgs.Empty);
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
			this.absThresholdSlider = new Waves.ValueSlider();
			this.relThresholdSlider = new Waves.ValueSlider();
			this.posThresholdSlider = new Waves.ValueSlider();
			this.widthHeightSlider = new Waves.ValueSlider();
			this.SuspendLayout();
			// 
			// absThresholdSlider
			// 
			this.absThresholdSlider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.absThresholdSlider.DecimalPlaces = -1;
			this.absThresholdSlider.Increment = 0.5F;
			this.absThresholdSlider.Location = new System.Drawing.Point(6, 8);
			this.absThresholdSlider.Maximum = 100F;
			this.absThresholdSlider.Minimum = 0F;
			this.absThresholdSlider.Name = "absThresholdSlider";
			this.absThresholdSlider.Size = new System.Drawing.Size(417, 21);
			this.absThresholdSlider.TabIndex = 0;
			this.absThresholdSlider.Unit = "noise";
			this.absThresholdSlider.ValueName = "Abs. threshold";
			this.absThresholdSlider.ValueChanged += new System.EventHandler(this.slider_ValueChanged);
			// 
			// relThresholdSlider
			// 
			this.relThresholdSlider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.relThresholdSlider.DecimalPlaces = -1;
			this.relThresholdSlider.Increment = 1F;
			this.relThresholdSlider.Location = new System.Drawing.Point(6, 35);
			this.relThresholdSlider.Maximum = 100F;
			this.relThresholdSlider.Minimum = 1F;
			this.relThresholdSlider.Name = "relThresholdSlider";
			this.relThresholdSlider.Size = new System.Drawing.Size(417, 21);
			this.relThresholdSlider.TabIndex = 1;
			this.relThresholdSlider.Unit = "%";
			this.relThresholdSlider.ValueName = "Rel. threshold";
			this.relThresholdSlider.ValueChanged += new System.EventHandler(this.slider_ValueChanged);
			// 
			// posThresholdSlider
			// 
			this.posThresholdSlider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.posThresholdSlider.DecimalPlaces = -1;
			this.posThresholdSlider.Increment = 1F;
			this.posThresholdSlider.Location = new System.Drawing.Point(6, 62);
			this.posThresholdSlider.Maximum = 99F;
			this.posThresholdSlider.Minimum = 0F;
			this.posThresholdSlider.Name = "posThresholdSlider";
			this.posThresholdSlider.Size = new System.Drawing.Size(417, 21);
			this.posThresholdSlider.TabIndex = 2;
			this.posThresholdSlider.Unit = "%";
			this.posThresholdSlider.ValueName = "Position level";
			this.posThresholdSlider.ValueChanged += new System.EventHandler(this.slider_ValueChanged);
			// 
			// widthHeightSlider
			// 
			this.widthHeightSlider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.widthHeightSlider.DecimalPlaces = -1;
			this.widthHeightSlider.Increment = 1F;
			this.widthHeightSlider.Location = new System.Drawing.Point(6, 89);
			this.widthHeightSlider.Maximum = 99F;
			this.widthHeightSlider.Minimum = 1F;
			this.widthHeightSlider.Name = "widthHeightSlider";
			this.widthHeightSlider.Size = new System.Drawing.Size(417, 21);
			this.widthHeightSlider.TabIndex = 3;
			this.widthHeightSlider.Unit = "%";
			this.widthHeightSlider.ValueName = "Width at height";
			this.widthHeightSlider.ValueChanged += new System.EventHandler(this.slider_ValueChanged);
			// 
			// PeakSliderForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(430, 118);
			this.Controls.Add(this.widthHeightSlider);
			this.Controls.Add(this.posThresholdSlider);
			this.Controls.Add(this.relThresholdSlider);
			this.Controls.Add(this.absThresholdSlider);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "PeakSliderForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Peak finder parameters";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
