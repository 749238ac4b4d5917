// Cell sides, as bit flags (IWCell.Exits); IWNone (0) is "no side".
[System.Flags]
public enum IWDirection {
	IWNone = 0,
	IWNorth = 1,
	IWSouth = 2,
	IWWest = 4,
	IWEast = 8,
}

// Kinds of destinations in the IW city: bus terminals (1) and taxi customers' places (2).
public enum IWDestinationType {
	IWDestination1,
	IWDestination2,
}

// Kinds of IW cell assets (IWAsset.Type), after the IWAsset subclasses; eBuilding is a plain asset.
public enum IWAssetType {
	eBuilding,
	eCheckpoint,
	eCustomStop,
	eText,
	eVehicle,
	eStreetLight,
	eXmasTree,
	eEffectTrigger,
}
