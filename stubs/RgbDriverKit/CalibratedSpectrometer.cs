// Stands in for the missing driver library RgbDriverKit: spectrometer with processing steps and calibration data.
using System;
using System.IO;

namespace RgbDriverKit
{
    /// <summary>
    /// Spectrometer whose spectra are processed on the PC (offset, nonlinearity, dark spectrum, bad pixels,
    /// exposure normalisation, sensitivity, smoothing) with a user calibration kept per device.
    /// </summary>
    public abstract class CalibratedSpectrometer : Spectrometer
    {
        protected SpectrumData currentSpectrum;
        protected DateTime timeStamp;
        protected float loadLevel = -1;
        protected SpectrometerProcessing availableProcessingSteps;
        protected SpectrometerProcessing defaultProcessingSteps;
        protected SpectrometerProcessing processingSteps;
        /// <summary>Raw values per readout, dark and dummy pixels included.</summary>
        protected int numDataValues;
        /// <summary>Optically active pixels.</summary>
        public int numRealPixels;
        protected int firstRealPixel;
        protected int numDarkPixels;
        protected int firstDarkPixel;
        protected bool mirrorSpectrum;
        protected float[] nonlinearityCoefficients = new float[] { 1 };
        /// <summary>Counts per unit of light for each pixel; 0 means no calibration.</summary>
        protected float[] sensitivityCalibration = new float[0];
        protected string calibrationLoadError = "";
        protected float calibrationTemperatureWavelengths = float.NaN;
        protected float calibrationTemperatureNonlinearity = float.NaN;
        protected float calibrationTemperatureDarkSpectra = float.NaN;
        protected float calibrationTemperatureSensitivity = float.NaN;
        protected bool canRestoreFactoryCalibration;
        /// <summary>Dark spectra [exposure time index, pixel].</summary>
        public float[,] darkSpec = new float[0, 0];
        private float[] darkSpecTimes = new float[0];
        private float[] sensitivitySmoothing = new float[0];
        private byte[] userData;
        private bool rawData;
        private SpectrometerProcessing stepsBeforeRawData;
        private int externalTriggerSource;

