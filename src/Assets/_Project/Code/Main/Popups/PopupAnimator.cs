/*
 * Shows one popup at a time by sliding it between an offscreen offset of -800 and 0 while fading a
 * background overlay, run as a state machine over NOTHING, APPEARING, SHOWING and DISAPPEARING.
 * ShowPopup either starts a popup at once or, when one is on screen, stores it as the next popup
 * and starts hiding the current one. Update advances the state on the first frame positionAnimator
 * stops animating, and after a hide completes it shows the stored popup under the id already
 * handed out. Controller hooks run in the order OnStartShow, OnFinishShow, OnStartHide,
 * OnFinishHide.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupAnimator : MonoBehaviour {

    const float POPUP_MOVE_DURATION = 0.4f;

    /// <summary>
    /// Next id to hand out; ShowPopup post-increments it on every accepted request, so ids run
    /// upward from its starting value.
    /// </summary>
    public int availablePopupId;
    /// <summary>
    /// Set at the end of _ShowActualGO and not cleared when the popup hides, so HidePopup(int) can
    /// still match it while it slides out.
    /// </summary>
    public int currentPopupId { get; private set; }
    public int nextPopupId { get; private set; }

    public ValueAnimator positionAnimator; // modifies the anchoredPosition of the popup
    public ValueAnimator overlayAlphaAnimator; // modifies the alpha of the background
    public Image background;
    private RectTransform rectTransform;

    [HideInInspector]
    public PopupView currentPopup;
    private PopupController currentController;
    private PopupEndEvent currentPopupCallback;

    /// <summary>
    /// Whether nextPopup must be instantiated when shown, or is an existing object that is
    /// reparented as is and destroyed if replaced while queued.
    /// </summary>
    private bool _isPrefab;
    private GameObject nextPopup;
    private PopupEndEvent nextPopupCallback;

    private PopupContainerState state;

    public bool showingPopup {
        get {
            return currentPopup != null;
        }
    }

    public bool canHideOnBack {
        get {
            // currentController is set and cleared together with currentPopup, so the
            // short-circuit keeps it from being called with nothing shown.
            return showingPopup && currentController.HideOnBack();
        }
    }

    /// <summary>
    /// Reset only when an appearing popup finishes, so during a swap the overlay keeps its alpha
    /// through the hide and the next show.
    /// </summary>
    bool transitionBetweenTwo = false; // when transition between two popups, don't show overlay color

    public void Initialize() {
        state = PopupContainerState.NOTHING;
        background.gameObject.SetActive(false);
        // Starts hidden and fully transparent so nothing is visible before the first popup fades
        // in.
        background.color = new Color(background.color.r, background.color.g, background.color.b, 0);
    }

    /// <summary>
    /// Returns the id assigned to the request, or -1 for an unhandled state. Only one popup can be
    /// queued: a later request during the same hide replaces it.
    /// </summary>
    public int ShowPopup(GameObject popup, PopupEndEvent callback = null, bool isPrefab = true) {
        switch (state) {
            case PopupContainerState.NOTHING:
                int id = availablePopupId++;
                _ShowPopup(popup, callback, isPrefab, id);
                return id;
            // During the slide-in the current popup is reversed out; the overlay is not frozen
            // here, so it fades toward 0 and back up with the next popup.
            case PopupContainerState.APPEARING:
                _isPrefab = isPrefab;
                nextPopup = popup;
                nextPopupCallback = callback;
                nextPopupId = availablePopupId++;
                HidePopup();
                return nextPopupId;
            case PopupContainerState.SHOWING:
                _isPrefab = isPrefab;
                nextPopup = popup;
                nextPopupCallback = callback;
                nextPopupId = availablePopupId++;
                HidePopup();
                // Set after HidePopup, which turned raycasts off, so the overlay keeps blocking
                // input and holds its alpha for the whole swap.
                transitionBetweenTwo = true;
                background.raycastTarget = true;
                return nextPopupId;
            case PopupContainerState.DISAPPEARING:
                // A replaced non-prefab object would otherwise stay in the scene; prefab
                // references were never instantiated, so they need no cleanup.
                if (nextPopup != null && !_isPrefab) {
                    Destroy(nextPopup);
                }
                _isPrefab = isPrefab;
                nextPopup = popup;
                nextPopupCallback = callback;
                // The flag is true from the HidePopup call until the next Update resets it, so a
                // request in that window is treated like a swap from SHOWING; later ones let the
                // overlay fade.
                if (isStartDisappearFrame) {
                    transitionBetweenTwo = true;
                    background.raycastTarget = true;
                }
                nextPopupId = availablePopupId++;
                return nextPopupId;
        }
        return -1;
    }

    /// <summary>
    /// A current id starts the hide; a queued id only drops the queued object without destroying
    /// it; any other id is ignored.
    /// </summary>
    public void HidePopup(int id) {
        if (currentPopupId == id) {
            HidePopup();
        }
        else if (nextPopupId == id) {
            nextPopup = null;
        }
    }

    /// <summary>
    /// Acts only in APPEARING or SHOWING, so repeated calls while hiding do nothing. The end
    /// callback fires at the start of the hide with the popup's result, not when the slide-out
    /// finishes.
    /// </summary>
    public void HidePopup() {
        if (state == PopupContainerState.APPEARING || state == PopupContainerState.SHOWING) {
            state = PopupContainerState.DISAPPEARING;
            background.raycastTarget = false;
            // Clearing first cancels a pending slide-in or MoveUp so the popup heads straight to
            // -800.
            positionAnimator.ClearQueue();
            positionAnimator.QueueAnimation(-800, POPUP_MOVE_DURATION, 0, null);
            overlayAlphaAnimator.QueueAnimation(0, POPUP_MOVE_DURATION, 0, null);
            currentController.OnStartHide();
            isStartDisappearFrame = true;

            if (currentPopupCallback != null) {
                currentPopupCallback(currentPopup, currentPopup.result);
            }
        }
    }

    /// <summary>
    /// Raises the popup by half its own rect height, e.g. 300 for a 600-high popup; MoveDown
    /// returns it to 0. Both are ignored while hiding or idle.
    /// </summary>
    public void MoveUp() {
        if (state == PopupContainerState.APPEARING || state == PopupContainerState.SHOWING) {
            positionAnimator.ClearQueue();
            positionAnimator.QueueAnimation(rectTransform.rect.height/2f, POPUP_MOVE_DURATION, 0, null);
        }
    }

    public void MoveDown() {
        if (state == PopupContainerState.APPEARING || state == PopupContainerState.SHOWING) {
            positionAnimator.ClearQueue();
            positionAnimator.QueueAnimation(0, POPUP_MOVE_DURATION, 0, null);
        }
    }

    bool isStartDisappearFrame = false;
    /// <summary>
    /// Nothing happens until a first popup has set rectTransform.
    /// </summary>
    void Update() {
        isStartDisappearFrame = false;
        if (rectTransform != null) { 
            if (positionAnimator.isAnimating) {
                rectTransform.anchoredPosition = new Vector2(0f, positionAnimator.value); // animate
                if (!transitionBetweenTwo && overlayAlphaAnimator.isAnimating) {
                    // The overlay value goes from 0 to 1 and is scaled to at most 0.7 alpha, e.g.
                    // 0.5 gives 0.35. It is only written while the position is still animating.
                    background.color = new Color(background.color.r, background.color.g, background.color.b, overlayAlphaAnimator.value * 0.7f);
                }
            }
            else if (state == PopupContainerState.APPEARING) { // just finished animating
                transitionBetweenTwo = false;
                state = PopupContainerState.SHOWING;
                currentController.OnFinishShow();
            }
            else if (state == PopupContainerState.DISAPPEARING) { // just finished animating
                // Teardown runs before the queued popup is shown because _ShowActualGO reactivates
                // the background and overwrites currentPopup and currentController.
                background.gameObject.SetActive(false);
                state = PopupContainerState.NOTHING;
                currentController.OnFinishHide();
                if (currentPopup.DestroyOnHide()) {
                    Destroy(currentPopup.gameObject);
                }
                else {
                    // Kept popups are only deactivated, so the same object can be passed again
                    // with isPrefab false.
                    currentPopup.gameObject.SetActive(false);
                }
                currentPopup = null;
                currentController = null;
                if (nextPopup != null) {
                    _ShowPopup(nextPopup, nextPopupCallback, _isPrefab, nextPopupId);
                    nextPopup = null;
                }
            }
        }
    }

    private void _ShowPopup(GameObject popup, PopupEndEvent callback, bool isPrefab, int id) {
        if (isPrefab) {
            GameObject actualpopup = Instantiate(popup);

            _ShowActualGO(actualpopup, callback, id);
        }
        else {
            _ShowActualGO(popup, callback, id);
        }
    }

    void _ShowActualGO(GameObject actualpopup, PopupEndEvent callback, int id) {
        actualpopup.SetActive(true);
        background.gameObject.SetActive(true);
        background.raycastTarget = true;
        // false keeps the popup's local layout values instead of preserving its world position
        // under the new parent.
        actualpopup.transform.SetParent(transform, false);
        rectTransform = actualpopup.GetComponent<RectTransform>();
        rectTransform.anchoredPosition = new Vector2(0f, -800);
        // The animator's start value must match the placed position, or the first Update would
        // move the popup to the animator's previous value.
        positionAnimator.SetValue(-800);

        currentPopup = actualpopup.GetComponent<PopupView>();
        currentController = currentPopup.CreateController();
        currentPopupCallback = callback;
        state = PopupContainerState.APPEARING;
        positionAnimator.ClearQueue();
        positionAnimator.QueueAnimation(0, POPUP_MOVE_DURATION, 0, null);
        // The overlay fade is queued without clearing its queue, unlike the position animation.
        overlayAlphaAnimator.QueueAnimation(1, POPUP_MOVE_DURATION, 0, null);
        currentPopup.Initialize();
        // The controller receives this animator before Initialize and OnStartShow run.
        currentController._Inject(this);
        currentController.Initialize(currentPopup);
        currentController.OnStartShow();
        // Set last, so during the controller's setup calls currentPopupId still holds the previous
        // popup's id.
        currentPopupId = id;
    }
	
    public void ClearCallback() {
        currentPopupCallback = null;
    }

    /// <summary>
    /// Ignored while the popup is sliding, so a click during a transition never reaches the
    /// controller.
    /// </summary>
    public void OnClickOutsideOfPopup() {
        if (!positionAnimator.isAnimating) {
            currentController.OnClickOutOfPopup();
        }
    }

    /// <summary>
    /// Each overload instantiates the generic prefab itself and passes the instance with isPrefab
    /// false so it is not instantiated again; no end callback is registered, and the view gets this
    /// animator through Setup.
    /// </summary>
    public void ShowGenericPopup(GenericPopupModel model, string title, string text, string leftButtonT, string rightButtonT, System.Action leftButtonCallback, System.Action rightButtonCallback, System.Action onClose = null, bool allowHideOnClickOutside = true) {
        GameObject popupGo = Instantiate(PrefabStore.store.genericPopup);
        GenericPopupView view = popupGo.GetComponent<GenericPopupView>();
        view.Setup(this, model, title, text, leftButtonT, rightButtonT, leftButtonCallback, rightButtonCallback, onClose, allowHideOnClickOutside);
        ShowPopup(popupGo, null, isPrefab:false);
    }

    public void ShowGenericPopup(GenericPopupModel model, string title, string text, string buttonText, System.Action buttonCallback, System.Action onClose = null, bool allowHideOnClickOutside = true) {
        GameObject popupGo = Instantiate(PrefabStore.store.genericPopup);
        GenericPopupView view = popupGo.GetComponent<GenericPopupView>();
        view.Setup(this, model, title, text, buttonText, buttonCallback, onClose, allowHideOnClickOutside);
        ShowPopup(popupGo, null, isPrefab:false);
    }

    public void ShowGenericPopup(GenericPopupModel model, string title, string text, string buttonText, System.Action onClose = null, bool allowHideOnClickOutside = true) {
        GameObject popupGo = Instantiate(PrefabStore.store.genericPopup);
        GenericPopupView view = popupGo.GetComponent<GenericPopupView>();
        view.Setup(this, model, title, text, buttonText, onClose, allowHideOnClickOutside);
        ShowPopup(popupGo, null, isPrefab:false);
    }

}
