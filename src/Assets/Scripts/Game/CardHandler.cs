/*
 * Manages a horizontally scrolling row of building cards. It instantiates card views into a
 * container, keeps them in a list in insertion order, and uses that order to work out how far to
 * scroll to bring a card into view. Scrolling is either immediate or animated: MoveToCard queues a
 * target on a ValueAnimator, and Update must be called every frame to copy the animator's value
 * into the ScrollRect. Scroll-change events cancel a running animation once half a second has
 * passed since it started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardHandler
{
	private ScrollRect cardScrollRect;
	private Transform cardContainer;

	/// <summary>
	/// Insertion order matters: MoveToCard uses a card's list index as its position in the row.
	/// </summary>
	private List<BuildingCardView> cardViews;

	/// <summary>
	/// Its value is a normalized horizontal scroll position. Update only reads it while an
	/// animation is running.
	/// </summary>
	private ValueAnimator cardContainerAnimator;

	/// <summary>
	/// Last id passed to MoveToCard. It is never reset, even by ClearCards, so asking again for the
	/// same id is ignored.
	/// </summary>
	private string currentId;

	/// <summary>
	/// Time.time when the last animated scroll began. HandleDrag compares against it.
	/// </summary>
	private float lastCardContainerAnimation;

	public CardHandler (Transform cardContainer, ScrollRect cardScrollRect)
	{
		this.cardContainer = cardContainer;
		this.cardScrollRect = cardScrollRect;

		cardViews = new List<BuildingCardView> ();

		cardContainerAnimator = ValueAnimator.Create(cardContainer.gameObject, 0);

		// Without a ScrollRect, no scroll listener is attached. Any scroll in MoveToCard or Update
		// would still try to use it.
		if (cardScrollRect != null)
			cardScrollRect.onValueChanged.AddListener (v => HandleDrag ());
	}

	public void Update ()
	{
		// Forwards the animator's value only while it is running, so a drag by the user is not
		// overwritten between animations.
		if (cardContainerAnimator.isAnimating) {
			SetContainerPosition (cardContainerAnimator.value);
		}
	}

	public int CardCount ()
	{
		return cardViews.Count;
	}

	/// <summary>
	/// The prefab must carry a BuildingCardView component. The card is parented with
	/// worldPositionStays false so that it takes the container's layout.
	/// </summary>
	public void AddCard (GameObject cardPrefab, bool up, string id, object data, Action<BuildingCardView> onClick)
	{
		GameObject cardGO = UnityEngine.Object.Instantiate (cardPrefab);
		cardGO.transform.SetParent (cardContainer, false);

		BuildingCardView cardView = cardGO.GetComponent<BuildingCardView> ();
		cardView._Inject(id, data);

		if (onClick != null) {
			cardView.onClick += onClick;
		}

		cardViews.Add (cardView);
	}

	public void ClearCards ()
	{
		// Destroys every view before emptying the list, so no destroyed view stays in it.
		foreach (BuildingCardView view in cardViews) {
			view.Destroy ();
		}
		cardViews.Clear ();
	}


	public void RemoveCard (string id)
	{
		// Removes only the first card whose id matches. An unknown id does nothing.
		BuildingCardView view = cardViews.Find (c => c.id == id);
		if (view != null) {
			view.Destroy ();
			cardViews.Remove (view);
		}
	}

	private void MoveUp (string id, bool animated)
	{
		// Raises the card with the matching id and lowers all the others, so at most one id is up.
		foreach (BuildingCardView view in cardViews) {
			if (view.id == id) {
				view.MoveUp (animated);
			} else {
				view.MoveDown (animated);
			}
		}
	}

	private void ShowAsSelected (string id)
	{
		foreach (BuildingCardView view in cardViews) {
			view.ShowAsSelected (view.id == id);
		}
	}

	/// <summary>
	/// Scrolls so the card is near the left part of the viewport, then highlights it. Scrolling
	/// only happens when the container is wider than the viewport. Example: viewport 800, container
	/// 1400, card index 2 gives pixelIndex 150 and (150 + 400 - 48) / 600 ≈ 0.84.
	/// </summary>
	public void MoveToCard (string id, bool animated)
	{
		if (currentId == id) {
			return;
		}
		currentId = id;

		var viewportPixelWidth = MainManager.uiManager.viewportPixelWidth;

		float totalWidth = this.cardContainer.GetComponent<RectTransform> ().rect.width;
		if (totalWidth > viewportPixelWidth) {
			int index = this.cardViews.FindIndex (c => c.id == id);
			int pixelIndex = (index - 1) * 150;
			float normalizedIndex = (pixelIndex + viewportPixelWidth / 2 - 48) / (totalWidth - viewportPixelWidth);
			// Clamping keeps the first and last cards from asking for a position outside 0..1.
			normalizedIndex = Mathf.Clamp01 (normalizedIndex);

			if (animated) {
				// Starts the animation from the current scroll position so it does not jump, then
				// replaces any pending target.
				this.cardContainerAnimator.value = cardScrollRect.normalizedPosition.x;
				this.cardContainerAnimator.ClearQueue ();
				this.cardContainerAnimator.QueueAnimation (normalizedIndex, 0.32f);
				lastCardContainerAnimation = Time.time;
			} else {
				// Stops any running animation first, or Update would keep overwriting the position
				// just set.
				this.cardContainerAnimator.ClearQueue ();
				this.SetContainerPosition (normalizedIndex);
			}
		}

		// Runs even when no scroll was needed, so the highlight always follows currentId.
		ShowAsSelected (currentId);
	}

	public void AddArrowOnCard (string id, bool onButton = false)
	{
		BuildingCardView view = cardViews.Find (c => c.id == id);
		if (view != null) {
			// Points at the card's own arrow target when one is requested and exists. Otherwise it
			// falls back to the whole card with a larger offset.
			if (onButton && view.arrowTarget) {
				TutorialArrow.CreateTutorialArrow (view.arrowTarget, Vector2.up, 10, 2.2f);
			} else {
				TutorialArrow.CreateTutorialArrow (view.gameObject, Vector2.up, 37, 2.2f);
			}
		}
	}

	public void ClearArrowOnCard ()
	{
		// Clears arrows from both possible anchors of every card, whichever one AddArrowOnCard
		// used.
		foreach (BuildingCardView view in cardViews) {
			TutorialArrow.ClearTutorialArrow (view.gameObject);
			if (view.arrowTarget) {
				TutorialArrow.ClearTutorialArrow (view.arrowTarget);
			}
		}
	}

	private void SetContainerPosition (float t)
	{
		cardScrollRect.normalizedPosition = new Vector2 (Mathf.Clamp01 (t), 0);
	}

	/// <summary>
	/// Fires on every scroll change, including the ones Update makes. The 0.5 s grace period,
	/// longer than the 0.32 s animation, keeps an animated scroll from cancelling itself. Later
	/// changes, such as a drag, cancel the animation.
	/// </summary>
	private void HandleDrag ()
	{
		if (Time.time - lastCardContainerAnimation > 0.5f) {
			cardContainerAnimator.ClearQueue ();
		}
	}

	/// <summary>
	/// Example: district 2 and building 5 give "2:5".
	/// </summary>
	public static string BuildingToId (int district, int building)
	{
		return district + ":" + building;
	}

	public static string CastleToId (CastleModel castle)
	{
		return castle.id;
	}
}