        /// <summary>
        /// Folder of the calibration files of all devices.
        /// </summary>
        public static string CalibrationDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RgbDriverKit");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        private string CalibrationFileName
        {
            get
            {
                string name = "Calibration-" + modelName + serialNo + ".dat";
                foreach (char c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                return Path.Combine(CalibrationDataPath, name);
            }
        }

        /// <summary>
        /// Returns and consumes the next spectrum, processed as ProcessingSteps selects.
        /// </summary>
        public virtual SpectrumData GetSpectrumData()
        {
            SpectrumData d = currentSpectrum;
            if (d == null || d.Spectrum == null)
                throw new InvalidOperationException("No data to read.");
            currentSpectrum = null;
            return ProcessSpectrum(d);
        }

        /// <summary>
        /// Runs all processing steps on a raw (summed) spectrum and keeps its load level and time stamp.
        /// </summary>
        internal SpectrumData ProcessSpectrum(SpectrumData d)
        {
            DoAdjustOffset(d);
            if (mirrorSpectrum)
                DoMirrorSpectrum(d.Spectrum);
            DoCorrectNonlinearity(d);
            DoCorrectDark(d);
            DoRemoveTemporaryBadPixels(d);
            DoIntensityCalculation(d);
            loadLevel = d.LoadLevel;
            timeStamp = d.TimeStamp;
            return d;
        }

        public override float[] GetSpectrum()
        {
            return GetSpectrumData().Spectrum;
        }

        public override DateTime TimeStamp
        {
            get { return timeStamp; }
        }

        public override float LoadLevel
        {
            get { return loadLevel; }
        }

        /// <summary>
        /// Processing steps applied to each spectrum; steps the device lacks are dropped.
        /// With permanent bad pixels removed a spectrum holds the real pixels only.
        /// </summary>
        public virtual SpectrometerProcessing ProcessingSteps
        {
            get { return processingSteps; }
            set
            {
                processingSteps = value & availableProcessingSteps;
                if (numDataValues > 0)
                    pixelCount = (processingSteps & SpectrometerProcessing.RemovePermanentBadPixels) != 0 ? numRealPixels : numDataValues;
            }
        }

        public SpectrometerProcessing AvailableProcessingSteps
        {
            get { return availableProcessingSteps; }
        }

        public SpectrometerProcessing DefaultProcessingSteps
        {
            get { return defaultProcessingSteps; }
        }

        /// <summary>
        /// True: no processing at all; false: the steps in use before are restored.
        /// </summary>
        public bool RawData
        {
            get { return rawData; }
            set
            {
                if (value)
                {
                    if (!rawData)
                        stepsBeforeRawData = ProcessingSteps;
                    ProcessingSteps = SpectrometerProcessing.None;
                }
                else if (rawData)
                    ProcessingSteps = stepsBeforeRawData;
                rawData = value;
            }
        }

        /// <summary>
        /// Nonlinearity correction: each value x is divided by c0 + c1 x + c2 x² + ...
        /// </summary>
        public float[] NonlinearityCoefficients
        {
            get { return nonlinearityCoefficients; }
            set
            {
                nonlinearityCoefficients = value;
                calibrationTemperatureNonlinearity = CurrentTemperature();
            }
        }

        /// <summary>
        /// Sensitivity of each pixel (counts per unit of light); setting it recomputes the smoothing.
        /// </summary>
        public float[] SensitivityCalibration
        {
            get { return sensitivityCalibration; }
            set
            {
                sensitivityCalibration = value;
                calibrationTemperatureSensitivity = CurrentTemperature();
                if (CanUseSensitivityCalibration)
                    CalculateSensitivitySmoothing();
            }
        }

        /// <summary>
        /// True if a sensitivity calibration is loaded.
        /// </summary>
        public bool CanUseSensitivityCalibration
        {
            get
            {
                if (sensitivityCalibration == null || sensitivityCalibration.Length < pixelCount)
                    return false;
                foreach (float s in sensitivityCalibration)
                    if (s > 0)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Switches the sensitivity calibration step on or off.
        /// </summary>
        public bool UseSensitivityCalibration
        {
            get { return (ProcessingSteps & SpectrometerProcessing.SensitivityCalibrationSpectrum) != 0; }
            set
            {
                if (value)
                    ProcessingSteps |= SpectrometerProcessing.SensitivityCalibrationSpectrum;
                else
                    ProcessingSteps &= ~SpectrometerProcessing.SensitivityCalibrationSpectrum;
            }
        }

        /// <summary>
        /// Factor per pixel that turns the sensitivity into its smoothed curve; 0 marks an invalid pixel.
        /// </summary>
        public float[] SensitivitySmoothing
        {
            get { return sensitivitySmoothing; }
        }

        /// <summary>
        /// Computes the smoothing factors: moving average of the sensitivity over 15 pixels divided by the
        /// sensitivity; pixels below 1 % of the maximum sensitivity are invalid.
        /// </summary>
        protected virtual void CalculateSensitivitySmoothing()
        {
            float[] s = sensitivityCalibration;
            float max = 0;
            foreach (float v in s)
                max = Math.Max(max, v);
            float[] result = new float[s.Length];
            const int half = 7;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] <= max * 0.01f)
                    continue;
                double sum = 0;
                int n = 0;
                for (int j = Math.Max(0, i - half); j <= Math.Min(s.Length - 1, i + half); j++)
                {
                    sum += s[j];
                    n++;
                }
                result[i] = (float)(sum / n / s[i]);
            }
            sensitivitySmoothing = result;
        }

        /// <summary>
        /// Exposure times of the stored dark spectra, ascending; empty if there are none.
        /// </summary>
        public float[] DarkSpecTimes
        {
            get { return darkSpecTimes; }
        }

        /// <summary>
        /// Replaces the dark spectra ([time index, pixel]); (null, null) clears them.
        /// </summary>
        public void DarkSetValues(float[] DarkSpecTimes, float[,] DarkSpec)
        {
            if (DarkSpecTimes == null || DarkSpec == null)
            {
                DarkInit(0);
                return;
            }
            int n = DarkSpecTimes.Length, len = DarkSpec.GetLength(1);
            int[] order = new int[n];
            float[] times = (float[])DarkSpecTimes.Clone();
            for (int i = 0; i < n; i++)
                order[i] = i;
            Array.Sort(times, order);
            float[,] spec = new float[n, len];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < len; j++)
                    spec[i, j] = DarkSpec[order[i], j];
            darkSpecTimes = times;
            darkSpec = spec;
            calibrationTemperatureDarkSpectra = CurrentTemperature();
        }

