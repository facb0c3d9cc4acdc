namespace Waves
{
    partial class CalibrateDarkForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.DeleteAllButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.ExitStatusLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.StatusGroupBox = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.ExpTimeLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.StopButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.TestButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.TakeButton = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.diagramControl1 = new ScienceKit.DiagramControl();
            this.diagramControl2 = new ScienceKit.DiagramControl();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.StatusGroupBox.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl2)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.DeleteAllButton);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.ExitStatusLabel);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.StatusGroupBox);
            this.panel1.Controls.Add(this.StopButton);
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.TestButton);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Controls.Add(this.TakeButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(215, 444);
            this.panel1.TabIndex = 0;
            // 
            // DeleteAllButton
            // 
            this.DeleteAllButton.Location = new System.Drawing.Point(12, 266);
            this.DeleteAllButton.Name = "DeleteAllButton";
            this.DeleteAllButton.Size = new System.Drawing.Size(117, 23);
            this.DeleteAllButton.TabIndex = 23;
            this.DeleteAllButton.Text = "Delete dark spectra";
            this.DeleteAllButton.UseVisualStyleBackColor = true;
            this.DeleteAllButton.Visible = false;
            this.DeleteAllButton.Click += new System.EventHandler(this.DeleteAllButton_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(10, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(197, 53);
            this.label1.TabIndex = 22;
            this.label1.Text = "To recalibrate the dark spectra:\r\n1. Close the spectrometer entrance\r\n2. Click on \"Take\"";
            // 
            // ExitStatusLabel
            // 
            this.ExitStatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ExitStatusLabel.Location = new System.Drawing.Point(11, 354);
            this.ExitStatusLabel.Name = "ExitStatusLabel";
            this.ExitStatusLabel.Size = new System.Drawing.Size(195, 41);
            this.ExitStatusLabel.TabIndex = 21;
            this.ExitStatusLabel.Text = "...";
            this.ExitStatusLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBox1);
            this.groupBox1.Location = new System.Drawing.Point(12, 192);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(192, 46);
            this.groupBox1.TabIndex = 20;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Display";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Location = new System.Drawing.Point(12, 19);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(105, 17);
            this.checkBox1.TabIndex = 8;
            this.checkBox1.Text = "logarithmic x axis";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.diagramControl1_SizeChanged);
            // 
            // StatusGroupBox
            // 
            this.StatusGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.StatusGroupBox.Controls.Add(this.progressBar1);
            this.StatusGroupBox.Controls.Add(this.ExpTimeLabel);
            this.StatusGroupBox.Controls.Add(this.label2);
            this.StatusGroupBox.Location = new System.Drawing.Point(12, 98);
            this.StatusGroupBox.Name = "StatusGroupBox";
            this.StatusGroupBox.Size = new System.Drawing.Size(192, 88);
            this.StatusGroupBox.TabIndex = 19;
            this.StatusGroupBox.TabStop = false;
            this.StatusGroupBox.Text = "Status";
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(11, 59);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(169, 17);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 5;
            // 
            // ExpTimeLabel
            // 
            this.ExpTimeLabel.AutoSize = true;
            this.ExpTimeLabel.Location = new System.Drawing.Point(9, 35);
            this.ExpTimeLabel.Name = "ExpTimeLabel";
            this.ExpTimeLabel.Size = new System.Drawing.Size(35, 13);
            this.ExpTimeLabel.TabIndex = 4;
            this.ExpTimeLabel.Text = "label1";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "label2";
            // 
            // StopButton
            // 
            this.StopButton.Location = new System.Drawing.Point(144, 65);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(60, 23);
            this.StopButton.TabIndex = 18;
            this.StopButton.Text = "Stop";
            this.StopButton.UseVisualStyleBackColor = true;
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(93, 409);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 17;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // TestButton
            // 
            this.TestButton.Location = new System.Drawing.Point(78, 65);
            this.TestButton.Name = "TestButton";
            this.TestButton.Size = new System.Drawing.Size(60, 23);
            this.TestButton.TabIndex = 7;
            this.TestButton.Text = "Test";
            this.TestButton.UseVisualStyleBackColor = true;
            this.TestButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(12, 409);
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
            this.TakeButton.Text = "Take";
            this.TakeButton.UseVisualStyleBackColor = true;
            this.TakeButton.Click += new System.EventHandler(this.goButton_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(215, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel1.Controls.Add(this.diagramControl1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel2.Controls.Add(this.diagramControl2);
            this.splitContainer1.Size = new System.Drawing.Size(555, 444);
            this.splitContainer1.SplitterDistance = 300;
            this.splitContainer1.TabIndex = 3;
            // 
            // diagramControl1
            // 
            this.diagramControl1.AxisColor = System.Drawing.Color.Black;
            this.diagramControl1.AxisLabelX = "Exposure time [s]";
            this.diagramControl1.AxisLabelY = "Noise RMS";
            this.diagramControl1.BorderBottom = 40;
            this.diagramControl1.BorderLeft = 50;
            this.diagramControl1.BorderRight = 10;
            this.diagramControl1.BorderTop = 10;
            this.diagramControl1.DiagramColor = System.Drawing.Color.White;
            this.diagramControl1.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.diagramControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.diagramControl1.DragAxisY = ScienceKit.DiagramControl.DragAxisStyle.Zoom;
            this.diagramControl1.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.diagramControl1.Location = new System.Drawing.Point(0, 0);
            this.diagramControl1.LogX = true;
            this.diagramControl1.LogY = false;
            this.diagramControl1.MaxX = 1F;
            this.diagramControl1.MaxY = 1F;
            this.diagramControl1.MinX = 0.001F;
            this.diagramControl1.MinY = 0F;
            this.diagramControl1.Name = "diagramControl1";
            this.diagramControl1.Size = new System.Drawing.Size(555, 300);
            this.diagramControl1.TabIndex = 2;
            this.diagramControl1.TabStop = false;
            this.diagramControl1.AxisDraggedY += new System.EventHandler(this.diagramControl1_AxisDraggedY);
            this.diagramControl1.SizeChanged += new System.EventHandler(this.diagramControl1_SizeChanged);
            // 
            // diagramControl2
            // 
            this.diagramControl2.AxisColor = System.Drawing.Color.Black;
            this.diagramControl2.AxisLabelX = "Pixel number";
            this.diagramControl2.AxisLabelY = "Intensity";
            this.diagramControl2.BorderBottom = 40;
            this.diagramControl2.BorderLeft = 50;
            this.diagramControl2.BorderRight = 10;
            this.diagramControl2.BorderTop = 10;
            this.diagramControl2.DiagramColor = System.Drawing.Color.White;
            this.diagramControl2.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.diagramControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.diagramControl2.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.diagramControl2.Location = new System.Drawing.Point(0, 0);
            this.diagramControl2.LogX = false;
            this.diagramControl2.LogY = false;
            this.diagramControl2.MaxX = 1F;
            this.diagramControl2.MaxY = 1F;
            this.diagramControl2.MinX = -1F;
            this.diagramControl2.MinY = -1F;
            this.diagramControl2.Name = "diagramControl2";
            this.diagramControl2.Size = new System.Drawing.Size(555, 140);
            this.diagramControl2.TabIndex = 0;
            this.diagramControl2.TabStop = false;
            this.diagramControl2.SizeChanged += new System.EventHandler(this.diagramControl2_SizeChanged);
            // 
            // CalibrateDarkForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(770, 444);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel1);
            this.Name = "CalibrateDarkForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Calibrate dark spectra";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CalibrateDarkForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.StatusGroupBox.ResumeLayout(false);
            this.StatusGroupBox.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl2)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button okButton;
        private ScienceKit.DiagramControl diagramControl1;
        private System.Windows.Forms.Button TakeButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private ScienceKit.DiagramControl diagramControl2;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Button TestButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button StopButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox StatusGroupBox;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label ExpTimeLabel;
        private System.Windows.Forms.Label ExitStatusLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button DeleteAllButton;
    }
}
