using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.Threading;
using System.IO.Ports;

using RgbDriverKit;

namespace ScienceKit
{
    /// <summary>
    /// A device selection form
    /// </summary>
    public class DeviceSelectForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox PortListBox;
        private System.Windows.Forms.CheckBox ListPortsCheckBox;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.Timer UpdateListTimer;
        private System.Windows.Forms.Button RescanButton;

        private const int WM_DEVICECHANGE = 537; // Interesting device change event was occurred. http://msdn.microsoft.com/en-us/library/aa363480%28VS.85%29.aspx
        private const int DBT_DEVICEARRIVAL = 0x8000; // New device has just been inserted/attached
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004; // Device has been removed
        private const int DBT_DEVNODES_CHANGED = 0x0007; // Device change http://msdn.microsoft.com/en-us/library/aa363212%28v=vs.85%29.aspx

        /// <summary>
        /// array of device class search methods
        /// </summary>
        private System.Reflection.MethodInfo[] searchDevicesMethods;

        /// <summary>
        /// indicates if corresponding device class requires search parameter (automatic/manual search).
        /// </summary>
        private bool[] searchDevicesParameter;

        /// <summary>
        /// the currently open device. If it is open, it is placed at the top of the device list.
        /// </summary>
        private Device currentDevice = null;

        /// <summary>
        /// indicates how many "real" (non-simulated) devices were found.
        /// </summary>
        private int realDevicesFound = 0;

        /// <summary>
        /// all the devices found
        /// </summary>
        private List<Device> devicesList = null;

        /// <summary>
        /// changing the form programmatically? If the updating flag is true,
        /// don't search for new devices.
        /// </summary>
        private bool updating = false;

