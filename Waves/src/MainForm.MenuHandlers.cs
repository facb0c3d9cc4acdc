// Waves - Spectrometer Control Software

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Management;
using System.Drawing.Printing;

using RgbDriverKit;

using ScienceKit;
using SpectrumKit;

namespace Waves
{
	public partial class MainForm : Form
	{
		#region File-related commands

		/// <summary>
		/// Saves the whole data set, zipped or not according to the SaveZip setting. On success it
		/// refreshes the window title and puts the file at the top of the recent list. If anything
		/// throws, only the error message is shown, so a failed save leaves the recent list and
		/// LastFilename untouched.
		/// </summary>
		private void SaveSpectraUI(string filename)
		{
			// The wait cursor is set before the try and reset after the catch, so it is restored
			// whether the save succeeds or throws.
			Cursor.Current = Cursors.WaitCursor;

			try {
				dataSet.SaveSet(filename, Properties.Settings.Default.SaveZip);
				UpdateWindowTitle();
				AddRecentFile(filename);
			}
			catch (Exception e) {
				MessageBox.Show(e.Message, "Can't save spectra",
								MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			Cursor.Current = Cursors.Default;
		}

		#region Recently opened files
		/// <summary>
		/// Rebuilds RecentFiles from one setting string in which paths are joined by '*'. Empty
		/// pieces are dropped and paths whose file no longer exists are skipped, so "a.dat**b.dat"
		/// with only b.dat on disk yields just b.dat.
		/// </summary>
		private void LoadRecentFiles()
		{
			string[] files = Properties.Settings.Default.RecentFiles.Split(
											new char[]{'*'}, StringSplitOptions.RemoveEmptyEntries);
			RecentFiles = new StringCollection();
			foreach (string file in files)
				if (File.Exists(file))
					RecentFiles.Add(file);
		}

		/// <summary>
		/// Inverse of LoadRecentFiles: joins the list with '*' and adds no trailing separator, so
		/// an empty list stores "" and ["a","b"] stores "a*b". This method only assigns the
		/// setting; nothing here calls Save.
		/// </summary>
		private void SaveRecentFiles()
		{
			string files = "";
			foreach (string file in RecentFiles)
				if (files == "")
					files = file;
				else
					files = files + '*' + file;

			Properties.Settings.Default.RecentFiles = files;
		}

		/// <summary>
		/// Always records filename as LastFilename first, then moves or inserts it at index 0.
		/// IndexOf compares exact strings, so the same path spelled with different casing counts as
		/// a separate entry.
		/// </summary>
		private void AddRecentFile(string filename)
		{
			Properties.Settings.Default.LastFilename = filename;

			int i = RecentFiles.IndexOf(filename);
			// The file is already the most recent entry, so there is nothing to reorder.
			if (i == 0) return;

			// An entry further down is removed from its old slot so it doesn't appear twice after
			// the insert.
			if (i > 0)
				RecentFiles.RemoveAt(i);

			RecentFiles.Insert(0, filename);

			// Each call adds at most one entry, so removing the single item at index 8 (the
			// oldest) is enough to hold the list at 8.
			if (RecentFiles.Count > 8)
				RecentFiles.RemoveAt(8);
		}

		/// <summary>
		/// The submenu is rebuilt every time it opens, so it reflects the current RecentFiles. Each
		/// item shows only the file name, while the full path is stored in ToolTipText for the
		/// click handler to read back.
		/// </summary>
		private void openRecentFileToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			openRecentFileToolStripMenuItem.DropDownItems.Clear();
			if (RecentFiles != null)
				foreach (string file in RecentFiles) {
					ToolStripItem item = openRecentFileToolStripMenuItem.DropDownItems.Add(Path.GetFileName(file));
					item.ToolTipText = file;
				}
			// When there are no recent files, or RecentFiles hasn't been loaded yet, a disabled
			// "none" placeholder keeps the dropdown from being empty.
			if (openRecentFileToolStripMenuItem.DropDownItems.Count == 0) {
				ToolStripItem item = openRecentFileToolStripMenuItem.DropDownItems.Add("none");
				item.Enabled = false;
			}
		}

		private void openRecentFileToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// A true result from AskSaveModifiedData aborts the open and keeps the current data.
			if (AskSaveModifiedData())
				return;

			// Opens the full path stored in the item's tooltip, not the shortened text shown in
			// the menu.
			OpenSpectrumUI(e.ClickedItem.ToolTipText);
		}

		#endregion

		#region Printing and exporting to files

		/// <summary>
		/// Creates the print objects once and wires PrintPage to printDoc_PrintPage. That handler
		/// chooses its layout from DefaultPageSettings.Landscape, which starts out true here.
		/// </summary>
		private void InitPrinter()
		{
			pgSettings = new PageSettings();
			pgSettings.Landscape = true;
			prtSettings = new PrinterSettings();
			printDoc = new PrintDocument();
			printDoc.PrintPage += new PrintPageEventHandler(this.printDoc_PrintPage);
			// With OriginAtMargins false, printDoc_PrintPage does its own translation to the
			// margin corner.
			printDoc.OriginAtMargins = false;
			printDoc.DefaultPageSettings = pgSettings;
			printDoc.PrinterSettings = prtSettings;
		}

