using System;
using System.Windows.Forms;

namespace Waves
{
	/// <summary>
	/// Asks for a wavelength range and step. The callers check the values.
	/// </summary>
	public class NewWavelengthScaleForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private ScienceKit.FloatTextBox fromTextBox;
		private ScienceKit.FloatTextBox toTextBox;
		private ScienceKit.FloatTextBox stepTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		public NewWavelengthScaleForm() {
			InitializeComponent();
		}

		/// <summary>
		/// Values come back as typed. CheckMinMax is off on all three boxes, so From may exceed To
		/// and Step may be zero or negative.
		/// </summary>
		public float From {
			get { return fromTextBox.Value; }
			set { fromTextBox.Value = value; }
		}

		public float To {
			get { return toTextBox.Value; }
			set { toTextBox.Value = value; }
		}

		public float Step {
			get { return stepTextBox.Value; }
			set { stepTextBox.Value = value; }
		}

		/// <summary>
		/// This runs on OK and Cancel alike, so the properties always match the boxes.
		/// </summary>
		private void NewWavelengthScaleForm_FormClosing(object sender, FormClosingEventArgs e) {
			// Text typed without leaving the box is taken over as well.
			fromTextBox.Evaluate();
			toTextBox.Evaluate();
			stepTextBox.Evaluate();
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
			this.label3 = new System.Windows.Forms.Label();
			this.fromTextBox = new ScienceKit.FloatTextBox();
			this.toTextBox = new ScienceKit.FloatTextBox();
			this.stepTextBox = new ScienceKit.FloatTextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(62, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "From [nm]:";
			// 
			// fromTextBox
			// 
			this.fromTextBox.CheckMinMax = false;
			this.fromTextBox.Location = new System.Drawing.Point(90, 12);
			this.fromTextBox.Name = "fromTextBox";
			this.fromTextBox.Size = new System.Drawing.Size(70, 20);
			this.fromTextBox.TabIndex = 1;
			this.fromTextBox.Text = "0";
			this.fromTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 41);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(52, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "To [nm]:";
			// 
			// toTextBox
			// 
			this.toTextBox.CheckMinMax = false;
			this.toTextBox.Location = new System.Drawing.Point(90, 38);
			this.toTextBox.Name = "toTextBox";
			this.toTextBox.Size = new System.Drawing.Size(70, 20);
			this.toTextBox.TabIndex = 3;
			this.toTextBox.Text = "0";
			this.toTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 67);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(58, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "Step [nm]:";
			// 
			// stepTextBox
			// 
			this.stepTextBox.CheckMinMax = false;
			this.stepTextBox.Location = new System.Drawing.Point(90, 64);
			this.stepTextBox.Name = "stepTextBox";
			this.stepTextBox.Size = new System.Drawing.Size(70, 20);
			this.stepTextBox.TabIndex = 5;
			this.stepTextBox.Text = "1";
			this.stepTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.stepTextBox.Value = 1F;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(12, 98);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(70, 23);
			this.okButton.TabIndex = 6;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(90, 98);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(70, 23);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// NewWavelengthScaleForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(174, 134);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.stepTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.toTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.fromTextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewWavelengthScaleForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Wavelength scale";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewWavelengthScaleForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
