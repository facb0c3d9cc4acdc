// Stands in for the missing driver library RgbDriverKit: calibrated spectrometer driven by an exposure thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace RgbDriverKit
{
    /// <summary>
    /// Calibrated spectrometer whose exposures run in a thread of their own. The thread starts and cancels
    /// exposures on request and polls threadReadStatusAndData while exposing; finished spectra go to spectraQueue.
    /// An exception in the thread sets the failed status and is rethrown by GetSpectrumData.
    /// </summary>
    public abstract class ThreadedCalibratedSpectrometer : CalibratedSpectrometer
    {
        protected Queue<SpectrumData> spectraQueue = new Queue<SpectrumData>();
        /// <summary>Unprocessed copy of the spectrum GetSpectrum read last.</summary>
        private SpectrumData lastSpectrum;
        protected Exception exposureThreadException;
        /// <summary>Sum of the exposures of the spectrum being taken; allocated before base.Open().</summary>
        protected float[] threadSpecBuffer;
        protected int threadAveraging;
        protected float threadExposureTime;
        protected bool spectrumDropped;

        private readonly object sync = new object();
        private Thread exposureThread;
        private volatile SpectrometerStatus status = SpectrometerStatus.Closed;
        private SpectrometerStatus? request;
        private bool requestTrigger;

        /// <summary>
        /// Starts the exposure thread in the idle state.
        /// </summary>
        public override void Open()
        {
            StopThread(SpectrometerStatus.Closed);
            lock (spectraQueue)
                spectraQueue.Clear();
            exposureThreadException = null;
            status = SpectrometerStatus.Idle;
            exposureThread = new Thread(ThreadLoop);
            exposureThread.IsBackground = true;
            exposureThread.Start();
        }

        /// <summary>
        /// Starts an exposure in the thread (set UseExternalTrigger first); returns once it runs.
        /// </summary>
        public override void StartExposure()
        {
            if (exposureThread == null || !exposureThread.IsAlive)
                throw new InvalidOperationException("Device connection is closed.");
            requestTrigger = UseExternalTrigger;
            SetStatus(requestTrigger ? SpectrometerStatus.WaitingForTrigger : SpectrometerStatus.TakingSpectrum);
        }

        /// <summary>
        /// Stops a running exposure and discards the spectra not read.
        /// </summary>
        public override void CancelExposure()
        {
            if (exposureThread != null && exposureThread.IsAlive)
                SetStatus(SpectrometerStatus.Idle);
            lock (spectraQueue)
                spectraQueue.Clear();
        }

        public override SpectrometerStatus Status
        {
            get { return status; }
        }

        public override int AvailableSpectra
        {
            get
            {
                lock (spectraQueue)
                    return spectraQueue.Count;
            }
        }

        /// <summary>
        /// Takes the next spectrum from the queue and processes it; rethrows an exception of the thread.
        /// </summary>
        public override SpectrumData GetSpectrumData()
        {
            if (status == SpectrometerStatus.Failed)
                throw exposureThreadException;
            SpectrumData d;
            lock (spectraQueue)
            {
                if (spectraQueue.Count == 0)
                    throw new InvalidOperationException("No data to read.");
                d = spectraQueue.Dequeue();
            }
            return ProcessSpectrum(d);
        }

        /// <summary>
        /// Spectrum of the last finished exposure: older unread spectra are dropped. Without a new one, the
        /// last spectrum read is processed again with the steps selected now.
        /// </summary>
        public override float[] GetSpectrum()
        {
            lock (spectraQueue)
            {
                while (spectraQueue.Count > 1)
                    spectraQueue.Dequeue();
                if (spectraQueue.Count == 1)
                    lastSpectrum = spectraQueue.Peek().Copy();
                else if (lastSpectrum != null)
                    spectraQueue.Enqueue(lastSpectrum.Copy());
            }
            return GetSpectrumData().Spectrum;
        }

        /// <summary>
        /// Requests a new status from the thread and waits until it is taken: a positive status starts an
        /// exposure, Idle cancels it, a negative one (Closed, NotInitialized) ends the thread.
        /// </summary>
        protected void SetStatus(SpectrometerStatus s)
        {
            if (s < SpectrometerStatus.Idle)
            {
                StopThread(s);
                return;
            }
            lock (sync)
            {
                request = s;
                Monitor.PulseAll(sync);
                DateTime limit = DateTime.Now.AddSeconds(5);
                while (request != null && exposureThread != null && exposureThread.IsAlive && DateTime.Now < limit)
                    Monitor.Wait(sync, 50);
            }
        }

        private void StopThread(SpectrometerStatus s)
        {
            Thread t = exposureThread;
            lock (sync)
            {
                status = s;
                request = null;
                exposureThread = null;
                Monitor.PulseAll(sync);
            }
            if (t != null && t != Thread.CurrentThread)
                t.Join(5000);
        }

        private void ThreadLoop()
        {
            Thread me = Thread.CurrentThread;
            while (true)
            {
                bool canSleep = true;
                try
                {
                    lock (sync)
                    {
                        if (exposureThread != me)
                            return;
                        if (request != null)
                        {
                            try
                            {
                                if (status > SpectrometerStatus.Idle)
                                    threadCancelExposure();
                                if (request.Value > SpectrometerStatus.Idle)
                                    threadStartExposure(requestTrigger);
                                status = request.Value;
                            }
                            finally
                            {
                                request = null;
                                Monitor.PulseAll(sync);
                            }
                        }
                    }
                    if (status > SpectrometerStatus.Idle)
                    {
                        bool newSpectrum;
                        SpectrometerStatus s = threadReadStatusAndData(out newSpectrum, out canSleep);
                        lock (sync)
                            if (request == null && exposureThread == me)
                                status = s;
                    }
                }
                catch (Exception ex)
                {
                    exposureThreadException = ex;
                    status = SpectrometerStatus.Failed;
                }
                lock (sync)
                    if (request == null && exposureThread == me)
                        Monitor.Wait(sync, canSleep ? (status > SpectrometerStatus.Idle ? 2 : 100) : 0);
            }
        }

        /// <summary>
        /// Called in the thread to start an exposure: resets the sums and takes averaging and exposure time.
        /// </summary>
        protected abstract void threadStartExposure(bool UseTrigger);

        /// <summary>
        /// Called in the thread to stop the running exposure.
        /// </summary>
        protected abstract void threadCancelExposure();

        /// <summary>
        /// Polled in the thread while exposing: reads status and data, enqueues a finished spectrum and
        /// returns the new status (Idle when done).
        /// </summary>
        protected abstract SpectrometerStatus threadReadStatusAndData(out bool NewSpectrumAvailable, out bool CanSleep);
    }
}
