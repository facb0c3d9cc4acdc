namespace Waves
{
  partial class PhotonTransferCurveForm
  {
    /// <summary>
    /// Erforderliche Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Verwendete Ressourcen bereinigen.
    /// </summary>
    /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Vom Windows Form-Designer generierter Code

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
			this.panel1 = new System.Windows.Forms.Panel();
			this.button1 = new System.Windows.Forms.Button();
			this.diagramControl2 = new ScienceKit.DiagramControl();
			this.NumSpectraNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.StatusGroupBox = new System.Windows.Forms.GroupBox();
			this.AdcBitsLabel = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.ExpTimeFromToLabel = new System.Windows.Forms.Label();
			this.SatCapTextBox = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.ExpTimeLabel = new System.Windows.Forms.Label();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.StopButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.TakeButton = new System.Windows.Forms.Button();
			this.ptcDiagram = new ScienceKit.DiagramControl();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.diagramControl2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.NumSpectraNumericUpDown)).BeginInit();
			this.StatusGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.SatCapTextBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ptcDiagram)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.button1);
			this.panel1.Controls.Add(this.diagramControl2);
			this.panel1.Controls.Add(this.NumSpectraNumericUpDown);
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.StatusGroupBox);
			this.panel1.Controls.Add(this.StopButton);
			this.panel1.Controls.Add(this.okButton);
			this.panel1.Controls.Add(this.TakeButton);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(253, 592);
			this.panel1.TabIndex = 3;
			// 
			// button1
			// 
			this.button1.Enabled = false;
			this.button1.Location = new System.Drawing.Point(12, 371);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(138, 23);
			this.button1.TabIndex = 35;
			this.button1.Text = "Add Efficiency Spectrum";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// diagramControl2
			// 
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
			this.diagramControl2.Location = new System.Drawing.Point(12, 233);
			this.diagramControl2.LogX = false;
			this.diagramControl2.LogY = false;
			this.diagramControl2.MaxX = 1F;
			this.diagramControl2.MaxY = 1F;
			this.diagramControl2.MinX = -1F;
			this.diagramControl2.MinY = -1F;
			this.diagramControl2.Name = "diagramControl2";
			this.diagramControl2.Size = new System.Drawing.Size(230, 124);
			this.diagramControl2.TabIndex = 34;
			this.diagramControl2.TabStop = false;
			this.diagramControl2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			// 
			// NumSpectraNumericUpDown
			// 
			this.NumSpectraNumericUpDown.Location = new System.Drawing.Point(109, 25);
			this.NumSpectraNumericUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.NumSpectraNumericUpDown.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
			this.NumSpectraNumericUpDown.Name = "NumSpectraNumericUpDown";
			this.NumSpectraNumericUpDown.Size = new System.Drawing.Size(54, 20);
			this.NumSpectraNumericUpDown.TabIndex = 1;
			this.NumSpectraNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.NumSpectraNumericUpDown.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(15, 27);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(88, 13);
			this.label5.TabIndex = 0;
			this.label5.Text = "Spectra per step:";
			// 
			// StatusGroupBox
			// 
			this.StatusGroupBox.Controls.Add(this.AdcBitsLabel);
			this.StatusGroupBox.Controls.Add(this.label3);
			this.StatusGroupBox.Controls.Add(this.ExpTimeFromToLabel);
			this.StatusGroupBox.Controls.Add(this.SatCapTextBox);
			this.StatusGroupBox.Controls.Add(this.label1);
			this.StatusGroupBox.Controls.Add(this.ExpTimeLabel);
			this.StatusGroupBox.Controls.Add(this.StatusLabel);
			this.StatusGroupBox.Location = new System.Drawing.Point(12, 98);
			this.StatusGroupBox.Name = "StatusGroupBox";
			this.StatusGroupBox.Size = new System.Drawing.Size(230, 127);
			this.StatusGroupBox.TabIndex = 19;
			this.StatusGroupBox.TabStop = false;
			this.StatusGroupBox.Text = "Status";
			this.StatusGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			// 
			// AdcBitsLabel
			// 
			this.AdcBitsLabel.AutoSize = true;
			this.AdcBitsLabel.Location = new System.Drawing.Point(6, 80);
			this.AdcBitsLabel.Name = "AdcBitsLabel";
			this.AdcBitsLabel.Size = new System.Drawing.Size(16, 13);
			this.AdcBitsLabel.TabIndex = 38;
			this.AdcBitsLabel.Text = "...";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(154, 100);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(63, 13);
			this.label3.TabIndex = 37;
			this.label3.Text = "ADC values";
			// 
			// ExpTimeFromToLabel
			// 
			this.ExpTimeFromToLabel.AutoSize = true;
			this.ExpTimeFromToLabel.Location = new System.Drawing.Point(6, 60);
			this.ExpTimeFromToLabel.Name = "ExpTimeFromToLabel";
			this.ExpTimeFromToLabel.Size = new System.Drawing.Size(16, 13);
			this.ExpTimeFromToLabel.TabIndex = 23;
			this.ExpTimeFromToLabel.Text = "...";
			// 
			// SatCapTextBox
			// 
			this.SatCapTextBox.Increment = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.SatCapTextBox.Location = new System.Drawing.Point(75, 98);
			this.SatCapTextBox.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
			this.SatCapTextBox.Name = "SatCapTextBox";
			this.SatCapTextBox.Size = new System.Drawing.Size(73, 20);
			this.SatCapTextBox.TabIndex = 36;
			this.SatCapTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.SatCapTextBox.ValueChanged += new System.EventHandler(this.UpdateDiagram);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 100);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(67, 13);
			this.label1.TabIndex = 35;
			this.label1.Text = "Saturation at";
			// 
			// ExpTimeLabel
			// 
			this.ExpTimeLabel.AutoSize = true;
			this.ExpTimeLabel.Location = new System.Drawing.Point(6, 40);
			this.ExpTimeLabel.Name = "ExpTimeLabel";
			this.ExpTimeLabel.Size = new System.Drawing.Size(16, 13);
			this.ExpTimeLabel.TabIndex = 4;
			this.ExpTimeLabel.Text = "...";
			// 
			// StatusLabel
			// 
			this.StatusLabel.Location = new System.Drawing.Point(6, 20);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(218, 13);
			this.StatusLabel.TabIndex = 3;
			this.StatusLabel.Text = "Idle";
			// 
			// StopButton
			// 
			this.StopButton.Location = new System.Drawing.Point(78, 65);
			this.StopButton.Name = "StopButton";
			this.StopButton.Size = new System.Drawing.Size(60, 23);
			this.StopButton.TabIndex = 18;
			this.StopButton.Text = "Stop";
			this.StopButton.UseVisualStyleBackColor = true;
			this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(12, 557);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// TakeButton
			// 
			this.TakeButton.Location = new System.Drawing.Point(12, 65);
			this.TakeButton.Name = "TakeButton";
			this.TakeButton.Size = new System.Drawing.Size(60, 23);
			this.TakeButton.TabIndex = 2;
			this.TakeButton.Text = "Go";
			this.TakeButton.UseVisualStyleBackColor = true;
			this.TakeButton.Click += new System.EventHandler(this.TakeButton_Click);
			// 
			// ptcDiagram
			// 
			this.ptcDiagram.AxisColor = System.Drawing.Color.Black;
			this.ptcDiagram.AxisLabelX = "x";
			this.ptcDiagram.AxisLabelY = "y";
			this.ptcDiagram.BorderBottom = 40;
			this.ptcDiagram.BorderLeft = 50;
			this.ptcDiagram.BorderRight = 10;
			this.ptcDiagram.BorderTop = 10;
			this.ptcDiagram.DiagramColor = System.Drawing.Color.White;
			this.ptcDiagram.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.ptcDiagram.DragAxisY = ScienceKit.DiagramControl.DragAxisStyle.RightSide;
			this.ptcDiagram.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ptcDiagram.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
			this.ptcDiagram.Location = new System.Drawing.Point(253, 0);
			this.ptcDiagram.LogX = false;
			this.ptcDiagram.LogY = false;
			this.ptcDiagram.MaxX = 1F;
			this.ptcDiagram.MaxY = 1F;
			this.ptcDiagram.MinX = 0F;
			this.ptcDiagram.MinY = 0F;
			this.ptcDiagram.Name = "ptcDiagram";
			this.ptcDiagram.Size = new System.Drawing.Size(598, 592);
			this.ptcDiagram.TabIndex = 4;
			this.ptcDiagram.TabStop = false;
			this.ptcDiagram.SizeChanged += new System.EventHandler(this.UpdateDiagram);
			// 
			// PhotonTransferCurveForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(851, 592);
			this.Controls.Add(this.ptcDiagram);
			this.Controls.Add(this.panel1);
			this.MinimizeBox = false;
			this.Name = "PhotonTransferCurveForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Photon Transfer Curve";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PhotonTransferCurveForm_FormClosing);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.diagramControl2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.NumSpectraNumericUpDown)).EndInit();
			this.StatusGroupBox.ResumeLayout(false);
			this.StatusGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.SatCapTextBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ptcDiagram)).EndInit();
			this.ResumeLayout(false);
    }

    #endregion
		private ScienceKit.DiagramControl ptcDiagram;
		private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.GroupBox StatusGroupBox;
    private System.Windows.Forms.Label ExpTimeLabel;
    private System.Windows.Forms.Label StatusLabel;
    private System.Windows.Forms.Button StopButton;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button TakeButton;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.NumericUpDown NumSpectraNumericUpDown;
    private System.Windows.Forms.Label ExpTimeFromToLabel;
    private ScienceKit.DiagramControl diagramControl2;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.NumericUpDown SatCapTextBox;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Label AdcBitsLabel;
  }
}
