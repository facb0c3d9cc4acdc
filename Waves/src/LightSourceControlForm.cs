/*
 * Lets the user choose an adjustable light source, open it and set its output power, while a 500
 * ms timer mirrors the device's on/off state and error status. Opening runs through
 * InitButton_Click, which also runs when the form is first shown, then the select form and
 * InitializeDriver, which picks the power slider's unit from the device's maximum power. Every
 * path that opens or drops the device ends in LaserIsOpenChanged, which sets the controls, title,
 * picture and timer from whether laser is open. Errors while polling, setting power or switching
 * close the driver and reset the display. A user close only hides the form, so CloseDriver must be
 * called to release the device.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using DeviceSupport;
using ScienceKit;
using RgbDriverKit;

namespace Waves
{
    /// <summary>
    /// Form to control an adjustable light source.
    /// - uses a timer to periodically update the status display
    /// </summary>

    public class LightSourceControlForm : Form
    {
        private IContainer components;
        private PictureBox pictureBox1;
        private PowerButtonControl powerButtonControl1;
        private IndicatorControl indicatorControl1;
        /// <summary>
        /// Shows power in display units (mW, µW or nW), scaled from the device value by
        /// PowerDisplayFactor.
        /// </summary>
        private ValueSlider PowerSlider;
        /// <summary>
        /// Display only: LaserIsOpenChanged keeps this slider disabled in every state.
        /// </summary>
        private ValueSlider WavelengthSlider;
        private Button InitButton;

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
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.InitButton = new System.Windows.Forms.Button();
            this.indicatorControl1 = new Waves.IndicatorControl();
            this.powerButtonControl1 = new Waves.PowerButtonControl();
            this.PowerSlider = new Waves.ValueSlider();
            this.WavelengthSlider = new Waves.ValueSlider();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(6, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(52, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // InitButton
            // 
            this.InitButton.Location = new System.Drawing.Point(8, 17);
            this.InitButton.Name = "InitButton";
            this.InitButton.Size = new System.Drawing.Size(49, 23);
            this.InitButton.TabIndex = 5;
            this.InitButton.Text = "Open";
            this.InitButton.UseVisualStyleBackColor = true;
            this.InitButton.Click += new System.EventHandler(this.InitButton_Click);
            // 
            // indicatorControl1
            // 
            this.indicatorControl1.BackColor = System.Drawing.Color.Transparent;
            this.indicatorControl1.Location = new System.Drawing.Point(122, 6);
            this.indicatorControl1.Name = "indicatorControl1";
            this.indicatorControl1.Size = new System.Drawing.Size(23, 23);
            this.indicatorControl1.State = Waves.IndicatorState.Off;
            this.indicatorControl1.TabIndex = 2;
            // 
            // powerButtonControl1
            // 
            this.powerButtonControl1.BackColor = System.Drawing.Color.Transparent;
            this.powerButtonControl1.Location = new System.Drawing.Point(61, 4);
            this.powerButtonControl1.Name = "powerButtonControl1";
            this.powerButtonControl1.Size = new System.Drawing.Size(50, 50);
            this.powerButtonControl1.SwitchedOn = false;
            this.powerButtonControl1.TabIndex = 1;
            this.powerButtonControl1.SwitchedOnChanged += new System.EventHandler(this.powerButtonControl1_SwitchedOnChanged);
            this.powerButtonControl1.Enter += new System.EventHandler(this.powerButtonControl1_Enter);
            // 
            // PowerSlider
            // 
            this.PowerSlider.DecimalPlaces = 1;
            this.PowerSlider.Increment = 1F;
            this.PowerSlider.Location = new System.Drawing.Point(89, 8);
            this.PowerSlider.Maximum = 0F;
            this.PowerSlider.Minimum = 0F;
            this.PowerSlider.Name = "PowerSlider";
            this.PowerSlider.Size = new System.Drawing.Size(325, 21);
            this.PowerSlider.TabIndex = 3;
            this.PowerSlider.Unit = "mW";
            this.PowerSlider.Value = 0F;
            this.PowerSlider.ValueName = "Power:";
            this.PowerSlider.ValueChanged += new System.EventHandler(this.PowerSlider_ValueChanged);
            // 
            // WavelengthSlider
            // 
            this.WavelengthSlider.DecimalPlaces = 1;
            this.WavelengthSlider.Enabled = false;
            this.WavelengthSlider.Increment = 1F;
            this.WavelengthSlider.Location = new System.Drawing.Point(89, 32);
            this.WavelengthSlider.Maximum = 0F;
            this.WavelengthSlider.Minimum = 0F;
            this.WavelengthSlider.Name = "WavelengthSlider";
            this.WavelengthSlider.Size = new System.Drawing.Size(325, 21);
            this.WavelengthSlider.TabIndex = 4;
            this.WavelengthSlider.Unit = "nm";
            this.WavelengthSlider.Value = 0F;
            this.WavelengthSlider.ValueName = "Wavelength:";
            // 
            // LightSourceControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(413, 58);
            this.Controls.Add(this.InitButton);
            this.Controls.Add(this.indicatorControl1);
            this.Controls.Add(this.powerButtonControl1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.PowerSlider);
            this.Controls.Add(this.WavelengthSlider);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LightSourceControlForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Light Source Control";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LightSourceControlForm_FormClosing);
            this.Shown += new System.EventHandler(this.InitButton_Click);
            this.VisibleChanged += new System.EventHandler(this.LightSourceControlForm_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// This gets the image for a device, based on its ID number, 
        /// from the embedded resource.
        /// </summary>

        public static Image GetDevicePicture(Device dev)
        {
            // Stays null for any device that is not an RgbLaser, for unknown model IDs, and when
            // the named resource is not embedded, so the method then returns null and the picture
            // box shows nothing.
            Stream img_stream = null;

            if (dev is RgbLaser)
            {
                switch ((dev as RgbLaser).ModelID)
                {
                    // Both this ID and the next one use the same image.
                    case "ID0101":
                        img_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Waves.Hardware.NovaPro.png");
                        break;
                    case "ID0102":
                        img_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Waves.Hardware.NovaPro.png");
                        break;
                    case "ID0103":
                        img_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Waves.Hardware.MiniLas.png");
                        break;
                    case "ID9002":
                        img_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Waves.Hardware.Nano100.png");
                        break;
                    case "ID9001":
                        img_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Waves.Hardware.Nano250.png");
                        break;
                    default:
                        break;
                }
            }

            if (img_stream != null)
            {
                return Image.FromStream(img_stream);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Select-form for light sources
        /// </summary>
        private DeviceSelectForm selectForm = new DeviceSelectForm(
            typeof(RgbLaser),
            typeof(QwavePwmLightSource),
            typeof(SimulatedLaser));

        #region private data
        /// <summary>
        /// Null whenever no device is held. Each path that clears it then calls LaserIsOpenChanged
        /// to resync the controls.
        /// </summary>
        private AdjustableLightSource laser = null;
        private Timer timer = new Timer();
        /// <summary>
        /// Multiplier from the device's power value to slider units. It is 1 when the unit is mW,
        /// so device power is treated as mW.
        /// </summary>
        private float PowerDisplayFactor = 1f;
        #endregion

        /// <summary>
        /// Constructor of the form
        /// </summary>

        public LightSourceControlForm()
        {
            InitializeComponent();

            // initialize device selectform
            selectForm.WindowTitle = "Select light source";
            selectForm.AutoScan = true;

            // laser is still null here, so this puts the controls into their closed state.
            LaserIsOpenChanged();

            // setup tick timer
            timer.Interval = 500;
            // The timer is not started here. LaserIsOpenChanged enables it only while a device is
            // open.
            timer.Tick += timer_Tick;
        }

        public AdjustableLightSource Laser
        {
            get { return laser; }
        }

        /// <summary>
        /// closes the light source if its device has been removed
        /// </summary>
        public void CheckDeviceRemoved()
        {
            if (laser != null && laser.CheckDeviceRemoved())
            {
                laser.Close();
                laser = null;

                LaserIsOpenChanged();
            }
        }

        public void CloseDriver()
        {
            if (laser != null)
            {
                try
                {
                    // Asks only for this one source type. Answering No, or any other type, leaves
                    // the output enabled when the driver is closed. Setting SwitchedOn to false
                    // switches the device off through the SwitchedOnChanged handler.
                    if (laser.Enabled && laser.Type == LightSourceType.QuasarQS4RN50S1A && MessageBox.Show("The laser is still switched on." + Environment.NewLine + Environment.NewLine +
                            "Do you want to turn it off?", "Closing light source driver",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        powerButtonControl1.SwitchedOn = false;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Light source error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // A switch-off that failed above has already closed the driver through the
                // SwitchedOnChanged handler.
                if (laser != null)
                {
                    laser.Close();
                    laser = null;
                }
            }

            LaserIsOpenChanged();
        }

        private void LightSourceControlForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Hide();

            // A user close is cancelled so the form and open device survive and the form can be
            // shown again. Other close reasons go ahead after hiding.
            if (e.CloseReason == CloseReason.UserClosing)
                e.Cancel = true;
        }

        private void InitButton_Click(object sender, EventArgs e)
        {
            // Repaints the form before the device scan and the possible modal dialog.
            Update();

            selectForm.CurrentDevice = laser;
            selectForm.UpdateList();

            // When UpdateList leaves a device selected, it is opened at once. Otherwise the user
            // must confirm a choice in the dialog.
            if (selectForm.SelectedDevice != null)
            {
                InitializeDriver();
            }
            else
            {
                if (selectForm.ShowDialog() == DialogResult.OK)
                    InitializeDriver();
            }
        }

        private void InitializeDriver()
        {
            // Releases the previously held device before the field is replaced.
            if (laser != null && laser.IsOpen)
            {
                laser.Close();
            }

            try
            {
                // Any failure from here on, including a selected device that is not an
                // AdjustableLightSource, lands in the catch below.
                laser = (AdjustableLightSource)selectForm.SelectedDevice;
                laser.Open();


                // Keeps the slider maximum below 5000 display units. For example, a maximum of
                // 0.002 gives nW and a slider maximum of 2000, 2 gives µW and 2000, and 50 stays
                // in mW.
                if (laser.MaxOutputPower < 0.005f)
                {
                    PowerDisplayFactor = 1000000.0f;
                    PowerSlider.Unit = "nW";
                }
                else if (laser.MaxOutputPower < 5)
                {
                    PowerDisplayFactor = 1000.0f;
                    PowerSlider.Unit = "µW";
                }
                else
                {
                    PowerDisplayFactor = 1.0f;
                    PowerSlider.Unit = "mW";
                }
                // Power is set only after constant power mode is selected, so the slider value
                // means output power.
                laser.ModulationMode = ModulationModes.ConstantPowerMode;

                PowerSlider.Maximum = laser.MaxOutputPower * PowerDisplayFactor;
                PowerSlider.Value = laser.OutputPower * PowerDisplayFactor;

                // A ±5 nm window around the current wavelength, shown only for information.
                WavelengthSlider.Minimum = laser.Wavelength - 5;
                WavelengthSlider.Maximum = laser.Wavelength + 5;
                WavelengthSlider.Value = laser.Wavelength;

                powerButtonControl1.SwitchedOn = laser.Enabled;

                // Fills in the indicators straight away instead of waiting for the first timer
                // interval.
                timer_Tick(this, EventArgs.Empty); // update indicators
            }
            catch (Exception ex)
            {
                // Close errors are ignored so the user sees the original error that stopped the
                // open.
                try
                {
                    laser.Close();
                }
                catch
                {
                }

                laser = null;

                MessageBox.Show(ex.Message, "Cannot open light source",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            LaserIsOpenChanged();
        }

        private void LaserIsOpenChanged()
        {
            bool open = (laser != null && laser.IsOpen);

            powerButtonControl1.Enabled = open;
            indicatorControl1.Enabled = open;
            PowerSlider.Enabled = open;
            // Wavelength cannot be changed through this form, even when the device is open.
            WavelengthSlider.Enabled = false;
            pictureBox1.Visible = open;
            InitButton.Visible = !open;
            timer.Enabled = open;

            if (open)
            {
                Text = "Light Source: " + laser.DetailedDeviceName;
                pictureBox1.Image = GetDevicePicture(laser);
            }
            else
            {
                Text = "Light Source Control";

                // In the closed state laser is null, so the SwitchedOnChanged handler does nothing
                // with this reset.
                powerButtonControl1.SwitchedOn = false;
                indicatorControl1.State = IndicatorState.Off;
            }
        }

        /// <summary>
        /// Timer to periodically check the light source status and to change the displayed status
        /// </summary>

        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Any exception while polling, such as a lost device, goes to the catch, which
                // stops the timer first so no further ticks run against the dropped device.
                powerButtonControl1.SwitchedOn = laser.Enabled;

                if (laser.Status == LightSourceStatusFlags.NoError)
                {
                    indicatorControl1.State = IndicatorState.Off;
                }
                else
                {
                    indicatorControl1.State = IndicatorState.Red;
                }
            }
            catch
            {
                timer.Enabled = false;

                laser.Close();
                laser = null;

                LaserIsOpenChanged();
            }
        }

        private void PowerSlider_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (laser != null)
                {
                    // Converts back to device units. With a factor of 1000, a slider value of 1500
                    // µW becomes 1.5. The result is then clamped so float rounding cannot push it
                    // above the device maximum.
                    float power = PowerSlider.Value / PowerDisplayFactor;
                    if (power > laser.MaxOutputPower)
                        power = laser.MaxOutputPower;
                    laser.OutputPower = power;
                }
            }
            catch (Exception ex)
            {
                // The driver is closed and the UI reset before the error is shown, so the message
                // box appears over the closed state.
                timer.Enabled = false;

                CloseDriver();
                MessageBox.Show(ex.Message, "Light source error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void LightSourceControlForm_VisibleChanged(object sender, EventArgs e)
        {
            // Showing the form again re-derives the controls and restarts polling if a device is
            // still open. Hiding only stops polling and leaves the device open.
            if (Visible == true)
            {
                LaserIsOpenChanged();
            }
            else
            {
                timer.Enabled = false;
            }
        }

        private void powerButtonControl1_SwitchedOnChanged(object sender, EventArgs e)
        {
            if (laser != null)
            {
                try
                {
                    // Only InvalidOperationException closes the driver here. Other exceptions are
                    // not caught by this handler.
                    laser.Enabled = powerButtonControl1.SwitchedOn;
                }
                catch (InvalidOperationException ex)
                {
                    timer.Enabled = false;
                    CloseDriver();
                    MessageBox.Show(ex.Message, "Light source error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void powerButtonControl1_Enter(object sender, EventArgs e)
        {
            // Passes focus on, so the power button never keeps keyboard focus and the power slider
            // takes it instead.
            PowerSlider.Focus();
        }
    }
}
