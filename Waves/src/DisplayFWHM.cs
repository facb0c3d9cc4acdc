using System;
using System.Drawing;
using ScienceKit;
using SpectrumKit;
using System.Windows.Forms;

namespace Waves
{
	/// <summary>
	/// Plots the peak widths (FWHM) against the peak wavelengths of the checked spectra and the
	/// selected one.
	/// </summary>
	public class DisplayFWHM : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private ScienceKit.DiagramControl diagram;
		private SpectraSet dataSet;

		public DisplayFWHM() {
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

		void UpdateDiagram(object sender, EventArgs e) {
			UpdateDisplay();
		}

		/// <summary>
		/// The widths are those of the peak finder (Spectrum.GetPeakWidth_nm), measured at
		/// PeakWidthHeight times the peak height. A width found on one side only is shown as its
		/// doubled half width.
		/// </summary>
		public void UpdateDisplay() {
			if (!Visible) return;
			// Started before any checks, so the label and Finish in the finally block always have
			// a started diagram.
			diagram.Start();
			string annotation = "";
			try {
				if (dataSet.Count == 0) {
					annotation = "No spectrum in list.";
					return;
				}
				float maxWidth = 0;
				int numPeaks = 0;
				for (int i = 0; i < dataSet.Count; i++) {
					// Checked spectra plus the selected one, even when it is unchecked; this first
					// pass only sizes the Y axis.
					if (!dataSet.Checked[i] && i != dataSet.SelectedIndex) continue;
					Spectrum sp = dataSet.Items[i];
					for (int p = 0; p < sp.PeakCount; p++) {
						maxWidth = Math.Max(maxWidth, (float)Math.Abs(sp.GetPeakWidth_nm(p)));
						numPeaks++;
					}
				}
				if (numPeaks == 0) {
					annotation = "No peaks found.";
					return;
				}
				diagram.MinX = (float)dataSet.Lambdas.Minimum;
				diagram.MaxX = (float)dataSet.Lambdas.Maximum;
				diagram.MinY = 0;
				// This leaves 10% headroom: a widest peak of 4 nm gives an axis up to 4.4 nm, and
				// all-zero widths give 0 to 1.
				diagram.MaxY = maxWidth > 0 ? maxWidth * 1.1f : 1;
				diagram.Start();
				diagram.DrawGrid();
				for (int i = 0; i < dataSet.Count; i++) {
					if (!dataSet.Checked[i] && i != dataSet.SelectedIndex) continue;
					Spectrum sp = dataSet.Items[i];
					Brush brush = new SolidBrush(sp.DiagrColor.IsEmpty ? Color.Black : sp.DiagrColor);
					double sum = 0;
					int n = 0;
					for (int p = 0; p < sp.PeakCount; p++) {
						double width = Math.Abs(sp.GetPeakWidth_nm(p));
						// A width of 0 means that neither edge was found.
						if (width == 0) continue;
						// The X position uses the spectrum's own wavelength scale at the peak
						// pixel.
						diagram.DrawPoint(brush, (float)sp.Lambdas.GetLambdaFromPixel(sp.PeakPosIndex[p]), (float)width);
						sum += width;
						n++;
					}
					brush.Dispose();
					// Example: widths of 1.5 and 2.5 nm give "Average FWHM: 2.00 nm".
					if (i == dataSet.SelectedIndex && n > 0)
						annotation = sp.Name + ": " + n + " peaks, average FWHM: " + (sum / n).ToString("0.00") + " nm";
				}
				diagram.DrawAxes();
			} catch (Exception x) {
				annotation = x.Message;
			} finally {
				// Drawn in finally so messages from the early returns and from exceptions appear
				// too.
				if (annotation != "")
					diagram.DrawLabel(
						Brushes.Black,
						diagram.MinX, diagram.MaxY,
						20, 20,
						LabelPosition.TopLeft,
						LabelOrientation.Horizontal,
						annotation
					);
				diagram.Finish();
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
			this.diagram = new ScienceKit.DiagramControl();
			((System.ComponentModel.ISupportInitialize)(this.diagram)).BeginInit();
			this.SuspendLayout();
			// 
			// diagram
			// 
			this.diagram.AxisColor = System.Drawing.Color.Black;
			this.diagram.AxisLabelX = "Wavelength [nm]";
			this.diagram.AxisLabelY = "FWHM [nm]";
			this.diagram.BorderBottom = 40;
			this.diagram.BorderLeft = 50;
			this.diagram.BorderRight = 10;
			this.diagram.BorderTop = 10;
			this.diagram.DiagramColor = System.Drawing.Color.White;
			this.diagram.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.diagram.Dock = System.Windows.Forms.DockStyle.Fill;
			this.diagram.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
			this.diagram.Location = new System.Drawing.Point(0, 0);
			this.diagram.MaxX = 1F;
			this.diagram.MaxY = 1F;
			this.diagram.MinX = 0F;
			this.diagram.MinY = 0F;
			this.diagram.Name = "diagram";
			this.diagram.Size = new System.Drawing.Size(384, 262);
			this.diagram.TabIndex = 1;
			this.diagram.TabStop = false;
			// 
			// DisplayFWHM
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(384, 262);
			this.Controls.Add(this.diagram);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "DisplayFWHM";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Peak widths (FWHM)";
			this.Shown += new System.EventHandler(this.UpdateDiagram);
			this.SizeChanged += new System.EventHandler(this.UpdateDiagram);
			((System.ComponentModel.ISupportInitialize)(this.diagram)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
