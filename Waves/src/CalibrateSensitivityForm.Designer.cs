namespace Waves
{
    partial class CalibrateSensitivityForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuppressNoiseCheckBox1 = new System.Windows.Forms.CheckBox();
            this.LoadRefButton = new System.Windows.Forms.Button();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.diagram = new ScienceKit.DiagramControl();
            this.UseSelectionCheckBox = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.UseAbsValuesRadioButton = new System.Windows.Forms.RadioButton();
            this.KeepAbsCalibrRadioButton = new System.Windows.Forms.RadioButton();
            this.UseSelectedSpectrumButton = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.AutoExpTimeFloatTextBox = new ScienceKit.FloatTextBox();
            this.AutoExpToolBox = new System.Windows.Forms.CheckBox();
            this.StopButton = new System.Windows.Forms.Button();
            this.TakeButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.ExpertCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.diagram)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 223);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(170, 13);
            this.label2.TabIndex = 25;
            this.label2.Text = "No reference spectrum loaded yet.";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 123);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(117, 13);
            this.label1.TabIndex = 24;
            this.label1.Text = "No spectrum taken yet.";
            // 
            // SuppressNoiseCheckBox1
            // 
            this.SuppressNoiseCheckBox1.AutoSize = true;
            this.SuppressNoiseCheckBox1.Location = new System.Drawing.Point(15, 265);
            this.SuppressNoiseCheckBox1.Name = "SuppressNoiseCheckBox1";
            this.SuppressNoiseCheckBox1.Size = new System.Drawing.Size(142, 17);
            this.SuppressNoiseCheckBox1.TabIndex = 23;
            this.SuppressNoiseCheckBox1.Text = "Suppress noise at edges";
            this.SuppressNoiseCheckBox1.UseVisualStyleBackColor = true;
            this.SuppressNoiseCheckBox1.Click += new System.EventHandler(this.SomethingChanged);
            // 
            // LoadRefButton
            // 
            this.LoadRefButton.Location = new System.Drawing.Point(13, 197);
            this.LoadRefButton.Name = "LoadRefButton";
            this.LoadRefButton.Size = new System.Drawing.Size(129, 23);
            this.LoadRefButton.TabIndex = 0;
            this.LoadRefButton.Text = "Load reference data";
            this.LoadRefButton.UseVisualStyleBackColor = true;
            this.LoadRefButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // StatusLabel
            // 
            this.StatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(10, 349);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(16, 13);
            this.StatusLabel.TabIndex = 22;
            this.StatusLabel.Text = "...";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(91, 369);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 19;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(10, 369);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 18;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // diagram
            // 
            this.diagram.AxisColor = System.Drawing.Color.Black;
            this.diagram.AxisLabelX = "Wavelength [nm]";
            this.diagram.AxisLabelY = "Intensity";
            this.diagram.BorderBottom = 40;
            this.diagram.BorderLeft = 50;
            this.diagram.BorderRight = 10;
            this.diagram.BorderTop = 10;
            this.diagram.DiagramColor = System.Drawing.Color.White;
            this.diagram.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.diagram.Dock = System.Windows.Forms.DockStyle.Fill;
            this.diagram.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.diagram.Location = new System.Drawing.Point(252, 0);
            this.diagram.LogX = false;
            this.diagram.LogY = false;
            this.diagram.MaxX = 1F;
            this.diagram.MaxY = 1F;
            this.diagram.MinX = -1F;
            this.diagram.MinY = -1F;
            this.diagram.Name = "diagram";
            this.diagram.Size = new System.Drawing.Size(495, 404);
            this.diagram.TabIndex = 1;
            this.diagram.TabStop = false;
            this.diagram.SizeChanged += new System.EventHandler(this.diagram_SizeChanged);
            // 
            // UseSelectionCheckBox
            // 
            this.UseSelectionCheckBox.AutoSize = true;
            this.UseSelectionCheckBox.Location = new System.Drawing.Point(15, 282);
            this.UseSelectionCheckBox.Name = "UseSelectionCheckBox";
            this.UseSelectionCheckBox.Size = new System.Drawing.Size(218, 17);
            this.UseSelectionCheckBox.TabIndex = 28;
            this.UseSelectionCheckBox.Text = "Update calibration in selected range only";
            this.UseSelectionCheckBox.UseVisualStyleBackColor = true;
            this.UseSelectionCheckBox.Visible = false;
            this.UseSelectionCheckBox.CheckedChanged += new System.EventHandler(this.SomethingChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ExpertCheckBox);
            this.panel1.Controls.Add(this.UseAbsValuesRadioButton);
            this.panel1.Controls.Add(this.KeepAbsCalibrRadioButton);
            this.panel1.Controls.Add(this.UseSelectedSpectrumButton);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.AutoExpTimeFloatTextBox);
            this.panel1.Controls.Add(this.AutoExpToolBox);
            this.panel1.Controls.Add(this.StopButton);
            this.panel1.Controls.Add(this.TakeButton);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.UseSelectionCheckBox);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Controls.Add(this.LoadRefButton);
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.SuppressNoiseCheckBox1);
            this.panel1.Controls.Add(this.StatusLabel);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(252, 404);
            this.panel1.TabIndex = 29;
            // 
            // UseAbsValuesRadioButton
            // 
            this.UseAbsValuesRadioButton.AutoSize = true;
            this.UseAbsValuesRadioButton.Location = new System.Drawing.Point(15, 324);
            this.UseAbsValuesRadioButton.Name = "UseAbsValuesRadioButton";
            this.UseAbsValuesRadioButton.Size = new System.Drawing.Size(216, 17);
            this.UseAbsValuesRadioButton.TabIndex = 38;
            this.UseAbsValuesRadioButton.Text = "Use absolute values from reference data";
            this.UseAbsValuesRadioButton.UseVisualStyleBackColor = true;
            this.UseAbsValuesRadioButton.Visible = false;
            // 
            // KeepAbsCalibrRadioButton
            // 
            this.KeepAbsCalibrRadioButton.AutoSize = true;
            this.KeepAbsCalibrRadioButton.Checked = true;
            this.KeepAbsCalibrRadioButton.Location = new System.Drawing.Point(15, 307);
            this.KeepAbsCalibrRadioButton.Name = "KeepAbsCalibrRadioButton";
            this.KeepAbsCalibrRadioButton.Size = new System.Drawing.Size(192, 17);
            this.KeepAbsCalibrRadioButton.TabIndex = 37;
            this.KeepAbsCalibrRadioButton.TabStop = true;
            this.KeepAbsCalibrRadioButton.Text = "Keep absolute sensitivity calibration";
            this.KeepAbsCalibrRadioButton.UseVisualStyleBackColor = true;
            this.KeepAbsCalibrRadioButton.Visible = false;
            this.KeepAbsCalibrRadioButton.CheckedChanged += new System.EventHandler(this.SomethingChanged);
            // 
            // UseSelectedSpectrumButton
            // 
            this.UseSelectedSpectrumButton.Location = new System.Drawing.Point(13, 72);
            this.UseSelectedSpectrumButton.Name = "UseSelectedSpectrumButton";
            this.UseSelectedSpectrumButton.Size = new System.Drawing.Size(129, 23);
            this.UseSelectedSpectrumButton.TabIndex = 36;
            this.UseSelectedSpectrumButton.Text = "Load selected spectrum";
            this.UseSelectedSpectrumButton.UseVisualStyleBackColor = true;
            this.UseSelectedSpectrumButton.Visible = false;
            this.UseSelectedSpectrumButton.Click += new System.EventHandler(this.UseSelectedSpectrumButton_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(218, 160);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(15, 13);
            this.label5.TabIndex = 35;
            this.label5.Text = "s.";
            // 
            // AutoExpTimeFloatTextBox
            // 
            this.AutoExpTimeFloatTextBox.Increment = 0F;
            this.AutoExpTimeFloatTextBox.Location = new System.Drawing.Point(181, 157);
            this.AutoExpTimeFloatTextBox.Maximum = 10000F;
            this.AutoExpTimeFloatTextBox.Minimum = 0F;
            this.AutoExpTimeFloatTextBox.Name = "AutoExpTimeFloatTextBox";
            this.AutoExpTimeFloatTextBox.Size = new System.Drawing.Size(36, 20);
            this.AutoExpTimeFloatTextBox.TabIndex = 34;
            this.AutoExpTimeFloatTextBox.Text = "30";
            this.AutoExpTimeFloatTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.AutoExpTimeFloatTextBox.Value = 30F;
            // 
            // AutoExpToolBox
            // 
            this.AutoExpToolBox.Checked = true;
            this.AutoExpToolBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.AutoExpToolBox.Location = new System.Drawing.Point(15, 145);
            this.AutoExpToolBox.Name = "AutoExpToolBox";
            this.AutoExpToolBox.Size = new System.Drawing.Size(178, 32);
            this.AutoExpToolBox.TabIndex = 32;
            this.AutoExpToolBox.Text = "Set exposure and averaging automatically for a total time of";
            this.AutoExpToolBox.UseVisualStyleBackColor = true;
            // 
            // StopButton
            // 
            this.StopButton.Location = new System.Drawing.Point(167, 96);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(75, 23);
            this.StopButton.TabIndex = 31;
            this.StopButton.Text = "Stop";
            this.StopButton.UseVisualStyleBackColor = true;
            this.StopButton.Visible = false;
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // TakeButton
            // 
            this.TakeButton.Location = new System.Drawing.Point(13, 96);
            this.TakeButton.Name = "TakeButton";
            this.TakeButton.Size = new System.Drawing.Size(129, 23);
            this.TakeButton.TabIndex = 30;
            this.TakeButton.Text = "Take spectrum";
            this.TakeButton.UseVisualStyleBackColor = true;
            this.TakeButton.Click += new System.EventHandler(this.TakeButton_Click);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(10, 11);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(240, 63);
            this.label3.TabIndex = 29;
            this.label3.Text = "To recalibrate the spectral sensitivity:\r\n1. Connect a calibrated broadband light source\r\n2. Take a spectrum using the button below\r\n3. Load a reference spectrum file below";
            // 
            // ExpertCheckBox
            // 
            this.ExpertCheckBox.AutoSize = true;
            this.ExpertCheckBox.Location = new System.Drawing.Point(15, 248);
            this.ExpertCheckBox.Name = "ExpertCheckBox";
            this.ExpertCheckBox.Size = new System.Drawing.Size(132, 17);
            this.ExpertCheckBox.TabIndex = 39;
            this.ExpertCheckBox.Text = "Enable expert features";
            this.ExpertCheckBox.UseVisualStyleBackColor = true;
            this.ExpertCheckBox.CheckedChanged += new System.EventHandler(this.ExpertCheckBox_CheckedChanged);
            // 
            // CalibrateSensitivityForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(747, 404);
            this.Controls.Add(this.diagram);
            this.Controls.Add(this.panel1);
            this.Name = "CalibrateSensitivityForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Calibrate Spectral Sensitivity";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CalibrateSensitivityForm_FormClosing);
            this.Load += new System.EventHandler(this.CalibrateSensitivityForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.diagram)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button LoadRefButton;
        private ScienceKit.DiagramControl diagram;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.CheckBox SuppressNoiseCheckBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox UseSelectionCheckBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button StopButton;
        private System.Windows.Forms.Button TakeButton;
        private System.Windows.Forms.Label label5;
        private ScienceKit.FloatTextBox AutoExpTimeFloatTextBox;
        private System.Windows.Forms.CheckBox AutoExpToolBox;
        private System.Windows.Forms.Button UseSelectedSpectrumButton;
        private System.Windows.Forms.RadioButton UseAbsValuesRadioButton;
        private System.Windows.Forms.RadioButton KeepAbsCalibrRadioButton;
        private System.Windows.Forms.CheckBox ExpertCheckBox;
    }
}
