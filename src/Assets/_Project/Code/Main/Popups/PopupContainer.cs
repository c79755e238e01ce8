/*
 * Wraps a PopupAnimator, keeping one caller callback and an optional PopupStory. Every show first
 * hides what is on screen, which reports that popup's result to the stored callback, then stores
 * the new callback and hands the animator a wrapper so the stored callback fires at most once.
 * Stories receive the animator's end event themselves and get ids counting down from -1. Show
 * calls are refused once mainManager.willClose is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupContainer : RAEObject {

    PopupAnimator animator;

    PopupStory currentStory;
    PopupEndEvent currentCallback;
    int currentPopupStoryId;
    /// <summary>
    /// Story ids go -1, -2 and so on; plain popup ids come from the animator's counter.
    /// </summary>
    int availablePopupStoryId = -1;

    public PopupContainer(GameObject go) {
        animator = go.GetComponent<PopupAnimator>();
        animator.Initialize();
    }

    public bool showingPopup {
        get {
            return animator.showingPopup;
        }
    }

    public int ShowPopup(GameObject popup, PopupEndEvent callback = null, bool isPrefab = true) {
		if (mainManager.willClose) {
			return 1000000000; // arbitrary
        }
        // Runs before currentCallback is replaced, so the previous caller's callback is the one
        // that receives the old result.
        HidePopup(); // Hide the current one
        currentCallback = callback;
        // The animator calls CallCallback when this popup starts hiding; CallCallback clears
        // currentCallback, so the later call in HidePopup does nothing.
        return animator.ShowPopup(popup, new PopupEndEvent(CallCallback), isPrefab: isPrefab);
    }

    public int ShowPopupStory(PopupStory story, PopupEndEvent callback = null) {
		if (mainManager.willClose) {
			return 1000000000; // arbitrary
		}
        HidePopup();
        currentStory = story;
        currentCallback = callback;
        // The story gets the container and the animator before it is asked for its first popup.
        story._Inject(this, animator);
        GameObject popup = story.GetStartPopup();
        currentPopupStoryId = availablePopupStoryId--;
        // The animator id is discarded; callers hold the story id, and the story's OnHidePopup
        // receives this popup's end event.
        animator.ShowPopup(popup, new PopupEndEvent(delegate(PopupView view, int res) {
            currentStory.OnHidePopup(view, res);
        }));
        return currentPopupStoryId;
    }

    /// <summary>
    /// A story id hides everything. An animator id hides or unqueues that popup and reports the
    /// current popup's result, or null and 0 when the id was only queued. Other ids do nothing.
    /// </summary>
    public void HidePopup(int id) {
        if (currentPopupStoryId == id) {
            HidePopup();
        }
        else if (animator.nextPopupId == id || animator.currentPopupId == id) {
            animator.HidePopup(id);
            if (animator.currentPopup != null && animator.currentPopupId == id) {
                CallCallback(animator.currentPopup, animator.currentPopup.result);
            }
            else {
                CallCallback(null, 0);
            }
        }
    }

    public void HidePopup() {
        // Clearing the animator's callback first keeps the story's OnHidePopup from running for a
        // popup the container itself closes.
        if (currentStory != null) {
            animator.ClearCallback();
            currentStory = null;
        }
        animator.HidePopup();
        // currentPopup stays set while it slides out, so its result is still readable right after
        // animator.HidePopup.
        if (animator.currentPopup != null) {
            CallCallback(animator.currentPopup, animator.currentPopup.result);
        }
        else {
            CallCallback(null, 0);
        }
    }

    // Is allowed to fail when showing a PopupStory
    public bool TryHidePopup() {
        if (currentStory != null) {
            return false;
        }

        if (animator.currentPopup != null && animator.canHideOnBack) {
            HidePopup();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears after invoking, so a stored callback fires once even when both the animator wrapper
    /// and HidePopup call this.
    /// </summary>
    private void CallCallback(PopupView view, int result) {
        if (currentCallback != null) {
            currentCallback(view, result);
            currentCallback = null;
        }
    }

    /// <summary>
    /// The generic overloads register no callback of their own, so after the hide currentCallback
    /// stays null.
    /// </summary>
    public void ShowGenericPopup(GenericPopupModel model, string title, string text, string leftButtonT, string rightButtonT, System.Action leftButtonCallback, System.Action rightButtonCallback, System.Action onClose = null, bool allowHideOnClickOutside = true) {
        if (mainManager.willClose) {
            return;
        }
        HidePopup();
        animator.ShowGenericPopup(model, title, text, leftButtonT, rightButtonT, leftButtonCallback, rightButtonCallback, onClose, allowHideOnClickOutside);
    }

    public void ShowGenericPopup(GenericPopupModel model, string title, string text, string buttonText, System.Action buttonCallback, System.Action onClose = null, bool allowHideOnClickOutside = true) {
        if (mainManager.willClose) {
            return;
        }
        HidePopup();
        animator.ShowGenericPopup(model, title, text, buttonText, buttonCallback, onClose, allowHideOnClickOutside);
    }

    public void ShowGenericPopup(GenericPopupModel model, string title, string text, string buttonText, System.Action onClose = null, bool allowHideOnClickOutside = true) {
        if (mainManager.willClose) {
            return;
        }
        HidePopup();
        animator.ShowGenericPopup(model, title, text, buttonText, onClose, allowHideOnClickOutside);
    }
}
