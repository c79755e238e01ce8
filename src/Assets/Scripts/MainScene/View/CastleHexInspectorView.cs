/*
 * Slides a panel of castle cards in and out and forwards card clicks to listeners of onClickCard.
 * Initialize must run first: it creates the card handler and the animator, measures the panel
 * height and hides without animation. Show and Hide queue animations toward 1 or 0, and Update
 * applies the animated value each frame. Once no animation runs, the value sits at 0 and at least
 * one card is held, Update calls FinishHide to clear the inspected hex and the shown flag. Card
 * operations map each castle to an id through CardHandler.CastleToId.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class CastleHexInspectorView : RAEMonoBehaviour {

    public Color redGradient;
    public Color blackGradient;
    public RectTransform mainRect;
    public GameObject inspectorGO;
    public ScrollRect cardScrollRect;
    public Transform cardContainer;
    public TMP_Text noCastleIndicationText;

    private CardHandler cards;

    private ValueAnimator positionAnimator;
    /// <summary>
    /// Measured once in Initialize and reused by every SetPosition call.
    /// </summary>
    private float mainRectHeight;

    public bool shown { get; private set; }

    [NonSerialized]
    public HexModel inspectedHex;
    public event Action<BuildingCardView> onClickCard;

    public void Initialize() {
        cards = new CardHandler(cardContainer, cardScrollRect);
        positionAnimator = ValueAnimator.Create(gameObject, 0);
        mainRectHeight = mainRect.rect.height;
        Hide(false);
    }

    void Update() {

        if (positionAnimator.isAnimating) {
            SetPosition(positionAnimator.value);
        }
        else if (cards.CardCount() > 0 && positionAnimator.value == 0) {
            FinishHide();
        }

        cards.Update();
    }

    public void Show(bool animated, bool showInspector) {
        shown = true;
        inspectorGO.SetActive(showInspector);
        positionAnimator.ClearQueue();

        if (animated) {
            positionAnimator.QueueAnimation(1, 0.5f);
        }
        else {
            SetPosition(1);
            // Snaps both the rect and the animator, so a later animation starts from 1.
            positionAnimator.SetValue(1);
        }


        Economy eco = stateManager.worldState.economy;
        // If capturing is already possible, the text prompts a capture; otherwise it names the era
        // at the castleEra index.
        if (stateManager.worldState.economy.CanCaptureCastle()) {
            noCastleIndicationText.text = "You own no castles.\nGo out there and capture some!";
        }
        else {
            noCastleIndicationText.text = "Castle capturing unlocked\nat " + eco.economyInfo.eras[eco.economyInfo.castleEra].name;
        }
    }
    public void Hide(bool animated) {
        positionAnimator.ClearQueue();

        if (animated) {
            positionAnimator.QueueAnimation(0, 0.5f);
        }
        else {
            SetPosition(0);
            positionAnimator.SetValue(0);
            // A non-animated hide clears the state at once instead of waiting for Update.
            FinishHide();
        }
    }

    public void AddCard(GameObject cardPrefab, bool up, CastleModel castle) {
        cards.AddCard(cardPrefab, up, CardHandler.CastleToId(castle), castle, HandleCardClick);
    }
    public void RemoveCard(CastleModel castle) {
        cards.RemoveCard(CardHandler.CastleToId(castle));
    }
    public void ClearCards() {
        cards.ClearCards();
    }
    public void MoveToCard(CastleModel castle, bool animated) {
        cards.MoveToCard(CardHandler.CastleToId(castle), animated);
    }
    public void ShowNoCastle() {
        noCastleIndicationText.gameObject.SetActive(true);
    }
    public void HideNoCastle() {
        noCastleIndicationText.gameObject.SetActive(false);
    }


    void FinishHide() {
        inspectedHex = null;
        shown = false;
    }
    void SetPosition(float t) {
        // At t = 1 the panel sits at y 0; at t = 0 it moves by its height plus 60, so a height of
        // 400 gives y = -460.
        mainRect.anchoredPosition = new Vector2(0, (t - 1) * (mainRectHeight + 60));
    }
    void HandleCardClick(BuildingCardView view) {
        // Guards against invoking the event when no listener is attached.
        if (onClickCard != null) {
            onClickCard(view);
        }
    }
}
