using System;
using System.Linq;
using System.Threading;

namespace Waves
{
    /// <summary>
    /// A spectrometer for which wavelengths can be specified freely.
    /// </summary>
    public abstract class ScanningSpectrometer : RgbDriverKit.Spectrometer
    {
        /// <summary>
        /// Associated monochromator.
        /// </summary>
        protected RgbDriverKit.Monochromator monochromator;

        /// <summary>
        /// Start wavelength of spectrum.
        /// </summary>
        protected object wavelengthLock = new object();
        protected double wavelengthStart = 400;

        public double WavelengthStart
        {
            get { lock (wavelengthLock) { return wavelengthStart; } }
            set
            {
                // Locking on a null monochromator throws, so one must be assigned before any range
                // is set.
                lock (monochromator) {
                    if (value < monochromator.CurrentMinWavelength
                        || value > monochromator.CurrentMaxWavelength)
                        throw new ArgumentException("Start wavelength out of monochromator range.");
                }
                lock (wavelengthLock) {
                    wavelengthStart = value;
                    UpdatePixelCount();
                }
            }
        }

        /// <summary>
        /// End wavelength of spectrum.
        /// </summary>
        protected double wavelengthEnd = 600;

        public double WavelengthEnd
        {
            get { lock (wavelengthLock) { return wavelengthEnd; } }
            set
            {
                lock (monochromator) {
                    if (value < monochromator.CurrentMinWavelength
                        || value > monochromator.CurrentMaxWavelength)
                        throw new ArgumentException("End wavelength out of monochromator range.");
                }
                lock (wavelengthLock) {
                    wavelengthEnd = value;
                    UpdatePixelCount();
                }
            }
        }

        /// <summary>
        /// Wavelength steps.
        /// </summary>
        protected double wavelengthStep = 5;

        public double WavelengthStep
        {
            get { lock (wavelengthLock) { return wavelengthStep; } }
            set
            {
                // Zero would divide by zero when the pixel count is computed.
                if (value <= 0)
                    throw new ArgumentException("Wavelength step must be positive.");
                lock (wavelengthLock) {
                    wavelengthStep = value;
                    UpdatePixelCount();
                }
            }
        }

        protected void UpdatePixelCount()
        {
            // Counts both end points, and the added 0.5 rounds to the nearest integer so a
            // quotient such as 39.9999 is not truncated. For example, 400 to 600 in steps of 5
            // gives 200 / 5 + 1 = 41 points. The getters take wavelengthLock again, which works
            // because Monitor locks are reentrant.
            pixelCount = (int)((WavelengthEnd - WavelengthStart) / WavelengthStep + 1 + 0.5);
        }

        public override double[] GetWavelengths()
        {
            double[] wavelengths = new double[pixelCount];
            for (int i = 0; i < pixelCount; i++)
                wavelengths[i] = wavelengthStart + i * wavelengthStep;
            return wavelengths;
        }

        /// <summary>
        /// Spectrometer status and pending status change request.
        /// </summary>
        private RgbDriverKit.SpectrometerStatus status
            = RgbDriverKit.SpectrometerStatus.noConnection;
        /// <summary>
        /// notInitialized here means no request is pending.
        /// </summary>
        private RgbDriverKit.SpectrometerStatus statusChangeRequest
            = RgbDriverKit.SpectrometerStatus.notInitialized;

        /// <summary>
        /// Thread synchronization objects.
        /// </summary>
        private EventWaitHandle idleWaiter = new AutoResetEvent(false);
        private EventWaitHandle changeStatusWaiter = new AutoResetEvent(false);

        /// <summary>
        /// Detailed error description of last exposure error.
        /// </summary>
        protected string exposureThreadErrorMessage = "";

        /// <summary>
        /// Data exchange object for exposure thread.
        /// </summary>
        protected class ThreadData
        {
            public float[] Data;

            public float ExposureTime;
            public double StartWavelength;
            public double WavelengthStep;
            public int PixelCount;
            public int CurrentPixel;

            public DateTime TimeStamp;

