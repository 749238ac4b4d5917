// Which sheet the main menu starts with.
public enum MenuMode {
	eStart,
	eCompleted
}
