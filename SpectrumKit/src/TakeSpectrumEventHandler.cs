/*
 * Defines a callback that receives a sender and TakeSpectrumEventArgs and returns a Spectrum.
 */
namespace SpectrumKit
{
	public delegate Spectrum TakeSpectrumEventHandler(object sender, TakeSpectrumEventArgs e);
}