        /// <summary>
        /// Clears the dark spectra and sizes the storage for n of them.
        /// </summary>
        protected void DarkInit(int n)
        {
            darkSpecTimes = new float[n];
            darkSpec = new float[n, CalibrationLength];
        }

        /// <summary>
        /// Dark spectrum for an exposure time, linearly interpolated (or extrapolated) between the stored ones.
        /// </summary>
        public float[] DarkSpectrum(float ExposureTime)
        {
            int n = darkSpecTimes.Length;
            int len = Math.Max(pixelCount, darkSpec.GetLength(1));
            float[] result = new float[len];
            if (n == 0)
                return result;
            int k = 0;
            while (k < n - 2 && ExposureTime > darkSpecTimes[k + 1])
                k++;
            float w = 0;
            if (n > 1 && darkSpecTimes[k + 1] != darkSpecTimes[k])
                w = (ExposureTime - darkSpecTimes[k]) / (darkSpecTimes[k + 1] - darkSpecTimes[k]);
            for (int j = 0; j < darkSpec.GetLength(1); j++)
                result[j] = n > 1 ? darkSpec[k, j] + w * (darkSpec[k + 1, j] - darkSpec[k, j]) : darkSpec[0, j];
            return result;
        }

        public string CalibrationLoadError
        {
            get { return calibrationLoadError; }
        }

        public float CalibrationTemperatureDarkSpectra
        {
            get { return calibrationTemperatureDarkSpectra; }
        }

        public float CalibrationTemperatureSensitivity
        {
            get { return calibrationTemperatureSensitivity; }
        }

        /// <summary>
        /// False if the temperature differs too much from one of the calibration temperatures
        /// (12 K for dark spectra, 20 K for the others; NaN passes).
        /// </summary>
        public virtual bool CheckTemperature(out bool wavelengths, out bool nonlinearity, out bool darkSpectra, out bool sensitivity)
        {
            float temp = CurrentTemperature();
            wavelengths = !(Math.Abs(temp - calibrationTemperatureWavelengths) >= 20);
            nonlinearity = !(Math.Abs(temp - calibrationTemperatureNonlinearity) >= 20);
            darkSpectra = !(Math.Abs(temp - calibrationTemperatureDarkSpectra) >= 12);
            sensitivity = !(Math.Abs(temp - calibrationTemperatureSensitivity) >= 20);
            return wavelengths && nonlinearity && darkSpectra && sensitivity;
        }

        private float CurrentTemperature()
        {
            try
            {
                return CanReadTemperature ? Temperature : float.NaN;
            }
            catch
            {
                return float.NaN;
            }
        }

        public bool CanRestoreFactoryCalibration
        {
            get { return canRestoreFactoryCalibration; }
        }

        /// <summary>
        /// Replaces the selected parts of the calibration by the device's own (default) calibration.
        /// </summary>
        public virtual void RestoreFactoryCalibration(bool restoreWavelengths, bool restoreNonlinearity, bool restoreDarkSpectra, bool restoreSensitivity)
        {
            if (!canRestoreFactoryCalibration)
                throw new InvalidOperationException("No factory calibration available.");
            byte[] user = SerializeCalibrationData(515);
            LoadDefaultCalibration("");
            DeserializeCalibrationData(user, !restoreWavelengths, !restoreNonlinearity, !restoreDarkSpectra, !restoreSensitivity, true);
            if (CanUseSensitivityCalibration)
                CalculateSensitivitySmoothing();
        }

        /// <summary>
        /// Loads the user calibration from the device's file under CalibrationDataPath; without a file
        /// the device's default calibration is used.
        /// </summary>
        public virtual void LoadUserCalibration()
        {
            string file = CalibrationFileName;
            if (File.Exists(file))
                DeserializeCalibrationData(File.ReadAllBytes(file), true, true, true, true, true);
            else
                LoadDefaultCalibration("");
            if (CanUseSensitivityCalibration)
                CalculateSensitivitySmoothing();
        }