            /// <summary>
            /// -1 is reported until another load level is written.
            /// </summary>
            public float LoadLevel = -1f;
        }
        protected ThreadData threadDataIn = new ThreadData();
        protected ThreadData threadDataOut = new ThreadData(); 

        /// <summary>
        /// Exposure thread fields and methods.
        /// </summary>
        private Thread ExposureThread;

        public override void Open()
        {
            ExposureThread = new Thread(ExposureThreadLoop);
            // The status is set before the thread starts, so SetStatus works as soon as Open
            // returns.
            status = RgbDriverKit.SpectrometerStatus.initialized;
            statusChangeRequest = RgbDriverKit.SpectrometerStatus.notInitialized;
            // The caller's SynchronizationContext is passed so that ExposureFinished can be posted
            // back to it. It is null on threads without a context.
            ExposureThread.Start(SynchronizationContext.Current);
        }

        public override void Close()
        {
            // Blocks until the exposure thread has exited. After that, every further status change
            // throws.
            SetStatus(RgbDriverKit.SpectrometerStatus.noConnection);
        }

        /// <summary>
        /// Raised when an exposure has finished.
        /// </summary>
        public event EventHandler ExposureFinished;

        /// <summary>
        /// The object parameter matches SendOrPostCallback so this method can be posted to a
        /// SynchronizationContext.
        /// </summary>
        protected virtual void OnExposureFinished(object dummy)
        {
            if (ExposureFinished != null)
                ExposureFinished(this, EventArgs.Empty);
        }

        /// <summary>
        /// Number of spectra readily available for reading.
        /// </summary>
        protected int availableSpectra;

        public override int AvailableSpectra
        {
            get { return availableSpectra; }
        }

        /// <summary>
        /// Starts an exposure.
        /// </summary>
        public override void StartExposure()
        {
            if (!isOpen)
                throw new InvalidOperationException("Device connection is closed.");
            if (wavelengthStart > wavelengthEnd)
                throw new ArgumentException("Start wavelength must not be larger than end wavelength.");
            // Clears the count before the scan starts, so spectra from an earlier scan are not
            // reported.
            availableSpectra = 0;
            SetStatus(RgbDriverKit.SpectrometerStatus.scanning);
        }

        /// <summary>
        /// Discards available spectra and returns to idle state.
        /// </summary>
        public void Reset()
        {
            availableSpectra = 0;
            SetStatus(RgbDriverKit.SpectrometerStatus.initialized);
        }

        /// <summary>
        /// Cancels an running exposure.
        /// </summary>
        public override void CancelExposure()
        {
            SetStatus(RgbDriverKit.SpectrometerStatus.initialized);
        }

        /// <summary>
        /// Current spectrometer status.
        /// </summary>
        public override RgbDriverKit.SpectrometerStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Sets a new status and wait until exposure thread acknowleges the change.
        /// </summary>
        /// <param name="Value">New status.</param>
        protected void SetStatus(RgbDriverKit.SpectrometerStatus Value)
        {
            // Setting the current status again is a no-op and does not wait.
            if (Value != status) {
                // Once noConnection is reached the thread has exited, so a further change cannot
                // be acknowledged.
                if (status == RgbDriverKit.SpectrometerStatus.noConnection)
                    throw new InvalidOperationException("Exposure thread is already closed.");
                statusChangeRequest = Value;
                // Only the idle state blocks on idleWaiter. The event is set in every state, since
                // the thread may switch to idle at any moment; an extra set only costs one loop pass.
                idleWaiter.Set(); // Cancel idle time.
                // Shutdown waits for the thread to exit with Join, because the loop returns
                // without setting changeStatusWaiter. Other requests wait at most 500 ms and
                // return even if the thread has not acknowledged them.
                if (statusChangeRequest == RgbDriverKit.SpectrometerStatus.noConnection
                    && ExposureThread != null)
                    ExposureThread.Join(); // Wait until the exposure thread has exited.
                else
                    changeStatusWaiter.WaitOne(500); // Time out to avoid dead lock.
            }
        }


