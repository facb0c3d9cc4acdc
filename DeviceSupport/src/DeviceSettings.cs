using System;
using RgbDriverKit;
using ScienceKit;

namespace DeviceSupport
{
    #region Base class
    /// <summary>
    /// Base class for loading/storing individual device settings. Refer to device
    /// manuals or AllMeasurements.htm to find out what parameters are supported and
    /// can be changed.
    /// </summary>
    public abstract class DeviceSettings
    {
        /// <summary>
        /// Set by the concrete constructor; every subclass casts it to its own device type.
        /// </summary>
        protected Device device;

        /// <summary>
        /// Load the settings from the device and store into internal memory, does not change
        /// the file.
        /// </summary>
        public abstract void ReadFromDevice();

        /// <summary>
        /// Stores settings from internal memory on device, does not store to file.
        /// </summary>
        public abstract void WriteToDevice();

        /// <summary>
        /// Read the settings from a file, does not change the device.
        /// </summary>
        public abstract void LoadFromFile(string Filename);

        /// <summary>
        /// Store settings from internal memory into a file. Note that if the directory does
        /// not exist, the file cannot be created.
        /// </summary>
        public abstract void SaveToFile(string Filename);

        /// <summary>
        /// Get one of the settings by its index.
        /// </summary>
        public abstract int this[int ItemIndex] { get; set; }

        /// <summary>
        /// Get the number of settings items for this device.
        /// </summary>
        public abstract int NumItems { get; }

        /// <summary>
        /// Get the machine-readable names of the settings items, the values match the setting
        /// indices.
        /// </summary>
        public abstract string[] ItemNames { get; }

        /// <summary>
        /// Get the human-readable names of the settings items, the values match the setting
        /// indices.
        /// </summary>
        public abstract string[] ItemDisplayNames { get; }

        /// <summary>
        /// Get the index of the setting with the specified name. The name is case sensitive.
        /// </summary>
        protected abstract int GetItemIndex(string ItemName);

        /// <summary>
        /// Get the value of the settings item with the specified name (case sensitive).
        /// </summary>
        public virtual int GetItem(string ItemName)
        {
            return this[GetItemIndex(ItemName)];
        }

        /// <summary>
        /// Set the value of the settings item with the specified name (case sensitive).
        /// </summary>
        public virtual void SetItem(string ItemName, int Value)
        {
            this[GetItemIndex(ItemName)] = Value;
        }
    }
    #endregion

    #region Uniqued component of Rgb spectrometer, qstick

    /// <summary>
    /// Settings for RgbSpectrometer (non-calibrated). The RGB Spectrometer has 19 settings, stored as
    /// an array of 19 items. In contrast to the Qstick settings, you do not have to write all integers
    /// into a settings string, instead you can write individual values, which is much faster.
    /// </summary>
    public class RgbSpectrometerSettings : DeviceSettings
    {
        /// <summary>
        /// Null until ReadFromDevice or LoadFromFile runs. Its length follows numItems at the time
        /// it is allocated.
        /// </summary>
        protected int[] settings;
        /// <summary>
        /// Instance field so a derived constructor can raise it before the first read. Evdavan
        /// sets 30.
        /// </summary>
        protected int numItems = 19;

        /// <summary>
        /// Initialize settings for the specified spectrometer. These settings are also used for derived
        /// classes with different numbers of setting items, such as calibrated spectrometers, QStick spectrometers,
        /// or the Evdavan spectrometer.
        /// </summary>
        public RgbSpectrometerSettings(RgbSpectrometer Spectrometer)
        {
            device = Spectrometer;
        }

        /// <summary>
        /// Get the number of settings items for this device.
        /// </summary>
        public override int NumItems
        {
            get
            {
                return numItems;
            }
        }

        /// <summary>
        /// Get the human-readable names of the settings items.
        /// </summary>
        public override string[] ItemDisplayNames
        {
            get
            {
                return itemDisplayNames;
            }
        }

        /// <summary>
        /// Get the machine-readable names of the settings items.
        /// </summary>
        public override string[] ItemNames
        {
            get
            {
                return itemNames;
            }
        }

        /// <summary>
        /// Get the device as an RgbSpectrometer object.
        /// </summary>
        public RgbSpectrometer Spectr
        {
            get
            {
                return device as RgbSpectrometer;
            }
        }

