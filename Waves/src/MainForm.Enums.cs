namespace Waves
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// NoDriver means no spectrometer driver is available.
        /// </summary>
        private enum AcquisitionState
        {
            SingleShot, Continuous, Idle, NoDriver
        }
        /// <summary>
        /// Selects what starts each measurement.
        /// </summary>
        private enum TriggerModes
        {
            Internal, Interval, External
        }
        /// <summary>
        /// Order of the ExpModeComboBox items. Average is auto exposure up to the maximum time.
        /// </summary>
        private enum ExposureMode
        {
            Simple, Average, TotalTime
        }
        /// <summary>
        /// Result of AutoExposureStep. The second set of names means the same as the first:
        /// FailedBlind is tooLow (no load level), SignalOk goodTime, ExposureTimeTooLong change,
        /// SignalTooStrong hitMinTime and TooDark hitMaxTime.
        /// </summary>
        private enum AutoExposureResults
        {
            tooLow, goodTime, change, hitMinTime, hitMaxTime,
            FailedBlind = tooLow, SignalOk = goodTime, ExposureTimeTooLong = change, SignalTooStrong = hitMinTime, TooDark = hitMaxTime
        }
    }
}
