using Xunit;

namespace Waves.Tests
{
    public class WavesMeasurementTests
    {
        [Fact]
        public void PtcFitGivesGainAndDarkNoiseAndSkipsSignalsAboveLimit()
        {
            PtcMeasurementData ptc = new PtcMeasurementData(4, 2);
            ptc.MeasuredSteps = 4;
            for (int i = 0; i < 4; i++)
            {
                for (int p = 0; p < 2; p++)
                {
                    // noise² = 0.5 * signal + 9: gain 0.5 counts per electron, 3 counts dark noise
                    ptc.Signal[i, p] = 1000 * (i + 1) + 100 * p;
                    ptc.Noise[i, p] = (float)System.Math.Sqrt(0.5 * ptc.Signal[i, p] + 9);
                }
            }
            // A saturated pixel above the limit whose noise has collapsed.
            ptc.Signal[3, 1] = 60000;
            ptc.Noise[3, 1] = 1;

            ptc.Fit(0, 1, 50000);

            Assert.Equal(0.5f, ptc.SystemGain, 4);
            Assert.Equal(6f, ptc.DarkNoise, 2);
            Assert.Equal(60000, ptc.MaxAdc);
        }
    }
}
