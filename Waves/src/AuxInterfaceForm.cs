using System;
using System.Text;
using System.Windows.Forms;

using RgbDriverKit;
using ScienceKit;

namespace Waves
{
    /// <summary>
    /// Terminal for the auxiliary interface of a spectrometer: sends typed lines and shows what
    /// the interface receives.
    /// </summary>
    public class AuxInterfaceForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Label InterfaceLabel;
        private LogTextBox ReceivedTextBox;
        private TextBox SendTextBox;
        private Button SendButton;
        private Button ClearButton;
        private Timer ReadTimer;

        private CommunicationInterface aux;
        /// <summary>
        /// Each tick reads at most 256 bytes, so at 200 ms per tick the terminal shows at most 1280
        /// bytes per second.
        /// </summary>
        private byte[] readBuffer = new byte[256];

        public AuxInterfaceForm()
        {
            InitializeComponent();
            // Until Spectr is set, Send is disabled and nothing is polled.
            UpdateInterface(null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.InterfaceLabel = new System.Windows.Forms.Label();
            this.ReceivedTextBox = new ScienceKit.LogTextBox();
            this.SendTextBox = new System.Windows.Forms.TextBox();
            this.SendButton = new System.Windows.Forms.Button();
            this.ClearButton = new System.Windows.Forms.Button();
            this.ReadTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // InterfaceLabel
            // 
            this.InterfaceLabel.AutoSize = true;
            this.InterfaceLabel.Location = new System.Drawing.Point(9, 9);
            this.InterfaceLabel.Name = "InterfaceLabel";
            this.InterfaceLabel.Text = "...";
            // 
            // ReceivedTextBox
            // 
            this.ReceivedTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ReceivedTextBox.Location = new System.Drawing.Point(12, 28);
            this.ReceivedTextBox.Multiline = true;
            this.ReceivedTextBox.Name = "ReceivedTextBox";
            this.ReceivedTextBox.ReadOnly = true;
            this.ReceivedTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.ReceivedTextBox.Size = new System.Drawing.Size(376, 200);
            this.ReceivedTextBox.TabIndex = 3;
            // 
            // SendTextBox
            // 
            this.SendTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SendTextBox.Location = new System.Drawing.Point(12, 236);
            this.SendTextBox.Name = "SendTextBox";
            this.SendTextBox.Size = new System.Drawing.Size(214, 20);
            this.SendTextBox.TabIndex = 0;
            // 
            // SendButton
            // 
            this.SendButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SendButton.Location = new System.Drawing.Point(232, 234);
            this.SendButton.Name = "SendButton";
            this.SendButton.Size = new System.Drawing.Size(75, 23);
            this.SendButton.TabIndex = 1;
            this.SendButton.Text = "Send";
            this.SendButton.UseVisualStyleBackColor = true;
            this.SendButton.Click += new System.EventHandler(this.SendButton_Click);
            // 
            // ClearButton
            // 
            this.ClearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ClearButton.Location = new System.Drawing.Point(313, 234);
            this.ClearButton.Name = "ClearButton";
            this.ClearButton.Size = new System.Drawing.Size(75, 23);
            this.ClearButton.TabIndex = 2;
            this.ClearButton.Text = "Clear";
            this.ClearButton.UseVisualStyleBackColor = true;
            this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);
            // 
            // ReadTimer
            // 
            this.ReadTimer.Interval = 200;
            this.ReadTimer.Tick += new System.EventHandler(this.ReadTimer_Tick);
            // 
            // AuxInterfaceForm
            // 
            this.AcceptButton = this.SendButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 268);
            this.Controls.Add(this.InterfaceLabel);
            this.Controls.Add(this.ReceivedTextBox);
            this.Controls.Add(this.SendTextBox);
            this.Controls.Add(this.SendButton);
            this.Controls.Add(this.ClearButton);
            this.Name = "AuxInterfaceForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Auxiliary Interface";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AuxInterfaceForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// The spectrometer whose auxiliary interface is used, such as that of a NodNanoStick.
        /// </summary>
        public Spectrometer Spectr
        {
            // Write-only. Anything but an open CalibratedSpectrometer with an auxiliary interface
            // disables sending and polling.
            set
            {
                CalibratedSpectrometer device = value as CalibratedSpectrometer;
                if (device != null && device.IsOpen && device.AuxInterfaceType != AuxInterfaces.None)
                {
                    UpdateInterface(device);
                }
                else
                {
                    UpdateInterface(null);
                }
            }
        }

        private void UpdateInterface(CalibratedSpectrometer device)
        {
            // Sending and polling depend on aux alone, so a device without an interface object is
            // treated like no device.
            aux = device == null ? null : device.AuxInterface;
            if (aux != null)
            {
                InterfaceLabel.Text = device.AuxInterfaceType + " of " + device.DetailedDeviceName;
            }
            else
            {
                InterfaceLabel.Text = "The spectrometer has no auxiliary interface.";
            }
            SendButton.Enabled = aux != null;
            ReadTimer.Enabled = aux != null;
        }

        private void SendButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Every line is ended with CR LF. Characters outside ASCII are sent as '?'.
                byte[] data = Encoding.ASCII.GetBytes(SendTextBox.Text + "\r\n");
                aux.Write(data, data.Length);
                ReceivedTextBox.LogAppendTextNewLine("> " + SendTextBox.Text);
                // The box is cleared only after a successful write, so a failed line stays in it
                // to be sent again.
                SendTextBox.Clear();
            }
            catch (Exception ex)
            {
                ReceivedTextBox.LogAppendTextNewLine("ERROR: " + ex.Message);
            }
        }

        private void ReadTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Each read returns what the interface holds now, and 0 when nothing arrived.
                int n = aux.Read(readBuffer, readBuffer.Length);
                if (n > 0)
                {
                    // The text is appended without a line break, since a reply can arrive split
                    // across ticks.
                    ReceivedTextBox.LogAppendText(Encoding.ASCII.GetString(readBuffer, 0, n));
                }
            }
            catch (Exception ex)
            {
                // A closed or failing interface is polled no more.
                ReadTimer.Enabled = false;
                ReceivedTextBox.LogAppendTextNewLine("ERROR: " + ex.Message);
            }
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            ReceivedTextBox.LogClear();
        }

        private void AuxInterfaceForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The timer is stopped so that no tick reads from the interface after the form is
            // closed.
            ReadTimer.Enabled = false;
        }
    }
}
