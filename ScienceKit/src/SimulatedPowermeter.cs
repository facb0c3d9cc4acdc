/*
 * Powermeter with no hardware behind it. SearchDevices reports exactly one instance, Open sets a
 * fixed 550 wavelength and marks the device open, and Power always reads 0.5.
 */
using System.Collections.Generic;
using RgbDriverKit;
namespace ScienceKit {
    public class SimulatedPowermeter : OpticalPowermeter {
    #region Static Methods (1)
        /// <summary>
        /// Always returns a one-element array, so device discovery always lists this meter.
        /// </summary>
        public static SimulatedPowermeter[] SearchDevices() {
            List<SimulatedPowermeter> found = new List<SimulatedPowermeter>();
            found.Add(new SimulatedPowermeter());
            return found.ToArray();
        }
    #endregion Static Methods


        public SimulatedPowermeter() {
            modelName = "Simulated powermeter";
            manufacturer = "none";
        }
        /// <summary>
        /// Open sets the wavelength to 550 each time, overwriting any value set earlier through
        /// Wavelength.
        /// </summary>
        public override void Open() {
            wavelength = 550;
            this.isOpen = true;
        }
        public override void Close() {
            isOpen = false;
        }
    #region Properties (2)
        /// <summary>
        /// Constant reading that does not depend on the wavelength or on whether the meter is open.
        /// </summary>
        public override float Power {
            get {
                return 0.5f;
            }
        }
        public override float Wavelength {
            get {
                return wavelength;
            }
            set {
                wavelength = value;
            }
        }
    #endregion Properties
    #region Fields (1)
        private float wavelength;
    #endregion Fields
    }
}
