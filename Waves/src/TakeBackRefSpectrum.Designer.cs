using System;
using System.Drawing;
using System.Windows.Forms;
using RgbDriverKit;
using DeviceSupport;
using SpectrumKit;
using ScienceKit;
using Waves.Properties;


namespace Waves
{
    partial class TakeBackRefSpectrum
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.StatusLabel1 = new System.Windows.Forms.Label();
            this.diagramControl1 = new ScienceKit.DiagramControl();
            this.tryAgainButton = new System.Windows.Forms.Button();
            this.StatusLabel2 = new System.Windows.Forms.Label();
            this.ReflCalGroupBox = new System.Windows.Forms.GroupBox();
            this.ReflCalButton = new System.Windows.Forms.Button();
            this.ReflCalFilenameTextBox = new System.Windows.Forms.TextBox();
            this.UseReflCalCheckBox = new System.Windows.Forms.CheckBox();
            this.ReflCalGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl1)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(12, 277);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(93, 277);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // StatusLabel1
            // 
            this.StatusLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.StatusLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StatusLabel1.Location = new System.Drawing.Point(12, 98);
            this.StatusLabel1.Name = "StatusLabel1";
            this.StatusLabel1.Size = new System.Drawing.Size(287, 23);
            this.StatusLabel1.TabIndex = 3;
            this.StatusLabel1.Text = "label1";
            this.StatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.StatusLabel1.Visible = false;
            // 
            // diagramControl1
            // 
            this.diagramControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.diagramControl1.AxisColor = System.Drawing.Color.Black;
            this.diagramControl1.AxisLabelX = "";
            this.diagramControl1.AxisLabelY = "";
            this.diagramControl1.BorderBottom = 1F;
            this.diagramControl1.BorderLeft = 0F;
            this.diagramControl1.BorderRight = 1F;
            this.diagramControl1.BorderTop = 0F;
            this.diagramControl1.DiagramColor = System.Drawing.Color.White;
            this.diagramControl1.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.diagramControl1.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.diagramControl1.Location = new System.Drawing.Point(12, 32);
            this.diagramControl1.LogX = false;
            this.diagramControl1.LogY = false;
            this.diagramControl1.MaxX = 1F;
            this.diagramControl1.MaxY = 1F;
            this.diagramControl1.MinX = -1F;
            this.diagramControl1.MinY = -1F;
            this.diagramControl1.Name = "diagramControl1";
            this.diagramControl1.Size = new System.Drawing.Size(287, 153);
            this.diagramControl1.TabIndex = 0;
            this.diagramControl1.TabStop = false;
            this.diagramControl1.Visible = false;
            // 
            // tryAgainButton
            // 
            this.tryAgainButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tryAgainButton.Location = new System.Drawing.Point(174, 277);
            this.tryAgainButton.Name = "tryAgainButton";
            this.tryAgainButton.Size = new System.Drawing.Size(75, 23);
            this.tryAgainButton.TabIndex = 4;
            this.tryAgainButton.Text = "Try Again";
            this.tryAgainButton.UseVisualStyleBackColor = true;
            this.tryAgainButton.Visible = false;
            this.tryAgainButton.Click += new System.EventHandler(this.tryAgainButton_Click);
            // 
            // StatusLabel2
            // 
            this.StatusLabel2.AutoSize = true;
            this.StatusLabel2.Location = new System.Drawing.Point(12, 15);
            this.StatusLabel2.Name = "StatusLabel2";
            this.StatusLabel2.Size = new System.Drawing.Size(35, 13);
            this.StatusLabel2.TabIndex = 5;
            this.StatusLabel2.Text = "label1";
            this.StatusLabel2.Visible = false;
            // 
            // ReflCalGroupBox
            // 
            this.ReflCalGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ReflCalGroupBox.Controls.Add(this.ReflCalButton);
            this.ReflCalGroupBox.Controls.Add(this.ReflCalFilenameTextBox);
            this.ReflCalGroupBox.Controls.Add(this.UseReflCalCheckBox);
            this.ReflCalGroupBox.Location = new System.Drawing.Point(12, 193);
            this.ReflCalGroupBox.Name = "ReflCalGroupBox";
            this.ReflCalGroupBox.Size = new System.Drawing.Size(287, 75);
            this.ReflCalGroupBox.TabIndex = 6;
            this.ReflCalGroupBox.TabStop = false;
            this.ReflCalGroupBox.Text = "Reflectivity Calibration";
            // 
            // ReflCalButton
            // 
            this.ReflCalButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ReflCalButton.Location = new System.Drawing.Point(240, 41);
            this.ReflCalButton.Name = "ReflCalButton";
            this.ReflCalButton.Size = new System.Drawing.Size(38, 23);
            this.ReflCalButton.TabIndex = 2;
            this.ReflCalButton.Text = "...";
            this.ReflCalButton.UseVisualStyleBackColor = true;
            this.ReflCalButton.Click += new System.EventHandler(this.ReflCalButton_Click);
            // 
            // ReflCalFilenameTextBox
            // 
            this.ReflCalFilenameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ReflCalFilenameTextBox.Location = new System.Drawing.Point(11, 43);
            this.ReflCalFilenameTextBox.Name = "ReflCalFilenameTextBox";
            this.ReflCalFilenameTextBox.ReadOnly = true;
            this.ReflCalFilenameTextBox.Size = new System.Drawing.Size(224, 20);
            this.ReflCalFilenameTextBox.TabIndex = 1;
            // 
            // UseReflCalCheckBox
            // 
            this.UseReflCalCheckBox.AutoSize = true;
            this.UseReflCalCheckBox.Location = new System.Drawing.Point(13, 20);
            this.UseReflCalCheckBox.Name = "UseReflCalCheckBox";
            this.UseReflCalCheckBox.Size = new System.Drawing.Size(240, 17);
            this.UseReflCalCheckBox.TabIndex = 0;
            this.UseReflCalCheckBox.Text = "Use custom spectrum file of reference sample";
            this.UseReflCalCheckBox.UseVisualStyleBackColor = true;
            this.UseReflCalCheckBox.Click += new System.EventHandler(this.UseReflCalCheckBox_Click);
            // 
            // TakeBackRefSpectrum
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(311, 312);
            this.Controls.Add(this.ReflCalGroupBox);
            this.Controls.Add(this.StatusLabel2);
            this.Controls.Add(this.tryAgainButton);
            this.Controls.Add(this.StatusLabel1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.diagramControl1);
            this.MinimizeBox = false;
            this.Name = "TakeBackRefSpectrum";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "TakeBackRefSpectrum";
            this.Shown += new System.EventHandler(this.TakeBackRefSpectrum_Shown);
            this.SizeChanged += new System.EventHandler(this.TakeBackRefSpectrum_SizeChanged);
            this.ReflCalGroupBox.ResumeLayout(false);
            this.ReflCalGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private DiagramControl diagramControl1;
        private Label StatusLabel1;
        private Button tryAgainButton;
        private Label StatusLabel2;
        private GroupBox ReflCalGroupBox;
        private Button ReflCalButton;
        private TextBox ReflCalFilenameTextBox;
        private CheckBox UseReflCalCheckBox;

    }
}
