/*
 * Shows a histogram of the selected spectrum's values in a tool window that redraws itself when
 * first shown and on every resize. UpdateDisplay sorts the values into one bin per pixel column of
 * the plot area. It draws the mean and ±1σ and ±3σ lines, a Gaussian curve and the bars. A
 * top-left label gives the share of samples outside both ranges, or a status or exception message.
 * DataSet must be assigned before the form is shown, because every redraw reads it.
 */
using System;
using System.Data;
using System.Drawing;
using ScienceKit;
using SpectrumKit;
using System.Windows.Forms;

namespace Waves
{
	public class HistogramForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private ScienceKit.DiagramControl diagram;
		private SpectraSet dataSet;

		public HistogramForm() {
			//
			// Required for Windows Form Designer support
			//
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
		/// Handler for the Shown and SizeChanged events, so a resize re-bins to the new pixel
		/// width.
		/// </summary>
		void UpdateDiagram(object sender, EventArgs e) {
			UpdateDisplay();
		}

		public void UpdateDisplay() {
			// Hidden forms skip drawing; the Shown event supplies the first real draw.
			if (!Visible) return;
			diagram.Start();
			string annotation = "";
			try {
				if (dataSet.Count == 0) {
					annotation = "No spectrum in list.";
					return;
				}
				if (dataSet.SelectedIndex < 0) {
					annotation = "No spectrum selected.";
					return;
				}
				Spectrum sp = dataSet.Items[dataSet.SelectedIndex];
				float fullRange = (float)(sp.ValueMax - sp.ValueMin);
				// One bin per pixel column inside the borders, e.g. the default width 284 gives
				// 284 - 40 - 10 - 1 = 233 bins.
				int numBins = (int)(diagram.Width - diagram.BorderLeft - diagram.BorderRight - 1);
				if (numBins <= 0) return;
				// The 1.00001 factor keeps ValueMax inside the array: its position is numBins /
				// 1.00001, just below numBins, so it floors to the last index.
				float itemSize = fullRange * 1.00001f / numBins;
				diagram.MinX = (float)sp.ValueMin;
				diagram.MaxX = (float)sp.ValueMax;
				// If all values are equal, fullRange is 0, so a bin width of 1 avoids dividing by
				// zero and puts every sample in bin 0.
				if (itemSize == 0) itemSize = 1;
				int[] intens = new int[numBins];
				for (int i = 0; i < sp.Length; i++) {
					double position = (sp.Value[i] - sp.ValueMin) / itemSize;
					intens[(int)System.Math.Floor(position)]++;
				}
				diagram.MinY = 0;
				int maxY = 0;
				for (int i = 0; i < numBins; i++)
					if (intens[i] > maxY) maxY = intens[i];
				// Adds 10 counts of headroom above the tallest bar.
				diagram.MaxY = maxY + 10;
				diagram.Start();
				//first, the stddev bars
				float stdMin = (float)(sp.Average - sp.StandardDeviation);
				float stdMax = (float)(sp.Average + sp.StandardDeviation);
				float stdMin3 = (float)(sp.Average - 3 * sp.StandardDeviation);
				float stdMax3 = (float)(sp.Average + 3 * sp.StandardDeviation);
				int num = 0, num3 = 0;
				diagram.DrawVerticalLine((float)sp.Average, Pens.Blue);
				diagram.DrawVerticalLine(stdMin, Pens.Blue);
				diagram.DrawVerticalLine(stdMax, Pens.Blue);
				diagram.DrawVerticalLine(stdMin3, Pens.LightBlue);
				diagram.DrawVerticalLine(stdMax3, Pens.LightBlue);
				// Bars and curve points sit at bin centres, half a bin width above each bin's
				// lower edge.
				float x0 = (float)sp.ValueMin + itemSize / 2;
				//the gauss
				float[] bx = new float[numBins];
				float[] by = new float[numBins];
				float av = (float)sp.Average;
				// Twice the variance, so the curve is exp(-(x-mean)²/2σ²) scaled to peak at the
				// tallest bar's height over the mean.
				float str2 = (float)(2 * sp.StandardDeviation * sp.StandardDeviation);
				for (int i = 0; i < numBins; i++) {
					bx[i] = i * itemSize + x0;
					by[i] = maxY * (float)System.Math.Exp(-((bx[i] - av) * (bx[i] - av)) / str2);
				}
				diagram.DrawLinesFromArray(Pens.Salmon, bx, by, 0, numBins, CurveStyle.Line);
				//the intensity bars
				for (int i = 0; i < numBins; i++) {
					float x = i * itemSize + x0;
					int y = intens[i];
					diagram.DrawLine(Pens.Maroon, x, 0, x, y);
					// Counts a bin's samples as inside a range when its centre falls inside, so
					// edge bins are counted whole.
					if (x >= stdMin && x <= stdMax) num += y;
					if (x >= stdMin3 && x <= stdMax3) num3 += y;
				}
				// Share of all samples outside ±1σ and outside ±3σ, e.g. 683 of 1000 inside ±1σ
				// gives "31.70 %".
				annotation =
					(100 - ((float)num / sp.Length) * 100).ToString("0.00") + " %" +
					"  " +
					(100 - ((float)num3 / sp.Length) * 100).ToString("0.00") + " %" +
					"  ";
				diagram.DrawAxes();
			} catch (Exception x) {
				annotation = x.Message;
			} finally {
				// Runs after early returns and exceptions too, so status and error text are drawn
				// and Finish is always called.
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
		/// <summary>
		/// This method is required for Windows Form Designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			this.diagram = new ScienceKit.DiagramControl();
			((System.ComponentModel.ISupportInitialize)(this.diagram)).BeginInit();
			this.SuspendLayout();
			// 
			// diagram
			// 
			this.diagram.AxisColor = System.Drawing.Color.Black;
			this.diagram.AxisLabelX = "Intensity";
			this.diagram.AxisLabelY = "FWHM [nm]";
			this.diagram.BorderBottom = 40;
			this.diagram.BorderLeft = 40;
			this.diagram.BorderRight = 10;
			this.diagram.BorderTop = 10;
			this.diagram.DiagramColor = System.Drawing.Color.White;
			this.diagram.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.diagram.Dock = System.Windows.Forms.DockStyle.Fill;
			this.diagram.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
			this.diagram.Location = new System.Drawing.Point(0, 0);
			this.diagram.LogX = false;
			this.diagram.LogY = false;
			this.diagram.MaxX = 1F;
			this.diagram.MaxY = 1F;
			this.diagram.MinX = -1F;
			this.diagram.MinY = -1F;
			this.diagram.Name = "diagram";
			this.diagram.Size = new System.Drawing.Size(284, 262);
			this.diagram.TabIndex = 1;
			this.diagram.TabStop = false;
			// 
			// HistogramForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.Controls.Add(this.diagram);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "HistogramForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Histogram";
			this.Shown += new System.EventHandler(this.UpdateDiagram);
			this.SizeChanged += new System.EventHandler(this.UpdateDiagram);
			((System.ComponentModel.ISupportInitialize)(this.diagram)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