        /// <summary>
        /// Read the settings from the device and store in local memory.
        /// </summary>
        public override void ReadFromDevice()
        {
            // A fresh array on each read, so the length always matches the current numItems.
            settings = new int[numItems];
            RgbSpectrometer spectr = device as RgbSpectrometer;
            // The same code goes to FSE before every FSA/FSD sequence, here and in the single-item
            // helpers.
            spectr.WriteInteger("FSE", 0x67CF); // code for "Kombikommando"
            for (int i = 0; i < numItems; i++)
            {
                // Device addresses are one-based while array indices are zero-based. FWHM at index
                // 18 is read through FSA 19.
                spectr.WriteInteger("FSA", i + 1);
                settings[i] = spectr.ReadInteger("FSD");
            }
        }

        /// <summary>
        /// Write the settings from local memory to the device.
        /// </summary>
        public override void WriteToDevice()
        {
            if (settings == null)
                throw new InvalidOperationException("Settings not loaded.");

            RgbSpectrometer spectr = device as RgbSpectrometer;
            spectr.WriteInteger("FSE", 0x67CF); // code for "Kombikommando"
            for (int i = 0; i < numItems; i++)
            {
                spectr.WriteInteger("FSA", i + 1);
                spectr.WriteInteger("FSD", settings[i]);
            }
            // Reset is issued once, after the last item has been written.
            spectr.Reset();
        }

        /// <summary>
        /// Searches the virtual ItemNames, so derived classes resolve names against their longer
        /// lists.
        /// </summary>
        protected override int GetItemIndex(string ItemName)
        {
            int index = Array.IndexOf(this.ItemNames, ItemName);
            if (index < 0)
                throw new ArgumentException("Settings item '" + ItemName + "' not found.");
            return index;
        }

        /// <summary>
        /// Get a single settings item by its index.
        /// </summary>
        public override int this[int ItemIndex]
        {
            get
            {
                if (settings == null)
                    throw new InvalidOperationException("Settings not loaded.");
                return settings[ItemIndex];
            }
            set
            {
                if (settings == null)
                    throw new InvalidOperationException("Settings not loaded.");
                settings[ItemIndex] = value;
            }
        }

        public override void SaveToFile(string Filename)
        {
            if (settings == null)
                throw new InvalidOperationException("Settings not loaded.");

            IniFile ini = new IniFile(Filename);

            // One key per item in the section named after DetailedDeviceName, so files can hold
            // several devices side by side.
            for (int i = 0; i < numItems; i++)
                ini.WriteInt(device.DetailedDeviceName, ItemNames[i], settings[i]);
        }

        public override void LoadFromFile(string Filename)
        {
            // Loading without a prior device read starts from zeros.
            if (settings == null)
                settings = new int[numItems];

            IniFile ini = new IniFile(Filename);
            for (int i = 0; i < numItems; i++)
                settings[i] = ini.ReadInt(device.DetailedDeviceName,
                    ItemNames[i], settings[i]);
        }

        /// <summary>
        /// Each value must equal the item's index in itemNames and itemDisplayNames. The device
        /// address is the value plus one.
        /// </summary>
        public enum Items : int
        {
            SerialNumber = 0,
            NumDataValues = 1,
            FirstDarkPixel = 2,
            NumDarkPixels = 3,
            FirstPixel = 4,
            NumPixels = 5,
            MaxValue = 6,
            MaxExpTime = 7,
            MinExpTime = 8,
            HardwareConfig = 9,
            DeviceID = 10,
            HardwareVersion = 11,
            Trimming = 12,
            InternalOffset = 13,
            MirrorSpectrum = 14,
            PortConfig = 15,
            TriggerConfig = 16,
            LowJitterCounts = 17,
            FWHM = 18
        }

        private static string[] itemDisplayNames = new string[] {
            "Serial number",
            "No. of data values",
            "First dark pixel",
            "No. of dark pixels",
            "First pixel",
            "Number of pixels",
            "Max. value",
            "Max. exp. time",
            "Min. exp. time",
            "Hardware Config",
            "Device ID",
            "Hardware version",
            "Trimming",
            "Internal offset",
            "Mirror Spectrum",
            "Port Config",
            "Trigger Config",
            "Low Jitter Count",
            "FWHM"
        };

