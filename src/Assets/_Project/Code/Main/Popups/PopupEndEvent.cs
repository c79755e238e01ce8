// Called when a popup ends, with its view and the result it set.
public delegate void PopupEndEvent(PopupView view, int result);
