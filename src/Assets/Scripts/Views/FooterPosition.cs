/// <summary>
/// How far the footer is shown: revealed, half hidden or hidden.
/// </summary>
public enum FooterPosition
{
    REVEALED,
    HALF_HIDDEN,
    HIDDEN
}
