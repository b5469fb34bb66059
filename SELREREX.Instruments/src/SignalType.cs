/*
 * Names the waveform shapes, noise kinds and user-defined signal choice.
 */
namespace SELREREX.Instruments
{
	public enum SignalType
	{
		Sine,
		Square,
		Triangle,
		Sawtooth,
		Pulse,
		WhiteNoise,
		GaussNoise,
		DigitalNoise,
		UserDefined
	}
}
