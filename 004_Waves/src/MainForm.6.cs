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
    }
}
