/*
 * Combines a name label, a FloatTextBox, a unit label and a TrackBar into one control that edits a
 * float value. The text box holds the real value, and the track bar mirrors it in tenths as an
 * integer ten times the value. Changes flow both ways. The updating flag stops the track bar from
 * writing back while the text box is setting it, and the text box's two events are passed on as
 * ValueChanged and ValueChangedByUser.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace Waves
{
	public class ValueSlider : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TrackBar trackBar1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private ScienceKit.FloatTextBox floatTextBox1;
		private System.ComponentModel.IContainer components;
		public event EventHandler ValueChanged;
		public event EventHandler ValueChangedByUser;

		public ValueSlider()
		{
			InitializeComponent();
		}

		public string ValueName
		{
			get { return label1.Text; }
			set { label1.Text = value; }
		}

		public string Unit
		{
			get { return label2.Text; }
			set { label2.Text = value; }
		}

		public int DecimalPlaces
		{
			get { return floatTextBox1.Chars; }
			set { floatTextBox1.Chars = value; }
		}

		float increment;
		/// <summary>
		/// Scaled by ten for the track bar steps, so 0.5 gives SmallChange 5 and LargeChange 50.
		/// </summary>
		public float Increment
		{
			get { return this.increment; }
			set
			{
				floatTextBox1.Increment = value;
				trackBar1.SmallChange = (int)(value * 10);
				trackBar1.LargeChange = trackBar1.SmallChange * 10;
				this.increment = value;
			}
		}

		/// <summary>
		/// Hides the base Enabled. It switches the child controls and the tab stop but leaves the
		/// UserControl itself enabled, and the getter reports only the name label.
		/// </summary>
		public new bool Enabled
		{
			get { return label1.Enabled; }
			set
			{
				label1.Enabled = value;
				label2.Enabled = value;
				floatTextBox1.Enabled = value;
				trackBar1.Enabled = value;
				this.TabStop = value;
			}
		}

		public float Value
		{
			get { return floatTextBox1.Value; }
			set
			{
				floatTextBox1.Value = value;
			}
		}

		/// <summary>
		/// Sent to the track bar in truncated tenths, so 2.55 becomes 25. Maximum works the same
		/// way.
		/// </summary>
		public float Minimum
		{
			get { return floatTextBox1.Minimum; }
			set
			{
				trackBar1.Minimum = (int)(value * 10);
				floatTextBox1.Minimum = value;
			}
		}

		public float Maximum
		{
			get { return floatTextBox1.Maximum; }
			set
			{
				trackBar1.Maximum = (int)(value * 10);
				floatTextBox1.Maximum = value;
			}
		}

		bool updating = false;
		/// <summary>
		/// Converts the track bar position back to a value: 37 gives 3.7, or 4 when the increment
		/// is about 1 or more. This is skipped while the text box is driving the track bar.
		/// </summary>
		void trackBar1_ValueChanged(object sender, EventArgs e)
		{
			if (updating) return;
			if (increment > 0.99f)
				floatTextBox1.Value = (float)Math.Round(trackBar1.Value * 0.1);
			else
				floatTextBox1.Value = (float)(trackBar1.Value * 0.1);
		}

		/// <summary>
		/// Truncates the new value to tenths for the track bar, so 3.76 moves it to 37, and then
		/// raises ValueChanged.
		/// </summary>
		void floatTextBox1_ValueChanged(object sender, EventArgs e)
		{
			updating = true;
			trackBar1.Value = (int)(floatTextBox1.Value * 10);
			updating = false;
			if (this.ValueChanged != null)
				this.ValueChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Does the same mirroring as the handler above but raises ValueChangedByUser instead.
		/// </summary>
		void floatTextBox1_ValueChangedByUser(object sender, EventArgs e)
		{
			updating = true;
			trackBar1.Value = (int)(floatTextBox1.Value * 10);
			updating = false;
			if (this.ValueChangedByUser != null)
				this.ValueChangedByUser(this, EventArgs.Empty);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			this.label2 = new System.Windows.Forms.Label();
			this.floatTextBox1 = new ScienceKit.FloatTextBox();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 2);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(99, 18);
			this.label1.TabIndex = 0;
			this.label1.Text = "ValueName";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// trackBar1
			// 
			this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.trackBar1.AutoSize = false;
			this.trackBar1.Location = new System.Drawing.Point(182, 0);
			this.trackBar1.Maximum = 1000;
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.Size = new System.Drawing.Size(233, 20);
			this.trackBar1.TabIndex = 2;
			this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trackBar1.ValueChanged += new System.EventHandler(this.trackBar1_ValueChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(155, 2);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(29, 18);
			this.label2.TabIndex = 3;
			this.label2.Text = "unit";
			// 
			// floatTextBox1
			// 
			this.floatTextBox1.Increment = 0F;
			this.floatTextBox1.Location = new System.Drawing.Point(104, 0);
			this.floatTextBox1.Maximum = 100F;
			this.floatTextBox1.Minimum = 0F;
			this.floatTextBox1.Name = "floatTextBox1";
			this.floatTextBox1.Size = new System.Drawing.Size(47, 20);
			this.floatTextBox1.TabIndex = 4;
			this.floatTextBox1.Text = "0";
			this.floatTextBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.floatTextBox1.Value = 0F;
			this.floatTextBox1.ValueChanged += new System.EventHandler(this.floatTextBox1_ValueChanged);
			this.floatTextBox1.ValueChangedByUser += new System.EventHandler(this.floatTextBox1_ValueChangedByUser);
			// 
			// ValueSlider
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.floatTextBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.trackBar1);
			this.Controls.Add(this.label1);
			this.Name = "ValueSlider";
			this.Size = new System.Drawing.Size(417, 21);
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