        private static string[] itemNames = new string[] {
            "SerialNumber",
            "NumDataValues",
            "FirstDarkPixel",
            "NumDarkPixels",
            "FirstPixel",
            "NumPixels",
            "MaxValue",
            "MaxExpTime",
            "MinExpTime",
            "HardwareConfig",
            "DeviceID",
            "HardwareVersion",
            "Trimming",
            "InternalOffset",
            "MirrorSpectrum",
            "PortConfig",
            "TriggerConfig",
            "LowJitterCounts",
            "FWHM"
        };

        #region direct read/write of individual items
        /// <summary>
        /// Reads one item without loading the whole set. Example: Items.MaxExpTime (7) is read at
        /// FSA 8.
        /// </summary>
        public static int ReadSingleItem(RgbSpectrometer Spectr, Items item)
        {
            // read config from device
            Spectr.WriteInteger("FSE", 0x67CF);
            Spectr.WriteInteger("FSA", (int)item + 1);
            return Spectr.ReadInteger("FSD");
        }

        /// <summary>
        /// Unlike WriteToDevice, this resets after every single write.
        /// </summary>
        public static void WriteSingleItem(RgbSpectrometer Spectr, Items item, int value)
        {
            Spectr.WriteInteger("FSE", 0x67CF);
            Spectr.WriteInteger("FSA", (int)item + 1);
            Spectr.WriteInteger("FSD", value);
            Spectr.Reset();
        }
        #endregion
    }
    #endregion

    #region Settings for all calibrated spectrometers

    /// <summary>
    /// Settings for Evdavan calibrated spectrometer. This has 11 more items than the base class, i.e. 30
    /// settings items.
    /// </summary>
    public class EvdavanSpectrometerSettings : RgbSpectrometerSettings
    {
        /// <summary>
        /// The base constructor only stores the device, so null is passed and device is assigned
        /// here instead.
        /// </summary>
        public EvdavanSpectrometerSettings(CalibratedSpectrometer Spectrometer)
            : base(null)
        {
            // Must be set before ReadFromDevice or LoadFromFile allocates the array, which happens
            // only after construction.
            this.numItems = 30;
            this.device = Spectrometer;
        }

        /// <summary>
        /// Hides the base list. Entries 0-18 repeat the base order, so Items and the FSA addresses
        /// stay valid.
        /// </summary>
        private static string[] itemDisplayNames = new string[] {
            "Serial number",
            "No. of data values",
            "First dark pixel",
            "No. of dark pixels",
            "First pixel",
            "Number of pixels",
            "Max. value",
            "Max. exp. time",
            "Min. exp. time",
            "Hardware Config",
            "Device ID",
            "Hardware version",
            "Trimming",
            "Internal offset",
            "Mirror Spectrum",
            "Port Config",
            "Trigger Config",
            "Low Jitter Count",
            "FWHM",
            "Exposure time [µs]",
            "Averaging",
            "Fluorescence threshold",
            "Peak 0 threshold",
            "Peak 1 threshold",
            "Peak 2 threshold",
            "Peaks required",
            "Fluorescence start/end",
            "Peak 0 start/width",
            "Peak 1 start/width",
            "Peak 2 start/width"
        };

        private static string[] itemNames = new string[] {
            "SerialNumber",
            "NumDataValues",
            "FirstDarkPixel",
            "NumDarkPixels",
            "FirstPixel",
            "NumPixels",
            "MaxValue",
            "MaxExpTime",
            "MinExpTime",
            "HardwareConfig",
            "DeviceID",
            "HardwareVersion",
            "Trimming",
            "InternalOffset",
            "MirrorSpectrum",
            "PortConfig",
            "TriggerConfig",
            "LowJitterCounts",
            "FWHM",
            "ExposureTime",
            "Averaging",
            "FluorescenceThreshold",
            "Peak0Threshold",
            "Peak1Threshold",
            "Peak2Threshold",
            "PeaksRequired",
            "FluorescenceStartEnd",
            "Peak0StartWidth",
            "Peak1StartWidth",
            "Peak2StartWidth"
        };

        /// <summary>
        /// Get the human-readable names of the settings items.
        /// </summary>
        public override string[] ItemDisplayNames
        {
            get
            {
                return itemDisplayNames;
            }
        }

        /// <summary>
        /// Get the machine-readable names of the settings items.
        /// </summary>
        public override string[] ItemNames
        {
            get
            {
                return itemNames;
            }
        }
    }
    #endregion

