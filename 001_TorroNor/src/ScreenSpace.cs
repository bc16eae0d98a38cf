// The origin of a normalised screen rect: top left, or bottom left (y flipped).
public enum ScreenSpace
{
	TLOrigin,
	BLOrigin
}