        /// <summary>
        /// Saves wavelength coefficients, nonlinearity, dark spectra, sensitivity and user data to the device's file.
        /// </summary>
        public virtual void SaveUserCalibration()
        {
            File.WriteAllBytes(CalibrationFileName, SerializeCalibrationData(515));
        }

        /// <summary>
        /// Free user data stored with the calibration; null if none.
        /// </summary>
        public byte[] UserData
        {
            get { return userData; }
            set { userData = value; }
        }

        /// <summary>
        /// I/O pin used as trigger input.
        /// </summary>
        public int ExternalTriggerSource
        {
            get { return externalTriggerSource; }
            set { externalTriggerSource = value; }
        }

        public virtual AuxInterfaces AuxInterfaceType
        {
            get { return AuxInterfaces.None; }
        }

        public virtual CommunicationInterface AuxInterface
        {
            get { return null; }
        }

        private int CalibrationLength
        {
            get { return Math.Max(pixelCount, Math.Max(numDataValues, numRealPixels)); }
        }

        /// <summary>
        /// Divides the sum by the averaging, subtracts the mean of the dark pixels (AdjustOffset) and
        /// keeps only the real pixels (RemovePermanentBadPixels).
        /// </summary>
        protected virtual void DoAdjustOffset(SpectrumData d)
        {
            float[] s = d.Spectrum;
            int averaging = Math.Max(1, d.Averaging);
            for (int i = 0; i < s.Length; i++)
                s[i] /= averaging;
            if (Applies(d, SpectrometerProcessing.AdjustOffset) && numDarkPixels > 0)
            {
                float offset = 0;
                for (int i = firstDarkPixel; i < firstDarkPixel + numDarkPixels; i++)
                    offset += s[i];
                offset /= numDarkPixels;
                for (int i = 0; i < s.Length; i++)
                    s[i] -= offset;
                d.SaturationValue -= offset;
                d.AppliedProcessingSteps |= SpectrometerProcessing.AdjustOffset;
            }
            if (Applies(d, SpectrometerProcessing.RemovePermanentBadPixels) && numRealPixels > 0 && numRealPixels < s.Length)
            {
                float[] real = new float[numRealPixels];
                Array.Copy(s, firstRealPixel, real, 0, numRealPixels);
                d.Spectrum = real;
                d.AppliedProcessingSteps |= SpectrometerProcessing.RemovePermanentBadPixels;
            }
        }

        /// <summary>
        /// Divides each value by the polynomial of nonlinearityCoefficients over the value.
        /// </summary>
        protected void DoCorrectNonlinearity(SpectrumData d)
        {
            if (!Applies(d, SpectrometerProcessing.CorrectNonlinearity) || nonlinearityCoefficients == null || nonlinearityCoefficients.Length == 0)
                return;
            float[] s = d.Spectrum;
            for (int i = 0; i < s.Length; i++)
            {
                double f = 0, x = 1;
                foreach (float c in nonlinearityCoefficients)
                {
                    f += c * x;
                    x *= s[i];
                }
                if (f > 0)
                    s[i] = (float)(s[i] / f);
            }
            d.AppliedProcessingSteps |= SpectrometerProcessing.CorrectNonlinearity;
        }

        /// <summary>
        /// Subtracts the dark spectrum for the exposure time of the spectrum.
        /// </summary>
        protected void DoCorrectDark(SpectrumData d)
        {
            if (!Applies(d, SpectrometerProcessing.SubtractDark) || darkSpecTimes.Length == 0)
                return;
            float[] dark = DarkSpectrum(d.ExposureTime);
            float[] s = d.Spectrum;
            // a spectrum with all pixels against dark spectra of the real pixels only
            int shift = (s.Length == numDataValues && darkSpec.GetLength(1) == numRealPixels) ? firstRealPixel : 0;
            for (int i = shift; i < s.Length && i - shift < darkSpec.GetLength(1); i++)
                s[i] -= dark[i - shift];
            d.AppliedProcessingSteps |= SpectrometerProcessing.SubtractDark;
        }

