/*
 * Plots one per-spectrum quantity of a SpectraSet against another as a strip chart, with an
 * optional derivative, a fitted curve, a mouse readout and export to text files. The x and y combo
 * boxes pick an SpValues entry, and the secondary combo boxes pick its sub-option. GetData turns
 * each choice into one value per spectrum and records the axis label and unit. UpdateDisplay then
 * derives the axis ranges, runs the chosen fit and draws grid, fit, data and axes. The last
 * plotted xData/yData and dataLabel/dataUnit are shared with the mouse handler and both save
 * handlers, so those show whatever UpdateDisplay last produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SpectrumKit;
using ScienceKit;
using DeviceSupport;

namespace Waves
{
	public partial class DisplayHistory : Form
	{
		/// <summary>
		/// The order of this enum must match SpValueNames and SpSubValueNames, because combo box
		/// indices are cast straight to SpValues. The peak handlers also rely on PeakPos..PeakWidth
		/// being contiguous.
		/// </summary>
		enum SpValues
		{
			NumberInList,
			Time,
			ValueFromName,
			Minimum,
			Maximum,
			Integral,
			Average,
			Centroid,
			StandardDeviation,
			ColorXYZ,
			ColorChromaticity,
			ColorLab,
			ColorLCH,
			ColorRGB,
			ColorTempeature,
			LuminousFlux,
			Illuminance,
			NoiseLevel,
			ExposureTime,
			Temperature,
			PeakPos,
			PeakHeight,
			PeakWidth,
			Data
		}

		// Names of spectrum values to show on the x and y axis
		private static string[] SpValueNames =
		{
			"Number in List",
			"Time",
			"Value From Name",
			"Minimum",
			"Maximum",
			"Integral",
			"Average",
			"Centroid",
			"Std. Deviation",
			"XYZ Color",
			"Color Chromaticity",
			"Lab Color",
			"LCH Color",
			"RGB Color",
			"Color temperature",
			"Luminous Flux",
			"Illuminance",
			"Noise Level",
			"Exposure Time",
			"Temperature",
			"Peak Position",
			"Peak Height",
			"Peak Width",
			"Data Point"
		};

		// Names of suboptions to spectrum values.
		// First level of array must match SpValueNames one-to-one.
		// An entry may be null, if the spectrum value has no suboption.
		private static string[][] SpSubValueNames;

		/// <summary>
		/// Number of evenly spaced samples used to draw every fit curve except the straight-line
		/// fits.
		/// </summary>
		private const int fitpoints = 60;

		/// <summary>
		/// Set through DataSet; UpdateDisplay and GetData read Count, Items, Checked, Selection and
		/// Lambdas from it on every redraw.
		/// </summary>
		private SpectraSet dataSet;

		/// <summary>
		/// Created in fitFunctionComboBox_SelectedIndexChanged to match the chosen function; null
		/// means no fit is drawn and saving is refused.
		/// </summary>
		private FitBaseClass fit = null;

		/// <summary>
		/// Peak pixel positions of the spectrum that was selected when the peak sub-list was last
		/// filled, indexed by the sub-combo index; GetData follows each one across all spectra.
		/// </summary>
		double[] currentPeakPixelList;
		/// <summary>
		/// Values last plotted on each axis (y may be the derivative); null after an empty set or a
		/// failed update.
		/// </summary>
		double[] xData, yData;
		/// <summary>
		/// Reused sample buffers for the curved fit plots, refilled on each redraw.
		/// </summary>
		double[] fitpx = new double[fitpoints];
		double[] fitpy = new double[fitpoints];
		/// <summary>
		/// Index 0 is the x axis and index 1 the y axis, matching the axis argument of GetData.
		/// </summary>
		string[] dataLabel = new string[2];
		string[] dataUnit = new string[2];

		/// <summary>
		/// 9x9 crosshair drawn over the data point nearest the mouse when snapping is on;
		/// SmallArrowX/Y hold the top-left of the last one drawn so it can be erased.
		/// </summary>
		Bitmap SmallArrowBitmap;
		int SmallArrowX, SmallArrowY;

		/// <summary>
		/// While true, UpdateDisplay returns at once, so control setup in the constructor does not
		/// trigger drawing.
		/// </summary>
		private bool updating = true;
		/// <summary>
		/// Display names for the fit coefficients; entry i labels fit.Coeff(i) in the readout and
		/// in saved results.
		/// </summary>
		private string[] fitParameters;

		#region Construction and destruction

		/// <summary>
		/// Selecting fit index 0 runs the fit handler, which sets fit to null, and it does not
		/// redraw because updating is true. initDataComboBoxes clears updating at its end.
		/// </summary>
		public DisplayHistory()
		{
			InitializeComponent();

			updating = true;
			fitFunctionComboBox.SelectedIndex = 0;

			// Builds the crosshair: a vertical and a horizontal line through pixel 4, each
			// spanning 0..8.
			SmallArrowBitmap = new Bitmap(9,9);
			Graphics g = Graphics.FromImage(SmallArrowBitmap);
			g.DrawLine(Pens.Black, 4, 0, 4, 8);
			g.DrawLine(Pens.Black, 0, 4, 8, 4);
			g.Dispose();

			initDataComboBoxes();
		}

		/// <summary>
		/// Disposes the designer container when called from Dispose(); the base class releases the
		/// form's own resources.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Assigning does not redraw; callers use the public UpdateDisplay after changing the set.
		/// </summary>
		public SpectraSet DataSet
		{
			get { return dataSet; }
			set { dataSet = value; }
		}

		#endregion

		#region Event handling

		/// <summary>
		/// First real draw, once the form is on screen and its controls have their final sizes.
		/// </summary>
		private void DisplayHistory_Shown(object sender, EventArgs e)
		{
			updating = false;
			UpdateDisplay();
		}

		/// <summary>
		/// The form is always hidden. Only a user close is cancelled, so the same instance can be
		/// shown again. Closes for other reasons, such as application exit, go ahead.
		/// </summary>
		private void DisplayHistory_FormClosing(object sender, FormClosingEventArgs e)
		{
			Hide();
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
			}
		}

		#endregion

		#region Handling of value lists on the x and y axis

		/// <summary>
		/// Initializes the the comboboxes with the value lists and selects an initial value.
		/// </summary>
		private void initDataComboBoxes()
		{
			// The first dimension equals SpValueNames.Length so every SpValues index is valid;
			// entries left null mean "no sub-option". The lists "peaks" and "points" are markers
			// that DataComboBox_SelectedIndexChanged replaces with items built from the data.
			SpSubValueNames = new string[SpValueNames.Length][];
			SpSubValueNames[(int)SpValues.Time] = new string[] { "Elapsed", "Of Day" };
			string[] ss = new string[] { "Global", "In Selection" };
			SpSubValueNames[(int)SpValues.Minimum] = ss;
			SpSubValueNames[(int)SpValues.Maximum] = ss;
			SpSubValueNames[(int)SpValues.Integral] = ss;
			SpSubValueNames[(int)SpValues.Average] = ss;
			SpSubValueNames[(int)SpValues.Centroid] = ss;
			SpSubValueNames[(int)SpValues.StandardDeviation] = ss;
			SpSubValueNames[(int)SpValues.ColorXYZ] = new string[] { "X", "Y", "Z" };
			SpSubValueNames[(int)SpValues.ColorChromaticity] = new string[] { "x", "y", "Y" };
			SpSubValueNames[(int)SpValues.ColorLab] = new string[] { "L", "a", "b" };
			SpSubValueNames[(int)SpValues.ColorLCH] = new string[] { "L", "C", "H" };
			SpSubValueNames[(int)SpValues.ColorRGB] = new string[] { "R", "G", "B" };
			ss = new string[] { "peaks" };
			SpSubValueNames[(int)SpValues.PeakPos] = ss;
			SpSubValueNames[(int)SpValues.PeakHeight] = ss;
			SpSubValueNames[(int)SpValues.PeakWidth] = ss;
			SpSubValueNames[(int)SpValues.Data] = new string[] { "points" };

			xDataComboBox.Items.Clear();
			yDataComboBox.Items.Clear();
			foreach (string s in SpValueNames)
			{
				xDataComboBox.Items.Add(s);
				yDataComboBox.Items.Add(s);
			}

			// Each SelectedIndex assignment below fires DataComboBox_SelectedIndexChanged, which
			// fills the sub-combo. Its UpdateDisplay call returns early because updating is set.
			updating = true;
			xDataComboBox.SelectedIndex = (int)SpValues.NumberInList;
			yDataComboBox.SelectedIndex = (int)SpValues.Maximum;
			updating = false;
		}

		/// <summary>
		/// Rebuilds the sub-option combo for the axis whose main combo changed, then redraws.
		/// VisibleChanged and the DropDown handlers also call it to refresh the data-dependent
		/// lists.
		/// </summary>
		private void DataComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			int Index = ((ComboBox)sender).SelectedIndex;
			ComboBox subCombo;

			if (sender == xDataComboBox)
				subCombo = xData2ComboBox;
			else
				subCombo = yData2ComboBox;

			// No sub-option: the sub-combo is hidden and deselected, so GetData sees index2 = -1.
			if (SpSubValueNames[Index]==null || SpSubValueNames[Index].Length==0)
			{
				subCombo.Visible = false;
				subCombo.SelectedIndex=-1;
			}
			else
			{
				subCombo.Visible = true;
				// The old sub-selection is kept across Items.Clear. For example, switching from
				// Minimum "In Selection" (1) to Maximum keeps index 1, because both lists have two
				// entries.
				int saveSel = subCombo.SelectedIndex;
				subCombo.Items.Clear();

				// The peak list comes from the currently selected spectrum only, with each peak
				// shown at its wavelength to one decimal. This needs DataSet assigned with a valid
				// SelectedIndex.
				if (SpSubValueNames[Index][0] == "peaks")
				{
					Spectrum sp = dataSet.Items[dataSet.SelectedIndex];
					int pc = sp.PeakCount;
					currentPeakPixelList = new double[pc];
					for (int i = 0; i < pc; ++i)
					{
						currentPeakPixelList[i] = sp.PeakPosIndex[i];
						subCombo.Items.Add( dataSet.Lambdas.GetLambdaFromPixel(currentPeakPixelList[i]).ToString("0.0") + " nm");
					}
				}
				else if (SpSubValueNames[Index][0] == "points")
				{
					// One entry per wavelength pixel; the chosen index is used directly as the
					// pixel index in GetData's Data case.
					int points = dataSet.Lambdas.Length;
					for (int i = 0; i < points; ++i)
						subCombo.Items.Add(i.ToString());
				}
				else
				{
					foreach (string s in SpSubValueNames[Index])
						subCombo.Items.Add(s);
				}

				// Assigning SelectedIndex fires SomethingChanged for the sub-combo, so a redraw
				// can already happen here before the final UpdateDisplay below.
				if (saveSel >= 0 && saveSel < subCombo.Items.Count)
				{
					subCombo.SelectedIndex = saveSel;
				}
				else if (subCombo.Items.Count > 0)
				{
					subCombo.SelectedIndex = 0;
				}
			}
			UpdateDisplay();
		}

		/// <summary>
		/// The peak list is rebuilt just before it opens, so it reflects the spectrum selected now
		/// rather than when the axis value was chosen.
		/// </summary>
		private void xData2ComboBox_DropDown(object sender, EventArgs e)
		{
			int Index = xDataComboBox.SelectedIndex;
			if (Index >= (int)SpValues.PeakPos && Index <= (int)SpValues.PeakWidth)
			{
				//reload peaks in sub-combobox
				DataComboBox_SelectedIndexChanged(xDataComboBox, EventArgs.Empty);
			}
		}

		private void yData2ComboBox_DropDown(object sender, EventArgs e)
		{
			int Index = yDataComboBox.SelectedIndex;
			if (Index >= (int)SpValues.PeakPos && Index <= (int)SpValues.PeakWidth)
			{
				//reload peaks in sub-combobox
				DataComboBox_SelectedIndexChanged(yDataComboBox, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns one value per spectrum, in list order, for the quantity chosen on the given axis
		/// (0 = x, 1 = y), and as a side effect sets dataLabel[axis] and dataUnit[axis]. For the
		/// two-choice value lists, index2 == 1 means "In Selection" or "Of Day"; 0 and -1 both mean
		/// the global or elapsed variant.
		/// </summary>
		private double[] GetData(int axis)
		{
			int index, index2;
			if (axis == 0)
			{
				index = xDataComboBox.SelectedIndex;
				index2 = xData2ComboBox.SelectedIndex;
			}
			else
			{
				index = yDataComboBox.SelectedIndex;
				index2 = yData2ComboBox.SelectedIndex;
			}

			double[] ret = new double[dataSet.Count];
			switch ((SpValues)index)
			{
				case SpValues.NumberInList:
					for(int i=0; i<dataSet.Count; ++i)
						ret[i] = i+1;
					dataLabel[axis] = "Number in list";
					dataUnit[axis] = "";
					break;

				// Two passes: the first finds the earliest and latest spectrum dates, the second
				// converts each date to a number of scale units after zero.
				case SpValues.Time:
					{
						DateTime first = DateTime.MaxValue;
						DateTime last = DateTime.MinValue;
						for (int i = 0; i < dataSet.Count; ++i)
						{
							DateTime d = dataSet.Items[i].Date;
							if (d < first) first = d;
							if (d > last) last = d;
						}

						TimeSpan total = last - first;
						DateTime zero;
						TimeSpan scale;
						// The elapsed-time unit is chosen from the total span. For example, a
						// 90-minute run is over 2 minutes and at most 2 hours, so the unit is
						// minutes, and a spectrum taken 30 minutes after the first gets 30.0.
						if (index2 != 1)
						{
							zero = first;
							if (total <= TimeSpan.FromMinutes(2))
							{
								scale = TimeSpan.FromSeconds(1);
								dataUnit[axis] = "seconds";
							}
							else if (total <= TimeSpan.FromHours(2))
							{
								scale = TimeSpan.FromMinutes(1);
								dataUnit[axis] = "minutes";
							}
							else if (total <= TimeSpan.FromDays(2))
							{
								scale = TimeSpan.FromHours(1);
								dataUnit[axis] = "hours";
							}
							else
							{
								scale = TimeSpan.FromDays(1);
								dataUnit[axis] = "days";
							}
							dataLabel[axis] = "Elapsed time";
						}
						else
						{
							// Time of day counts hours from midnight of the earliest spectrum's
							// date. A spectrum at 14:30 that day gives 14.5, and one at 14:30 the
							// next day gives 38.5, so runs past midnight keep increasing.
							zero = first.Date;
							scale = TimeSpan.FromHours(1);
							dataUnit[axis] = "hours";
							dataLabel[axis] = "Time of day";
						}

						for (int i = 0; i < dataSet.Count; ++i)
							ret[i] = (dataSet.Items[i].Date - zero).Ticks / (double)scale.Ticks;
					}
					break;

				// Spectra whose name yields NaN are plotted at 0 so the range and fit code only
				// see finite values.
				case SpValues.ValueFromName:
					for (int i = 0; i < dataSet.Count; ++i)
					{
						ret[i] = dataSet.Items[i].GetValueFromName();
						if (Double.IsNaN(ret[i]))
							ret[i] = 0.0;
					}
					dataLabel[axis] = "Value from spectrum name";
					dataUnit[axis] = "";
					break;

				case SpValues.Minimum:
					for (int i = 0; i < dataSet.Count; ++i)
					{
						if (index2 != 1)
						{
							ret[i] = dataSet.Items[i].ValueMin;
							dataLabel[axis] = "Minimum";
						}
						else
						{
							// The selection statistics are recomputed for the set's current
							// selection before each Selection* property is read, so moving the
							// selection is reflected on the next redraw.
							dataSet.Items[i].CalcSelectionValues(dataSet.SelectionStart, dataSet.SelectionEnd);
							ret[i] = dataSet.Items[i].SelectionMin;
							dataLabel[axis] = "Minimum in selection";
						}
					}
					dataUnit[axis] = "";
					break;

				case SpValues.Maximum:
					for (int i = 0; i < dataSet.Count; ++i)
					{
						if (index2 != 1)
						{
							ret[i] = dataSet.Items[i].ValueMax;
							dataLabel[axis] = "Maximum";
						}
						else
						{
							dataSet.Items[i].CalcSelectionValues(dataSet.SelectionStart, dataSet.SelectionEnd);
							ret[i] = dataSet.Items[i].SelectionMax;
							dataLabel[axis] = "Maximum in selection";
						}
					}
					dataUnit[axis] = "";
					break;

				case SpValues.Integral:
					for (int i = 0; i < dataSet.Count; ++i)
					{
						if (index2 != 1)
						{
							ret[i] = dataSet.Items[i].Integral;
							dataLabel[axis] = "Integral";
						}
						else
						{
							dataSet.Items[i].CalcSelectionValues(dataSet.SelectionStart, dataSet.SelectionEnd);
							ret[i] = dataSet.Items[i].SelectionIntegral;
							dataLabel[axis] = "Integral of selection";
						}
					}
					dataUnit[axis] = "";
					break;

				case SpValues.Average:
					for (int i = 0; i < dataSet.Count; ++i)
					{
						if (index2 != 1)
						{
							ret[i] = dataSet.Items[i].Average;
							dataLabel[axis] = "Average";
						}
						else
						{
							dataSet.Items[i].CalcSelectionValues(dataSet.SelectionStart, dataSet.SelectionEnd);
							ret[i] = dataSet.Items[i].SelectionAverage;
							dataLabel[axis] = "Average of selection";
						}
					}
					dataUnit[axis] = "";
					break;

				case SpValues.Centroid:
					for (int i = 0; i < dataSet.Count; ++i)
					{
						if (index2 != 1)
						{
							ret[i] = dataSet.Items[i].Centroid;
							dataLabel[axis] = "Centroid";
						}
						else
						{
							dataSet.Items[i].CalcSelectionValues(dataSet.SelectionStart, dataSet.SelectionEnd);
							ret[i] = dataSet.Items[i].SelectionCentroid;
							dataLabel[axis] = "Centroid of selection";
						}
					}
					dataUnit[axis] = "";
					break;

				case SpValues.StandardDeviation:
					for (int i = 0; i < dataSet.Count; ++i)
					{
						if (index2 == 1)
						{
							dataSet.Items[i].CalcSelectionValues(dataSet.SelectionStart, dataSet.SelectionEnd);
							ret[i] = dataSet.Items[i].SelectionStandardDeviation;
							dataLabel[axis] = "Standard deviation in selection";
						}
						else
						{
							ret[i] = dataSet.Items[i].StandardDeviation;
							dataLabel[axis] = "Standard deviation";
						}
					}
					dataUnit[axis] = "";
					break;

				// For the three-component colour values, index2 picks the component. Any other
				// index2 leaves ret all zeros.
				case SpValues.ColorXYZ:
					switch (index2)
					{
						case 0:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.X;
							dataLabel[axis] = "X value of XYZ color";
							break;
						case 1:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.Y;
							dataLabel[axis] = "Y value of XYZ color";
							break;
						case 2:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.Z;
							dataLabel[axis] = "Z value of XYZ color";
							break;
					}
					dataUnit[axis] = "";
					break;

				case SpValues.ColorChromaticity:
					switch (index2)
					{
						case 0:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.ChromaX;
							dataLabel[axis] = "x value of color chromaticity";
							break;
						case 1:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.ChromaY;
							dataLabel[axis] = "y value of color chromaticity";
							break;
						// The third chromaticity choice returns the Y (luminance) value of the XYZ
						// colour, not a chromaticity coordinate.
						case 2:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.Y;
							dataLabel[axis] = "Y value of XYZ color";
							break;
					}
					dataUnit[axis] = "";
					break;

				case SpValues.ColorLab:
					switch (index2)
					{
						case 0:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.Lab_L;
							dataLabel[axis] = "L value of Lab color";
							break;
						case 1:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.Lab_a;
							dataLabel[axis] = "a value of Lab color";
							break;
						case 2:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.Lab_b;
							dataLabel[axis] = "b value of Lab color";
							break;
					}
					dataUnit[axis] = "";
					break;

				case SpValues.ColorLCH:
					switch (index2)
					{
						case 0:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.Lab_L;
							dataLabel[axis] = "L value of LCH color";
							break;
						case 1:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.Lab_C;
							dataLabel[axis] = "C value of LCH color";
							break;
						case 2:
							for (int i = 0; i < dataSet.Count; ++i)
								ret[i] = dataSet.Items[i].Colors.Lab_H;
							dataLabel[axis] = "H value of LCH color";
							break;
					}
					dataUnit[axis] = "";
					break;

				case SpValues.ColorRGB:
					{
						// RGB components are multiplied by the user setting RGBDisplayRange before
						// plotting.
						float f = Properties.Settings.Default.RGBDisplayRange;
						switch (index2)
						{
							case 0:
								for (int i = 0; i < dataSet.Count; ++i)
									ret[i] = dataSet.Items[i].Colors.RGB_R * f;
								dataLabel[axis] = "Red value of RGB color";
								break;
							case 1:
								for (int i = 0; i < dataSet.Count; ++i)
									ret[i] = dataSet.Items[i].Colors.RGB_G * f;
								dataLabel[axis] = "Green value of RGB color";
								break;
							case 2:
								for (int i = 0; i < dataSet.Count; ++i)
									ret[i] = dataSet.Items[i].Colors.RGB_B * f;
								dataLabel[axis] = "Blue value of RGB color";
								break;
						}
						dataUnit[axis] = "";
						break;
					}

				case SpValues.ColorTempeature:
					for (int i = 0; i < dataSet.Count; ++i)
						ret[i] = dataSet.Items[i].Colors.ColorTemperature;
					dataLabel[axis] = "Color temperature";
					dataUnit[axis] = "K";
					break;

				case SpValues.LuminousFlux:
					for (int i = 0; i < dataSet.Count; ++i)
						ret[i] = dataSet.Items[i].Colors.LuminousFlux;
					dataLabel[axis] = "Luminous flux";
					dataUnit[axis] = "lm";
					break;

				case SpValues.Illuminance:
					for (int i = 0; i < dataSet.Count; ++i)
						ret[i] = dataSet.Items[i].Colors.Illuminance;
					dataLabel[axis] = "Illuminance";
					dataUnit[axis] = "lx";
					break;

				case SpValues.NoiseLevel:
					for (int i = 0; i < dataSet.Count; ++i)
						ret[i] = dataSet.Items[i].NoiseLevel;
					dataLabel[axis] = "Noise level";
					dataUnit[axis] = "";
					break;

				case SpValues.ExposureTime:
					for (int i = 0; i < dataSet.Count; ++i)
						ret[i] = dataSet.Items[i].ExposureTime;
					dataLabel[axis] = "Exposure time";
					dataUnit[axis] = "s";
					break;

				case SpValues.Temperature:
					for (int i = 0; i < dataSet.Count; ++i)
						ret[i] = dataSet.Items[i].Temperature;
					dataLabel[axis] = "Temperature";
					dataUnit[axis] = "°C";
					break;

				case SpValues.PeakPos:
					{
						// pi[i] is the index of the peak in spectrum i that lies nearest to the
						// chosen reference peak, or -1 when that spectrum has no peaks; those
						// spectra are plotted at 0.
						int[] pi = FollowPeak(currentPeakPixelList[index2]);
						for (int i = 0; i < dataSet.Count; ++i)
							if (pi[i] < 0)
								ret[i] = 0;
							else
								ret[i] = dataSet.Lambdas.GetLambdaFromPixel(dataSet.Items[i].PeakPosIndex[pi[i]]);
						dataLabel[axis] = "Peak position at " + dataSet.Lambdas.GetLambdaFromPixel(currentPeakPixelList[index2]).ToString("0.0") + " nm";
						dataUnit[axis] = "nm";
					}
					break;

				case SpValues.PeakHeight:
					{
						int[] pi = FollowPeak(currentPeakPixelList[index2]);
						for (int i = 0; i < dataSet.Count; ++i)
							if (pi[i] < 0)
								ret[i] = 0;
							else
								ret[i] = dataSet.Items[i].PeakHeight[pi[i]];
						dataLabel[axis] = "Peak height at " + dataSet.Lambdas.GetLambdaFromPixel(currentPeakPixelList[index2]).ToString("0.0") + " nm";
						dataUnit[axis] = "";
					}
					break;

				case SpValues.PeakWidth:
					{
						int[] pi = FollowPeak(currentPeakPixelList[index2]);
						for (int i = 0; i < dataSet.Count; ++i)
							if (pi[i] < 0)
								ret[i] = 0;
							else
								ret[i] = dataSet.Items[i].GetPeakWidth_nm(pi[i]);
						dataLabel[axis] = "Peak width at " + dataSet.Lambdas.GetLambdaFromPixel(currentPeakPixelList[index2]).ToString("0.0") + " nm";
						dataUnit[axis] = "nm";
					}
					break;

				case SpValues.Data:
					// index2 is used as a pixel index into each spectrum's Value array.
					for (int i = 0; i < dataSet.Count; ++i)
						ret[i] = dataSet.Items[i].Value[index2];
					dataLabel[axis] = "Data point no. " + index2.ToString();
					dataUnit[axis] = "";
					break;
			}
			return ret;
		}

		/// <summary>
		/// For each spectrum, finds the peak whose pixel position is closest to the given pixel.
		/// For example, with the reference at 100.3 and peaks at pixels 40 and 102, it picks the
		/// second (distance 1.7). Ties keep the lower index because the comparison is strict, and a
		/// spectrum with no peaks gets -1.
		/// </summary>
		private int[] FollowPeak(double pixel)
		{
			int[] index = new int[dataSet.Count];
			for (int i = 0; i < dataSet.Count; ++i)
			{
				Spectrum sp = dataSet.Items[i];
				int peakNear = -1;
				double minPeakDist = double.MaxValue;
				for (int j = 0; j < sp.PeakCount; ++j)
				{
					double f = Math.Abs(pixel - sp.PeakPosIndex[j]);
					if (f < minPeakDist)
					{
						peakNear = j;
						minPeakDist = f;
					}
				}
				index[i] = peakNear;
			}
			return index;
		}

		#endregion

		#region Display

		private void SomethingChanged(object sender, EventArgs e)
		{
			UpdateDisplay();
		}
		/// <summary>
		/// Rebuilds both sub-option lists, since peaks and pixel counts may have changed while the
		/// form was hidden, then redraws. Each rebuild also redraws on its own.
		/// </summary>
		private void DisplayHistory_VisibleChanged(object sender, EventArgs e)
		{
			DataComboBox_SelectedIndexChanged(xDataComboBox, EventArgs.Empty);
			DataComboBox_SelectedIndexChanged(yDataComboBox, EventArgs.Empty);
			UpdateDisplay();
		}
		/// <summary>
		/// Redraws the whole chart from the current control settings. It does nothing while
		/// updating is set or the form is hidden. Any exception is turned into a message drawn on
		/// the chart. The finally block always calls diagram.Finish, which pairs with
		/// diagram.Start, and enables saving only after a fit succeeded.
		/// </summary>
		public void UpdateDisplay()
		{
			if (updating)
				return;
			if (!Visible)
				return;

			string errorMsg = "";
			bool fitValid = false;
			try
			{
				xMinEdit.Enabled = !xAutoCheckBox.Checked;
				xMaxEdit.Enabled = !xAutoCheckBox.Checked;
				yMinEdit.Enabled = !yAutoCheckBox.Checked;
				yMaxEdit.Enabled = !yAutoCheckBox.Checked;

				// An empty set returns from inside the try, so the finally block still draws the
				// "No spectrum in list." label and finishes the diagram.
				if (dataSet.Count == 0)
				{
					diagram.Start();
					errorMsg = "No spectrum in list.";
					xData = null;
					yData = null;
					ExportDataButton.Enabled = false;
					return;
				}
				else
					ExportDataButton.Enabled = true;

				xData = GetData(0);
				yData = GetData(1);

				// Derivative
				if (DerivativeCheckBox.Checked && dataSet.Count > 1)
				{
					// Central differences inside the set and one-sided differences at both ends.
					// For example, x = 0, 1, 3 and y = 0, 2, 8 give slopes 2, (8-0)/(3-0) ≈ 2.67
					// and (8-2)/(3-1) = 3. Equal neighbouring x values give infinite or NaN
					// slopes, because double division does not throw.
					double[] derivative = new double[dataSet.Count];
					derivative[0] = (yData[1] - yData[0]) / (xData[1] - xData[0]);
					for (int i = 1; i < dataSet.Count - 1; ++i)
						derivative[i] = (yData[i + 1] - yData[i - 1]) / (xData[i + 1] - xData[i - 1]);
					derivative[dataSet.Count - 1] = (yData[dataSet.Count - 1] - yData[dataSet.Count - 2]) /
						(xData[dataSet.Count - 1] - xData[dataSet.Count - 2]);
					yData = derivative;
				}

				// Determine min and max values on the axis, at add a 2% space aroud.
				double minValX, maxValX, minValY, maxValY;
				if (xAutoCheckBox.Checked)
				{
					// The seed values are the float limits, so the result always fits the float
					// range edits and diagram properties it is copied into.
					minValX = float.MaxValue;
					maxValX = float.MinValue;
					for (int i = 0; i < dataSet.Count; ++i)
					{
						if (xData[i] > maxValX) maxValX = xData[i];
						if (xData[i] < minValX) minValX = xData[i];
					}
					// Worked example: data from 10 to 60 gives diff = 1, so the axis runs from 9
					// to 61. The padded range is copied into the edits so turning Auto off keeps
					// it.
					double diff = (maxValX - minValX) * 0.02;
					minValX -= diff;
					maxValX += diff;
					xMinEdit.Value = (float)minValX;
					xMaxEdit.Value = (float)maxValX;
				}
				else
				{
					minValX = xMinEdit.Value;
					maxValX = xMaxEdit.Value;
				}

				// A log axis needs positive limits. A non-positive max becomes 1, and a
				// non-positive min becomes a thousandth of the max, so max 50 gives min 0.05.
				if (xLogCheckBox.Checked)
				{
					if (maxValX <= 0.0)
					{
						maxValX = 1.0;
						xMaxEdit.Value = (float)maxValX;
					}
					if (minValX <= 0.0)
					{
						minValX = maxValX * 0.001f;
						xMinEdit.Value = (float)minValX;
					}
				}
				// Keeps the range non-empty. With all x equal to 5, the padding is 0 and the range
				// becomes 5..6.
				if (maxValX <= minValX)
				{
					maxValX = minValX + 1.0;
					xMaxEdit.Value = (float)maxValX;
				}

				diagram.LogX = xLogCheckBox.Checked;
				diagram.MinX = (float)minValX;
				diagram.MaxX = (float)maxValX;

				if (yAutoCheckBox.Checked)
				{
					minValY = float.MaxValue;
					maxValY = float.MinValue;
					for (int i = 0; i < dataSet.Count; ++i)
					{
						if (yData[i] > maxValY) maxValY = yData[i];
						if (yData[i] < minValY) minValY = yData[i];
					}
					double diff = (maxValY - minValY) * 0.02;
					minValY -= diff;
					maxValY += diff;
					yMinEdit.Value = (float)minValY;
					yMaxEdit.Value = (float)maxValY;
				}
				else
				{
					minValY = yMinEdit.Value;
					maxValY = yMaxEdit.Value;
				}

				if (yLogCheckBox.Checked)
				{
					if (maxValY <= 0.0)
					{
						maxValY = 1.0;
						yMaxEdit.Value = (float)maxValY;
					}
					if (minValY <= 0.0)
					{
						minValY = maxValY * 0.001f;
						yMinEdit.Value = (float)minValY;
					}
				}
				if (maxValY <= minValY)
				{
					maxValY = minValY + 1.0;
					yMaxEdit.Value = (float)maxValY;
				}

				diagram.LogY = yLogCheckBox.Checked;
				diagram.MinY = (float)minValY;
				diagram.MaxY = (float)maxValY;

				diagram.Start();
				if (dataUnit[0] == "")
					diagram.AxisLabelX = dataLabel[0];
				else
					diagram.AxisLabelX = dataLabel[0] + " [" + dataUnit[0] + ']';

				if (dataUnit[1] == "")
					diagram.AxisLabelY = dataLabel[1];
				else
					diagram.AxisLabelY = dataLabel[1] + " [" + dataUnit[1] + ']';

				diagram.DrawGrid();

				// Calc and draw fit curve
				try
				{
					if (fit != null)
					{
						// Indices above Cubic are the nonlinear fits (ExpDecay, GaussFunc). They
						// get the data as arrays and are solved iteratively. The polynomial fits
						// below take the points one at a time.
						if (fitFunctionComboBox.SelectedIndex > (int)FitFunction.Cubic)
						{
							double[] x = new double[xData.Length];
							double[] y = new double[yData.Length];
							double minX = double.MaxValue;
							double maxX = double.MinValue;
							double minY = double.MaxValue;
							double maxY = double.MinValue;
							int n = 0;
							bool useAll = !fitCheckedOnlyCheckBox.Checked;
							// n counts the points copied so far, so x and y are packed without
							// gaps and trimmed to n afterwards. The extents are taken only over
							// the copied points and seed the starting coefficients.
							for (int i = 0; i < xData.Length; ++i)
							{
								if (useAll || dataSet.Checked[i])
								{
									x[n] = xData[i];
									y[n] = yData[i];
									if (xData[i] < minX) minX = x[n];
									if (xData[i] > maxX) maxX = x[n];
									if (yData[i] < minY) minY = y[n];
									if (yData[i] > maxY) maxY = y[n];
									++n;
								}
							}
							if (n < x.Length)
							{
								Array.Resize(ref x, n);
								Array.Resize(ref y, n);
							}

							// Starting guesses for the decay are amplitude = y span, time constant
							// = a third of the x span and offset = minimum y. For the Gaussian
							// they are height = max y, centre = (maxX + minX) / 2 and width =
							// (maxX + minX) / 6.
							if (fitFunctionComboBox.SelectedIndex == (int)FitFunction.ExpDecay)
							{
								((NonlinearFit)fit).SetInitialCoeff(0, maxY - minY);
								((NonlinearFit)fit).SetInitialCoeff(1, (maxX - minX) / 3);
								((NonlinearFit)fit).SetInitialCoeff(2, minY);
							}
							else if (fitFunctionComboBox.SelectedIndex == (int)FitFunction.GaussFunc)
							{
								((NonlinearFit)fit).SetInitialCoeff(0, maxY);
								((NonlinearFit)fit).SetInitialCoeff(1, (maxX + minX) / 2);
								((NonlinearFit)fit).SetInitialCoeff(2, (maxX + minX) / 6);
							}

							fit.SetData(x, y);
							((NonlinearFit)fit).Solve();
						}
						else
						{
							fit.Reset();
							if (fitCheckedOnlyCheckBox.Checked)
							{
								for (int i = 0; i < dataSet.Count; ++i)
									if (dataSet.Checked[i])
										fit.AddPoint(xData[i], yData[i]);
							}
							else
							{
								for (int i = 0; i < dataSet.Count; ++i)
									fit.AddPoint(xData[i], yData[i]);
							}
						}

						// Straight-line fits need only their two end points at the current axis
						// limits. Other fits are sampled at fitpoints evenly spaced x values, x_i
						// = MinX + i / 59 * (MaxX - MinX), and drawn as a polyline.
						if (fitFunctionComboBox.SelectedIndex == (int)FitFunction.Proportional
						 || fitFunctionComboBox.SelectedIndex == (int)FitFunction.Linear)
						{
							diagram.DrawLine(Pens.Blue,
								diagram.MinX, (float)fit.FitValue(diagram.MinX),
								diagram.MaxX, (float)fit.FitValue(diagram.MaxX));
						}
						else
						{
							for (int i = 0; i < fitpoints; ++i)
							{
								double x = (double)i / (fitpoints - 1) * (diagram.MaxX - diagram.MinX) + diagram.MinX;
								fitpx[i] = x;
								fitpy[i] = fit.FitValue(x);
							}
							diagram.DrawLinesFromArray(Pens.Blue, fitpx, fitpy, 0, fitpoints, CurveStyle.Lines);
						}

						// Show results of fit
						string txt = "";
						// The order of names in fitParameters decides which equation letter each
						// Coeff(i) is shown under.
						for (int i = 0; i < fitParameters.Length; ++i)
						{
							txt += fitParameters[i] + " = " + NumberConversion.FormatFloat((float)fit.Coeff(i), 6) + "   ";
						}
						fitParametersLabel.Text = txt.TrimEnd();
						fitValid = true;
					}
				}
				catch (Exception ex)
				{
					fitParametersLabel.Text = "Fit failed (" + ex.Message + ')';
				}
				fitParametersLabel.Refresh();

				// "Lines" and "Both" draw the connecting line; "Points" and "Both" draw the
				// markers. Checked spectra are red and unchecked ones light salmon, and the
				// selected spectrum's marker is larger (7 instead of 5).
				if (!PointsRadioButton.Checked)
					diagram.DrawLinesFromArray(Pens.Red, xData, yData, 0, DataSet.Count, CurveStyle.Lines);

				if (!LinesRadioButton.Checked)
				{
					for (int i = 0; i < dataSet.Count; ++i)
						diagram.DrawPoint(
							dataSet.Checked[i] ? Brushes.Red : Brushes.LightSalmon,
							(float)xData[i], (float)yData[i],
							i == dataSet.SelectedIndex ? 7 : 5);
				}

				diagram.DrawAxes();
			}
			catch (Exception ex)
			{
				errorMsg = ex.Message;
				xData = null;
				yData = null;
			}
			finally
			{
				if (errorMsg != "")
					diagram.DrawLabel(Brushes.Black, diagram.MinX, diagram.MaxY, 20, 20, LabelPosition.UpperLeftOutside, LabelOrientation.Horizontal, errorMsg);
				diagram.Finish();
				saveFitParamsButton.Enabled = fitValid;
			}
		}

		/// <summary>
		/// Gaussian model a0·exp(-((x - a1) / a2)²) for NonlinearFit. It returns the value and
		/// fills dyda with the partial derivatives with respect to a0, a1 and a2. a2 must be
		/// non-zero.
		/// </summary>
		private double FitGauss(double x, double[] a, ref double[] dyda)
		{
			double arg = (x - a[1]) / a[2];
			double ex = Math.Exp(-arg * arg);
			double fac = a[0] * ex * (2 * arg);
			dyda[0] = ex;
			dyda[1] = fac / a[2];
			dyda[2] = fac * arg / a[2];
			return a[0] * ex;
		}

		/// <summary>
		/// Decay model a0·exp(-x / a1) + a2. dyda[1] is ∂/∂a1 = a0·x·exp(-x/a1) / a1², and dyda[2]
		/// is 1 for the constant offset.
		/// </summary>
		private double FitExpDecay(double x, double[] a, ref double[] dyda)
		{
			double ex = Math.Exp(-x / a[1]);
			dyda[0] = ex;
			dyda[1] = a[0] * x * ex / (a[1] * a[1]);
			dyda[2] = 1;
			return a[0] * ex + a[2];
		}

		/// <summary>
		/// Growth model a0·exp(a1·x) + a2 with its partial derivatives, in the same callback shape
		/// as the other models.
		/// </summary>
		private double FitExpGrowth(double x, double[] a, ref double[] dyda)
		{
			double ex = Math.Exp(a[1] * x);
			dyda[0] = ex;
			dyda[1] = a[0] * x * ex;
			dyda[2] = 1;
			return a[0] * ex + a[2];
		}

		/// <summary>
		/// Turning Auto off stops UpdateDisplay from recomputing the range, and copying the dragged
		/// limits into the edits makes them the manual range that UpdateDisplay reads back.
		/// </summary>
		private void diagram_AxisDraggedX(object sender, EventArgs e)
		{
			xAutoCheckBox.Checked = false;
			xMaxEdit.Value = diagram.MaxX;
			xMinEdit.Value = diagram.MinX;
			UpdateDisplay();
		}

		private void diagram_AxisDraggedY(object sender, EventArgs e)
		{
			yAutoCheckBox.Checked = false;
			yMaxEdit.Value = diagram.MaxY;
			yMinEdit.Value = diagram.MinY;
			UpdateDisplay();
		}

		private void diagram_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				float x, y;

				// Snapping picks the data point nearest in x only, ignoring y, and reports that
				// point's exact coordinates. If xData is null the exception is caught below and
				// its message appears in the pointer labels.
				if (snapDataCheckBox.Checked)
				{
					float xx = diagram.ScreenToCoordX(e.X);
					double dmin = double.MaxValue;
					int s = 0;
					for (int i = 0; i < xData.Length; ++i)
					{
						double dist = Math.Abs(xData[i] - xx);
						if (dist < dmin)
						{
							s = i;
							dmin = dist;
						}
					}
					x = (float)xData[s];
					y = (float)yData[s];

					using (Graphics g = diagram.CreateGraphics())
					{
						// The old marker area is invalidated and repainted at once, before the new
						// marker is drawn directly with CreateGraphics; otherwise stale crosshairs
						// would remain. The -4 and +0.5 centre the 9-pixel bitmap on the point
						// with rounding: a screen x of 120.3 gives 116.
						diagram.Invalidate(new Rectangle(SmallArrowX, SmallArrowY, 9, 9));
						diagram.Update();
						SmallArrowX = (int)(diagram.CoordToScreenX(x) - 4 + 0.5);
						SmallArrowY = (int)(diagram.CoordToScreenY(y) - 4 + 0.5);
						g.DrawImageUnscaled(SmallArrowBitmap, SmallArrowX, SmallArrowY);
					}
				}
				else
				{
					x = diagram.ScreenToCoordX(e.X);
					y = diagram.ScreenToCoordY(e.Y);
				}

				PointerXLabel.Text = "x: " + NumberConversion.FormatFloat(x, 6);
				PointerYLabel.Text = "y: " + NumberConversion.FormatFloat(y, 6);
				PointerXLabel.Update();
				PointerYLabel.Update();
			}
			catch (System.Exception ex)
			{
				PointerXLabel.Text = "Error:";
				PointerYLabel.Text = ex.Message;
			}
		}

		/// <summary>
		/// Erases the last snap marker and clears the readout.
		/// </summary>
		private void diagram_MouseLeave(object sender, EventArgs e)
		{
			diagram.Invalidate(new Rectangle(SmallArrowX, SmallArrowY,9,9));
			diagram.Update();
			PointerXLabel.Text = "x:";
			PointerYLabel.Text = "y:";
		}

		#endregion

		#region Fit

		/// <summary>
		/// Values must follow the item order of fitFunctionComboBox, because its SelectedIndex is
		/// compared with these constants.
		/// </summary>
		enum FitFunction
		{
			None,
			Proportional,
			Linear,
			Quadratic,
			Cubic,
			ExpDecay,
			GaussFunc
		}

		/// <summary>
		/// Creates the fit object and parameter names for the chosen function. "None", or any
		/// unlisted index, clears fit and fitParameters, and then UpdateDisplay draws no curve. The
		/// redraw is skipped while updating is set, as during construction.
		/// </summary>
		private void fitFunctionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			fitParametersLabel.Text = "";
			switch (fitFunctionComboBox.SelectedIndex)
			{
				case (int)FitFunction.Proportional:
					fitEquationLabel.Text = "y = a x";
					fitParameters = new string[] { "a" };
					fit = new ProportionalFit();
					break;

				case (int)FitFunction.Linear:
					fitEquationLabel.Text = "y = a x + b";
					fitParameters = new string[] { "b", "a" };
					fit = new LinearFit();
					break;


				case (int)FitFunction.Quadratic:
					fitEquationLabel.Text = "y = a x² + b x + c";
					fitParameters = new string[] { "c", "b", "a" };
					fit = new QuadraticFit(0);
					break;

				case (int)FitFunction.Cubic:
					fitEquationLabel.Text = "y = a x³ + b x² + c x + d";
					fitParameters = new string[] { "d", "c", "b", "a" };
					fit = new CubicFit(0);
					break;

				case (int)FitFunction.ExpDecay:
					fitEquationLabel.Text = "y = a exp( -x / tau ) + c";
					fitParameters = new string[] { "a", "tau", "c" };
					fit = new NonlinearFit(0, new NonlinearFit.FitFunction(FitExpDecay), 3);
					break;

				case (int)FitFunction.GaussFunc:
					fitEquationLabel.Text = "y = a exp( -( (x - b) / c )² )";
					fitParameters = new string[] { "a", "b", "c" };
					fit = new NonlinearFit(0, new NonlinearFit.FitFunction(FitGauss), 3);
					break;

				default:
					fitEquationLabel.Text = "";
					fitParameters = null;
					fit = null;
					break;
			}
			fitParametersLabel.Text = "";
			if (!updating)
				UpdateDisplay();
		}

		/// <summary>
		/// Writes a text report of the last successful fit: a header, the data file name, the axis
		/// labels, the equation and the coefficients to 8 digits, then one row per spectrum with x,
		/// y, fit value and residual. All plotted points are listed, including those left out of
		/// the fit.
		/// </summary>
		private void saveFitParamsButton_Click(object sender, EventArgs e)
		{
			if (dataSet == null || dataSet.Count == 0)
				return;

			if (fit == null)
				return;

			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Title = "Save Fit Results";
				dlg.Filter = "ASCII data files|*.dat|All files|*.*";
				dlg.DefaultExt = ("dat");
				try
				{
					// A missing or malformed stored path makes these calls throw; the empty catch
					// leaves the dialog at its defaults.
					dlg.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastStripChartFile);
					dlg.FileName = Path.GetFileName(Properties.Settings.Default.LastStripChartFile);
				}
				catch 
				{ }
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					try
					{
						string xLabel, yLabel;
						if (dataUnit[0] == "")
							xLabel = dataLabel[0];
						else
							xLabel = dataLabel[0] + " [" + dataUnit[0] + ']';
						if (dataUnit[1] == "")
							yLabel = dataLabel[1];
						else
							yLabel = dataLabel[1] + " [" + dataUnit[1] + ']';

						StreamWriter sw = new StreamWriter(dlg.FileName);
						sw.WriteLine("STRIP CHART FIT PARAMETERS");
						sw.WriteLine();
						sw.WriteLine("Spectrum filename:\t" + dataSet.Filename);
						if (fitCheckedOnlyCheckBox.Checked)
							sw.WriteLine("(using only " + fit.NumPoints.ToString() + " selected spectra for fit)");
						sw.WriteLine("x axis:\t" + xLabel);
						sw.WriteLine("y axis:\t" + yLabel);
						sw.WriteLine();
						// The superscript characters are replaced by "^2" and "^3" so the equation
						// stays plain ASCII in the file.
						string eq = fitEquationLabel.Text.Replace("²", "^2");
						eq = eq.Replace("³", "^3");
						sw.WriteLine("Fit function:\t" + eq);
						for (int i = 0; i < fitParameters.Length; ++i)
						{
							sw.WriteLine(fitParameters[i] + " = " + NumberConversion.FormatFloat((float)fit.Coeff(i), 8));
						}
						sw.WriteLine();
						sw.WriteLine(xLabel + '\t' + yLabel + "\tFit function\tResidual data");
						for (int i = 0; i < xData.Length; ++i)
						{
							sw.WriteLine(
								NumberConversion.FormatFloat((float)xData[i], 7) + '\t' +
								NumberConversion.FormatFloat((float)yData[i], 7) + '\t' + 
								NumberConversion.FormatFloat((float)fit.FitValue(xData[i]), 7) + '\t' +
								NumberConversion.FormatFloat((float)(yData[i] - fit.FitValue(xData[i])), 7));
						}
						sw.Close();
						// The path is remembered only after a successful write, and the next
						// export or save dialog opens there.
						Properties.Settings.Default.LastStripChartFile = dlg.FileName;
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "Can't save fit results", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}

		#endregion

		#region Data export

		/// <summary>
		/// Writes the currently plotted xData and yData as two tab-separated columns under a header
		/// of axis labels. If the derivative is shown, the y column holds the derivative. Each row
		/// ends with a trailing tab.
		/// </summary>
		private void ExportDataButton_Click(object sender, EventArgs e)
		{
			if (dataSet == null || dataSet.Count == 0)
				return;

			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Title = "Export Strip Chart Data";
				dlg.Filter = "ASCII data files|*.dat|All files|*.*";
				dlg.DefaultExt = ("dat");
				try
				{
					dlg.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastStripChartFile);
					dlg.FileName = Path.GetFileName(Properties.Settings.Default.LastStripChartFile);
				}
				catch 
				{ }
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					try
					{
						string xLabel, yLabel;
						if (dataUnit[0] == "")
							xLabel = dataLabel[0];
						else
							xLabel = dataLabel[0] + " [" + dataUnit[0] + ']';
						if (dataUnit[1] == "")
							yLabel = dataLabel[1];
						else
							yLabel = dataLabel[1] + " [" + dataUnit[1] + ']';

						StreamWriter sw = new StreamWriter(dlg.FileName);
						sw.WriteLine(xLabel + '\t' + yLabel);
						for (int i = 0; i < xData.Length; ++i)
						{
							sw.WriteLine(
								NumberConversion.FormatFloat((float)xData[i], 7) + '\t' +
								NumberConversion.FormatFloat((float)yData[i], 7) + '\t');
						}
						sw.Close();
						Properties.Settings.Default.LastStripChartFile = dlg.FileName;
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "Can't export strip chart data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}

		#endregion
	}
}