		/// <summary>
		/// The print dialog works on the shared printDoc, whose DocumentName is taken from the
		/// current data file. Printing happens only on OK, and the dialog is disposed afterwards in
		/// both cases.
		/// </summary>
		private void printMainMenu_Click(object sender, EventArgs e)
		{
			PrintForm printForm = new PrintForm();
			printDoc.DocumentName = Path.GetFileName(dataSet.Filename);
			printForm.Document = printDoc;

			if (printForm.ShowDialog() == DialogResult.OK)
				printDoc.Print();

			printForm.Dispose();
		}

		/// <summary>
		/// Draws a single page (HasMorePages is never set). Landscape shows the diagram across the
		/// margin area with an optional legend. Portrait puts the diagram in the top half and,
		/// below it, a metadata table, the comments, and columns of name, integral and centroid for
		/// each spectrum. Nothing is drawn for an empty data set.
		/// </summary>
		private void printDoc_PrintPage(object sender, PrintPageEventArgs e)
		{
			if (dataSet.Count == 0)
				return;

			// Size of the margin area in 1/100 inch; all clipping and layout below works in these
			// units.
			int twidth = e.MarginBounds.Width;
			int theight = e.MarginBounds.Height;
			bool showSoftwareModeWatermark = false;

			// In preview, only the origin is moved to the margin corner; page unit and scale are
			// left unchanged.
			if (printDoc.PrintController.IsPreview)
			{
				e.Graphics.TranslateTransform(e.MarginBounds.Left, e.MarginBounds.Top);
			}
			else
			{
				// When the calibration offset setting differs from ApplyDataCalibrOffset, the
				// printout carries the evaluation watermark. The explanatory message is shown
				// once, after which UserNotifiedAboutWatermark suppresses it.
				if (Properties.Settings.Default.DataCalibrOffset != ApplyDataCalibrOffset) {

					if (!UserNotifiedAboutWatermark)
					{
						MessageBox.Show(
							"A watermark logo will be included on the printed page.\r\n" +
							"\r\n" +
							"To remove it, please connect an actual Qwave, Qmini or Qstick spectrometer and run this application again. " +
							"You won't need to keep the device connected.",
							"Evaluation mode", MessageBoxButtons.OK, MessageBoxIcon.Information);
						
						UserNotifiedAboutWatermark = true;
					}
					showSoftwareModeWatermark = true;
				}

				// Points as page unit and a scale of 0.72 keep the drawing unit at 1/100 inch, in
				// which the fonts below are sized (9 pt = 12.5 units). Mono's PostScript graphics
				// places text in points whatever the page unit, lines in the page unit.
				e.Graphics.PageUnit = GraphicsUnit.Point;
				e.Graphics.ScaleTransform(0.72f, 0.72f);

				// MarginBounds is measured from the paper edge, but a printer's drawing origin is
				// the corner of its printable area. Subtracting PrintableArea places the drawing
				// at the margin: for example, a margin of 100 and a hard margin of 25 give a
				// translation of 75.
				e.Graphics.TranslateTransform(e.MarginBounds.Left - e.PageSettings.PrintableArea.Left,
											  e.MarginBounds.Top  - e.PageSettings.PrintableArea.Top);
			}

			// The transform is saved after origin and scale are set up, so the portrait layout can
			// return to it before each column's own translation.
			Matrix savedMatrix = e.Graphics.Transform;

			if (printDoc.DefaultPageSettings.Landscape)
			{
				Font printFont = new Font("Microsoft Sans Serif", 9 / 0.72f, GraphicsUnit.World);
				// The clip confines the diagram to the margin rectangle. The returned
				// DiagramControl supplies the borders used to position the legend.
				e.Graphics.Clip = new Region(new Rectangle(0, 0, twidth, theight));
				DiagramControl diagr = displaySpectrum1.DrawDiagramToGraphics(e.Graphics, printFont, dataSet.Filename,
																			  showSoftwareModeWatermark);

				// Height of one text line, used as the row pitch of the legend.
				float line = e.Graphics.MeasureString("M", printFont).Height;

				if (Properties.Settings.Default.PrintLegend)
				{
					// Left legend: names are stacked downward from 15 units inside the diagram's
					// top-left border, each drawn in its spectrum's curve colour.
					if (Properties.Settings.Default.PrintLegendOnLeft)
						for (int i = 0; i < dataSet.Count; i++)
							e.Graphics.DrawString(dataSet.Items[i].Name, printFont,
									  new SolidBrush(dataSet.Items[i].DiagrColor),
									  diagr.BorderLeft + 15, diagr.BorderTop+15 + i*line);
					else
					{
						// Right legend: each name is right-aligned 15 units inside the right
						// border by subtracting its measured width. With the watermark shown, the
						// list starts lower by one fourteenth of the clip width; a clip 1000 units
						// wide moves it down about 71 units.
						float top = diagr.BorderTop+15;
						if (showSoftwareModeWatermark)
							top += e.Graphics.ClipBounds.Width / 14;
						for (int i = 0; i < dataSet.Count; i++)
							e.Graphics.DrawString(dataSet.Items[i].Name, printFont,
										  new SolidBrush(dataSet.Items[i].DiagrColor),
										  twidth - diagr.BorderRight - 15
												 - e.Graphics.MeasureString(dataSet.Items[i].Name, printFont).Width,
										  top + i*line);
					}
				}
				// The landscape page is complete at this point; the portrait block below is never
				// reached.
				return;
			}
			else
			{
				// 7/0.72 ≈ 9.72 world units, which is 7 pt in the 1/100-inch units. lh is this
				// font's line height and serves as the row pitch of the table.
				Font smallFont = new Font("Microsoft Sans Serif", 7 / 0.72f, GraphicsUnit.World);
				float lh = e.Graphics.MeasureString("M", smallFont).Height;

				// The diagram is clipped to the upper half of the page. The clip is widened back
				// to the full area afterwards for the text below.
				e.Graphics.Clip = new Region(new Rectangle(0, 0, twidth, theight/2));
				DiagramControl diagr = displaySpectrum1.DrawDiagramToGraphics(
						e.Graphics, smallFont, dataSet.Filename, showSoftwareModeWatermark);

				e.Graphics.Clip = new Region(new Rectangle(0, 0, twidth, theight));
				// col2Width splits the width left after hMargin and the first column into three
				// result columns, each followed by cellMargin. For twidth 650: (650-40-180)/3 =
				// 143 (integer division), minus 8 gives 135. vMargin is the height below the
				// diagram minus 20.
				int hMargin = 40;
				int col1Width = 180;
				int cellMargin = 8;
				int col2Width = (twidth - hMargin - col1Width)/3 - cellMargin;
				int vMargin = theight/2 - 20;

				// Resets to the saved transform before moving the table origin 16 units below the
				// half-page line, so the offset is measured from the saved origin and not added to
				// the current transform.
				e.Graphics.Transform = savedMatrix;
				e.Graphics.TranslateTransform(hMargin, theight/2 + 16);

				// left and right are parallel arrays: index i pairs a label with its value. The
				// blank row and the empty value next to "Comments:" reserve space, because the
				// comments are drawn separately beneath. Indexes 0 and 4 are extended below, so
				// the order matters.
				string[] left  = new string[] {"Date:", "Sample:", "User:", "Light:", "Device:", "", "Comments:"};
				string[] right = new string[] {dataSet.Items[0].Date.ToShortDateString(),
											   dataSet.MetaData.SampleName,
											   dataSet.MetaData.UserName,
											   dataSet.MetaData.LightSource,
											   dataSet.MetaData.DeviceName,
											   "",
											   ""};

				// If data has been acquired on more than one date, indicate that:
				DateTime d0 = dataSet.Items[0].Date.Date;
				// Compares calendar days only, so spectra taken at different times on the same day
				// count as one date.
				for (int i = 1; i < dataSet.Count; i++)
					if (dataSet.Items[i].Date.Date != d0) {
						right[0] = right[0] + " and others";
						break;
					}

				// If serial number is available, complete device model name with it
				if (dataSet.MetaData.DeviceSerialNo != "")
					right[4] = right[4] + " (sn:" + dataSet.MetaData.DeviceSerialNo + ")";

				// Print keywords table
				for (int i = 0; i < left.Length; i++)
				{
					// Labels and values share row i at height i*lh.
					e.Graphics.DrawString(left[i], smallFont, Brushes.Black, 0, i * lh);
					// Values start 42 units right of their labels. Each is clipped to a one-line
					// rectangle covering the rest of the first column, so overlong text is cut off
					// instead of spilling into the next row or column.
					e.Graphics.DrawString(right[i], smallFont, Brushes.Black,
										  new RectangleF(42, i * lh, col1Width - 42, lh));
				}

				// Print comments
				e.Graphics.DrawString(dataSet.MetaData.Comments, smallFont, Brushes.Black,
									  new RectangleF(0, left.Length * lh, col2Width + hMargin - 4, vMargin - left.Length * lh));

				// Print names, integrals + centroids
				for (int col = 0; col < 3; col++)
				{
					// Each column resets to the saved transform and then moves to hMargin +
					// col1Width + cellMargin + (col2Width + cellMargin)*col. With col2Width 135,
					// the columns start at x = 228, 371 and 514.
					e.Graphics.Transform = savedMatrix;
					e.Graphics.TranslateTransform(hMargin + col1Width + cellMargin + (col2Width + cellMargin) * col,
												  theight/2 + 16);

					switch (col)
					{
						case 0: // Legend, peak colors
							// The header sits in row 0 and the rows start at 3 + (i+1)*lh, each
							// drawn in its curve colour. The text uses diagr.DiagramFont, while
							// the row pitch lh is measured with smallFont.
							e.Graphics.DrawString("Spectrum name:", diagr.DiagramFont, Brushes.Black, 0, 0);
							for (int i = 0; i < dataSet.Count; i++)
								e.Graphics.DrawString(dataSet.Items[i].Name, diagr.DiagramFont,
													  new SolidBrush(dataSet.Items[i].DiagrColor),
													  new RectangleF(0, 3 + (i+1) * lh, col2Width, lh));
							break;
						case 1: // Integral
							e.Graphics.DrawString("Integral:", diagr.DiagramFont, Brushes.Black, 0, 0);
							for (int i = 0; i < dataSet.Count; i++)
								e.Graphics.DrawString(dataSet.Items[i].FormatDoubleWithIntegratedIntensityUnit(dataSet.Items[i].Integral),
													  diagr.DiagramFont,
													  new SolidBrush(dataSet.Items[i].DiagrColor),
													  new RectangleF(0, 3 + (i+1) * lh, col2Width, lh));
							break;
						case 2: // Centroids
							e.Graphics.DrawString("Centroid:", diagr.DiagramFont, Brushes.Black, 0, 0);
							for (int i = 0; i < dataSet.Count; i++)
								e.Graphics.DrawString(dataSet.Items[i].Centroid.ToString("0.00") + " nm",
													  diagr.DiagramFont,
													  new SolidBrush(dataSet.Items[i].DiagrColor),
													  new RectangleF(0, 3 + (i+1) * lh, col2Width, lh));
							break;
					}
				}
			}
		}

