/*
 * Configurable popup view with a title, a message, an optional icon and either two buttons or one
 * middle button. It also has static helpers that show a blocking crash popup whose OK button quits
 * the app. Each Setup overload copies colors and texts from a GenericPopupModel and the given
 * strings. It picks the image or no-image layout from whether the model has an icon, and adds
 * click listeners that hide the popup through the given PopupAnimator before any callback runs. A
 * crash popup is moved to the last sibling every frame, so it stays drawn above the other UI.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class GenericPopupView : PopupView
{
    [HideInInspector]
	public bool allowHideOnClickOutside = false;
    [HideInInspector]
    public bool isCrashPopup = false;

    public Graphic headerGraphic;
    public Graphic backgroundGraphic;
    public TMP_Text titleText;
    public TMP_Text mainText;
    public TMP_Text mainText2; // DOUBLE BECAUSE CENTERER IMAGE OR NOT
    public TMP_Text leftButtonText;
    public TMP_Text rightButtonText;
    public TMP_Text middleButtonText;

    public GameObject leftButtonGO;
    public GameObject rightButtonGO;
    public GameObject middleButtonGO;

    public GameObject centerWithImage;
    public GameObject centerWithoutImage;

    public Image icon;
    public Button leftButton;
    public Button rightButton;
    public Button middleButton;

    /// <summary>
    /// Each Setup overload stores this; it is null when the caller gives no close callback.
    /// </summary>
    public System.Action onClose = null;

    public override void Initialize()
    {

    }

    /// <summary>
    /// As the last sibling, the popup is drawn after, and so above, everything else under the same
    /// parent, even popups opened later.
    /// </summary>
    void Update() {
        if (isCrashPopup) {
            transform.SetAsLastSibling();
        }
    }

    public override PopupController CreateController()
    {
        return new GenericPopupController();
    }

    /// <summary>
    /// Two-button layout. AddListener stacks handlers, so Setup should run once per view, or each
    /// click would hide and call back more than once.
    /// </summary>
    public void Setup(PopupAnimator container, GenericPopupModel model, string title, string text, string leftButtonT, string rightButtonT, System.Action leftButtonCallback, System.Action rightButtonCallback, System.Action onClose = null, bool allowHideOnClickOutside = false)
    {
		this.allowHideOnClickOutside = allowHideOnClickOutside;

        headerGraphic.color = model.headerColor;
        backgroundGraphic.color = model.backgroundColor;
        icon.sprite = model.icon;
        // ToUpper forces the title and button labels into capitals, and it throws if any of those
        // strings is null.
        titleText.text = title.ToUpper();

        mainText.text = text;
        mainText2.text = text;
        leftButtonText.text = leftButtonT.ToUpper();
        rightButtonText.text = rightButtonT.ToUpper();

        leftButtonGO.SetActive(true);
        rightButtonGO.SetActive(true);
        middleButtonGO.SetActive(false);
        // Exactly one center layout is active: a null model icon shows centerWithoutImage, and any
        // icon shows centerWithImage.
        centerWithImage.SetActive(model.icon != null);
        centerWithoutImage.SetActive(model.icon == null);

        // Hides the popup first, then runs the callback. A null container only logs a warning and
        // the callback still runs, while a null callback throws on click.
        leftButton.onClick.AddListener(delegate {
            if  (container != null) {
                container.HidePopup();
            }
            else {
                Debug.LogWarning("[GenericPopupView] Missing reference to popup container");
            }
            leftButtonCallback();
        });

        rightButton.onClick.AddListener(delegate {
            if  (container != null) {
                container.HidePopup();
            }
            else {
                Debug.LogWarning("[GenericPopupView] Missing reference to popup container");
            }
            rightButtonCallback();
        });

        this.onClose = onClose;
    }

    /// <summary>
    /// Single-button layout with a callback. The middle button is recolored only when the model
    /// marks buttonColor as defined.
    /// </summary>
    public void Setup(PopupAnimator container, GenericPopupModel model, string title, string text, string buttonText, System.Action buttonCallback, System.Action onClose = null, bool allowHideOnClickOutside = false)
    {
		this.allowHideOnClickOutside = allowHideOnClickOutside;

        headerGraphic.color = model.headerColor;
        backgroundGraphic.color = model.backgroundColor;
        icon.sprite = model.icon;
        if (model.buttonColorDefined)
        {
            middleButton.targetGraphic.color = model.buttonColor;
        }
        titleText.text = title.ToUpper();

        mainText.text = text;
        mainText2.text = text;
        middleButtonText.text = buttonText.ToUpper();

        leftButtonGO.SetActive(false);
        rightButtonGO.SetActive(false);
        middleButtonGO.SetActive(true);

        centerWithImage.SetActive(model.icon != null);
        centerWithoutImage.SetActive(model.icon == null);

        middleButton.onClick.AddListener(delegate {
            if  (container != null) {
                container.HidePopup();
            }
            else {
                Debug.LogWarning("[GenericPopupView] Missing reference to popup container");
            }
            buttonCallback();
        });

        this.onClose = onClose;
    }

    /// <summary>
    /// Same as the previous overload, except that the middle button only hides the popup and calls
    /// nothing.
    /// </summary>
    public void Setup(PopupAnimator container, GenericPopupModel model, string title, string text, string buttonText, System.Action onClose = null, bool allowHideOnClickOutside = false)
    {
		this.allowHideOnClickOutside = allowHideOnClickOutside;

        headerGraphic.color = model.headerColor;
        backgroundGraphic.color = model.backgroundColor;
        icon.sprite = model.icon;
        if (model.buttonColorDefined)
        {
            middleButton.targetGraphic.color = model.buttonColor;
        }
        titleText.text = title.ToUpper();

        mainText.text = text;
        mainText2.text = text;
        middleButtonText.text = buttonText.ToUpper();

        leftButtonGO.SetActive(false);
        rightButtonGO.SetActive(false);
        middleButtonGO.SetActive(true);

        centerWithImage.SetActive(model.icon != null);
        centerWithoutImage.SetActive(model.icon == null);

        middleButton.onClick.AddListener(delegate {
            if (container != null)
            {
                container.HidePopup();
            }
            else
            {
                Debug.LogWarning("[GenericPopupView] Missing reference to popup container");
            }
        });

        this.onClose = onClose;
    }

    /// <summary>
    /// Builds a crash popup outside the popup animator. It dims the pre-game screen if one is found
    /// and instantiates the crash prefab under the object named UI, keeping its local layout. It
    /// fills only the single-button, no-image layout.
    /// </summary>
    public static void ShowCrashPopup(string title, string description) {
        var preGame = GameObject.Find("PreGameScreen");
        if (preGame != null) {
            preGame.GetComponent<PreGameView>().Dim();
        }

        var extraPopup = UnityEngine.Object.Instantiate(PrefabStore.store.crashPopup);
        // Needs an object named UI in the scene, because GameObject.Find returns null otherwise
        // and reading .transform then throws.
        extraPopup.transform.SetParent(GameObject.Find("UI").transform, false);

        var view = extraPopup.GetComponent<GenericPopupView>();
        view.titleText.text = title.ToUpper();
        view.mainText.text = description;
        view.mainText2.text = description;
        view.middleButtonText.text = "OK";
        view.centerWithImage.SetActive(false);
        view.centerWithoutImage.SetActive(true);
        view.leftButtonGO.SetActive(false);
        view.rightButtonGO.SetActive(false);
        view.middleButtonGO.SetActive(true);

        // OK quits through MainManager instead of hiding the popup, so this popup ends the
        // session.
        view.middleButton.onClick.AddListener(MainManager.instance.Quit);

        // From the next frame on, Update keeps this popup above all its siblings.
        view.isCrashPopup = true;
    }

    /// <summary>
    /// These three helpers differ only in their title and message.
    /// </summary>
    public static void ShowVersionOutOfDatePopup() {
        ShowCrashPopup("OUT OF DATE", "The version of the app you are using is out of date. Please update it.");
    }

    public static void ShowNoConnectivityPopup() {
        ShowCrashPopup("OFFLINE", "Failed to connect to the server. Make sure you have an internet connection and launch the app again.");
    }

    public static void ShowGPSDisabledPopup() {
        ShowCrashPopup("GPS DISABLED", "GPS positionning is disabled on your phone. Please enable it and launch the app again.");
    }
}
