/*
 * Holds inspector-assigned sprites, prefabs, colors, materials and audio clips behind one static
 * reference, so other code can reach shared assets without its own scene links. The fields are
 * plain serialized slots grouped under Header attributes, and nothing here instantiates them.
 * Initialize claims the static slot for the first instance and then fills the castle name array
 * from a text asset. Until Initialize runs on the kept instance, castleNames holds whatever the
 * inspector gave it.
 */
using UnityEngine;

public class PrefabStore : MonoBehaviour
{
	/// <summary>
	/// Shared instance, assigned by the first Initialize call; other code reads assets through it.
	/// </summary>
	public static PrefabStore store;

	[Header("Misc")]
	public Sprite informationSprite;
	public Sprite askHelp;
	public Sprite closeHelp;

	public GameObject spinnerPopup;
	public GameObject notificationTray;
	public Sprite openEmpireIcon;
	public Sprite openEmpireIconSignal;
	public Sprite coinIcon;
	public Sprite gemIcon;
	public Sprite largeGemIcon;
	public Sprite scienceIcon;
	public Sprite largeScienceIcon;
	public GameObject inspectCastleHeader;
	/// <summary>
	/// Source text for castleNames; Initialize splits it into one name per line.
	/// </summary>
	public TextAsset castleNameList;
	/// <summary>
	/// Serialized, but Initialize overwrites it with the lines of castleNameList, so inspector
	/// values survive only on an instance that never gets past the duplicate check.
	/// </summary>
	public string[] castleNames;

	public GameObject newCoinPopup;
	public GameObject scienceExplanationPopup;
	public GameObject heartExplanationPopup;
	public GameObject privacyPolicyPopup;
	public GameObject sciencePopup;
	public GameObject eraPopup;
	public GameObject prestigePopup;
	public GameObject scienceHarvest;
	public GameObject rewardPopupContainer;
	public GameObject resourceRewardPopup;
	public GameObject rewardExplanationPopup;
	public GameObject pleaseRatePopup;
	public Sprite extraDistrictAvailable;
	public Sprite extraDistrictUnavailable;
	public GameObject coinSinceAwayPopup;
	public GameObject runHistoryPopup;
	public GameObject preRunDirectionPopup;
	public GameObject setTimerPopup;
	/// <summary>
	/// Header and background color pairs for three styles of generic popup: base, error and
	/// science.
	/// </summary>
	public Color baseGenericPopupHeaderColor;
	public Color baseGenericPopupBackgroundColor;
	public Color errorGenericPopupHeaderColor;
	public Color errorGenericPopupBackgroundColor;
	public Color scienceGenericPopupHeaderColor;
	public Color scienceGenericPopupBackgroundColor;


	[Header("Temp")]
	public GameObject hexDescription;

	[Header("Materials")]
	public Material greyScaleMaterial;
	public Material material;

	[Header("Main UI")]
	public GameObject topGradient;
	public GameObject bottomGradient;
	public GameObject borderGradient;
	public GameObject topNotification;
	public GameObject header;
	public GameObject headerResourceBump;
	public GameObject footer;
	public GameObject genericPopup;
	public GameObject crashPopup;
	public GameObject runHeader;
	public GameObject mapLoadingPopup;

	[Header("Icons")]
	public Sprite centerOnPlayerSprite;
	public Sprite centerOnStrongholdSprite;
	public Sprite eyeIcon;
	public Sprite towerUpgradeIcon;
	public Sprite upArrowIcon;
	public Sprite playSprite;
	public Sprite pauseSprite;
	public Sprite playbackSprite;
	public Sprite castleIcon;

	[Header("IAP")]
	public GameObject shopPopup;
	public GameObject smallShopPopup;
	public GameObject buyHeartPopup;
	public GameObject doubleRunPopup;
	public Sprite starterPack;
	public Sprite handfulOfGems;
	public Sprite pileOfGems;
	public Sprite sackOfGems;
	public Sprite chestOfGems;
	public Sprite vaultOfGems;
	public Sprite mountainOfGems;

	[Header("Run")]
	public Sprite runPreview;
	public Sprite raidPreview;
	public GameObject runCountdown;
	public GameObject runSummary;
	public GameObject controlPointIndicator;
	public GameObject splitIndicator;

	[Header("Post run")]
	public GameObject postRunHighlight;
	public GameObject postRunYield;
	public GameObject postRunAchievement;
	public GameObject postRunEmpireStats;
	public GameObject postRunRunStats;
	public GameObject postRunShare;
	public GameObject postRunReplayUI;
	public GameObject postRunStartFlag;
	public GameObject postRunEndFlag;

	[Header("Shapes")]
	public Sprite settings;
	public Sprite cross;

	[Header("Hex inspector")]
	public GameObject hexInspector;
	public GameObject defaultBuildingCard;
	public GameObject mainBuildingCard;
	public GameObject automatorBuildingCard;
	public GameObject upgradeBuildingCard;
	public GameObject castleHexInspector;
	public GameObject castleCard;
	public GameObject lockedDistrictCard;
	public GameObject districtCard;

	[Header("Login")]
	public GameObject signupLogin;
	public GameObject loginPopup;

	[Header("Tutorial")]
	public GameObject tutorialArrow;
	public GameObject advisor;
	public GameObject mapArrow;
	public GameObject tutorialDiagramPopup;
	/// <summary>
	/// Sequence of sprites for the circular run diagram; the array keeps the order set in the
	/// inspector.
	/// </summary>
	public Sprite[] circularRunDiagram;
	public GameObject runSafetyPopup;
	public GameObject onboarding;
	public GameObject welcome;
	public GameObject advisorTapListener;
	public GameObject centerOnTowerButton;
	public GameObject FTUESlidePopup;
	public GameObject runLoopSlidePopup;

	[Header("Other empires")]
	public GameObject otherEmpireHeader;

	[Header("Audio")]
	public AudioClip explosionAudioClip;
	public AudioClip popAudioClip;

	[Header("Particles")]
	public GameObject smokeParticles;

	[Header("Map indicator")]
	public GameObject circularMapIndicator;
	public GameObject alertMapIndicator;
	public GameObject statMapIndicator;
	public GameObject stolenResourceIndicator;
	public GameObject buildingMapIndicator;
	public GameObject castleMapIndicator;
	public GameObject barbarianMapIndicator;
	public GameObject textMapIndicator;

	[Header("Map")]
	public GameObject avatar;
	public GameObject runDot;
	public GameObject placeName;
	public GameObject readyToUpgrade;
	public Sprite gemOnMap;
	public Sprite hightlightHex;
	public Sprite ownedBanner;
	public Sprite unownedBanner;

	/// <summary>
	/// No Unity message such as Awake calls this here, so it must be called explicitly, and the
	/// first caller becomes the shared store.
	/// </summary>
	public void Initialize()
	{
		// A second store logs an error and removes only this component, not its GameObject, then
		// returns before touching castleNames.
		if (store != null)
		{
			Debug.LogError("There is already a prefab store, Destroying this one");
			Destroy(this);
			return;
		} else{
			store = this;
		}

		// Each newline-separated line of the asset becomes one array entry, in file order, blank
		// lines included.
		castleNames = castleNameList.text.Split('\n');
	}
}
