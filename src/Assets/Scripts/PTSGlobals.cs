using System;

// Global settings of the game.
public static class PTSGlobals {

	public const string VERSION = "1.0";

	public static bool Beta = false;
	public static bool ShowFPS = false;
	public static bool GooglePlay = true;
	public static bool BillerReady;
	public static bool Force512MB;
	public static int Special;	// server bit field, see SpecialEvents
	public static string NextLevelName = "menu";

	// Low memory devices get low quality, no traffic and no additive levels.
	public static bool IsLowMemory() {
		long available = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
		return Force512MB || (available > 0 && available <= 512L * 1024 * 1024);
	}
}
