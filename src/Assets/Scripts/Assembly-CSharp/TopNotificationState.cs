/// <summary>
/// Phases of a top notification: nothing shown, appearing, showing, disappearing.
/// </summary>
public enum TopNotificationState {
	NOTHING,
	APPEARING,
	SHOWING,
	DISAPPEARING
}
