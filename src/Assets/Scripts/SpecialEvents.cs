// Bits of PTSGlobals.Special (the server turns events on).
public static class SpecialEvents {
	public const int HalloweenEvent = 1;
}
