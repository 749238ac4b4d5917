// Where SSNotification slides in from.
public enum ENotificationPlacement {
	Top,
	Bottom
}