    #region Qstick-specific substructure of Qstick-based instruments

    /// <summary>
    /// Settings for Qstick-based spectrometer.
    /// </summary>
    public class QstickSettings : DeviceSettings
    {
        /// <summary>
        /// Here the device returns and accepts the whole array in one call rather than item by
        /// item.
        /// </summary>
        private int[] settings;
        /// <summary>
        /// Static, so derived classes hide it with their own count. That is why they must override
        /// NumItems as well.
        /// </summary>
        private static int numItems = 19;

        /// <summary>
        /// Create settings management object for the specified instrument, and initialize with default values.
        /// </summary>
        public QstickSettings(Qstick Spectrometer)
        {
            device = Spectrometer;
        }

        /// <summary>
        /// Get the number of settings items for this device.
        /// </summary>
        public override int NumItems
        {
            get
            {
                return numItems;
            }
        }

        /// <summary>
        /// Get the human-readable names of the settings items.
        /// </summary>
        public override string[] ItemDisplayNames
        {
            get
            {
                return itemDisplayNames;
            }
        }

        /// <summary>
        /// Get the machine-readable names of the settings items.
        /// </summary>
        public override string[] ItemNames
        {
            get
            {
                return itemNames;
            }
        }

        private static string[] itemDisplayNames = new string[] {
            "Serial number",
            "No. of data values",
            "First dark pixel",
            "No. of dark pixels",
            "First pixel",
            "Number of pixels",
            "Max. value",
            "Max. exp. time",
            "Min. exp. time",
            "Hardware Config",
            "Device ID",
            "Hardware version",
            "Trimming",
            "Internal offset",
            "Mirror Spectrum",
            "Port Config",
            "Trigger Config",
            "Low Jitter Count",
            "FWHM"
        };

        private static string[] itemNames = new string[] {
            "SerialNumber",
            "NumDataValues",
            "FirstDarkPixel",
            "NumDarkPixels",
            "FirstPixel",
            "NumPixels",
            "MaxValue",
            "MaxExpTime",
            "MinExpTime",
            "HardwareConfig",
            "DeviceID",
            "HardwareVersion",
            "Trimming",
            "InternalOffset",
            "MirrorSpectrum",
            "PortConfig",
            "TriggerConfig",
            "LowJitterCounts",
            "FWHM"
        };

        public override void ReadFromDevice()
        {
            Qstick spectr = device as Qstick;
            // The device may return more or fewer values than listed here.
            settings = spectr.ReadSettings(0x67CF); // code of "Kombibefehl"
            // not reading all settings currently
            Array.Resize(ref settings, NumItems);
        }

        public override void WriteToDevice()
        {
            Qstick spectr = device as Qstick;
            if (settings == null)
                throw new InvalidOperationException("Settings not loaded.");
            // Sends the whole array, including any zero-padded tail.
            spectr.WriteSettings(0x67CF, settings);
        }

        protected override int GetItemIndex(string ItemName)
        {
            int index = Array.IndexOf(this.ItemNames, ItemName);
            if (index < 0)
                throw new ArgumentException("Settings item '" + ItemName + "' not found.");
            return index;
        }

        public override int this[int ItemIndex]
        {
            get
            {
                if (settings == null)
                    throw new InvalidOperationException("Settings not loaded.");
                return settings[ItemIndex];
            }
            set
            {
                if (settings == null)
                    throw new InvalidOperationException("Settings not loaded.");
                settings[ItemIndex] = value;
            }
        }

        public override void SaveToFile(string Filename)
        {
            Qstick spectr = device as Qstick;
            if (settings == null)
                throw new InvalidOperationException("Settings not loaded.");

            IniFile ini = new IniFile(Filename);

            for (int i = 0; i < this.NumItems; i++)
                ini.WriteInt(spectr.DetailedDeviceName, ItemNames[i], settings[i]);
        }

        public override void LoadFromFile(string Filename)
        {
            // Derived classes inherit this, so none of the Qstick-based settings can load from a
            // file.
            throw new NotSupportedException("Loading settings from a file is not supported for this device.");
        }

