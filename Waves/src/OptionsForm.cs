using System;
using System.Windows.Forms;
using SpectrumKit;

namespace Waves
{
	/// <summary>
	/// Edits the program settings. OK stores them; the main window then reads them again.
	/// </summary>
	public class OptionsForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.TabPage deviceTabPage;
		private System.Windows.Forms.TabPage colorTabPage;
		private System.Windows.Forms.TabPage peaksTabPage;
		private System.Windows.Forms.CheckBox saveZipCheckBox;
		private System.Windows.Forms.CheckBox warnDeletingCheckBox;
		private System.Windows.Forms.CheckBox ramanCheckBox;
		private System.Windows.Forms.CheckBox specialCheckBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox linesFileTextBox;
		private System.Windows.Forms.Button linesFileButton;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox timeUnitComboBox;
		private System.Windows.Forms.CheckBox warnTemperatureCheckBox;
		private System.Windows.Forms.CheckBox warnOutputCheckBox;
		private System.Windows.Forms.CheckBox showPinsCheckBox;
		private System.Windows.Forms.CheckBox dontChangePinsCheckBox;
		private System.Windows.Forms.CheckBox sampleTemperatureCheckBox;
		private System.Windows.Forms.CheckBox irradianceCheckBox;
		private System.Windows.Forms.CheckBox versaPicCheckBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox relativeUnitComboBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox colorFunctionsComboBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox luminosityComboBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox referenceWhiteComboBox;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox rgbSpaceComboBox;
		private System.Windows.Forms.Label label8;
		private ScienceKit.FloatTextBox rgbRangeTextBox;
		private System.Windows.Forms.Label label9;
		private ScienceKit.FloatTextBox absThresholdTextBox;
		private System.Windows.Forms.Label label10;
		private ScienceKit.FloatTextBox relThresholdTextBox;
		private System.Windows.Forms.Label label11;
		private ScienceKit.FloatTextBox posThresholdTextBox;
		private System.Windows.Forms.Label label12;
		private ScienceKit.FloatTextBox widthHeightTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// TimeUnitFactor per entry of the time unit list.
		/// </summary>
		private static readonly int[] timeUnitFactors = { 1, 1000, 1000000 };

		public OptionsForm() {
			InitializeComponent();
			Properties.Settings s = Properties.Settings.Default;
			saveZipCheckBox.Checked = s.SaveZip;
			warnDeletingCheckBox.Checked = s.WarnDeletingUnsaved;
			ramanCheckBox.Checked = s.RamanOrientationNegative;
			specialCheckBox.Checked = s.EnableSpecializedFeatures;
			linesFileTextBox.Text = s.SpectrLinesFile;
			// A stored factor not in the table gives -1, which Math.Max turns into seconds, and OK
			// then saves 1. Example: 1000 selects ms.
			timeUnitComboBox.SelectedIndex = Math.Max(0, Array.IndexOf(timeUnitFactors, s.TimeUnitFactor));
			warnTemperatureCheckBox.Checked = s.WarnCCDTemperature;
			warnOutputCheckBox.Checked = s.WarnOutputDuringExposure;
			showPinsCheckBox.Checked = s.ShowPinStateButtons;
			dontChangePinsCheckBox.Checked = s.DontChangePinsForBackgroundSpectrum;
			// Only sensor 1 checks the box; any other stored value comes back as 0 after OK.
			sampleTemperatureCheckBox.Checked = s.PreferredTemperatureSensor == 1;
			irradianceCheckBox.Checked = s.DeviceIrradianceCalibrated;
			versaPicCheckBox.Checked = s.SearchForVersaPic;
			// The relative units run from Relative (ratio) to AbsorbanceLogE in the enum.
			for (int u = (int)IntensityUnits.Relative; u <= (int)IntensityUnits.AbsorbanceLogE; u++)
				relativeUnitComboBox.Items.Add(Spectrum.intensityUnitDisplayStr[u]);
			// The index is the offset from Relative. Example: Relative + 2 selects the third
			// entry; a unit before Relative falls back to the first.
			relativeUnitComboBox.SelectedIndex = Math.Max(0, (int)s.PreferredRelativeUnit - (int)IntensityUnits.Relative);
			// ColorFunctions is used as the index directly, so it must be 0 or 1 for the two
			// designer items.
			colorFunctionsComboBox.SelectedIndex = s.ColorFunctions;
			luminosityComboBox.Items.AddRange(ColorimetryTables.LuminosityFunctionName);
			luminosityComboBox.SelectedIndex = s.LuminosityFunction;
			// Only illuminants below None are listed, so the item index equals the Illuminant
			// value.
			for (int il = 0; il < (int)Illuminant.None; il++)
				referenceWhiteComboBox.Items.Add(ColorimetryTables.IlluminantName[il]);
			// ReferenceWhite holds 10 + Illuminant.
			referenceWhiteComboBox.SelectedIndex = s.ReferenceWhite - 10;
			// Names come in enum value order and the index is cast back to RGBSpaces, so the
			// values must run 0, 1, 2 without gaps.
			rgbSpaceComboBox.Items.AddRange(Enum.GetNames(typeof(RGBSpaces)));
			rgbSpaceComboBox.SelectedIndex = (int)s.RGBSpace;
			rgbRangeTextBox.Value = s.RGBDisplayRange;
			absThresholdTextBox.Value = s.PeakAbsThreshold;
			relThresholdTextBox.Value = s.PeakRelThreshold;
			posThresholdTextBox.Value = s.PeakPosThreshold;
			widthHeightTextBox.Value = s.PeakWidthHeight;
		}

