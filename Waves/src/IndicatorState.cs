/*
 * Three states for an indicator: off, red or green.
 */
namespace Waves
{
	public enum IndicatorState { Off, Red, Green }
}
