using UnityEngine;
using System;
using UnityEngine.EventSystems;

// Invisible catcher under the advisor: it covers the target region and fires onTap when tapped.
// The target is given as fractions of the screen cut off from the left, right, bottom and top.
public class TapListener : MonoBehaviour, IPointerClickHandler {
    public event Action onTap;

    public void SetTarget(float minx, float maxx, float miny, float maxy) {
        RectTransform rect = GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(minx, miny);
        rect.anchorMax = new Vector2(1 - maxx, 1 - maxy);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (onTap != null) {
            onTap();
        }
    }
}