        /// <summary>
        /// the number of serialports in Serial port list while the last search.
        /// </summary>
        private int numSerialPorts = 0;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            label1 = new Label();
            PortListBox = new ListBox();
            ListPortsCheckBox = new CheckBox();
            OKButton = new Button();
            cancelButton = new Button();
            StatusLabel = new Label();
            UpdateListTimer = new System.Windows.Forms.Timer(components);
            RescanButton = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(9, 37);
            label1.Name = "label1";
            label1.Size = new Size(108, 13);
            label1.TabIndex = 0;
            label1.Text = "Please select device:";
            // 
            // PortListBox
            // 
            PortListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                | AnchorStyles.Left | AnchorStyles.Right;
            PortListBox.FormattingEnabled = true;
            PortListBox.Location = new Point(12, 54);
            PortListBox.Name = "PortListBox";
            PortListBox.Size = new Size(312, 108);
            PortListBox.TabIndex = 1;
            PortListBox.SelectedIndexChanged += new System.EventHandler(this.PortListBox_SelectedIndexChanged);
            PortListBox.DoubleClick += new System.EventHandler(this.PortListBox_DoubleClick);
            // 
            // ListPortsCheckBox
            // 
            ListPortsCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            ListPortsCheckBox.AutoSize = true;
            ListPortsCheckBox.Location = new Point(12, 176);
            ListPortsCheckBox.Name = "ListPortsCheckBox";
            ListPortsCheckBox.Size = new Size(127, 17);
            ListPortsCheckBox.TabIndex = 2;
            ListPortsCheckBox.Text = "Manual port selection";
            ListPortsCheckBox.UseVisualStyleBackColor = true;
            ListPortsCheckBox.CheckedChanged += new System.EventHandler(AutoScanCheckBox_CheckedChanged);
            // 
            // OKButton
            // 
            OKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            OKButton.DialogResult = DialogResult.OK;
            OKButton.Location = new Point(12, 204);
            OKButton.Name = "OKButton";
            OKButton.Size = new Size(75, 23);
            OKButton.TabIndex = 4;
            OKButton.Text = "OK";
            OKButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(93, 204);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 5;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // StatusLabel
            // 
            StatusLabel.AutoSize = true;
            StatusLabel.Location = new Point(9, 12);
            StatusLabel.Name = "StatusLabel";
            StatusLabel.Size = new Size(23, 13);
            StatusLabel.TabIndex = 6;
            StatusLabel.Text = "idle";
            // 
            // UpdateListTimer
            // 
            UpdateListTimer.Interval = 1000;
            UpdateListTimer.Tick += new System.EventHandler(this.UpdateListTimer_Tick);
            // 
            // RescanButton
            // 
            RescanButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            RescanButton.Location = new System.Drawing.Point(249, 204);
            RescanButton.Name = "RescanButton";
            RescanButton.Size = new System.Drawing.Size(75, 23);
            RescanButton.TabIndex = 7;
            RescanButton.Text = "Rescan";
            RescanButton.UseVisualStyleBackColor = true;
            RescanButton.Click += new System.EventHandler(this.RescanButton_Click);
            // 
            // DeviceSelectForm
            // 
            AcceptButton = this.OKButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(336, 236);
            this.Controls.Add(RescanButton);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(cancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(ListPortsCheckBox);
            this.Controls.Add(this.PortListBox);
            this.Controls.Add(this.label1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DeviceSelectForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Open device";
            TopMost = true;
            VisibleChanged += new System.EventHandler(this.DeviceSelectForm_VisibleChanged);
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <c>DeviceSelectForm</c> class.
        /// </summary>
        /// <param name="DeviceClasses">An array of device classes from which devices can be selected. Device
        /// classes must have a <c>SearchDevices</c> static method, either without arguments or with only one
        /// (boolean) argument (by convention called <c>AutoScan</c>).
        /// The methods should return a <c>Device</c> array.</param>
        public DeviceSelectForm(params Type[] DeviceClasses)
        {
            // The flag stays set while device classes are inspected, so that the checkbox handler
            // and WndProc do not start a search before the arrays are filled.
            InitializeComponent();

            updating = true;

            ListPortsCheckBox.Visible = false; // set true when we find one device class with search parameter

            // analyze device classes, find SearchDevices methods, initialize arrays
            searchDevicesMethods = new MethodInfo[DeviceClasses.Length];
            searchDevicesParameter = new bool[DeviceClasses.Length];
            for (int i = 0; i < DeviceClasses.Length; i++)
            {
                // The overload taking a bool is preferred. The parameterless one is used only when
                // it is absent, so a class with both is always called with the AutoScan argument.
                searchDevicesMethods[i] = DeviceClasses[i].GetMethod("SearchDevices", new Type[] { typeof(bool) });
                if (searchDevicesMethods[i] != null)
                {
                    searchDevicesParameter[i] = true;
                    // The manual selection checkbox is shown if at least one class accepts the
                    // search parameter.
                    ListPortsCheckBox.Visible = true;
                }
                else
                {
                    searchDevicesMethods[i] = DeviceClasses[i].GetMethod("SearchDevices", Type.EmptyTypes);
                    if (searchDevicesMethods[i] == null)
                    {
                        // The first class lacking both overloads aborts construction of the whole
                        // form.
                        throw new ArgumentException("Device class does not have a suitable SearchDevices method.");
                    }
                    searchDevicesParameter[i] = false;
                }
            }

            updating = false;
        }

        /// <summary>
        /// Set/get autoscan property. If true, device selector shows only devices that respond without
        /// extra intervention required (such as hitting the Reset button).
        /// </summary>
        public bool AutoScan
        {
            get { return !ListPortsCheckBox.Checked; }
            set
            {
                // Setting Checked raises CheckedChanged, and the flag stops that from starting a
                // search. Callers must call UpdateList themselves. The checkbox means manual mode,
                // hence the inversion.
                updating = true;
                ListPortsCheckBox.Checked = !value;
                updating = false;
            }
        }

        /// <summary>
        /// The title of the selection form
        /// </summary>
        public string WindowTitle
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// The currently open device, listed first when it is open
        /// </summary>
        public Device CurrentDevice
        {
            get { return currentDevice; }
            set { currentDevice = value; }
        }

        /// <summary>
        /// The number of non-simulated devices found during the last search
        /// </summary>
        public int RealDevicesFound
        {
            get { return realDevicesFound; }
            set { realDevicesFound = value; }
        }

        /// <summary>
        /// the device the user selected (or <c>null</c> if the user cancelled)
        /// </summary>
        public Device SelectedDevice
        {
            get
            {
                if (PortListBox.SelectedIndex == -1)
                {
                    return null;
                }
                if (devicesList == null)
                {
                    return null;
                }
                // The list box items are added in the same order as devicesList, so the selected
                // index addresses the matching device.
                return devicesList[PortListBox.SelectedIndex];
            }
        }

        /// <summary>
        /// Searches all available device types for devices. Used internally, don't touch.
        /// </summary>
        public void UpdateList()
        {
            realDevicesFound = 0;

            StatusLabel.Text = "Searching for devices ...";
            // This forces a repaint so the status text is visible before the search blocks the UI
            // thread.
            Update();

            // when search takes a while, show hourglass
            Cursor = Cursors.WaitCursor;
            numSerialPorts = SerialPort.GetPortNames().Length;

            string s;
            int i, j;

            // There are up to two attempts. The first failure waits 500 ms and retries, and the
            // second shows an error. Each attempt starts a fresh list, so devices found before an
            // exception are dropped.
            for (int retryCount = 0; retryCount < 2; retryCount++)
            {
                try
                {
                    devicesList = new List<Device>();
                    for (i = 0; i < searchDevicesMethods.Length; i++)
                    {
                        Device[] devices = null;
                        if (searchDevicesParameter[i])
                        {
                            bool autoScan = !ListPortsCheckBox.Checked; // checked when manual scan was selected!
                            devices = (Device[])searchDevicesMethods[i].Invoke(null, new object[] { autoScan });
                        }
                        else
                        {
                            devices = (Device[])searchDevicesMethods[i].Invoke(null, null);
                        }
                        // A class returning null instead of an array throws here, and that is
                        // handled like any other failed attempt.
                        foreach (Device device in devices)
                        {
                            devicesList.Add(device);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (retryCount == 0) System.Threading.Thread.Sleep(500);
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("An error occured during device search (" + ex.Message + "). " +
                            "You may want to wait a few seconds and try again.", "Error during device search", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    continue;
                }

                // Reached only when every search method returned without throwing.
                break;
            }


            if (currentDevice != null)
            {
                if (currentDevice.IsOpen)
                {
                    // The loop starts at 1 to skip the entry just inserted. Only the first
                    // duplicate is removed.
                    devicesList.Insert(0, currentDevice); // Move currently open device to top of list
                    // delete other occurrences of that device
                    for (j = 1; j < devicesList.Count; j++)
                    {
                        if (devicesList[j].IsSameDeviceAs(currentDevice))
                        {
                            devicesList.RemoveAt(j);
                            break;
                        }
                    }
                }
            }

            PortListBox.Items.Clear();

            for (i = 0; i < devicesList.Count; i++)
            {
                s = devicesList[i].DetailedDeviceName;
                if (devicesList[i].IsOpen) s += " (in use)";
                PortListBox.Items.Add(s);
                // Models whose name starts with "Simulat" are not counted. The count drives both
                // the status text and the automatic selection.
                if (!devicesList[i].ModelName.StartsWith("Simulat")) realDevicesFound++;
            }

            if (realDevicesFound == 0)
            {
                StatusLabel.Text = "No devices found. Please make sure your device is connected.";
            }
            else
            {
                string msg = realDevicesFound.ToString() + " device";
                if (realDevicesFound > 1) msg += 's';
                if (AutoScan)
                {
                    msg += " found.";
                }
                else
                {
                    // In manual mode devices are listed without having responded, so their
                    // presence is not confirmed.
                    msg += " may be present.";
                }
                StatusLabel.Text = msg;
            }

            // With exactly one real device, it is preselected and OK gets focus so Enter accepts
            // it. Otherwise the first open device is preselected if there is one, and focus goes
            // to Cancel.
            if (realDevicesFound == 1)
            {
                for (i = 0; i < devicesList.Count; i++)
                {
                    if (!devicesList[i].ModelName.StartsWith("Simulat"))
                    {
                        PortListBox.SelectedIndex = i;
                        OKButton.Focus();
                        break;
                    }
                }
            }
            else
            {
                cancelButton.Focus();
                PortListBox.SelectedIndex = -1;
                for (i = 0; i < devicesList.Count; i++)
                {
                    if (devicesList[i].IsOpen)
                    {
                        PortListBox.SelectedIndex = i;
                        break;
                    }
                }
            }

            PortListBox.Update(); // make sure selection is visible
            // Setting SelectedIndex to its current value raises no event, so the handler is called
            // directly to keep OK's enabled state in step.
            PortListBox_SelectedIndexChanged(this, EventArgs.Empty);

            this.Cursor = Cursors.Default;
        }

        private void AutoScanCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // This ignores checkbox changes made through the AutoScan setter.
            if (updating) return;
            UpdateList();
        }

        private void PortListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            OKButton.Enabled = (PortListBox.SelectedIndex >= 0);
        }

        private void PortListBox_DoubleClick(object sender, EventArgs e)
        {
            if (PortListBox.SelectedIndex >= 0)
            {
                // Setting DialogResult closes a modally shown form with that result.
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// event handler for windows message. We don't handle much.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // device change int 0007h indicates all devices changed, need rescan
            if ((m.Msg == WM_DEVICECHANGE) && !updating && ((int)m.WParam == DBT_DEVNODES_CHANGED)) // There was change of device.
            {
                Thread.Sleep(30); // take a little time to make the COM port list text box up-to-date.
                // UpdateList can pump messages while its error box is open, and the flag makes a
                // device change arriving then be ignored instead of starting a nested search. Only
                // DBT_DEVNODES_CHANGED triggers a rescan.
                updating = true;
                UpdateList(); //if the serialport list was changed, update the device list.
                updating = false;
            }
            base.WndProc(ref m);
        }

        private void UpdateListTimer_Tick(object sender, EventArgs e)
        {
        }

        private void DeviceSelectForm_VisibleChanged(object sender, EventArgs e)
        {
            UpdateListTimer.Enabled = Visible;
        }

        private void RescanButton_Click(object sender, EventArgs e)
        {
            UpdateList();
        }
    }
}
