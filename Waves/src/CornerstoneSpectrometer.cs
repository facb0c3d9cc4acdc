/*
 * Runs a scanning spectrometer made of a Cornerstone monochromator and an optical power meter: the
 * monochromator steps through wavelengths and the power meter reads the light at each one. Open
 * and Close bring both devices up and down together and also work the shutter. threadStartExposure
 * copies the scan settings into threadDataIn. After that, each call to threadReadStatusAndData
 * measures one pixel and returns Waiting until the last pixel, when it swaps the finished buffer
 * into threadDataOut for GetSpectrum. Locks on the monochromator, the power meter, the two
 * thread-data objects and wavelengthLock guard the state these methods share.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RgbDriverKit;
using ScienceKit;

namespace Waves
{
    /// <summary>
    /// This class represents a monochromator spectrometer, consisting of a CornerstoneMonochromator and a PM100USB compact
    /// power meter.
    /// </summary>
    public class CornerstoneSpectrometer : ScanningSpectrometer
    {
        #region Static

        /// <summary>
        /// Searches for CornerstoneSpectrometer devices connected to this computer.
        /// </summary>
        public static CornerstoneSpectrometer[] SearchDevices(bool ActiveScan)
        {
            // Pairs every power meter with every monochromator found, so 2 meters and 3
            // monochromators give 6 entries, and no power meter gives an empty array.
            List<CornerstoneSpectrometer> devices = new List<CornerstoneSpectrometer>();
            PM100USB[] powermeters = PM100USB.SearchDevices();
            Cornerstone[] monochromators;
            foreach (PM100USB powermeter in powermeters)
            {
                // The monochromator search runs again for each power meter.
                monochromators = Cornerstone.SearchDevices(ActiveScan);
                foreach (Cornerstone monochromator in monochromators)
                    devices.Add(new CornerstoneSpectrometer(monochromator, powermeter));
            }
            return devices.ToArray();
        }

        #endregion

        #region Construction

        /// <summary>
        /// Held as the general power meter type; features specific to PM100USB are used only after
        /// an is check.
        /// </summary>
        RgbDriverKit.OpticalPowermeter powermeter;
        /// <summary>
        /// In seconds, going by the averaging example below; Open resets it to 0.1 and the setter
        /// stores any value without clamping.
        /// </summary>
        float exposureTime;

        public CornerstoneSpectrometer(Cornerstone Monochromator, OpticalPowermeter Powermeter) : base()
        {
            monochromator = Monochromator;
            powermeter = Powermeter;
            manufacturer = monochromator.Manufacturer;
            modelName = monochromator.ModelName + " Spectrometer with " + powermeter.ModelName;
            minExposureTime = 0.001F;
            maxExposureTime = 60F;
            maxAveraging = 1;
            wavelengthCoefficients[0] = 0;
            wavelengthCoefficients[1] = 0;
            // Pixel count is updated under the same lock that threadStartExposure uses to read the
            // wavelength range.
            lock (wavelengthLock)
                UpdatePixelCount();
        }

        #endregion

        #region Open, Close

        public override void Open()
        {
            // Closing first resets both devices if they were already open.
            Close();
            lock (monochromator)
            {
                monochromator.Open();
                monochromator.Grating = 1;
                (monochromator as Cornerstone).ShutterOpen = true;
            }
            // If opening the power meter or the base class fails, Close shuts the monochromator
            // again and the error is rethrown; isOpen becomes true only after every step succeeds.
            try
            {
                lock (powermeter)
                    powermeter.Open();
                exposureTime = 0.100F;
                averaging = 1;
                base.Open();
                isOpen = true;
            }
            catch
            {
                Close();
                throw;
            }
        }

        public override void Close()
        {
            // Errors while closing the shutter are swallowed so that both devices still get
            // closed.
            SetStatus(SpectrometerStatus.IsClosed);
            lock (monochromator)
            {
                try
                {
                    if (monochromator.IsOpen)
                        (monochromator as Cornerstone).ShutterOpen = false;
                }
                catch { }
                monochromator.Close();
            }
            lock (powermeter)
                powermeter.Close();
            isOpen = false;
        }

        #endregion

        #region Properties

        public int Grating
        {
            get { return monochromator.Grating; }
            set { monochromator.Grating = value; }
        }

        public int NumGratings
        {
            get { return monochromator.NumGratings; }
        }

        public override float ExposureTime
        {
            get { return exposureTime; }
            set
            {
                exposureTime = value;
                OnExposureTimeChanged();
            }
        }

        #endregion

        #region Exposure

        protected override void threadStartExposure(bool UseTrigger)
        {
            // Set the averaging on the powermeter to the right value. The averaging on the powermeter
            // is the inverse of the averaging angular bandwidth on the monochromator times the exposure time.
            // Example: with a 1 second exposure time and slit 2 (3nm/mm => 3000 nm/slit),
            // an averaging of 3000 is appropriate. This yields an angular averaging of
            // 0.09 degrees (0.0015 rad).
            lock (powermeter)
                if (powermeter is PM100USB)
                    (powermeter as PM100USB).Averaging = (int)(exposureTime * 3000 + 0.5F);
            // Start and step are read together under the lock so that a scan never mixes the
            // settings of two different updates.
            lock (wavelengthLock)
            {
                threadDataIn.StartWavelength = wavelengthStart;
                threadDataIn.WavelengthStep = wavelengthStep;
            }
            threadDataIn.PixelCount = pixelCount;
            threadDataIn.ExposureTime = exposureTime;
            threadDataIn.CurrentPixel = 0;
            // Each exposure gets a new buffer of pixelCount values, filled in one pixel per read
            // call.
            threadDataIn.Data = new float[threadDataIn.PixelCount];
            lastMeasuredPower = 0;
        }

        /// <summary>
        /// No device action is needed here.
        /// </summary>
        protected override void threadCancelExposure()
        {
        }

        /// <summary>
        /// The last reading in watts, shown by StatusText and reset to 0 at each start.
        /// </summary>
        float lastMeasuredPower;

        protected override SpectrometerStatus threadReadStatusAndData()
        {
            // Wavelength to measure
            int pixel;
            double wl;
            lock (threadDataIn)
            {
                pixel = threadDataIn.CurrentPixel;
                // For example, start 400, step 0.5 and pixel 10 give 405 nm.
                wl = threadDataIn.StartWavelength + pixel * threadDataIn.WavelengthStep;
            }

            // Go to first pixel
            if (pixel == 0)
            {
                // First set wavelength to 2 nm below start
                lock (monochromator)
                {
                    // Approaches from 2 nm below, but not below the current minimum, and polls
                    // every 10 ms for up to 20 s; if the target is not reached in time, the scan
                    // carries on anyway.
                    monochromator.Wavelength = Math.Max((double)monochromator.CurrentMinWavelength, wl - 2);
                    DateTime starttime = DateTime.Now;
                    while (!monochromator.WavelengthReached && DateTime.Now - starttime < TimeSpan.FromSeconds(20))
                        Thread.Sleep(10);
                }
                lock (threadDataIn)
                {
                    // Write time stamp in order to display time elapsed
                    threadDataIn.TimeStamp = DateTime.Now;
                }
                // Settling pauses come before the shutter change and before zeroing.
                Thread.Sleep(100);
                // Then close shutter for zeroing
                if (powermeter is PM100USB)
                {
                    // Only a PM100USB is zeroed, with the shutter closed so that it reads dark
                    // power; the shutter is reopened afterwards.
                    lock (monochromator)
                        (monochromator as Cornerstone).ShutterOpen = false;
                    Thread.Sleep(300);
                    lock (powermeter)
                        (powermeter as PM100USB).ZeroAdjust();
                    lock (monochromator)
                        (monochromator as Cornerstone).ShutterOpen = true;
                }
            }

            // Go to wavelength
            lock (monochromator)
            {
                // Clamped to the current maximum and waits at most 1 s, polling every 1 ms.
                monochromator.Wavelength = Math.Min((double)monochromator.CurrentMaxWavelength, wl);
                DateTime starttime = DateTime.Now;
                while (!monochromator.WavelengthReached && DateTime.Now - starttime < TimeSpan.FromSeconds(1))
                    Thread.Sleep(1);
            }

            // Read powermeter
            lock (powermeter)
            {
                // Sets the meter to the requested wavelength, not the clamped one.
                powermeter.Wavelength = (float)wl;
                lastMeasuredPower = powermeter.Power;
            }
            // Write data to thread data
            lock (threadDataIn)
            {
                // Converts watts to nanowatts, so 2.5e-9 W is stored as 2.5.
                threadDataIn.Data[threadDataIn.CurrentPixel] = lastMeasuredPower * 1.0E9F;
                threadDataIn.CurrentPixel++;
                // pixel holds the value from before the increment, so the scan ends when it equals
                // PixelCount - 1.
                if (pixel < threadDataIn.PixelCount - 1)
                    return SpectrometerStatus.Waiting;
                else
                    // Check if last pixel is reached
                    // in that case we are done: break infinite loop
                {
                    // Swapping the arrays hands over the spectrum without copying it; threadDataIn
                    // takes the old output array until the next start replaces it.
                    lock (threadDataOut)
                    {
                        // Flip the data buffers
                        // or swap the array pointers
                        float[] temp = threadDataOut.Data;
                        threadDataOut.Data = threadDataIn.Data;
                        threadDataIn.Data = temp;
                        threadDataOut.ExposureTime = threadDataIn.ExposureTime;
                        threadDataOut.StartWavelength = threadDataIn.StartWavelength;
                        threadDataOut.WavelengthStep = threadDataIn.WavelengthStep;
                        threadDataOut.PixelCount = threadDataIn.PixelCount;
                        threadDataOut.CurrentPixel = threadDataIn.CurrentPixel;
                        threadDataOut.LoadLevel = 0.5F;
                        threadDataOut.TimeStamp = threadDataIn.TimeStamp;
                    }
                    // Marks one spectrum as ready; GetSpectrum sets this back to 0.
                    availableSpectra = 1;
                    return SpectrometerStatus.Complete;
                }
            }
        }

        public override float[] GetSpectrum()
        {
            // An interrupted exposure is reported as an exception carrying the error message from
            // the thread.
            if (Status == SpectrometerStatus.Interrupted)
                throw new InvalidOperationException("The exposure was interrupted (" + exposureThreadErrorMessage + ").");
            float[] result;
            lock (threadDataOut)
            {
                availableSpectra = 0;
                // The clone keeps the caller's array apart from the buffer that the next scan
                // swaps in.
                result = (float[])threadDataOut.Data.Clone();
            }
            return result;
        }

        public string StatusText
        {
            get
            {
                string result;
                // Reads the live wavelength and shutter state under the monochromator lock, giving
                // for example "λ = 532.00 nm    P = …W    Shutter open".
                lock (monochromator)
                    result = "λ = " + monochromator.Wavelength.ToString("0.00") + " nm" +
                    "    P = " + NumberConversion.FormatFloatEngUnits(lastMeasuredPower) + "W" +
                    "    Shutter " + ((monochromator as Cornerstone).ShutterOpen ? "open" : "closed");
                return result;
            }
        }

        #endregion
    }
}
