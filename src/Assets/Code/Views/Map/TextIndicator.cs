/*
 * Map indicator with no behaviour of its own beyond MapIndicatorView.
 */
using UnityEngine;

public class TextIndicator : MapIndicatorView
{
}