        /// <summary>
        /// Replaces single pixels that stand out from both neighbours far beyond the noise (spikes).
        /// </summary>
        protected void DoRemoveTemporaryBadPixels(SpectrumData d)
        {
            if (!Applies(d, SpectrometerProcessing.RemoveTemporaryBadPixels))
                return;
            float[] s = d.Spectrum;
            for (int i = 1; i < s.Length - 1; i++)
            {
                float m = (s[i - 1] + s[i + 1]) / 2;
                float limit = 5 * (float)Math.Sqrt(Math.Max(Math.Abs(m), 1)) + Math.Abs(s[i - 1] - s[i + 1]);
                if (Math.Abs(s[i] - m) > limit)
                    s[i] = m;
            }
            d.AppliedProcessingSteps |= SpectrometerProcessing.RemoveTemporaryBadPixels;
        }

        /// <summary>
        /// Normalises to counts per second, divides by the sensitivity (smoothed if selected) and smooths
        /// the spectrum over 5 pixels, as the steps select.
        /// </summary>
        protected void DoIntensityCalculation(SpectrumData d)
        {
            float[] s = d.Spectrum;
            if (Applies(d, SpectrometerProcessing.NormalizeExposureTime) && d.ExposureTime > 0)
            {
                for (int i = 0; i < s.Length; i++)
                    s[i] /= d.ExposureTime;
                d.AppliedProcessingSteps |= SpectrometerProcessing.NormalizeExposureTime;
            }
            if (Applies(d, SpectrometerProcessing.SensitivityCalibrationSpectrum) && CanUseSensitivityCalibration)
            {
                bool smooth = Applies(d, SpectrometerProcessing.SensitivityCalibrationSpectrmSmoothing) && sensitivitySmoothing.Length == sensitivityCalibration.Length;
                for (int i = 0; i < s.Length; i++)
                {
                    float sens = i < sensitivityCalibration.Length ? sensitivityCalibration[i] : 0;
                    if (smooth)
                        sens *= sensitivitySmoothing[i];
                    s[i] = sens > 0 ? s[i] / sens : 0;
                }
                d.AppliedProcessingSteps |= SpectrometerProcessing.SensitivityCalibrationSpectrum;
                if (smooth)
                    d.AppliedProcessingSteps |= SpectrometerProcessing.SensitivityCalibrationSpectrmSmoothing;
            }
            if (Applies(d, SpectrometerProcessing.Smoothing))
            {
                float[] r = new float[s.Length];
                for (int i = 0; i < s.Length; i++)
                {
                    float sum = 0;
                    int n = 0;
                    for (int j = Math.Max(0, i - 2); j <= Math.Min(s.Length - 1, i + 2); j++, n++)
                        sum += s[j];
                    r[i] = sum / n;
                }
                d.Spectrum = r;
                d.AppliedProcessingSteps |= SpectrometerProcessing.Smoothing;
            }
        }

        /// <summary>
        /// Reverses the pixel order in place.
        /// </summary>
        protected void DoMirrorSpectrum(float[] spectrum)
        {
            Array.Reverse(spectrum);
        }

        private bool Applies(SpectrumData d, SpectrometerProcessing step)
        {
            return (ProcessingSteps & step) != 0 && (d.AppliedProcessingSteps & step) == 0;
        }

