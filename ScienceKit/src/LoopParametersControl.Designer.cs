using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace ScienceKit {
    partial class LoopParametersControl : UserControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.FromFloatTextBox = new FloatTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ToFloatTextBox = new FloatTextBox();
            this.UnitLabel1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.StepFloatTextBox = new FloatTextBox();
            this.UnitLabel2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "From:";
            // 
            // FromFloatTextBox
            // 
            this.FromFloatTextBox.Increment = 0F;
            this.FromFloatTextBox.Location = new System.Drawing.Point(35, 2);
            this.FromFloatTextBox.Maximum = 100F;
            this.FromFloatTextBox.Minimum = 0F;
            this.FromFloatTextBox.Name = "FromFloatTextBox";
            this.FromFloatTextBox.Size = new System.Drawing.Size(40, 20);
            this.FromFloatTextBox.TabIndex = 1;
            this.FromFloatTextBox.Text = "0";
            this.FromFloatTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.FromFloatTextBox.Value = 0F;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(79, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(19, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "to:";
            // 
            // ToFloatTextBox
            // 
            this.ToFloatTextBox.Increment = 0F;
            this.ToFloatTextBox.Location = new System.Drawing.Point(97, 2);
            this.ToFloatTextBox.Maximum = 100F;
            this.ToFloatTextBox.Minimum = 0F;
            this.ToFloatTextBox.Name = "ToFloatTextBox";
            this.ToFloatTextBox.Size = new System.Drawing.Size(40, 20);
            this.ToFloatTextBox.TabIndex = 3;
            this.ToFloatTextBox.Text = "1";
            this.ToFloatTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ToFloatTextBox.Value = 1F;
            // 
            // UnitLabel1
            // 
            this.UnitLabel1.AutoSize = true;
            this.UnitLabel1.Location = new System.Drawing.Point(139, 5);
            this.UnitLabel1.Name = "UnitLabel1";
            this.UnitLabel1.Size = new System.Drawing.Size(15, 13);
            this.UnitLabel1.TabIndex = 4;
            this.UnitLabel1.Text = "%";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(168, 5);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(30, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "step:";
            // 
            // StepFloatTextBox
            // 
            this.StepFloatTextBox.Increment = 0F;
            this.StepFloatTextBox.Location = new System.Drawing.Point(197, 2);
            this.StepFloatTextBox.Maximum = 100F;
            this.StepFloatTextBox.Minimum = 0F;
            this.StepFloatTextBox.Name = "StepFloatTextBox";
            this.StepFloatTextBox.Size = new System.Drawing.Size(40, 20);
            this.StepFloatTextBox.TabIndex = 6;
            this.StepFloatTextBox.Text = "0.1";
            this.StepFloatTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.StepFloatTextBox.Value = 0.1F;
            // 
            // UnitLabel2
            // 
            this.UnitLabel2.AutoSize = true;
            this.UnitLabel2.Location = new System.Drawing.Point(239, 5);
            this.UnitLabel2.Name = "UnitLabel2";
            this.UnitLabel2.Size = new System.Drawing.Size(15, 13);
            this.UnitLabel2.TabIndex = 7;
            this.UnitLabel2.Text = "%";
            // 
            // LoopParametersControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.UnitLabel2);
            this.Controls.Add(this.StepFloatTextBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.UnitLabel1);
            this.Controls.Add(this.ToFloatTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.FromFloatTextBox);
            this.Controls.Add(this.label1);
            this.Name = "LoopParametersControl";
            this.Size = new System.Drawing.Size(273, 24);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private FloatTextBox FromFloatTextBox;
        private System.Windows.Forms.Label label2;
        private FloatTextBox ToFloatTextBox;
        private System.Windows.Forms.Label UnitLabel1;
        private System.Windows.Forms.Label label4;
        private FloatTextBox StepFloatTextBox;
        private System.Windows.Forms.Label UnitLabel2;

    }
}
