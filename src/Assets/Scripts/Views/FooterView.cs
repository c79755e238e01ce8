using UnityEngine;
using UnityEngine.UI;
using TMPro;
#if UNITY_IOS
using UnityEngine.iOS;
#endif

// Interface between Footer stuff and the rest of the game
// Delegate pattern used to give this class independence from the rest of the
// game
// Three positions: revealed, half hidden, and hidden
// Settings subscreens can be animated into by calling .ToUsername() or
// .ToUnits() from outside the class
public class FooterView : PRISARENMonoBehaviour
{
    public static FooterView instance;

    public event System.Action onPlayerListButtonClick;
    public event System.Action onLeftButtonClick;
    public event System.Action onMainButtonClick;
    public event System.Action onRightButtonClick;
    public event System.Action onBackButtonClick;
    public event System.Action onUnitToggle;
    public event System.Action onUsernameButtonClick;
    public event System.Action onUnitsButtonClick;
    public event System.Action onReportBugButtonClick;
    public event System.Action onSignupButtonClick;
    public event System.Action onLoginButtonClick;
    public event System.Action onLogoutButtonClick;
    public event System.Action onStravaButtonClick;
    public event System.Action onLegalButtonClick;
    public event System.Action<string> onEditUsername;

    public bool showAchievements { get; private set; }

    public Color raidColor;
    public Color normalColor;
    public Color newGoalColor;
    public Color goalCompleteColor;

    private float height { get { return rect.rect.height; } }

    private float lastMainButtonClick = -100f;

    public ValueAnimator positionAnimator;
    public ValueAnimator settingXAnimator;

    [Header("Top")]
    public Image leftButtonImage;
    public UIPulsator leftNotification;
    public Image rightButtonImage;
    public GameObject rightTutorialArrowTarget;
    public Button playerListButton;
    public Button leftButton;
    public MainButtonView mainButton;
    public RectTransform mainButtonTextRect;
    public GameObject mainProfitGO;
    public Button rightButton;
    
    [Header("Settings")]
    public Button backButton;
    public Image backArrowImage;
    public Image backCrossImage;
    public Text settingsTitleText;
    private RectTransform centerRect;
    public GameObject centerGO;
    public GameObject mainGO;
    public GameObject usernameGO;
    public GameObject unitsGO;

    [HideInInspector]
    public GameObject currentGO;

    [Header("Settings - Main")]
    public Button usernameButton;
    public Button unitsButton;
    public Button reportBugButton;
    public Button signupButton;
    public Button loginButton;
    public Button logoutButton;
    public Button resetButton;
    public Button linkStravaButton;
    public GameObject linkStrava;
    public GameObject loggedInGO;
    public GameObject loggedOutGO;
    public TMP_Text emailText;

    [Header("Settings - Username")]
    public TMP_InputField usernameField;
    public Button clearUsernameButton;

    [Header("Settings - Unit of measurement")]
    public Toggle metricToggle;
    public Toggle imperialToggle;

    [Header("Settings - Footer")]
    public Button legalButton;
    public Text versionText;
    public TMP_Text deviceIdText;
    public Button logoButton;
    
    FooterViewDelegate footerDelegate;
    RectTransform rect;

    FooterPosition _position;

    int logoClickCount = 0;

    bool claimableAchievement = false;
    float ignoreUnitsChangeUntil;

