using System;
using System.Drawing;
using ScienceKit;
using SpectrumKit;
using System.Windows.Forms;

namespace Waves
{
	/// <summary>
	/// Overlays the strongest peak of each checked spectrum and of the selected one, each scaled
	/// to its own height and centred on its own position, so that their shapes can be compared.
	/// </summary>
	public class PeakShapeDiagramForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private ScienceKit.DiagramControl diagram;
		private SpectraSet dataSet;

		public PeakShapeDiagramForm() {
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

		public void UpdateDisplay() {
			if (!Visible) return;
			diagram.Start();
			string annotation = "";
			try {
				if (dataSet.Count == 0) {
					annotation = "No spectrum in list.";
					return;
				}
				// The x range is twice the widest peak on each side; without any width, 10 nm.
				float halfRange = 0;
				int numPeaks = 0;
				for (int i = 0; i < dataSet.Count; i++) {
					if (!dataSet.Checked[i] && i != dataSet.SelectedIndex) continue;
					Spectrum sp = dataSet.Items[i];
					if (sp.StrongestPeak < 0) continue;
					halfRange = Math.Max(halfRange, 2 * (float)Math.Abs(sp.GetPeakWidth_nm(sp.StrongestPeak)));
					numPeaks++;
				}
				if (numPeaks == 0) {
					annotation = "No peaks found.";
					return;
				}
				if (halfRange == 0) halfRange = 10;
				diagram.MinX = -halfRange;
				diagram.MaxX = halfRange;
				diagram.MinY = -0.1f;
				diagram.MaxY = 1.1f;
				diagram.Start();
				diagram.DrawGrid();
				diagram.DrawHorizontalLine((float)SpectrumSettings.PeakWidthHeight, Pens.LightBlue);
				for (int i = 0; i < dataSet.Count; i++) {
					if (!dataSet.Checked[i] && i != dataSet.SelectedIndex) continue;
					Spectrum sp = dataSet.Items[i];
					int peak = sp.StrongestPeak;
					if (peak < 0) continue;
					double center = sp.Lambdas.GetLambdaFromPixel(sp.PeakPosIndex[peak]);
					double height = sp.PeakHeight[peak];
					double[] x = new double[sp.Length];
					double[] y = new double[sp.Length];
					int n = 0;
					for (int j = 0; j < sp.Length; j++) {
						double dx = sp.Lambdas.Lambda[j] - center;
						if (dx < -halfRange || dx > halfRange) continue;
						x[n] = dx;
						y[n] = sp.Value[j] / height;
						n++;
					}
					Pen pen = new Pen(sp.DiagrColor.IsEmpty ? Color.Black : sp.DiagrColor);
					diagram.DrawLinesFromArray(pen, x, y, 0, n, CurveStyle.Lines);
					pen.Dispose();
				}
				diagram.DrawAxes();
			} catch (Exception x) {
				annotation = x.Message;
			} finally {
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
			this.diagram.AxisLabelX = "Distance from peak [nm]";
			this.diagram.AxisLabelY = "Relative height";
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
			this.diagram.MinX = -1F;
			this.diagram.MinY = 0F;
			this.diagram.Name = "diagram";
			this.diagram.Size = new System.Drawing.Size(384, 262);
			this.diagram.TabIndex = 1;
			this.diagram.TabStop = false;
			// 
			// PeakShapeDiagramForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(384, 262);
			this.Controls.Add(this.diagram);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "PeakShapeDiagramForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Peak shape";
			this.Shown += new System.EventHandler(this.UpdateDiagram);
			this.SizeChanged += new System.EventHandler(this.UpdateDiagram);
			((System.ComponentModel.ISupportInitialize)(this.diagram)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