        /// <summary>
        /// Indices are zero-based array positions here, unlike the one-based FSA addresses of the
        /// RGB spectrometer.
        /// </summary>
        public enum Items : int
        {
            SerialNumber = 0,
            NumDataValues = 1,
            FirstDarkPixel = 2,
            NumDarkPixels = 3,
            FirstPixel = 4,
            NumPixels = 5,
            MaxValue = 6,
            MaxExpTime = 7,
            MinExpTime = 8,
            HardwareConfig = 9,
            DeviceID = 10,
            HardwareVersion = 11,
            Trimming = 12,
            InternalOffset = 13,
            MirrorSpectrum = 14,
            PortConfig = 15,
            TriggerConfig = 16,
            LowJitterCounts = 17,
            FWHM = 18
        }
        #region direct read/write of individual items

        /// <summary>
        /// Fetches the full settings array just to return one element.
        /// </summary>
        public static int ReadSingleItem(Qstick Spectr, Items item)
        {
            // read config from device
            int[] config = Spectr.ReadSettings(0x67CF);
            return config[(int)item];
        }

        /// <summary>
        /// Read-modify-write of the full array. After resizing to 19, only the first 19 values are
        /// sent back.
        /// </summary>
        public static void WriteSingleItem(Qstick Spectr, Items item, int value)
        {
            int[] config = Spectr.ReadSettings(0x67CF);
            config[(int)item] = value;
            System.Array.Resize(ref config, numItems);
            Spectr.WriteSettings(0x67CF, config);
        }
        #endregion
    }

    #region more settings (not in release)
    /// <summary>
    /// Settings for JalnovelHandheld spectrometer.
    /// NOTE: this is not in release yet.
    /// </summary>
    public class JalnovelHandheldSettings : QstickSettings
    {
        /// <summary>
        /// Reuses the Qstick read, write and save logic. Only the count and the name lists differ.
        /// </summary>
        public JalnovelHandheldSettings(Qstick Spectrometer)
            : base(Spectrometer)
        {
        }

        /// <summary>
        /// Get the number of settings items for this device.
        /// </summary>
        public override int NumItems
        {
            get
            {
                return numItems;
            }
        }

        /// <summary>
        /// Get the human-readable names of the settings items.
        /// </summary>
        public override string[] ItemDisplayNames
        {
            get
            {
                return itemDisplayNames;
            }
        }

        /// <summary>
        /// Get the machine-readable names of the settings items.
        /// </summary>
        public override string[] ItemNames
        {
            get
            {
                return itemNames;
            }
        }

        /// <summary>
        /// Hides the base count of 19. It is used by WriteSingleItem here and returned by the
        /// NumItems override.
        /// </summary>
        private static int numItems = 31;

        /// <summary>
        /// Index 21 is Max. temperature, so the fluorescence and peak items sit one position later
        /// than in the Evdavan list.
        /// </summary>
        private static string[] itemDisplayNames = new string[] {
            "Serial number",
            "No. of data values",
            "First dark pixel",
            "No. of dark pixels",
            "First pixel",
            "Number of pixels",
            "Max. value",
            "Max. exp. time",
            "Min. exp. time",
            "Hardware Config",
            "Device ID",
            "Hardware version",
            "Trimming",
            "Internal offset",
            "Mirror Spectrum",
            "Port Config",
            "Trigger Config",
            "Low Jitter Count",
            "FWHM",
            "Exposure time [µs]",
            "Averaging",
            "Max. temperature",
            "Fluorescence threshold",
            "Peak 0 threshold",
            "Peak 1 threshold",
            "Peak 2 threshold",
            "Peaks required",
            "Fluorescence start/end",
            "Peak 0 start/width",
            "Peak 1 start/width",
            "Peak 2 start/width"
        };

        static string[] itemNames = new string[] {
            "SerialNumber",
            "NumDataValues",
            "FirstDarkPixel",
            "NumDarkPixels",
            "FirstPixel",
            "NumPixels",
            "MaxValue",
            "MaxExpTime",
            "MinExpTime",
            "HardwareConfig",
            "DeviceID",
            "HardwareVersion",
            "Trimming",
            "InternalOffset",
            "MirrorSpectrum",
            "PortConfig",
            "TriggerConfig",
            "LowJitterCounts",
            "FWHM",
            "ExposureTime",
            "Averaging",
            "MaxTemperature",
            "FluorescenceThreshold",
            "Peak0Threshold",
            "Peak1Threshold",
            "Peak2Threshold",
            "PeaksRequired",
            "FluorescenceStartEnd",
            "Peak0StartWidth",
            "Peak1StartWidth",
            "Peak2StartWidth"
        };

