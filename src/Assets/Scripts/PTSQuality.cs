// Game quality, in the order of OptionsSheet.Quality toggles.
public enum PTSQuality {
	eHigh,
	eMedium,
	eLow
}
