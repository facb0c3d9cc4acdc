/*
 * Carries the settings for one spectrum capture as event data; the two-argument constructor leaves
 * averaging and sensitivity correction unset, while the four-argument one fills them in.
 */
using System;

namespace SpectrumKit
{
    public class TakeSpectrumEventArgs : EventArgs
    {
        public string Name;
        public float AutoExposureMaxTime;
        public int Averaging;
        public bool UseSensitivityCorrection;

        /// <summary>
        /// True only from the four-argument constructor; otherwise false, with
        /// UseSensitivityCorrection left at its default false.
        /// </summary>
        public bool ApplyUseSensitivityCorrection;

        public TakeSpectrumEventArgs(string name, float autoExposureMaxTime, int averaging, bool useSensitivityCorrection)
        {
            this.Name = name;
            this.AutoExposureMaxTime = autoExposureMaxTime;
            this.Averaging = averaging;
            this.UseSensitivityCorrection = useSensitivityCorrection;
            this.ApplyUseSensitivityCorrection = true;
        }

        public TakeSpectrumEventArgs(string name, float autoExposureMaxTime)
        {
            this.Name = name;
            this.AutoExposureMaxTime = autoExposureMaxTime;
            // This constructor takes no averaging count, so it stores -1 instead.
            this.Averaging = -1;
            this.ApplyUseSensitivityCorrection = false;
        }
    }
}
