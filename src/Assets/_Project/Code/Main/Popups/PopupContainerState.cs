/// <summary>
/// Which stage a popup container is in: none, appearing, showing or disappearing.
/// </summary>
public enum PopupContainerState {
    NOTHING,
    APPEARING,
    SHOWING,
    DISAPPEARING
}
