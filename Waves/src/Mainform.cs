/*
 * Runs the main spectrometer window. Its fields hold the state that the form's other methods
 * share: the loaded spectra set, the selected driver and its acquisition state, background and
 * reference arrays, tool windows and print settings. The constructor builds the controls, scales
 * status-bar widths to the display DPI, and wires up the spectra-set events, the acquisition timer
 * and assembly resolution. Load then migrates settings on first start, restores saved display
 * options and window geometry, and creates a DeviceNotification for the window handle. Once the
 * form is shown, it reads the command-line arguments, offers firmware updates to devices in
 * bootloader mode, and picks and initializes a spectrometer, which the Device menu can later
 * replace or close.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Management;
using System.Xml.Linq;
using System.Reflection;

using PdfSharp.Pdf;

using ScienceKit;
using SpectrumKit;
using RgbDriverKit;
using DeviceSupport;


namespace Waves
{
  /// <summary>
  /// Implements a Windows based application for controlling spectrometers with
  /// USB or serial port interfaces.
  /// Supports wavelength and intensity calibration, averaging, acquisition
  /// speed control, temperature display, peak detection.
  /// </summary>
  public partial class MainForm : Form
  {
    /// <summary>
    /// Sets the length of pinStateButtons and the size of each half of the pin image tables below.
    /// </summary>
    const int MaxNumIOPins = 5;
    const int WM_DEVICECHANGE = 0x0219;       // window message: change of hardware device
    const int ApplyDataCalibrOffset = 398;

    // *** data declarations *********************************************

    SpectrumKit.SpectraSet dataSet = new SpectraSet();

    /// <summary>
    /// Candidate spectrometer driver types. The second list is the first with VersaPicBoard added
    /// just before the simulated spectrometer.
    /// </summary>
    Type[] SpectrClassesWithoutVersaPic = new Type[] { typeof(Qstick), typeof(NodNanoStick), typeof(RgbSpectrometer), typeof(SwissHandheld), typeof(OceanStsSpectrometer), typeof(OceanUsbSpectrometer), typeof(AvantesSpectrometer), typeof(Tec5Spectrometer), typeof(SpectronicDevicesBoard), typeof(RgbDriverKit.SimulatedSpectrometer) };
    Type[] SpectrClassesWithVersaPic = new Type[] { typeof(Qstick), typeof(NodNanoStick), typeof(RgbSpectrometer), typeof(SwissHandheld), typeof(OceanStsSpectrometer), typeof(OceanUsbSpectrometer), typeof(AvantesSpectrometer), typeof(Tec5Spectrometer), typeof(SpectronicDevicesBoard), typeof(VersaPicBoard), typeof(RgbDriverKit.SimulatedSpectrometer) };

    /// <summary>
    /// Ticks every 25 ms, as set in the constructor, and runs TakeSpecTimer_Tick. As a Windows
    /// Forms timer it fires on the UI thread, so its handler never runs at the same time as other
    /// UI event handlers.
    /// </summary>
    System.Windows.Forms.Timer TakeSpecTimer = new System.Windows.Forms.Timer();

    /// <summary>
    /// The current driver. It may be null or closed, and the Device Setup handler checks for both
    /// before reporting that no spectrometer was found.
    /// </summary>
    RgbDriverKit.Spectrometer Spectr;
    DeviceSelectForm configForm1;
    SpectrumKit.WavelengthData currentDeviceLambdas = null;
    /// <summary>
    /// Background and reference spectra stay null until set, and each array keeps its intensity
    /// unit in the field that follows it.
    /// </summary>
    double[] backgroundSpectrum = null;
    SpectrumKit.IntensityUnits backgroundSpecUnit;
    double[] referenceSpectrum = null;
    SpectrumKit.IntensityUnits referenceSpecUnit;
    StringCollection RecentFiles;
    string WindowTitle = "Waves";

    /// <summary>
    /// Auxiliary tool windows, each null until it is first opened.
    /// </summary>
    ClimateChangeForm climateChangeForm = null;
    LaserControlForm  laserControlForm = null;
    DisplayFWHM displayFWHM = null;
    PeakHeightAdjustmentTool peakHeightTool = null;
    ColorimetryDetailsForm colorimetryDetails = null;
    HistogramForm histogramForm = null;
    PeakSliderForm peakSliders = null;
    LightSourceControlForm lightSourceControl = null;
    DisplayHistory displayHistory = null;
    NoiseAnalysisForm noiseAnalysis = null;
    PeakShapeDiagramForm peakShapeDiagram = null;
    AuxInterfaceForm auxInterfaceForm = null;
    Form evaluationPluginForm = null;
    Form measurementPluginForm = null;
    private int SpectraTakenSinceExposureChange = 0;
    bool autosaveSpectra = false;
    string autosaveFolderPath = "";

    /// <summary>
    /// Indices 0 to 4 hold the low-state images for pins 0 to 4, and indices 5 to 9 the high-state
    /// ones, so the high image of pin p is at p + MaxNumIOPins. At load, each entry is replaced by
    /// the file at the same index in pinStateImageFilenames, if that file exists.
    /// </summary>
    Image[] pinStateImages = new Image[] { Waves.Properties.Resources.Pin0low, Waves.Properties.Resources.Pin1low, Waves.Properties.Resources.Pin2low, Waves.Properties.Resources.Pin3low, Waves.Properties.Resources.Pin4low,
                                           Waves.Properties.Resources.Pin0high, Waves.Properties.Resources.Pin1high, Waves.Properties.Resources.Pin2high, Waves.Properties.Resources.Pin3high, Waves.Properties.Resources.Pin4high };
    string[] pinStateImageFilenames = new string[] { "Pin0Low.png", "Pin1low.png", "Pin2low.png", "Pin3low.png", "Pin4low.png",
                                                     "Pin0High.png", "Pin1High.png", "Pin2High.png", "Pin3High.png", "Pin4High.png" };

    /// <summary>
    /// Filled in the constructor from the five Pin*StateButton controls, so that pins can be
    /// handled by index 0 to 4.
    /// </summary>
    ToolStripButton[] pinStateButtons = new ToolStripButton[MaxNumIOPins];

    DeviceNotification deviceNotification;
    /// <summary>
    /// Starts at the 96 DPI baseline and is overwritten with the measured vertical DPI, rounded to
    /// the nearest integer, in the constructor.
    /// </summary>
    int dpi = 96;

    /// <summary>
    /// Set only when the FirstProgramStart setting was still true at load. Shown uses it to open
    /// the About box and possibly the welcome message.
    /// </summary>
    bool firstStart;

    CustomLightSourceControl customLightSourceControl = null;

    System.Drawing.Printing.PrintDocument printDoc = null;
    System.Drawing.Printing.PageSettings pgSettings = null;
    System.Drawing.Printing.PrinterSettings prtSettings = null;
    bool UserNotifiedAboutWatermark = false;

    /// <summary>
    /// Acquisition starts in the NoDriver state, since no device is opened until the form has been
    /// shown.
    /// </summary>
    AcquisitionState acquState = AcquisitionState.NoDriver;

    MainForm.TriggerModes triggerMode;

    float PendingExpTime = -1;      // no pending changes in exposure settings...
    int PendingAveraging = -1;      // ...or averaging

    Spectrum PendingData;
    bool SkipNextTimerEvent = false;

    string statusdisplaytext = "...";
    bool DoNotReenter = false;
    bool uncheckPreviousSpectrum = false;
    int exposureBadCount;
    DateTime ExpStartTime;
    DateTime ExpSeriesStartTime;
    bool UserWarnedAboutTemperature = false;
    bool UserWarnedAboutOutputDuringExposure = false;

    System.Reflection.PropertyInfo evaluationSpectrumProperty;
    System.Reflection.PropertyInfo evaluationUserDataProperty;
    System.Reflection.PropertyInfo measurementSpectrometerProperty;
    System.Reflection.PropertyInfo measurementDataSetProperty;


    // *** controls ******************************************************

    private System.ComponentModel.IContainer components;
    private MenuStrip menuStrip1;
    private ToolStrip toolStrip1;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel DeviceStatusLabel;
    private ToolStripMenuItem fileToolStripMenuItem;
    private ToolStripMenuItem openSpectrumMainMenu;
    private ToolStripMenuItem saveSingleSpectrumMainMenu;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripMenuItem exitToolStripMenuItem;
    private ToolStripMenuItem acqusitionToolStripMenuItem;
    private ToolStripMenuItem optionsToolStripMenuItem;
    private ToolStripMenuItem singleShotMainMenu;
    private ToolStripMenuItem startMainMenu;
    private ToolStripMenuItem stopMainMenu;
    private ToolStripMenuItem analysisToolStripMenuItem;
    private ToolStripMenuItem helpToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem2;
    private DisplaySpectrum displaySpectrum1;
    private ToolStripMenuItem specialToolStripMenuItem;
    private ToolStripButton runOnceButton;
    private ToolStripButton runButton;
    private ToolStripButton stopButton;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripLabel ExpTimeLabel;
    private ToolStripStatusLabel AcquStatusLabel;
    private ToolStripButton openButton;
    private ToolStripButton saveAsButton;
    private ToolStripSeparator toolStripSeparator2;
    private ListPropertiesControl listPropertiesControl1;
    private ToolStripMenuItem toolsToolStripMenuItem;
    private ToolStripLabel ExpAvgLabel;
    private ToolStripComboBox ExpModeComboBox;
    private ToolStripLabel label1;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripLabel toolStripLabel5;
    private ToolStripComboBox TriggerModeComboBox;
    private ToolStripStatusLabel DebugStatusLabel;
    private ToolStripMenuItem saveAllSpectraAsMainMenu;
    private ToolStripMenuItem addSpectrumFileMainMenu;
    private ToolStripMenuItem differentiateMainMenu;
    private ToolStripMenuItem printMainMenu;
    private ToolStripSeparator toolStripMenuItem4;
    private ToolStripMenuItem normalizeMainMenu;
    private ToolStripMenuItem aboutMainMenu;
    private ToolStripMenuItem openRecentFileToolStripMenuItem;
    private ToolStripMenuItem exportDiagramToolStripMenuItem;
    private ToolStripMenuItem noneToolStripMenuItem;
    private ToolStripMenuItem arithmeticsMainMenu;
    private ToolStripMenuItem adjustOffsetMainMenu;
    private ToolStripMenuItem exportPeaksToolStripMenuItem;
    private ToolStripMenuItem saveAllSpectraMainMenu;
    private ScienceKit.FloatToolStripTextBox TotalTimeTextBox;
    private ScienceKit.IntToolStripTextBox TempAvgToolStripBox;
    private ToolStripButton keepAllToolStripButton;
    private ToolStripMenuItem applySmoothingMainMenu;
    private ToolStripSeparator toolStripMenuItem8;
    private ToolStripMenuItem readRawDataToolStripMenuItem;
    private ToolStripMenuItem measureExposureTimeSeriesToolStripMenuItem;
    private ToolStripProgressBar AcquProgressBar;
    private ToolStripLabel TotalTimeUnitLabel;
    private ToolStripLabel TotalTimeLabel;
    private ScienceKit.FloatToolStripTextBox ExpTimeTextBox;
    private ToolStripLabel ExpTimeUnitLabel;
    private ToolStripLabel MaxTimeLabel;
    private ScienceKit.FloatToolStripTextBox MaxTimeTextBox;
    private ToolStripLabel MaxTimeUnitLabel;
    private ToolStripMenuItem peakFinderParametersMainMenu;
    private ToolStripMenuItem duplicateMainMenu;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripSeparator toolStripSeparator5;
    private ToolStripMenuItem showHistogramMainMenu;
    private ToolStripSeparator toolStripMenuItem6;
    private ToolStripButton CalibrMeasToolStripButton;
    private ToolStripButton UseBackSpecToolStripButton;
    private ToolStripButton UseRefSpecToolStripButton;
    private ToolStripButton TakeBackSpecButton;
    private ToolStripButton TakeRefSpecButton;
    private ToolStripLabel toolStripLabel1;
    private ScienceKit.FloatToolStripTextBox TriggerIntervalFloatTextBox;
    private ToolStripLabel toolStripLabel2;
    private ScienceKit.FloatToolStripTextBox StopAfterFloatTextBox;
    private ToolStripLabel toolStripLabel3;
    private ToolStripMenuItem technicalSupportMainMenu;
    private ToolStripMenuItem UpdateCheckMainMenu;
    private ToolStripMenuItem systemInformationMainMenu;
    private ToolStripSeparator toolStripMenuItem9;
    private ToolStripMenuItem showHistoryMainMenu;
    private ToolStripMenuItem showLoupeToolStripMenuItem;
    private ToolStripMenuItem showFWHMMainMenu;
    private ToolStripMenuItem showPeakHeightAdjustmentToolMainMenu;
    private ToolStripMenuItem calibrationToolStripMenuItem;
    private ToolStripMenuItem calibrateWavelengthsMainMenu;
    private ToolStripMenuItem calibrateCCDDarkMainMenu;
    private ToolStripMenuItem calibrateSensitivityMainMenu;
    private ToolStripMenuItem calibratePowerMainMenu;
    private ToolStripMenuItem correctBaselineToolStripMenuItem;
    private ToolStripMenuItem NormalBaselineMainMenu;
    private ToolStripMenuItem StrongBaselineMainMenu;
    private ToolStripMenuItem selectProcessingStepsMainMenu;
    private ToolStripMenuItem productionToolStripMenuItem;
    private ToolStripMenuItem noiseAnalysisMainMenu;
    private ToolStripMenuItem climateChangeMainMenu;
    private ToolStripSeparator toolStripMenuItem7;
    private ToolStripMenuItem laserControlMainMenu;
    private ToolStripMenuItem testDeviceMemoryToolStripMenuItem;
    private ToolStripMenuItem deviceToolStripMenuItem;
    private ToolStripMenuItem deviceSetupToolStripMenuItem;
    private ToolStripMenuItem showDevicePropertiesToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem3;
    private ToolStripMenuItem lightSourceControlMainMenu;
    private ToolStripMenuItem togglePin0PulsedOutputToolStripMenuItem;
    private ToolStripMenuItem deviceConfigurationMainMenu;
    private ToolStripMenuItem addCalibrationDataToSpectrumListToolStripMenuItem;
    private ToolStripMenuItem LoadDarkSpectraMainMenu;
    private ToolStripMenuItem AddSensitivityToSpectrumMainMenu;
    private ToolStripMenuItem autosaveAllAcquiredSpectraMainMenu;
    private ToolStripSeparator toolStripSeparator6;
    private ToolStripButton Pin0StateButton;
    private ToolStripButton Pin1StateButton;
    private ToolStripButton Pin3StateButton;
    private ToolStripButton Pin2StateButton;
    private ToolStripButton Pin4StateButton;
    private System.Windows.Forms.Timer PinStateButtonUpdateTimer;
    private ToolStripSeparator toolStripMenuItem10;
    private ToolStripMenuItem NewWavelengthScaleMainMenu;
    private ToolStripMenuItem adjustWavelengthsMainMenu;
    private ToolStripMenuItem toolStripMenuItem11;
    private ToolStripSeparator toolStripMenuItem12;
    private ToolStripMenuItem clearAllMainMenu;
    private ToolStripSeparator toolStripMenuItem13;
    private ToolStripMenuItem keepSpectrumMainMenu;
    private ToolStripMenuItem peakShapeDiagramMainMenu;
    private ToolStripMenuItem CalibrateNonlinearityMainMenu;
    private ToolStripMenuItem addSensitivitySmoothingToSpectrumListMainMenu;
    private ToolStripMenuItem photonTransferCurveMainMenu;
    private ToolStripMenuItem auxiliaryInterfaceMainMenu;
    private ToolStripMenuItem customEvaluationMainMenu;
    private ToolStripMenuItem noneToolStripMenuItem1;
    private ToolStripMenuItem CustomMeasurementMainMenu;
    private ToolStripSeparator toolStripMenuItem15;
    private ToolStripSeparator toolStripMenuItem14;
    private ToolStripMenuItem fileImportLogMainMenu;
    private ToolStripSeparator toolStripMenuItem16;
    private ToolStripMenuItem measureTemporalNoiseMainMenu;
    private ToolStripMenuItem UserDataMainMenu;
    private ToolStripMenuItem LoadUserDataMainMenu;
    private ToolStripMenuItem SaveUserDataMainMenu;
    private ToolStripMenuItem closeDeviceMainMenu;
    private ToolStripMenuItem adjustOffsetForAllSpectraToolStripMenuItem;
    private ToolStripMenuItem normalizeAllSpectraToolStripMenuItem;
    private ToolStripMenuItem normalizeAllMaximumMainMenu;
    private ToolStripMenuItem normalizeAllAverageMainMenu;
    private ToolStripMenuItem normalizeAllAverageSelectionMainMenu;
    private ToolStripButton justSaveButton;
    private ToolStripMenuItem setWavelengthRangeMainMenu;
    private ToolStripMenuItem AdjustOffsetAutoMainMenu;
    private ToolStripMenuItem AdjustOffsetSelectionMainMenu;
    private ToolStripMenuItem customLightSourceControlMainMenu;
    private ToolStripMenuItem LoadSensitivityFileMainMenu;
    private ToolStripMenuItem addReferenceSpectraToolStripMenuItem;
    private ToolStripMenuItem AddWavelengthCalLinesMainMenu;
    private ToolStripMenuItem AddColorimetrySpectrMainMenu;
    private ToolStripMenuItem AddStandardIlluminantsMainMenu;
    private ToolStripMenuItem blackBodySpectrumMainMenu;
    private ToolStripMenuItem fitBlackBodySpectrumMainMenu;
    private ToolStripMenuItem AddluminosityFunctionsMainMenu;
    private ToolStripSeparator toolStripMenuItem17;
    private ToolStripButton ConnectButton;
    private ToolStripMenuItem binningParametersMainMenu;
    private ToolStripMenuItem noPluginFoundToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem18;
    private ToolStripMenuItem testMeasurementToolStripMenuItem;
    private ToolStripMenuItem customConfigurationMainMenu;
    private ToolStripMenuItem noPluginFoundToolStripMenuItem1;
    private ToolStripMenuItem toggleAllPinsMainMenu;
    private ToolStripMenuItem AddAverageMainMenu;
    private ToolStripMenuItem AddAverageAllMainMenu;
    private ToolStripMenuItem AddAverageVisibleMainMenu;
    private ToolStripSeparator toolStripMenuItem5;
    private ToolStripMenuItem FaqMainMenu;
    private ToolStripMenuItem robotControlMainMenu;
    private ToolStripMenuItem AddCustomIlluminantDMainMenu;
    private ToolStripMenuItem addCriTcsMainMenu;
    private ToolStripMenuItem fastSpectrumSeriesMainMenu;
    private ToolStripMenuItem calibrateWavelengths2ToolStripMenuItem;
    private ToolStripMenuItem temperatureControlMainMenu;
    private ToolStripMenuItem normalizeAllByValueMainMenu;


    // *** Windows Form initialization and termination routines **********


    /// <summary>
    /// Constructor
    /// </summary>
    public MainForm()
    {
      // Must run first, because every statement after it touches controls that it creates.
      InitializeComponent();

      // In the designer, the DPI scaling, event wiring and assembly-resolve hook are all skipped.
      if (this.DesignMode)
        return;

      // adjust control sizes to accomodate for font size and
      // accomodate high resolution displays
      using (Graphics gDummy = this.CreateGraphics())
        dpi = (int)(gDummy.DpiY+0.5f);

      // Widths are multiplied before dividing so that integer division loses as little as
      // possible. At 120 DPI, for example, the acquisition label becomes 226 * 120 / 96 = 27120 /
      // 96 = 282 pixels, with the fraction truncated.
      if (dpi != 96)
      {
        DeviceStatusLabel.Width = 300 * dpi / 96;
        AcquStatusLabel.Width = 226 * dpi / 96;
        AcquProgressBar.Width = 200 * dpi / 96;
      }

      this.Text = WindowTitle;

      // Starts with the first trigger mode selected.
      TriggerModeComboBox.SelectedIndex = 0;

      // Both SomethingChanged and LastItemChanged go to the same handler, so a change to the last
      // spectrum refreshes the window like any other change.
      dataSet.SomethingChanged += new EventHandler(dataSet_SomethingChanged);
      dataSet.LastItemChanged += new EventHandler(dataSet_SomethingChanged);
      dataSet.SelectedIndexChanged += new EventHandler(dataSet_SelectedIndexChanged);
      dataSet.SelectionChanged += new EventHandler(dataSet_SelectionChanged);
      dataSet.CheckedChanged += new EventHandler(dataSet_CheckedChanged);
      dataSet.ModifiedChanged += new EventHandler(dataSet_ModifiedChanged);

      // The interval is only set here; the timer is not started in the constructor.
      TakeSpecTimer.Interval = 25;
      TakeSpecTimer.Tick += new EventHandler(TakeSpecTimer_Tick);

      pinStateButtons[0] = Pin0StateButton;
      pinStateButtons[1] = Pin1StateButton;
      pinStateButtons[2] = Pin2StateButton;
      pinStateButtons[3] = Pin3StateButton;
      pinStateButtons[4] = Pin4StateButton;

      // Registered in the constructor so that it is already active when InitPlugins runs during
      // Load. The runtime calls it only for assemblies it cannot locate by itself.
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(PluginAssemblyResolve);
    }


    private void MainForm_Load(object sender, EventArgs e)
    {
      // The first-start block runs once. Upgrade pulls in previously stored user settings, and the
      // flag is then cleared and saved at once so the migration is not repeated.
      if (Waves.Properties.Settings.Default.FirstProgramStart)
      {
        Properties.Settings.Default.Upgrade();
        // A ReferenceWhite below 10 is read as an index into illumMapping and rewritten as 10 plus
        // the Illuminant value. For example, a stored 4 selects D65 and becomes 10 +
        // (int)Illuminant.D65. Values of 10 or more are left unchanged.
        if (Properties.Settings.Default.ReferenceWhite < 10)
        {
          Illuminant[] illumMapping = { Illuminant.None, Illuminant.C, Illuminant.D50, Illuminant.D55, Illuminant.D65, Illuminant.D75, Illuminant.A };
          Properties.Settings.Default.ReferenceWhite = 10 + (int)illumMapping[Properties.Settings.Default.ReferenceWhite];
        }
        Waves.Properties.Settings.Default.FirstProgramStart = false;
        Waves.Properties.Settings.Default.Save();
        firstStart = true;
      }

      // load pin state indicator images from files (if present)
      string dirpath = Application.StartupPath;
      // Makes sure the startup path ends in a directory separator before file names are appended
      // to it.
      if (dirpath[dirpath.Length - 1] != Path.DirectorySeparatorChar)
        dirpath += Path.DirectorySeparatorChar;
      // Each embedded pin image is replaced only when a file of the matching name exists next to
      // the executable. Missing files leave the resource image in place.
      for (int i = 0; i < pinStateImageFilenames.Length; i++)
        if (File.Exists(dirpath + pinStateImageFilenames[i]))
          pinStateImages[i] = Image.FromFile(dirpath + pinStateImageFilenames[i]);

      LoadRecentFiles();

      // Restores the exposure mode and the peak, peak-width and smoothing display options saved by
      // an earlier session.
      ExpModeComboBox.SelectedIndex = Properties.Settings.Default.LastExposureMode;
      displaySpectrum1.showPeaksCheckBox.Checked = Properties.Settings.Default.LastDisplayPeaks;
      displaySpectrum1.showPeakWidthsCheckBox.Checked = Properties.Settings.Default.LastDisplayPeakWidths;
      displaySpectrum1.SmoothingNumericUpDown.Value = Properties.Settings.Default.LastDisplaySmoothing;

      // Calls the change handler once by hand, so the window reflects the empty set, before the
      // set is attached to the diagram and the property list.
      dataSet_SomethingChanged(this, EventArgs.Empty);
      displaySpectrum1.DataSet = dataSet;
      listPropertiesControl1.DataSet = dataSet;
      // These refresh calls run during Load, before Shown, which is where InitializeDriver is
      // first called in this file.
      DriverChanged();
      UpdateSettings();
      UpdateAcquProgressBar();
      BackRefSpecChanged();

      InitPrinter();
      InitPlugins();
      
      
      // Saved geometry is used only if the saved position plus size fits inside the working area's
      // width and height. For example, X = 1500 with width 800 on a 1920-pixel-wide area gives
      // 2300 > 1920, so the window is centred at 790 x 590 instead.
      Point newPos = Waves.Properties.Settings.Default.WindowLocation;
      if (((newPos.X + Waves.Properties.Settings.Default.WindowSize.Width <= Screen.GetWorkingArea(this).Width) &&
           (Waves.Properties.Settings.Default.WindowLocation.Y + Waves.Properties.Settings.Default.WindowSize.Height <= Screen.GetWorkingArea(this).Height)))
      {
        StartPosition = FormStartPosition.Manual;
        Size = Waves.Properties.Settings.Default.WindowSize;
        Location = Waves.Properties.Settings.Default.WindowLocation;
      }
      else
      {
        StartPosition = FormStartPosition.CenterScreen;
        Size = new Size(790, 590);
      }
      // A minimized state is never restored, so the program does not start hidden in the taskbar.
      if (Waves.Properties.Settings.Default.WindowState != FormWindowState.Minimized)
        WindowState = Waves.Properties.Settings.Default.WindowState;

      // Created last in Load, once the window handle exists, because it is built from Handle.
      deviceNotification = new ScienceKit.DeviceNotification(Handle, Guid.Empty, true);
    }


    private void MainForm_Shown(object sender, EventArgs e)
    {
      // args[0] is the executable path, so parsing starts at index 1.
      string[] args = Environment.GetCommandLineArgs();
      string filename = "";
      for (int i = 1; i < args.Length; i++)
      {
        string arg = args[i].ToLower();
        // The switch is compared in lower case, so "-SayHi" also matches. The file check uses the
        // argument as typed.
        if (arg == "-sayhi")
        {
          MessageBox.Show("Hi!");
        }
        else if (File.Exists(args[i]) && (filename == ""))
        {
          filename = args[i];
        }
        else
        {
          MessageBox.Show("Unknown command line parameter: " + Environment.NewLine + args[i],
                          "Error parsing command line", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      // The file is opened only after every argument has been parsed, so messages about bad
      // arguments come first.
      if (filename != "")
      {
        this.OpenSpectrumUI(filename);
      }

      // Forces a repaint before the bootloader search and the dialogs that may block below.
      Update();

      if (firstStart)
        aboutMainMenu_Click(this, EventArgs.Empty);

      // find and update devices with actived bootloader
      QstickBootloader[] devs = QstickBootloader.SearchDevices();
      // Only the first device found in bootloader mode is offered an update. The wizard gets false
      // for a NodNano device and true for every other type, and the device is closed once the
      // wizard ends.
      if (devs.Length > 0)
      {
        DialogResult result = MessageBox.Show("A device with active bootloader was found (" + devs[0].ModelName + "). Do you want to write a new firmware to the device?", "Firmware Update", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (result == DialogResult.Yes)
          using (DeviceUpdateWizard wizard = new DeviceUpdateWizard(devs[0], (devs[0].Type == DeviceType.NodNano) ? false : true))
          {
            wizard.ShowDialog();
            wizard.Device.Close();
          }
      }

      // A device that is already selected is initialized without showing the dialog. Otherwise, if
      // the title no longer equals the WindowTitle set in the constructor, the selection is
      // skipped. In all remaining cases the selection dialog is shown.
      configForm1.UpdateList();
      if (configForm1.SelectedDevice != null)
      {
        InitializeDriver(configForm1.SelectedDevice as RgbDriverKit.Spectrometer);
      }
      else if (this.Text != WindowTitle)
      {
        DeviceStatusLabel.Text = "Initialization skipped";
      }
      // start device selection
      else
      {
        // The welcome hint appears only on first start, and only when no real device was detected.
        if ((configForm1.RealDevicesFound == 0) && firstStart)
        {
          MessageBox.Show("Welcome to Waves" + '!' + Environment.NewLine + Environment.NewLine +
                          "If you have a spectrometer, please connect it now and wait a few seconds for the driver to be installed.",
                          "Welcome", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        // Cancelling the dialog leaves the program without a driver and says so in the status bar.
        if (configForm1.ShowDialog() == DialogResult.OK)
          InitializeDriver(configForm1.SelectedDevice as RgbDriverKit.Spectrometer);
        else
          DeviceStatusLabel.Text = "No spectrometer found";
      }
    }


    /// <summary>
    /// Hands the current driver, possibly null, to the dialog and refreshes the device list before
    /// showing it.
    /// </summary>
    private void deviceSetupToolStripMenuItem_Click(object sender, EventArgs e)
    {
      configForm1.CurrentDevice = Spectr;
      configForm1.UpdateList();
      if (configForm1.ShowDialog() == DialogResult.OK)
        InitializeDriver(configForm1.SelectedDevice as RgbDriverKit.Spectrometer);
      else if (((Spectr == null) || !Spectr.IsOpen))
        DeviceStatusLabel.Text = "No spectrometer found";
    }


    /// <summary>
    /// Closing is left entirely to CloseDriver. Device Setup can open a device again afterwards.
    /// </summary>
    private void closeDeviceMainMenu_Click(object sender, EventArgs e)
    {
      CloseDriver();
    }
  }
}
