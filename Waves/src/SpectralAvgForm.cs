using System;
using System.Windows.Forms;
using SpectrumKit;

namespace Waves
{
	/// <summary>
	/// Smooths the selected spectrum over neighbouring points: moving average, triangular
	/// weights or Savitzky-Golay.
	/// </summary>
	public class SpectralAvgForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox methodComboBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown pointsNumericUpDown;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown orderNumericUpDown;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private SpectraSet dataSet;

		public SpectralAvgForm() {
			InitializeComponent();
			// Index 0 raises SelectedIndexChanged, which sets the step and the order box for
			// moving average.
			methodComboBox.SelectedIndex = 0;
		}

		public SpectraSet DataSet {
			get { return dataSet; }
			// The set needs a valid SelectedIndex; OK later smooths the spectrum at that same
			// index.
			set {
				dataSet = value;
				Text = "Smooth " + dataSet.Items[dataSet.SelectedIndex].Name;
			}
		}

		private void methodComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			// Only Savitzky-Golay has a polynomial order, and it needs an odd number of points.
			orderNumericUpDown.Enabled = methodComboBox.SelectedIndex == 2;
			// Steps of 2 keep the odd default odd, but a typed even count still needs points | 1
			// below.
			pointsNumericUpDown.Increment = methodComboBox.SelectedIndex == 2 ? 2 : 1;
		}

		private void SpectralAvgForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (DialogResult != DialogResult.OK)
				return;
			Spectrum sp = dataSet.Items[dataSet.SelectedIndex];
			int points = (int)pointsNumericUpDown.Value;
			switch (methodComboBox.SelectedIndex) {
				case 0:
					sp.ApplySmoothing(points);
					break;
				case 1:
					sp.ApplyTriangularSmoothing(points);
					break;
				default:
					// An even count is widened by one, so 4 points become 5.
					int order = (int)orderNumericUpDown.Value;
					// This compares with the widened count: 4 points with order 4 passes, as 5
					// points are used.
					if (order >= (points | 1)) {
						MessageBox.Show("The polynomial order must be smaller than the number of points.", "Can't smooth spectrum",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						// The dialog stays open so the order can be corrected; the spectrum is
						// untouched.
						e.Cancel = true;
						return;
					}
					sp.ApplySavitzkyGolaySmoothing(points | 1, order);
					break;
			}
			// This is reached only after one of the three smoothings has run.
			dataSet.DoDataChanged(dataSet.SelectedIndex, true, false, false, true);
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
			this.methodComboBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.pointsNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.orderNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pointsNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.orderNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(46, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Method:";
			// 
			// methodComboBox
			// 
			this.methodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.methodComboBox.Items.AddRange(new object[] {
			"Moving average",
			"Triangular",
			"Savitzky-Golay"});
			this.methodComboBox.Location = new System.Drawing.Point(110, 12);
			this.methodComboBox.Name = "methodComboBox";
			this.methodComboBox.Size = new System.Drawing.Size(120, 21);
			this.methodComboBox.TabIndex = 1;
			this.methodComboBox.SelectedIndexChanged += new System.EventHandler(this.methodComboBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 43);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(39, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Points:";
			// 
			// pointsNumericUpDown
			// 
			this.pointsNumericUpDown.Location = new System.Drawing.Point(110, 41);
			this.pointsNumericUpDown.Maximum = new decimal(new int[] { 1001, 0, 0, 0 });
			this.pointsNumericUpDown.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
			this.pointsNumericUpDown.Name = "pointsNumericUpDown";
			this.pointsNumericUpDown.Size = new System.Drawing.Size(60, 20);
			this.pointsNumericUpDown.TabIndex = 3;
			this.pointsNumericUpDown.Value = new decimal(new int[] { 5, 0, 0, 0 });
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 69);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(91, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "Polynomial order:";
			// 
			// orderNumericUpDown
			// 
			this.orderNumericUpDown.Enabled = false;
			this.orderNumericUpDown.Location = new System.Drawing.Point(110, 67);
			this.orderNumericUpDown.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.orderNumericUpDown.Name = "orderNumericUpDown";
			this.orderNumericUpDown.Size = new System.Drawing.Size(60, 20);
			this.orderNumericUpDown.TabIndex = 5;
			this.orderNumericUpDown.Value = new decimal(new int[] { 2, 0, 0, 0 });
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(15, 101);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 6;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(155, 101);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// SpectralAvgForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(244, 136);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.orderNumericUpDown);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.pointsNumericUpDown);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.methodComboBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SpectralAvgForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Spectral averaging";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SpectralAvgForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.pointsNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.orderNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