    public void Initialize(FooterViewDelegate footerDelegate)
    {
        instance = this;
        this.footerDelegate = footerDelegate;
        rect = GetComponent<RectTransform>();

        versionText.text = Consts.versionString;
        deviceIdText.text = SystemInfo.deviceUniqueIdentifier;
        
        var mainRect = mainGO.GetComponent<RectTransform>();
        mainRect.sizeDelta = new Vector2(rect.rect.width, mainRect.sizeDelta.y);

        var usernameRect = usernameGO.GetComponent<RectTransform>();
        usernameRect.sizeDelta = new Vector2(rect.rect.width, usernameRect.sizeDelta.y);
        usernameRect.anchoredPosition = new Vector2(rect.rect.width, usernameRect.anchoredPosition.y);

        var unitsRect = unitsGO.GetComponent<RectTransform>();
        unitsRect.sizeDelta = new Vector2(rect.rect.width, unitsRect.sizeDelta.y);
        unitsRect.anchoredPosition = new Vector2(rect.rect.width, unitsRect.anchoredPosition.y);

        settingXAnimator.SetValue(0);

        centerRect = centerGO.GetComponent<RectTransform>();
        
        playerListButton.onClick.AddListener(() =>
        {
            if (onPlayerListButtonClick != null)
            {
                onPlayerListButtonClick();
            }
        });
        
        leftButton.onClick.AddListener(() =>
        {
            if (onLeftButtonClick != null)
            {
                onLeftButtonClick();
            }
        });

        mainButton.onClick += () =>
        {
            if (onMainButtonClick != null)
            {
                // Prevent two clicks to register
                if (lastMainButtonClick + 1f < Time.time)
                {
                    lastMainButtonClick = Time.time;
                    onMainButtonClick();
                }
            }
        };
        mainButton.Initialize();
        mainButton.DisableDurationClick();

        rightButton.onClick.AddListener(() =>
        {
            if (onRightButtonClick != null)
            {
                onRightButtonClick();
            }
        });

        backButton.onClick.AddListener(() =>
        {
            if (onBackButtonClick != null)
            {
                onBackButtonClick();
            }
        });

        usernameButton.onClick.AddListener(() =>
        {
            if (onUsernameButtonClick != null)
            {
                onUsernameButtonClick();
            }
        });

        unitsButton.onClick.AddListener(() =>
        {
            if (onUnitsButtonClick != null)
            {
                onUnitsButtonClick();
            }
        });

        reportBugButton.onClick.AddListener(() =>
        {
            if (onReportBugButtonClick != null)
            {
                onReportBugButtonClick();
            }
        });

        signupButton.onClick.AddListener(() =>
        {
            if (onSignupButtonClick != null)
            {
                onSignupButtonClick();
            }
        });

        loginButton.onClick.AddListener(() =>
        {
            if (onLoginButtonClick != null)
            {
                onLoginButtonClick();
            }
        });

        logoutButton.onClick.AddListener(() =>
        {
            if (onLogoutButtonClick != null)
            {
                onLogoutButtonClick();
            }
        });

        resetButton.onClick.AddListener(() =>
        {
            if (onLogoutButtonClick != null)
            {
                onLogoutButtonClick();
            }
        });

        linkStravaButton.onClick.AddListener(() =>
        {
            if (onStravaButtonClick != null)
            {
                onStravaButtonClick();
            }
        });

        if (!Consts.DEBUG && !Consts.INTERNAL)
        {
            resetButton.gameObject.SetActive(false);
        }

        usernameField.onValueChanged.AddListener((string val) =>
        {
            if (onEditUsername != null)
            {
                onEditUsername(val);
            }
        });
        
        metricToggle.onValueChanged.AddListener((bool val) =>
        {
            if (onUnitToggle != null && Time.time > ignoreUnitsChangeUntil)
            {
                onUnitToggle();
            }
        });

        imperialToggle.onValueChanged.AddListener((bool val) =>
        {
            if (onUnitToggle != null && Time.time > ignoreUnitsChangeUntil)
            {
                onUnitToggle();
            }
        });

        legalButton.onClick.AddListener(() =>
        {
            if (onLegalButtonClick != null)
            {
                onLegalButtonClick();
            }
        });

        logoButton.onClick.AddListener(() =>
        {
            logoClickCount++;

            if (logoClickCount == 15)
            {
                DebugConsoleView.instance.show = true;
                logoClickCount = 0;
            }
        });

        clearUsernameButton.onClick.AddListener(() =>
        {
            usernameField.text = string.Empty;
        });

        rect.anchoredPosition = new Vector2(0, -height);
        positionAnimator.SetValue(-height);
        position = FooterPosition.HALF_HIDDEN;
        
        ToMain(false);
    }

    public void UseDurationClick(bool use)
    {
        if (use)
        {
            mainButton.EnableDurationClick();
        }
        else
        {
            mainButton.DisableDurationClick();
        }
    }

    public void ShowProfitPerHex(bool show)
    {
        if (show)
        {
            mainProfitGO.SetActive(true);
            mainButtonTextRect.anchoredPosition = new Vector2(0, 7f);
        }
        else
        {
            mainProfitGO.SetActive(false);
            mainButtonTextRect.anchoredPosition = new Vector2(0, 0f);
        }
    }

    public void SetProfitPerHex(BigInteger profitPerHex)
    {
    }

    public void SetActiveLeftButton(bool val)
    {
        leftButton.gameObject.SetActive(val);
    }
    
    public void HideMainButton()
    {
        mainButton.gameObject.SetActive(false);
    }

    public void ShowMainButton()
    {
        mainButton.gameObject.SetActive(true);
    }

    public void SetAsMetric()
    {
        ignoreUnitsChangeUntil = Time.time + 0.1f;
        metricToggle.isOn = true;
        imperialToggle.isOn = false;
    }

    public void SetAsImperial()
    {
        ignoreUnitsChangeUntil = Time.time + 0.1f;
        metricToggle.isOn = false;
        imperialToggle.isOn = true;
    }

    public void ShowAsLoggedIn(string email)
    {
        usernameButton.gameObject.SetActive(true);
        emailText.text = email;
        loggedInGO.SetActive(true);
        loggedOutGO.SetActive(false);
    }

