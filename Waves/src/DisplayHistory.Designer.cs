namespace Waves
{
	partial class DisplayHistory
	{
		private System.ComponentModel.IContainer components = null;

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.PointerYLabel = new System.Windows.Forms.Label();
			this.PointerXLabel = new System.Windows.Forms.Label();
			this.snapDataCheckBox = new System.Windows.Forms.CheckBox();
			this.ExportDataButton = new System.Windows.Forms.Button();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.fitCheckedOnlyCheckBox = new System.Windows.Forms.CheckBox();
			this.fitEquationLabel = new System.Windows.Forms.Label();
			this.saveFitParamsButton = new System.Windows.Forms.Button();
			this.fitParametersLabel = new System.Windows.Forms.Label();
			this.fitFunctionComboBox = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.BothRadioButton = new System.Windows.Forms.RadioButton();
			this.LinesRadioButton = new System.Windows.Forms.RadioButton();
			this.PointsRadioButton = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.yAutoCheckBox = new System.Windows.Forms.CheckBox();
			this.yMinEdit = new ScienceKit.FloatTextBox();
			this.yMaxEdit = new ScienceKit.FloatTextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.yLogCheckBox = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.xAutoCheckBox = new System.Windows.Forms.CheckBox();
			this.xMinEdit = new ScienceKit.FloatTextBox();
			this.xMaxEdit = new ScienceKit.FloatTextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.xLogCheckBox = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.DerivativeCheckBox = new System.Windows.Forms.CheckBox();
			this.yData2ComboBox = new System.Windows.Forms.ComboBox();
			this.yDataComboBox = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.xData2ComboBox = new System.Windows.Forms.ComboBox();
			this.xDataComboBox = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.diagram = new ScienceKit.DiagramControl();
			this.panel1.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.diagram)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.groupBox6);
			this.panel1.Controls.Add(this.ExportDataButton);
			this.panel1.Controls.Add(this.groupBox5);
			this.panel1.Controls.Add(this.groupBox4);
			this.panel1.Controls.Add(this.groupBox3);
			this.panel1.Controls.Add(this.groupBox2);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 449);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(979, 106);
			this.panel1.TabIndex = 0;
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.PointerYLabel);
			this.groupBox6.Controls.Add(this.PointerXLabel);
			this.groupBox6.Controls.Add(this.snapDataCheckBox);
			this.groupBox6.Location = new System.Drawing.Point(504, 6);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(90, 92);
			this.groupBox6.TabIndex = 25;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Mouse Pointer";
			// 
			// PointerYLabel
			// 
			this.PointerYLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.PointerYLabel.Location = new System.Drawing.Point(6, 42);
			this.PointerYLabel.Name = "PointerYLabel";
			this.PointerYLabel.Size = new System.Drawing.Size(82, 13);
			this.PointerYLabel.TabIndex = 2;
			this.PointerYLabel.Text = "y:";
			// 
			// PointerXLabel
			// 
			this.PointerXLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.PointerXLabel.Location = new System.Drawing.Point(6, 22);
			this.PointerXLabel.Name = "PointerXLabel";
			this.PointerXLabel.Size = new System.Drawing.Size(82, 13);
			this.PointerXLabel.TabIndex = 1;
			this.PointerXLabel.Text = "x:";
			// 
			// snapDataCheckBox
			// 
			this.snapDataCheckBox.AutoSize = true;
			this.snapDataCheckBox.BackColor = System.Drawing.Color.Transparent;
			this.snapDataCheckBox.Location = new System.Drawing.Point(6, 61);
			this.snapDataCheckBox.Name = "snapDataCheckBox";
			this.snapDataCheckBox.Size = new System.Drawing.Size(87, 17);
			this.snapDataCheckBox.TabIndex = 16;
			this.snapDataCheckBox.Text = "Snap to data";
			this.snapDataCheckBox.UseVisualStyleBackColor = false;
			// 
			// ExportDataButton
			// 
			this.ExportDataButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ExportDataButton.Location = new System.Drawing.Point(882, 11);
			this.ExportDataButton.Name = "ExportDataButton";
			this.ExportDataButton.Size = new System.Drawing.Size(86, 21);
			this.ExportDataButton.TabIndex = 20;
			this.ExportDataButton.Text = "Export data";
			this.ExportDataButton.UseVisualStyleBackColor = true;
			this.ExportDataButton.Click += new System.EventHandler(this.ExportDataButton_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox5.Controls.Add(this.fitCheckedOnlyCheckBox);
			this.groupBox5.Controls.Add(this.fitEquationLabel);
			this.groupBox5.Controls.Add(this.saveFitParamsButton);
			this.groupBox5.Controls.Add(this.fitParametersLabel);
			this.groupBox5.Controls.Add(this.fitFunctionComboBox);
			this.groupBox5.Controls.Add(this.label6);
			this.groupBox5.Location = new System.Drawing.Point(598, 6);
			this.groupBox5.MinimumSize = new System.Drawing.Size(150, 92);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(278, 92);
			this.groupBox5.TabIndex = 21;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Fit";
			// 
			// fitCheckedOnlyCheckBox
			// 
			this.fitCheckedOnlyCheckBox.AutoSize = true;
			this.fitCheckedOnlyCheckBox.Location = new System.Drawing.Point(9, 69);
			this.fitCheckedOnlyCheckBox.Name = "fitCheckedOnlyCheckBox";
			this.fitCheckedOnlyCheckBox.Size = new System.Drawing.Size(137, 17);
			this.fitCheckedOnlyCheckBox.TabIndex = 18;
			this.fitCheckedOnlyCheckBox.Text = "Use only visible spectra";
			this.fitCheckedOnlyCheckBox.UseVisualStyleBackColor = true;
			this.fitCheckedOnlyCheckBox.Click += new System.EventHandler(this.SomethingChanged);
			// 
			// fitEquationLabel
			// 
			this.fitEquationLabel.AutoSize = true;
			this.fitEquationLabel.Location = new System.Drawing.Point(150, 22);
			this.fitEquationLabel.Name = "fitEquationLabel";
			this.fitEquationLabel.Size = new System.Drawing.Size(49, 13);
			this.fitEquationLabel.TabIndex = 10;
			this.fitEquationLabel.Text = "Equation";
			// 
			// saveFitParamsButton
			// 
			this.saveFitParamsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.saveFitParamsButton.Location = new System.Drawing.Point(176, 66);
			this.saveFitParamsButton.Name = "saveFitParamsButton";
			this.saveFitParamsButton.Size = new System.Drawing.Size(96, 21);
			this.saveFitParamsButton.TabIndex = 19;
			this.saveFitParamsButton.Text = "Save results";
			this.saveFitParamsButton.UseVisualStyleBackColor = true;
			this.saveFitParamsButton.Click += new System.EventHandler(this.saveFitParamsButton_Click);
			// 
			// fitParametersLabel
			// 
			this.fitParametersLabel.AutoSize = true;
			this.fitParametersLabel.Location = new System.Drawing.Point(6, 46);
			this.fitParametersLabel.Name = "fitParametersLabel";
			this.fitParametersLabel.Size = new System.Drawing.Size(75, 13);
			this.fitParametersLabel.TabIndex = 2;
			this.fitParametersLabel.Text = "Parameters: ...";
			// 
			// fitFunctionComboBox
			// 
			this.fitFunctionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fitFunctionComboBox.FormattingEnabled = true;
			this.fitFunctionComboBox.Items.AddRange(new object[] {
			"None",
			"Proportional",
			"Linear",
			"Quadratic",
			"Cubic",
			"Exp. decay",
			"Gaussian"});
			this.fitFunctionComboBox.Location = new System.Drawing.Point(57, 19);
			this.fitFunctionComboBox.Name = "fitFunctionComboBox";
			this.fitFunctionComboBox.Size = new System.Drawing.Size(87, 21);
			this.fitFunctionComboBox.TabIndex = 17;
			this.fitFunctionComboBox.SelectedIndexChanged += new System.EventHandler(this.fitFunctionComboBox_SelectedIndexChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(6, 22);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(51, 13);
			this.label6.TabIndex = 0;
			this.label6.Text = "Function:";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.BothRadioButton);
			this.groupBox4.Controls.Add(this.LinesRadioButton);
			this.groupBox4.Controls.Add(this.PointsRadioButton);
			this.groupBox4.Location = new System.Drawing.Point(437, 6);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(63, 92);
			this.groupBox4.TabIndex = 20;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Display";
			// 
			// BothRadioButton
			// 
			this.BothRadioButton.AutoSize = true;
			this.BothRadioButton.Checked = true;
			this.BothRadioButton.Location = new System.Drawing.Point(6, 60);
			this.BothRadioButton.Name = "BothRadioButton";
			this.BothRadioButton.Size = new System.Drawing.Size(47, 17);
			this.BothRadioButton.TabIndex = 15;
			this.BothRadioButton.TabStop = true;
			this.BothRadioButton.Text = "Both";
			this.BothRadioButton.UseVisualStyleBackColor = true;
			this.BothRadioButton.Click += new System.EventHandler(this.SomethingChanged);
			// 
			// LinesRadioButton
			// 
			this.LinesRadioButton.AutoSize = true;
			this.LinesRadioButton.Location = new System.Drawing.Point(6, 40);
			this.LinesRadioButton.Name = "LinesRadioButton";
			this.LinesRadioButton.Size = new System.Drawing.Size(50, 17);
			this.LinesRadioButton.TabIndex = 14;
			this.LinesRadioButton.Text = "Lines";
			this.LinesRadioButton.UseVisualStyleBackColor = true;
			this.LinesRadioButton.Click += new System.EventHandler(this.SomethingChanged);
			// 
			// PointsRadioButton
			// 
			this.PointsRadioButton.AutoSize = true;
			this.PointsRadioButton.Location = new System.Drawing.Point(6, 20);
			this.PointsRadioButton.Name = "PointsRadioButton";
			this.PointsRadioButton.Size = new System.Drawing.Size(54, 17);
			this.PointsRadioButton.TabIndex = 13;
			this.PointsRadioButton.Text = "Points";
			this.PointsRadioButton.UseVisualStyleBackColor = true;
			this.PointsRadioButton.Click += new System.EventHandler(this.SomethingChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.yAutoCheckBox);
			this.groupBox3.Controls.Add(this.yMinEdit);
			this.groupBox3.Controls.Add(this.yMaxEdit);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.yLogCheckBox);
			this.groupBox3.Location = new System.Drawing.Point(331, 6);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(102, 92);
			this.groupBox3.TabIndex = 19;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "y Axis Scale";
			// 
			// yAutoCheckBox
			// 
			this.yAutoCheckBox.AutoSize = true;
			this.yAutoCheckBox.Checked = true;
			this.yAutoCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.yAutoCheckBox.Location = new System.Drawing.Point(7, 69);
			this.yAutoCheckBox.Name = "yAutoCheckBox";
			this.yAutoCheckBox.Size = new System.Drawing.Size(48, 17);
			this.yAutoCheckBox.TabIndex = 11;
			this.yAutoCheckBox.Text = "Auto";
			this.yAutoCheckBox.UseVisualStyleBackColor = true;
			this.yAutoCheckBox.Click += new System.EventHandler(this.SomethingChanged);
			// 
			// yMinEdit
			// 
			this.yMinEdit.Chars = 5;
			this.yMinEdit.CheckMinMax = false;
			this.yMinEdit.Increment = 0F;
			this.yMinEdit.Location = new System.Drawing.Point(36, 19);
			this.yMinEdit.Maximum = 100F;
			this.yMinEdit.Minimum = 0F;
			this.yMinEdit.Name = "yMinEdit";
			this.yMinEdit.Size = new System.Drawing.Size(56, 20);
			this.yMinEdit.TabIndex = 9;
			this.yMinEdit.Text = "0";
			this.yMinEdit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.yMinEdit.Value = 0F;
			this.yMinEdit.ValueChangedByUser += new System.EventHandler(this.SomethingChanged);
			// 
			// yMaxEdit
			// 
			this.yMaxEdit.Chars = 5;
			this.yMaxEdit.CheckMinMax = false;
			this.yMaxEdit.Increment = 0F;
			this.yMaxEdit.Location = new System.Drawing.Point(36, 43);
			this.yMaxEdit.Maximum = 100F;
			this.yMaxEdit.Minimum = 0F;
			this.yMaxEdit.Name = "yMaxEdit";
			this.yMaxEdit.Size = new System.Drawing.Size(56, 20);
			this.yMaxEdit.TabIndex = 10;
			this.yMaxEdit.Text = "0";
			this.yMaxEdit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.yMaxEdit.Value = 0F;
			this.yMaxEdit.ValueChangedByUser += new System.EventHandler(this.SomethingChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(5, 22);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(27, 13);
			this.label2.TabIndex = 15;
			this.label2.Text = "Min:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(5, 46);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(30, 13);
			this.label3.TabIndex = 13;
			this.label3.Text = "Max:";
			// 
			// yLogCheckBox
			// 
			this.yLogCheckBox.AutoSize = true;
			this.yLogCheckBox.Location = new System.Drawing.Point(55, 69);
			this.yLogCheckBox.Name = "yLogCheckBox";
			this.yLogCheckBox.Size = new System.Drawing.Size(44, 17);
			this.yLogCheckBox.TabIndex = 12;
			this.yLogCheckBox.Text = "Log";
			this.yLogCheckBox.UseVisualStyleBackColor = true;
			this.yLogCheckBox.Click += new System.EventHandler(this.SomethingChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.xAutoCheckBox);
			this.groupBox2.Controls.Add(this.xMinEdit);
			this.groupBox2.Controls.Add(this.xMaxEdit);
			this.groupBox2.Controls.Add(this.label9);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.xLogCheckBox);
			this.groupBox2.Location = new System.Drawing.Point(224, 6);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(102, 92);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "x Axis Scale";
			// 
			// xAutoCheckBox
			// 
			this.xAutoCheckBox.AutoSize = true;
			this.xAutoCheckBox.Checked = true;
			this.xAutoCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.xAutoCheckBox.Location = new System.Drawing.Point(7, 69);
			this.xAutoCheckBox.Name = "xAutoCheckBox";
			this.xAutoCheckBox.Size = new System.Drawing.Size(48, 17);
			this.xAutoCheckBox.TabIndex = 7;
			this.xAutoCheckBox.Text = "Auto";
			this.xAutoCheckBox.UseVisualStyleBackColor = true;
			this.xAutoCheckBox.Click += new System.EventHandler(this.SomethingChanged);
			// 
			// xMinEdit
			// 
			this.xMinEdit.Chars = 5;
			this.xMinEdit.CheckMinMax = false;
			this.xMinEdit.Increment = 0F;
			this.xMinEdit.Location = new System.Drawing.Point(37, 19);
			this.xMinEdit.Maximum = 100F;
			this.xMinEdit.Minimum = 0F;
			this.xMinEdit.Name = "xMinEdit";
			this.xMinEdit.Size = new System.Drawing.Size(56, 20);
			this.xMinEdit.TabIndex = 5;
			this.xMinEdit.Text = "0";
			this.xMinEdit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.xMinEdit.Value = 0F;
			this.xMinEdit.ValueChangedByUser += new System.EventHandler(this.SomethingChanged);
			// 
			// xMaxEdit
			// 
			this.xMaxEdit.Chars = 5;
			this.xMaxEdit.CheckMinMax = false;
			this.xMaxEdit.Increment = 0F;
			this.xMaxEdit.Location = new System.Drawing.Point(37, 43);
			this.xMaxEdit.Maximum = 100F;
			this.xMaxEdit.Minimum = 0F;
			this.xMaxEdit.Name = "xMaxEdit";
			this.xMaxEdit.Size = new System.Drawing.Size(56, 20);
			this.xMaxEdit.TabIndex = 6;
			this.xMaxEdit.Text = "0";
			this.xMaxEdit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.xMaxEdit.Value = 0F;
			this.xMaxEdit.ValueChangedByUser += new System.EventHandler(this.SomethingChanged);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(5, 22);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(27, 13);
			this.label9.TabIndex = 15;
			this.label9.Text = "Min:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 46);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(30, 13);
			this.label1.TabIndex = 13;
			this.label1.Text = "Max:";
			// 
			// xLogCheckBox
			// 
			this.xLogCheckBox.AutoSize = true;
			this.xLogCheckBox.Location = new System.Drawing.Point(55, 69);
			this.xLogCheckBox.Name = "xLogCheckBox";
			this.xLogCheckBox.Size = new System.Drawing.Size(44, 17);
			this.xLogCheckBox.TabIndex = 8;
			this.xLogCheckBox.Text = "Log";
			this.xLogCheckBox.UseVisualStyleBackColor = true;
			this.xLogCheckBox.Click += new System.EventHandler(this.SomethingChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.DerivativeCheckBox);
			this.groupBox1.Controls.Add(this.yData2ComboBox);
			this.groupBox1.Controls.Add(this.yDataComboBox);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.xData2ComboBox);
			this.groupBox1.Controls.Add(this.xDataComboBox);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Location = new System.Drawing.Point(6, 6);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(214, 92);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Data";
			// 
			// DerivativeCheckBox
			// 
			this.DerivativeCheckBox.AutoSize = true;
			this.DerivativeCheckBox.Location = new System.Drawing.Point(19, 69);
			this.DerivativeCheckBox.Name = "DerivativeCheckBox";
			this.DerivativeCheckBox.Size = new System.Drawing.Size(132, 17);
			this.DerivativeCheckBox.TabIndex = 5;
			this.DerivativeCheckBox.Text = "Show derivative dy/dx";
			this.DerivativeCheckBox.UseVisualStyleBackColor = true;
			this.DerivativeCheckBox.Click += new System.EventHandler(this.SomethingChanged);
			// 
			// yData2ComboBox
			// 
			this.yData2ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.yData2ComboBox.FormattingEnabled = true;
			this.yData2ComboBox.Location = new System.Drawing.Point(131, 43);
			this.yData2ComboBox.Name = "yData2ComboBox";
			this.yData2ComboBox.Size = new System.Drawing.Size(76, 21);
			this.yData2ComboBox.TabIndex = 4;
			this.yData2ComboBox.DropDown += new System.EventHandler(this.yData2ComboBox_DropDown);
			this.yData2ComboBox.SelectedIndexChanged += new System.EventHandler(this.SomethingChanged);
			// 
			// yDataComboBox
			// 
			this.yDataComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.yDataComboBox.FormattingEnabled = true;
			this.yDataComboBox.Location = new System.Drawing.Point(19, 43);
			this.yDataComboBox.Name = "yDataComboBox";
			this.yDataComboBox.Size = new System.Drawing.Size(108, 21);
			this.yDataComboBox.TabIndex = 3;
			this.yDataComboBox.SelectedIndexChanged += new System.EventHandler(this.DataComboBox_SelectedIndexChanged);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(4, 46);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(15, 13);
			this.label5.TabIndex = 3;
			this.label5.Text = "y:";
			// 
			// xData2ComboBox
			// 
			this.xData2ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.xData2ComboBox.FormattingEnabled = true;
			this.xData2ComboBox.Location = new System.Drawing.Point(131, 19);
			this.xData2ComboBox.Name = "xData2ComboBox";
			this.xData2ComboBox.Size = new System.Drawing.Size(76, 21);
			this.xData2ComboBox.TabIndex = 2;
			this.xData2ComboBox.DropDown += new System.EventHandler(this.xData2ComboBox_DropDown);
			this.xData2ComboBox.SelectedIndexChanged += new System.EventHandler(this.SomethingChanged);
			// 
			// xDataComboBox
			// 
			this.xDataComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.xDataComboBox.FormattingEnabled = true;
			this.xDataComboBox.Location = new System.Drawing.Point(19, 19);
			this.xDataComboBox.Name = "xDataComboBox";
			this.xDataComboBox.Size = new System.Drawing.Size(108, 21);
			this.xDataComboBox.TabIndex = 1;
			this.xDataComboBox.SelectedIndexChanged += new System.EventHandler(this.DataComboBox_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(4, 22);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(15, 13);
			this.label4.TabIndex = 0;
			this.label4.Text = "x:";
			// 
			// diagram
			// 
			this.diagram.AxisColor = System.Drawing.Color.Black;
			this.diagram.AxisLabelX = "";
			this.diagram.AxisLabelY = "";
			this.diagram.BorderBottom = 40;
			this.diagram.BorderLeft = 55;
			this.diagram.BorderRight = 10;
			this.diagram.BorderTop = 10;
			this.diagram.DiagramColor = System.Drawing.Color.White;
			this.diagram.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.diagram.Dock = System.Windows.Forms.DockStyle.Fill;
			this.diagram.DragAxisX = ScienceKit.DiagramControl.DragAxisStyle.ShiftAndScale;
			this.diagram.DragAxisY = ScienceKit.DiagramControl.DragAxisStyle.ShiftAndScale;
			this.diagram.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
			this.diagram.Location = new System.Drawing.Point(0, 0);
			this.diagram.LogX = false;
			this.diagram.LogY = false;
			this.diagram.MaxX = 1F;
			this.diagram.MaxY = 1F;
			this.diagram.MinX = -1F;
			this.diagram.MinY = -1F;
			this.diagram.Name = "diagram";
			this.diagram.Size = new System.Drawing.Size(979, 449);
			this.diagram.TabIndex = 1;
			this.diagram.TabStop = false;
			this.diagram.AxisDraggedX += new System.EventHandler(this.diagram_AxisDraggedX);
			this.diagram.AxisDraggedY += new System.EventHandler(this.diagram_AxisDraggedY);
			this.diagram.MouseLeave += new System.EventHandler(this.diagram_MouseLeave);
			this.diagram.MouseMove += new System.Windows.Forms.MouseEventHandler(this.diagram_MouseMove);
			// 
			// DisplayHistory
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(979, 555);
			this.Controls.Add(this.diagram);
			this.Controls.Add(this.panel1);
			this.MinimumSize = new System.Drawing.Size(240, 303);
			this.Name = "DisplayHistory";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Strip Chart";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DisplayHistory_FormClosing);
			this.Shown += new System.EventHandler(this.DisplayHistory_Shown);
			this.SizeChanged += new System.EventHandler(this.SomethingChanged);
			this.VisibleChanged += new System.EventHandler(this.DisplayHistory_VisibleChanged);
			this.panel1.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.diagram)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox1;
		private ScienceKit.DiagramControl diagram;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox yAutoCheckBox;
		private ScienceKit.FloatTextBox yMinEdit;
		private ScienceKit.FloatTextBox yMaxEdit;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox yLogCheckBox;
		private System.Windows.Forms.CheckBox xAutoCheckBox;
		private ScienceKit.FloatTextBox xMinEdit;
		private ScienceKit.FloatTextBox xMaxEdit;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox xLogCheckBox;
		private System.Windows.Forms.ComboBox yData2ComboBox;
		private System.Windows.Forms.ComboBox yDataComboBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox xData2ComboBox;
		private System.Windows.Forms.ComboBox xDataComboBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.ComboBox fitFunctionComboBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.RadioButton BothRadioButton;
		private System.Windows.Forms.RadioButton LinesRadioButton;
		private System.Windows.Forms.RadioButton PointsRadioButton;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.Label PointerYLabel;
		private System.Windows.Forms.Label PointerXLabel;
		private System.Windows.Forms.CheckBox snapDataCheckBox;
		private System.Windows.Forms.Button ExportDataButton;
		private System.Windows.Forms.Button saveFitParamsButton;
		private System.Windows.Forms.Label fitParametersLabel;
		private System.Windows.Forms.Label fitEquationLabel;
		private System.Windows.Forms.CheckBox fitCheckedOnlyCheckBox;
		private System.Windows.Forms.CheckBox DerivativeCheckBox;
	}
}
