/*
 * Map indicator type that uses MapIndicatorView's behaviour unchanged.
 */
using UnityEngine;

public class AlertMapIndicatorView : MapIndicatorView
{

}