    public void ShowAsLoggedOut()
    {
        usernameButton.gameObject.SetActive(false);
        loggedInGO.SetActive(false);
        loggedOutGO.SetActive(true);
    }

    public void ShowAsLinkedToStrava()
    {
        linkStravaButton.gameObject.SetActive(false);
        linkStrava.gameObject.SetActive(true);
    }

    public void ShowAsNotLinkedToStrava()
    {
        linkStravaButton.gameObject.SetActive(true);
        linkStrava.gameObject.SetActive(false);
    }

    public void Reveal()
    {
        if (_position != FooterPosition.REVEALED)
        {
            _position = FooterPosition.REVEALED;

            ToMain(false);
            positionAnimator.ClearQueue();
            positionAnimator.QueueAnimation(0, 0.3f);
        }
    }

    public void HalfHide()
    {
        if (_position != FooterPosition.HALF_HIDDEN)
        {
            _position = FooterPosition.HALF_HIDDEN;
            positionAnimator.ClearQueue();
            positionAnimator.QueueAnimation(-height, 0.3f);
        }
    }

    public void Hide()
    {
        if (_position != FooterPosition.HIDDEN)
        {
            _position = FooterPosition.HIDDEN;
            positionAnimator.ClearQueue();
            positionAnimator.QueueAnimation(-height - 150f, 0.3f);
        }
    }

    public FooterPosition position
    {
        set
        {
            if (value == FooterPosition.REVEALED)
            {
                Reveal();
            }
            else if (value == FooterPosition.HALF_HIDDEN)
            {
                HalfHide();
            }
            else
            {
                Hide();
            }
        }
        get
        {
            return _position;
        }
    }

    public bool enablePlayerListButton
    {
        set
        {
            playerListButton.gameObject.SetActive(value);
        }
    }

    public Sprite leftButtonSprite
    {
        set
        {
            if (value == null)
            {
                leftButtonImage.gameObject.SetActive(false);
            }
            else
            {
                leftButtonImage.gameObject.SetActive(true);

                leftButtonImage.sprite = value;
            }
        }
    }

    public Color backgroundColor
    {
        set
        {
            playerListButton.image.color = value;
            mainButton.color = value;
        }
    }

    public Sprite rightButtonSprite
    {
        set
        {
            rightButtonImage.sprite = value;
        }
    }

    public void Toggle()
    {
        if (_position == FooterPosition.REVEALED)
        {
            HalfHide();
        }
        else
        {
            Reveal();
        }
    }

    public bool isOnMain
    {
        get
        {
            return mainGO == currentGO;
        }
    }

    public void ToUsername(string startName)
    {
        if (currentGO == mainGO)
        {
            usernameGO.SetActive(true);
            unitsGO.SetActive(false);

            backArrowImage.enabled = true;
            backCrossImage.enabled = false;
            settingsTitleText.text = "USERNAME";
            usernameField.text = startName;
            usernameField.Select();
            usernameField.ActivateInputField();
            currentGO = usernameGO;
            settingXAnimator.ClearQueue();
            settingXAnimator.QueueAnimation(-rect.rect.width, 0.3f);
        }
    }

    public void ToMain(bool animated)
    {
        if (currentGO != mainGO)
        {
            backArrowImage.enabled = false;
            backCrossImage.enabled = true;
            settingsTitleText.text = "SETTINGS";
            currentGO = mainGO;
            settingXAnimator.ClearQueue();
            if (animated)
            {
                settingXAnimator.QueueAnimation(0, 0.3f);
            }
            else
            {
                settingXAnimator.SetValue(0);
                centerRect.anchoredPosition = new Vector2(0f, centerRect.anchoredPosition.y);
            }
        }
    }

    public void ToUnits()
    {
        if (currentGO == mainGO)
        {
            usernameGO.SetActive(false);
            unitsGO.SetActive(true);

            backArrowImage.enabled = true;
            backCrossImage.enabled = false;
            settingsTitleText.text = "UNITS OF MEASUREMENT";
            currentGO = unitsGO;
            settingXAnimator.ClearQueue();
            settingXAnimator.QueueAnimation(-rect.rect.width, 0.3f);
        }
    }

    public void ShowAchievementNotification(string title, string description, Color topColor)
    {
        Debug.Log("Dead code");
    }

    void Update()
    {
        if (positionAnimator.isAnimating)
        {
            rect.anchoredPosition = new Vector2(0f, positionAnimator.value);
        }

        if (settingXAnimator.isAnimating)
        {
            centerRect.anchoredPosition = new Vector2(settingXAnimator.value, centerRect.anchoredPosition.y);
        }

        string mainButtonText = footerDelegate.GetMainButtonText();

        if (!string.IsNullOrEmpty(mainButtonText))
        {
            mainButton.text = mainButtonText;
        }
        footerDelegate.UpdateCenterButtonIcon();
        footerDelegate.UpdateLeftButtonIcon();
    }
}
