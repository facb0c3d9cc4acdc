/*
 * Holds one noise measurement of a spectral sensor and derives sensor characteristics from it. For
 * each step and each pixel it stores mean signal and noise, and it also keeps a reference
 * spectrum, wavelengths and a calibration. Once the data is filled in, or Load has read it,
 * CalculateSNR builds the irradiation and SNR grids and the peak signal. Fit then works on a pixel
 * window: it fits SNR against irradiation and against its square root, and fits noise squared
 * against signal, leaving its results in shared public fields. The Create...Spectra methods call
 * Fit for each three-pixel window and turn those fields into spectra added to a SpectraSet, while
 * AddToSpectraSet exports the raw signal and noise. Save and Load use a versioned binary layout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Waves
{
    /// <summary>
    /// One instance holds one measurement; Fit overwrites its result fields on every call, so each
    /// Create method reads them right after its own Fit call for that window.
    /// </summary>
    internal class NoiseMeasurementData
    {
        /// <summary>
        /// Written by Save; Load compares a file's version against the two lower values to decide
        /// which optional fields the file holds.
        /// </summary>
        private const int Version = 65538;
        /// <summary>
        /// Files at this version or lower lack the normalization factor and the minimum-time noise
        /// block.
        /// </summary>
        private const int Version_No_Calibration = 65536;
        /// <summary>
        /// Files at this version or lower lack the per-pixel sensitivity calibration and the
        /// trailing comment string.
        /// </summary>
        private const int Version_No_Comment = 65537;

        public int NumSteps
        {
            get {return numSteps; }
        }
        public int PixelCount
        {
            get { return pixelCount; }
        }

        /// <summary>
        /// -1 marks a step not yet measured; Load takes the first negative entry as the end of the
        /// measured steps.
        /// </summary>
        public float[] Intensities; //percent of max intensity

        public float[,] Noise;  //dimensions are (intensity, pixel)
        public float[,] Signal;

        public float[] MinTimeNoise;    // noise at min time (presumed readout noise)

        public float NormalizationFactor;   // value on spinner, correlates intensity percent to energy in W

        public float[] SensitvityCalibration;   //pixel sensitivity calibration values in ADCValues / nW/nm

        public float[] RefSpectrum;         //dimension is (pixel)

        public float[] Lambdas;

        public string Comments = "";

        //calculated SNR values
        public float[,] SNR;

        /// <summary>
        /// Reference spectrum scaled by each step's intensity, per (step, pixel); filled by
        /// CalculateSNR.
        /// </summary>
        public float[,] Irradiation;
        /// <summary>
        /// Largest signal over the measured steps; Fit uses 90% of it to pick pixels that came
        /// close to the peak.
        /// </summary>
        public float MaxSignal;

        /// <summary>
        /// This field and those down to DarkNoise are outputs of Fit for the last pixel window it
        /// was given; NaN means the window lacked enough data.
        /// </summary>
        public float SaturationIrradiation;
        public float MaxSNR;
        public float DynamicRange;
        public float SensitivityThreshold;
        public float SaturationSignal;

        public float SystemGain;
        public float DarkNoise;

        /// <summary>
        /// True when the steps vary light intensity at a fixed ExpTime; false when the steps vary
        /// the exposure time itself, in seconds.
        /// </summary>
        public bool VaryLight;
        public bool ImageSensorMode;
        public float ExpTime;

        /// <summary>
        /// When set, CalculateSNR divides each irradiation by 198.64456 / wavelength, and the unit
        /// properties switch labels; Save does not store it.
        /// </summary>
        public bool DisplayPhotons;

        /// <summary>
        /// Number of leading steps that hold data; every computing loop stops here rather than at
        /// NumSteps.
        /// </summary>
        public int MeasuredSteps;

        private int numSteps;
        private int pixelCount;

        /// <summary>
        /// Allocates every array for the given sizes; nothing is measured yet, so all intensities
        /// start at -1 and MeasuredSteps stays 0.
        /// </summary>
        public NoiseMeasurementData(int NumSteps, int PixelCount)
        {
            this.numSteps = NumSteps;
            this.pixelCount = PixelCount;

            Intensities = new float[numSteps];
            for (int i = 0; i < numSteps; i++) Intensities[i] = -1;

            Noise = new float[numSteps, pixelCount];
            Signal = new float[numSteps, pixelCount];

            SensitvityCalibration = new float[pixelCount];

            RefSpectrum = new float[pixelCount];
            Lambdas = new float[pixelCount];

            MinTimeNoise = new float[pixelCount];
        }

        /// <summary>
        /// Must run before Fit, which reads SNR, Irradiation and MaxSignal. Rows beyond
        /// MeasuredSteps stay zero, and with MeasuredSteps at 0, MaxSignal stays at float.MinValue.
        /// </summary>
        public void CalculateSNR()
        {
            SNR = new float[numSteps, pixelCount];
            Irradiation = new float[numSteps, pixelCount];

            MaxSignal = float.MinValue;

            for (int intensity = 0; intensity < MeasuredSteps; intensity++)
            {
                for (int pixel = 0; pixel < pixelCount; pixel++)
                {
                    Irradiation[intensity, pixel] = RefSpectrum[pixel] * Intensities[intensity];

                    // Example: at 500 nm the divisor is about 0.397, so the value grows by about
                    // 2.5 times.
                    if (DisplayPhotons) Irradiation[intensity, pixel] /= 198.64456f / Lambdas[pixel];

                    // Zero noise gives an infinite SNR, or NaN when the signal is also zero; Fit
                    // leaves such points out of both SNR fits.
                    SNR[intensity, pixel] = Signal[intensity, pixel] / Noise[intensity, pixel];

                    if (Signal[intensity, pixel] > MaxSignal) MaxSignal = Signal[intensity, pixel];
                }
            }
        }

        /// <summary>
        /// Adds all signal spectra first, then all noise spectra, one per measured step and in step
        /// order.
        /// </summary>
        public void AddToSpectraSet(SpectrumKit.SpectraSet DataSet)
        {
            DataSet.LastItemIsCurrentSpectrum = false;

            for (int intensity = 0; intensity < MeasuredSteps; intensity++)
            {
                SpectrumKit.Spectrum NewSpectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

                for (int pixel = 0; pixel < pixelCount; pixel++)
                {
                    NewSpectrum.Value[pixel] = (double)Signal[intensity, pixel];
                }

                NewSpectrum.Date = DateTime.Now;
                // In light mode the step value is a percent and the exposure stays fixed;
                // otherwise the step value is itself the exposure time.
                if (this.VaryLight)
                {
                    NewSpectrum.Name = "Average at " + this.Intensities[intensity] + " %";
                    NewSpectrum.ExposureTime = this.ExpTime;
                }
                else
                {
                    NewSpectrum.Name = "Average at " + this.Intensities[intensity] + " s";
                    NewSpectrum.ExposureTime = this.Intensities[intensity];
                }
                NewSpectrum.Averaging = 1;
                DataSet.AddItem(NewSpectrum, false);
            }

            // This second block mirrors the first, taking its values from Noise.
            for (int intensity = 0; intensity < MeasuredSteps; intensity++)
            {
                SpectrumKit.Spectrum NewSpectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

                for (int pixel = 0; pixel < pixelCount; pixel++)
                {
                    NewSpectrum.Value[pixel] = (double)Noise[intensity, pixel];
                }

                NewSpectrum.Date = DateTime.Now;
                if (this.VaryLight)
                {
                    NewSpectrum.Name = "Noise at " + this.Intensities[intensity] + " %";
                    NewSpectrum.ExposureTime = this.ExpTime;
                }
                else
                {
                    NewSpectrum.Name = "Noise at " + this.Intensities[intensity] + " s";
                    NewSpectrum.ExposureTime = this.Intensities[intensity];
                }
                NewSpectrum.Averaging = 1;
                DataSet.AddItem(NewSpectrum, false);
            }
        }

        /// <summary>
        /// Builds one spectrum per quantity. Each interior pixel gets values from a Fit over itself
        /// and its two neighbours, so the loop never writes pixels 0 and pixelCount - 1.
        /// </summary>
        public void CreateSensitivitySpectra(SpectrumKit.SpectraSet DataSet)
        {
            DataSet.LastItemIsCurrentSpectrum = false;

            SpectrumKit.Spectrum SensitivityThresholdSpectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);
            SpectrumKit.Spectrum SensitivityThreshold_inv_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            SpectrumKit.Spectrum QE_SNR_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            SpectrumKit.Spectrum DarkNoise_SNR_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            SpectrumKit.Spectrum SNRmax_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            SpectrumKit.Spectrum DynamicRange_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            SpectrumKit.Spectrum K_PTC_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            SpectrumKit.Spectrum _DarkNoise_PTC_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            SpectrumKit.Spectrum DarkNoise_measured_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            SpectrumKit.Spectrum SensitivityCalibration_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            SpectrumKit.Spectrum K_Sens_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            for (int pixel = 1; pixel < pixelCount - 1; pixel++)
            {
                // Refits for this window; everything read below from fit1, fit2, fit4 and the
                // result fields belongs to this window.
                Fit(pixel - 1, pixel + 1);

                //sens thres [photons] SNR 
                double dvalue = ((ScienceKit.ProportionalFit)fit1).InverseFitValue(1);

                // Irradiation at which the proportional SNR fit reaches 1; an infinite or NaN
                // value is stored as 0, which the inverse below treats as no threshold.
                if (double.IsInfinity(dvalue) || double.IsNaN(dvalue)) SensitivityThresholdSpectrum.Value[pixel] = 0;
                else SensitivityThresholdSpectrum.Value[pixel] = dvalue;

               //sens thres [photons] SNR invers
                if (SensitivityThresholdSpectrum.Value[pixel] == 0)
                    SensitivityThreshold_inv_Spectrum.Value[pixel] = 0;    
                else SensitivityThreshold_inv_Spectrum.Value[pixel] = 1/SensitivityThresholdSpectrum.Value[pixel];

                // quantum efficiency [efficiency] SNR
                dvalue = ((ScienceKit.ProportionalFit)fit2).Slope;
                // fit2 fits SNR against the square root of irradiation, so its slope squared is
                // taken as efficiency: a slope of 0.5 gives 0.25.
                if (double.IsInfinity(dvalue) || double.IsNaN(dvalue)) QE_SNR_Spectrum.Value[pixel] = 0;
                else QE_SNR_Spectrum.Value[pixel] = dvalue * dvalue;

                // [electrons / nW/nm]
                double value = QE_SNR_Spectrum.Value[pixel] * NormalizationFactor;
                // Example: QE 0.25 and NormalizationFactor 2 give 0.5, and times 1000 that is 500;
                // K_Sens is then the calibration divided by 500.
                value *= 1000;

                // A zero product leaves K_Sens at 0 rather than dividing by zero.
                if (value == 0) K_Sens_Spectrum.Value[pixel] = 0;
                else K_Sens_Spectrum.Value[pixel] = SensitvityCalibration[pixel] / value;

                //DarkNoise [e-] SNR

                DarkNoise_SNR_Spectrum.Value[pixel] = SensitivityThresholdSpectrum.Value[pixel] * QE_SNR_Spectrum.Value[pixel];

                //SNRmax [SNR] fit2
               if (float.IsNaN(this.MaxSNR)) SNRmax_Spectrum.Value[pixel] = 0;
               else  SNRmax_Spectrum.Value[pixel] = this.MaxSNR;

                //Dynam

                if (float.IsNaN(this.DynamicRange)) DynamicRange_Spectrum.Value[pixel] = 0;
                else DynamicRange_Spectrum.Value[pixel] = this.DynamicRange;

                //K_PTC [ADC/e]

                 if (this.fit4.NumPoints > 2)
                 {
                     // Gain and dark noise come from the fit of noise squared against signal,
                     // which needs more than two points; DarkNoise_measured converts this pixel's
                     // minimum-time noise with that gain.
                     K_PTC_Spectrum.Value[pixel] = this.SystemGain;

                     _DarkNoise_PTC_Spectrum.Value[pixel] = this.DarkNoise;

                     DarkNoise_measured_Spectrum.Value[pixel] = this.MinTimeNoise[pixel] / this.SystemGain;
                 }
                 else
                 {
                     K_PTC_Spectrum.Value[pixel] = 0;

                     _DarkNoise_PTC_Spectrum.Value[pixel] = 0;

                     DarkNoise_measured_Spectrum.Value[pixel] = 0; 
                 }

                 SensitivityCalibration_Spectrum.Value[pixel] = this.SensitvityCalibration[pixel];
            }

            SensitivityCalibration_Spectrum.Date = DateTime.Now;
            SensitivityCalibration_Spectrum.Name = "Sensitivity calibration [ADCvalues / nW/nm]";

            // Every spectrum gets ExpTime as its exposure in light mode and 0 otherwise, since the
            // exposure then varied across steps.
            SensitivityCalibration_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(SensitivityCalibration_Spectrum, false);

            SensitivityThresholdSpectrum.Date = DateTime.Now;
            SensitivityThresholdSpectrum.Name = "SensThreshold_SNR [" + IntensityUnit +']' ;

            SensitivityThresholdSpectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(SensitivityThresholdSpectrum, false);

            SensitivityThreshold_inv_Spectrum.Date = DateTime.Now;
            SensitivityThreshold_inv_Spectrum.Name = "1 / SensThreshold_SNR";

            SensitivityThreshold_inv_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(SensitivityThreshold_inv_Spectrum, false);

            QE_SNR_Spectrum.Date = DateTime.Now;
            QE_SNR_Spectrum.Name = "QE_SNR [" + EfficiencyUnit +']' ;

            QE_SNR_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(QE_SNR_Spectrum, false);

            // K_Sens is added only outside image sensor mode and without photon display, though it
            // is computed for every pixel.
            if (!this.ImageSensorMode && !this.DisplayPhotons)
            {
                K_Sens_Spectrum.Date = DateTime.Now;
                K_Sens_Spectrum.Name = "K_Sens [ADC values/electron]";

                K_Sens_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
                DataSet.AddItem(K_Sens_Spectrum, false);
            }

            K_PTC_Spectrum.Date = DateTime.Now;
            K_PTC_Spectrum.Name = "K_PTC [ADC values/electron]";

            K_PTC_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(K_PTC_Spectrum, false);

            DarkNoise_SNR_Spectrum.Date = DateTime.Now;
            DarkNoise_SNR_Spectrum.Name = "DarkNoise_SNR [" + (EfficiencyUnit + " * " + IntensityUnit) + ']';

            DarkNoise_SNR_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(DarkNoise_SNR_Spectrum, false);

            _DarkNoise_PTC_Spectrum.Date = DateTime.Now;
            _DarkNoise_PTC_Spectrum.Name = "DarkNoise_PTC [electrons]";

            _DarkNoise_PTC_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(_DarkNoise_PTC_Spectrum, false);

            DarkNoise_measured_Spectrum.Date = DateTime.Now;
            DarkNoise_measured_Spectrum.Name = "DarkNoise_measured [electrons] via K_PTC";

            DarkNoise_measured_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(DarkNoise_measured_Spectrum, false);

            SNRmax_Spectrum.Date = DateTime.Now;
            SNRmax_Spectrum.Name = "SNRmax (= Sqrt(Sat.Cap.))";

            SNRmax_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(SNRmax_Spectrum, false);

            DynamicRange_Spectrum.Date = DateTime.Now;
            DynamicRange_Spectrum.Name = "Dynamic range";

            DynamicRange_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(DynamicRange_Spectrum, false);

            // The substring check stops repeated calls from appending the factor again.
            if (DataSet.MetaData.Comments.IndexOf("Normalization factor") < 0)
            {
                DataSet.MetaData.Comments += "Normalization factor = " + NormalizationFactor;
            }
        }

        /// <summary>
        /// Produces four key-data spectra. It walks the interior windows in three passes, each
        /// calling Fit for every window and averaging one result into a single value per spectrum.
        /// </summary>
        public void CreateKeyDataSpectra(SpectrumKit.SpectraSet DataSet)
        {
            DataSet.LastItemIsCurrentSpectrum = false;

            SpectrumKit.Spectrum CameraGain_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);
            SpectrumKit.Spectrum TotalQE_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);
            SpectrumKit.Spectrum DarkNoise_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);
            SpectrumKit.Spectrum SatCap_Spectrum = new SpectrumKit.Spectrum(DataSet.Lambdas);

            int counterCameraGain = 0;
            int counterSatCap = 0;
            float avgCameraGain = 0;
            float avgDarkNoise = 0;
            float avgSatCap = 0;

            for (int pixel = 1; pixel < pixelCount - 1; pixel++)
            {
                this.Fit(pixel - 1, pixel + 1);

                if (fit4.NumPoints > 2)
                {
                    // Only windows whose gain fit had more than two points count; if none do, the
                    // average gain stays 0.
                    avgCameraGain += this.SystemGain;

                    counterCameraGain++;
                }
            }

            if (counterCameraGain > 0) avgCameraGain /= counterCameraGain;

            for (int pixel = 0; pixel < pixelCount; pixel++)
            {
                CameraGain_Spectrum.Value[pixel] = avgCameraGain;
            }

            for (int pixel = 1; pixel < pixelCount - 1; pixel++)
            {
                Fit(pixel - 1, pixel + 1);

                // Calibration divided by normalization factor, 1000 and average gain: calibration
                // 500, factor 2 and gain 0.5 give 500 / 2 / 1000 / 0.5 = 0.5.
                TotalQE_Spectrum.Value[pixel] = this.SensitvityCalibration[pixel] / this.NormalizationFactor / 1000f / avgCameraGain;
            }

            // unknown
            TotalQE_Spectrum.Value[0] = TotalQE_Spectrum.Value[1];
            // The loop skips the edge pixels, so each copies its inner neighbour.
            TotalQE_Spectrum.Value[pixelCount - 1] = TotalQE_Spectrum.Value[pixelCount - 2];

            // average of minTime(i) / gain
            for (int pixel = 0; pixel < pixelCount; pixel++)
            {
                // Unlike the other passes, this one covers all pixels, edges included, and needs
                // no Fit.
                avgDarkNoise += (MinTimeNoise[pixel] / avgCameraGain);
            }
            avgDarkNoise /= pixelCount;

            for (int pixel = 0; pixel < pixelCount; pixel++)
            {
                DarkNoise_Spectrum.Value[pixel] = avgDarkNoise;
            }

            for (int pixel = 1; pixel < pixelCount - 1; pixel++)
            {
                Fit(pixel - 1, pixel + 1);

                if (!float.IsNaN(this.MaxSNR))
                {
                    // MaxSNR squared is taken as saturation capacity: MaxSNR 100 gives 10000.
                    // Windows with a NaN MaxSNR are skipped.
                    avgSatCap += this.MaxSNR * this.MaxSNR;

                    counterSatCap++;
                }
            }

            if (counterSatCap > 0) avgSatCap /= counterSatCap;

            for (int pixel = 0; pixel < pixelCount; pixel++)
            {
                SatCap_Spectrum.Value[pixel] = avgSatCap;
            }

            CameraGain_Spectrum.Date = DateTime.Now;
            CameraGain_Spectrum.Name = "Camera gain [ADC values/e-]";

            CameraGain_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(CameraGain_Spectrum, false);

            TotalQE_Spectrum.Date = DateTime.Now;
            TotalQE_Spectrum.Name = "Total QE [electrons/pJ]";

            TotalQE_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(TotalQE_Spectrum, false);

            DarkNoise_Spectrum.Date = DateTime.Now;
            DarkNoise_Spectrum.Name = "Dark noise [electrons]";

            DarkNoise_Spectrum.ExposureTime = this.VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(DarkNoise_Spectrum, false);

            SatCap_Spectrum.Date = DateTime.Now;
            SatCap_Spectrum.Name = "Saturation capacity [electrons]";

            SatCap_Spectrum.ExposureTime = VaryLight ? this.ExpTime : 0;
            DataSet.AddItem(SatCap_Spectrum, false);
        }

        /// <summary>
        /// Pairs one pixel's signal and irradiation at its noise peak; CompareTo looks at
        /// irradiation only, so List.Sort orders these ascending by irradiation.
        /// </summary>
        private class SignalAndIrradiation : IComparable
        {
            public float Signal;
            public float Irradiation;

            public SignalAndIrradiation(float Signal, float Irradiation)
            {
                this.Signal = Signal;
                this.Irradiation = Irradiation;
            }

            public int CompareTo(Object obj)
            {
                return this.Irradiation.CompareTo(((SignalAndIrradiation)obj).Irradiation);
            }
        }

        /// <summary>
        /// Writes the header, then per pixel the wavelength, reference and calibration, then for
        /// every step, measured or not, its intensity followed by noise and signal pairs per pixel,
        /// then the minimum-time noise, then Comments as a length-prefixed string. Load must read
        /// in exactly this order, and MeasuredSteps is rebuilt from the -1 markers instead of being
        /// stored.
        /// </summary>
        public void Save(string Filename)
        {
            using (FileStream fs = new FileStream(Filename, FileMode.OpenOrCreate, FileAccess.Write))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(Version);
                    bw.Write(numSteps);
                    bw.Write(pixelCount);
                    bw.Write(VaryLight);
                    bw.Write(ImageSensorMode);
                    bw.Write(ExpTime);
                    bw.Write(NormalizationFactor);


                    for (int pixel = 0; pixel < pixelCount; pixel++)
                    {
                        bw.Write(Lambdas[pixel]);
                        bw.Write(RefSpectrum[pixel]);
                        bw.Write(SensitvityCalibration[pixel]);
                    }

                    for (int intensity = 0; intensity < numSteps; intensity++)
                    {
                        bw.Write(Intensities[intensity]);

                        for (int pixel = 0; pixel < pixelCount; pixel++)
                        {
                            bw.Write(Noise[intensity, pixel]);
                            bw.Write(Signal[intensity, pixel]);
                        }
                    }

                    for (int pixel = 0; pixel < pixelCount; pixel++)
                    {
                        bw.Write(MinTimeNoise[pixel]);
                    }
                    bw.Write(Comments);
                }
            }
        }

        /// <summary>
        /// Reads the layout Save writes, skipping fields that older versions lack. Fields missing
        /// from the file end up zero, except NormalizationFactor, which keeps its prior value.
        /// DisplayPhotons and the fit ranges are left untouched.
        /// </summary>
        public void Load(string Filename)
        {
            using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    int fileVersion = br.ReadInt32();
                    numSteps = br.ReadInt32();
                    pixelCount = br.ReadInt32();
                    VaryLight = br.ReadBoolean();
                    ImageSensorMode = br.ReadBoolean();
                    ExpTime = br.ReadSingle();
                    // Version 65536 files have no normalization factor, so the field keeps
                    // whatever it held.
                    if (fileVersion > Version_No_Calibration)
                    {
                        NormalizationFactor = br.ReadSingle();
                    }

                    // The arrays are replaced with sizes read from the file, so references taken
                    // before Load no longer see the new data.
                    Intensities = new float[numSteps];

                    Noise = new float[numSteps, pixelCount];
                    Signal = new float[numSteps, pixelCount];

                    RefSpectrum = new float[pixelCount];
                    SensitvityCalibration = new float[pixelCount];
                    Lambdas = new float[pixelCount];

                    MinTimeNoise = new float[pixelCount];

                    for (int pixel = 0; pixel < pixelCount; pixel++)
                    {
                        Lambdas[pixel] = br.ReadSingle();
                        RefSpectrum[pixel] = br.ReadSingle();
                        // Calibration is interleaved per pixel only in files above
                        // Version_No_Comment; older files leave it zero.
                        if (fileVersion > Version_No_Comment)
                        {
                            SensitvityCalibration[pixel] = br.ReadSingle();
                        }
                    }

                    for (int intensity = 0; intensity < numSteps; intensity++)
                    {
                        Intensities[intensity] = br.ReadSingle();

                        for (int pixel = 0; pixel < pixelCount; pixel++)
                        {
                            Noise[intensity, pixel] = br.ReadSingle();
                            Signal[intensity, pixel] = br.ReadSingle();
                        }
                    }

                    if (fileVersion > Version_No_Calibration)
                    {
                        for (int pixel = 0; pixel < pixelCount; pixel++)
                        {
                            MinTimeNoise[pixel] = br.ReadSingle();
                        }
                    }

                    if (fileVersion > Version_No_Comment)
                    {
                        Comments = br.ReadString();
                    }
                    else
                    {
                        Comments = "";
                    }
                }
            }

            // Steps saved with a negative intensity were never measured, and the first one ends
            // the measured range. Example: intensities 10, 20, -1, -1 give MeasuredSteps 2.
            MeasuredSteps = numSteps;

            for (int intensity = 0; intensity < numSteps; intensity++)
            {
                if (Intensities[intensity] < 0)
                {
                    MeasuredSteps = intensity;
                    break;
                }
            }

            // Rebuilds SNR, irradiation and MaxSignal so Fit can run on the loaded data.
            this.CalculateSNR();
        }

        /// <summary>
        /// Set by Fit: fit1 and fit2 are proportional fits and fit4 is a linear fit; they stay null
        /// until Fit first runs.
        /// </summary>
        public ScienceKit.FitBaseClass fit1;
        public ScienceKit.FitBaseClass fit2;
        public ScienceKit.FitBaseClass fit4;

        /// <summary>
        /// SNR ranges that choose the points for fit1 and fit2; with both bounds of a pair left at
        /// 0, only an SNR of exactly 0 qualifies.
        /// </summary>
        public float fit1min;
        public float fit1max;
        public float fit2min;
        public float fit2max;

        /// <summary>
        /// Fits over pixels start through end inclusive and all measured steps, storing the results
        /// in the shared fields. It needs CalculateSNR to have run first.
        /// </summary>
        public void Fit(int start, int end)
        {
            this.fit1 = new ScienceKit.ProportionalFit();
            this.fit2 = new ScienceKit.ProportionalFit();

            float irradiation;
            float snr;


            for (int intensity = 0; intensity < MeasuredSteps; intensity++)
            {
                for (int pixel = start; pixel <= end; pixel++)
                {
                    irradiation = this.Irradiation[intensity, pixel];
                    snr = this.SNR[intensity, pixel];

                    // A NaN SNR also drops out, since both range comparisons fail for NaN.
                    if (!float.IsInfinity(snr))
                    {
                        if (snr >= this.fit1min && snr <= this.fit1max)
                        {
                            this.fit1.AddPoint(irradiation, snr);
                        }

                        if (snr >= this.fit2min && snr <= this.fit2max)
                        {
                            this.fit2.AddPoint(Math.Sqrt(irradiation), snr);
                        }
                    }
                }
            }

            // The threshold needs more than two points; otherwise it is NaN, which makes
            // DynamicRange NaN too.
            if (this.fit1.NumPoints <= 2)
            {
                this.SensitivityThreshold = float.NaN;
            }
            else
            {
                this.SensitivityThreshold = (float)((ScienceKit.ProportionalFit) this.fit1).InverseFitValue(1);
            }


            // maxSNR
            List<SignalAndIrradiation> DataList = new List<SignalAndIrradiation>();

            // The saturation search needs more than three measured steps.
            if (this.MeasuredSteps > 3)
            {
                for (int pixel = start; pixel <= end; pixel++)
                {
                    // Only pixels whose last step reached over 90% of the global peak signal are
                    // searched.
                    if (this.Signal[this.MeasuredSteps - 1, pixel] > this.MaxSignal * 0.9f)
                    {
                        float maxNoise = float.MinValue;
                        int maxNoiseLevel = -1;

                        for (int y = 0; y < this.MeasuredSteps; y++)
                        {
                            if (this.Noise[y, pixel] > maxNoise)
                            {
                                maxNoise = this.Noise[y, pixel];
                                maxNoiseLevel = y;
                            }
                        }

                        // The noise peak must lie at least two steps before the last one: with 6
                        // steps, peaks at steps 0 to 3 count.
                        if (maxNoiseLevel < this.MeasuredSteps - 2)
                        {
                            DataList.Add(new SignalAndIrradiation(this.Signal[maxNoiseLevel, pixel],
                                                                this.Irradiation[maxNoiseLevel, pixel]));
                        }
                    }
                }
            }

            if (DataList.Count > 0 )
            {
                DataList.Sort();

                int satCapLocation;
                if (DataList.Count > 2)
                {
                    // Takes the 90th-percentile point by irradiation: 10 points give index 9 and
                    // 20 give 18; with one or two points the last is used.
                    satCapLocation = (DataList.Count * 9) / 10;
                }
                else
                {
                    satCapLocation = DataList.Count - 1;
                }

                this.SaturationIrradiation = DataList[satCapLocation].Irradiation;
                this.SaturationSignal = DataList[satCapLocation].Signal;
                // SNR extrapolated along the square-root fit to the saturation irradiation.
                this.MaxSNR = (float)(((ScienceKit.ProportionalFit) this.fit2).Slope * Math.Sqrt(this.SaturationIrradiation));
                // Ratio of saturation irradiation to sensitivity threshold.
                this.DynamicRange = (float)(SaturationIrradiation / SensitivityThreshold);
            }
            else
            {
                // With no saturation point, all four results become NaN, and the irradiation check
                // below then admits no points to fit4.
                this.SaturationIrradiation = float.NaN;
                this.SaturationSignal = float.NaN;
                this.MaxSNR = float.NaN;
                this.DynamicRange = float.NaN;
            }

            // systemgain & darknoise
            this.fit4 = new ScienceKit.LinearFit();

            for (int intensity = 0; intensity < this.MeasuredSteps; intensity++)
            {
                for (int pixel = start; pixel <= end; pixel++)
                {
                    irradiation = this.Irradiation[intensity, pixel];

                    // Only points below saturation feed the fit of noise squared against signal.
                    if (irradiation < this.SaturationIrradiation)
                    {
                        this.fit4.AddPoint(this.Signal[intensity, pixel], this.Noise[intensity, pixel] * Noise[intensity, pixel]);
                    }
                }
            }


            // The slope of noise squared against signal becomes SystemGain; the square root of the
            // offset divided by that slope becomes DarkNoise, which is NaN if the offset is
            // negative.
            this.SystemGain = (float)((ScienceKit.LinearFit) this.fit4).Slope;
            
            this.DarkNoise = (float)(Math.Sqrt(((ScienceKit.LinearFit)this.fit4).Offset) / ((ScienceKit.LinearFit)this.fit4).Slope);
        }

        /// <summary>
        /// Unit label for intensity values; ImageSensorMode only matters when VaryLight is set.
        /// </summary>
        public string IntensityUnit
        {
            get
            {
                if (this.VaryLight)
                {
                    if (ImageSensorMode) return "photons/pixel";

                    if (DisplayPhotons) return "Mphotons/nm";
                    return "pJ/nm";
                }
                else
                {
                    if (DisplayPhotons) return "Mphotons/nm";
                    return "pJ/nm";
                }
            }
        }
        /// <summary>
        /// Efficiency unit label, chosen by the same flags as IntensityUnit.
        /// </summary>
        public string EfficiencyUnit
        {
            get
            {
                if (this.VaryLight)
                {
                    if (ImageSensorMode) return "x 1";

                    if (DisplayPhotons) return " x 1E-6";
                    return "electrons/pJ";
                }
                else
                {
                    if (DisplayPhotons) return "x 1E-6";
                    return "electrons/pJ";
                }
            }
        }
    }
}
