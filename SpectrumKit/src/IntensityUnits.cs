/*
 * Defines the intensity units that spectral values can carry, each fixed to an integer code. A
 * second block of alias names reuses the codes of the main members, so an alias and its target are
 * the same value.
 */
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
		LegacyTransmission = 23,

		// Other names for the units above
		intensity = Undetermined,
		/// <summary>
		/// An alias cannot sit beside its target in one switch, because the labels would be
		/// duplicates. ToString may return either name.
		/// </summary>
		Raw = Arbitrary,
		ArbitraryUnits = Arbitrary,
		counts = Arbitrary,
		RawIntensity = ADCvalues,
		DigitCounts = ADCvalues,
		bareCounts = ADCvalues,
		processedCounts = ADCvalues,
		countsPerSecond = ADCnormalized,
		nW_per_nm = nWnm,
		irradiance = nWnm,
		ContinGroundReflectUnits = nWnm,
		mW_per_M2 = mWm2nm,
		mW_per_m2_per_nm = mWm2nm,
		absoluteIrradiance = mWm2nm,
		RawE = mWm2nm,
		Ratio = Relative,
		/// <summary>
		/// Parsing "percent" gives TransmittancePercentage, value 16.
		/// </summary>
		percent = TransmittancePercentage,
		absoluteReflectance = AbsorptanceRatio,
		absoluteReflectancePercent = AbsorptancePercentage,
		extinction10 = AbsorbanceLog10,
		extinctionE = AbsorbanceLogE
	}
}
