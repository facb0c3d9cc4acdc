namespace Waves.Properties {
    using global::System.Configuration;

    /// <summary>
    /// The program's user settings; each property falls back to its default until it has been saved.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("True")]
        public bool FirstProgramStart {
            get { return ((bool)(this["FirstProgramStart"])); }
            set { this["FirstProgramStart"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool SaveZip {
            get { return ((bool)(this["SaveZip"])); }
            set { this["SaveZip"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("True")]
        public bool PrintLegend {
            get { return ((bool)(this["PrintLegend"])); }
            set { this["PrintLegend"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool PrintLegendOnLeft {
            get { return ((bool)(this["PrintLegendOnLeft"])); }
            set { this["PrintLegendOnLeft"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool EnableSpecializedFeatures {
            get { return ((bool)(this["EnableSpecializedFeatures"])); }
            set { this["EnableSpecializedFeatures"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool RamanOrientationNegative {
            get { return ((bool)(this["RamanOrientationNegative"])); }
            set { this["RamanOrientationNegative"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool SearchForVersaPic {
            get { return ((bool)(this["SearchForVersaPic"])); }
            set { this["SearchForVersaPic"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool DontChangePinsForBackgroundSpectrum {
            get { return ((bool)(this["DontChangePinsForBackgroundSpectrum"])); }
            set { this["DontChangePinsForBackgroundSpectrum"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool ShowPinStateButtons {
            get { return ((bool)(this["ShowPinStateButtons"])); }
            set { this["ShowPinStateButtons"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool DeviceIrradianceCalibrated {
            get { return ((bool)(this["DeviceIrradianceCalibrated"])); }
            set { this["DeviceIrradianceCalibrated"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("True")]
        public bool WarnOutputDuringExposure {
            get { return ((bool)(this["WarnOutputDuringExposure"])); }
            set { this["WarnOutputDuringExposure"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("True")]
        public bool WarnCCDTemperature {
            get { return ((bool)(this["WarnCCDTemperature"])); }
            set { this["WarnCCDTemperature"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("True")]
        public bool WarnDeletingUnsaved {
            get { return ((bool)(this["WarnDeletingUnsaved"])); }
            set { this["WarnDeletingUnsaved"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool LastDisplayPeaks {
            get { return ((bool)(this["LastDisplayPeaks"])); }
            set { this["LastDisplayPeaks"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool LastDisplayPeakWidths {
            get { return ((bool)(this["LastDisplayPeakWidths"])); }
            set { this["LastDisplayPeakWidths"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool UseReferenceSampleSpectrum {
            get { return ((bool)(this["UseReferenceSampleSpectrum"])); }
            set { this["UseReferenceSampleSpectrum"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("15")]
        public int ReferenceWhite {
            get { return ((int)(this["ReferenceWhite"])); }
            set { this["ReferenceWhite"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0")]
        public int ColorFunctions {
            get { return ((int)(this["ColorFunctions"])); }
            set { this["ColorFunctions"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0")]
        public int LuminosityFunction {
            get { return ((int)(this["LuminosityFunction"])); }
            set { this["LuminosityFunction"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0")]
        public int DataCalibrOffset {
            get { return ((int)(this["DataCalibrOffset"])); }
            set { this["DataCalibrOffset"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("1000")]
        public int TimeUnitFactor {
            get { return ((int)(this["TimeUnitFactor"])); }
            set { this["TimeUnitFactor"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0")]
        public int PreferredTemperatureSensor {
            get { return ((int)(this["PreferredTemperatureSensor"])); }
            set { this["PreferredTemperatureSensor"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0")]
        public int LastExposureMode {
            get { return ((int)(this["LastExposureMode"])); }
            set { this["LastExposureMode"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0")]
        public int LastDisplaySmoothing {
            get { return ((int)(this["LastDisplaySmoothing"])); }
            set { this["LastDisplaySmoothing"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("10")]
        public float PeakAbsThreshold {
            get { return ((float)(this["PeakAbsThreshold"])); }
            set { this["PeakAbsThreshold"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0.8")]
        public float PeakRelThreshold {
            get { return ((float)(this["PeakRelThreshold"])); }
            set { this["PeakRelThreshold"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0.5")]
        public float PeakPosThreshold {
            get { return ((float)(this["PeakPosThreshold"])); }
            set { this["PeakPosThreshold"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0.5")]
        public float PeakWidthHeight {
            get { return ((float)(this["PeakWidthHeight"])); }
            set { this["PeakWidthHeight"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("255")]
        public float RGBDisplayRange {
            get { return ((float)(this["RGBDisplayRange"])); }
            set { this["RGBDisplayRange"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("160")]
        public float ExportImageWidth {
            get { return ((float)(this["ExportImageWidth"])); }
            set { this["ExportImageWidth"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("100")]
        public float ExportImageHeight {
            get { return ((float)(this["ExportImageHeight"])); }
            set { this["ExportImageHeight"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("300")]
        public float ExportImageResolution {
            get { return ((float)(this["ExportImageResolution"])); }
            set { this["ExportImageResolution"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("")]
        public string RecentFiles {
            get { return ((string)(this["RecentFiles"])); }
            set { this["RecentFiles"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("")]
        public string LastFilename {
            get { return ((string)(this["LastFilename"])); }
            set { this["LastFilename"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("")]
        public string SpectrLinesFile {
            get { return ((string)(this["SpectrLinesFile"])); }
            set { this["SpectrLinesFile"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("")]
        public string TechnicalSupportURL {
            get { return ((string)(this["TechnicalSupportURL"])); }
            set { this["TechnicalSupportURL"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("")]
        public string CheckUpdatesURL {
            get { return ((string)(this["CheckUpdatesURL"])); }
            set { this["CheckUpdatesURL"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("0.01 0.1 1 5")]
        public string TakeDarkSpecTimes {
            get { return ((string)(this["TakeDarkSpecTimes"])); }
            set { this["TakeDarkSpecTimes"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("")]
        public string LastSensRefFile {
            get { return ((string)(this["LastSensRefFile"])); }
            set { this["LastSensRefFile"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("")]
        public string LastCalibrLinesFile {
            get { return ((string)(this["LastCalibrLinesFile"])); }
            set { this["LastCalibrLinesFile"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("")]
        public string LastStripChartFile {
            get { return ((string)(this["LastStripChartFile"])); }
            set { this["LastStripChartFile"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("")]
        public string ReferenceSampeSpectrumFile {
            get { return ((string)(this["ReferenceSampeSpectrumFile"])); }
            set { this["ReferenceSampeSpectrumFile"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("sRGB")]
        public global::SpectrumKit.RGBSpaces RGBSpace {
            get { return ((global::SpectrumKit.RGBSpaces)(this["RGBSpace"])); }
            set { this["RGBSpace"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("Relative")]
        public global::SpectrumKit.IntensityUnits PreferredRelativeUnit {
            get { return ((global::SpectrumKit.IntensityUnits)(this["PreferredRelativeUnit"])); }
            set { this["PreferredRelativeUnit"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("50, 50")]
        public global::System.Drawing.Point WindowLocation {
            get { return ((global::System.Drawing.Point)(this["WindowLocation"])); }
            set { this["WindowLocation"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("790, 590")]
        public global::System.Drawing.Size WindowSize {
            get { return ((global::System.Drawing.Size)(this["WindowSize"])); }
            set { this["WindowSize"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("Normal")]
        public global::System.Windows.Forms.FormWindowState WindowState {
            get { return ((global::System.Windows.Forms.FormWindowState)(this["WindowState"])); }
            set { this["WindowState"] = value; }
        }
    }
}
