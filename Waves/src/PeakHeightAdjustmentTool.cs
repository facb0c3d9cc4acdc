using System;
using System.Drawing;
using SpectrumKit;
using System.Windows.Forms;

namespace Waves
{
	/// <summary>
	/// Shows the height of the strongest peak of the selected spectrum in large digits, with the
	/// highest value seen since opening or Reset, to help while adjusting the optics.
	/// </summary>
	public class PeakHeightAdjustmentTool : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label heightLabel;
		private System.Windows.Forms.Label peakLabel;
		private System.Windows.Forms.Label maximumLabel;
		private System.Windows.Forms.ProgressBar heightBar;
		private System.Windows.Forms.Button resetButton;
		private SpectraSet dataSet;
		private double maximum = 0;

		public PeakHeightAdjustmentTool() {
			InitializeComponent();
		}

		public SpectraSet DataSet {
			get {
				return dataSet;
			}
			set {
				dataSet = value;
			}
		}

		void PeakHeightAdjustmentTool_Shown(object sender, EventArgs e) {
			UpdateDisplay();
		}

		public void UpdateDisplay() {
			if (!Visible) return;
			heightBar.Value = 0;
			if (dataSet.Count == 0 || dataSet.SelectedIndex < 0) {
				heightLabel.Text = "-";
				peakLabel.Text = dataSet.Count == 0 ? "No spectrum in list." : "No spectrum selected.";
				return;
			}
			Spectrum sp = dataSet.Items[dataSet.SelectedIndex];
			int peak = sp.StrongestPeak;
			if (peak < 0) {
				heightLabel.Text = "-";
				peakLabel.Text = "No peak found in " + sp.Name + ".";
				return;
			}
			double height = sp.PeakHeight[peak];
			if (height > maximum) maximum = height;
			heightLabel.Text = sp.FormatDoubleWithIntensityUnit(height);
			peakLabel.Text = "Strongest peak of " + sp.Name + " at " + sp.Lambdas.GetLambdaFromPixel(sp.PeakPosIndex[peak]).ToString("0.0") + " nm";
			maximumLabel.Text = "Maximum: " + sp.FormatDoubleWithIntensityUnit(maximum);
			// Example: a height of 800 against a maximum of 1000 fills 80 % of the bar.
			if (maximum > 0)
				heightBar.Value = (int)Math.Max(0, Math.Min(100, height / maximum * 100));
		}

		private void resetButton_Click(object sender, EventArgs e) {
			maximum = 0;
			UpdateDisplay();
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
			this.heightLabel = new System.Windows.Forms.Label();
			this.peakLabel = new System.Windows.Forms.Label();
			this.maximumLabel = new System.Windows.Forms.Label();
			this.heightBar = new System.Windows.Forms.ProgressBar();
			this.resetButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// heightLabel
			// 
			this.heightLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.heightLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 28F, System.Drawing.FontStyle.Bold);
			this.heightLabel.Location = new System.Drawing.Point(12, 9);
			this.heightLabel.Name = "heightLabel";
			this.heightLabel.Size = new System.Drawing.Size(300, 50);
			this.heightLabel.TabIndex = 0;
			this.heightLabel.Text = "-";
			this.heightLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// peakLabel
			// 
			this.peakLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.peakLabel.Location = new System.Drawing.Point(12, 62);
			this.peakLabel.Name = "peakLabel";
			this.peakLabel.Size = new System.Drawing.Size(300, 18);
			this.peakLabel.TabIndex = 1;
			this.peakLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// heightBar
			// 
			this.heightBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.heightBar.Location = new System.Drawing.Point(12, 86);
			this.heightBar.Name = "heightBar";
			this.heightBar.Size = new System.Drawing.Size(300, 20);
			this.heightBar.TabIndex = 2;
			// 
			// maximumLabel
			// 
			this.maximumLabel.Location = new System.Drawing.Point(12, 116);
			this.maximumLabel.Name = "maximumLabel";
			this.maximumLabel.Size = new System.Drawing.Size(200, 18);
			this.maximumLabel.TabIndex = 3;
			// 
			// resetButton
			// 
			this.resetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.resetButton.Location = new System.Drawing.Point(237, 112);
			this.resetButton.Name = "resetButton";
			this.resetButton.Size = new System.Drawing.Size(75, 23);
			this.resetButton.TabIndex = 4;
			this.resetButton.Text = "Reset";
			this.resetButton.UseVisualStyleBackColor = true;
			this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
			// 
			// PeakHeightAdjustmentTool
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(324, 146);
			this.Controls.Add(this.resetButton);
			this.Controls.Add(this.maximumLabel);
			this.Controls.Add(this.heightBar);
			this.Controls.Add(this.peakLabel);
			this.Controls.Add(this.heightLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "PeakHeightAdjustmentTool";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Peak height adjustment";
			this.Shown += new System.EventHandler(this.PeakHeightAdjustmentTool_Shown);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
