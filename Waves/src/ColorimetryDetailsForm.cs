using System;
using System.Drawing;
using ScienceKit;
using SpectrumKit;
using System.Windows.Forms;

namespace Waves
{
	/// <summary>
	/// Lists the colour figures of the selected spectrum under the current colorimetry settings,
	/// above a patch of its colour.
	/// </summary>
	public class ColorimetryDetailsForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel colorPanel;
		private System.Windows.Forms.ListView figuresListView;
		private System.Windows.Forms.ColumnHeader nameColumnHeader;
		private System.Windows.Forms.ColumnHeader valueColumnHeader;
		private SpectraSet dataSet;

		public ColorimetryDetailsForm() {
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

		/// <summary>
		/// The first fill happens here, because UpdateDisplay does nothing while the form is
		/// hidden.
		/// </summary>
		void ColorimetryDetailsForm_Shown(object sender, EventArgs e) {
			UpdateDisplay();
		}

		private void AddFigure(string name, string value) {
			figuresListView.Items.Add(new ListViewItem(new string[] { name, value }));
		}

		private static string Format(double value) {
			return NumberConversion.FormatFloat((float)value, 6);
		}

		public void UpdateDisplay() {
			if (!Visible) return;
			// Paired with EndUpdate in the finally block, so the list repaints after the early
			// return and after errors too.
			figuresListView.BeginUpdate();
			figuresListView.Items.Clear();
			// The patch is reset first and coloured only at the end, so no selection or an error
			// leaves it neutral instead of showing a previous spectrum.
			colorPanel.BackColor = SystemColors.Control;
			try {
				if (dataSet.Count == 0 || dataSet.SelectedIndex < 0) {
					AddFigure(dataSet.Count == 0 ? "No spectrum in list." : "No spectrum selected.", "");
					return;
				}
				Spectrum sp = dataSet.Items[dataSet.SelectedIndex];
				Colorimetry c = sp.Colors;
				// One scale serves all three channels: with a range of 255, a value of 0.5 shows
				// as 127.5.
				float rgbRange = Properties.Settings.Default.RGBDisplayRange;
				AddFigure("Spectrum", sp.Name);
				// Any observer setting other than CIE31 is labelled as the 10° observer.
				AddFigure("Observer", SpectrumSettings.ColorFuncs == ColorFunctions.CIE31 ? "CIE 1931 2°" : "CIE 1964 10°");
				// The table is indexed by the enum's integer value, so its order must follow the
				// ReferenceWhite enum.
				AddFigure("Reference white", "CIE " + ColorimetryTables.IlluminantName[(int)SpectrumSettings.ReferenceWhite]);
				AddFigure("X", Format(c.X));
				AddFigure("Y", Format(c.Y));
				AddFigure("Z", Format(c.Z));
				AddFigure("x", c.ChromaX.ToString("0.0000"));
				AddFigure("y", c.ChromaY.ToString("0.0000"));
				AddFigure("L*", c.Lab_L.ToString("0.00"));
				AddFigure("a*", c.Lab_a.ToString("0.00"));
				AddFigure("b*", c.Lab_b.ToString("0.00"));
				AddFigure("C*", c.Lab_C.ToString("0.00"));
				AddFigure("h", c.Lab_H.ToString("0.00") + " °");
				// RGB figures run from 0 to the RGBDisplayRange setting, e.g. 0 to 255.
				AddFigure("R (" + SpectrumSettings.RgbSpace + ")", (c.RGB_R * rgbRange).ToString("0.0"));
				AddFigure("G (" + SpectrumSettings.RgbSpace + ")", (c.RGB_G * rgbRange).ToString("0.0"));
				AddFigure("B (" + SpectrumSettings.RgbSpace + ")", (c.RGB_B * rgbRange).ToString("0.0"));
				AddFigure("Color temperature", c.ColorTemperature.ToString("0") + " K");
				// Flux needs a power spectrum and illuminance an irradiance spectrum.
				if (sp.IntensityUnit == IntensityUnits.nWnm)
					AddFigure("Luminous flux", NumberConversion.FormatFloatEngUnits((float)c.LuminousFlux) + "lm");
				if (sp.IntensityUnitIsIrradiance)
					AddFigure("Illuminance", NumberConversion.FormatFloatEngUnits((float)c.Illuminance) + "lx");
				colorPanel.BackColor = WavelengthData.GetScreenColorFromXY(c.ChromaX, c.ChromaY);
			} catch (Exception x) {
				// Any error is listed in place of the figures.
				AddFigure(x.Message, "");
			} finally {
				figuresListView.EndUpdate();
			}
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
			this.colorPanel = new System.Windows.Forms.Panel();
			this.figuresListView = new System.Windows.Forms.ListView();
			this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.valueColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// colorPanel
			// 
			this.colorPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.colorPanel.Location = new System.Drawing.Point(0, 0);
			this.colorPanel.Name = "colorPanel";
			this.colorPanel.Size = new System.Drawing.Size(264, 30);
			this.colorPanel.TabIndex = 0;
			// 
			// figuresListView
			// 
			this.figuresListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.nameColumnHeader,
			this.valueColumnHeader});
			this.figuresListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.figuresListView.FullRowSelect = true;
			this.figuresListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.figuresListView.Location = new System.Drawing.Point(0, 30);
			this.figuresListView.Name = "figuresListView";
			this.figuresListView.Size = new System.Drawing.Size(264, 372);
			this.figuresListView.TabIndex = 1;
			this.figuresListView.View = System.Windows.Forms.View.Details;
			// 
			// nameColumnHeader
			// 
			this.nameColumnHeader.Text = "Quantity";
			this.nameColumnHeader.Width = 120;
			// 
			// valueColumnHeader
			// 
			this.valueColumnHeader.Text = "Value";
			this.valueColumnHeader.Width = 120;
			// 
			// ColorimetryDetailsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(264, 402);
			this.Controls.Add(this.figuresListView);
			this.Controls.Add(this.colorPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "ColorimetryDetailsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Colorimetry";
			this.Shown += new System.EventHandler(this.ColorimetryDetailsForm_Shown);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
