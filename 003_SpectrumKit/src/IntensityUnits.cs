using System;

namespace SpectrumKit
{
	[Serializable]
	public enum IntensityUnits
	{
		/// <summary>
		/// Negative values are sentinels, not units.
		/// </summary>
		NotFoundYet = -2,
		Mixed = -1,
		Undetermined = 0,
		Arbitrary = 1,
		ADCvalues = 2,
		ADCnormalized = 3,
		nWnm = 4,
		Photonssecnm = 5,
		mWm2nm = 6,
		uWcm2nm = 7,
		Photonssecm2nm = 8,
		Wsrm2nm = 9,
		uWsrcm2nm = 10,
		Photonssecsrcm2nm = 11,
		Wsrnm = 12,
		Photonssecsrnm = 13,
		Relative = 14,
		TransmittanceRatio = 15,
		TransmittancePercentage = 16,
		AbsorptanceRatio = 17,
		AbsorptancePercentage = 18,
		AbsorbanceLog10 = 19,
		AbsorbanceLogE = 20,
		ExtinctionCoefficient = 21,
		Concentration = 22,
		LegacyTransmission = 23
	}
}
