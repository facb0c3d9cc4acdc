using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SpectrumKit
{
    /// <summary>
    /// The list of spectra on a common wavelength scale with their checked state, the selected spectrum, the
    /// selected wavelength range and the metadata of the file. Reads and writes spectrum files and raises the
    /// change events.
    /// </summary>
    public class SpectraSet
    {
        public static readonly string DefaultSpectrumLabel = "Spectrum ";
        public static readonly string CurrentSpectrumLabel = "Current spectrum";

        // The file is tab separated text: a line per metadata key with one cell for the set or one cell per
        // spectrum, then the wavelength header with the names and a line per wavelength.
        private const string FileHeader = "Waves spectrum data";
        private const string WavelengthHeader = "Wavelength [nm]";
        private static readonly string[] MetaKeys = { "User name:", "Sample name:", "Light source:", "Comments:", "Device name:", "Device manufacturer:", "Device serial number:" };
        private static readonly string[] SpectrumKeys = { "Date:", "Exposure time [s]:", "Averaging:", "Intensity unit:", "CCD load level:", "Temperature [C]:", "Diagram color:" };
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private List<Spectrum> items = new List<Spectrum>();
        private List<bool> isChecked = new List<bool>();
        private int selectedIndex = -1;
        private double selectionStart = -1, selectionEnd = -1;
        private bool modified, lastItemIsCurrentSpectrum, suspendEvents, eventsPending;
        private string filename = "", loadFileLog = "";

        public event EventHandler SomethingChanged;
        public event EventHandler LastItemChanged;
        public event EventHandler SelectedIndexChanged;
        public event EventHandler SelectionChanged;
        public event EventHandler CheckedChanged;
        public event EventHandler ModifiedChanged;

        public SpectraSet()
        {
            MetaData = new SpectraSetMetaData();
        }

        public List<Spectrum> Items { get { return items; } }

        /// <summary>
        /// Whether each spectrum is used and drawn; change it with SetChecked.
        /// </summary>
        public List<bool> Checked { get { return isChecked; } }

        public int Count { get { return items.Count; } }

        public Spectrum LastItem { get { return items[items.Count - 1]; } }

        /// <summary>
        /// The common wavelength scale of the spectra, null while the set has none.
        /// </summary>
        public WavelengthData Lambdas { get; set; }

        public SpectraSetMetaData MetaData { get; private set; }

        /// <summary>
        /// The file last loaded or saved, "" if none.
        /// </summary>
        public string Filename { get { return filename; } }

        /// <summary>
        /// The messages of the last LoadSet.
        /// </summary>
        public string LoadFileLog { get { return loadFileLog; } }

        public bool Modified { get { return modified; } }

        /// <summary>
        /// The selected spectrum, -1 for none.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value)
                    return;
                selectedIndex = value;
                Raise(SelectedIndexChanged);
            }
        }

        /// <summary>
        /// Start of the selected wavelength range [nm], negative for no selection.
        /// </summary>
        public double SelectionStart
        {
            get { return selectionStart; }
            set
            {
                if (selectionStart == value)
                    return;
                selectionStart = value;
                Raise(SelectionChanged);
            }
        }

        public double SelectionEnd
        {
            get { return selectionEnd; }
            set
            {
                if (selectionEnd == value)
                    return;
                selectionEnd = value;
                Raise(SelectionChanged);
            }
        }

        /// <summary>
        /// True while the last spectrum is the live readout that the next added spectrum replaces.
        /// </summary>
        public bool LastItemIsCurrentSpectrum
        {
            get { return lastItemIsCurrentSpectrum; }
            set
            {
                if (lastItemIsCurrentSpectrum == value)
                    return;
                lastItemIsCurrentSpectrum = value;
                Raise(SomethingChanged);
            }
        }

        /// <summary>
        /// While true no events are raised; setting it back to false raises SomethingChanged and ModifiedChanged
        /// once if anything happened meanwhile.
        /// </summary>
        public bool SuspendEvents
        {
            get { return suspendEvents; }
            set
            {
                suspendEvents = value;
                if (!value && eventsPending)
                {
                    eventsPending = false;
                    Raise(SomethingChanged);
                    Raise(ModifiedChanged);
                }
            }
        }

        /// <summary>
        /// Adds a spectrum, computing its values. It replaces the last spectrum if replaceCurrent is true or the
        /// last spectrum is the current spectrum; a spectrum named CurrentSpectrumLabel becomes the current one.
        /// </summary>
        public void AddItem(Spectrum s, bool replaceCurrent)
        {
            if (items.Count == 0)
                Lambdas = s.Lambdas;
            s.CalcNewValues();
            bool replace = (replaceCurrent || lastItemIsCurrentSpectrum) && items.Count > 0;
            if (replace)
                items[items.Count - 1] = s;
            else
            {
                items.Add(s);
                isChecked.Add(true);
            }
            lastItemIsCurrentSpectrum = s.Name == CurrentSpectrumLabel;
            SetModified(true);
            Raise(replace ? LastItemChanged : SomethingChanged);
        }

        /// <summary>
        /// True if a spectrum on the wavelengths l can be added: the set is empty or has the same wavelengths.
        /// </summary>
        public bool CheckLambdasBeforeAddItem(WavelengthData l)
        {
            if (items.Count == 0 || Lambdas == null || l == Lambdas)
                return true;
            if (l.Length != Lambdas.Length)
                return false;
            for (int i = 0; i < l.Length; i++)
                if (l.Lambda[i] != Lambdas.Lambda[i])
                    return false;
            return true;
        }

        public void SetChecked(int index, bool value)
        {
            isChecked[index] = value;
            Raise(CheckedChanged);
        }

        /// <summary>
        /// Tells the set that data changed and raises SomethingChanged.
        /// </summary>
        /// <param name="index">The changed spectrum, -1 for all.</param>
        /// <param name="valuesChanged">Recompute the values (peaks, integrals, colours) of the spectra.</param>
        /// <param name="listOrMetaChanged">The list or the metadata changed.</param>
        /// <param name="lambdasChanged">The wavelength scale or the colorimetry settings changed: recompute the
        /// scale and the values of the spectra.</param>
        /// <param name="modified">The new value of Modified.</param>
        public void DoDataChanged(int index, bool valuesChanged, bool listOrMetaChanged, bool lambdasChanged, bool modified)
        {
            if (lambdasChanged && Lambdas != null)
                Lambdas.CalcNewValues();
            if (valuesChanged || lambdasChanged)
            {
                for (int i = 0; i < items.Count; i++)
                    if (index < 0 || i == index)
                        items[i].CalcNewValues();
            }
            if (listOrMetaChanged)
                MetaData.CalcLightSourceWavelength();
            SetModified(modified);
            Raise(SomethingChanged);
        }

        /// <summary>
        /// Removes all spectra and starts a new, unsaved set.
        /// </summary>
        public void DeleteAll()
        {
            items.Clear();
            isChecked.Clear();
            Lambdas = null;
            MetaData = new SpectraSetMetaData();
            filename = "";
            lastItemIsCurrentSpectrum = false;
            selectedIndex = -1;
            SetModified(false);
            Raise(SomethingChanged);
            Raise(SelectedIndexChanged);
        }

        /// <summary>
        /// Saves all spectra, compressed as zip if zip is true.
        /// </summary>
        public void SaveSet(string file, bool zip)
        {
            Write(file, 0, items.Count, zip);
            filename = file;
            SetModified(false);
        }

        /// <summary>
        /// Saves the spectrum at index with the metadata of the set.
        /// </summary>
        public void Save(string file, int index, bool zip)
        {
            Write(file, index, 1, zip);
        }

        /// <summary>
        /// Replaces the spectra and metadata by those of a file written by SaveSet, zip compressed or not. On
        /// error the set stays as it was and the exception is thrown; LoadFileLog tells what was found.
        /// </summary>
        public void LoadSet(string file)
        {
            StringBuilder log = new StringBuilder();
            log.AppendLine("File: " + file);
            try
            {
                string[] lines = ReadText(file).Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                SpectraSetMetaData meta = new SpectraSetMetaData();
                meta.CannotSkipUpdate = false;
                string[] names = null;
                string[][] fields = new string[SpectrumKeys.Length][];
                List<double> lambda = new List<double>();
                List<double[]> values = new List<double[]>();
                int columns = -1, ignored = 0;
                for (int n = 0; n < lines.Length; n++)
                {
                    if (lines[n].Trim().Length == 0)
                        continue;
                    string[] cells = lines[n].Split('\t');
                    double wl;
                    if (double.TryParse(cells[0], NumberStyles.Float, Inv, out wl))
                    {
                        if (columns < 0)
                            columns = (names ?? cells).Length - 1;
                        if (cells.Length - 1 != columns)
                            log.AppendLine("Line " + (n + 1) + ": " + (cells.Length - 1) + " values instead of " + columns + ".");
                        double[] row = new double[columns];
                        for (int j = 0; j < columns && j + 1 < cells.Length; j++)
                            if (!double.TryParse(cells[j + 1], NumberStyles.Float, Inv, out row[j]))
                                log.AppendLine("Line " + (n + 1) + ": '" + cells[j + 1] + "' is not a number, 0 taken.");
                        lambda.Add(wl);
                        values.Add(row);
                        continue;
                    }
                    int k = Array.IndexOf(MetaKeys, cells[0]);
                    if (k >= 0)
                        SetMetaField(meta, k, cells.Length > 1 ? Unescape(cells[1]) : "");
                    else if ((k = Array.IndexOf(SpectrumKeys, cells[0])) >= 0)
                        fields[k] = cells;
                    else if (cells[0] == WavelengthHeader)
                        names = cells;
                    else if (cells[0] != FileHeader && ++ignored <= 20)
                        log.AppendLine("Line " + (n + 1) + " not understood: " + (lines[n].Length > 60 ? lines[n].Substring(0, 60) + "..." : lines[n]));
                }
                if (ignored > 20)
                    log.AppendLine((ignored - 20) + " more lines not understood.");
                if (columns < 1 || values.Count == 0)
                    throw new Exception("No spectrum data found in " + Path.GetFileName(file) + ".");

                WavelengthData l = new WavelengthData(lambda.Count);
                lambda.CopyTo(l.Lambda);
                l.CalcNewValues();
                List<Spectrum> spectra = new List<Spectrum>();
                for (int j = 0; j < columns; j++)
                {
                    Spectrum s = new Spectrum(l);
                    if (names != null && j + 1 < names.Length)
                        s.Name = Unescape(names[j + 1]);
                    else
                        s.Name = Path.GetFileNameWithoutExtension(file) + (columns > 1 ? " " + (j + 1) : "");
                    for (int i = 0; i < values.Count; i++)
                        s.Value[i] = values[i][j];
                    for (int k = 0; k < SpectrumKeys.Length; k++)
                    {
                        if (fields[k] == null || j + 1 >= fields[k].Length || fields[k][j + 1] == "")
                            continue;
                        if (!SetSpectrumField(s, k, fields[k][j + 1]))
                            log.AppendLine(SpectrumKeys[k] + " '" + fields[k][j + 1] + "' of " + s.Name + " not understood.");
                    }
                    s.CalcNewValues();
                    spectra.Add(s);
                }
                log.AppendLine(columns + " spectra with " + values.Count + " wavelengths (" + lambda[0] + " to " + lambda[lambda.Count - 1] + " nm) loaded.");

                items = spectra;
                isChecked = new List<bool>();
                for (int j = 0; j < columns; j++)
                    isChecked.Add(true);
                Lambdas = l;
                MetaData = meta;
                filename = file;
                lastItemIsCurrentSpectrum = false;
                selectedIndex = -1;
            }
            catch (Exception ex)
            {
                log.AppendLine(ex.Message);
                loadFileLog = log.ToString();
                throw;
            }
            loadFileLog = log.ToString();
            SetModified(false);
            Raise(SomethingChanged);
            Raise(SelectedIndexChanged);
        }

        private void SetModified(bool value)
        {
            if (modified == value)
                return;
            modified = value;
            Raise(ModifiedChanged);
        }

        private void Raise(EventHandler handler)
        {
            if (suspendEvents)
                eventsPending = true;
            else if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void Write(string file, int first, int count, bool zip)
        {
            using (FileStream fs = File.Create(file))
            {
                if (zip)
                {
                    using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Create))
                    using (StreamWriter sw = new StreamWriter(archive.CreateEntry(Path.GetFileNameWithoutExtension(file) + ".txt").Open()))
                        WriteText(sw, first, count);
                }
                else
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                        WriteText(sw, first, count);
                }
            }
        }

        private void WriteText(StreamWriter sw, int first, int count)
        {
            sw.WriteLine(FileHeader);
            string[] meta = { MetaData.UserName, MetaData.SampleName, MetaData.LightSource, MetaData.Comments, MetaData.DeviceName, MetaData.DeviceManufacturer, MetaData.DeviceSerialNo };
            for (int k = 0; k < MetaKeys.Length; k++)
                sw.WriteLine(MetaKeys[k] + "\t" + Escape(meta[k]));
            StringBuilder line = new StringBuilder();
            for (int k = 0; k < SpectrumKeys.Length; k++)
            {
                line.Clear().Append(SpectrumKeys[k]);
                for (int j = first; j < first + count; j++)
                    line.Append('\t').Append(GetSpectrumField(items[j], k));
                sw.WriteLine(line);
            }
            line.Clear().Append(WavelengthHeader);
            for (int j = first; j < first + count; j++)
                line.Append('\t').Append(Escape(items[j].Name));
            sw.WriteLine(line);
            if (count == 0)
                return;
            double[] lambda = items[first].Lambdas.Lambda;
            for (int i = 0; i < lambda.Length; i++)
            {
                line.Clear().Append(lambda[i].ToString("R", Inv));
                for (int j = first; j < first + count; j++)
                    line.Append('\t').Append(items[j].Value[i].ToString("R", Inv));
                sw.WriteLine(line);
            }
        }

        private static string ReadText(string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                // A zip file starts with the local file header signature "PK\x03\x04".
                if (bytes.Length > 3 && bytes[0] == 'P' && bytes[1] == 'K' && bytes[2] == 3 && bytes[3] == 4)
                {
                    using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Read))
                    using (StreamReader sr = new StreamReader(archive.Entries[0].Open()))
                        return sr.ReadToEnd();
                }
                using (StreamReader sr = new StreamReader(ms))
                    return sr.ReadToEnd();
            }
        }

        private static void SetMetaField(SpectraSetMetaData meta, int k, string value)
        {
            switch (k)
            {
                case 0: meta.UserName = value; break;
                case 1: meta.SampleName = value; break;
                case 2: meta.LightSource = value; meta.CalcLightSourceWavelength(); break;
                case 3: meta.Comments = value; break;
                case 4: meta.DeviceName = value; break;
                case 5: meta.DeviceManufacturer = value; break;
                default: meta.DeviceSerialNo = value; break;
            }
        }

        private static string GetSpectrumField(Spectrum s, int k)
        {
            switch (k)
            {
                case 0: return s.Date.ToString(DateFormat, Inv);
                case 1: return s.ExposureTime.ToString("R", Inv);
                case 2: return s.Averaging.ToString(Inv);
                case 3: return Spectrum.intensityUnitFileStr[(int)s.IntensityUnit];
                case 4: return s.CCDLoadLevel.ToString("R", Inv);
                case 5: return s.Temperature.ToString("R", Inv);
                // An empty cell keeps the automatic colour.
                default: return s.DiagrColor.IsEmpty ? "" : s.DiagrColorAsInteger.ToString(Inv);
            }
        }

        private static bool SetSpectrumField(Spectrum s, int k, string cell)
        {
            if (k == 0)
            {
                DateTime d;
                bool isDate = DateTime.TryParse(cell, Inv, DateTimeStyles.None, out d);
                if (isDate)
                    s.Date = d;
                return isDate;
            }
            if (k == 3)
            {
                int unit = Array.IndexOf(Spectrum.intensityUnitFileStr, cell);
                if (unit >= 0)
                    s.IntensityUnit = (IntensityUnits)unit;
                return unit >= 0;
            }
            double number;
            if (!double.TryParse(cell, NumberStyles.Float, Inv, out number))
                return false;
            switch (k)
            {
                case 1: s.ExposureTime = (float)number; break;
                case 2: s.Averaging = (int)number; break;
                case 4: s.CCDLoadLevel = (float)number; break;
                case 5: s.Temperature = (float)number; break;
                default: s.DiagrColorAsInteger = (int)number; break;
            }
            return true;
        }

        private static string Escape(string text)
        {
            return (text ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Unescape(string text)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    c = text[++i];
                    c = c == 't' ? '\t' : c == 'r' ? '\r' : c == 'n' ? '\n' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