		private void linesFileButton_Click(object sender, EventArgs e) {
			using (OpenFileDialog dialog = new OpenFileDialog()) {
				dialog.Title = "Marker lines file";
				dialog.Filter = "Text files|*.txt;*.dat|All files|*.*";
				if (dialog.ShowDialog() == DialogResult.OK)
					linesFileTextBox.Text = dialog.FileName;
			}
		}

		/// <summary>
		/// Cancel or the close box leaves every setting unchanged.
		/// </summary>
		private void OptionsForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (DialogResult != DialogResult.OK)
				return;
			Properties.Settings s = Properties.Settings.Default;
			s.SaveZip = saveZipCheckBox.Checked;
			s.WarnDeletingUnsaved = warnDeletingCheckBox.Checked;
			s.RamanOrientationNegative = ramanCheckBox.Checked;
			s.EnableSpecializedFeatures = specialCheckBox.Checked;
			s.SpectrLinesFile = linesFileTextBox.Text;
			// The table order must match the s, ms, µs items. The constructor always sets an index
			// and the list is DropDownList, so it is never -1 here.
			s.TimeUnitFactor = timeUnitFactors[timeUnitComboBox.SelectedIndex];
			s.WarnCCDTemperature = warnTemperatureCheckBox.Checked;
			s.WarnOutputDuringExposure = warnOutputCheckBox.Checked;
			s.ShowPinStateButtons = showPinsCheckBox.Checked;
			s.DontChangePinsForBackgroundSpectrum = dontChangePinsCheckBox.Checked;
			s.PreferredTemperatureSensor = sampleTemperatureCheckBox.Checked ? 1 : 0;
			s.DeviceIrradianceCalibrated = irradianceCheckBox.Checked;
			s.SearchForVersaPic = versaPicCheckBox.Checked;
			// This is the inverse of the offset used in the constructor.
			s.PreferredRelativeUnit = (IntensityUnits)((int)IntensityUnits.Relative + relativeUnitComboBox.SelectedIndex);
			s.ColorFunctions = colorFunctionsComboBox.SelectedIndex;
			s.LuminosityFunction = luminosityComboBox.SelectedIndex;
			// This must undo the -10 of the constructor. Example: the fourth entry, index 3, is
			// stored as 13.
			s.ReferenceWhite = 10 + referenceWhiteComboBox.SelectedIndex;
			s.RGBSpace = (RGBSpaces)rgbSpaceComboBox.SelectedIndex;
			// The numeric boxes are evaluated before their Values are copied.
			rgbRangeTextBox.Evaluate();
			absThresholdTextBox.Evaluate();
			relThresholdTextBox.Evaluate();
			posThresholdTextBox.Evaluate();
			widthHeightTextBox.Evaluate();
			s.RGBDisplayRange = rgbRangeTextBox.Value;
			s.PeakAbsThreshold = absThresholdTextBox.Value;
			s.PeakRelThreshold = relThresholdTextBox.Value;
			s.PeakPosThreshold = posThresholdTextBox.Value;
			s.PeakWidthHeight = widthHeightTextBox.Value;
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
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.deviceTabPage = new System.Windows.Forms.TabPage();
			this.colorTabPage = new System.Windows.Forms.TabPage();
			this.peaksTabPage = new System.Windows.Forms.TabPage();
			this.saveZipCheckBox = new System.Windows.Forms.CheckBox();
			this.warnDeletingCheckBox = new System.Windows.Forms.CheckBox();
			this.ramanCheckBox = new System.Windows.Forms.CheckBox();
			this.specialCheckBox = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.linesFileTextBox = new System.Windows.Forms.TextBox();
			this.linesFileButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.timeUnitComboBox = new System.Windows.Forms.ComboBox();
			this.warnTemperatureCheckBox = new System.Windows.Forms.CheckBox();
			this.warnOutputCheckBox = new System.Windows.Forms.CheckBox();
			this.showPinsCheckBox = new System.Windows.Forms.CheckBox();
			this.dontChangePinsCheckBox = new System.Windows.Forms.CheckBox();
			this.sampleTemperatureCheckBox = new System.Windows.Forms.CheckBox();
			this.irradianceCheckBox = new System.Windows.Forms.CheckBox();
			this.versaPicCheckBox = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.relativeUnitComboBox = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.colorFunctionsComboBox = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.luminosityComboBox = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.referenceWhiteComboBox = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.rgbSpaceComboBox = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.rgbRangeTextBox = new ScienceKit.FloatTextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.absThresholdTextBox = new ScienceKit.FloatTextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.relThresholdTextBox = new ScienceKit.FloatTextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.posThresholdTextBox = new ScienceKit.FloatTextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.widthHeightTextBox = new ScienceKit.FloatTextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.deviceTabPage.SuspendLayout();
			this.colorTabPage.SuspendLayout();
			this.peaksTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.generalTabPage);
			this.tabControl1.Controls.Add(this.deviceTabPage);
			this.tabControl1.Controls.Add(this.colorTabPage);
			this.tabControl1.Controls.Add(this.peaksTabPage);
			this.tabControl1.Location = new System.Drawing.Point(12, 12);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(420, 250);
			this.tabControl1.TabIndex = 0;
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.saveZipCheckBox);
			this.generalTabPage.Controls.Add(this.warnDeletingCheckBox);
			this.generalTabPage.Controls.Add(this.ramanCheckBox);
			this.generalTabPage.Controls.Add(this.specialCheckBox);
			this.generalTabPage.Controls.Add(this.label1);
			this.generalTabPage.Controls.Add(this.linesFileTextBox);
			this.generalTabPage.Controls.Add(this.linesFileButton);
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.generalTabPage.TabIndex = 0;
			this.generalTabPage.Text = "General";
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// saveZipCheckBox
			// 
			this.saveZipCheckBox.AutoSize = true;
			this.saveZipCheckBox.Location = new System.Drawing.Point(12, 12);
			this.saveZipCheckBox.Name = "saveZipCheckBox";
			this.saveZipCheckBox.TabIndex = 0;
			this.saveZipCheckBox.Text = "Save spectrum data as compressed zip files";
			// 
			// warnDeletingCheckBox
			// 
			this.warnDeletingCheckBox.AutoSize = true;
			this.warnDeletingCheckBox.Location = new System.Drawing.Point(12, 35);
			this.warnDeletingCheckBox.Name = "warnDeletingCheckBox";
			this.warnDeletingCheckBox.TabIndex = 1;
			this.warnDeletingCheckBox.Text = "Ask before unsaved spectra are discarded";
			// 
			// ramanCheckBox
			// 
			this.ramanCheckBox.AutoSize = true;
			this.ramanCheckBox.Location = new System.Drawing.Point(12, 58);
			this.ramanCheckBox.Name = "ramanCheckBox";
			this.ramanCheckBox.TabIndex = 2;
			this.ramanCheckBox.Text = "Negative Raman shifts for Stokes lines";
			// 
			// specialCheckBox
			// 
			this.specialCheckBox.AutoSize = true;
			this.specialCheckBox.Location = new System.Drawing.Point(12, 81);
			this.specialCheckBox.Name = "specialCheckBox";
			this.specialCheckBox.TabIndex = 3;
			this.specialCheckBox.Text = "Enable specialized features";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 114);
			this.label1.Name = "label1";
			this.label1.TabIndex = 4;
			this.label1.Text = "Marker lines file:";
			// 
			// linesFileTextBox
			// 
			this.linesFileTextBox.Location = new System.Drawing.Point(12, 132);
			this.linesFileTextBox.Name = "linesFileTextBox";
			this.linesFileTextBox.Size = new System.Drawing.Size(340, 20);
			this.linesFileTextBox.TabIndex = 5;
			// 
			// linesFileButton
			// 
			this.linesFileButton.Location = new System.Drawing.Point(358, 130);
			this.linesFileButton.Name = "linesFileButton";
			this.linesFileButton.Size = new System.Drawing.Size(40, 23);
			this.linesFileButton.TabIndex = 6;
			this.linesFileButton.Text = "...";
			this.linesFileButton.UseVisualStyleBackColor = true;
			this.linesFileButton.Click += new System.EventHandler(this.linesFileButton_Click);
			// 
			// deviceTabPage
			// 
			this.deviceTabPage.Controls.Add(this.label2);
			this.deviceTabPage.Controls.Add(this.timeUnitComboBox);
			this.deviceTabPage.Controls.Add(this.warnTemperatureCheckBox);
			this.deviceTabPage.Controls.Add(this.warnOutputCheckBox);
			this.deviceTabPage.Controls.Add(this.showPinsCheckBox);
			this.deviceTabPage.Controls.Add(this.dontChangePinsCheckBox);
			this.deviceTabPage.Controls.Add(this.sampleTemperatureCheckBox);
			this.deviceTabPage.Controls.Add(this.irradianceCheckBox);
			this.deviceTabPage.Controls.Add(this.versaPicCheckBox);
			this.deviceTabPage.Controls.Add(this.label3);
			this.deviceTabPage.Controls.Add(this.relativeUnitComboBox);
			this.deviceTabPage.Name = "deviceTabPage";
			this.deviceTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.deviceTabPage.TabIndex = 1;
			this.deviceTabPage.Text = "Measurement";
			this.deviceTabPage.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(9, 15);
			this.label2.Name = "label2";
			this.label2.TabIndex = 0;
			this.label2.Text = "Exposure time unit:";
			// 
			// timeUnitComboBox
			// 
			this.timeUnitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.timeUnitComboBox.Items.AddRange(new object[] {
			"s",
			"ms",
			"µs"});
			this.timeUnitComboBox.Location = new System.Drawing.Point(150, 12);
			this.timeUnitComboBox.Name = "timeUnitComboBox";
			this.timeUnitComboBox.Size = new System.Drawing.Size(60, 21);
			this.timeUnitComboBox.TabIndex = 1;
			// 
			// warnTemperatureCheckBox
			// 
			this.warnTemperatureCheckBox.AutoSize = true;
			this.warnTemperatureCheckBox.Location = new System.Drawing.Point(12, 42);
			this.warnTemperatureCheckBox.Name = "warnTemperatureCheckBox";
			this.warnTemperatureCheckBox.TabIndex = 2;
			this.warnTemperatureCheckBox.Text = "Warn when the temperature differs from the calibration temperature";
			// 
			// warnOutputCheckBox
			// 
			this.warnOutputCheckBox.AutoSize = true;
			this.warnOutputCheckBox.Location = new System.Drawing.Point(12, 65);
			this.warnOutputCheckBox.Name = "warnOutputCheckBox";
			this.warnOutputCheckBox.TabIndex = 3;
			this.warnOutputCheckBox.Text = "Warn when I/O pin outputs conflict with the trigger mode";
			// 
			// showPinsCheckBox
			// 
			this.showPinsCheckBox.AutoSize = true;
			this.showPinsCheckBox.Location = new System.Drawing.Point(12, 88);
			this.showPinsCheckBox.Name = "showPinsCheckBox";
			this.showPinsCheckBox.TabIndex = 4;
			this.showPinsCheckBox.Text = "Show I/O pin buttons in the tool bar";
			// 
			// dontChangePinsCheckBox
			// 
			this.dontChangePinsCheckBox.AutoSize = true;
			this.dontChangePinsCheckBox.Location = new System.Drawing.Point(12, 111);
			this.dontChangePinsCheckBox.Name = "dontChangePinsCheckBox";
			this.dontChangePinsCheckBox.TabIndex = 5;
			this.dontChangePinsCheckBox.Text = "Switch I/O pins to plain outputs while taking a background spectrum";
			// 
			// sampleTemperatureCheckBox
			// 
			this.sampleTemperatureCheckBox.AutoSize = true;
			this.sampleTemperatureCheckBox.Location = new System.Drawing.Point(12, 134);
			this.sampleTemperatureCheckBox.Name = "sampleTemperatureCheckBox";
			this.sampleTemperatureCheckBox.TabIndex = 6;
			this.sampleTemperatureCheckBox.Text = "Record the sample temperature where the device measures it";
			// 
			// irradianceCheckBox
			// 
			this.irradianceCheckBox.AutoSize = true;
			this.irradianceCheckBox.Location = new System.Drawing.Point(12, 157);
			this.irradianceCheckBox.Name = "irradianceCheckBox";
			this.irradianceCheckBox.TabIndex = 7;
			this.irradianceCheckBox.Text = "Sensitivity calibration is for irradiance (mW/m²/nm)";
			// 
			// versaPicCheckBox
			// 
			this.versaPicCheckBox.AutoSize = true;
			this.versaPicCheckBox.Location = new System.Drawing.Point(12, 180);
			this.versaPicCheckBox.Name = "versaPicCheckBox";
			this.versaPicCheckBox.TabIndex = 8;
			this.versaPicCheckBox.Text = "Search for VersaPic boards";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(9, 206);
			this.label3.Name = "label3";
			this.label3.TabIndex = 9;
			this.label3.Text = "Reference ratio unit:";
			// 
			// relativeUnitComboBox
			// 
			this.relativeUnitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.relativeUnitComboBox.Location = new System.Drawing.Point(150, 203);
			this.relativeUnitComboBox.Name = "relativeUnitComboBox";
			this.relativeUnitComboBox.Size = new System.Drawing.Size(240, 21);
			this.relativeUnitComboBox.TabIndex = 10;
			// 
			// colorTabPage
			// 
			this.colorTabPage.Controls.Add(this.label4);
			this.colorTabPage.Controls.Add(this.colorFunctionsComboBox);
			this.colorTabPage.Controls.Add(this.label5);
			this.colorTabPage.Controls.Add(this.luminosityComboBox);
			this.colorTabPage.Controls.Add(this.label6);
			this.colorTabPage.Controls.Add(this.referenceWhiteComboBox);
			this.colorTabPage.Controls.Add(this.label7);
			this.colorTabPage.Controls.Add(this.rgbSpaceComboBox);
			this.colorTabPage.Controls.Add(this.label8);
			this.colorTabPage.Controls.Add(this.rgbRangeTextBox);
			this.colorTabPage.Name = "colorTabPage";
			this.colorTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.colorTabPage.TabIndex = 2;
			this.colorTabPage.Text = "Colorimetry";
			this.colorTabPage.UseVisualStyleBackColor = true;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(9, 15);
			this.label4.Name = "label4";
			this.label4.TabIndex = 0;
			this.label4.Text = "Color matching functions:";
			// 
			// colorFunctionsComboBox
			// 
			this.colorFunctionsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.colorFunctionsComboBox.Items.AddRange(new object[] {
			"CIE 1931 2° observer",
			"CIE 1964 10° observer"});
			this.colorFunctionsComboBox.Location = new System.Drawing.Point(150, 12);
			this.colorFunctionsComboBox.Name = "colorFunctionsComboBox";
			this.colorFunctionsComboBox.Size = new System.Drawing.Size(240, 21);
			this.colorFunctionsComboBox.TabIndex = 1;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(9, 42);
			this.label5.Name = "label5";
			this.label5.TabIndex = 2;
			this.label5.Text = "Luminosity function:";
			// 
			// luminosityComboBox
			// 
			this.luminosityComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.luminosityComboBox.Location = new System.Drawing.Point(150, 39);
			this.luminosityComboBox.Name = "luminosityComboBox";
			this.luminosityComboBox.Size = new System.Drawing.Size(240, 21);
			this.luminosityComboBox.TabIndex = 3;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(9, 69);
			this.label6.Name = "label6";
			this.label6.TabIndex = 4;
			this.label6.Text = "Reference white (CIE):";
			// 
			// referenceWhiteComboBox
			// 
			this.referenceWhiteComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.referenceWhiteComboBox.Location = new System.Drawing.Point(150, 66);
			this.referenceWhiteComboBox.Name = "referenceWhiteComboBox";
			this.referenceWhiteComboBox.Size = new System.Drawing.Size(240, 21);
			this.referenceWhiteComboBox.TabIndex = 5;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(9, 96);
			this.label7.Name = "label7";
			this.label7.TabIndex = 6;
			this.label7.Text = "RGB color space:";
			// 
			// rgbSpaceComboBox
			// 
			this.rgbSpaceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.rgbSpaceComboBox.Location = new System.Drawing.Point(150, 93);
			this.rgbSpaceComboBox.Name = "rgbSpaceComboBox";
			this.rgbSpaceComboBox.Size = new System.Drawing.Size(240, 21);
			this.rgbSpaceComboBox.TabIndex = 7;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(9, 123);
			this.label8.Name = "label8";
			this.label8.TabIndex = 8;
			this.label8.Text = "RGB full scale value:";
			// 
			// rgbRangeTextBox
			// 
			this.rgbRangeTextBox.Location = new System.Drawing.Point(150, 120);
			this.rgbRangeTextBox.Maximum = 1000000F;
			this.rgbRangeTextBox.Minimum = 1F;
			this.rgbRangeTextBox.Name = "rgbRangeTextBox";
			this.rgbRangeTextBox.Size = new System.Drawing.Size(70, 20);
			this.rgbRangeTextBox.TabIndex = 9;
			this.rgbRangeTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// peaksTabPage
			// 
			this.peaksTabPage.Controls.Add(this.label9);
			this.peaksTabPage.Controls.Add(this.absThresholdTextBox);
			this.peaksTabPage.Controls.Add(this.label10);
			this.peaksTabPage.Controls.Add(this.relThresholdTextBox);
			this.peaksTabPage.Controls.Add(this.label11);
			this.peaksTabPage.Controls.Add(this.posThresholdTextBox);
			this.peaksTabPage.Controls.Add(this.label12);
			this.peaksTabPage.Controls.Add(this.widthHeightTextBox);
			this.peaksTabPage.Name = "peaksTabPage";
			this.peaksTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.peaksTabPage.TabIndex = 3;
			this.peaksTabPage.Text = "Peaks";
			this.peaksTabPage.UseVisualStyleBackColor = true;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(9, 15);
			this.label9.Name = "label9";
			this.label9.TabIndex = 0;
			this.label9.Text = "Rise above noise (times noise level):";
			// 
			// absThresholdTextBox
			// 
			this.absThresholdTextBox.Location = new System.Drawing.Point(250, 12);
			this.absThresholdTextBox.Maximum = 1000F;
			this.absThresholdTextBox.Name = "absThresholdTextBox";
			this.absThresholdTextBox.Size = new System.Drawing.Size(60, 20);
			this.absThresholdTextBox.TabIndex = 1;
			this.absThresholdTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(9, 41);
			this.label10.Name = "label10";
			this.label10.TabIndex = 2;
			this.label10.Text = "Relative valley depth (0 to 1):";
			// 
			// relThresholdTextBox
			// 
			this.relThresholdTextBox.Location = new System.Drawing.Point(250, 38);
			this.relThresholdTextBox.Maximum = 1F;
			this.relThresholdTextBox.Minimum = 0.01F;
			this.relThresholdTextBox.Name = "relThresholdTextBox";
			this.relThresholdTextBox.Size = new System.Drawing.Size(60, 20);
			this.relThresholdTextBox.TabIndex = 3;
			this.relThresholdTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(9, 67);
			this.label11.Name = "label11";
			this.label11.TabIndex = 4;
			this.label11.Text = "Peak position level (fraction of height):";
			// 
			// posThresholdTextBox
			// 
			this.posThresholdTextBox.Location = new System.Drawing.Point(250, 64);
			this.posThresholdTextBox.Maximum = 0.99F;
			this.posThresholdTextBox.Name = "posThresholdTextBox";
			this.posThresholdTextBox.Size = new System.Drawing.Size(60, 20);
			this.posThresholdTextBox.TabIndex = 5;
			this.posThresholdTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(9, 93);
			this.label12.Name = "label12";
			this.label12.TabIndex = 6;
			this.label12.Text = "Peak width level (fraction of height):";
			// 
			// widthHeightTextBox
			// 
			this.widthHeightTextBox.Location = new System.Drawing.Point(250, 90);
			this.widthHeightTextBox.Maximum = 0.99F;
			this.widthHeightTextBox.Minimum = 0.01F;
			this.widthHeightTextBox.Name = "widthHeightTextBox";
			this.widthHeightTextBox.Size = new System.Drawing.Size(60, 20);
			this.widthHeightTextBox.TabIndex = 7;
			this.widthHeightTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(276, 272);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(357, 272);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// OptionsForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(444, 307);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OptionsForm_FormClosing);
			this.tabControl1.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.deviceTabPage.ResumeLayout(false);
			this.deviceTabPage.PerformLayout();
			this.colorTabPage.ResumeLayout(false);
			this.colorTabPage.PerformLayout();
			this.peaksTabPage.ResumeLayout(false);
			this.peaksTabPage.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
