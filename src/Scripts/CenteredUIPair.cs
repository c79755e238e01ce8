/*
 * Keeps two RectTransforms side by side, centered as a pair around xOffset with a gap of space,
 * and can widen this object's own RectTransform to fit them. Reposition runs in every lifecycle
 * callback, in edit mode too, but only moves things when a width has changed since the last
 * layout, tracked in serialized cached widths.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The centered UI pair keeps two UI transforms together and layed out with a certain spacing inbetween them.
/// </summary>
[ExecuteInEditMode]
public class CenteredUIPair : MonoBehaviour
{
    public RectTransform transform1;
    public RectTransform transform2;
    public float space;
    public float xOffset;
    public bool resize;

    [HideInInspector]
    [SerializeField]
    private float cachedWidth1;
    [HideInInspector]
    [SerializeField]
    private float cachedWidth2;

    void Awake()
    {
        Reposition();
    }

    void Start()
    {
        Reposition();
    }

    void Update()
    {
        Reposition();
    }

    void LateUpdate()
    {
        Reposition();
    }

    private void Reposition()
    {
        if (transform1 == null || transform2 == null) { return; }

        float width1 = transform1.rect.width;
        float width2 = transform2.rect.width;

        // A change in the first width always relays out; a change in the second only does so when
        // both widths are nonzero.
        if (cachedWidth1 != width1 || (cachedWidth2 != width2 && width1 != 0 && width2 != 0))
        {
            cachedWidth1 = width1;
            cachedWidth2 = width2;

            float totalWidth = width2 + width1 + space;

            // Example: widths 100 and 50, space 10 and offset 0 give a total of 160, x1=-30 and
            // x2=55, so the pair spans -80 to 80 with a 10-unit gap, assuming centered pivots.
            float x1 = xOffset + (width1 - totalWidth) / 2;
            transform1.localPosition = new Vector2(x1,
                                                transform1.localPosition.y);

            float x2 = xOffset + (totalWidth - width2) / 2;
            transform2.localPosition = new Vector2(x2,
                                                transform2.localPosition.y);

            // Optionally resize also.
            if (resize)
            {
                RectTransform rect = this.GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(totalWidth + 16, rect.sizeDelta.y) ;
            }
        }
    }
}
