// The kind of a mission (MissionProperties.Mode).
public enum GameMode {
	/// <summary>
	/// The declaration order fixes each value's underlying int.
	/// </summary>
	eNormal,
	eBus,
	eTaxi,
	eRace,
	eFreedrive,
	eParty
}
