using System;
using System.Globalization;

using RgbDriverKit;
using ScienceKit;

namespace DeviceSupport
{
    /// <summary>
    /// Contains all settings of a laser.
    /// </summary>
    public class LaserSettings : DeviceSettings
    {
        /// <summary>
        /// Indicates that a setting is not available.
        /// </summary>
        public const int SettingNotAvailable = int.MinValue;
        /// <summary>
        /// Indicaes that a setting could not be parsed (is invalid number). This is an error.
        /// </summary>
        public const int SettingParseError = int.MinValue + 1;
        /// <summary>
        /// Indicates that the setting item is implemented in software.
        /// </summary>
        public const int SettingNotImplemented = int.MinValue + 2;
        /// <summary>
        /// Null until assigned through the Laser property; every device read and write and
        /// SaveToFile dereference it.
        /// </summary>
        private RgbLaser laser;

        /// <summary>
        /// One value per entry of itemNames, by the same index; null until LoadFromIniFile or
        /// ReadFromDevice creates it, and the indexer and SaveToFile throw while it is null.
        /// </summary>
        private int[] settings;
        /// <summary>
        /// Returns the number of settings that are stored in the object.
        /// </summary>
        public override int NumItems
        {
            get { return numItems; }
        }
        /// <summary>
        /// Contains the inmutable names of the settings. The maximum length of a name is limited to 15 characters.
        /// </summary>
        public override string[] ItemNames
        {
            get { return LaserSettings.itemNames; }
        }
        /// <summary>
        /// Contains the human readable names of the settings.
        /// </summary>
        public override string[] ItemDisplayNames
        {
            get { return LaserSettings.itemDisplayNames; }
        }
        /// <summary>
        /// Contains a reference to the laser to which this object belongs.
        /// </summary>
        public RgbLaser Laser
        {
            get { return laser; }
            set { laser = value; }
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        protected override int GetItemIndex(string ItemName)
        {
            // The lookup is ordinal and case-sensitive, so an item name must match its entry in
            // itemNames exactly.
            int idx = Array.IndexOf<string>(ItemNames, ItemName);
            if (idx < 0)
            {
                throw new ArgumentException("Settings item '" + ItemName + "' not found.");
            }
            return idx;
        }

        /// <summary>
        /// Overridden, accesses the settings array.
        /// </summary>
        public override int this[int ItemIndex]
        {
            get
            {
                if (settings == null)
                {
                    throw new InvalidOperationException("Settings not loaded.");
                }
                return settings[ItemIndex];
            }
            set
            {
                if (settings == null)
                {
                    throw new InvalidOperationException("Settings not loaded.");
                }
                settings[ItemIndex] = value;
            }
        }

        /// <summary>
        /// Contains the part number of the laser.
        /// </summary>
        public string PartNumber { get; set; }
        /// <summary>
        /// Contains the manufacturer name of the laser.
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// Contains a description of the device.
        /// </summary>
        public string DeviceDescription { get; set; }
        /// <summary>
        /// Contains the production date.
        /// </summary>
        public string ProductionDate { get; set; }
        /// <summary>
        /// Contains the loop control type, i.e. analog, power feedback.
        /// </summary>
        public string LoopControlType { get; set; }
        /// <summary>
        /// Contains the serial number of the Qstick.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Writes all numItems values under a section named after the laser, so the Laser property
        /// must be set before calling.
        /// </summary>
        public override void SaveToFile(string Filename)
        {
            if (settings == null)
            {
                throw new InvalidOperationException("Settings not loaded.");
            }
            IniFile ini = new IniFile(Filename);
            for (int i = 0; i < numItems; i++)
            {
                ini.WriteInt(laser.DetailedDeviceName, itemNames[i], settings[i]);
            }
        }

        public override void LoadFromFile(string Filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the settings from an INI file object
        /// </summary>
        /// <param name="Ini">Contains a reference out the opened INI file object.</param>
        /// <param name="IniSection">Contains the INI file section in which the settings are stored.</param>
        public void LoadFromIniFile(IniFile Ini, string IniSection)
        {
            // Replaces any existing array, so values read from the device earlier are dropped.
            settings = new int[numItems];
            // Indices 0 and 1 are not read from the file and stay 0 in the new array; a missing
            // key becomes -1.
            for (int i = 2; i < numItems; i++)
            {
                settings[i] = Ini.ReadInt(IniSection, itemNames[i], -1);
            }
            // ProductionDate and SerialNumber are not stored in the INI section and keep their
            // current values.
            PartNumber = Ini.ReadString(IniSection, "PartNumber", "");
            Manufacturer = Ini.ReadString(IniSection, "Manufacturer", "");
            DeviceDescription = Ini.ReadString(IniSection, "DeviceDescription", "");
            LoopControlType = Ini.ReadString(IniSection, "LoopControlType", "");
        }

        /// <summary>
        /// Writes the settings of the object to an INI file.
        /// </summary>
        /// <param name="Ini">Contains a reference to the INI file object.</param>
        /// <param name="IniSection">Contains the name of the section in which the settings
        /// should be stored.</param>
        public void SaveToIniFile(IniFile Ini, string IniSection)
        {
            // Mirrors LoadFromIniFile: indices 0 and 1 are not written, so a
            // load after a save leaves them at their defaults.
            for (int i = 2; i < numItems; i++)
            {
                Ini.WriteInt(IniSection, itemNames[i], settings[i]);
            }
            Ini.WriteString(IniSection, "PartNumber", PartNumber);
            Ini.WriteString(IniSection, "Manufacturer", Manufacturer);
            Ini.WriteString(IniSection, "DeviceDescription", DeviceDescription);
            Ini.WriteString(IniSection, "LoopControlType", LoopControlType);
        }

        #region Communication

        /// <summary>
        /// Sends the settings in a fixed order; each value is formatted to match what the matching
        /// item expects.
        /// </summary>
        public override void WriteToDevice()
        {
            #region Set settings

            // Both commands run before any value is sent, so every later write goes to a freshly
            // cleared EEPROM.
            laser.WriteString("INIT", "");
            laser.WriteString("C_DELETE_EEPROM", "1");
            // CalibrationVersion is always written as "0100" here, whatever the settings array
            // holds.
            laser.WriteString(itemWriteCmds[24], "0100");
            // HardwareVersion is sent as two-digit major and minor parts, e.g. 0x0106 ("1.6") becomes "0106".
            laser.WriteString(itemWriteCmds[23], (settings[23] / 256).ToString("00") + (settings[23] % 256).ToString("00"));
            laser.WriteString("C_DC", LoopControlType);
            laser.WriteString(itemWriteCmds[2], settings[2].ToString());
            laser.WriteString(itemWriteCmds[3], settings[3].ToString());
            laser.WriteString(itemWriteCmds[4], settings[4].ToString());
            laser.WriteString(itemWriteCmds[5], settings[5].ToString());
            laser.WriteString(itemWriteCmds[6], settings[6].ToString());
            laser.WriteString(itemWriteCmds[7], settings[7].ToString());
            laser.WriteString(itemWriteCmds[8], settings[8].ToString());
            laser.WriteString(itemWriteCmds[9], settings[9].ToString());
            laser.WriteString(itemWriteCmds[10], settings[10].ToString());
            laser.WriteString(itemWriteCmds[11], settings[11].ToString());
            laser.WriteString(itemWriteCmds[12], settings[12].ToString());
            laser.WriteString(itemWriteCmds[13], settings[13].ToString());
            laser.WriteString(itemWriteCmds[14], settings[14].ToString());
            // DeviceID goes out with an "ID" prefix and four digits, e.g. 7 becomes "ID0007";
            // ReadFromDevice strips the same prefix.
            laser.WriteString(itemWriteCmds[16], "ID" + settings[16].ToString("D4"));
            laser.WriteString("C_DN", PartNumber);
            laser.WriteString("C_DM", Manufacturer);
            laser.WriteString("C_DT", DeviceDescription);
            laser.WriteString(itemWriteCmds[18], settings[18].ToString());
            // The reset commands come after the values are written; the settings that follow them
            // are sent afterwards.
            laser.WriteString("C_RESET_SETTINGS", "1");
            laser.WriteString("C_RESET_RUNTIME", "1");
            // OpticalFeatures is always written as "A"; reading it back yields
            // SettingNotImplemented.
            laser.WriteString(itemWriteCmds[15], "A");
            laser.WriteString(itemWriteCmds[22], settings[22].ToString());
            DateTime now = DateTime.Today;
            // The production date is always set to today, overwriting any value that was read from
            // the device.
            ProductionDate = now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            laser.WriteString("C_PRODUCTION_DATE", ProductionDate);
            laser.WriteString("C_DS", SerialNumber);
            laser.WriteString(itemWriteCmds[17], settings[17].ToString());
            // Sent last so that everything written above is stored in one step.
            laser.WriteString("C_SAVE", "1");

            #endregion
        }

        /// <summary>
        /// Keeps values already in the array for items that have no read command; a new array
        /// starts with every item set to SettingNotAvailable.
        /// </summary>
        public override void ReadFromDevice()
        {
            if (settings == null)
            {
                settings = new int[numItems];
                for (int i = 0; i < numItems; i++)
                {
                    settings[i] = SettingNotAvailable;
                }
            }
            for (int i = 0; i < numItems; i++)
            {
                string str = "";

                // Items whose read command is empty are skipped and keep their previous value.
                if (!string.IsNullOrEmpty(LaserSettings.itemReadCmds[i]))
                {
                    try
                    {
                        str = laser.ReadString(LaserSettings.itemReadCmds[i]);

                        switch ((LaserSettingsItems)i)
                        {
                            case LaserSettingsItems.OpticalFeatures:
                                settings[i] = SettingNotImplemented;
                                break;
                            case LaserSettingsItems.HardwareVersion:
                            case LaserSettingsItems.CalibrationVersion:
                                // Convert something like "1.6" to 0x0106, i.e. 1.6 formatted as hex.
                                int pointIndex = str.IndexOf('.');

                                if (pointIndex > 0)
                                {
                                    // The minor part is decimal, not hex: "1.12" gives 1*256+12 =
                                    // 268 (0x010C).
                                    settings[i] = int.Parse(str.Substring(0, pointIndex)) * 256 + int.Parse(str.Substring(pointIndex+1));
                                }
                                else
                                {
                                    settings[i] = SettingParseError;
                                }

                                break;
                            case LaserSettingsItems.DeviceID:
                                if (str.StartsWith("ID"))
                                {
                                    settings[i] = int.Parse(str.Substring(2));
                                }
                                else
                                {
                                    settings[i] = SettingParseError;
                                }
                                break;
                            // Convert something like "20.180" to 20180, i.e. the temperature "20.180 degC"
                            // is stored as 20180 mK.
                            case LaserSettingsItems.LaserDefaultTemperature:
                                // Rounds to the nearest whole mK: "20.1805" gives 20180.5 and is
                                // stored as 20181.
                                settings[i] = (int)(float.Parse(str, CultureInfo.InvariantCulture) * 1000 + 0.5f);
                                break;
                            default:
                                settings[i] = int.Parse(str);
                                break;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // Command failed, so set the available flag to false.
                        settings[i] = SettingNotAvailable;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as a number format error, is logged here and
                        // marks only this item; the loop goes on with the next one.
                        System.Diagnostics.Debug.WriteLine("ReadFromDevice: msg=" + ex.Message + ", " + str + ", i=" + i.ToString());
                        settings[i] = SettingParseError;
                    }
                }
            }
            // These reads are outside the try block, so a failure here ends ReadFromDevice with an
            // exception.
            PartNumber = laser.ReadString("C_DN");
            Manufacturer = laser.ReadString("C_DM");
            DeviceDescription = laser.ReadString("C_DT");
            LoopControlType = laser.ReadString("C_DC");
            ProductionDate = laser.ReadString("C_PRODUCTION_DATE");
        }
        public void WriteCalibrationToDevice(string current, string power)
        {
            laser.WriteString("C_IOP_CW", current);
            laser.WriteString("C_IOP_POWERTABLE", power);
        }
        public void WriteString(string str1, string str2)
        {
            laser.WriteString(str1, str2);
        }
        #endregion

        /// <summary>
        /// Must equal the length of itemNames, itemDisplayNames, itemWriteCmds and itemReadCmds,
        /// which all share one index per item.
        /// </summary>
        private static int numItems = 31;

        /// <summary>
        /// The order must match the LaserSettingsItems enum, because ReadFromDevice casts the index
        /// to it.
        /// </summary>
        private static string[] itemNames = new string[]
        {
            "SettingsVersion", "SerialNumber", "LaserVoltage", "BasePlateNtcBValue", "BasePlateNtcNominalValue",
            "BasePlateOverTemperature", "BasePlateUnderTemperature", "LaserNtcBValue", "LaserNtcNominalValue",
            "LaserDefaultTemperature", "LaserTemperatureUpperLimit", "LaserTemperatureLowerLimit",
            "LaserOverTemperature", "LaserUnderTemperature", "TemperatureOkTolerance", "OpticalFeatures",
            "DeviceID", "MaxPower", "Wavelength", "MaxFrequency", "ThresholdCurrent", "OperatingCurrent_Analog",
            "OperatingCurrent_CW", "HardwareVersion", "CalibrationVersion", "CDRHDelay", "StartupEmission",
            "Echo", "IgnoreInterlock", "IgnoreKeySwitch", "SelfPowered"
        };

        private static string[] itemDisplayNames = new string[]
        {
            "Settings Version", "Serial Number", "Laser Voltage [?]", "Base Plate NTC B-Value",
            "Base Plate NTC Nominal Value", "Base Plate Over-Temperature [m°C]", "Base Plate Under-Temperature [m°C]",
            "Laser NTC B-Value", "Laser NTC Nominal Value", "Laser Default Temperature [m°C]",
            "Laser Temperature Upper Limit [m°C]", "Laser Temperature Lower Limit [m°C]",
            "Laser Over-Temperature [m°C]", "Laser Under-Temperature [m°C]", "Temperature OK Tolerance [mK]",
            "Optical Features", "Device ID", "Max. Power [mW]", "Emission Wavelength [nm]", "Max. Frequency [Hz]",
            "Threshold Current", "Operating Current Analog", "Operating Current CW", "Hardware Version",
            "Calibration Version", "CDRH Delay", "Startup Emission", "Echo", "Ignore Interlock",
            "Ignore Key Switch", "Self-Powered"
        };

        /// <summary>
        /// An empty entry means the item cannot be written with its own command; WriteToDevice
        /// sends only the indices it lists.
        /// </summary>
        private static string[] itemWriteCmds = new string[]
        {
            "", "C_DS", "C_LASERVOLTAGE", "C_BASE_NTC_B_VALUE", "C_BASE_NTC_NOMINAL_VALUE",
            "C_BASE_OVER_TEMPERATURE", "C_BASE_UNDER_TEMPERATURE", "C_LASER_NTC_B_VALUE",
            "C_LASER_NTC_NOMINAL_VALUE", "C_LASER_TEMPERATURE", "C_LASER_TEMPERATURE_UPPER_LIMIT",
            "C_LASER_TEMPERATURE_LOWER_LIMIT", "C_LASER_OVER_TEMPERATURE", "C_LASER_UNDER_TEMPERATURE",
            "C_TEMPERATURE_OK_TOLERANCE", "C_DF", "C_DI", "C_LP", "C_DW", "C_LF", "C_ITH", "", "C_IOP_CW",
            "C_DH", "C_VERSION", "SC", "SO", "SE", "SI", "SK", "SA"
        };

        /// <summary>
        /// Some items are read with a different command than they are written with, for example
        /// "TD" here and "C_LASER_TEMPERATURE" for writing.
        /// </summary>
        private static string[] itemReadCmds = new string[]
        {
            "", "DS", "C_LASERVOLTAGE", "C_BASE_NTC_B_VALUE", "C_BASE_NTC_NOMINAL_VALUE",
            "C_BASE_OVER_TEMPERATURE", "C_BASE_UNDER_TEMPERATURE", "C_LASER_NTC_B_VALUE",
            "C_LASER_NTC_NOMINAL_VALUE", "TD", "C_LASER_TEMPERATURE_UPPER_LIMIT",
            "C_LASER_TEMPERATURE_LOWER_LIMIT", "C_LASER_OVER_TEMPERATURE", "C_LASER_UNDER_TEMPERATURE",
            "C_TEMPERATURE_OK_TOLERANCE", "DF", "DI", "LP", "DW", "LF", "C_ITH", "", "C_IOP_CW",
            "C_DH", "C_VERSION", "SC", "SO", "SE", "SI", "SK", "SA"
        };
    }
}