        protected virtual void ExposureThreadLoop(object mainContext)
        {
            while (true) { try {
                // Take care of requests.
                if (statusChangeRequest != RgbDriverKit.SpectrometerStatus.notInitialized) {
                    // Reset exposing if running.
                    if (status == RgbDriverKit.SpectrometerStatus.scanning)
                        threadCancelExposure();

                    // Take care of commands.
                    switch (statusChangeRequest) {
                        case RgbDriverKit.SpectrometerStatus.initialized:
                            status = RgbDriverKit.SpectrometerStatus.initialized; break;
                        // allReceived is handled like scanning and restarts an untriggered
                        // exposure.
                        case RgbDriverKit.SpectrometerStatus.allReceived:
                        case RgbDriverKit.SpectrometerStatus.scanning:
                            threadStartExposure(false);
                            status = RgbDriverKit.SpectrometerStatus.scanning; break;
                        case RgbDriverKit.SpectrometerStatus.noConnection:
                            status = RgbDriverKit.SpectrometerStatus.noConnection;
                            // Returns before changeStatusWaiter.Set(). Close relies on Join
                            // instead.
                            return; // Exit thread.
                    }

                    // All commands include initializing.
                    statusChangeRequest = RgbDriverKit.SpectrometerStatus.notInitialized;
                    changeStatusWaiter.Set();
                }

                // Check for errors during common task.
                if (status == RgbDriverKit.SpectrometerStatus.scanning) {
                    // The derived class decides the new status. Returning initialized ends the
                    // scan as finished.
                    status = threadReadStatusAndData();

                    // Inform subscribers that a block is available or error occurred.
                    if (status == RgbDriverKit.SpectrometerStatus.initialized ||
                        status == RgbDriverKit.SpectrometerStatus.failed) {
                        // Without a captured context, ExposureFinished is raised on the exposure
                        // thread itself.
                        if (mainContext == null)
                            OnExposureFinished(null);
                        else
                            (mainContext as SynchronizationContext).Post(OnExposureFinished, null);
                    }
                }
            }
            // Exception handling.
            catch (Exception ex) {
                // The loop survives the exception, and status becomes failed. A pending request
                // other than shutdown is acknowledged here so that SetStatus does not wait for the
                // full timeout. A shutdown request stays pending and is handled on the next pass.
                exposureThreadErrorMessage = ex.Message;
                status = RgbDriverKit.SpectrometerStatus.failed;
                if (statusChangeRequest != RgbDriverKit.SpectrometerStatus.notInitialized
                    && statusChangeRequest != RgbDriverKit.SpectrometerStatus.noConnection) {
                    statusChangeRequest = RgbDriverKit.SpectrometerStatus.notInitialized;
                    changeStatusWaiter.Set();
                }
            }

                // Wait for events in idle state.
                if (status == RgbDriverKit.SpectrometerStatus.initialized)
                    idleWaiter.WaitOne();
                // Avoid busy waiting in scanning state.
                else Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Thread-safe readout of time stamp of begin of last valid data block.
        /// </summary>
        public override DateTime TimeStamp { get {
            // Writers of threadDataOut must lock the same object for this read to see a consistent
            // value.
            lock (threadDataOut) { return threadDataOut.TimeStamp; }
        }}

        /// <summary>
        /// Thread-safe readout of current load level of spectrometer device.
        /// </summary>
        public override float LoadLevel
        {
            get
            {
                lock (threadDataOut) { return threadDataOut.LoadLevel; }
            }
        }

        /*
         * Device specific task, defined in derived classes.
         * Called only in EXPOSURE THREAD.
         */

        /// <summary>
        /// Reads data from device, fills in new data when status is 'scanning'.
        /// Called only in EXPOSURE THREAD.
        /// </summary>
        /// <returns>New status of device.</returns>
        protected abstract RgbDriverKit.SpectrometerStatus threadReadStatusAndData();

        /// <summary>
        /// Cancels an ongoing exposure.
        /// Called only in EXPOSURE THREAD.
        /// </summary>
        protected abstract void threadCancelExposure();

        /// <summary>
        /// Starts a new exposure, possibly triggered.
        /// Called only in EXPOSURE THREAD.
        /// </summary>
        /// <param name="UseTrigger">If true, an external trigger will be expected.</param>
        protected abstract void threadStartExposure(bool UseTrigger);
    }
}
