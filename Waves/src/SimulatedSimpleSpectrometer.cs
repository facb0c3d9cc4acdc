/*
 * Simulates a spectrometer entirely in memory. StartExposure records when the exposure should end,
 * and the Status getter is what notices that time has passed, marks one spectrum as available and
 * returns to Idle. GetSpectrum then builds 4096 values of Gaussian noise plus three fixed peaks,
 * all scaled by the exposure time, and clears the availability count again. Open must run first,
 * because it sets pixelCount, which GetSpectrum uses as its array size.
 */
using System;
using System.Collections.Generic;
using RgbDriverKit;

namespace Waves {
  public class SimulatedSimpleSpectrometer: Spectrometer {

    public static SimulatedSimpleSpectrometer[] SearchDevices() {
      var list = new List<SimulatedSimpleSpectrometer>();

      list.Add(new SimulatedSimpleSpectrometer());

      return list.ToArray();
    }

    protected int availableSpectra;
    /// <summary>
    /// loadLevel is private and no code in this class assigns it, so LoadLevel always returns -1.
    /// </summary>
    private float loadLevel = -1,exposureTime;
    private SpectrometerStatus status = SpectrometerStatus.Closed;
    private DateTime timeStamp,threadFinishTime;

    public SimulatedSimpleSpectrometer() {
      manufacturer = "none";
      modelName = "Simulated simple spectrometer";
      minExposureTime = 0.001f;
      maxExposureTime = 60;
      maxAveraging = 1;
    }

    public override void Open() {
      pixelCount = 4096;

      exposureTime = 0.1f;
      averaging = 1;
      wavelengthCoefficients[0] = 500;
      wavelengthCoefficients[1] = 0.1;
      isOpen = true;
      CancelExposure();
    }

    public override int AvailableSpectra { get { return availableSpectra; } }

    public override void Close() {
      status=SpectrometerStatus.Closed;
      if (!isOpen) return;
      isOpen = false;
    }

    public override float ExposureTime {
      get { return exposureTime; }
      set {
        exposureTime = value;
        OnExposureTimeChanged();
      }
    }

    public override DateTime TimeStamp { get { return timeStamp; } }

    public override float LoadLevel { get { return loadLevel; } }

    public override void StartExposure() {
      timeStamp = DateTime.Now;
      // Only the Status getter reads this deadline; no timer or thread fires when it passes.
      threadFinishTime = DateTime.Now + TimeSpan.FromSeconds(exposureTime);
      status = SpectrometerStatus.WaitingForTrigger;
    }

    public override void CancelExposure() {
      availableSpectra = 0;
      status = SpectrometerStatus.Idle;
    }

    public override SpectrometerStatus Status {
      get {
        // The exposure finishes only when Status is polled after the deadline, so a caller that
        // never polls never gets availableSpectra set to 1.
        if (status==SpectrometerStatus.WaitingForTrigger && DateTime.Now>threadFinishTime) {
          availableSpectra = 1;
          status=SpectrometerStatus.Idle;
        }

        return status;
      }
    }


    /// <summary>Gets a simulated spectrum</summary>
    public override float[] GetSpectrum() {
      var rand = new Random();

      // Generate Gaussian distribution
      float[] result=new float[pixelCount];
      {
        double x1, x2;
        // Box-Muller method: each pass turns two uniform draws into two normal samples and fills a
        // pair of pixels. With 4096 pixels, the last pass fills pixels 4094 and 4095.
        for (int i=0; i<pixelCount-1; i+=2) {
          do {
            x1 = rand.NextDouble();
          } while (x1 == 0);
          x1 = Math.Sqrt(-2.0 * Math.Log(x1));
          x2 = 2.0 * Math.PI * rand.NextDouble();
          // Noise grows with the square root of the exposure time. For example, 0.1 s scales it by
          // about 0.316.
          result[i] = (float)(x1 * Math.Cos(x2)) * (float)Math.Sqrt(exposureTime);
          result[i + 1] = (float)(x1 * Math.Sin(x2)) * (float)Math.Sqrt(exposureTime);
        }
      }

      // Draw some lines
      for (int i = 0; i < pixelCount - 1; i ++) {
        // Peak height grows linearly with the exposure time. At pixel 1500 with 0.1 s, this adds
        // 300 × 0.1 = 30.
        result[i] += (float)Math.Exp(-((i-1500f)*(i-1500f)) / 500f) * 300f*exposureTime;
        result[i] += (float)Math.Exp(-((i-500f)*(i-500f)) / 4000f) * 120f * exposureTime;
        result[i] += (float)Math.Exp(-((i-1200f)*(i-1200f)) / 70000f) * 60f * exposureTime;
      }

      availableSpectra = 0;
      return result;
    }



  }
}