        /// <summary>
        /// Calibration as bytes: number of real pixels and format version (2 bytes each, low byte first),
        /// then calibration temperatures, wavelength and nonlinearity coefficients, dark spectra,
        /// sensitivity and user data.
        /// </summary>
        protected virtual byte[] SerializeCalibrationData(ushort Version)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((ushort)numRealPixels);
            w.Write(Version);
            w.Write(calibrationTemperatureWavelengths);
            w.Write(calibrationTemperatureNonlinearity);
            w.Write(calibrationTemperatureDarkSpectra);
            w.Write(calibrationTemperatureSensitivity);
            w.Write(wavelengthCoefficients.Length);
            foreach (double c in wavelengthCoefficients)
                w.Write(c);
            w.Write(nonlinearityCoefficients.Length);
            foreach (float c in nonlinearityCoefficients)
                w.Write(c);
            w.Write(darkSpecTimes.Length);
            w.Write(darkSpec.GetLength(1));
            foreach (float t in darkSpecTimes)
                w.Write(t);
            foreach (float v in darkSpec)
                w.Write(v);
            w.Write(sensitivityCalibration.Length);
            foreach (float v in sensitivityCalibration)
                w.Write(v);
            w.Write(userData == null ? -1 : userData.Length);
            if (userData != null)
                w.Write(userData);
            w.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// Reads what SerializeCalibrationData wrote and takes the selected parts. On any fault the default
        /// calibration is loaded and 0 is returned; otherwise the number of bytes read.
        /// </summary>
        protected virtual int DeserializeCalibrationData(byte[] bytedata, bool wavelengths, bool nonlinearity, bool dark, bool sensitivity, bool userdata)
        {
            calibrationLoadError = "";
            if (bytedata == null || bytedata.Length < 4)
            {
                LoadDefaultCalibration("No calibration data available.");
                return 0;
            }
            try
            {
                BinaryReader r = new BinaryReader(new MemoryStream(bytedata));
                int pixels = r.ReadUInt16();
                int version = r.ReadUInt16();
                if (version != 513 && version != 515)
                    throw new ArgumentException("Invalid calibration data format version");
                if (numRealPixels > 0 && pixels != numRealPixels)
                    throw new ArgumentException("Calibration data are for " + pixels + " pixels, the device has " + numRealPixels);
                float tWl = r.ReadSingle(), tNl = r.ReadSingle(), tDark = r.ReadSingle(), tSens = r.ReadSingle();
                double[] wl = new double[r.ReadInt32()];
                for (int i = 0; i < wl.Length; i++)
                    wl[i] = r.ReadDouble();
                float[] nl = new float[r.ReadInt32()];
                for (int i = 0; i < nl.Length; i++)
                    nl[i] = r.ReadSingle();
                int numDark = r.ReadInt32(), darkLength = r.ReadInt32();
                float[] times = new float[numDark];
                for (int i = 0; i < numDark; i++)
                    times[i] = r.ReadSingle();
                float[,] darks = new float[numDark, darkLength];
                for (int i = 0; i < numDark; i++)
                    for (int j = 0; j < darkLength; j++)
                        darks[i, j] = r.ReadSingle();
                float[] sens = new float[r.ReadInt32()];
                for (int i = 0; i < sens.Length; i++)
                    sens[i] = r.ReadSingle();
                int userLength = r.ReadInt32();
                byte[] user = userLength < 0 ? null : r.ReadBytes(userLength);
                if (user != null && user.Length != userLength)
                    throw new EndOfStreamException();

                if (wavelengths)
                {
                    wavelengthCoefficients = wl;
                    calibrationTemperatureWavelengths = tWl;
                }
                if (nonlinearity)
                {
                    nonlinearityCoefficients = nl;
                    calibrationTemperatureNonlinearity = tNl;
                }
                if (dark)
                {
                    darkSpecTimes = times;
                    darkSpec = darks;
                    calibrationTemperatureDarkSpectra = tDark;
                }
                if (sensitivity)
                {
                    sensitivityCalibration = sens;
                    calibrationTemperatureSensitivity = tSens;
                }
                if (userdata)
                    userData = user;
                return (int)r.BaseStream.Position;
            }
            catch (Exception ex)
            {
                LoadDefaultCalibration(string.Format("{0} (V{1}.{2})", ex.Message, bytedata[3], bytedata[2]));
                return 0;
            }
        }

        /// <summary>
        /// Loads the device's default calibration: linear wavelengths over the pixel index, no nonlinearity,
        /// dark spectra or sensitivity. Reason is kept as CalibrationLoadError ("" = none).
        /// </summary>
        protected virtual void LoadDefaultCalibration(string Reason)
        {
            wavelengthCoefficients = new double[] { 0, 1, 0, 0 };
            nonlinearityCoefficients = new float[] { 1 };
            DarkInit(0);
            sensitivityCalibration = new float[pixelCount];
            sensitivitySmoothing = new float[CalibrationLength];
            calibrationTemperatureWavelengths = float.NaN;
            calibrationTemperatureNonlinearity = float.NaN;
            calibrationTemperatureDarkSpectra = float.NaN;
            calibrationTemperatureSensitivity = float.NaN;
            userData = null;
            calibrationLoadError = Reason;
        }
    }
}
