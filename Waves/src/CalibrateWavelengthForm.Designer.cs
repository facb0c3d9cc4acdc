namespace Waves {

  partial class CalibrateWavelengthForm {

    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent() {
      this.panel1 = new System.Windows.Forms.Panel();
      this.label3 = new System.Windows.Forms.Label();
      this.ExitStatusLabel = new System.Windows.Forms.Label();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.label8 = new System.Windows.Forms.Label();
      this.MaxWavelengthFloatTextBox = new ScienceKit.FloatTextBox();
      this.label7 = new System.Windows.Forms.Label();
      this.MinWavelengthFloatTextBox = new ScienceKit.FloatTextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.AbsThresholdNumericUpDown = new System.Windows.Forms.NumericUpDown();
      this.AbsThresholdLabel = new System.Windows.Forms.Label();
      this.button6 = new System.Windows.Forms.Button();
      this.button3 = new System.Windows.Forms.Button();
      this.MeasuredSpectrumLabel = new System.Windows.Forms.Label();
      this.RefSpectraComboBox = new System.Windows.Forms.ComboBox();
      this.label6 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.button5 = new System.Windows.Forms.Button();
      this.button4 = new System.Windows.Forms.Button();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.WavelengthRangeLabel = new System.Windows.Forms.Label();
      this.Calibr3TextBox = new ScienceKit.FloatTextBox();
      this.label20 = new System.Windows.Forms.Label();
      this.label21 = new System.Windows.Forms.Label();
      this.Calibr0TextBox = new ScienceKit.FloatTextBox();
      this.Calibr1TextBox = new ScienceKit.FloatTextBox();
      this.Calibr2TextBox = new ScienceKit.FloatTextBox();
      this.label14 = new System.Windows.Forms.Label();
      this.label13 = new System.Windows.Forms.Label();
      this.label10 = new System.Windows.Forms.Label();
      this.label11 = new System.Windows.Forms.Label();
      this.label12 = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.deviationsDiagram = new ScienceKit.DiagramControl();
      this.savePointsButton = new System.Windows.Forms.Button();
      this.panel1.SuspendLayout();
      this.groupBox2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.AbsThresholdNumericUpDown)).BeginInit();
      this.groupBox1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.deviationsDiagram)).BeginInit();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.label3);
      this.panel1.Controls.Add(this.ExitStatusLabel);
      this.panel1.Controls.Add(this.groupBox2);
      this.panel1.Controls.Add(this.button5);
      this.panel1.Controls.Add(this.button4);
      this.panel1.Controls.Add(this.groupBox1);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(264, 501);
      this.panel1.TabIndex = 1;
      // 
      // label3
      // 
      this.label3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label3.Location = new System.Drawing.Point(10, 11);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(248, 78);
      this.label3.TabIndex = 23;
      this.label3.Text = "To recalibrate the wavelengths:\r\n1. Connect a spectrum line source\r\n2. Take a spectrum from the main window\r\n3. Choose the type of light source and range\r\n4. Click on \"Start fit\"";
      // 
      // ExitStatusLabel
      // 
      this.ExitStatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.ExitStatusLabel.AutoSize = true;
      this.ExitStatusLabel.Location = new System.Drawing.Point(10, 449);
      this.ExitStatusLabel.Name = "ExitStatusLabel";
      this.ExitStatusLabel.Size = new System.Drawing.Size(80, 13);
      this.ExitStatusLabel.TabIndex = 15;
      this.ExitStatusLabel.Text = "ExitStatusLabel";
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.savePointsButton);
      this.groupBox2.Controls.Add(this.label8);
      this.groupBox2.Controls.Add(this.MaxWavelengthFloatTextBox);
      this.groupBox2.Controls.Add(this.label7);
      this.groupBox2.Controls.Add(this.MinWavelengthFloatTextBox);
      this.groupBox2.Controls.Add(this.label4);
      this.groupBox2.Controls.Add(this.AbsThresholdNumericUpDown);
      this.groupBox2.Controls.Add(this.AbsThresholdLabel);
      this.groupBox2.Controls.Add(this.button6);
      this.groupBox2.Controls.Add(this.button3);
      this.groupBox2.Controls.Add(this.MeasuredSpectrumLabel);
      this.groupBox2.Controls.Add(this.RefSpectraComboBox);
      this.groupBox2.Controls.Add(this.label6);
      this.groupBox2.Controls.Add(this.label5);
      this.groupBox2.Controls.Add(this.label2);
      this.groupBox2.Controls.Add(this.label1);
      this.groupBox2.Location = new System.Drawing.Point(12, 92);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(246, 191);
      this.groupBox2.TabIndex = 14;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Calibrate with calibration light source";
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(217, 73);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(21, 13);
      this.label8.TabIndex = 21;
      this.label8.Text = "nm";
      // 
      // MaxWavelengthFloatTextBox
      // 
      this.MaxWavelengthFloatTextBox.Increment = 0F;
      this.MaxWavelengthFloatTextBox.Location = new System.Drawing.Point(172, 70);
      this.MaxWavelengthFloatTextBox.Maximum = 20000F;
      this.MaxWavelengthFloatTextBox.Minimum = 20F;
      this.MaxWavelengthFloatTextBox.Name = "MaxWavelengthFloatTextBox";
      this.MaxWavelengthFloatTextBox.Size = new System.Drawing.Size(42, 20);
      this.MaxWavelengthFloatTextBox.TabIndex = 20;
      this.MaxWavelengthFloatTextBox.Text = "10000";
      this.MaxWavelengthFloatTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.MaxWavelengthFloatTextBox.Value = 10000F;
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(154, 73);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(16, 13);
      this.label7.TabIndex = 19;
      this.label7.Text = "to";
      // 
      // MinWavelengthFloatTextBox
      // 
      this.MinWavelengthFloatTextBox.Increment = 0F;
      this.MinWavelengthFloatTextBox.Location = new System.Drawing.Point(108, 70);
      this.MinWavelengthFloatTextBox.Maximum = 20000F;
      this.MinWavelengthFloatTextBox.Minimum = 20F;
      this.MinWavelengthFloatTextBox.Name = "MinWavelengthFloatTextBox";
      this.MinWavelengthFloatTextBox.Size = new System.Drawing.Size(42, 20);
      this.MinWavelengthFloatTextBox.TabIndex = 18;
      this.MinWavelengthFloatTextBox.Text = "300";
      this.MinWavelengthFloatTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.MinWavelengthFloatTextBox.Value = 300F;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(7, 73);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(101, 13);
      this.label4.TabIndex = 17;
      this.label4.Text = "Consider range from";
      // 
      // AbsThresholdNumericUpDown
      // 
      this.AbsThresholdNumericUpDown.Location = new System.Drawing.Point(193, 164);
      this.AbsThresholdNumericUpDown.Name = "AbsThresholdNumericUpDown";
      this.AbsThresholdNumericUpDown.Size = new System.Drawing.Size(43, 20);
      this.AbsThresholdNumericUpDown.TabIndex = 16;
      this.AbsThresholdNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.AbsThresholdNumericUpDown.Visible = false;
      this.AbsThresholdNumericUpDown.ValueChanged += new System.EventHandler(this.AbsThresholdNumericUpDown_ValueChanged);
      // 
      // AbsThresholdLabel
      // 
      this.AbsThresholdLabel.Location = new System.Drawing.Point(113, 166);
      this.AbsThresholdLabel.Name = "AbsThresholdLabel";
      this.AbsThresholdLabel.Size = new System.Drawing.Size(124, 18);
      this.AbsThresholdLabel.TabIndex = 15;
      this.AbsThresholdLabel.Text = "Peak threshold:";
      this.AbsThresholdLabel.Visible = false;
      // 
      // button6
      // 
      this.button6.Location = new System.Drawing.Point(85, 102);
      this.button6.Name = "button6";
      this.button6.Size = new System.Drawing.Size(72, 23);
      this.button6.TabIndex = 11;
      this.button6.Text = "Stop";
      this.button6.UseVisualStyleBackColor = true;
      this.button6.Click += new System.EventHandler(this.StopButton_Click);
      // 
      // button3
      // 
      this.button3.Location = new System.Drawing.Point(7, 102);
      this.button3.Name = "button3";
      this.button3.Size = new System.Drawing.Size(72, 23);
      this.button3.TabIndex = 8;
      this.button3.Text = "Start fit";
      this.button3.UseVisualStyleBackColor = true;
      this.button3.Click += new System.EventHandler(this.button3_Click);
      // 
      // MeasuredSpectrumLabel
      // 
      this.MeasuredSpectrumLabel.AutoSize = true;
      this.MeasuredSpectrumLabel.Location = new System.Drawing.Point(108, 21);
      this.MeasuredSpectrumLabel.Name = "MeasuredSpectrumLabel";
      this.MeasuredSpectrumLabel.Size = new System.Drawing.Size(35, 13);
      this.MeasuredSpectrumLabel.TabIndex = 3;
      this.MeasuredSpectrumLabel.Text = "label7";
      // 
      // RefSpectraComboBox
      // 
      this.RefSpectraComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.RefSpectraComboBox.FormattingEnabled = true;
      this.RefSpectraComboBox.Location = new System.Drawing.Point(108, 43);
      this.RefSpectraComboBox.Name = "RefSpectraComboBox";
      this.RefSpectraComboBox.Size = new System.Drawing.Size(115, 21);
      this.RefSpectraComboBox.TabIndex = 2;
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(7, 46);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(68, 13);
      this.label6.TabIndex = 1;
      this.label6.Text = "Light source:";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(7, 21);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(103, 13);
      this.label5.TabIndex = 0;
      this.label5.Text = "Measured spectrum:";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(6, 150);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(39, 13);
      this.label2.TabIndex = 2;
      this.label2.Text = "Label2";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(6, 133);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(39, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Label1";
      // 
      // button5
      // 
      this.button5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.button5.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.button5.Location = new System.Drawing.Point(94, 466);
      this.button5.Name = "button5";
      this.button5.Size = new System.Drawing.Size(75, 23);
      this.button5.TabIndex = 13;
      this.button5.Text = "Cancel";
      this.button5.UseVisualStyleBackColor = true;
      // 
      // button4
      // 
      this.button4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.button4.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.button4.Enabled = false;
      this.button4.Location = new System.Drawing.Point(13, 466);
      this.button4.Name = "button4";
      this.button4.Size = new System.Drawing.Size(75, 23);
      this.button4.TabIndex = 12;
      this.button4.Text = "OK";
      this.button4.UseVisualStyleBackColor = true;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.WavelengthRangeLabel);
      this.groupBox1.Controls.Add(this.Calibr3TextBox);
      this.groupBox1.Controls.Add(this.label20);
      this.groupBox1.Controls.Add(this.label21);
      this.groupBox1.Controls.Add(this.Calibr0TextBox);
      this.groupBox1.Controls.Add(this.Calibr1TextBox);
      this.groupBox1.Controls.Add(this.Calibr2TextBox);
      this.groupBox1.Controls.Add(this.label14);
      this.groupBox1.Controls.Add(this.label13);
      this.groupBox1.Controls.Add(this.label10);
      this.groupBox1.Controls.Add(this.label11);
      this.groupBox1.Controls.Add(this.label12);
      this.groupBox1.Location = new System.Drawing.Point(12, 291);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(246, 139);
      this.groupBox1.TabIndex = 11;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Wavelength calibration coefficients";
      // 
      // WavelengthRangeLabel
      // 
      this.WavelengthRangeLabel.AutoSize = true;
      this.WavelengthRangeLabel.Location = new System.Drawing.Point(6, 119);
      this.WavelengthRangeLabel.Name = "WavelengthRangeLabel";
      this.WavelengthRangeLabel.Size = new System.Drawing.Size(16, 13);
      this.WavelengthRangeLabel.TabIndex = 20;
      this.WavelengthRangeLabel.Text = "...";
      // 
      // Calibr3TextBox
      // 
      this.Calibr3TextBox.Chars = 100;
      this.Calibr3TextBox.CheckMinMax = false;
      this.Calibr3TextBox.Increment = 0F;
      this.Calibr3TextBox.Location = new System.Drawing.Point(85, 20);
      this.Calibr3TextBox.Maximum = 100F;
      this.Calibr3TextBox.Minimum = 0F;
      this.Calibr3TextBox.Name = "Calibr3TextBox";
      this.Calibr3TextBox.Size = new System.Drawing.Size(91, 20);
      this.Calibr3TextBox.TabIndex = 19;
      this.Calibr3TextBox.Text = "0";
      this.Calibr3TextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.Calibr3TextBox.Value = 0F;
      this.Calibr3TextBox.TextChanged += new System.EventHandler(this.CalibrTextBox_TextChanged);
      // 
      // label20
      // 
      this.label20.AutoSize = true;
      this.label20.Location = new System.Drawing.Point(182, 23);
      this.label20.Name = "label20";
      this.label20.Size = new System.Drawing.Size(47, 13);
      this.label20.TabIndex = 18;
      this.label20.Text = "* pixel^3";
      // 
      // label21
      // 
      this.label21.AutoSize = true;
      this.label21.Location = new System.Drawing.Point(66, 46);
      this.label21.Name = "label21";
      this.label21.Size = new System.Drawing.Size(13, 13);
      this.label21.TabIndex = 17;
      this.label21.Text = "+";
      // 
      // Calibr0TextBox
      // 
      this.Calibr0TextBox.Chars = 100;
      this.Calibr0TextBox.Increment = 0F;
      this.Calibr0TextBox.Location = new System.Drawing.Point(85, 89);
      this.Calibr0TextBox.Maximum = 3000F;
      this.Calibr0TextBox.Minimum = 1F;
      this.Calibr0TextBox.Name = "Calibr0TextBox";
      this.Calibr0TextBox.Size = new System.Drawing.Size(91, 20);
      this.Calibr0TextBox.TabIndex = 16;
      this.Calibr0TextBox.Text = "0";
      this.Calibr0TextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.Calibr0TextBox.Value = 0F;
      this.Calibr0TextBox.TextChanged += new System.EventHandler(this.CalibrTextBox_TextChanged);
      // 
      // Calibr1TextBox
      // 
      this.Calibr1TextBox.Chars = 100;
      this.Calibr1TextBox.CheckMinMax = false;
      this.Calibr1TextBox.Increment = 0F;
      this.Calibr1TextBox.Location = new System.Drawing.Point(85, 66);
      this.Calibr1TextBox.Maximum = 100F;
      this.Calibr1TextBox.Minimum = 0F;
      this.Calibr1TextBox.Name = "Calibr1TextBox";
      this.Calibr1TextBox.Size = new System.Drawing.Size(91, 20);
      this.Calibr1TextBox.TabIndex = 15;
      this.Calibr1TextBox.Text = "0";
      this.Calibr1TextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.Calibr1TextBox.Value = 0F;
      this.Calibr1TextBox.TextChanged += new System.EventHandler(this.CalibrTextBox_TextChanged);
      // 
      // Calibr2TextBox
      // 
      this.Calibr2TextBox.Chars = 100;
      this.Calibr2TextBox.CheckMinMax = false;
      this.Calibr2TextBox.Increment = 0F;
      this.Calibr2TextBox.Location = new System.Drawing.Point(85, 43);
      this.Calibr2TextBox.Maximum = 100F;
      this.Calibr2TextBox.Minimum = 0F;
      this.Calibr2TextBox.Name = "Calibr2TextBox";
      this.Calibr2TextBox.Size = new System.Drawing.Size(91, 20);
      this.Calibr2TextBox.TabIndex = 14;
      this.Calibr2TextBox.Text = "0";
      this.Calibr2TextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.Calibr2TextBox.Value = 0F;
      this.Calibr2TextBox.TextChanged += new System.EventHandler(this.CalibrTextBox_TextChanged);
      // 
      // label14
      // 
      this.label14.AutoSize = true;
      this.label14.Location = new System.Drawing.Point(182, 69);
      this.label14.Name = "label14";
      this.label14.Size = new System.Drawing.Size(35, 13);
      this.label14.TabIndex = 13;
      this.label14.Text = "* pixel";
      // 
      // label13
      // 
      this.label13.AutoSize = true;
      this.label13.Location = new System.Drawing.Point(182, 46);
      this.label13.Name = "label13";
      this.label13.Size = new System.Drawing.Size(47, 13);
      this.label13.TabIndex = 12;
      this.label13.Text = "* pixel^2";
      // 
      // label10
      // 
      this.label10.AutoSize = true;
      this.label10.Location = new System.Drawing.Point(66, 92);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(13, 13);
      this.label10.TabIndex = 10;
      this.label10.Text = "+";
      // 
      // label11
      // 
      this.label11.AutoSize = true;
      this.label11.Location = new System.Drawing.Point(66, 69);
      this.label11.Name = "label11";
      this.label11.Size = new System.Drawing.Size(13, 13);
      this.label11.TabIndex = 8;
      this.label11.Text = "+";
      // 
      // label12
      // 
      this.label12.AutoSize = true;
      this.label12.Location = new System.Drawing.Point(6, 23);
      this.label12.Name = "label12";
      this.label12.Size = new System.Drawing.Size(73, 13);
      this.label12.TabIndex = 6;
      this.label12.Text = "lambda [nm] =";
      // 
      // pictureBox1
      // 
      this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pictureBox1.Location = new System.Drawing.Point(0, 0);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(622, 325);
      this.pictureBox1.TabIndex = 2;
      this.pictureBox1.TabStop = false;
      this.pictureBox1.SizeChanged += new System.EventHandler(this.pictureBox1_SizeChanged);
      this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(264, 0);
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.pictureBox1);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.deviationsDiagram);
      this.splitContainer1.Size = new System.Drawing.Size(622, 501);
      this.splitContainer1.SplitterDistance = 325;
      this.splitContainer1.TabIndex = 3;
      // 
      // deviationsDiagram
      // 
      this.deviationsDiagram.AxisColor = System.Drawing.Color.Black;
      this.deviationsDiagram.AxisLabelX = "Wavelength [nm]";
      this.deviationsDiagram.AxisLabelY = "Deviation [nm]";
      this.deviationsDiagram.BorderBottom = 40;
      this.deviationsDiagram.BorderLeft = 48;
      this.deviationsDiagram.BorderRight = 10;
      this.deviationsDiagram.BorderTop = 6;
      this.deviationsDiagram.DiagramColor = System.Drawing.Color.White;
      this.deviationsDiagram.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.deviationsDiagram.Dock = System.Windows.Forms.DockStyle.Fill;
      this.deviationsDiagram.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
      this.deviationsDiagram.Location = new System.Drawing.Point(0, 0);
      this.deviationsDiagram.LogX = false;
      this.deviationsDiagram.LogY = false;
      this.deviationsDiagram.MaxX = 1F;
      this.deviationsDiagram.MaxY = 1F;
      this.deviationsDiagram.MinX = -1F;
      this.deviationsDiagram.MinY = -1F;
      this.deviationsDiagram.Name = "deviationsDiagram";
      this.deviationsDiagram.Size = new System.Drawing.Size(622, 172);
      this.deviationsDiagram.TabIndex = 0;
      this.deviationsDiagram.TabStop = false;
      this.deviationsDiagram.SizeChanged += new System.EventHandler(this.deviationsDiagram_SizeChanged);
      this.deviationsDiagram.MouseClick += new System.Windows.Forms.MouseEventHandler(this.deviationsDiagram_MouseClick);
      // 
      // savePointsButton
      // 
      this.savePointsButton.Location = new System.Drawing.Point(163, 102);
      this.savePointsButton.Name = "savePointsButton";
      this.savePointsButton.Size = new System.Drawing.Size(75, 23);
      this.savePointsButton.TabIndex = 22;
      this.savePointsButton.Text = "Save Points";
      this.savePointsButton.UseVisualStyleBackColor = true;
      this.savePointsButton.Visible = false;
      this.savePointsButton.Click += new System.EventHandler(this.savePointsButton_Click);
      // 
      // CalibrateWavelengthForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(886, 501);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.panel1);
      this.Name = "CalibrateWavelengthForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Calibrate Wavelengths";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CalibrateWavelengthForm_FormClosing);
      this.Shown += new System.EventHandler(this.CalibrateWavelengthForm_Shown);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.AbsThresholdNumericUpDown)).EndInit();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.deviationsDiagram)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button button3;
    private System.Windows.Forms.GroupBox groupBox1;
    private ScienceKit.FloatTextBox Calibr3TextBox;
    private System.Windows.Forms.Label label20;
    private System.Windows.Forms.Label label21;
    private ScienceKit.FloatTextBox Calibr0TextBox;
    private ScienceKit.FloatTextBox Calibr1TextBox;
    private ScienceKit.FloatTextBox Calibr2TextBox;
    private System.Windows.Forms.Label label14;
    private System.Windows.Forms.Label label13;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Label label12;
    private System.Windows.Forms.Button button5;
    private System.Windows.Forms.Button button4;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.Label MeasuredSpectrumLabel;
    private System.Windows.Forms.ComboBox RefSpectraComboBox;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label ExitStatusLabel;
    private System.Windows.Forms.Button button6;
    private System.Windows.Forms.NumericUpDown AbsThresholdNumericUpDown;
    private System.Windows.Forms.Label AbsThresholdLabel;
    private System.Windows.Forms.Label label8;
    private ScienceKit.FloatTextBox MaxWavelengthFloatTextBox;
    private System.Windows.Forms.Label label7;
    private ScienceKit.FloatTextBox MinWavelengthFloatTextBox;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label WavelengthRangeLabel;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private ScienceKit.DiagramControl deviationsDiagram;
    private System.Windows.Forms.Button savePointsButton;
  }
}
