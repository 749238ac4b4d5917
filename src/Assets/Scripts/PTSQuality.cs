// Game quality, in the order of OptionsSheet.Quality toggles. BusGameManager picks EffectShaders[(int)quality - 1]
// but for medium, and [1] when it drops to low: medium 0, high 1, low 2.
public enum PTSQuality {
	eMedium,
	eHigh,
	eLow
}
