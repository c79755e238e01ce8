/*
 * Abstract base for a chain of popups: a subclass names the first popup prefab and handles each
 * close with the view and its integer result, using ShowPopup to open the next popup and End to
 * close the container.
 */
using UnityEngine;

public abstract class PopupStory : RAEObject {

    PopupContainer container;

    PopupAnimator animator;

    public void _Inject(PopupContainer container, PopupAnimator animator) {
        this.container = container;
        this.animator = animator;
    }

    public abstract GameObject GetStartPopup();

    public abstract void OnHidePopup(PopupView view, int result);

    protected void End() {
        container.HidePopup();
    }

    protected void ShowPopup(GameObject popupPrefab) {
        animator.ShowPopup(popupPrefab, new PopupEndEvent(delegate(PopupView view, int res) {
            OnHidePopup(view, res);
        }));
    }

}
