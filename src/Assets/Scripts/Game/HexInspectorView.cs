/*
 * A panel that slides up from the bottom of the screen to inspect a hex. It shows a name, either a
 * gold-per-hex value or a description, left and right arrow buttons, and a scrollable row of
 * building or district cards kept by a CardHandler. Initialize must run before Update, because it
 * creates the animator and the card handler. Show and Hide move an animated value between 1 (on
 * screen) and 0 (hidden), and Update turns that value into a vertical position. Once an animated
 * hide settles at 0, Update clears the cards, drops inspectedHex and raises onFinishClose. Button
 * and card clicks are passed on as events.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HexInspectorView : PRISARENMonoBehaviour
{
	[NonSerialized]
	public HexModel inspectedHex;

	public Sprite arrowDisabled;
	public Sprite arrowEnabled;
	public Sprite arrowEnabledHighlit;

	[Header ("Top")]
	public GameObject leftArrowGO;
	public Button leftArrowButton;
	public Image leftArrowImage;
	public Image leftNotification;
	public GameObject rightArrowGO;
	public Button rightArrowButton;
	public Image rightArrowImage;
	public Image rightNotification;
	public TMP_Text nameText;

	public GameObject goldPerHexGO;
	public TMP_Text goldPerHexText;
	public TMP_Text descriptionText;

	public GameObject mainGO;
	public Button closeButton;

	[Header ("Cards")]
	public ScrollRect cardScrollRect;
	public Transform cardContainer;

	public TMP_Text outOfDistrictText;

	[Header ("Districts")]
	public DistrictScrollView districtScrollView;

	/// <summary>
	/// Flips as soon as Show or Hide is called, before the slide animation ends.
	/// </summary>
	public bool shown { get; private set; }

	private RectTransform mainRect;
	/// <summary>
	/// Read once in Initialize, and SetPosition uses it for every frame of the slide.
	/// </summary>
	private float mainRectHeight;

	private CardHandler cards;

	private ValueAnimator positionAnimator;
	/// <summary>
	/// Holds the last type asked for on each arrow button, so the delayed hide in SetArrowType can
	/// tell whether it was overridden.
	/// </summary>
	private Dictionary<Button, HexInspectorArrowType> arrowTypes = new Dictionary<Button, HexInspectorArrowType>();

	public event Action onClickLeftArrow;
	public event Action onClickRightArrow;
	public event Action onClickClose;
	public event Action onFinishClose;

	public event Action<BuildingCardView> onClickCard;

	public void Initialize ()
	{	
		positionAnimator = ValueAnimator.Create (this.gameObject, 0);

		mainRect = mainGO.GetComponent<RectTransform> ();
		mainRectHeight = mainRect.rect.height;

		leftArrowButton.onClick.AddListener (() => {
			if (onClickLeftArrow != null) {
				onClickLeftArrow ();
			}
		});
		rightArrowButton.onClick.AddListener (() => {
			if (onClickRightArrow != null) {
				onClickRightArrow ();
			}
		});
		closeButton.onClick.AddListener (() => {
			if (onClickClose != null) {
				onClickClose ();
			}
		});

		cards = new CardHandler (cardContainer, cardScrollRect);

		SetLeftArrowType(HexInspectorArrowType.HIDDEN);
		SetRightArrowType(HexInspectorArrowType.HIDDEN);

		// This snaps the panel off screen and runs FinishHide at once, so any onFinishClose
		// subscriber added before Initialize fires here.
		Hide (false);
	}

	void Update ()
	{
		if (positionAnimator.isAnimating) {
			SetPosition (positionAnimator.value);
		} else if (cards.CardCount () > 0 && positionAnimator.value == 0) {
			FinishHide ();
		}

		cards.Update ();
	}

	private void SetPosition (float t)
	{
		// With t = 1 the y offset is 0. With t = 0 and a height of 300 it is -(300 + 60) = -360,
		// which places the panel 60 units below its own height.
		mainRect.anchoredPosition = new Vector2 (0, (t - 1) * (mainRectHeight + 60));
	}

	public void Show (bool animated)
	{
		shown = true;

		// Drops any pending slide, so a Show issued mid-hide does not wait behind the queued hide.
		positionAnimator.ClearQueue ();

		if (animated) {
			positionAnimator.QueueAnimation (1, 0.5f);
		} else {
			SetPosition (1);
			// Keeps the animator's value in step with the snapped position, so later animations
			// and Update's zero check see 1.
			positionAnimator.SetValue (1);
		}

		// The key "inspector" is the same one Hide removes.
		uiManager.AddBottomScreenOffset ("inspector", 170f, true);
	}

	public void Hide (bool animated)
	{
		shown = false;

		positionAnimator.ClearQueue ();

		if (animated) {
			positionAnimator.QueueAnimation (0, 0.5f);
		} else {
			SetPosition (0);
			positionAnimator.SetValue (0);
			FinishHide ();
		}

		uiManager.RemoveScreenOffset ("inspector", false);
	}

	private void FinishHide ()
	{
		ClearCards ();
		inspectedHex = null;

		if (onFinishClose != null) {
			onFinishClose ();
		}
	}

	public void SetName (string name, bool showGoldPerHex)
	{
		nameText.text = name;
		goldPerHexGO.SetActive (showGoldPerHex);
		// The gold line and the description are never shown together.
		descriptionText.gameObject.SetActive (!showGoldPerHex);
	}

	public void SetProfitPerHex (string val)
	{
		goldPerHexText.text = val;
	}

	public void AddArrowOnClose ()
	{
		TutorialArrow.CreateTutorialArrow (closeButton.gameObject, Vector2.up, 5, 1);
	}

	public void AddArrowOnCard (int district, int building, bool onButton = false)
	{
		// Cards are found by the id from BuildingToId, the same id that AddCard and MoveToCard
		// use.
		cards.AddArrowOnCard (CardHandler.BuildingToId (district, building), onButton);
	}

	public void AddArrowOnCard (int rank, bool onButton = false)
	{
		// District cards are keyed by the rank as a string.
		cards.AddArrowOnCard (rank.ToString (), onButton);
	}

	public void ClearArrowOnCard ()
	{
		cards.ClearArrowOnCard ();

		TutorialArrow.ClearTutorialArrow (closeButton.gameObject);
	}

	public void AddCard (GameObject cardPrefab, bool up, int district, int building)
	{
		cards.AddCard (cardPrefab, up, CardHandler.BuildingToId (district, building), new Building (district, building), HandleCardClick);
	}

	public void ClearCards ()
	{
		cards.ClearCards ();
	}

	public void AddDistrictCard (int rank)
	{
		cards.AddCard (store.districtCard, false, rank.ToString (), rank, HandleDistrictCardClick);
	}

	public void AddLockedDistrictCard (int rank)
	{
		cards.AddCard (store.lockedDistrictCard, false, rank.ToString (), rank, _ => {});
	}

	public void MoveToCard (int district, int building, bool animated)
	{
		cards.MoveToCard (CardHandler.BuildingToId (district, building), animated);
	}

	public void SetLeftArrowType (HexInspectorArrowType type)
	{
		SetArrowType (leftArrowButton, leftNotification, leftArrowImage, type);
	}

	public void SetRightArrowType (HexInspectorArrowType type)
	{
		SetArrowType (rightArrowButton, rightNotification, rightArrowImage, type);
	}

	private void SetArrowType (Button button, Image notificationImage, Image image, HexInspectorArrowType type)
	{
		arrowTypes[button] = type;
		switch (type) {
		case HexInspectorArrowType.HIDDEN:
			// After 0.1 seconds the button is turned off only if its type is still HIDDEN. An
			// ENABLED call within that window keeps it visible.
			DoAfterDelay (0.1f, () => {
				if (arrowTypes[button] == HexInspectorArrowType.HIDDEN) {
					button.gameObject.SetActive(false); 
				}
			});
			break;
		case HexInspectorArrowType.DISABLED:
			button.gameObject.SetActive(true);
			button.interactable = false;
			image.sprite = arrowDisabled;
			break;
		case HexInspectorArrowType.ENABLED:
			button.gameObject.SetActive(true);
			button.interactable = true;
			image.sprite = arrowEnabled;
			break;
		// Uses the same sprite and state as ENABLED. Only the notification image set below
		// differs.
		case HexInspectorArrowType.ENABLED_HIGHLIGHT:
			button.gameObject.SetActive(true);
			button.interactable = true;
			image.sprite = arrowEnabled;
			break;
		}
		// The notification image changes at once, even when the button itself is hidden after a
		// delay.
		notificationImage.gameObject.SetActive (type == HexInspectorArrowType.ENABLED_HIGHLIGHT);
	}

	private void HandleCardClick (BuildingCardView view)
	{
		if (onClickCard != null) {
			onClickCard (view);
		}
	}

	private void HandleDistrictCardClick (BuildingCardView view)
	{
	}
}
