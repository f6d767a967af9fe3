/// <summary>
/// Layer indices given in hexadecimal; the numbering skips the values three, six and seven.
/// </summary>
public enum Layers
{
	Default = 0x0,
	TransparentFX = 0x1,
	IgnoreRayCast = 0x2,
	Water = 0x4,
	UI = 0x5,
	Background = 0x8,
	Defenders = 0x9,
	Presents = 0xa,
	Wheel = 0xb,
	SubVisual = 0xc
}
