/// <summary>
/// States of a hex inspector arrow: hidden, disabled, enabled, enabled and highlighted.
/// </summary>
public enum HexInspectorArrowType
{
    HIDDEN,
    DISABLED,
    ENABLED,
    ENABLED_HIGHLIGHT
}
