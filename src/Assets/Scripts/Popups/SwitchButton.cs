/*
 * Forwards clicks on its two buttons as the onLeft and onRight events, and separately shows the
 * highlight of one side.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A two-state tab toggle: a button on each side and the highlight of the selected side.
public class SwitchButton : MonoBehaviour {
    public event Action onLeft;
    public event Action onRight;

    public Button leftButton;
    public Button rightButton;
    public GameObject leftSelectedGO;
    public GameObject rightSelectedGO;

    /// <summary>
    /// A click does not move the highlight; the listener must call SwitchToLeft or SwitchToRight
    /// itself.
    /// </summary>
    public void Initialize() {
        leftButton.onClick.AddListener(() => {
            if (onLeft != null) {
                onLeft();
            }
        });

        rightButton.onClick.AddListener(() => {
            if (onRight != null) {
                onRight();
            }
        });
    }

    public void SwitchToLeft() {
        leftSelectedGO.SetActive(true);
        rightSelectedGO.SetActive(false);
    }

    public void SwitchToRight() {
        leftSelectedGO.SetActive(false);
        rightSelectedGO.SetActive(true);
    }
}
