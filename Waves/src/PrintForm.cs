using System;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Waves
{
	/// <summary>
	/// Chooses the printer and the page orientation of the document, and whether and where the
	/// legend is printed. The caller prints after OK.
	/// </summary>
	public class PrintForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox printerComboBox;
		private System.Windows.Forms.RadioButton landscapeRadioButton;
		private System.Windows.Forms.RadioButton portraitRadioButton;
		private System.Windows.Forms.CheckBox legendCheckBox;
		private System.Windows.Forms.CheckBox legendOnLeftCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private PrintDocument document;

		public PrintForm() {
			InitializeComponent();
			foreach (string printer in PrinterSettings.InstalledPrinters)
				printerComboBox.Items.Add(printer);
			legendCheckBox.Checked = Properties.Settings.Default.PrintLegend;
			legendOnLeftCheckBox.Checked = Properties.Settings.Default.PrintLegendOnLeft;
		}

		public PrintDocument Document {
			get { return document; }
			set {
				document = value;
				printerComboBox.SelectedIndex = printerComboBox.Items.IndexOf(document.PrinterSettings.PrinterName);
				// Page settings can be read only for an installed printer; without one the dialog
				// keeps landscape, and OK reports the missing printer.
				if (printerComboBox.SelectedIndex >= 0)
					portraitRadioButton.Checked = !document.DefaultPageSettings.Landscape;
			}
		}

		/// <summary>
		/// The legend is printed beside the diagram only in landscape, so its side matters only
		/// there.
		/// </summary>
		private void layout_CheckedChanged(object sender, EventArgs e) {
			legendCheckBox.Enabled = landscapeRadioButton.Checked;
			legendOnLeftCheckBox.Enabled = landscapeRadioButton.Checked && legendCheckBox.Checked;
		}

		private void PrintForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (DialogResult != DialogResult.OK)
				return;
			if (printerComboBox.SelectedIndex < 0) {
				MessageBox.Show("No printer is selected.", "Can't print", MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
				return;
			}
			document.PrinterSettings.PrinterName = printerComboBox.Text;
			document.DefaultPageSettings.Landscape = landscapeRadioButton.Checked;
			Properties.Settings.Default.PrintLegend = legendCheckBox.Checked;
			Properties.Settings.Default.PrintLegendOnLeft = legendOnLeftCheckBox.Checked;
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
			this.printerComboBox = new System.Windows.Forms.ComboBox();
			this.landscapeRadioButton = new System.Windows.Forms.RadioButton();
			this.portraitRadioButton = new System.Windows.Forms.RadioButton();
			this.legendCheckBox = new System.Windows.Forms.CheckBox();
			this.legendOnLeftCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Printer:";
			// 
			// printerComboBox
			// 
			this.printerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.printerComboBox.Location = new System.Drawing.Point(70, 12);
			this.printerComboBox.Name = "printerComboBox";
			this.printerComboBox.Size = new System.Drawing.Size(220, 21);
			this.printerComboBox.TabIndex = 1;
			// 
			// landscapeRadioButton
			// 
			this.landscapeRadioButton.AutoSize = true;
			this.landscapeRadioButton.Checked = true;
			this.landscapeRadioButton.Location = new System.Drawing.Point(15, 45);
			this.landscapeRadioButton.Name = "landscapeRadioButton";
			this.landscapeRadioButton.Size = new System.Drawing.Size(190, 17);
			this.landscapeRadioButton.TabIndex = 2;
			this.landscapeRadioButton.Text = "Landscape: diagram on full page";
			this.landscapeRadioButton.CheckedChanged += new System.EventHandler(this.layout_CheckedChanged);
			// 
			// portraitRadioButton
			// 
			this.portraitRadioButton.AutoSize = true;
			this.portraitRadioButton.Location = new System.Drawing.Point(15, 68);
			this.portraitRadioButton.Name = "portraitRadioButton";
			this.portraitRadioButton.Size = new System.Drawing.Size(190, 17);
			this.portraitRadioButton.TabIndex = 3;
			this.portraitRadioButton.Text = "Portrait: diagram and table";
			// 
			// legendCheckBox
			// 
			this.legendCheckBox.AutoSize = true;
			this.legendCheckBox.Location = new System.Drawing.Point(35, 95);
			this.legendCheckBox.Name = "legendCheckBox";
			this.legendCheckBox.Size = new System.Drawing.Size(90, 17);
			this.legendCheckBox.TabIndex = 4;
			this.legendCheckBox.Text = "Print legend";
			this.legendCheckBox.CheckedChanged += new System.EventHandler(this.layout_CheckedChanged);
			// 
			// legendOnLeftCheckBox
			// 
			this.legendOnLeftCheckBox.AutoSize = true;
			this.legendOnLeftCheckBox.Location = new System.Drawing.Point(35, 118);
			this.legendOnLeftCheckBox.Name = "legendOnLeftCheckBox";
			this.legendOnLeftCheckBox.Size = new System.Drawing.Size(120, 17);
			this.legendOnLeftCheckBox.TabIndex = 5;
			this.legendOnLeftCheckBox.Text = "Legend on the left";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(134, 148);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 6;
			this.okButton.Text = "Print";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(215, 148);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// PrintForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(304, 183);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.legendOnLeftCheckBox);
			this.Controls.Add(this.legendCheckBox);
			this.Controls.Add(this.portraitRadioButton);
			this.Controls.Add(this.landscapeRadioButton);
			this.Controls.Add(this.printerComboBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrintForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Print";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PrintForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
