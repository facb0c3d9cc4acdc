/*
 * Names each laser setting item, from settings version and serial number through NTC and
 * temperature limits, optical, power and current values, to startup and override flags.
 */
namespace DeviceSupport
{
    public enum LaserSettingsItems
    {
        /// <summary>
        /// Members take implicit values, SettingsVersion 0 through SelfPowered 30, so inserting a
        /// member shifts every later value.
        /// </summary>
        SettingsVersion,
        SerialNumber,
        LaserVoltage,
        BasePlateNtcBValue,
        BasePlateNtcNominalValue,
        BasePlateOverTemperature,
        BasePlateUnderTemperature,
        LaserNtcBValue,
        LaserNtcNominalValue,
        LaserDefaultTemperature,
        LaserTemperatureUpperLimit,
        LaserTemperatureLowerLimit,
        LaserOverTemperature,
        LaserUnderTemperature,
        TemperatureOkTolerance,
        OpticalFeatures,
        DeviceID,
        MaxPower,
        Wavelength,
        MaxFrequency,
        ThresholdCurrent,
        OperatingCurrent_Analog,
        OperatingCurrent_CW,
        HardwareVersion,
        CalibrationVersion,
        CDRHDelay,
        StartupEmission,
        Echo,
        IgnoreInterlock,
        IgnoreKeySwitch,
        SelfPowered
    }
}