		/// <summary>
		/// Exports the diagram. The user picks a file, then a size in mm (plus a resolution for
		/// bitmap formats). A PDF is written through DrawDiagramToPDF; other formats are rendered
		/// to a bitmap and saved according to the extension. The size and resolution settings are
		/// stored only after a successful write, so cancelling either dialog or choosing an unknown
		/// extension leaves them unchanged.
		/// </summary>
		private void exportDiagramToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = "Export diagram";
				dialog.Filter = "PDF|*.pdf|PNG|*.png|TIFF|*.tif;*.tiff|BMP|*.bmp|JPEG|*.jpg;*.jpeg";
				dialog.DefaultExt = "pdf";
				// Any exception while deriving the start folder and file name is swallowed, and
				// the dialog simply opens with its defaults.
				try {
					dialog.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastFilename);
					dialog.FileName = Path.GetFileNameWithoutExtension(dataSet.Filename);
				}
				catch {}

				if (dialog.ShowDialog() == DialogResult.OK)
				{
					using (SelectImageSizeForm imgform = new SelectImageSizeForm())
					{
						// The extension is lowercased so ".PNG" and ".png" match the same case
						// below.
						string ext = Path.GetExtension(dialog.FileName).TrimEnd().ToLower();

						imgform.ImageWidth = Properties.Settings.Default.ExportImageWidth;
						imgform.ImageHeight = Properties.Settings.Default.ExportImageHeight;
						imgform.ImageResolution = Properties.Settings.Default.ExportImageResolution;
						// Resolution applies only to bitmap output; the PDF is sized from width
						// and height alone.
						imgform.ShowResolution = ext != ".pdf";

						if (imgform.ShowDialog() != DialogResult.OK)
							return;

						// The same once-only notice as for printing. Here the watermark flag is
						// passed directly to the drawing calls below.
						if (Properties.Settings.Default.DataCalibrOffset != ApplyDataCalibrOffset &&
							!UserNotifiedAboutWatermark)
						{
							MessageBox.Show(
								"A watermark logo will be included on the exported image.\r\n" +
								"\r\n" +
								"To remove it, please connect an actual Qwave, Qmini or Qstick spectrometer and run this application again. " +
								"You won't need to keep the device connected.",
								"Evaluation mode", MessageBoxButtons.OK, MessageBoxIcon.Information);
							UserNotifiedAboutWatermark = true;
						}

						if (ext == ".pdf")
						{
							displaySpectrum1.DrawDiagramToPDF(dialog.FileName, imgform.ImageWidth, imgform.ImageHeight,
								Properties.Settings.Default.DataCalibrOffset != ApplyDataCalibrOffset);
						}
						else
						{
							// Pixel size is millimetres / 25.4 × dpi, rounded. For example, 160 mm
							// at 300 dpi gives 160/25.4 × 300 ≈ 1889.8, which rounds to 1890 px.
							Bitmap bitmap = new Bitmap(
								(int)(imgform.ImageWidth  / 25.4f * imgform.ImageResolution + 0.5f),
								(int)(imgform.ImageHeight / 25.4f * imgform.ImageResolution + 0.5f));
							// The diagram is drawn in 1/96-inch units, which the scale transform
							// makes resolution/96 pixels (3.125 at 300 dpi); the bitmap at
							// resolution/96 dpi gives the clip size in these units.
							bitmap.SetResolution(imgform.ImageResolution/96f, imgform.ImageResolution/96f);

							Graphics g = Graphics.FromImage(bitmap);
							g.PageUnit = GraphicsUnit.Pixel;
							g.ScaleTransform(imgform.ImageResolution/96f, imgform.ImageResolution/96f);
							g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
							// The clip is expressed in 1/96-inch units by dividing pixels by the
							// temporary resolution. For example, 1890 px / 3.125 = 604.8, rounded
							// to 605 units; after the 3.125 scale this covers about 1890 px.
							g.Clip = new Region(new Rectangle(0, 0, (int)(bitmap.Width  / bitmap.HorizontalResolution + 0.5),
																    (int)(bitmap.Height / bitmap.VerticalResolution + 0.5)));
							// A new bitmap's pixels are transparent; the white fill gives the
							// exported image a solid background.
							g.FillRectangle(Brushes.White, 0, 0, g.ClipBounds.Width, g.ClipBounds.Height);

							// An empty string is passed where the printout passes the data file
							// name. The font is 9 world units, i.e. 9/96 inch before scaling.
							displaySpectrum1.DrawDiagramToGraphics(g, new Font("Microsoft Sans Serif", 9, GraphicsUnit.World), "",
								Properties.Settings.Default.DataCalibrOffset != ApplyDataCalibrOffset);

							// The real dpi is written into the image so it opens at the chosen
							// physical size.
							bitmap.SetResolution(imgform.ImageResolution, imgform.ImageResolution);

							switch (ext)
							{
								case ".png":
									bitmap.Save(dialog.FileName, ImageFormat.Png);
									break;
								case ".tif":
								case ".tiff":
									bitmap.Save(dialog.FileName, ImageFormat.Tiff);
									break;
								case ".jpg":
								case ".jpeg":
									bitmap.Save(dialog.FileName, ImageFormat.Jpeg);
									break;
								case ".bmp":
									bitmap.Save(dialog.FileName, ImageFormat.Bmp);
									break;
								// An unrecognised extension (for example a typed "x.gif") shows an
								// error and returns before the settings are stored.
								default:
									MessageBox.Show("Unknown file format '" + ext + "'.", "Can't export diagram",
													MessageBoxButtons.OK, MessageBoxIcon.Error);
									return;
							}
						}

						Properties.Settings.Default.ExportImageWidth = imgform.ImageWidth;
						Properties.Settings.Default.ExportImageHeight = imgform.ImageHeight;
						Properties.Settings.Default.ExportImageResolution = imgform.ImageResolution;
					}
				}
			}
		}

		/// <summary>
		/// Writes the selected spectrum's peaks as tab-separated text: a title line, a header line,
		/// then one row per peak with the wavelength converted from the peak's pixel index, the
		/// height, and the FWHM. Returns at once when nothing is selected.
		/// </summary>
		private void exportPeaksToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (dataSet.SelectedIndex < 0)
				return;

			Spectrum spect = dataSet.Items[dataSet.SelectedIndex];

			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = "Save peak data of selected spectrum";
				dialog.Filter = "ASCII data files|*.dat|All files|*.*";
				dialog.DefaultExt = "dat";
				try {
					dialog.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastFilename);
					// The suggested name combines the data file's base name, the spectrum name and
					// " peaks.dat", e.g. "run1 Lamp peaks.dat".
					dialog.FileName = Path.GetFileNameWithoutExtension(dataSet.Filename) + ' ' + spect.Name + " peaks.dat";
				}
				catch {}

				if (dialog.ShowDialog() == DialogResult.OK)
				{
					double[] lambda = dataSet.Lambdas.Lambda;
					// The finally block closes the writer even if a write throws; the exception
					// itself still propagates.
					StreamWriter writer = new StreamWriter(dialog.FileName);
					try
					{
						writer.WriteLine("Peaks in " + spect.Name);
						writer.WriteLine("Wavelength [nm]\tHeight\tFWHM [nm]");

						for (int i = 0; i < spect.PeakCount; i++)
						{
							// Wavelength and height use default number formatting for the current
							// culture, unlike the fixed three-decimal width column.
							writer.Write(dataSet.Lambdas.GetLambdaFromPixel(spect.PeakPosIndex[i]) + "\t");
							writer.Write(spect.PeakHeight[i] + "\t");
							double width = spect.GetPeakWidth_nm(i);
							// A positive width is written with three decimals. A negative width is
							// written as its absolute value in parentheses, so -1.25 becomes
							// "(1.250)". A zero width leaves the column empty.
							if (width > 0) writer.Write(width.ToString("0.000"));
							if (width < 0) writer.Write('(' + (-width).ToString("0.000") + ')');
							writer.WriteLine();
						}
					}
					finally
					{
						writer.Close();
					}
				}
			}
		}

		#endregion

		#region Options

		/// <summary>
		/// After OK in the options dialog, the new settings are applied in this order:
		/// UpdateSettings, recomputation of the device wavelengths, a data-changed notification,
		/// the colorimetry window if it is open, the exposure limits if a device exists, and
		/// finally DriverChanged.
		/// </summary>
		private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (OptionsForm form = new OptionsForm())
				if (form.ShowDialog() == DialogResult.OK) {
					UpdateSettings();
					if (currentDeviceLambdas != null)
						currentDeviceLambdas.CalcNewValues();
					// Passing the current Modified value leaves the unsaved-changes state as it
					// was, so changing options doesn't mark the data as modified.
					dataSet.DoDataChanged(-1, false, false, true, dataSet.Modified);

					if (colorimetryDetails != null)
						colorimetryDetails.UpdateDisplay();
					if (Spectr != null)
						ExposureLimitsChanged();
					DriverChanged();
				}
		}

		/// <summary>
		/// Pushes the stored settings into the running UI and into SpectrumSettings: peak finder
		/// parameters, colour settings, time unit labels, specialised menus, Raman orientation, a
		/// new device selection form, and the calibration lines read from file. Every call replaces
		/// configForm1 with a fresh DeviceSelectForm.
		/// </summary>
		private void UpdateSettings()
		{
			UpdatePeakFinderParameters(this, EventArgs.Empty);

			// Update SpectrumSettings singleton
			SpectrumSettings.ColorFuncs = (SpectrumKit.ColorFunctions)Properties.Settings.Default.ColorFunctions;
			SpectrumSettings.LuminosityFunction = (SpectrumKit.LuminosityFunctions)Properties.Settings.Default.LuminosityFunction;
			// The stored ReferenceWhite value is offset by 10 from the Illuminant enum, so the
			// subtraction converts it.
			SpectrumSettings.ReferenceWhite = (SpectrumKit.Illuminant)(Properties.Settings.Default.ReferenceWhite - 10);
			SpectrumSettings.RgbSpace = Properties.Settings.Default.RGBSpace;
			if (listPropertiesControl1 != null)
				listPropertiesControl1.UpdateChromaticityDiagram();

			// Set time base
			switch (Properties.Settings.Default.TimeUnitFactor)
			{
				// A factor of 1000 shows ms and 1000000 shows µs; any other value, 1 included,
				// falls back to seconds. All three time labels then get the same text.
				case 1000: ExpTimeUnitLabel.Text = "ms";
						   break;
				case 1000000: ExpTimeUnitLabel.Text = "µs";
							  break;
				default: ExpTimeUnitLabel.Text = "s";
						 break;
			}
			TotalTimeUnitLabel.Text = ExpTimeUnitLabel.Text;
			MaxTimeUnitLabel.Text = ExpTimeUnitLabel.Text;
			UpdateExpTimeDisplay();

			// Specialized/debug features
			specialToolStripMenuItem.Visible = Properties.Settings.Default.EnableSpecializedFeatures;
			// F3 and F4 work only while the specialised menu is visible, so the shortcuts can't
			// reach hidden commands.
			togglePin0PulsedOutputToolStripMenuItem.ShortcutKeys = specialToolStripMenuItem.Visible ? Keys.F3 : Keys.None;
			toggleAllPinsMainMenu.ShortcutKeys = specialToolStripMenuItem.Visible ? Keys.F4 : Keys.None;

			displaySpectrum1.RamanOrientationNegative = Properties.Settings.Default.RamanOrientationNegative;

			// SearchForVersaPic selects which list of spectrometer classes the selection form
			// searches.
			if (Properties.Settings.Default.SearchForVersaPic)
				configForm1 = new DeviceSelectForm(SpectrClassesWithVersaPic);

			else
				configForm1 = new DeviceSelectForm(SpectrClassesWithoutVersaPic);

			// The title is set on whichever form was just created.
			configForm1.WindowTitle = "Select spectrometer";

			// Read spectrum calibration lines
			displaySpectrum1.ClearLines();
			// Each line of the file holds a wavelength, optionally followed by a tab and a label;
			// only the first two fields are used. ClearLines runs first, so a missing file leaves
			// the diagram without lines.
			if (File.Exists(Properties.Settings.Default.SpectrLinesFile))
			{
				// Splitting on both '\n' and '\r' and removing empty entries handles CRLF endings,
				// LF endings and blank lines alike.
				char[] sch = {'\n', '\r'};
				char[] fsch = {'\t'};

				StreamReader f = new StreamReader(Properties.Settings.Default.SpectrLinesFile);
				string[] flines = f.ReadToEnd().Split(sch, StringSplitOptions.RemoveEmptyEntries);
				f.Close();

				for (int i = 0; i < flines.Length; i++)
				{
					// Commas are turned into dots so "589,3" parses as 589.3 under the invariant
					// culture. Lines whose first field doesn't parse are skipped.
					string[] fvalsstr = flines[i].Split(fsch, StringSplitOptions.RemoveEmptyEntries);
					if (fvalsstr.Length > 0)
						fvalsstr[0] = fvalsstr[0].Replace(',', '.');

					double wl;
					if (fvalsstr.Length > 0 && double.TryParse(fvalsstr[0], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out wl))
					{
						if (fvalsstr.Length > 1)
							displaySpectrum1.AddVerticalLine(wl, fvalsstr[1]);
						else
							displaySpectrum1.AddVerticalLine(wl, "");
					}
				}
			}
		}

		#endregion

		private void clearAllMainMenu_Click(object sender, EventArgs e)
		{
			// Delegates to the list control's button handler, so the menu item and the button
			// share one code path.
			listPropertiesControl1.clearAllButton_Click(this, EventArgs.Empty);
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		#region Acquisition control

		#region Connect/disconnect

		/// <summary>
		/// Works as a toggle: an open device is closed. Otherwise the device list is refreshed. If
		/// a device is already selected after UpdateList, it is opened without a dialog; if not,
		/// the selection dialog is shown and OK opens the chosen device.
		/// </summary>
		private void ConnectButton_Click(object sender, EventArgs e)
		{
			if (Spectr != null && Spectr.IsOpen) {
				CloseDriver();
				return;
			}

			configForm1.UpdateList();

			// If there is only one spectrometer, use it automatically
			if (configForm1.SelectedDevice != null)
				InitializeDriver(configForm1.SelectedDevice as RgbDriverKit.Spectrometer);

			else if (configForm1.ShowDialog() == DialogResult.OK)
				InitializeDriver(configForm1.SelectedDevice as RgbDriverKit.Spectrometer);
		}

		#endregion

		#region Device properties

		private void showDevicePropertiesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Shows the current Spectr's properties in a modal dialog that is disposed on close.
			using (DevicePropertiesForm form = new DevicePropertiesForm())
			{
				form.Spectr = Spectr;
				form.ShowDialog();
			}
		}

		#endregion

		#region Device configuration
		private void deviceConfigurationMainMenu_Click(object sender, EventArgs e)
		{
			// Configuration is allowed only while acquisition is idle.
			if (AcquState != AcquisitionState.Idle)
				return;

			using (DeviceConfigurationForm form = new DeviceConfigurationForm())
			{
				form.Spectr = Spectr;
				form.ShowDialog();

				// A firmware update can replace the spectrometer object, so the form's Spectr is
				// taken back and DriverChanged refreshes everything that depends on it.
				if (form.FirmwareUpdated)
				{
					Spectr = form.Spectr;
					DriverChanged();
				}
			}

			UpdatePinStateButtons();

			// If the device ended up closed after configuration, the status label is updated and
			// the driver-dependent UI is refreshed again.
			if (!Spectr.IsOpen)
			{
				DeviceStatusLabel.Text = "Spectrometer closed";
				DriverChanged();
			}
		}
		#endregion

		#region Capture spectrum
		private void singleShotMainMenu_Click(object sender, EventArgs e)
		{
			toolStrip1.Focus();   // Enter in numeric text box doesn't lose focus right away
			// The checks run before AcquState is set; setting the state last is what requests the
			// single shot.
			CheckTemperatureAndStuff();
			AcquState = AcquisitionState.SingleShot;
		}

		private void startMainMenu_Click(object sender, EventArgs e)
		{
			toolStrip1.Focus();   // Enter in numeric text box doesn't lose focus right away
			CheckTemperatureAndStuff();
			ExpSeriesStartTime = DateTime.Now;
			// ExpStartTime is set one trigger interval in the past (5 s ago for a 5 s interval),
			// so a full interval has already elapsed when continuous acquisition begins.
			ExpStartTime = DateTime.Now - TimeSpan.FromSeconds((double)TriggerIntervalFloatTextBox.Value);
			AcquState = AcquisitionState.Continuous;
		}

		private void stopMainMenu_Click(object sender, EventArgs e)
		{
			StopAcquisition();
		}
		#endregion

		#region Tools
		private void keepSpectrumMainMenu_Click(object sender, EventArgs e)
		{
			listPropertiesControl1.keepButton_Click(this, EventArgs.Empty);
		}

		private void setWavelengthRangeMainMenu_Click(object sender, EventArgs e)
		{
			// Applies only to scanning spectrometers; other devices return at once.
			if (!(Spectr is ScanningSpectrometer))
				return;

			using (NewWavelengthScaleForm form = new NewWavelengthScaleForm())
			{
				// We loop in case we got ArgumentException
				do
				{
					// Start, end and step are read back from the device on every pass, so after a
					// failed assignment the form shows the device's actual state, even if some of
					// the three values were already set.
					form.From = (float)(Spectr as ScanningSpectrometer).WavelengthStart;
					form.To   = (float)(Spectr as ScanningSpectrometer).WavelengthEnd;
					form.Step = (float)(Spectr as ScanningSpectrometer).WavelengthStep;

					if (form.ShowDialog() == DialogResult.OK)
					{
						try {
							(Spectr as ScanningSpectrometer).WavelengthStart = form.From;
							(Spectr as ScanningSpectrometer).WavelengthEnd = form.To;
							(Spectr as ScanningSpectrometer).WavelengthStep = form.Step;
							// Leaves the loop once all three values are accepted. An
							// ArgumentException shows its message and opens the form again; Cancel
							// exits.
							break;
						}
						catch (ArgumentException ex) {
							MessageBox.Show(ex.Message, "Can't set wavelength range", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
					else
						break;
				} while (true);
			}
		}

		private void showFWHMMainMenu_Click(object sender, EventArgs e)
		{
			// Any existing FWHM window is closed and a new one is bound to the current dataSet, so
			// this handler leaves only one window open. The same pattern is used for the other
			// tool windows below.
			if (displayFWHM != null)
				displayFWHM.Close();
			displayFWHM = new DisplayFWHM();
			displayFWHM.DataSet = dataSet;
			displayFWHM.Owner = this;
			displayFWHM.Show();
		}

		private void showPeakHeightAdjustmentToolMainMenu_Click(object sender, EventArgs e)
		{
			if (peakHeightTool != null)
				peakHeightTool.Close();
			peakHeightTool = new PeakHeightAdjustmentTool();
			peakHeightTool.DataSet = dataSet;
			peakHeightTool.Owner = this;
			peakHeightTool.Show();
		}

		private void showHistogramMainMenu_Click(object sender, EventArgs e)
		{
			if (histogramForm != null)
				histogramForm.Close();
			histogramForm = new HistogramForm();
			histogramForm.DataSet = dataSet;
			histogramForm.Owner = this;
			histogramForm.Show();
		}

		private void showColorimetryDetailsMainMenu_Click(object sender, EventArgs e)
		{
			if (colorimetryDetails != null)
				colorimetryDetails.Close();
			colorimetryDetails = new ColorimetryDetailsForm();
			colorimetryDetails.DataSet = dataSet;
			colorimetryDetails.Owner = this;
			colorimetryDetails.Show();
		}

		private void showHistoryMainMenu_Click(object sender, EventArgs e)
		{
			// Unlike the other tool windows, the history window is created once and reused. Later
			// calls only Show it and keep the DataSet assigned when it was created.
			if (displayHistory == null) {
				displayHistory = new DisplayHistory();
				displayHistory.Owner = this;
				displayHistory.DataSet = dataSet;
			}

			displayHistory.Show();
		}
		#endregion

		#region Peak finder parameters
		private void peakFinderParametersMainMenu_Click(object sender, EventArgs e)
		{
			if (peakSliders != null)
				peakSliders.Close();
			peakSliders = new PeakSliderForm();
			// Each slider change calls UpdatePeakFinderParameters, so the new values apply live.
			peakSliders.AnyValueChanged += new EventHandler(UpdatePeakFinderParameters);
			peakSliders.Owner = this;
			// Places the slider window 20 px inside the main window's right edge and 80 px below
			// its top.
			peakSliders.Location = new Point(Location.X + this.Width - 20 - peakSliders.Width, Location.Y + 80);
			peakSliders.Show();
		}
		#endregion

		#region Processing
		private void adjustOffsetMainMenu_Click(object sender, EventArgs e)
		{
			if (dataSet.Count == 0) return;
			// Requires a selected spectrum; the form is modal and disposed after it closes.
			if (dataSet.SelectedIndex < 0) return;

			AdjustOffsetForm offsetForm = new AdjustOffsetForm();
			offsetForm.DataSet = dataSet;
			offsetForm.ShowDialog();
			offsetForm.Dispose();
		}

		private void normalizeMainMenu_Click(object sender, EventArgs e)
		{
			if (dataSet.Count == 0) return;

			using (NormalizeForm normForm = new NormalizeForm())
			{
				// The same handler serves two menu items; the sender decides whether normalisation
				// applies to all spectra.
				normForm.ApplyToAll = sender == normalizeAllByValueMainMenu;
				normForm.DataSet = dataSet;
				normForm.ShowDialog();
			}
		}

		private void spectralAveragingMainMenu_Click(object sender, EventArgs e)
		{
			if (dataSet.Count == 0) return;
			if (dataSet.SelectedIndex < 0) return;

			SpectralAvgForm avgForm = new SpectralAvgForm();
			avgForm.DataSet = dataSet;
			avgForm.ShowDialog();
			avgForm.Dispose();
		}

		private void differentiateMainMenu_Click(object sender, EventArgs e)
		{
			if (dataSet.Count == 0) return;
			if (dataSet.SelectedIndex < 0) return;

			// The old values, intensity unit and Modified flag are saved before differentiating,
			// so Cancel restores both the data and the unsaved-changes state exactly. Cloning
			// keeps the saved values separate from what Differentiate changes.
			Spectrum spect = dataSet.Items[dataSet.SelectedIndex];
			double[] oldData = (double[])spect.Value.Clone();
			IntensityUnits oldUnit = spect.IntensityUnit;
			bool oldModified = dataSet.Modified;

			spect.Differentiate();
			// The unit is set to counts for the derivative taken with respect to pixel number.
			spect.IntensityUnit = IntensityUnits.counts;
			// The last argument takes the Modified value, as the restore call below shows by
			// passing oldModified.
			dataSet.DoDataChanged(dataSet.SelectedIndex, true, false, false, true);

			if (MessageBox.Show(
				'"' + spect.Name + "\" has been differentiated with respect to the pixel number." + Environment.NewLine + Environment.NewLine +
				"Do you want to keep the changes?", "Differentiate",
				MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
			{
				// Restore old values
				spect.Value = oldData;
				spect.IntensityUnit = oldUnit;
				dataSet.DoDataChanged(dataSet.SelectedIndex, true, false, false, oldModified);
			}
		}

		private void adjustWavelengthsMainMenu_Click(object sender, EventArgs e)
		{
			if (dataSet.Count == 0) return;

			AdjustWavelengthsForm awform = new AdjustWavelengthsForm();
			awform.DataSet = dataSet;
			awform.Spectr = Spectr;
			awform.ShowDialog();
			awform.Dispose();
		}

		private void arithmeticsMainMenu_Click(object sender, EventArgs e)
		{
			// Arithmetic needs at least two spectra.
			if (dataSet.Count < 2) return;

			ArithmeticsForm arithForm = new ArithmeticsForm();
			arithForm.DataSet = dataSet;
			arithForm.ShowDialog();
			arithForm.Dispose();
		}

		private void duplicateMainMenu_Click(object sender, EventArgs e)
		{
			if (dataSet.SelectedIndex < 0) return;
			if (dataSet.LastItemIsCurrentSpectrum)
				dataSet.LastItemIsCurrentSpectrum = false;

			// The clone gets a "Copy of " prefix, so "Lamp" becomes "Copy of Lamp", and is added
			// with the data set's current wavelength scale.
			Spectrum spect = dataSet.Items[dataSet.SelectedIndex];
			Spectrum newspect = spect.Clone() as Spectrum;
			newspect.Name = "Copy of " + spect.Name;

			AddSpectrumToList(newspect, dataSet.Lambdas);
		}

		#endregion

		private void showLoupeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			displaySpectrum1.ShowLoupe();
		}
		#endregion
	}
}
