/*
 * Pulls a wavelength out of the free-text light-source description and keeps it with the other
 * descriptive fields for a set of spectra. CalcLightSourceWavelength compares LightSource with the
 * last text it parsed, so repeated calls do nothing until the text changes. When the text has
 * changed, the number written just before the first parsable "nm" becomes LightSourceWavelength,
 * and -1 is used when there is none.
 */
using System;
using System.Globalization;

namespace SpectrumKit
{
    public class SpectraSetMetaData
    {
        public string UserName = "";
        public string SampleName = "";
        public string LightSource = "";
        public float LightSourceWavelength = -1;
        public string Comments = "";
        public string DeviceName = "";
        public string DeviceManufacturer = "";
        public string DeviceSerialNo = "";
        private string oldLightSource = "";
        public bool CannotSkipUpdate = true;

        public void CalcLightSourceWavelength()
        {
            if (LightSource == oldLightSource)
                return;
            oldLightSource = LightSource;
            int i, j;
            int k = -2;
            float w;
            for (; ; )
            {
                k = LightSource.IndexOf("nm", k + 2, StringComparison.InvariantCultureIgnoreCase);
                if (k < 0)
                {
                    LightSourceWavelength = -1;
                    return;
                }
                if (k != 0)
                {
                    // Example: in "Laser 532 nm", "nm" is found at 10. j skips the space back to
                    // 8, and i walks back to the space at 5 and steps forward to 6, so "532" is
                    // parsed. "632,8nm" gives 632.8. If parsing fails, the search resumes after
                    // this "nm".
                    for (j = k - 1; LightSource[j] == ' ' && j > 0; j--) ;
                    if (j != 0)
                    {
                        for (i = j; LightSource[i] != ' ' && LightSource[i] != '=' && LightSource[i] != ':' && i > 0; i--) ;
                        if (i > 0) i++;
                        if (float.TryParse(LightSource.Substring(i, j - i + 1).Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out w))
                            break;
                    }
                }
            }
            LightSourceWavelength = w;
        }
    }
}
