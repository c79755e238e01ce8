/*
 * Shows a single advisor message panel with an optional ok button or tap area, and keeps it pinned
 * to the top or bottom of its parent. The constructor creates the panel and a separate tap
 * listener as siblings under the parent. ShowWithText stores the callback and picks button or tap
 * mode. It then places the panel at the top and returns an id that Hide(int) later matches. Header
 * signals and nudges only shift the vertical offset.
 */
using UnityEngine;
using System;

public class AdvisorController : RAEObject {
    private AdvisorView view;
    private RectTransform rect;

    private TapListener tapListener;
    private Action okCallback;

    private bool isHeaderVisible;

    /// <summary>
    /// Bumped by both Show and Hide, so a delayed hide that finds a different value knows a newer
    /// show or hide came after it.
    /// </summary>
    private int hideRequestId;
    private int backIndex;

    /// <summary>
    /// Remembers the last placement so header changes can reapply the same edge.
    /// </summary>
    private bool top;

    /// <summary>
    /// Counts ShowWithText calls; each call returns the new value as its message id.
    /// </summary>
    private int currentAdvisorId;

    private bool useTapListener;

    /// <summary>
    /// Extra top offset, reset to 0 by ShowWithText, so nudges must be applied after showing.
    /// </summary>
    private float nudgeAmount;

    private bool singleUse;

    public AdvisorController(GameObject parentGO, int backIndex) {
        this.backIndex = backIndex;

        GameObject go = GameObject.Instantiate(store.advisor);

        go.transform.SetParent(parentGO.transform, false);

        view = go.GetComponent<AdvisorView>();
        view.Initialize();
        rect = go.GetComponent<RectTransform>();

        GameObject listener = GameObject.Instantiate(store.advisorTapListener);

        listener.transform.SetParent(parentGO.transform, false);

        tapListener = listener.GetComponent<TapListener>();
        tapListener.onTap += HandleTapListenerClick;
        tapListener.gameObject.SetActive(false);

        view.onClick += HandleOkClick;
    }

    public void SignalHeaderPresence() {
        isHeaderVisible = true;
        ResetPlace();
    }

    public void SignalHeaderAbsence() {
        isHeaderVisible = false;
        ResetPlace();
    }

    private void ResetPlace() {
        if (top) {
            PlaceTop();
        } else {
            PlaceBottom();
        }
    }

    public void PlaceBottom() {
        rect.anchorMax = new Vector2(1, 0);
        rect.anchorMin = new Vector2(0, 0);
        rect.pivot = new Vector2(0.5f, 0);
        // Keeps the horizontal position and sets the panel 50 units above the bottom edge.
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, 50);

        top = false;
    }

    public void PlaceTop(bool ignoreHeader = false) {
        rect.anchorMax = new Vector2(1, 1);
        rect.anchorMin = new Vector2(0, 1);
        rect.pivot = new Vector2(0.5f, 1);
        // With a header the panel sits 60 below the top, otherwise 10, then the nudge is added,
        // e.g. header and NudgeDown gives -60 + -35 = -95.
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, (isHeaderVisible && !ignoreHeader ? -60 : -10) + nudgeAmount);

        top = true;
    }

    public void NudgeDown() {
        nudgeAmount = -35;
        // Recomputes the top offset directly, even if the panel is placed at the bottom.
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, (isHeaderVisible ? -60 : -10) - 35);
    }

    public void DoubleNudgeDown() {
        nudgeAmount = -80;
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, (isHeaderVisible ? -60 : -10) - 80);
    }

    public void SetText(string text) {
        view.advice = text;
    }

    public void Show() {
        hideRequestId++;
        view.Show();
    }

    public void Hide(int advisorId) {
        // Ignores ids from earlier messages, so an old caller cannot hide a newer one.
        if (advisorId == currentAdvisorId) {
            Hide();
        }
    }

    public void Hide() {
        // The 0.02 s delay lets a Show in that window cancel the hide: Hide sets the id to 5, Show
        // raises it to 6, and the callback sees 5 != 6 and does nothing.
        if (view.gameObject.activeSelf) {
            hideRequestId++;
            int requestId = hideRequestId;

            DoAfterDelay(0.02F, delegate () {
                if (requestId == hideRequestId) {
                    view.Hide();
                    tapListener.gameObject.SetActive(false);
                }
            });
        }
    }

    public bool IsVisible() {
        return view.gameObject.activeSelf;
    }

    public void Destroy() {
        GameObject.Destroy(view.gameObject);
        GameObject.Destroy(tapListener.gameObject);
    }

    public int ShowWithText(bool singleUse, string text, string buttonText, Action okCallback = null) {
        int ret = ShowWithText(singleUse, text, okCallback, 0, 0, 0, 0);

        // Runs after the other overload, which always resets the label to "ok".
        view.buttonText.text = buttonText;

        return ret;
    }

    public int ShowWithText(bool singleUse, string text, Action okCallback = null, float minx = 0, float maxx = 0, float miny = 0, float maxy = 0) {
        nudgeAmount = 0;

        this.okCallback = okCallback;
        this.singleUse = singleUse;

        if (this.okCallback != null) {
            tapListener.gameObject.SetActive(true);
            // Takes the view's current index, placing the listener directly below the panel.
            tapListener.gameObject.transform.SetSiblingIndex(view.transform.GetSiblingIndex());
            tapListener.SetTarget(minx, maxx, miny, maxy);

            // Any non-zero bound means tap-area mode, with no button; all-zero bounds show the
            // button, and listener taps are ignored.
            if (minx != 0 || maxx != 0 || miny != 0 || maxy != 0) {
                useTapListener = true;
                view.HideButton();
            } else {
                useTapListener = false;
                view.ShowButton();
            }
        } else {
            EndOfFrame(delegate () {
                tapListener.gameObject.SetActive(false);
            });

            view.HideButton();
        }

        PlaceTop();

        Show();
        ToBack();

        SetText(text);
        view.buttonText.text = "ok";

        currentAdvisorId++;

        return currentAdvisorId;
    }

    public void ToBack() {
        view.transform.SetSiblingIndex(backIndex);
        // Set after the view so the listener takes backIndex and the panel ends up just above it.
        tapListener.transform.SetSiblingIndex(backIndex);
    }

    public void ToFront() {
        tapListener.transform.SetAsLastSibling();
        view.transform.SetAsLastSibling();
    }

    private void HandleTapListenerClick() {
        if (okCallback != null && useTapListener) {
            if (singleUse) {
                Action copy = okCallback;
                // Cleared before the call, so a second tap does nothing, and a callback that shows
                // a new message keeps its new callback.
                okCallback = null;

                copy();
            } else {
                okCallback();
            }
        }
    }

    private void HandleOkClick() {
        if (okCallback != null) {
            if (singleUse) {
                Action copy = okCallback;
                okCallback = null;

                copy();
            } else {
                okCallback();
            }
        }
    }
}
