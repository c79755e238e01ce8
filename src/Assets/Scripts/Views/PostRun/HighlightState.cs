/// <summary>
/// Three post-run highlight states; as plain enum members they are 0, 1 and 2.
/// </summary>
public enum HighlightState {
  ANIMATING_VICTORY,
  ANIMATING_STAT,
  END
}
