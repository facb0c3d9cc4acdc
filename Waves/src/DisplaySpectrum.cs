using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PdfSharp.Drawing;
using ScienceKit;
using SpectrumKit;

namespace Waves
{
	/// <summary>
	/// The main diagram: the checked spectra of the data set with their peaks and peak widths, the
	/// wavelength selection and the marker lines. Dragging with the mouse in the plot selects a
	/// wavelength range and a click removes it; dragging along an axis shifts or scales that axis,
	/// and the autoscale button fits both axes to the data again.
	/// </summary>
	public class DisplaySpectrum : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private ScienceKit.DiagramControl diagram;
		private System.Windows.Forms.Panel topPanel;
		public System.Windows.Forms.CheckBox showPeaksCheckBox;
		public System.Windows.Forms.CheckBox showPeakWidthsCheckBox;
		private System.Windows.Forms.Label smoothingLabel;
		public System.Windows.Forms.NumericUpDown SmoothingNumericUpDown;
		private System.Windows.Forms.Button autoscaleButton;
		private System.Windows.Forms.ToolTip toolTip1;

		private SpectraSet dataSet;
		// The axes follow the data until the user drags one of them.
		private bool autoScale = true;
		private bool ramanOrientationNegative;
		private List<double> lineWavelengths = new List<double>();
		private List<string> lineLabels = new List<string>();
		// Wavelength where a selection drag started; NaN while no drag is going on.
		private float selectionAnchor = float.NaN;
		private Form loupeForm;
		private DiagramControl loupeDiagram;
		private float loupeCenter = float.NaN;
		// Colours for spectra that have none of their own.
		private static readonly Color[] defaultColors = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Magenta, Color.Teal, Color.Brown, Color.Black };

		public DisplaySpectrum()
		{
			InitializeComponent();
		}

		public SpectraSet DataSet
		{
			get { return dataSet; }
			set
			{
				if (dataSet != null)
				{
					dataSet.SomethingChanged -= new EventHandler(DataChanged);
					dataSet.LastItemChanged -= new EventHandler(DataChanged);
					dataSet.CheckedChanged -= new EventHandler(DataChanged);
					dataSet.SelectedIndexChanged -= new EventHandler(DataChanged);
					dataSet.SelectionChanged -= new EventHandler(DataChanged);
				}
				dataSet = value;
				if (dataSet != null)
				{
					dataSet.SomethingChanged += new EventHandler(DataChanged);
					dataSet.LastItemChanged += new EventHandler(DataChanged);
					dataSet.CheckedChanged += new EventHandler(DataChanged);
					dataSet.SelectedIndexChanged += new EventHandler(DataChanged);
					dataSet.SelectionChanged += new EventHandler(DataChanged);
				}
				UpdateDisplay();
			}
		}

		/// <summary>
		/// Sign of the Raman shift in the peak labels: false gives Stokes lines positive shifts.
		/// </summary>
		public bool RamanOrientationNegative
		{
			get { return ramanOrientationNegative; }
			set
			{
				ramanOrientationNegative = value;
				UpdateDisplay();
			}
		}

		public void ClearLines()
		{
			lineWavelengths.Clear();
			lineLabels.Clear();
			UpdateDisplay();
		}

		/// <summary>
		/// Adds a marker line at a wavelength in nm, labelled at the top of the plot.
		/// </summary>
		public void AddVerticalLine(double wavelength, string label)
		{
			lineWavelengths.Add(wavelength);
			lineLabels.Add(label);
			UpdateDisplay();
		}

		/// <summary>
		/// Shows a small window that magnifies the diagram tenfold around the mouse position.
		/// </summary>
		public void ShowLoupe()
		{
			if (loupeForm == null)
			{
				loupeDiagram = new DiagramControl();
				loupeDiagram.Dock = DockStyle.Fill;
				loupeDiagram.BackColor = Color.White;
				loupeDiagram.SizeChanged += new EventHandler(loupeDiagram_SizeChanged);
				loupeForm = new Form();
				loupeForm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
				loupeForm.ShowInTaskbar = false;
				loupeForm.ClientSize = new Size(300, 220);
				loupeForm.Text = "Loupe";
				loupeForm.Controls.Add(loupeDiagram);
				loupeForm.Owner = FindForm();
				// Closing only hides the window, so the next call shows it again.
				loupeForm.FormClosing += new FormClosingEventHandler(loupeForm_FormClosing);
			}
			loupeForm.Show();
			UpdateLoupe();
		}

		/// <summary>
		/// Draws the diagram as shown onto g, within g's clip bounds, with title above it and the
		/// watermark logo in the top right corner of the plot if asked. The returned diagram gives
		/// the margins and the font that were used.
		/// </summary>
		public DiagramControl DrawDiagramToGraphics(Graphics g, Font f, string title, bool watermark)
		{
			DiagramControlGraphic d = new DiagramControlGraphic();
			CopyLayout(d, f);
			SetBorders(d, g);
			float lineHeight = g.MeasureString("M", f).Height;
			if (!string.IsNullOrEmpty(title))
				d.BorderTop += lineHeight;
			d.Start(g);
			DrawSpectra(d);
			float width = g.ClipBounds.Width;
			if (!string.IsNullOrEmpty(title))
				g.DrawString(title, f, Brushes.Black, d.BorderLeft, 2);
			if (watermark)
			{
				Bitmap logo = Properties.Resources.ExportLogo;
				float h = width / 14, w = h * logo.Width / logo.Height;
				g.DrawImage(logo, width - d.BorderRight - 10 - w, d.BorderTop + 10, w, h);
			}
			d.Finish();
			return d;
		}

		/// <summary>
		/// Saves the diagram as shown to a one-page PDF file of the given size in mm, with the
		/// watermark logo in the top right corner of the plot if asked.
		/// </summary>
		public void DrawDiagramToPDF(string filename, float widthMM, float heightMM, bool watermark)
		{
			DiagramControlPDF d = new DiagramControlPDF();
			CopyLayout(d, diagram.DiagramFont);
			// The PDF is drawn in points.
			SetBorders(d, GraphicsUnit.Point);
			float width = widthMM * 72 / 25.4f;
			d.Start(width, heightMM * 72 / 25.4f);
			DrawSpectra(d);
			if (watermark)
			{
				Bitmap logo = Properties.Resources.ExportLogo;
				MemoryStream stream = new MemoryStream();
				logo.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				stream.Position = 0;
				XImage image = XImage.FromStream(stream);
				double h = width / 14, w = h * logo.Width / logo.Height;
				d.XGraphics.DrawImage(image, width - d.BorderRight - 10 - w, d.BorderTop + 10, w, h);
			}
			d.FinishPDF(filename);
		}

		private void DataChanged(object sender, EventArgs e)
		{
			UpdateDisplay();
		}

		private void UpdateDisplay(object sender, EventArgs e)
		{
			UpdateDisplay();
		}

		private void UpdateDisplay()
		{
			if (autoScale)
				AutoScale();
			diagram.Start();
			DrawSpectra(diagram);
			diagram.Finish();
			if (loupeForm != null && loupeForm.Visible)
				UpdateLoupe();
		}

		private void UpdateLoupe()
		{
			float halfWidth = (diagram.MaxX - diagram.MinX) / 20;
			if (float.IsNaN(loupeCenter))
				loupeCenter = (diagram.MinX + diagram.MaxX) / 2;
			loupeDiagram.MinX = loupeCenter - halfWidth;
			loupeDiagram.MaxX = loupeCenter + halfWidth;
			AutoScaleY(loupeDiagram);
			SetBorders(loupeDiagram, GraphicsUnit.Pixel);
			loupeDiagram.Start();
			DrawSpectra(loupeDiagram);
			loupeDiagram.Finish();
		}

		/// <summary>
		/// Fits the x axis to the wavelengths of the set and the y axis to the checked spectra.
		/// </summary>
		private void AutoScale()
		{
			if (dataSet != null && dataSet.Count > 0 && dataSet.Lambdas != null)
			{
				diagram.MinX = (float)dataSet.Lambdas.Minimum;
				diagram.MaxX = (float)dataSet.Lambdas.Maximum;
			}
			else
			{
				diagram.MinX = 300;
				diagram.MaxX = 1100;
			}
			if (diagram.MaxX <= diagram.MinX)
				diagram.MaxX = diagram.MinX + 1;
			AutoScaleY(diagram);
			SetBorders(diagram, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Fits the y axis of d to the checked spectra within its x range, from 0 or the lowest
		/// value below it to 5 % above the highest value.
		/// </summary>
		private void AutoScaleY(DiagramControl d)
		{
			double min = 0, max = double.MinValue;
			if (dataSet != null)
				for (int i = 0; i < dataSet.Count; i++)
				{
					if (!dataSet.Checked[i])
						continue;
					Spectrum sp = dataSet.Items[i];
					double[] values = DisplayValues(sp);
					for (int j = 0; j < sp.Length; j++)
					{
						double l = sp.Lambdas.Lambda[j];
						if (l < d.MinX || l > d.MaxX || double.IsNaN(values[j]) || double.IsInfinity(values[j]))
							continue;
						min = Math.Min(min, values[j]);
						max = Math.Max(max, values[j]);
					}
				}
			if (max <= min)
				max = min + 1;
			d.MinY = (float)min;
			d.MaxY = (float)(max + (max - min) * 0.05);
		}

		/// <summary>
		/// Gives an export diagram the axes, colours and titles of the screen diagram.
		/// </summary>
		private void CopyLayout(DiagramControl d, Font f)
		{
			d.MinX = diagram.MinX;
			d.MaxX = diagram.MaxX;
			d.MinY = diagram.MinY;
			d.MaxY = diagram.MaxY;
			d.AxisLabelX = diagram.AxisLabelX;
			d.AxisLabelY = diagram.AxisLabelY;
			d.AxisColor = diagram.AxisColor;
			d.GridColor = diagram.GridColor;
			d.DiagramColor = Color.White;
			d.BackColor = Color.White;
			d.DiagramFont = f;
		}

		private static void SetBorders(DiagramControl d, GraphicsUnit unit)
		{
			using (Bitmap bm = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bm))
			{
				g.PageUnit = unit;
				SetBorders(d, g);
			}
		}

		/// <summary>
		/// Sizes the margins of d for its font as g measures it: the tick labels and the axis
		/// titles.
		/// </summary>
		private static void SetBorders(DiagramControl d, Graphics g)
		{
			Font f = d.DiagramFont;
			float h = g.MeasureString("M", f).Height;
			string widest = (Math.Abs(d.MaxY) > Math.Abs(d.MinY) ? d.MaxY : d.MinY).ToString("0.000");
			d.BorderLeft = h + 9 + g.MeasureString(widest, f).Width;
			d.BorderBottom = Math.Max(40, h + 22);
			d.BorderTop = h / 2 + 4;
			d.BorderRight = g.MeasureString("0000.0", f).Width / 2 + 4;
		}

		/// <summary>
		/// Draws everything between Start and Finish of d: grid, selection, marker lines, the
		/// checked spectra and the axes, then the labels of lines, peaks and peak widths.
		/// </summary>
		private void DrawSpectra(DiagramControl d)
		{
			d.DrawGrid();
			if (dataSet == null || dataSet.Count == 0 || dataSet.Lambdas == null)
			{
				d.DrawAxes();
				return;
			}
			if (dataSet.SelectionStart >= 0)
				d.DrawSelectionBox((float)dataSet.SelectionStart, (float)dataSet.SelectionEnd);
			using (Pen linePen = new Pen(Color.Gray))
			{
				linePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				for (int i = 0; i < lineWavelengths.Count; i++)
					if (lineWavelengths[i] >= d.MinX && lineWavelengths[i] <= d.MaxX)
						d.DrawVerticalLine((float)lineWavelengths[i], linePen);
			}
			string unit = null;
			for (int i = 0; i < dataSet.Count; i++)
			{
				if (!dataSet.Checked[i])
					continue;
				Spectrum sp = dataSet.Items[i];
				using (Pen pen = new Pen(SpectrumColor(dataSet, i), i == dataSet.SelectedIndex ? 2 : 1))
					d.DrawLinesFromArray(pen, sp.Lambdas.Lambda, DisplayValues(sp), 0, sp.Length, CurveStyle.Lines);
				int u = (int)sp.IntensityUnit;
				string s = u >= 0 && u < Spectrum.intensityUnitDisplayStr.Length ? Spectrum.intensityUnitDisplayStr[u] : "Intensity";
				unit = unit == null || unit == s ? s : "Intensity";
			}
			d.AxisLabelY = unit ?? "Intensity";
			d.DrawAxes();

			for (int i = 0; i < lineWavelengths.Count; i++)
				if (lineLabels[i] != "" && lineWavelengths[i] >= d.MinX && lineWavelengths[i] <= d.MaxX)
					d.DrawLabel(Brushes.Gray, (float)lineWavelengths[i], d.MaxY, 2, 4, LabelPosition.BottomRight,
								LabelOrientation.Angled, lineLabels[i]);
			if (!showPeaksCheckBox.Checked && !showPeakWidthsCheckBox.Checked)
				return;
			dataSet.MetaData.CalcLightSourceWavelength();
			for (int i = 0; i < dataSet.Count; i++)
			{
				if (!dataSet.Checked[i])
					continue;
				Spectrum sp = dataSet.Items[i];
				using (Brush brush = new SolidBrush(SpectrumColor(dataSet, i)))
				using (Pen pen = new Pen(SpectrumColor(dataSet, i)))
					for (int p = 0; p < sp.PeakCount; p++)
					{
						float x = (float)sp.Lambdas.GetLambdaFromPixel(sp.PeakPosIndex[p]);
						float y = (float)sp.PeakHeight[p];
						if (x < d.MinX || x > d.MaxX || y > d.MaxY)
							continue;
						if (showPeaksCheckBox.Checked)
						{
							d.DrawPoint(brush, x, y);
							d.DrawLabel(brush, x, y, 0, -4, LabelPosition.Above, LabelOrientation.HorizontalCollMoveUp, PeakLabel(x));
						}
						if (showPeakWidthsCheckBox.Checked && sp.PeakWidthBeforeIndex[p] >= 0 && sp.PeakWidthAfterIndex[p] >= 0)
						{
							float yw = (float)(y * SpectrumSettings.PeakWidthHeight);
							float x1 = (float)sp.Lambdas.GetLambdaFromPixel(sp.PeakWidthBeforeIndex[p]);
							float x2 = (float)sp.Lambdas.GetLambdaFromPixel(sp.PeakWidthAfterIndex[p]);
							d.DrawLine(pen, x1, yw, x2, yw);
							d.DrawLabel(brush, x2, yw, 3, 0, LabelPosition.Right, LabelOrientation.Angled,
										sp.GetPeakWidth_nm(p).ToString("0.00") + " nm");
						}
					}
			}
		}

		/// <summary>
		/// The peak wavelength, and its Raman shift when the light source names its wavelength.
		/// </summary>
		private string PeakLabel(float wavelength)
		{
			string label = wavelength.ToString("0.0");
			double excitation = dataSet.MetaData.LightSourceWavelength;
			if (excitation > 0)
			{
				double shift = 1e7 / excitation - 1e7 / wavelength;
				if (ramanOrientationNegative)
					shift = -shift;
				label += " (" + shift.ToString("0") + " 1/cm)";
			}
			return label;
		}

		/// <summary>
		/// The colour of a spectrum in the diagram and the list.
		/// </summary>
		internal static Color SpectrumColor(SpectraSet set, int index)
		{
			Color c = set.Items[index].DiagrColor;
			// A spectrum keeps the colour it is first shown in, so printouts and files show it too.
			if (c.IsEmpty)
				set.Items[index].DiagrColor = c = defaultColors[index % defaultColors.Length];
			return c;
		}

		/// <summary>
		/// The values as drawn: smoothed by a moving average over SmoothingNumericUpDown points.
		/// </summary>
		private double[] DisplayValues(Spectrum sp)
		{
			int points = (int)SmoothingNumericUpDown.Value;
			if (points < 2)
				return sp.Value;
			// The clone gets a new Value array, so the spectrum itself stays as it is.
			Spectrum smoothed = (Spectrum)sp.Clone();
			smoothed.ApplySmoothing(points);
			return smoothed.Value;
		}

		private bool InPlotArea(MouseEventArgs e)
		{
			return e.X > diagram.BorderLeft && e.X < diagram.Width - diagram.BorderRight &&
				   e.Y > diagram.BorderTop && e.Y < diagram.Height - diagram.BorderBottom;
		}

		private void diagram_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && dataSet != null && InPlotArea(e))
				selectionAnchor = diagram.ScreenToCoordX(e.X);
		}

		private void diagram_MouseMove(object sender, MouseEventArgs e)
		{
			if (loupeForm != null && loupeForm.Visible && InPlotArea(e))
			{
				loupeCenter = diagram.ScreenToCoordX(e.X);
				UpdateLoupe();
			}
			if (float.IsNaN(selectionAnchor))
				return;
			float x = diagram.ScreenToCoordX(e.X);
			dataSet.SelectionEnd = Math.Max(selectionAnchor, x);
			dataSet.SelectionStart = Math.Min(selectionAnchor, x);
		}

		private void diagram_MouseUp(object sender, MouseEventArgs e)
		{
			if (float.IsNaN(selectionAnchor))
				return;
			// A click without dragging removes the selection.
			if (Math.Abs(diagram.CoordToScreenX(selectionAnchor) - e.X) < 3)
			{
				dataSet.SelectionStart = -1;
				dataSet.SelectionEnd = -1;
			}
			selectionAnchor = float.NaN;
		}

		private void diagram_AxisDragged(object sender, EventArgs e)
		{
			autoScale = false;
			UpdateDisplay();
		}

		private void autoscaleButton_Click(object sender, EventArgs e)
		{
			autoScale = true;
			UpdateDisplay();
		}

		private void loupeDiagram_SizeChanged(object sender, EventArgs e)
		{
			UpdateLoupe();
		}

		private void loupeForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				loupeForm.Hide();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
				if (loupeForm != null)
					loupeForm.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.diagram = new ScienceKit.DiagramControl();
			this.topPanel = new System.Windows.Forms.Panel();
			this.showPeaksCheckBox = new System.Windows.Forms.CheckBox();
			this.showPeakWidthsCheckBox = new System.Windows.Forms.CheckBox();
			this.smoothingLabel = new System.Windows.Forms.Label();
			this.SmoothingNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.autoscaleButton = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.topPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.SmoothingNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// diagram
			// 
			this.diagram.AxisColor = System.Drawing.Color.Black;
			this.diagram.AxisLabelX = "Wavelength [nm]";
			this.diagram.AxisLabelY = "Intensity";
			this.diagram.BackColor = System.Drawing.Color.White;
			this.diagram.DiagramColor = System.Drawing.Color.White;
			this.diagram.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.diagram.Dock = System.Windows.Forms.DockStyle.Fill;
			this.diagram.DragAxisX = ScienceKit.DiagramControl.DragAxisStyle.ShiftAndScale;
			this.diagram.DragAxisY = ScienceKit.DiagramControl.DragAxisStyle.ShiftAndScale;
			this.diagram.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
			this.diagram.Location = new System.Drawing.Point(0, 28);
			this.diagram.Name = "diagram";
			this.diagram.Size = new System.Drawing.Size(500, 322);
			this.diagram.TabIndex = 1;
			this.diagram.TabStop = false;
			this.diagram.AxisDraggedX += new System.EventHandler(this.diagram_AxisDragged);
			this.diagram.AxisDraggedY += new System.EventHandler(this.diagram_AxisDragged);
			this.diagram.SizeChanged += new System.EventHandler(this.UpdateDisplay);
			this.diagram.MouseDown += new System.Windows.Forms.MouseEventHandler(this.diagram_MouseDown);
			this.diagram.MouseMove += new System.Windows.Forms.MouseEventHandler(this.diagram_MouseMove);
			this.diagram.MouseUp += new System.Windows.Forms.MouseEventHandler(this.diagram_MouseUp);
			// 
			// topPanel
			// 
			this.topPanel.Controls.Add(this.showPeaksCheckBox);
			this.topPanel.Controls.Add(this.showPeakWidthsCheckBox);
			this.topPanel.Controls.Add(this.smoothingLabel);
			this.topPanel.Controls.Add(this.SmoothingNumericUpDown);
			this.topPanel.Controls.Add(this.autoscaleButton);
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(500, 28);
			this.topPanel.TabIndex = 0;
			// 
			// showPeaksCheckBox
			// 
			this.showPeaksCheckBox.AutoSize = true;
			this.showPeaksCheckBox.Location = new System.Drawing.Point(6, 5);
			this.showPeaksCheckBox.Name = "showPeaksCheckBox";
			this.showPeaksCheckBox.Size = new System.Drawing.Size(56, 17);
			this.showPeaksCheckBox.TabIndex = 0;
			this.showPeaksCheckBox.Text = "Peaks";
			this.showPeaksCheckBox.UseVisualStyleBackColor = true;
			this.showPeaksCheckBox.CheckedChanged += new System.EventHandler(this.UpdateDisplay);
			// 
			// showPeakWidthsCheckBox
			// 
			this.showPeakWidthsCheckBox.AutoSize = true;
			this.showPeakWidthsCheckBox.Location = new System.Drawing.Point(72, 5);
			this.showPeakWidthsCheckBox.Name = "showPeakWidthsCheckBox";
			this.showPeakWidthsCheckBox.Size = new System.Drawing.Size(88, 17);
			this.showPeakWidthsCheckBox.TabIndex = 1;
			this.showPeakWidthsCheckBox.Text = "Peak widths";
			this.showPeakWidthsCheckBox.UseVisualStyleBackColor = true;
			this.showPeakWidthsCheckBox.CheckedChanged += new System.EventHandler(this.UpdateDisplay);
			// 
			// smoothingLabel
			// 
			this.smoothingLabel.AutoSize = true;
			this.smoothingLabel.Location = new System.Drawing.Point(172, 6);
			this.smoothingLabel.Name = "smoothingLabel";
			this.smoothingLabel.Size = new System.Drawing.Size(60, 13);
			this.smoothingLabel.TabIndex = 2;
			this.smoothingLabel.Text = "Smoothing:";
			// 
			// SmoothingNumericUpDown
			// 
			this.SmoothingNumericUpDown.Location = new System.Drawing.Point(236, 3);
			this.SmoothingNumericUpDown.Maximum = new decimal(new int[] {
			99,
			0,
			0,
			0});
			this.SmoothingNumericUpDown.Name = "SmoothingNumericUpDown";
			this.SmoothingNumericUpDown.Size = new System.Drawing.Size(46, 20);
			this.SmoothingNumericUpDown.TabIndex = 3;
			this.toolTip1.SetToolTip(this.SmoothingNumericUpDown, "Points of the moving average applied to the displayed spectra");
			this.SmoothingNumericUpDown.ValueChanged += new System.EventHandler(this.UpdateDisplay);
			// 
			// autoscaleButton
			// 
			this.autoscaleButton.Image = global::Waves.Properties.Resources.Refresh;
			this.autoscaleButton.Location = new System.Drawing.Point(292, 2);
			this.autoscaleButton.Name = "autoscaleButton";
			this.autoscaleButton.Size = new System.Drawing.Size(24, 24);
			this.autoscaleButton.TabIndex = 4;
			this.toolTip1.SetToolTip(this.autoscaleButton, "Fit the axes to the spectra");
			this.autoscaleButton.UseVisualStyleBackColor = true;
			this.autoscaleButton.Click += new System.EventHandler(this.autoscaleButton_Click);
			// 
			// DisplaySpectrum
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.diagram);
			this.Controls.Add(this.topPanel);
			this.Name = "DisplaySpectrum";
			this.Size = new System.Drawing.Size(500, 350);
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.SmoothingNumericUpDown)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
