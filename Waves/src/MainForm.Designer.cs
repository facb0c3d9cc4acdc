namespace Waves
{
    partial class MainForm
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.DeviceStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openSpectrumMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.saveSingleSpectrumMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.acqusitionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.singleShotMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.startMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.stopMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.analysisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.displaySpectrum1 = new DisplaySpectrum();
            this.specialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runOnceButton = new System.Windows.Forms.ToolStripButton();
            this.runButton = new System.Windows.Forms.ToolStripButton();
            this.stopButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ExpTimeLabel = new System.Windows.Forms.ToolStripLabel();
            this.AcquStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.openButton = new System.Windows.Forms.ToolStripButton();
            this.saveAsButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.listPropertiesControl1 = new ListPropertiesControl();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ExpAvgLabel = new System.Windows.Forms.ToolStripLabel();
            this.ExpModeComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.label1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            this.TriggerModeComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.DebugStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.saveAllSpectraAsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.addSpectrumFileMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.differentiateMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.printMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.normalizeMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.openRecentFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportDiagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.noneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.arithmeticsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.adjustOffsetMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.exportPeaksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAllSpectraMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.TotalTimeTextBox = new ScienceKit.FloatToolStripTextBox();
            this.TempAvgToolStripBox = new ScienceKit.IntToolStripTextBox();
            this.keepAllToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.applySmoothingMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            this.readRawDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.measureExposureTimeSeriesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AcquProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.TotalTimeUnitLabel = new System.Windows.Forms.ToolStripLabel();
            this.TotalTimeLabel = new System.Windows.Forms.ToolStripLabel();
            this.ExpTimeTextBox = new ScienceKit.FloatToolStripTextBox();
            this.ExpTimeUnitLabel = new System.Windows.Forms.ToolStripLabel();
            this.MaxTimeLabel = new System.Windows.Forms.ToolStripLabel();
            this.MaxTimeTextBox = new ScienceKit.FloatToolStripTextBox();
            this.MaxTimeUnitLabel = new System.Windows.Forms.ToolStripLabel();
            this.peakFinderParametersMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.duplicateMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.showHistogramMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.CalibrMeasToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.UseBackSpecToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.UseRefSpecToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.TakeBackSpecButton = new System.Windows.Forms.ToolStripButton();
            this.TakeRefSpecButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.TriggerIntervalFloatTextBox = new ScienceKit.FloatToolStripTextBox();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.StopAfterFloatTextBox = new ScienceKit.FloatToolStripTextBox();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.technicalSupportMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.UpdateCheckMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.systemInformationMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
            this.showHistoryMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.showLoupeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showFWHMMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.showPeakHeightAdjustmentToolMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.calibrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.calibrateWavelengthsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.calibrateCCDDarkMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.calibrateSensitivityMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.calibratePowerMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.correctBaselineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.NormalBaselineMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.StrongBaselineMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.selectProcessingStepsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.productionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.noiseAnalysisMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.climateChangeMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.laserControlMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.testDeviceMemoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceSetupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showDevicePropertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.lightSourceControlMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.togglePin0PulsedOutputToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceConfigurationMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.addCalibrationDataToSpectrumListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.LoadDarkSpectraMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AddSensitivityToSpectrumMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.autosaveAllAcquiredSpectraMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.Pin0StateButton = new System.Windows.Forms.ToolStripButton();
            this.Pin1StateButton = new System.Windows.Forms.ToolStripButton();
            this.Pin3StateButton = new System.Windows.Forms.ToolStripButton();
            this.Pin2StateButton = new System.Windows.Forms.ToolStripButton();
            this.Pin4StateButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.NewWavelengthScaleMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.adjustWavelengthsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
            this.clearAllMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
            this.keepSpectrumMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.peakShapeDiagramMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.CalibrateNonlinearityMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.addSensitivitySmoothingToSpectrumListMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.photonTransferCurveMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.auxiliaryInterfaceMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.customEvaluationMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.noneToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.CustomMeasurementMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem15 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripSeparator();
            this.fileImportLogMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem16 = new System.Windows.Forms.ToolStripSeparator();
            this.measureTemporalNoiseMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.UserDataMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.LoadUserDataMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveUserDataMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.closeDeviceMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.adjustOffsetForAllSpectraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.normalizeAllSpectraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.normalizeAllMaximumMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.normalizeAllAverageMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.normalizeAllAverageSelectionMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.justSaveButton = new System.Windows.Forms.ToolStripButton();
            this.setWavelengthRangeMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AdjustOffsetAutoMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AdjustOffsetSelectionMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.customLightSourceControlMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.LoadSensitivityFileMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.addReferenceSpectraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AddWavelengthCalLinesMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AddColorimetrySpectrMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AddStandardIlluminantsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.blackBodySpectrumMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.fitBlackBodySpectrumMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AddluminosityFunctionsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem17 = new System.Windows.Forms.ToolStripSeparator();
            this.ConnectButton = new System.Windows.Forms.ToolStripButton();
            this.binningParametersMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.noPluginFoundToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem18 = new System.Windows.Forms.ToolStripSeparator();
            this.testMeasurementToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.customConfigurationMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.noPluginFoundToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleAllPinsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AddAverageMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AddAverageAllMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AddAverageVisibleMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.FaqMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.robotControlMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.AddCustomIlluminantDMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.addCriTcsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.fastSpectrumSeriesMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.calibrateWavelengths2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.temperatureControlMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.normalizeAllByValueMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.showColorimetryDetailsMainMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.PinStateButtonUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.acqusitionToolStripMenuItem,
            this.analysisToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.calibrationToolStripMenuItem,
            this.deviceToolStripMenuItem,
            this.specialToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            // 
            // File menu
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openSpectrumMainMenu,
            this.openRecentFileToolStripMenuItem,
            this.addSpectrumFileMainMenu,
            this.toolStripMenuItem1,
            this.saveAllSpectraMainMenu,
            this.saveAllSpectraAsMainMenu,
            this.saveSingleSpectrumMainMenu,
            this.toolStripMenuItem2,
            this.exportDiagramToolStripMenuItem,
            this.exportPeaksToolStripMenuItem,
            this.printMainMenu,
            this.toolStripMenuItem4,
            this.fileImportLogMainMenu,
            this.toolStripMenuItem8,
            this.clearAllMainMenu,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Text = "&File";
            this.openSpectrumMainMenu.Image = global::Waves.Properties.Resources.Open;
            this.openSpectrumMainMenu.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openSpectrumMainMenu.Text = "&Open...";
            this.openSpectrumMainMenu.Click += new System.EventHandler(this.openSpectrumMainMenu_Click);
            this.openRecentFileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem});
            this.openRecentFileToolStripMenuItem.Text = "Open &Recent";
            this.openRecentFileToolStripMenuItem.DropDownOpening += new System.EventHandler(this.openRecentFileToolStripMenuItem_DropDownOpening);
            this.openRecentFileToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.openRecentFileToolStripMenuItem_DropDownItemClicked);
            this.noneToolStripMenuItem.Enabled = false;
            this.noneToolStripMenuItem.Text = "none";
            this.addSpectrumFileMainMenu.Text = "&Add Spectrum File...";
            this.addSpectrumFileMainMenu.Click += new System.EventHandler(this.addSpectrumFileMainMenu_Click);
            this.saveAllSpectraMainMenu.Image = global::Waves.Properties.Resources.Save;
            this.saveAllSpectraMainMenu.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveAllSpectraMainMenu.Text = "Save Spectra";
            this.saveAllSpectraMainMenu.Click += new System.EventHandler(this.saveAllSpectraMainMenu_Click);
            this.saveAllSpectraAsMainMenu.Image = global::Waves.Properties.Resources.Save_as;
            this.saveAllSpectraAsMainMenu.Text = "Save Spectra as...";
            this.saveAllSpectraAsMainMenu.Click += new System.EventHandler(this.saveAllSpectraAsMainMenu_Click);
            this.saveSingleSpectrumMainMenu.Text = "Save Se&lected Spectrum...";
            this.saveSingleSpectrumMainMenu.Click += new System.EventHandler(this.saveSingleSpectrumMainMenu_Click);
            this.exportDiagramToolStripMenuItem.Text = "&Export Diagram...";
            this.exportDiagramToolStripMenuItem.Click += new System.EventHandler(this.exportDiagramToolStripMenuItem_Click);
            this.exportPeaksToolStripMenuItem.Text = "Export &Peaks...";
            this.exportPeaksToolStripMenuItem.Click += new System.EventHandler(this.exportPeaksToolStripMenuItem_Click);
            this.printMainMenu.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
            this.printMainMenu.Text = "&Print...";
            this.printMainMenu.Click += new System.EventHandler(this.printMainMenu_Click);
            this.fileImportLogMainMenu.Text = "File &Import Log";
            this.fileImportLogMainMenu.Click += new System.EventHandler(this.fileImportLogMainMenu_Click);
            this.clearAllMainMenu.Text = "&Clear All";
            this.clearAllMainMenu.Click += new System.EventHandler(this.clearAllMainMenu_Click);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // Acquisition menu
            // 
            this.acqusitionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.singleShotMainMenu,
            this.startMainMenu,
            this.stopMainMenu,
            this.keepSpectrumMainMenu,
            this.toolStripMenuItem6,
            this.autosaveAllAcquiredSpectraMainMenu,
            this.readRawDataToolStripMenuItem,
            this.toolStripMenuItem9,
            this.measureExposureTimeSeriesToolStripMenuItem,
            this.fastSpectrumSeriesMainMenu,
            this.CustomMeasurementMainMenu});
            this.acqusitionToolStripMenuItem.Text = "&Acquisition";
            this.singleShotMainMenu.Image = global::Waves.Properties.Resources.RunOnce;
            this.singleShotMainMenu.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.singleShotMainMenu.Text = "&Single Shot";
            this.singleShotMainMenu.Click += new System.EventHandler(this.singleShotMainMenu_Click);
            this.startMainMenu.Image = global::Waves.Properties.Resources.Run;
            this.startMainMenu.ShortcutKeys = System.Windows.Forms.Keys.F6;
            this.startMainMenu.Text = "&Continuous";
            this.startMainMenu.Click += new System.EventHandler(this.startMainMenu_Click);
            this.stopMainMenu.Image = global::Waves.Properties.Resources.Stop;
            this.stopMainMenu.ShortcutKeys = System.Windows.Forms.Keys.F7;
            this.stopMainMenu.Text = "S&top";
            this.stopMainMenu.Click += new System.EventHandler(this.stopMainMenu_Click);
            this.keepSpectrumMainMenu.Text = "&Keep Current Spectrum";
            this.keepSpectrumMainMenu.Click += new System.EventHandler(this.keepSpectrumMainMenu_Click);
            this.autosaveAllAcquiredSpectraMainMenu.CheckOnClick = true;
            this.autosaveAllAcquiredSpectraMainMenu.Text = "&Autosave All Acquired Spectra...";
            this.autosaveAllAcquiredSpectraMainMenu.Click += new System.EventHandler(this.autosaveAllAcquiredSpectraMainMenu_Click);
            this.readRawDataToolStripMenuItem.CheckOnClick = true;
            this.readRawDataToolStripMenuItem.Text = "Read &Raw Data";
            this.readRawDataToolStripMenuItem.Click += new System.EventHandler(this.readRawDataToolStripMenuItem_Click);
            this.measureExposureTimeSeriesToolStripMenuItem.Text = "&Exposure Time Series...";
            this.measureExposureTimeSeriesToolStripMenuItem.Click += new System.EventHandler(this.MeasExpTimeSeriesMainMenu_Clicked);
            this.fastSpectrumSeriesMainMenu.Text = "&Fast Spectrum Series...";
            this.fastSpectrumSeriesMainMenu.Click += new System.EventHandler(this.fastSpectrumSeriesMainMenu_Click);
            this.CustomMeasurementMainMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noPluginFoundToolStripMenuItem});
            this.CustomMeasurementMainMenu.Text = "C&ustom Measurement";
            this.CustomMeasurementMainMenu.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.CustomMeasurementMainMenu_DropDownItemClicked);
            this.noPluginFoundToolStripMenuItem.Enabled = false;
            this.noPluginFoundToolStripMenuItem.Text = "No Plugins Found";
            // 
            // Analysis menu
            // 
            this.analysisToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.arithmeticsMainMenu,
            this.adjustOffsetMainMenu,
            this.adjustOffsetForAllSpectraToolStripMenuItem,
            this.normalizeMainMenu,
            this.normalizeAllSpectraToolStripMenuItem,
            this.toolStripMenuItem10,
            this.applySmoothingMainMenu,
            this.differentiateMainMenu,
            this.correctBaselineToolStripMenuItem,
            this.toolStripMenuItem11,
            this.toolStripMenuItem12,
            this.duplicateMainMenu,
            this.AddAverageMainMenu,
            this.addReferenceSpectraToolStripMenuItem,
            this.toolStripMenuItem13,
            this.customEvaluationMainMenu});
            this.analysisToolStripMenuItem.Text = "A&nalysis";
            this.arithmeticsMainMenu.Text = "&Arithmetics...";
            this.arithmeticsMainMenu.Click += new System.EventHandler(this.arithmeticsMainMenu_Click);
            this.adjustOffsetMainMenu.Text = "Adjust &Offset...";
            this.adjustOffsetMainMenu.Click += new System.EventHandler(this.adjustOffsetMainMenu_Click);
            this.adjustOffsetForAllSpectraToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AdjustOffsetAutoMainMenu,
            this.AdjustOffsetSelectionMainMenu});
            this.adjustOffsetForAllSpectraToolStripMenuItem.Text = "Adjust Offset of All Spectra";
            this.AdjustOffsetAutoMainMenu.Text = "&Automatic";
            this.AdjustOffsetAutoMainMenu.Click += new System.EventHandler(this.adjustOffsetForAllSpectraToolStripMenuItem_Click);
            this.AdjustOffsetSelectionMainMenu.Text = "By &Selection Average";
            this.AdjustOffsetSelectionMainMenu.Click += new System.EventHandler(this.AdjustOffsetSelectionMainMenu_Click);
            this.normalizeMainMenu.Text = "&Normalize...";
            this.normalizeMainMenu.Click += new System.EventHandler(this.normalizeMainMenu_Click);
            this.normalizeAllSpectraToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.normalizeAllMaximumMainMenu,
            this.normalizeAllAverageMainMenu,
            this.normalizeAllAverageSelectionMainMenu,
            this.normalizeAllByValueMainMenu});
            this.normalizeAllSpectraToolStripMenuItem.Text = "Normalize All Spectra";
            this.normalizeAllMaximumMainMenu.Text = "By &Maximum";
            this.normalizeAllMaximumMainMenu.Click += new System.EventHandler(this.normalizeAllMaximumMainMenu_Click);
            this.normalizeAllAverageMainMenu.Text = "By &Average";
            this.normalizeAllAverageMainMenu.Click += new System.EventHandler(this.normalizeAllAverageMainMenu_Click);
            this.normalizeAllAverageSelectionMainMenu.Text = "By &Selection Average";
            this.normalizeAllAverageSelectionMainMenu.Click += new System.EventHandler(this.normalizeAllAverageSelectionMainMenu_Click);
            this.normalizeAllByValueMainMenu.Text = "By &Value...";
            this.normalizeAllByValueMainMenu.Click += new System.EventHandler(this.normalizeMainMenu_Click);
            this.applySmoothingMainMenu.Text = "&Smoothing...";
            this.applySmoothingMainMenu.Click += new System.EventHandler(this.spectralAveragingMainMenu_Click);
            this.differentiateMainMenu.Text = "&Differentiate";
            this.differentiateMainMenu.Click += new System.EventHandler(this.differentiateMainMenu_Click);
            this.correctBaselineToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NormalBaselineMainMenu,
            this.StrongBaselineMainMenu});
            this.correctBaselineToolStripMenuItem.Text = "Correct &Baseline";
            this.NormalBaselineMainMenu.Text = "&Normal";
            this.NormalBaselineMainMenu.Click += new System.EventHandler(this.baselineCorrectionMainMenu_Click);
            this.StrongBaselineMainMenu.Text = "&Strong";
            this.StrongBaselineMainMenu.Click += new System.EventHandler(this.xBaselineCorrectionToolStripMenuItem_Click);
            this.toolStripMenuItem11.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.adjustWavelengthsMainMenu,
            this.NewWavelengthScaleMainMenu});
            this.toolStripMenuItem11.Text = "&Wavelengths";
            this.adjustWavelengthsMainMenu.Text = "&Adjust Wavelengths...";
            this.adjustWavelengthsMainMenu.Click += new System.EventHandler(this.adjustWavelengthsMainMenu_Click);
            this.NewWavelengthScaleMainMenu.Text = "&New Wavelength Scale...";
            this.NewWavelengthScaleMainMenu.Click += new System.EventHandler(this.NewWavelengthScaleMainMenu_Click);
            this.duplicateMainMenu.Text = "D&uplicate Spectrum";
            this.duplicateMainMenu.Click += new System.EventHandler(this.duplicateMainMenu_Click);
            this.AddAverageMainMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddAverageAllMainMenu,
            this.AddAverageVisibleMainMenu});
            this.AddAverageMainMenu.Text = "Add Av&erage";
            this.AddAverageAllMainMenu.Text = "Of &All Spectra";
            this.AddAverageAllMainMenu.Click += new System.EventHandler(this.AddAverageMainMenu_Click);
            this.AddAverageVisibleMainMenu.Text = "Of &Checked Spectra";
            this.AddAverageVisibleMainMenu.Click += new System.EventHandler(this.AddAverageMainMenu_Click);
            this.addReferenceSpectraToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddWavelengthCalLinesMainMenu,
            this.AddColorimetrySpectrMainMenu,
            this.AddStandardIlluminantsMainMenu,
            this.AddCustomIlluminantDMainMenu,
            this.addCriTcsMainMenu,
            this.AddluminosityFunctionsMainMenu,
            this.toolStripMenuItem17,
            this.blackBodySpectrumMainMenu,
            this.fitBlackBodySpectrumMainMenu});
            this.addReferenceSpectraToolStripMenuItem.Text = "Add &Reference Spectra";
            this.AddWavelengthCalLinesMainMenu.Text = "&Calibration Lines";
            this.AddWavelengthCalLinesMainMenu.Click += new System.EventHandler(this.addCalibrRefSpectrumMainMenu_Click);
            this.AddColorimetrySpectrMainMenu.Text = "C&olor Matching Functions";
            this.AddColorimetrySpectrMainMenu.Click += new System.EventHandler(this.AddColorimetrySpectrMainMenu_Click);
            this.AddStandardIlluminantsMainMenu.Text = "&Standard Illuminants";
            this.AddStandardIlluminantsMainMenu.Click += new System.EventHandler(this.AddStandardIlluminantsMainMenu_Click);
            this.AddCustomIlluminantDMainMenu.Text = "Custom &Daylight Illuminant...";
            this.AddCustomIlluminantDMainMenu.Click += new System.EventHandler(this.AddCustomIlluminantDMainMenu_Click);
            this.addCriTcsMainMenu.Text = "CRI &Test Colors";
            this.addCriTcsMainMenu.Click += new System.EventHandler(this.addCriTcsMainMenu_Click);
            this.AddluminosityFunctionsMainMenu.Text = "&Luminosity Functions";
            this.AddluminosityFunctionsMainMenu.Click += new System.EventHandler(this.AddluminosityFunctionsMainMenu_Click);
            this.blackBodySpectrumMainMenu.Text = "&Black Body...";
            this.blackBodySpectrumMainMenu.Click += new System.EventHandler(this.blackBodySpectrumMainMenu_Click);
            this.fitBlackBodySpectrumMainMenu.Text = "&Fit Black Body to Selected Spectrum";
            this.fitBlackBodySpectrumMainMenu.Click += new System.EventHandler(this.blackBodySpectrumMainMenu_Click);
            this.customEvaluationMainMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem1});
            this.customEvaluationMainMenu.Text = "Custom &Evaluation";
            this.customEvaluationMainMenu.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.customEvaluationMainMenu_DropDownItemClicked);
            this.noneToolStripMenuItem1.Enabled = false;
            this.noneToolStripMenuItem1.Text = "No Plugins Found";
            // 
            // Tools menu
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.peakFinderParametersMainMenu,
            this.showFWHMMainMenu,
            this.showPeakHeightAdjustmentToolMainMenu,
            this.peakShapeDiagramMainMenu,
            this.toolStripMenuItem14,
            this.showHistogramMainMenu,
            this.showColorimetryDetailsMainMenu,
            this.showHistoryMainMenu,
            this.showLoupeToolStripMenuItem,
            this.toolStripMenuItem15,
            this.optionsToolStripMenuItem});
            this.toolsToolStripMenuItem.Text = "&Tools";
            this.peakFinderParametersMainMenu.Text = "&Peak Finder Parameters...";
            this.peakFinderParametersMainMenu.Click += new System.EventHandler(this.peakFinderParametersMainMenu_Click);
            this.showFWHMMainMenu.Text = "&FWHM...";
            this.showFWHMMainMenu.Click += new System.EventHandler(this.showFWHMMainMenu_Click);
            this.showPeakHeightAdjustmentToolMainMenu.Text = "Peak &Height Adjustment...";
            this.showPeakHeightAdjustmentToolMainMenu.Click += new System.EventHandler(this.showPeakHeightAdjustmentToolMainMenu_Click);
            this.peakShapeDiagramMainMenu.Text = "Peak &Shape...";
            this.peakShapeDiagramMainMenu.Click += new System.EventHandler(this.peakShapeDiagramMainMenu_Click);
            this.showHistogramMainMenu.Text = "Histo&gram...";
            this.showHistogramMainMenu.Click += new System.EventHandler(this.showHistogramMainMenu_Click);
            this.showColorimetryDetailsMainMenu.Text = "&Colorimetry Details...";
            this.showColorimetryDetailsMainMenu.Click += new System.EventHandler(this.showColorimetryDetailsMainMenu_Click);
            this.showHistoryMainMenu.Text = "Display Histor&y...";
            this.showHistoryMainMenu.Click += new System.EventHandler(this.showHistoryMainMenu_Click);
            this.showLoupeToolStripMenuItem.Text = "&Loupe";
            this.showLoupeToolStripMenuItem.Click += new System.EventHandler(this.showLoupeToolStripMenuItem_Click);
            this.optionsToolStripMenuItem.Text = "&Options...";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // Calibration menu
            // 
            this.calibrationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.calibrateCCDDarkMainMenu,
            this.calibrateWavelengthsMainMenu,
            this.calibrateWavelengths2ToolStripMenuItem,
            this.CalibrateNonlinearityMainMenu,
            this.calibrateSensitivityMainMenu,
            this.calibratePowerMainMenu,
            this.toolStripMenuItem16,
            this.LoadSensitivityFileMainMenu,
            this.addCalibrationDataToSpectrumListToolStripMenuItem,
            this.toolStripMenuItem18,
            this.photonTransferCurveMainMenu,
            this.selectProcessingStepsMainMenu,
            this.UserDataMainMenu});
            this.calibrationToolStripMenuItem.Text = "&Calibration";
            this.calibrateCCDDarkMainMenu.Text = "Calibrate &Dark Spectra...";
            this.calibrateCCDDarkMainMenu.Click += new System.EventHandler(this.calibrateCCDDarkMainMenu_Click);
            this.calibrateWavelengthsMainMenu.Text = "Calibrate &Wavelengths...";
            this.calibrateWavelengthsMainMenu.Click += new System.EventHandler(this.calibrateWavelengthsMainMenu_Click);
            this.calibrateWavelengths2ToolStripMenuItem.Text = "Calibrate Wavelengths (&Peak Assignment)...";
            this.calibrateWavelengths2ToolStripMenuItem.Click += new System.EventHandler(this.calibrateWavelengthsMainMenu_Click);
            this.CalibrateNonlinearityMainMenu.Text = "Calibrate &Nonlinearity...";
            this.CalibrateNonlinearityMainMenu.Click += new System.EventHandler(this.CalibrateNonlinearityMainMenu_Click);
            this.calibrateSensitivityMainMenu.Text = "Calibrate Spectral &Sensitivity...";
            this.calibrateSensitivityMainMenu.Click += new System.EventHandler(this.calibrateSensitivityMainMenu_Click);
            this.calibratePowerMainMenu.Text = "Calibrate &Power...";
            this.calibratePowerMainMenu.Click += new System.EventHandler(this.calibratePowerMainMenu_Click);
            this.LoadSensitivityFileMainMenu.Text = "&Load Sensitivity File...";
            this.LoadSensitivityFileMainMenu.Click += new System.EventHandler(this.LoadSensitivityFileMainMenu_Click);
            this.addCalibrationDataToSpectrumListToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LoadDarkSpectraMainMenu,
            this.AddSensitivityToSpectrumMainMenu,
            this.addSensitivitySmoothingToSpectrumListMainMenu});
            this.addCalibrationDataToSpectrumListToolStripMenuItem.Text = "Show Calibration &Data";
            this.LoadDarkSpectraMainMenu.Text = "&Dark Spectra";
            this.LoadDarkSpectraMainMenu.Click += new System.EventHandler(this.LoadDarkSpectraMainMenu_Click);
            this.AddSensitivityToSpectrumMainMenu.Text = "Spectral &Sensitivity";
            this.AddSensitivityToSpectrumMainMenu.Click += new System.EventHandler(this.AddSensitivityToSpectrumMainMenu_Click);
            this.addSensitivitySmoothingToSpectrumListMainMenu.Text = "Sensitivity S&moothing";
            this.addSensitivitySmoothingToSpectrumListMainMenu.Click += new System.EventHandler(this.addSensitivitySmoothingToSpectrumListMainMenu_Click);
            this.photonTransferCurveMainMenu.Text = "Photon &Transfer Curve...";
            this.photonTransferCurveMainMenu.Click += new System.EventHandler(this.photonTransferCurveMainMenu_Click);
            this.selectProcessingStepsMainMenu.Text = "Processing S&teps...";
            this.selectProcessingStepsMainMenu.Click += new System.EventHandler(this.selectProcessingStepsMainMenu_Click);
            this.UserDataMainMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LoadUserDataMainMenu,
            this.SaveUserDataMainMenu});
            this.UserDataMainMenu.Text = "&User Data";
            this.LoadUserDataMainMenu.Text = "&Load from File...";
            this.LoadUserDataMainMenu.Click += new System.EventHandler(this.LoadUserDataMainMenu_Click);
            this.SaveUserDataMainMenu.Text = "&Save to File...";
            this.SaveUserDataMainMenu.Click += new System.EventHandler(this.SaveUserDataMainMenu_Click);
            // 
            // Device menu
            // 
            this.deviceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deviceSetupToolStripMenuItem,
            this.closeDeviceMainMenu,
            this.toolStripMenuItem3,
            this.showDevicePropertiesToolStripMenuItem,
            this.deviceConfigurationMainMenu,
            this.customConfigurationMainMenu,
            this.binningParametersMainMenu,
            this.setWavelengthRangeMainMenu,
            this.temperatureControlMainMenu,
            this.toolStripMenuItem5,
            this.lightSourceControlMainMenu,
            this.customLightSourceControlMainMenu,
            this.auxiliaryInterfaceMainMenu});
            this.deviceToolStripMenuItem.Text = "&Device";
            this.deviceSetupToolStripMenuItem.Image = global::Waves.Properties.Resources.ConnectButton2;
            this.deviceSetupToolStripMenuItem.Text = "Device &Setup...";
            this.deviceSetupToolStripMenuItem.Click += new System.EventHandler(this.deviceSetupToolStripMenuItem_Click);
            this.closeDeviceMainMenu.Text = "&Close Device";
            this.closeDeviceMainMenu.Click += new System.EventHandler(this.closeDeviceMainMenu_Click);
            this.showDevicePropertiesToolStripMenuItem.Text = "Device &Properties...";
            this.showDevicePropertiesToolStripMenuItem.Click += new System.EventHandler(this.showDevicePropertiesToolStripMenuItem_Click);
            this.deviceConfigurationMainMenu.Text = "Device C&onfiguration...";
            this.deviceConfigurationMainMenu.Click += new System.EventHandler(this.deviceConfigurationMainMenu_Click);
            this.customConfigurationMainMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noPluginFoundToolStripMenuItem1});
            this.customConfigurationMainMenu.Text = "C&ustom Configuration";
            this.customConfigurationMainMenu.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.customConfigurationMainMenu_DropDownItemClicked);
            this.noPluginFoundToolStripMenuItem1.Enabled = false;
            this.noPluginFoundToolStripMenuItem1.Text = "No Plugins Found";
            this.binningParametersMainMenu.Text = "&Binning Parameters...";
            this.binningParametersMainMenu.Click += new System.EventHandler(this.binningParametersMainMenu_Click);
            this.setWavelengthRangeMainMenu.Text = "Set &Wavelength Range...";
            this.setWavelengthRangeMainMenu.Click += new System.EventHandler(this.setWavelengthRangeMainMenu_Click);
            this.temperatureControlMainMenu.Text = "&Temperature Control...";
            this.temperatureControlMainMenu.Click += new System.EventHandler(this.temperatureControlMainMenu_Click);
            this.lightSourceControlMainMenu.Text = "&Light Source Control...";
            this.lightSourceControlMainMenu.Click += new System.EventHandler(this.lightSourceControlMainMenu_Click);
            this.customLightSourceControlMainMenu.Text = "Custo&m Light Source...";
            this.customLightSourceControlMainMenu.Click += new System.EventHandler(this.customLightSourceControlMainMenu_Click);
            this.auxiliaryInterfaceMainMenu.Text = "&Auxiliary Interface...";
            this.auxiliaryInterfaceMainMenu.Click += new System.EventHandler(this.auxiliaryInterfaceMainMenu_Click);
            // 
            // Special menu
            // 
            this.specialToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.productionToolStripMenuItem,
            this.measureTemporalNoiseMainMenu,
            this.togglePin0PulsedOutputToolStripMenuItem,
            this.toggleAllPinsMainMenu,
            this.testMeasurementToolStripMenuItem,
            this.robotControlMainMenu});
            this.specialToolStripMenuItem.Text = "&Special";
            this.productionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noiseAnalysisMainMenu,
            this.climateChangeMainMenu,
            this.toolStripMenuItem7,
            this.laserControlMainMenu,
            this.testDeviceMemoryToolStripMenuItem});
            this.productionToolStripMenuItem.Text = "&Production";
            this.noiseAnalysisMainMenu.Text = "&Noise Analysis...";
            this.noiseAnalysisMainMenu.Click += new System.EventHandler(this.noiseAnalysisMainMenu_Click);
            this.climateChangeMainMenu.Text = "&Climate Change...";
            this.climateChangeMainMenu.Click += new System.EventHandler(this.climateChangeMainMenu_Click);
            this.laserControlMainMenu.Text = "&Laser Control...";
            this.laserControlMainMenu.Click += new System.EventHandler(this.laserControlMainMenu_Click);
            this.testDeviceMemoryToolStripMenuItem.Text = "Test Device &Memory";
            this.testDeviceMemoryToolStripMenuItem.Click += new System.EventHandler(this.testDeviceMemoryMainMenu_Click);
            this.measureTemporalNoiseMainMenu.Text = "Measure &Temporal Noise";
            this.measureTemporalNoiseMainMenu.Click += new System.EventHandler(this.measureTemporalNoiseMainMenu_Click);
            this.togglePin0PulsedOutputToolStripMenuItem.Text = "Toggle Pin &0 Pulsed Output";
            this.togglePin0PulsedOutputToolStripMenuItem.Click += new System.EventHandler(this.togglePin0PulsedOutputToolStripMenuItem_Click);
            this.toggleAllPinsMainMenu.Text = "Toggle Pins &1 to 4";
            this.toggleAllPinsMainMenu.Click += new System.EventHandler(this.toggleAllPinsMainMenu_Click);
            this.testMeasurementToolStripMenuItem.Text = "Test &Measurement";
            this.testMeasurementToolStripMenuItem.Click += new System.EventHandler(this.testMeasurementToolStripMenuItem_Click);
            this.robotControlMainMenu.Text = "&Robot Control";
            this.robotControlMainMenu.Click += new System.EventHandler(this.robotControlMainMenu_Click);
            // 
            // Help menu
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FaqMainMenu,
            this.technicalSupportMainMenu,
            this.UpdateCheckMainMenu,
            this.systemInformationMainMenu,
            this.aboutMainMenu});
            this.helpToolStripMenuItem.Text = "&Help";
            this.FaqMainMenu.Text = "&FAQ";
            this.FaqMainMenu.Click += new System.EventHandler(this.FaqMainMenu_Click);
            this.technicalSupportMainMenu.Text = "&Technical Support";
            this.technicalSupportMainMenu.Click += new System.EventHandler(this.technicalSupportMainMenu_Click);
            this.UpdateCheckMainMenu.Text = "Check for &Updates";
            this.UpdateCheckMainMenu.Click += new System.EventHandler(this.UpdateCheckMainMenu_Click);
            this.systemInformationMainMenu.Text = "&System Information";
            this.systemInformationMainMenu.Click += new System.EventHandler(this.systemInformationMainMenu_Click);
            this.aboutMainMenu.Text = "&About Waves...";
            this.aboutMainMenu.Click += new System.EventHandler(this.aboutMainMenu_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ConnectButton,
            this.toolStripSeparator1,
            this.openButton,
            this.justSaveButton,
            this.saveAsButton,
            this.toolStripSeparator2,
            this.runOnceButton,
            this.runButton,
            this.stopButton,
            this.keepAllToolStripButton,
            this.toolStripSeparator3,
            this.ExpAvgLabel,
            this.ExpModeComboBox,
            this.ExpTimeLabel,
            this.ExpTimeTextBox,
            this.ExpTimeUnitLabel,
            this.MaxTimeLabel,
            this.MaxTimeTextBox,
            this.MaxTimeUnitLabel,
            this.TotalTimeLabel,
            this.TotalTimeTextBox,
            this.TotalTimeUnitLabel,
            this.label1,
            this.TempAvgToolStripBox,
            this.toolStripSeparator4,
            this.toolStripLabel5,
            this.TriggerModeComboBox,
            this.toolStripLabel1,
            this.TriggerIntervalFloatTextBox,
            this.toolStripLabel2,
            this.StopAfterFloatTextBox,
            this.toolStripLabel3,
            this.toolStripSeparator5,
            this.CalibrMeasToolStripButton,
            this.TakeBackSpecButton,
            this.UseBackSpecToolStripButton,
            this.TakeRefSpecButton,
            this.UseRefSpecToolStripButton,
            this.toolStripSeparator6,
            this.Pin0StateButton,
            this.Pin1StateButton,
            this.Pin2StateButton,
            this.Pin3StateButton,
            this.Pin4StateButton});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip1.Name = "toolStrip1";
            this.ConnectButton.Image = global::Waves.Properties.Resources.ConnectButton;
            this.ConnectButton.Text = "Open Device";
            this.ConnectButton.Click += new System.EventHandler(this.ConnectButton_Click);
            this.openButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openButton.Image = global::Waves.Properties.Resources.Open;
            this.openButton.Text = "Open";
            this.openButton.Click += new System.EventHandler(this.openSpectrumMainMenu_Click);
            this.justSaveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.justSaveButton.Image = global::Waves.Properties.Resources.Save;
            this.justSaveButton.Text = "Save";
            this.justSaveButton.Click += new System.EventHandler(this.saveAllSpectraMainMenu_Click);
            this.saveAsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveAsButton.Image = global::Waves.Properties.Resources.Save_as;
            this.saveAsButton.Text = "Save as";
            this.saveAsButton.Click += new System.EventHandler(this.saveAllSpectraAsMainMenu_Click);
            this.runOnceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.runOnceButton.Image = global::Waves.Properties.Resources.RunOnce;
            this.runOnceButton.Text = "Single shot";
            this.runOnceButton.Click += new System.EventHandler(this.singleShotMainMenu_Click);
            this.runButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.runButton.Image = global::Waves.Properties.Resources.Run;
            this.runButton.Text = "Continuous";
            this.runButton.Click += new System.EventHandler(this.startMainMenu_Click);
            this.stopButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.stopButton.Image = global::Waves.Properties.Resources.Stop;
            this.stopButton.Text = "Stop";
            this.stopButton.Click += new System.EventHandler(this.stopMainMenu_Click);
            this.keepAllToolStripButton.CheckOnClick = true;
            this.keepAllToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.keepAllToolStripButton.Image = global::Waves.Properties.Resources.PushPins;
            this.keepAllToolStripButton.Text = "Keep all spectra";
            this.keepAllToolStripButton.CheckedChanged += new System.EventHandler(this.keepAllToolStripButton_CheckedChanged);
            this.ExpAvgLabel.Text = "Mode:";
            this.ExpModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ExpModeComboBox.Items.AddRange(new object[] {
            "Fixed time",
            "Auto exposure",
            "Total time"});
            this.ExpModeComboBox.Size = new System.Drawing.Size(100, 25);
            this.ExpModeComboBox.SelectedIndexChanged += new System.EventHandler(this.ExpModeComboBox_SelectedIndexChanged);
            this.ExpTimeLabel.Text = "Exposure:";
            this.ExpTimeTextBox.AutoSize = false;
            this.ExpTimeTextBox.Size = new System.Drawing.Size(50, 25);
            this.ExpTimeTextBox.ValueChangedByUser += new System.EventHandler(this.ExpTimeToolStripBox_ValueChangedByUser);
            this.ExpTimeUnitLabel.Text = "s";
            this.MaxTimeLabel.Text = "max.";
            this.MaxTimeTextBox.AutoSize = false;
            this.MaxTimeTextBox.Size = new System.Drawing.Size(50, 25);
            this.MaxTimeTextBox.ValueChangedByUser += new System.EventHandler(this.MaxTimeTextBox_ValueChangedByUser);
            this.MaxTimeUnitLabel.Text = "s";
            this.TotalTimeLabel.Text = "total";
            this.TotalTimeTextBox.AutoSize = false;
            this.TotalTimeTextBox.Size = new System.Drawing.Size(50, 25);
            this.TotalTimeUnitLabel.Text = "s";
            this.label1.Text = "Averaging:";
            this.TempAvgToolStripBox.Minimum = 1;
            this.TempAvgToolStripBox.AutoSize = false;
            this.TempAvgToolStripBox.Size = new System.Drawing.Size(40, 25);
            this.TempAvgToolStripBox.ValueChangedByUser += new System.EventHandler(this.TempAvgToolStripBox_ValueChangedByUser);
            this.toolStripLabel5.Text = "Trigger:";
            this.TriggerModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TriggerModeComboBox.Items.AddRange(new object[] {
            "Internal",
            "Interval",
            "External"});
            this.TriggerModeComboBox.Size = new System.Drawing.Size(75, 25);
            this.TriggerModeComboBox.SelectedIndexChanged += new System.EventHandler(this.TriggerModeComboBox_SelectedIndexChanged);
            this.toolStripLabel1.Text = "every";
            this.TriggerIntervalFloatTextBox.Maximum = 86400F;
            this.TriggerIntervalFloatTextBox.AutoSize = false;
            this.TriggerIntervalFloatTextBox.Size = new System.Drawing.Size(40, 25);
            this.TriggerIntervalFloatTextBox.Value = 10F;
            this.toolStripLabel2.Text = "s, stop after";
            this.StopAfterFloatTextBox.Maximum = 100000F;
            this.StopAfterFloatTextBox.AutoSize = false;
            this.StopAfterFloatTextBox.Size = new System.Drawing.Size(40, 25);
            this.StopAfterFloatTextBox.Value = 60F;
            this.toolStripLabel3.Text = "min";
            this.CalibrMeasToolStripButton.CheckOnClick = true;
            this.CalibrMeasToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.CalibrMeasToolStripButton.Image = global::Waves.Properties.Resources.LightMeterOff;
            this.CalibrMeasToolStripButton.Text = "Calibrated measurement";
            this.CalibrMeasToolStripButton.CheckedChanged += new System.EventHandler(this.CalibrMeasToolStripButton_CheckedChanged);
            this.TakeBackSpecButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TakeBackSpecButton.Image = global::Waves.Properties.Resources.BackSpecSet;
            this.TakeBackSpecButton.Text = "Take background spectrum";
            this.TakeBackSpecButton.Click += new System.EventHandler(this.TakeBackSpecButton_Click);
            this.UseBackSpecToolStripButton.CheckOnClick = true;
            this.UseBackSpecToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.UseBackSpecToolStripButton.Image = global::Waves.Properties.Resources.BackSpecOff;
            this.UseBackSpecToolStripButton.Text = "Subtract background spectrum";
            this.UseBackSpecToolStripButton.CheckedChanged += new System.EventHandler(this.UseBackSpecToolStripButton_CheckedChanged);
            this.TakeRefSpecButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TakeRefSpecButton.Image = global::Waves.Properties.Resources.RefSpecSet;
            this.TakeRefSpecButton.Text = "Take reference spectrum";
            this.TakeRefSpecButton.Click += new System.EventHandler(this.TakeRefSpecButton_Click);
            this.UseRefSpecToolStripButton.CheckOnClick = true;
            this.UseRefSpecToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.UseRefSpecToolStripButton.Image = global::Waves.Properties.Resources.RefSpecOff;
            this.UseRefSpecToolStripButton.Text = "Divide by reference spectrum";
            this.UseRefSpecToolStripButton.CheckedChanged += new System.EventHandler(this.UseRefSpecToolStripButton_CheckedChanged);
            this.Pin0StateButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.Pin0StateButton.Image = global::Waves.Properties.Resources.Pin0low;
            this.Pin0StateButton.Text = "Pin 0";
            this.Pin0StateButton.Visible = false;
            this.Pin0StateButton.Click += new System.EventHandler(this.PinStateButton_Clicked);
            this.Pin1StateButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.Pin1StateButton.Image = global::Waves.Properties.Resources.Pin1low;
            this.Pin1StateButton.Text = "Pin 1";
            this.Pin1StateButton.Visible = false;
            this.Pin1StateButton.Click += new System.EventHandler(this.PinStateButton_Clicked);
            this.Pin2StateButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.Pin2StateButton.Image = global::Waves.Properties.Resources.Pin2low;
            this.Pin2StateButton.Text = "Pin 2";
            this.Pin2StateButton.Visible = false;
            this.Pin2StateButton.Click += new System.EventHandler(this.PinStateButton_Clicked);
            this.Pin3StateButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.Pin3StateButton.Image = global::Waves.Properties.Resources.Pin3low;
            this.Pin3StateButton.Text = "Pin 3";
            this.Pin3StateButton.Visible = false;
            this.Pin3StateButton.Click += new System.EventHandler(this.PinStateButton_Clicked);
            this.Pin4StateButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.Pin4StateButton.Image = global::Waves.Properties.Resources.Pin4low;
            this.Pin4StateButton.Text = "Pin 4";
            this.Pin4StateButton.Visible = false;
            this.Pin4StateButton.Click += new System.EventHandler(this.PinStateButton_Clicked);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DeviceStatusLabel,
            this.AcquStatusLabel,
            this.AcquProgressBar,
            this.DebugStatusLabel});
            this.statusStrip1.Name = "statusStrip1";
            this.DeviceStatusLabel.AutoSize = false;
            this.DeviceStatusLabel.Size = new System.Drawing.Size(300, 17);
            this.DeviceStatusLabel.Text = "Spectrometer not initialized";
            this.DeviceStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.AcquStatusLabel.AutoSize = false;
            this.AcquStatusLabel.Size = new System.Drawing.Size(226, 17);
            this.AcquStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.AcquProgressBar.Maximum = 10001;
            this.AcquProgressBar.Size = new System.Drawing.Size(200, 16);
            this.AcquProgressBar.Visible = false;
            // 
            // PinStateButtonUpdateTimer
            // 
            this.PinStateButtonUpdateTimer.Interval = 500;
            this.PinStateButtonUpdateTimer.Tick += new System.EventHandler(this.PinStateButtonUpdateTimer_Tick);
            // 
            // displaySpectrum1
            // 
            this.displaySpectrum1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.displaySpectrum1.Name = "displaySpectrum1";
            // 
            // listPropertiesControl1
            // 
            this.listPropertiesControl1.Dock = System.Windows.Forms.DockStyle.Right;
            this.listPropertiesControl1.Name = "listPropertiesControl1";
            this.listPropertiesControl1.Width = 260;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(774, 551);
            this.Controls.Add(this.displaySpectrum1);
            this.Controls.Add(this.listPropertiesControl1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "Waves";
            this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStripMenuItem showColorimetryDetailsMainMenu;
    }
}
