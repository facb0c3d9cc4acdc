/*
 * Measures how a spectrometer's per-pixel signal and noise change over a series of logarithmic
 * steps, either of exposure time or of a PWM light source's output power, and plots SNR, linearity
 * or photon transfer diagrams from the results. The host assigns Spectr and DataSet; Initialize
 * opens the light source and its control form, which light mode needs. StartSeriesButton_Click
 * runs the whole series on the UI thread, polling a stop flag between message pumps, and fills a
 * NoiseMeasurementData object that every later redraw, save, load and export works on.
 * SetInProgress keeps the control states and the stop flag consistent at the start and end of a
 * series.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using RgbDriverKit;
using ScienceKit;
using SpectrumKit;

namespace Waves
{
	/// <summary>
	/// Form that runs an exposure or light-intensity series on the spectrometer, computes per-pixel
	/// signal and noise, and shows SNR, linearity or photon transfer diagrams. Measurement runs on
	/// the UI thread and keeps the form responsive by pumping messages while waiting for each
	/// exposure.
	/// </summary>
	public class NoiseAnalysisForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label11;
		/// <summary>
		/// Spectra taken per step. The designer limits it to 3..1000 with 40 as default, so the
		/// sample standard deviation always has at least two degrees of freedom.
		/// </summary>
		private NumericUpDown NumSpectraNumericUpDown;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label MeasurementStatusLabel;
		private System.Windows.Forms.Button StartSeriesButton;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Percent increase from one step to the next; 20 gives a factor of 1.2 per step.
		/// </summary>
		private ScienceKit.FloatTextBox IntensityStepTextBox;
		private System.Windows.Forms.Label label7;
		/// <summary>
		/// End value of the series, and below it the start value; both are percent of full output
		/// power in light mode and milliseconds in exposure mode.
		/// </summary>
		private ScienceKit.FloatTextBox IntensityToTextBox;
		private System.Windows.Forms.Label label8;
		private ScienceKit.FloatTextBox IntensityFromTextBox;
		private System.Windows.Forms.Label label9;
		/// <summary>
		/// Main diagram, redrawn completely from Meas by UpdateSnrDiagram on every call.
		/// </summary>
		private ScienceKit.DiagramControl noiseDiagram;
        private System.Windows.Forms.Button StopButton;
        private System.Windows.Forms.Button AddToListButton;
        /// <summary>
        /// Small live plot of each spectrum as it arrives, against pixel index; only DrawSpectrum2
        /// draws into it.
        /// </summary>
        private ScienceKit.DiagramControl diagramControl2;
        private System.Windows.Forms.Label PointerLabel;
        /// <summary>
        /// Shows the PWM timing error in light mode, or the name of the reference spectrum in
        /// exposure mode, once the minimum-time spectra are done.
        /// </summary>
        private Label PwmErrorLabel;
        private System.Windows.Forms.Button OpenFrequGenButton;
        private System.Windows.Forms.Label FrequGenInitStatusLabel;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Exposure time in seconds used for every step in light mode. In exposure mode it is
        /// disabled and only mirrors the time currently set on the spectrometer.
        /// </summary>
        private ScienceKit.FloatTextBox ExpTimeTextBox;
        private Label label1;
        private RadioButton VaryExposureTimeRadioButton;
        private RadioButton VaryLightIntensityRadioButton;
        private GroupBox groupBox1;
        private Label label3;
        private GroupBox groupBox2;
        /// <summary>
        /// SNR range of the quantum efficiency fit; this and the other three fit limit boxes redraw
        /// the diagram when the user edits them.
        /// </summary>
        private ScienceKit.FloatTextBox Fit2SnrMaxTextBox;
        private Label label13;
        private ScienceKit.FloatTextBox Fit2SnrMinTextBox;
        private Label label14;
        private Label label15;
        /// <summary>
        /// SNR range of the sensitivity threshold fit.
        /// </summary>
        private ScienceKit.FloatTextBox Fit1SnrMaxTextBox;
        private Label label12;
        private ScienceKit.FloatTextBox Fit1SnrMinTextBox;
        private Label label6;
        private Label label5;
        private Button LoadDataButton;
        private Button SaveDataButton;
        /// <summary>
        /// Unit of the irradiation axis; UpdateSnrDiagram picks up a change by comparing the photon
        /// button with Meas.DisplayPhotons.
        /// </summary>
        private RadioButton EnergyUnitRadioButton;
        private Label label16;
        private RadioButton PhotonsUnitRadioButton;
        private Button CreateSensSpectraButton;
        /// <summary>
        /// Holds the unit buttons so they can be disabled together when the photon transfer diagram
        /// is chosen.
        /// </summary>
        private Panel XAxisPanel;
        /// <summary>
        /// These three buttons choose which diagram UpdateSnrDiagram draws; they share the form as
        /// container, so only one is checked at a time.
        /// </summary>
        private RadioButton PhotonTransferRadioButton;
        private RadioButton SNRRadioButton;
        private RadioButton LinearityRadioButton;
        private GroupBox groupBox4;
        /// <summary>
        /// Free text copied into the measurement data on save and filled from it on load.
        /// </summary>
        private TextBox CommentsTextBox;
        private Button KeyDataSpectraButton;
        /// <summary>
        /// Null until Initialize finds a device; it stays assigned but closed if opening fails.
        /// </summary>
        private QwavePwmLightSource lightsource;

        /// <summary>
        /// Created by Initialize and closed by CloseDriver; light mode reads its image sensor mode
        /// and photon calibration.
        /// </summary>
        public QwavePwmLightSourceForm lightsourceform;
        /// <summary>
        /// This form does not raise the event itself; Initialize hands the handlers subscribed at
        /// that moment to the light source form.
        /// </summary>
        public event TakeSpectrumEventHandler TakeSpectrum;

        /// <summary>
        /// Must be set through Spectr before a series starts, since the series reads and changes
        /// its settings throughout.
        /// </summary>
        private Spectrometer spectr;
        /// <summary>
        /// Wavelength axis, reference spectra and selection from the main window; results can be
        /// exported back into it.
        /// </summary>
        private SpectraSet dataSet;

        /// <summary>
        /// True while StartSeriesButton_Click is running; written only through SetInProgress.
        /// </summary>
        private bool inProgress;
        /// <summary>
        /// Mirrors VaryLightIntensityRadioButton.Checked, updated by the group's CheckedChanged
        /// handler, and read when a series starts.
        /// </summary>
        private bool varyLight;
        
        /// <summary>
        /// X values 0..n-1 for the live spectrum plot, kept between calls and rebuilt only when the
        /// spectrum length changes.
        /// </summary>
        private float[] indexnumbers = new float[0];

        /// <summary>
        /// Holds the results of the last series or loaded file; each new series replaces it.
        /// </summary>
        private NoiseMeasurementData Meas;
		
		/// <summary>
		/// Builds the controls and chooses exposure mode as the starting mode.
		/// </summary>
		public NoiseAnalysisForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The designer leaves this button unchecked, so checking it raises CheckedChanged,
			// which clears varyLight, disables ExpTimeTextBox and writes the step count into
			// label7.
			VaryExposureTimeRadioButton.Checked = true;
		}

		/// <summary>
		///Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only managed disposal releases the designer's component container; the base class
			// handles the rest.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.VaryExposureTimeRadioButton = new System.Windows.Forms.RadioButton();
            this.VaryLightIntensityRadioButton = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.ExpTimeTextBox = new ScienceKit.FloatTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.PwmErrorLabel = new System.Windows.Forms.Label();
            this.diagramControl2 = new ScienceKit.DiagramControl();
            this.StopButton = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.NumSpectraNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.MeasurementStatusLabel = new System.Windows.Forms.Label();
            this.StartSeriesButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.IntensityStepTextBox = new ScienceKit.FloatTextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.IntensityToTextBox = new ScienceKit.FloatTextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.IntensityFromTextBox = new ScienceKit.FloatTextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.AddToListButton = new System.Windows.Forms.Button();
            this.PointerLabel = new System.Windows.Forms.Label();
            this.OpenFrequGenButton = new System.Windows.Forms.Button();
            this.FrequGenInitStatusLabel = new System.Windows.Forms.Label();
            this.noiseDiagram = new ScienceKit.DiagramControl();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.CreateSensSpectraButton = new System.Windows.Forms.Button();
            this.LoadDataButton = new System.Windows.Forms.Button();
            this.SaveDataButton = new System.Windows.Forms.Button();
            this.Fit2SnrMaxTextBox = new ScienceKit.FloatTextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.Fit2SnrMinTextBox = new ScienceKit.FloatTextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.Fit1SnrMaxTextBox = new ScienceKit.FloatTextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.Fit1SnrMinTextBox = new ScienceKit.FloatTextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.EnergyUnitRadioButton = new System.Windows.Forms.RadioButton();
            this.label16 = new System.Windows.Forms.Label();
            this.PhotonsUnitRadioButton = new System.Windows.Forms.RadioButton();
            this.XAxisPanel = new System.Windows.Forms.Panel();
            this.PhotonTransferRadioButton = new System.Windows.Forms.RadioButton();
            this.SNRRadioButton = new System.Windows.Forms.RadioButton();
            this.LinearityRadioButton = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.CommentsTextBox = new System.Windows.Forms.TextBox();
            this.KeyDataSpectraButton = new System.Windows.Forms.Button();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NumSpectraNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noiseDiagram)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.XAxisPanel.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.VaryExposureTimeRadioButton);
            this.groupBox3.Controls.Add(this.VaryLightIntensityRadioButton);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.ExpTimeTextBox);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.PwmErrorLabel);
            this.groupBox3.Controls.Add(this.diagramControl2);
            this.groupBox3.Controls.Add(this.StopButton);
            this.groupBox3.Controls.Add(this.label11);
            this.groupBox3.Controls.Add(this.NumSpectraNumericUpDown);
            this.groupBox3.Controls.Add(this.label10);
            this.groupBox3.Controls.Add(this.MeasurementStatusLabel);
            this.groupBox3.Controls.Add(this.StartSeriesButton);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.IntensityStepTextBox);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.IntensityToTextBox);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.IntensityFromTextBox);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Location = new System.Drawing.Point(12, 84);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(258, 337);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Exposure Series";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 76);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(26, 13);
            this.label3.TabIndex = 40;
            this.label3.Text = "with";
            // 
            // VaryExposureTimeRadioButton
            // 
            this.VaryExposureTimeRadioButton.AutoSize = true;
            this.VaryExposureTimeRadioButton.Location = new System.Drawing.Point(137, 19);
            this.VaryExposureTimeRadioButton.Name = "VaryExposureTimeRadioButton";
            this.VaryExposureTimeRadioButton.Size = new System.Drawing.Size(114, 17);
            this.VaryExposureTimeRadioButton.TabIndex = 39;
            this.VaryExposureTimeRadioButton.Text = "Vary exposure time";
            this.VaryExposureTimeRadioButton.UseVisualStyleBackColor = true;
            this.VaryExposureTimeRadioButton.CheckedChanged += new System.EventHandler(this.VaryExposureTimeRadioButton_CheckedChanged);
            // 
            // VaryLightIntensityRadioButton
            // 
            this.VaryLightIntensityRadioButton.AutoSize = true;
            this.VaryLightIntensityRadioButton.Enabled = false;
            this.VaryLightIntensityRadioButton.Location = new System.Drawing.Point(15, 19);
            this.VaryLightIntensityRadioButton.Name = "VaryLightIntensityRadioButton";
            this.VaryLightIntensityRadioButton.Size = new System.Drawing.Size(109, 17);
            this.VaryLightIntensityRadioButton.TabIndex = 38;
            this.VaryLightIntensityRadioButton.Text = "Vary light intensity";
            this.VaryLightIntensityRadioButton.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(155, 204);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(12, 13);
            this.label2.TabIndex = 37;
            this.label2.Text = "s";
            // 
            // ExpTimeTextBox
            // 
            this.ExpTimeTextBox.Chars = 7;
            this.ExpTimeTextBox.Increment = 0F;
            this.ExpTimeTextBox.Location = new System.Drawing.Point(89, 201);
            this.ExpTimeTextBox.Maximum = 100F;
            this.ExpTimeTextBox.Minimum = 0F;
            this.ExpTimeTextBox.Name = "ExpTimeTextBox";
            this.ExpTimeTextBox.Size = new System.Drawing.Size(60, 20);
            this.ExpTimeTextBox.TabIndex = 36;
            this.ExpTimeTextBox.Text = "0,01";
            this.ExpTimeTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ExpTimeTextBox.Value = 0.01F;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 204);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 13);
            this.label1.TabIndex = 35;
            this.label1.Text = "Exposure time:";
            // 
            // PwmErrorLabel
            // 
            this.PwmErrorLabel.Location = new System.Drawing.Point(7, 129);
            this.PwmErrorLabel.Name = "PwmErrorLabel";
            this.PwmErrorLabel.Size = new System.Drawing.Size(245, 13);
            this.PwmErrorLabel.TabIndex = 34;
            this.PwmErrorLabel.Text = "...";
            // 
            // diagramControl2
            // 
            this.diagramControl2.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.diagramControl2.AxisColor = System.Drawing.Color.Black;
            this.diagramControl2.AxisLabelX = "";
            this.diagramControl2.AxisLabelY = "";
            this.diagramControl2.BorderBottom = 1;
            this.diagramControl2.BorderLeft = 0;
            this.diagramControl2.BorderRight = 1;
            this.diagramControl2.BorderTop = 0;
            this.diagramControl2.DiagramColor = System.Drawing.Color.White;
            this.diagramControl2.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.diagramControl2.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.diagramControl2.Location = new System.Drawing.Point(6, 227);
            this.diagramControl2.LogX = false;
            this.diagramControl2.LogY = false;
            this.diagramControl2.MaxX = 1F;
            this.diagramControl2.MaxY = 1F;
            this.diagramControl2.MinX = -1F;
            this.diagramControl2.MinY = -1F;
            this.diagramControl2.Name = "diagramControl2";
            this.diagramControl2.Size = new System.Drawing.Size(246, 104);
            this.diagramControl2.TabIndex = 33;
            this.diagramControl2.TabStop = false;
            // 
            // StopButton
            // 
            this.StopButton.Location = new System.Drawing.Point(90, 149);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(78, 23);
            this.StopButton.TabIndex = 31;
            this.StopButton.Text = "Stop";
            this.StopButton.UseVisualStyleBackColor = true;
            this.StopButton.Visible = false;
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(91, 101);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(83, 13);
            this.label11.TabIndex = 30;
            this.label11.Text = "spectra per step";
            // 
            // NumSpectraNumericUpDown
            // 
            this.NumSpectraNumericUpDown.Location = new System.Drawing.Point(33, 99);
            this.NumSpectraNumericUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.NumSpectraNumericUpDown.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.NumSpectraNumericUpDown.Name = "NumSpectraNumericUpDown";
            this.NumSpectraNumericUpDown.Size = new System.Drawing.Size(55, 20);
            this.NumSpectraNumericUpDown.TabIndex = 25;
            this.NumSpectraNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.NumSpectraNumericUpDown.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 101);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(26, 13);
            this.label10.TabIndex = 28;
            this.label10.Text = "with";
            // 
            // MeasurementStatusLabel
            // 
            this.MeasurementStatusLabel.AutoSize = true;
            this.MeasurementStatusLabel.Location = new System.Drawing.Point(7, 178);
            this.MeasurementStatusLabel.Name = "MeasurementStatusLabel";
            this.MeasurementStatusLabel.Size = new System.Drawing.Size(59, 13);
            this.MeasurementStatusLabel.TabIndex = 27;
            this.MeasurementStatusLabel.Text = "Status: idle";
            // 
            // StartSeriesButton
            // 
            this.StartSeriesButton.Enabled = false;
            this.StartSeriesButton.Location = new System.Drawing.Point(7, 149);
            this.StartSeriesButton.Name = "StartSeriesButton";
            this.StartSeriesButton.Size = new System.Drawing.Size(78, 23);
            this.StartSeriesButton.TabIndex = 26;
            this.StartSeriesButton.Text = "Go";
            this.StartSeriesButton.UseVisualStyleBackColor = true;
            this.StartSeriesButton.Click += new System.EventHandler(this.StartSeriesButton_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(73, 76);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(139, 13);
            this.label4.TabIndex = 25;
            this.label4.Text = "% increase from step to step";
            // 
            // IntensityStepTextBox
            // 
            this.IntensityStepTextBox.Increment = 0F;
            this.IntensityStepTextBox.Location = new System.Drawing.Point(33, 73);
            this.IntensityStepTextBox.Maximum = 100F;
            this.IntensityStepTextBox.Minimum = 0.001F;
            this.IntensityStepTextBox.Name = "IntensityStepTextBox";
            this.IntensityStepTextBox.Size = new System.Drawing.Size(40, 20);
            this.IntensityStepTextBox.TabIndex = 24;
            this.IntensityStepTextBox.Text = "20";
            this.IntensityStepTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.IntensityStepTextBox.Value = 20F;
            this.IntensityStepTextBox.TextChanged += new System.EventHandler(this.LoopParametersTextBox_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(132, 50);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(107, 13);
            this.label7.TabIndex = 23;
            this.label7.Text = "% in logarithmic steps";
            // 
            // IntensityToTextBox
            // 
            this.IntensityToTextBox.Increment = 0F;
            this.IntensityToTextBox.Location = new System.Drawing.Point(91, 47);
            this.IntensityToTextBox.Maximum = 10000F;
            this.IntensityToTextBox.Minimum = 0.001F;
            this.IntensityToTextBox.Name = "IntensityToTextBox";
            this.IntensityToTextBox.Size = new System.Drawing.Size(40, 20);
            this.IntensityToTextBox.TabIndex = 22;
            this.IntensityToTextBox.Text = "10";
            this.IntensityToTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.IntensityToTextBox.Value = 10F;
            this.IntensityToTextBox.TextChanged += new System.EventHandler(this.LoopParametersTextBox_TextChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(75, 50);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(16, 13);
            this.label8.TabIndex = 21;
            this.label8.Text = "to";
            // 
            // IntensityFromTextBox
            // 
            this.IntensityFromTextBox.Increment = 0F;
            this.IntensityFromTextBox.Location = new System.Drawing.Point(33, 47);
            this.IntensityFromTextBox.Maximum = 10000F;
            this.IntensityFromTextBox.Minimum = 0.001F;
            this.IntensityFromTextBox.Name = "IntensityFromTextBox";
            this.IntensityFromTextBox.Size = new System.Drawing.Size(40, 20);
            this.IntensityFromTextBox.TabIndex = 20;
            this.IntensityFromTextBox.Text = "0,1";
            this.IntensityFromTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.IntensityFromTextBox.Value = 0.1F;
            this.IntensityFromTextBox.TextChanged += new System.EventHandler(this.LoopParametersTextBox_TextChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(7, 50);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(27, 13);
            this.label9.TabIndex = 19;
            this.label9.Text = "from";
            // 
            // AddToListButton
            // 
            this.AddToListButton.Enabled = false;
            this.AddToListButton.Location = new System.Drawing.Point(138, 9);
            this.AddToListButton.Name = "AddToListButton";
            this.AddToListButton.Size = new System.Drawing.Size(114, 23);
            this.AddToListButton.TabIndex = 32;
            this.AddToListButton.Text = "Add all spectra to list";
            this.AddToListButton.UseVisualStyleBackColor = true;
            this.AddToListButton.Click += new System.EventHandler(this.AddToListButton_Click);
            // 
            // PointerLabel
            // 
            this.PointerLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.PointerLabel.AutoSize = true;
            this.PointerLabel.Location = new System.Drawing.Point(819, 612);
            this.PointerLabel.Name = "PointerLabel";
            this.PointerLabel.Size = new System.Drawing.Size(55, 13);
            this.PointerLabel.TabIndex = 15;
            this.PointerLabel.Text = "Pointer: ...";
            // 
            // OpenFrequGenButton
            // 
            this.OpenFrequGenButton.Location = new System.Drawing.Point(11, 17);
            this.OpenFrequGenButton.Name = "OpenFrequGenButton";
            this.OpenFrequGenButton.Size = new System.Drawing.Size(78, 23);
            this.OpenFrequGenButton.TabIndex = 19;
            this.OpenFrequGenButton.Text = "Initialize";
            this.OpenFrequGenButton.UseVisualStyleBackColor = true;
            this.OpenFrequGenButton.Click += new System.EventHandler(this.OpenLightsourceButton_Click);
            // 
            // FrequGenInitStatusLabel
            // 
            this.FrequGenInitStatusLabel.AutoSize = true;
            this.FrequGenInitStatusLabel.Location = new System.Drawing.Point(8, 46);
            this.FrequGenInitStatusLabel.Name = "FrequGenInitStatusLabel";
            this.FrequGenInitStatusLabel.Size = new System.Drawing.Size(89, 13);
            this.FrequGenInitStatusLabel.TabIndex = 20;
            this.FrequGenInitStatusLabel.Text = "Not initialized yet.";
            // 
            // noiseDiagram
            // 
            this.noiseDiagram.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.noiseDiagram.AxisColor = System.Drawing.Color.Black;
            this.noiseDiagram.AxisLabelX = "";
            this.noiseDiagram.AxisLabelY = "";
            this.noiseDiagram.BorderBottom = 40;
            this.noiseDiagram.BorderLeft = 50;
            this.noiseDiagram.BorderRight = 10;
            this.noiseDiagram.BorderTop = 10;
            this.noiseDiagram.DiagramColor = System.Drawing.Color.White;
            this.noiseDiagram.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.noiseDiagram.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.noiseDiagram.Location = new System.Drawing.Point(279, 19);
            this.noiseDiagram.LogX = false;
            this.noiseDiagram.LogY = false;
            this.noiseDiagram.MaxX = 1F;
            this.noiseDiagram.MaxY = 1F;
            this.noiseDiagram.MinX = -1F;
            this.noiseDiagram.MinY = -1F;
            this.noiseDiagram.Name = "noiseDiagram";
            this.noiseDiagram.Size = new System.Drawing.Size(725, 573);
            this.noiseDiagram.TabIndex = 8;
            this.noiseDiagram.TabStop = false;
            this.noiseDiagram.MouseLeave += new System.EventHandler(this.noiseDiagram_MouseLeave);
            this.noiseDiagram.MouseMove += new System.Windows.Forms.MouseEventHandler(this.noiseDiagram_MouseMove);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.OpenFrequGenButton);
            this.groupBox1.Controls.Add(this.FrequGenInitStatusLabel);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(258, 66);
            this.groupBox1.TabIndex = 21;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Controlled Light Source";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.KeyDataSpectraButton);
            this.groupBox2.Controls.Add(this.CreateSensSpectraButton);
            this.groupBox2.Controls.Add(this.LoadDataButton);
            this.groupBox2.Controls.Add(this.SaveDataButton);
            this.groupBox2.Controls.Add(this.Fit2SnrMaxTextBox);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.Fit2SnrMinTextBox);
            this.groupBox2.Controls.Add(this.label14);
            this.groupBox2.Controls.Add(this.label15);
            this.groupBox2.Controls.Add(this.Fit1SnrMaxTextBox);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.Fit1SnrMinTextBox);
            this.groupBox2.Controls.Add(this.AddToListButton);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Location = new System.Drawing.Point(12, 427);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(258, 148);
            this.groupBox2.TabIndex = 22;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Evaluation";
            // 
            // CreateSensSpectraButton
            // 
            this.CreateSensSpectraButton.Location = new System.Drawing.Point(9, 95);
            this.CreateSensSpectraButton.Name = "CreateSensSpectraButton";
            this.CreateSensSpectraButton.Size = new System.Drawing.Size(158, 23);
            this.CreateSensSpectraButton.TabIndex = 35;
            this.CreateSensSpectraButton.Text = "Create Sensitivity Spectra";
            this.CreateSensSpectraButton.UseVisualStyleBackColor = true;
            this.CreateSensSpectraButton.Click += new System.EventHandler(this.CreateSensSpectraButton_Click);
            // 
            // LoadDataButton
            // 
            this.LoadDataButton.Location = new System.Drawing.Point(173, 95);
            this.LoadDataButton.Name = "LoadDataButton";
            this.LoadDataButton.Size = new System.Drawing.Size(75, 23);
            this.LoadDataButton.TabIndex = 34;
            this.LoadDataButton.Text = "Load Data";
            this.LoadDataButton.UseVisualStyleBackColor = true;
            this.LoadDataButton.Click += new System.EventHandler(this.LoadDataButton_Click);
            // 
            // SaveDataButton
            // 
            this.SaveDataButton.Location = new System.Drawing.Point(173, 119);
            this.SaveDataButton.Name = "SaveDataButton";
            this.SaveDataButton.Size = new System.Drawing.Size(75, 23);
            this.SaveDataButton.TabIndex = 33;
            this.SaveDataButton.Text = "Save Data";
            this.SaveDataButton.UseVisualStyleBackColor = true;
            this.SaveDataButton.Click += new System.EventHandler(this.SaveDataButton_Click);
            // 
            // Fit2SnrMaxTextBox
            // 
            this.Fit2SnrMaxTextBox.Increment = 0F;
            this.Fit2SnrMaxTextBox.Location = new System.Drawing.Point(151, 68);
            this.Fit2SnrMaxTextBox.Maximum = 10000F;
            this.Fit2SnrMaxTextBox.Minimum = 0.1F;
            this.Fit2SnrMaxTextBox.Name = "Fit2SnrMaxTextBox";
            this.Fit2SnrMaxTextBox.Size = new System.Drawing.Size(49, 20);
            this.Fit2SnrMaxTextBox.TabIndex = 9;
            this.Fit2SnrMaxTextBox.Text = "200";
            this.Fit2SnrMaxTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Fit2SnrMaxTextBox.Value = 200F;
            this.Fit2SnrMaxTextBox.ValueChangedByUser += new System.EventHandler(this.SomethingChanged);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(129, 71);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(16, 13);
            this.label13.TabIndex = 8;
            this.label13.Text = "to";
            // 
            // Fit2SnrMinTextBox
            // 
            this.Fit2SnrMinTextBox.Increment = 0F;
            this.Fit2SnrMinTextBox.Location = new System.Drawing.Point(74, 68);
            this.Fit2SnrMinTextBox.Maximum = 10000F;
            this.Fit2SnrMinTextBox.Minimum = 0.1F;
            this.Fit2SnrMinTextBox.Name = "Fit2SnrMinTextBox";
            this.Fit2SnrMinTextBox.Size = new System.Drawing.Size(49, 20);
            this.Fit2SnrMinTextBox.TabIndex = 7;
            this.Fit2SnrMinTextBox.Text = "80";
            this.Fit2SnrMinTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Fit2SnrMinTextBox.Value = 80F;
            this.Fit2SnrMinTextBox.ValueChangedByUser += new System.EventHandler(this.SomethingChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(12, 71);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(62, 13);
            this.label14.TabIndex = 6;
            this.label14.Text = "from SNR =";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(12, 54);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(109, 13);
            this.label15.TabIndex = 5;
            this.label15.Text = "Quantum efficiency fit";
            // 
            // Fit1SnrMaxTextBox
            // 
            this.Fit1SnrMaxTextBox.Increment = 0F;
            this.Fit1SnrMaxTextBox.Location = new System.Drawing.Point(151, 32);
            this.Fit1SnrMaxTextBox.Maximum = 10000F;
            this.Fit1SnrMaxTextBox.Minimum = 0.1F;
            this.Fit1SnrMaxTextBox.Name = "Fit1SnrMaxTextBox";
            this.Fit1SnrMaxTextBox.Size = new System.Drawing.Size(49, 20);
            this.Fit1SnrMaxTextBox.TabIndex = 4;
            this.Fit1SnrMaxTextBox.Text = "10";
            this.Fit1SnrMaxTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Fit1SnrMaxTextBox.Value = 10F;
            this.Fit1SnrMaxTextBox.ValueChangedByUser += new System.EventHandler(this.SomethingChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(129, 35);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(16, 13);
            this.label12.TabIndex = 3;
            this.label12.Text = "to";
            // 
            // Fit1SnrMinTextBox
            // 
            this.Fit1SnrMinTextBox.Increment = 0F;
            this.Fit1SnrMinTextBox.Location = new System.Drawing.Point(74, 32);
            this.Fit1SnrMinTextBox.Maximum = 10000F;
            this.Fit1SnrMinTextBox.Minimum = 0.1F;
            this.Fit1SnrMinTextBox.Name = "Fit1SnrMinTextBox";
            this.Fit1SnrMinTextBox.Size = new System.Drawing.Size(49, 20);
            this.Fit1SnrMinTextBox.TabIndex = 2;
            this.Fit1SnrMinTextBox.Text = "1,5";
            this.Fit1SnrMinTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Fit1SnrMinTextBox.Value = 1.5F;
            this.Fit1SnrMinTextBox.ValueChangedByUser += new System.EventHandler(this.SomethingChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 35);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(62, 13);
            this.label6.TabIndex = 1;
            this.label6.Text = "from SNR =";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 18);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(111, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Sensitivity threshold fit";
            // 
            // EnergyUnitRadioButton
            // 
            this.EnergyUnitRadioButton.AutoSize = true;
            this.EnergyUnitRadioButton.Checked = true;
            this.EnergyUnitRadioButton.Location = new System.Drawing.Point(68, 5);
            this.EnergyUnitRadioButton.Name = "EnergyUnitRadioButton";
            this.EnergyUnitRadioButton.Size = new System.Drawing.Size(55, 17);
            this.EnergyUnitRadioButton.TabIndex = 23;
            this.EnergyUnitRadioButton.TabStop = true;
            this.EnergyUnitRadioButton.Text = "pJ/nm";
            this.EnergyUnitRadioButton.UseVisualStyleBackColor = true;
            this.EnergyUnitRadioButton.Click += new System.EventHandler(this.SomethingChanged);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(6, 7);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(56, 13);
            this.label16.TabIndex = 24;
            this.label16.Text = "x axis unit:";
            // 
            // PhotonsUnitRadioButton
            // 
            this.PhotonsUnitRadioButton.AutoSize = true;
            this.PhotonsUnitRadioButton.Location = new System.Drawing.Point(68, 22);
            this.PhotonsUnitRadioButton.Name = "PhotonsUnitRadioButton";
            this.PhotonsUnitRadioButton.Size = new System.Drawing.Size(92, 17);
            this.PhotonsUnitRadioButton.TabIndex = 25;
            this.PhotonsUnitRadioButton.TabStop = true;
            this.PhotonsUnitRadioButton.Text = "MPhotons/nm";
            this.PhotonsUnitRadioButton.UseVisualStyleBackColor = true;
            this.PhotonsUnitRadioButton.Click += new System.EventHandler(this.SomethingChanged);
            // 
            // XAxisPanel
            // 
            this.XAxisPanel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.XAxisPanel.Controls.Add(this.PhotonsUnitRadioButton);
            this.XAxisPanel.Controls.Add(this.label16);
            this.XAxisPanel.Controls.Add(this.EnergyUnitRadioButton);
            this.XAxisPanel.Location = new System.Drawing.Point(471, 597);
            this.XAxisPanel.Name = "XAxisPanel";
            this.XAxisPanel.Size = new System.Drawing.Size(165, 44);
            this.XAxisPanel.TabIndex = 26;
            // 
            // PhotonTransferRadioButton
            // 
            this.PhotonTransferRadioButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.PhotonTransferRadioButton.AutoSize = true;
            this.PhotonTransferRadioButton.Location = new System.Drawing.Point(319, 608);
            this.PhotonTransferRadioButton.Name = "PhotonTransferRadioButton";
            this.PhotonTransferRadioButton.Size = new System.Drawing.Size(127, 17);
            this.PhotonTransferRadioButton.TabIndex = 1;
            this.PhotonTransferRadioButton.Text = "Photon transfer curve";
            this.PhotonTransferRadioButton.UseVisualStyleBackColor = true;
            this.PhotonTransferRadioButton.Click += new System.EventHandler(this.SomethingChanged);
            // 
            // SNRRadioButton
            // 
            this.SNRRadioButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.SNRRadioButton.AutoSize = true;
            this.SNRRadioButton.Checked = true;
            this.SNRRadioButton.Location = new System.Drawing.Point(319, 623);
            this.SNRRadioButton.Name = "SNRRadioButton";
            this.SNRRadioButton.Size = new System.Drawing.Size(88, 17);
            this.SNRRadioButton.TabIndex = 2;
            this.SNRRadioButton.TabStop = true;
            this.SNRRadioButton.Text = "SNR diagram";
            this.SNRRadioButton.UseVisualStyleBackColor = true;
            this.SNRRadioButton.Click += new System.EventHandler(this.SomethingChanged);
            // 
            // LinearityRadioButton
            // 
            this.LinearityRadioButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.LinearityRadioButton.AutoSize = true;
            this.LinearityRadioButton.Location = new System.Drawing.Point(319, 592);
            this.LinearityRadioButton.Name = "LinearityRadioButton";
            this.LinearityRadioButton.Size = new System.Drawing.Size(104, 17);
            this.LinearityRadioButton.TabIndex = 0;
            this.LinearityRadioButton.Text = "Linearity diagram";
            this.LinearityRadioButton.UseVisualStyleBackColor = true;
            this.LinearityRadioButton.Click += new System.EventHandler(this.SomethingChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left)));
            this.groupBox4.Controls.Add(this.CommentsTextBox);
            this.groupBox4.Location = new System.Drawing.Point(12, 581);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(258, 59);
            this.groupBox4.TabIndex = 27;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Comments";
            // 
            // CommentsTextBox
            // 
            this.CommentsTextBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.CommentsTextBox.Location = new System.Drawing.Point(9, 16);
            this.CommentsTextBox.Multiline = true;
            this.CommentsTextBox.Name = "CommentsTextBox";
            this.CommentsTextBox.Size = new System.Drawing.Size(239, 37);
            this.CommentsTextBox.TabIndex = 0;
            // 
            // KeyDataSpectraButton
            // 
            this.KeyDataSpectraButton.Location = new System.Drawing.Point(9, 119);
            this.KeyDataSpectraButton.Name = "KeyDataSpectraButton";
            this.KeyDataSpectraButton.Size = new System.Drawing.Size(158, 23);
            this.KeyDataSpectraButton.TabIndex = 36;
            this.KeyDataSpectraButton.Text = "Create Key Data Spectra";
            this.KeyDataSpectraButton.UseVisualStyleBackColor = true;
            this.KeyDataSpectraButton.Click += new System.EventHandler(this.KeyDataSpectraButton_Click);
            // 
            // NoiseAnalysisForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1013, 643);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.PhotonTransferRadioButton);
            this.Controls.Add(this.SNRRadioButton);
            this.Controls.Add(this.XAxisPanel);
            this.Controls.Add(this.LinearityRadioButton);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.PointerLabel);
            this.Controls.Add(this.noiseDiagram);
            this.Controls.Add(this.groupBox3);
            this.Name = "NoiseAnalysisForm";
            this.Text = "Noise Analysis";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NoiseAnalysisForm_FormClosing);
            this.Load += new System.EventHandler(this.NoiseAnalysisForm_Load);
            this.SizeChanged += new System.EventHandler(this.SomethingChanged);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NumSpectraNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noiseDiagram)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.XAxisPanel.ResumeLayout(false);
            this.XAxisPanel.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Setting the spectrometer takes the exposure time limits from the device and refreshes
        /// which controls are enabled.
        /// </summary>
        public Spectrometer Spectr 
        { 
            get { return spectr; }
            set 
            {
                // Only this form's reference changes; a light source form created earlier keeps
                // the spectrometer it was given at Initialize.
                spectr = value;

                // With null, the exposure limits keep their previous values, but the control
                // states are still refreshed below.
                if (spectr != null)
                {
                    ExpTimeTextBox.Maximum = spectr.MaxExposureTime;
                    ExpTimeTextBox.Minimum = spectr.MinExposureTime;
                }
                // that triggers updating
                SetInProgress(inProgress);
            }
        }

        /// <summary>
        /// Assigning a set also subscribes to its selection event, so the value must not be null.
        /// </summary>
        public SpectraSet DataSet
        {
            get { return dataSet; }
            set 
            { 
                dataSet = value;
                // Each assignment subscribes to the new set's SelectionChanged, so changing the
                // wavelength selection redraws the diagram with the new fit range.
                dataSet.SelectionChanged += new EventHandler(SomethingChanged);
            }
        }
        
        //
        // Private methods
        //
        
        private void NoiseAnalysisForm_Load(object sender, EventArgs e)
        {
            // Sets the first control state when the form loads; StartSeriesButton is disabled in
            // the designer and becomes enabled here.
            SetInProgress(false);
        }

        /// <summary>
        /// Every enabled or visible state that depends on a running series is set here; call it at
        /// the start and end of a series.
        /// </summary>
        private void SetInProgress(bool InProgress)
        {
            // Stored first, because the light-mode condition below and FormClosing read the field
            // rather than the parameter.
            inProgress = InProgress;

            OpenFrequGenButton.Enabled = !inProgress;

            // Light mode also needs an open light source, so it stays disabled after a failed
            // Initialize even when idle.
            VaryLightIntensityRadioButton.Enabled = !inProgress
                && lightsource != null
                && lightsource.IsOpen;
            
            VaryExposureTimeRadioButton.Enabled = !inProgress;
            
            IntensityFromTextBox.Enabled = !inProgress;
            IntensityToTextBox.Enabled = !inProgress;
            IntensityStepTextBox.Enabled = !inProgress;
            NumSpectraNumericUpDown.Enabled = !inProgress;

            // The stop flag is cleared on every call, so a Stop click left over from an earlier
            // series cannot cancel the next one.
            stopButtonClicked = false;
            // Go and Stop swap, so only one of them is usable at a time.
            StartSeriesButton.Enabled = !inProgress;
            StopButton.Visible = inProgress;
        }

        /// <summary>
        /// During a series the close is always cancelled. A close by the user only hides the form,
        /// so it can be shown again with its data. Other close reasons go ahead when nothing is
        /// running.
        /// </summary>
        private void NoiseAnalysisForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close request during a series is refused; such a request can arrive while the
            // series loop is inside DoEvents.
            if (inProgress)
            {
                e.Cancel = true;
            }
            // The form hides in every case, so during a series it disappears while the measurement
            // goes on.
            Hide();
            
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
        }
            
        /// <summary>
        /// Both radio buttons share one group, so this also runs when the light-intensity button is
        /// checked. The exposure time box is only used in light mode; in exposure mode the series
        /// sets the time itself.
        /// </summary>
        private void VaryExposureTimeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            varyLight = VaryLightIntensityRadioButton.Checked;
            // The exposure time box is editable only in light mode, where it sets the fixed
            // exposure of every step.
            ExpTimeTextBox.Enabled = varyLight;
            // update label
            LoopParametersTextBox_TextChanged(this, EventArgs.Empty);
        }
        
        private void LoopParametersTextBox_TextChanged(object sender, EventArgs e)
        {
            string msg;
            // A comma is turned into a dot and parsing is invariant, so either decimal separator
            // gives the same step count.
            string ToString = IntensityToTextBox.Text.Replace(',', '.');
            string FromString = IntensityFromTextBox.Text.Replace(',', '.');
            string StepString = IntensityStepTextBox.Text.Replace(',', '.'); 
            double lnFactor;
            float end, start, factor;
            // All three values must parse and be positive; otherwise the label shows a question
            // mark instead of a step count.
            if (float.TryParse(ToString, System.Globalization.NumberStyles.Any,
                    System.Globalization.NumberFormatInfo.InvariantInfo, out end)
                &&
                float.TryParse(FromString, System.Globalization.NumberStyles.Any,
                    System.Globalization.NumberFormatInfo.InvariantInfo, out start)
                &&
                float.TryParse(StepString, System.Globalization.NumberStyles.Any,
                    System.Globalization.NumberFormatInfo.InvariantInfo, out factor)
                && start > 0 && end > 0 && factor > 0)
            {
                // Number of steps = log of end/start to the base of the step factor, plus one,
                // rounded. Example: 0.1 to 10 with 20 % gives log base 1.2 of 100 = 25.26, so 26
                // steps. Must match the formula in StartSeriesButton_Click.
                lnFactor = Math.Log(end / start, (factor + 100) / 100);
                msg = ((int)(lnFactor + 1 + 0.5)).ToString();
            }
            else
            {
                msg = "?";
            }
            // Light mode enters values in percent of output power; exposure mode enters them in
            // milliseconds.
            if (VaryLightIntensityRadioButton.Checked)
            {
                label7.Text = "% in " + msg + " log. steps";
            }
            else
            {
                label7.Text = "ms in " + msg + " log. steps";
            }
        }

        /// <summary>
        /// Searches for devices, opens the first one and shows its control form; failures end up as
        /// text in the status label instead of an exception.
        /// </summary>
        private void OpenLightsourceButton_Click(object sender, EventArgs e)
        {
            // Any earlier device and its form are closed first, so pressing Initialize again does
            // not leave two open.
            CloseDriver();
            
            FrequGenInitStatusLabel.Text = "Looking for frequency generator ...";
            // Update repaints the label right away, because the search and open below block the UI
            // thread.
            this.Update();
            // An empty array leads to the not-found message in the else branch.
            QwavePwmLightSource[] devices = QwavePwmLightSource.SearchDevices();
            if (devices.Length >= 1)
            {
                // Only the first device found is used.
                lightsource = devices[0];
                FrequGenInitStatusLabel.Text = "Initializing frequency generator ...";
                this.Update();
                try
                {
                    // If Open throws, lightsource stays assigned but not open, and the catch shows
                    // the message.
                    lightsource.Open();
                    FrequGenInitStatusLabel.Text = lightsource.ModelName + " is ready.";
                    // A new control form is created for every successful open and gets the same
                    // spectrometer, data set and device as this form.
                    lightsourceform = new QwavePwmLightSourceForm();
                    lightsourceform.Spectr = spectr;
                    lightsourceform.DataSet = dataSet;
                    lightsourceform.Lightsource = lightsource;
                    // This adds the handlers subscribed at this moment. Handlers added to this
                    // form's event later are not passed on to the light source form.
                    lightsourceform.TakeSpectrum += TakeSpectrum;
                    lightsourceform.Show();
                }
                catch (Exception ex)
                {
                    FrequGenInitStatusLabel.Text = "ERROR: " + ex.Message;
                }
            }
            else
            {
                FrequGenInitStatusLabel.Text = "No frequency generator found.";
            }

            // Light mode becomes available only when the device really opened, whichever branch
            // ran above.
            VaryLightIntensityRadioButton.Enabled = lightsource != null && lightsource.IsOpen;
        }

        /// <summary>
        /// Closes the light source and its form if open. Light mode stays disabled until Initialize
        /// succeeds again.
        /// </summary>
        public void CloseDriver()
        {
            // Both checks let this run when nothing was ever opened or the user has already closed
            // the light source form.
            if (lightsource != null && lightsource.IsOpen)
            {
                lightsource.Close();
            }
            if (lightsourceform != null && !lightsourceform.IsDisposed)
            {
                lightsourceform.Close();
            }
            VaryLightIntensityRadioButton.Enabled = false;
        }


        public void CheckDeviceRemoved()
        {
        }

        /// <summary>
        /// Runs the whole series synchronously: validate, store spectrometer state, build the
        /// reference spectrum, measure noise at the shortest exposure, warm up, then measure and
        /// redraw each step.
        /// </summary>
        private void StartSeriesButton_Click(object sender, EventArgs e)
        {
            // Messages collected during setup and shown together in one box before the warm-up
            // spectra.
            string warning = "";
            // check that reference spectrum exists
            if (!varyLight && dataSet.SelectedIndex < 0)
            {
                MessageBox.Show("No light source reference spectrum selected.", "No reference spectrum",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // This return comes before SetInProgress(true), so there is no state to undo.
                return;
            }
            SetInProgress(true);
            
            // image sensor mode calibration
            if (varyLight && lightsourceform.ImageSensorMode)
            {
                // OutputPower is in percent; the calibration expects a fraction.
                lightsourceform.CalcPhotonsPerPixel(lightsource.OutputPower / 100);
            }
            
            // Defaults are restored in the finally block if reading the spectrometer state throws.
            float OldExpTime = 0.1f;
            // Zero means no processing flags; it is only written back when the spectrometer is a
            // CalibratedSpectrometer.
            SpectrometerProcessing OldProcessingSteps = 0;
            // Every exit from this block, by return, cancel or exception, passes through the
            // finally block, which resets the controls and restores exposure time and processing
            // steps.
            try
            {
                // remember state
                OldExpTime = Spectr.ExposureTime;
                bool Calibr = Spectr is CalibratedSpectrometer;
                if (Calibr)
                {
                    OldProcessingSteps = (Spectr as CalibratedSpectrometer).ProcessingSteps;
                    // Starts from every step the device offers and clears three of them, so any
                    // other available steps are switched on for the series.
                    SpectrometerProcessing DesProc = (Spectr as CalibratedSpectrometer).AvailableProcessingSteps;
                    // Resampling, correction and normalization are switched off so that signal and
                    // noise stay per raw pixel in ADC values, as the diagram axes show them. The
                    // previous steps are restored in the finally block.
                    DesProc = DesProc & ~SpectrometerProcessing.Resampling;
                    DesProc = DesProc & ~SpectrometerProcessing.Correction;
                    DesProc = DesProc & ~SpectrometerProcessing.Normalization;
                    (Spectr as CalibratedSpectrometer).ProcessingSteps = DesProc;
                }
                // With averaging left above 1, each spectrum would already be averaged and the
                // measured noise would be too low.
                Spectr.Averaging = 1;

                // Loop parameters
                float From;
                float To;
                if (varyLight)
                {
                    // Light mode: percent to fraction of full power. Exposure mode: milliseconds
                    // to seconds.
                    From = IntensityFromTextBox.Value / 100;
                    To = IntensityToTextBox.Value / 100;
                }
                else
                {
                    From = IntensityFromTextBox.Value / 1000;
                    To = IntensityToTextBox.Value / 1000;
                }
                // Step factor from the percentage: 20 gives 1.2, so each step is 20 % above the
                // one before.
                float factor = (IntensityStepTextBox.Value + 100) / 100;
                
                // Generate result data and notify diagram about axis range
                int NumSteps = (int)(Math.Log(To / From, factor) + 1 + 0.5);
                // Every per-pixel array in Meas is sized from this pixel count.
                int PixelCount = Spectr.PixelCount;
                // Replaces earlier or loaded data at once, so a cancelled or failed series leaves
                // only the steps measured so far.
                Meas = new NoiseMeasurementData(NumSteps, PixelCount);
				Meas.VaryLight = varyLight;
                // Image sensor mode counts only when a light source form exists, so exposure mode
                // without Initialize stores false.
                Meas.ImageSensorMode = lightsourceform != null && lightsourceform.ImageSensorMode;
				Meas.DisplayPhotons = this.PhotonsUnitRadioButton.Checked;
                
                // Generate refence spectrum -
                // copy from selected spectrum in data set or interpolate from RefSpectrum
                for (int i = 0; i < PixelCount; i++)
                {
                    // Copies PixelCount wavelengths from the data set, so its axis needs at least
                    // that many pixels.
                    Meas.Lambdas[i] = (float)dataSet.Lambdas.Lambda[i];
                }
                // The calibration is copied only if the device has one; otherwise the array is
                // left as the constructor created it.
                if (Spectr is CalibratedSpectrometer && (Spectr as CalibratedSpectrometer).SensitivityCalibration != null)
                {
                    for (int i = 0; i < PixelCount; i++)
                    {
                        Meas.SensitvityCalibration[i] = (Spectr as CalibratedSpectrometer).SensitivityCalibration[i];
                    }
                }
                if (Meas.VaryLight)
                {
                    if (Meas.ImageSensorMode)
                    {
                        for (int i = 0; i < PixelCount; i++)
                        {
                            // In image sensor mode the reference is one over the photons per pixel
                            // at full intensity, the same for every pixel.
                            Meas.RefSpectrum[i] = 1 / lightsourceform.PhotonsPerPixelAtFullIntensity;
                        }
                    }
                    else
                    {
                        // The exposure time is set and read back first, because the reference
                        // below is scaled by the time actually in effect.
                        Spectr.ExposureTime = ExpTimeTextBox.Value;
                        Meas.ExpTime = Spectr.ExposureTime;
                        // Each pixel's reference is the light source's reference value at that
                        // wavelength, times the exposure time in seconds, times 1000.
                        for (int i = 0; i < PixelCount; i++)
                        {
                            Meas.RefSpectrum[i] = (float)lightsource.InterpolateRefSpectrumValue(dataSet.Lambdas.Lambda[i])
                                * Meas.ExpTime * 1000; //convert to pJ/nm
                        }
                    }
                }
                else
                {
                    if (dataSet == null || dataSet.SelectedIndex < 0)
                    {
                        // This return still runs the finally block, which restores the
                        // spectrometer and resets the buttons.
                        return; // cannot happen, cancel
                    }
                    // The light reference is the spectrum selected in the main window; the check
                    // at the top of the method ensures a selection exists.
                    Spectrum PhotonSpectrum = dataSet.Items[dataSet.SelectedIndex];
                    warning += "Make sure the spectrum '" + PhotonSpectrum.Name
                        + "' from the main window represents the actual spectrum of the light source."
                        + Environment.NewLine;
                    // Values are taken by pixel index, so the selected spectrum must have at least
                    // PixelCount values on the same axis.
                    for (int i = 0; i < PixelCount; i++)
                    {
                        Meas.RefSpectrum[i] = (float)PhotonSpectrum.Value[i] * 1000; //convert to pJ/nm
                    }
                }

                
                // Averaging & dark current
                int AvgCount = (int)Math.Round(this.NumSpectraNumericUpDown.Value);
                // One buffer of spectra, reused for the minimum-time noise and for every step.
                float[][] avgSpectra = new float[AvgCount][];
                
                // The first spectra are taken at the shortest exposure time. Their per-pixel
                // spread becomes MinTimeNoise.
                spectr.ExposureTime = spectr.MinExposureTime;
                // Twenty spectra are taken and discarded before the minimum-time set. This wait
                // loop sleeps without pumping messages, so a Stop click is only handled from the
                // next loop on.
                for (int i = 0; i < 20; i++)
                {
                    spectr.StartExposure();
                    MeasurementStatusLabel.Text = "Status: Taking dummy spectrum " + (i + 1) + " of 20";
                    MeasurementStatusLabel.Update();
                    while (spectr.Status == SpectrometerStatus.Armed ||
                        spectr.Status == SpectrometerStatus.Running)
                    {
                        Thread.Sleep(1);
                    }
                }
                // take averaging spectra
                for (int i = 0; i < AvgCount; i++)
                {
                    spectr.StartExposure();
                    MeasurementStatusLabel.Text = "Status: Min. time spectrum " + (i + 1)
                        + " of " + AvgCount;
                    MeasurementStatusLabel.Update();
                    while (spectr.Status == SpectrometerStatus.Armed ||
                        spectr.Status == SpectrometerStatus.Running)
                    {
                        // Message pumping lets the Stop button set stopButtonClicked while the
                        // exposure is running.
                        Application.DoEvents();
                        if (stopButtonClicked)
                        {
                            spectr.CancelExposure();
                            MeasurementStatusLabel.Text = "Status: Cancelled by user";
                            // Returning here still runs the finally block, so exposure time and
                            // processing steps are restored.
                            return;
                        }
                        Thread.Sleep(1);
                    }
                    // finish
                    avgSpectra[i] = spectr.GetSpectrum();
                    
                    // Each spectrum is drawn as it arrives, so levels and overload can be watched
                    // during the series.
                    DrawSpectrum2(avgSpectra[i]);
                }

                // Averaging noise
                MeasurementStatusLabel.Text = "Status: Calculating";
                MeasurementStatusLabel.Update();
                // Per pixel, the sum and the sum of squares over all spectra feed StdDev in one
                // pass.
                for (int PixelIndex = 0; PixelIndex < PixelCount; PixelIndex++)
                {
                    double S1 = 0;
                    double S2 = 0;
                    for (int i = 0; i < AvgCount; i++)
                    {
                        double value = avgSpectra[i][PixelIndex];
                        S1 += value;
                        S2 += value * value;
                    }
                    // Per-pixel sample standard deviation over the AvgCount spectra, which is at
                    // least 3 because of the numeric control.
                    Meas.MinTimeNoise[PixelIndex] = (float)StdDev(S2, S1, AvgCount);
                }

                // display diagram and pwm error warning
                if (Meas.VaryLight)
                {
                    // Set exposure time
                    Spectr.ExposureTime = ExpTimeTextBox.Value;
                    // The value is read back because the device may not accept exactly the
                    // requested time.
                    Meas.ExpTime = Spectr.ExposureTime;
                    // PWM error = one PWM period as a percentage of the exposure time. Example:
                    // 1000 Hz and 0.1 s give 1 %.
                    PwmErrorLabel.Text = "PWM error: up to "
                        + (1 / lightsource.Frequency / Spectr.ExposureTime * 100).ToString("0.###")
                        + " %";
                }
                else
                {
                    // Exposure mode shows which spectrum serves as light reference, in the same
                    // label that light mode uses for the PWM error.
                    PwmErrorLabel.Text = "Using " + dataSet.Items[dataSet.SelectedIndex].Name + " as light spectrum.";
                    // A reference in another intensity unit only adds a warning; the series still
                    // runs.
                    if (dataSet.Items[dataSet.SelectedIndex].IntensityUnit !=
                        SpectrumKit.IntensityUnits.ContinGroundReflectUnits)
                    {
                        warning += "Light source reference spectrum '"
                            + dataSet.Items[dataSet.SelectedIndex].Name
                            + "' is not calibrated in W/nm." + Environment.NewLine;
                    }
                    // The dummy spectra below are then taken at the first step's exposure time.
                    Spectr.ExposureTime = From;
                    ExpTimeTextBox.Value = Spectr.ExposureTime;
                }
                // Export becomes possible as soon as Meas holds its minimum-time noise, before any
                // step is measured.
                AddToListButton.Enabled = true;
                // The live plot's Y range only grows in DrawSpectrum2, so it is reset to a tiny
                // value here to fit the new series.
                diagramControl2.MaxY = 0.0001f;
                
                if (warning != "")
                {
                    // The box is modal, so the series waits here until the user closes it.
                    MessageBox.Show(warning, "Warning",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // take dummy spectra for PC cache
                for (int dummycounter = 0; dummycounter < 40; dummycounter++)
                {
                    // Forty further spectra are taken and discarded at the current setting; unlike
                    // the first warm-up loop, these waits do check Stop.
                    MeasurementStatusLabel.Text = "Status: Taking dummy spectrum " + (dummycounter + 1) + " of 40";
                    MeasurementStatusLabel.Update();
                    Spectr.StartExposure();
                    while (Spectr.Status == SpectrometerStatus.Armed ||
                        Spectr.Status == SpectrometerStatus.Running)
                    {
                        Application.DoEvents();
                        if (stopButtonClicked)
                        {
                            Spectr.CancelExposure();
                            MeasurementStatusLabel.Text = "Status: Cancelled by user";
                            return;
                        }
                        Thread.Sleep(50);
                    }
                }


                // Loop over measurement steps
                for (int step = 0; step < NumSteps; step++)
                {
                    // set exposure time or intensity
                    float intensity = (float)(From * Math.Pow(factor, step));
                    // The step value is From × factor^step; for example From 0.0001 s, factor 1.2
                    // and step 3 give 0.0001728 s.
                    if (Meas.VaryLight)
                    {
                        MeasurementStatusLabel.Text = "Status: Setting intensity to " + intensity + " %";
                        // The step value is a fraction of full power, while the light source takes
                        // percent.
                        lightsource.OutputPower = intensity * 100;

                        // The output power actually set is stored, not the requested one.
                        intensity = lightsource.OutputPower/100;
                    }
                    else
                    {
                        MeasurementStatusLabel.Text = "Status: Setting exposure time to " + intensity + " s";
                        Spectr.ExposureTime = intensity;
                        // The exposure time actually set is stored, not the requested one.
                        intensity = Spectr.ExposureTime;
                        // Keeps the text box showing the exposure time in use during the series.
                        ExpTimeTextBox.Value = Spectr.ExposureTime;
                    }
                    MeasurementStatusLabel.Update();
                    // Gives the new setting 100 ms before the first exposure of this step.
                    Thread.Sleep(100);
                    
                    // averageing noise
                    for (int i = 0; i < AvgCount; i++)
                    {
                        MeasurementStatusLabel.Text = "Status: Taking spectrum " + (i + 1) + " of " + AvgCount;
                        MeasurementStatusLabel.Update();
                        Spectr.StartExposure();
                        while (Spectr.Status == SpectrometerStatus.Armed ||
                            Spectr.Status == SpectrometerStatus.Running)
                        {
                            Application.DoEvents();
                            if (stopButtonClicked)
                            {
                                Spectr.CancelExposure();
                                MeasurementStatusLabel.Text = "Status: Cancelled by user";
                                return;
                            }
                            Thread.Sleep(50);
                        }
                        // The buffer rows are overwritten at each step; only the statistics
                        // computed below are kept.
                        avgSpectra[i] = Spectr.GetSpectrum();
                        
                        DrawSpectrum2(avgSpectra[i]);
                     }

                    // calculate and notify diagram about new data
                    MeasurementStatusLabel.Text = "Status: Calculating";
                    MeasurementStatusLabel.Update();
                    for (int PixelIndex = 0; PixelIndex < PixelCount; PixelIndex++)
                    {
                        double S1 = 0;
                        double S2 = 0;
                        for (int i = 0; i < AvgCount; i++)
                        {
                            double value = avgSpectra[i][PixelIndex];
                            S1 += value;
                            S2 += value * value;
                        }
                        // Signal is the per-pixel mean and Noise the per-pixel sample standard
                        // deviation at this step.
                        Meas.Signal[step,PixelIndex] = (float)(S1 / AvgCount);
                        Meas.Noise[step,PixelIndex] = (float)StdDev(S2, S1, AvgCount);
                    }

                    // Stored as the value read back from the device: a fraction of full power in
                    // light mode, seconds in exposure mode.
                    Meas.Intensities[step] = intensity;
                    
                    // The step count is raised only after a step is complete, so the diagrams and
                    // a cancelled series only ever use finished steps.
                    Meas.MeasuredSteps = step + 1;
                    // Recalculates the derived values before the diagram is redrawn.
                    Meas.CalculateSNR();

                    // The main diagram is redrawn after every step, so the points fill in while
                    // the series runs.
                    UpdateSnrDiagram();
                }
                
                // Calculate normalization factor for sensitivity calibration
                if (Spectr is CalibratedSpectrometer)
                {
                    // The normalization factor is the ratio of normalized to raw value at the
                    // middle pixel (1024 of 2048), times the exposure time. Normalization stays on
                    // only until the finally block restores the old steps.
                    float[] unnormalizedspec = Spectr.GetSpectrum();
                    (Spectr as CalibratedSpectrometer).ProcessingSteps |= SpectrometerProcessing.Normalization;
                    float[] normalizedspec = Spectr.GetSpectrum();
                    // Example: a normalized value of 500 against a raw 1000 at 0.01 s gives 0.5 ×
                    // 0.01 = 0.005.
                    Meas.NormalizationFactor = normalizedspec[PixelCount/2] / unnormalizedspec[PixelCount/2] * Spectr.ExposureTime;
                }

                // Only reached when all steps finished without cancel or error.
                MeasurementStatusLabel.Text = "Status: Done";
            }
            catch (Exception ex)
            {
                // An exception from the device or the calculation ends the series here; Meas keeps
                // the steps finished before it.
                MeasurementStatusLabel.Text = "Status: Error";
                MessageBox.Show(ex.Message, "Can't take measurement series",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Runs on success, error and cancel. It also clears the stop flag and hides the
                // Stop button.
                SetInProgress(false);
                // restore exposure time
                Spectr.ExposureTime = OldExpTime;
                // The box then shows the restored time.
                ExpTimeTextBox.Value = Spectr.ExposureTime;
                // restore processing steps 
                if (Spectr is CalibratedSpectrometer)
                {
                    (Spectr as CalibratedSpectrometer).ProcessingSteps = OldProcessingSteps;
                }
            }
        }

        /// <summary>
        /// Sample standard deviation from running sums, dividing by n - 1. Example: values 2 and 4
        /// give sums 6 and 20, variance (20 - 36/2)/1 = 2, result 1.414. A slightly negative
        /// variance from rounding returns 0, and n of 1 or less returns 0.
        /// </summary>
        private double StdDev(double SquareSum, double Sum, int n)
        {
            if (n > 1)
            {
                double variance = (SquareSum - Sum * Sum / n) / (n - 1);
                if (variance < 0)
                {
                    return 0;
                }
                else
                {
                    return Math.Sqrt(variance);
                }
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Set by the Stop button and polled in the measurement wait loops.
        /// </summary>
        bool stopButtonClicked;
        private void StopButton_Click(object sender, EventArgs e)
        {
            // Only sets the flag; the pumping wait loops in StartSeriesButton_Click see it on
            // their next pass, cancel the exposure and return.
            stopButtonClicked = true;
        }

        /// <summary>
        /// Shared handler for fit limits, unit and diagram type buttons, data set selection and
        /// resizing. It redraws only once data exist.
        /// </summary>
        private void SomethingChanged(object sender, EventArgs e)
        {
            // Before any series or load there is nothing to draw, so only the unit panel state is
            // updated.
            if (Meas != null)
            {
                UpdateSnrDiagram();
            }
            
            // The unit choice does not apply to the photon transfer diagram, whose X axis is
            // signal.
            XAxisPanel.Enabled = !PhotonTransferRadioButton.Checked;
        }

        /// <summary>
        /// Redraws noiseDiagram from Meas: copies fit limits, recalculates if the unit changed,
        /// chooses the pixel range, fits, sets axes for the chosen diagram, then draws points, fit
        /// lines and labels between Start and Finish.
        /// </summary>
        private void UpdateSnrDiagram()
        {
            // set parameters
            
            Meas.fit1min = Fit1SnrMinTextBox.Value;
            // The fit limits are SNR values and are read fresh on every redraw.
            Meas.fit1max = Fit1SnrMaxTextBox.Value;
            Meas.fit2min = Fit2SnrMinTextBox.Value;
            Meas.fit2max = Fit2SnrMaxTextBox.Value;

			// update photons/nm display
		    if (Meas.DisplayPhotons != this.PhotonsUnitRadioButton.Checked)
		    {
		        Meas.DisplayPhotons = this.PhotonsUnitRadioButton.Checked;
				// Run again after the unit flag changes, so the data are recalculated for the new
				// unit before fitting and drawing.
				Meas.CalculateSNR();
		    }
        
            // Callers only call this with Meas set.
            int n = Meas.PixelCount;
            noiseDiagram.Start();
            try
            {
                // With no finished step only the empty axes are drawn.
                if (Meas != null && Meas.MeasuredSteps > 0)
                {
                    int FitMinPixel;
                    int FitMaxPixel;
                    // The fits and plotted points use only the wavelength selection in the data
                    // set, or all pixels when nothing is selected.
                    if (dataSet != null && dataSet.SelectionStart >= 0)
                    {
                        // The selection limits are wavelengths and are converted to pixel indices
                        // on the data set's axis.
                        FitMinPixel = dataSet.Lambdas.GetPixelFromLambda(dataSet.SelectionStart);
                        FitMaxPixel = dataSet.Lambdas.GetPixelFromLambda(dataSet.SelectionEnd);
                    }
                    else
                    {
                        FitMinPixel = 0;
                        FitMaxPixel = n-1;
                    }
                    
                    // Fit
                    Meas.Fit(FitMinPixel, FitMaxPixel);
                    // The unit text comes from Meas, which holds the photon or energy choice.
                    string unit = Meas.IntensityUnit;

                    // Set diagram limits
                    if (SNRRadioButton.Checked)
                    {
                        // The X maximum is the largest reference value over all pixels, not only
                        // the selected range.
                        float MaxLight = float.MinValue;
                        for (int pi = 0; pi < n; pi++)
                        {
                            if (Meas.RefSpectrum[pi] > MaxLight) MaxLight = Meas.RefSpectrum[pi];
                        }
                        // Both axes are logarithmic for the SNR diagram; dividing a positive
                        // MaxLight by 1e5 keeps MinX above zero.
                        noiseDiagram.LogX = true;
                        noiseDiagram.LogY = true;

                        noiseDiagram.MinY = 0.5f;
                        noiseDiagram.MaxY = 1000f;
                                                
                        // Log axes. X covers five decades below the brightest reference value; for
                        // example 200 gives 0.002 to 200. Y covers 0.5 to 1000.
                        noiseDiagram.MaxX = MaxLight;
                        noiseDiagram.MinX = noiseDiagram.MaxX / 1e5f;

                        noiseDiagram.AxisLabelX = "Irradiation [" + unit + "]";
                        noiseDiagram.AxisLabelY = "SNR";
                    }
                    else
                    {
                        // Linearity and photon transfer diagrams use linear axes starting at zero.
                        noiseDiagram.LogX = false;
                        noiseDiagram.LogY = false;

                        noiseDiagram.MinY = 0;
                        noiseDiagram.MinX = 0;
                        if (LinearityRadioButton.Checked)
                        {
                            if (float.IsNaN(Meas.SaturationSignal))
                            {
                                // Fixed range used when no saturation was found.
                                noiseDiagram.MaxY = 60000;
                                noiseDiagram.MaxX = 60000;
                            }
                            else
                            {
                                // 50 % headroom beyond the saturation point.
                                noiseDiagram.MaxY = Meas.SaturationSignal * 1.5f;
                                noiseDiagram.MaxX = Meas.SaturationIrradiation * 1.5f;
                            }

                            noiseDiagram.AxisLabelX = "Irradiation [" + unit + "]";
                            noiseDiagram.AxisLabelY = "Signal [ADC value]";
                        }
                        else
                        {
                            if (float.IsNaN(Meas.SaturationSignal))
                            {
                                noiseDiagram.MaxY = 60000;
                                noiseDiagram.MaxX = 60000;
                            }
                            else
                            {
                                // Here the Y axis is noise variance, capped at the saturation
                                // signal's value, while X gets 50 % headroom.
                                noiseDiagram.MaxY = Meas.SaturationSignal;
                                noiseDiagram.MaxX = Meas.SaturationSignal * 1.5f;
                            }
                            noiseDiagram.AxisLabelX = "Signal [ADC value]";
                            noiseDiagram.AxisLabelY = "Noise variance [ADC value]";
                        }
                    }

                    // Create diagram
                    noiseDiagram.Start();
                    // The grid is drawn before the data and the axes last, so the axes lie on top.
                    noiseDiagram.DrawGrid();
                    if (SNRRadioButton.Checked)
                    {
                        // Draw SNR diagram and fits

                        for (int vari = 0; vari < Meas.MeasuredSteps; vari++)
                        {
                            // Only pixels inside the fit range are plotted, one dark gray point
                            // per step and pixel.
                            for (int pi = FitMinPixel; pi <= FitMaxPixel; pi++)
                            {
                                float yvalue = Meas.SNR[vari, pi];
                                // Infinite SNR values, for example from zero noise, are not
                                // plotted.
                                if (!float.IsInfinity(yvalue))
                                {
                                    noiseDiagram.DrawPoint(Brushes.DarkGray,
                                        Meas.Irradiation[vari, pi], yvalue, 1);
                                }
                            }
                        }
                        // A fit is drawn or labelled only when it has more than two points.
                        if (Meas.fit1.NumPoints > 2)
                        {
                            // The fit is evaluated at the two X ends of the axis and joined by a
                            // straight segment.
                            noiseDiagram.DrawLine(Pens.Blue,
                                noiseDiagram.MinX, (float)Meas.fit1.FitValue(noiseDiagram.MinX),
                                noiseDiagram.MaxX, (float)Meas.fit1.FitValue(noiseDiagram.MaxX));
                        }
                        if (Meas.fit2.NumPoints > 2)
                        {
                            // fit2 is plotted as slope × sqrt(irradiation). This is a power law,
                            // so on the log-log axes two end points draw it exactly. The QE label
                            // shows slope²; for example slope 0.5 gives QE 0.25.
                            noiseDiagram.DrawLine(Pens.Green,
                                noiseDiagram.MinX,
                                (float)((Meas.fit2 as ProportionalFit).Slope * Math.Sqrt(noiseDiagram.MinX)),
                                noiseDiagram.MaxX,
                                (float)((Meas.fit2 as ProportionalFit).Slope * Math.Sqrt(noiseDiagram.MaxX)));
                        }
                        
                        if (!float.IsNaN(Meas.SaturationIrradiation))
                        {
                            // Purple lines mark the saturation point: its irradiation vertically
                            // and the maximum SNR horizontally.
                            noiseDiagram.DrawVerticalLine(Meas.SaturationIrradiation, Pens.Purple);
                            noiseDiagram.DrawHorizontalLine(Meas.MaxSNR, Pens.Purple);
                        }
                    }
                    else if (LinearityRadioButton.Checked)
                    {
                        for (int step = 0; step < Meas.MeasuredSteps; step++)
                        {
                            for (int px = FitMinPixel; px <= FitMaxPixel; px++)
                            {
                                noiseDiagram.DrawPoint(Brushes.DarkGray,
                                    Meas.Irradiation[step, px], Meas.Signal[step, px], 1);
                            }
                        }

                        if (!float.IsNaN(Meas.SaturationIrradiation))
                        {
                            noiseDiagram.DrawVerticalLine(Meas.SaturationIrradiation, Pens.Purple);
                            noiseDiagram.DrawHorizontalLine(Meas.SaturationSignal, Pens.Purple);
                        }
                    }
                    else
                    {
                        // Photon Transfer Diagram
                        for (int step = 0; step < Meas.MeasuredSteps; step++)
                        {
                            for (int px = FitMinPixel; px <= FitMaxPixel; px++)
                            {
                                // Photon transfer: noise variance (noise squared) against mean
                                // signal, both in ADC values.
                                noiseDiagram.DrawPoint(Brushes.DarkGray,
                                    Meas.Signal[step, px], Meas.Noise[step, px] * Meas.Noise[step, px], 1);
                            }
                        }

                        if (!float.IsNaN(Meas.SaturationIrradiation))
                        {
                            // Saturation is marked at its signal value, because this diagram's X
                            // axis is signal.
                            noiseDiagram.DrawVerticalLine(Meas.SaturationSignal, Pens.Purple);
                        }

                        if (Meas.fit4.NumPoints > 2)
                        {
                            // Linear fit of variance against signal, drawn across the full X
                            // range.
                            noiseDiagram.DrawLine(Pens.Red,
                                noiseDiagram.MinX,
                                (float)Meas.fit4.FitValue(noiseDiagram.MinX),
                                noiseDiagram.MaxX,
                                (float)Meas.fit4.FitValue(noiseDiagram.MaxX));
                        }
                    }

                    // Draw info labels
                    if (Meas.fit1.NumPoints>2)
                    {
                        // Labels are stacked from the top left corner, 16 pixels apart, and each
                        // is drawn only when its fit or saturation value exists.
                        noiseDiagram.DrawLabel(Brushes.Blue,
                            noiseDiagram.MinX, noiseDiagram.MaxY, 20, 10,
                            LabelPosition.BottomRight, LabelOrientation.Horizontal,
                            "Sensitivity Threshold: SNR = 1 at " + Meas.SensitivityThreshold + " " + unit);
                    }
                    if (Meas.fit2.NumPoints > 2)
                    {
                        double slope = (Meas.fit2 as ProportionalFit).Slope;
                        noiseDiagram.DrawLabel(Brushes.Green,
                            noiseDiagram.MinX, noiseDiagram.MaxY, 20, 26,
                            LabelPosition.BottomRight, LabelOrientation.Horizontal,
                            "QE = " + ((float)(slope * slope)).ToString() + " " + Meas.EfficiencyUnit);
                    }
                    if (!float.IsNaN(Meas.SaturationIrradiation))
                    {
                        // Saturation capacity is shown as SNRmax squared; an SNRmax of 100 gives
                        // 10000 electrons.
                        noiseDiagram.DrawLabel(Brushes.Purple,
                            noiseDiagram.MinX, noiseDiagram.MaxY, 20, 42,
                            LabelPosition.BottomRight, LabelOrientation.Horizontal,
                            "SNRmax = " + Meas.MaxSNR + "    Saturation capacity = " + Meas.MaxSNR * Meas.MaxSNR + " electrons");
                        noiseDiagram.DrawLabel(Brushes.Purple,
                            noiseDiagram.MinX, noiseDiagram.MaxY, 20, 58,
                            LabelPosition.BottomRight, LabelOrientation.Horizontal,
                            "Saturation irradiation = " + Meas.SaturationIrradiation + " " + unit
                            + "    Saturation signal = " + Meas.SaturationSignal + " ADC values");
                        // The dynamic range line is left empty when its value is NaN.
                        noiseDiagram.DrawLabel(Brushes.Purple,
                            noiseDiagram.MinX, noiseDiagram.MaxY, 20, 74,
                            LabelPosition.BottomRight, LabelOrientation.Horizontal,
                            (float.IsNaN(Meas.DynamicRange) ? "" : ("Dynamic range = " + Meas.DynamicRange + " : 1")));
                    }
                    if (Meas.fit4.NumPoints > 2)
                    {
                        noiseDiagram.DrawLabel(Brushes.Red,
                            noiseDiagram.MinX, noiseDiagram.MaxY, 20, 90,
                            LabelPosition.BottomRight, LabelOrientation.Horizontal,
                            "System gain = " + Meas.SystemGain + " ADC values/electrons");
                        // Dark noise in ADC values is the square root of the fit's variance
                        // offset; an offset of 4 gives 2 ADC values. The value in electrons comes
                        // from Meas.
                        noiseDiagram.DrawLabel(Brushes.Red,
                            noiseDiagram.MinX, noiseDiagram.MaxY, 20, 106,
                            LabelPosition.BottomRight, LabelOrientation.Horizontal,
                            "Dark noise = " + (float) Math.Sqrt((Meas.fit4 as LinearFit).Offset)
                            + " ADC values = " + Meas.DarkNoise + " electrons");
                    }
                }
                
                // add axes
                noiseDiagram.DrawAxes();
            }
            catch (Exception ex) // in case something messes up...
            {
                // Any failure while drawing is shown as a label on the diagram rather than passed
                // to the caller.
                noiseDiagram.DrawLabel(Brushes.Black,
                        noiseDiagram.MinX, noiseDiagram.MaxY, 20, 100,
                        LabelPosition.BottomRight, LabelOrientation.Horizontal,
                        ex.Message);
            }
            finally
            {
                // Finish runs even after an error, so every Start is completed.
                noiseDiagram.Finish();
            }
        }

        /// <summary>
        /// Plots one raw spectrum against pixel index in the small diagram, with the load level for
        /// calibrated spectrometers; errors become a red label instead of an exception.
        /// </summary>
        private void DrawSpectrum2(float[] spectrum)
        {
            // Draw spectrum into diagramControl2
            try
            {
                // Starts at the lowest float, so an empty spectrum leaves MaxY unchanged.
                float maxValue = float.MinValue;
                int len = spectrum.Length;

                // Rebuilt only when the length changes; for example 2048 pixels give 0 to 2047.
                if (indexnumbers.Length != len)
                {
                    indexnumbers = new float[len];
                    for (int i = 0; i < len; i++) indexnumbers[i] = i;
                }

                // Calculate maximum value
                for (int i = 0; i < len; i++)
                {
                    if (spectrum[i] > maxValue) maxValue = spectrum[i];
                }

                diagramControl2.MinX = 0;
                diagramControl2.MaxX = (float)(len - 1);
                diagramControl2.MinY = 0;
                // The Y range only grows, with 10 % headroom, so a weaker spectrum does not
                // rescale the plot.
                if (maxValue > diagramControl2.MaxY) diagramControl2.MaxY = (float)maxValue * 1.1f;

                diagramControl2.Start();
                // Draw axes and spectrum
                diagramControl2.DrawAxes();

                diagramControl2.DrawLinesFromArray(Pens.Maroon, indexnumbers, spectrum, 0, len, CurveStyle.LinesSmoothened);
                // If the spectrometer is calibrated, draw information
                if (spectr is CalibratedSpectrometer)
                {
                    // Load level is a fraction; 0.853 is shown as 85.3 %.
                    float load = (spectr as CalibratedSpectrometer).LoadLevel;
                    diagramControl2.DrawLabel(Brushes.Maroon, diagramControl2.MinX, diagramControl2.MaxY,
                        6f, 10f, LabelPosition.BottomRight, LabelOrientation.Horizontal,
                        (load * 100).ToString("0.0") + " %");
                    // LoadLevel is shown as a percentage; above 1.0 an overload label is added.
                    if (load > 1.0)
                    {
                        diagramControl2.DrawLabel(Brushes.Maroon, diagramControl2.MaxX, diagramControl2.MaxY,
                            -6f, 10f, LabelPosition.BottomLeft, LabelOrientation.Horizontal,
                            "OVERLOAD");
                    }
                }

            }
            catch (Exception e)
            {
                diagramControl2.DrawLabel(Brushes.Red, diagramControl2.MinX, diagramControl2.MaxY,
                    10, 30, LabelPosition.BottomRight, LabelOrientation.Horizontal, e.Message);
            }
            // Called outside the try, so it also runs after an error.
            diagramControl2.Finish();
        }
        
        /// <summary>
        /// Exports the measured data into the main window's set; nothing happens without data or
        /// when the set's wavelength axis has a different length.
        /// </summary>
        private void AddToListButton_Click(object sender, EventArgs e)
        {
            if (Meas == null)
            {
                return;
            }

            // Verify that DataSet exists and wavelength axis is compatible
            if (dataSet == null || DataSet.Lambdas == null ||
                DataSet.Lambdas.Length != Meas.PixelCount)
            {
                return;
            }
            
            Meas.AddToSpectraSet(dataSet);
        }

        /// <summary>
        /// Same checks as AddToListButton_Click, then Meas builds sensitivity spectra in the data
        /// set.
        /// </summary>
        private void CreateSensSpectraButton_Click(object sender, EventArgs e)
        {
            if (Meas == null)
            {
                return;
            }

            // Verify that DataSet exists and wavelength axis is compatible
            if (dataSet == null || DataSet.Lambdas == null ||
                DataSet.Lambdas.Length != Meas.PixelCount)
            {
                return;
            }
            
            Meas.CreateSensitivitySpectra(dataSet);
        }

        /// <summary>
        /// Same checks again, then Meas builds key data spectra in the data set.
        /// </summary>
        private void KeyDataSpectraButton_Click(object sender, EventArgs e)
        {
            if (Meas == null)
            {
                return;
            }

            // Verify that DataSet exists and wavelength axis is compatible
            if (dataSet == null || DataSet.Lambdas == null ||
                DataSet.Lambdas.Length != Meas.PixelCount)
            {
                return;
            }

            Meas.CreateKeyDataSpectra(dataSet);
        }

        /// <summary>
        /// Shows the diagram coordinates under the mouse; any conversion failure shows a question
        /// mark instead.
        /// </summary>
        private void noiseDiagram_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                PointerLabel.Text = "Pointer: x = " + NumberConversion.FormatFloat(noiseDiagram.ScreenToCoordX(e.X), 6) + ",   y = " + NumberConversion.FormatFloat(noiseDiagram.ScreenToCoordY(e.Y), 6);
                PointerLabel.Update();
            }
            catch
            {
                PointerLabel.Text = "Pointer: ?";
            }
        }

        private void noiseDiagram_MouseLeave(object sender, EventArgs e)
        {
            PointerLabel.Text = "Pointer:";
        }

        /// <summary>
        /// Writes Meas to a binary file chosen by the user; without data the button does nothing.
        /// </summary>
        private void SaveDataButton_Click(object sender, EventArgs e)
        {
            if (Meas == null)
            {
                return;
            }
            // The using block disposes the dialog after it closes.
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = "Save Noise Measurement Data";
                dlg.Filter = "Binary data files|*.bin|All files|*.*";
                dlg.DefaultExt = "bin";
                dlg.FileName = "NoiseMeasurementData.bin";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // The comment text is copied into the data just before saving so the file
                        // contains the current text.
                        Meas.Comments = CommentsTextBox.Text;
                        Meas.Save(dlg.FileName);
                    }
                    catch (Exception Error)
                    {
                        MessageBox.Show(Error.Message, "Can't save measurement data",
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a binary file into Meas, creating the object first if needed, then redraws.
        /// </summary>
        private void LoadDataButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "Load Noise Measurement Data";
                dlg.Filter = "Binary data files|*.bin|All files|*.*";
                dlg.DefaultExt = "bin";
                dlg.FileName = "NoiseMeasurementData.bin";
                // Once a file is chosen, the diagram is redrawn whether loading succeeded or not.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        if (Meas == null)
                        {
                            // An empty object is created for Load to fill. The photon unit is
                            // taken from the form, and the diagram recalculates when it differs.
                            Meas = new NoiseMeasurementData(0, 0);
                            Meas.DisplayPhotons = this.PhotonsUnitRadioButton.Checked;
                        }

                        // If Load throws, the message is shown and the comment box is not updated.
                        Meas.Load(dlg.FileName);
                        CommentsTextBox.Text = Meas.Comments;
                    }
                    catch (Exception Error)
                    {
                        MessageBox.Show(Error.Message, "Can't load noise measurement data",
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }

                    // update diagram
                    this.SomethingChanged(this, EventArgs.Empty);
                }
	        }
        }
	}
}