        #region direct read/write of individual items
        /// <summary>
        /// Items comes from QstickSettings and names only indices 0-18; higher indices need a cast.
        /// The array is resized to 31 before writing.
        /// </summary>
        public static void WriteSingleItem(Qstick Spectr, Items item, int value)
        {
            int[] config = Spectr.ReadSettings(0x67CF);
            config[(int)item] = value;
            System.Array.Resize(ref config, numItems);
            Spectr.WriteSettings(0x67CF, config);
        }
        #endregion
    }

    /// <summary>
    /// Settings for TalvoRo spectrometer.
    /// NOTE: this is not in release yet.
    /// </summary>
    public class TalvoRoSettings : QstickSettings
    {
        /// <summary>
        /// Reuses the Qstick logic with 31 items. Entries 19-30 are the light-source values in
        /// groups of four.
        /// </summary>
        public TalvoRoSettings(Qstick Spectrometer)
            : base(Spectrometer)
        {
        }

        /// <summary>
        /// Get the number of settings items for this device.
        /// </summary>
        public override int NumItems
        {
            get
            {
                return numItems;
            }
        }

        /// <summary>
        /// Get the human-readable names of the settings items.
        /// </summary>
        public override string[] ItemDisplayNames
        {
            get
            {
                return itemDisplayNames;
            }
        }

        /// <summary>
        /// Get the machine-readable names of the settings items.
        /// </summary>
        public override string[] ItemNames
        {
            get
            {
                return itemNames;
            }
        }

        private static int numItems = 31;

        private static string[] itemDisplayNames = new string[] {
            "Serial number",
            "No. of data values",
            "First dark pixel",
            "No. of dark pixels",
            "First pixel",
            "Number of pixels",
            "Max. value",
            "Max. exp. time",
            "Min. exp. time",
            "Hardware Config",
            "Device ID",
            "Hardware version",
            "Trimming",
            "Internal offset",
            "Mirror Spectrum",
            "Port Config",
            "Trigger Config",
            "Low Jitter Count",
            "FWHM",
            "LS max. power (nW) [0]",
            "LS max. power (nW) [1]",
            "LS max. power (nW) [2]",
            "LS max. power (nW) [3]",
            "LS max. power (raw) [0]",
            "LS max. power (raw) [1]",
            "LS max. power (raw) [2]",
            "LS max. power (raw) [3]",
            "LS default power (raw) [0]",
            "LS default power (raw) [1]",
            "LS default power (raw) [2]",
            "LS default power (raw) [3]"
        };

        private static string[] itemNames = new string[] {
            "SerialNumber",
            "NumDataValues",
            "FirstDarkPixel",
            "NumDarkPixels",
            "FirstPixel",
            "NumPixels",
            "MaxValue",
            "MaxExpTime",
            "MinExpTime",
            "HardwareConfig",
            "DeviceID",
            "HardwareVersion",
            "Trimming",
            "InternalOffset",
            "MirrorSpectrum",
            "PortConfig",
            "TriggerConfig",
            "LowJitterCounts",
            "FWHM",
            "LightSourceMaxPower_nW[0]",
            "LightSourceMaxPower_nW[1]",
            "LightSourceMaxPower_nW[2]",
            "LightSourceMaxPower_nW[3]",
            "LightSourceMaxPower_value[0]",
            "LightSourceMaxPower_value[1]",
            "LightSourceMaxPower_value[2]",
            "LightSourceMaxPower_value[3]",
            "LightSourceDefaultPower_value[0]",
            "LightSourceDefaultPower_value[1]",
            "LightSourceDefaultPower_value[2]",
            "LightSourceDefaultPower_value[3]"
        };


        #region direct read/write of individual items
        /// <summary>
        /// Same read-modify-write as the base, but resized to 31 so the light-source entries are
        /// written back.
        /// </summary>
        public static void WriteSingleItem(Qstick Spectr, Items item, int value)
        {
            int[] config = Spectr.ReadSettings(0x67CF);
            config[(int)item] = value;
            System.Array.Resize(ref config, numItems);
            Spectr.WriteSettings(0x67CF, config);
        }
        #endregion
    }
    #endregion
    #endregion
}
