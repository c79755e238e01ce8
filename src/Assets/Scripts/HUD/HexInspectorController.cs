/*
 * Runs the hex inspector panel. When a hex is selected, it shows the castle inspector, the
 * building cards of a district, or a build menu of district cards, and it hides them again on
 * deselection. The constructor instantiates both views and a DistrictScrollController, and it
 * keeps the castle view's cards in step with the reactive castle collection. InspectDistrict
 * rebuilds the cards, the per-hex profit text and the arrow states, holding subscriptions that are
 * disposed before being replaced. Arrow and card clicks go back through uiState's selection
 * methods.
 */
using UnityEngine;
using UniRx;
using System;

public class HexInspectorController : RAEObject
{
    private HexInspectorView view;
    private CastleHexInspectorView castleInspectorView;
    private DistrictScrollController districtScrollController;

    /// <summary>
    /// Subscriptions to whether the neighbouring district can be improved. Each is disposed before
    /// it is replaced and on deselection.
    /// </summary>
    private IDisposable leftArrowHighlightDisposable;
    private IDisposable rightArrowHighlightDisposable;

    /// <summary>
    /// Per-hex profit subscriptions for the inspected district, replaced on every InspectDistrict.
    /// </summary>
    private CompositeDisposable profitPerHexDisposable;
    private ValueAnimator perHexColorAnimator;

    public HexInspectorController(GameObject parentGO)
    {
        GameObject hexInspectorGO = GameObject.Instantiate(store.hexInspector);
        hexInspectorGO.transform.SetParent(parentGO.transform, false);
        view = hexInspectorGO.GetComponent<HexInspectorView>();
        view.Initialize();

        hexInspectorGO = GameObject.Instantiate(store.castleHexInspector);
        hexInspectorGO.transform.SetParent(parentGO.transform, false);
        castleInspectorView = hexInspectorGO.GetComponent<CastleHexInspectorView>();
        castleInspectorView.Initialize();

        districtScrollController = new DistrictScrollController(view.districtScrollView);

        stateManager.uiState.onHexSelect += HandleHexSelect;
        stateManager.uiState.onHexDeselect += HandleHexDeselect;

        // castles
        var castles = stateManager.worldState.reactCastles;
        // Changes to the castle collection are mirrored into the castle inspector's cards and its
        // no-castle notice.
        castles.ObserveAdd().Subscribe(change =>
        {
            HandleAddCastle(change.Value);
        });
        castles.ObserveRemove().Subscribe(change =>
        {
            HandleRemoveCastle(change.Value);
        });
        castles.ObserveReset().Subscribe(change =>
        {
            HandleResetCastle();
        });
        castles.ObserveCountChanged().Subscribe(change =>
        {
            HandleCountCastle(change);
        });
        // Castles already present get cards now, since ObserveAdd reports only later additions.
        foreach (CastleModel castle in castles)
        {
            HandleAddCastle(castle);
        }
        HandleCountCastle(castles.Count);

        view.onClickLeftArrow += HandleLeftArrow;
        view.onClickRightArrow += HandleRightArrow;
        view.onClickClose += HandleClickClose;
        view.onClickCard += HandleClickCard;

        castleInspectorView.onClickCard += HandleClickCastleCard;

        perHexColorAnimator = ValueAnimator.Create(view.gameObject, 0);
    }

    public event Action onClose
    {
        add { view.onFinishClose += value; }
        remove { view.onFinishClose -= value; }
    }

    public void AddArrowOnClose()
    {
        view.AddArrowOnClose();
    }

    public void AddArrowOnCard(int district, int building, bool onButton = false)
    {
        view.AddArrowOnCard(district, building, onButton);
    }

    public void AddArrowOnCard(int rank, bool onButton = false)
    {
        view.AddArrowOnCard(rank, onButton);
    }

    public void ClearArrowOnCard()
    {
        view.ClearArrowOnCard();
    }

    void HandleHexSelect(HexModel hex)
    {
        // hex is castle
        if (hex.castle != null)
        {
            castleInspectorView.inspectedHex = hex;

            // A null castle list counts as having no castles.
            bool hasCastles = currentPlayer.castles == null ? false : currentPlayer.castles.Count > 0;
            castleInspectorView.Show(true, hasCastles);
            // The move to the castle's card runs after a 0.02 s delay, not in the same call as
            // Show.
            DoAfterDelay(0.02f, () =>
            {
                castleInspectorView.MoveToCard(hex.castle, true);
            });
        }
        else if (hex.playerHex != null && hex.playerHex.HasBuilding() && hex.playerHex.district != 0)
        {
            // Building hex outside district 0. Cards are rebuilt only when the district differs
            // from the one being inspected, so moving between buildings of one district keeps the
            // cards and only scrolls.
            bool animateScroll = true;
            if (view.inspectedHex == null || view.inspectedHex.playerHex == null || hex.playerHex.district != view.inspectedHex.playerHex.district)
            {
                InspectDistrict(hex.playerHex.district);
            }

            view.inspectedHex = hex;
            view.Show(true);
            view.outOfDistrictText.gameObject.SetActive(false);

            DoAfterDelay(0.02f, () =>
            {
                view.MoveToCard(hex.playerHex.district, hex.playerHex.building, animateScroll);
            });
        }
        else if (hex.playerHex != null && ((hex.playerHex.HasBuilding() && hex.playerHex.district == 0 && hex.playerHex.building == 0) || (!hex.playerHex.HasBuilding())))
        {
            // Empty hex, or building 0 of district 0: shows a build menu in place of building
            // cards. Clearing inspectedHex makes the next building selection rebuild its
            // district's cards.
            view.ClearCards();
            view.inspectedHex = null;

            // Covers ranks 0 through 12. Each rank up to the era's highestBuildingRank gets a
            // district card only if its structure count is zero, and each rank above it gets a
            // locked card.
            for (int i = 0; i <= 12; i++)
            {
                if (i <= stateManager.worldState.economy.era.Value.highestBuildingRank)
                {
                    if (stateManager.worldState.economy.GetStructure(i).structureCount.IsZero)
                    {
                        view.AddDistrictCard(i);
                    }
                }
                else
                {
                    view.AddLockedDistrictCard(i);
                }
            }
            view.Show(true);
            view.outOfDistrictText.gameObject.SetActive(false);
            view.SetName("BUILD MENU", false);
        }
    }

    void HandleHexDeselect(HexModel hex)
    {
        // A castle hex hides only the castle view. Any other hex hides the main view and drops the
        // neighbour-arrow subscriptions.
        if (hex.castle != null)
        {
            castleInspectorView.Hide(true);
        }
        else
        {
            view.Hide(true);

            if (leftArrowHighlightDisposable != null)
            {
                leftArrowHighlightDisposable.Dispose();
                leftArrowHighlightDisposable = null;
            }
            if (rightArrowHighlightDisposable != null)
            {
                rightArrowHighlightDisposable.Dispose();
                rightArrowHighlightDisposable = null;
            }
        }
    }

    void InspectDistrict(int district)
    {
        view.ClearCards();
        Structure structure = stateManager.worldState.economy.GetStructure(district - 1);

        // Card order is main (building 0), automator (1), coin upgrade (2) and science upgrade
        // (4), then the gem upgrade (3) only once the player's runCount is above 0.
        view.AddCard(store.mainBuildingCard, true, district, 0);
        view.AddCard(store.automatorBuildingCard, false, district, 1);
        view.AddCard(store.upgradeBuildingCard, false, district, 2);
        view.AddCard(store.upgradeBuildingCard, false, district, 4);
        if (currentPlayer.runCount > 0)
        {
            view.AddCard(store.upgradeBuildingCard, false, district, 3);
        }
        view.SetName(Buildings.GetDistrictName(district), true);

        // per hex profit
        if (profitPerHexDisposable != null)
        {
            // Disposes the previous district's per-hex subscriptions before new ones are made.
            profitPerHexDisposable.Dispose();
        }
        profitPerHexDisposable = new CompositeDisposable();

        var reactPerHex = structure.profitPerHex;

        // Each value from Stay(1f, false) clears the animator's queue, then animates toward 1 over
        // 0.4 s on true, or toward 0 over 0.2 s on false.
        reactPerHex.Stay(1f, false).Subscribe((bool v) =>
        {
            perHexColorAnimator.ClearQueue();
            if (v)
            {
                perHexColorAnimator.QueueAnimation(1f, 0.4f);
            }
            else
            {
                perHexColorAnimator.QueueAnimation(0f, 0.2f);
            }
        }).AddTo(profitPerHexDisposable);

        // The text is rebuilt whenever either the per-hex profit or the animator's value changes.
        reactPerHex
            .CombineLatest
            (perHexColorAnimator.reactiveValue, (perHex, anim) => "<b><#40E273>+" + perHex.ToPrettyCoinString() + "<#666666></b> / ")
            .Subscribe((v) => {
                view.SetProfitPerHex(v);
            }).AddTo(profitPerHexDisposable);

        // arrows / navigation
        if (district == 1)
        {
            // District 1 has no left neighbour.
            view.SetLeftArrowType(HexInspectorArrowType.HIDDEN);
        }
        else if (stateManager.worldState.HasBuilding(district - 1, 0))
        {
            // The left arrow is enabled when the previous district has building 0, and it is
            // highlighted while that district's structure (rank leftDistrict - 1) can be improved.
            int leftDistrict = district - 1;

            if (leftArrowHighlightDisposable != null)
            {
                leftArrowHighlightDisposable.Dispose();
            }
            
            leftArrowHighlightDisposable = stateManager.worldState.economy.CanBeImprovedObservable(leftDistrict - 1).Subscribe((bool can) =>
            {
                if (can)
                {
                    view.SetLeftArrowType(HexInspectorArrowType.ENABLED_HIGHLIGHT);
                }
                else
                {
                    view.SetLeftArrowType(HexInspectorArrowType.ENABLED);
                }
            });
        }
        else
        {
            view.SetLeftArrowType(HexInspectorArrowType.DISABLED);
        }
        
        // The right arrow hides at the last district, or when this district's rank (district - 1)
        // is the era's highest unlocked rank.
        if (district == Economy.BUILDING_COUNT || district - 1 == stateManager.worldState.economy.era.Value.highestBuildingRank)
        {
            view.SetRightArrowType(HexInspectorArrowType.HIDDEN);
        }
        else if (stateManager.worldState.HasBuilding(district + 1, 0))
        {
            // Same scheme as the left arrow, for the next district.
            int rightDistrict = district + 1;

            if (rightArrowHighlightDisposable != null)
            {
                rightArrowHighlightDisposable.Dispose();
            }

            rightArrowHighlightDisposable = stateManager.worldState.economy.CanBeImprovedObservable(rightDistrict - 1).Subscribe((bool can) =>
            {
                if (can)
                {
                    view.SetRightArrowType(HexInspectorArrowType.ENABLED_HIGHLIGHT);
                }
                else
                {
                    view.SetRightArrowType(HexInspectorArrowType.ENABLED);
                }
            });
        }
        else
        {
            view.SetRightArrowType(HexInspectorArrowType.DISABLED);
        }
    }

    void HandleAddCastle(CastleModel castle)
    {
        castleInspectorView.AddCard(store.castleCard, false, castle);
    }

    void HandleRemoveCastle(CastleModel castle)
    {
        castleInspectorView.RemoveCard(castle);
    }

    void HandleResetCastle()
    {
        castleInspectorView.ClearCards();
    }

    void HandleCountCastle(int count)
    {
        if (count == 0)
        {
            castleInspectorView.ShowNoCastle();
        }
        else
        {
            castleInspectorView.HideNoCastle();
        }
    }

    // delegate methods

    void HandleLeftArrow()
    {
        var selectedHex = stateManager.uiState.selectedHex;
        // Works only from district 2 upward. It walks down from district - 1, trying district 0
        // last, and stops at the first district whose building 0 hex can be selected.
        if (selectedHex != null && selectedHex.playerHex != null && selectedHex.playerHex.district > 1)
        {
            // keep counting down until we reach a district that actually has a building
            for (int leftDistrict = selectedHex.playerHex.district - 1; leftDistrict >= 0; leftDistrict--)
            {
                if (stateManager.uiState.SelectHexWithBuilding(leftDistrict, 0))
                {
                    break;
                }
            }
        }
    }

    void HandleRightArrow()
    {
        var selectedHex = stateManager.uiState.selectedHex;
        // Walks up to BUILDING_COUNT and stops at the first district whose building 0 hex can be
        // selected.
        if (selectedHex != null && selectedHex.playerHex != null && selectedHex.playerHex.district < Economy.BUILDING_COUNT)
        {
            for (int rightDistrict = selectedHex.playerHex.district + 1; rightDistrict <= Economy.BUILDING_COUNT; rightDistrict++)
            {
                if (stateManager.uiState.SelectHexWithBuilding(rightDistrict, 0))
                {
                    break;
                }
            }
        }
    }

    void HandleClickClose()
    {
        stateManager.uiState.DeselectHex();
    }

    void HandleClickCard(BuildingCardView cardView)
    {
        // Clicking the building that is already selected only scrolls to its card, after the same
        // 0.02 s delay. Otherwise uiState selects that building's hex.
        if (stateManager.uiState.IsBuildingSelected(cardView.district, cardView.building))
        {
            DoAfterDelay(0.02f, () =>
            {
                view.MoveToCard(cardView.district, cardView.building, true);
            });
        }
        else
        {
            stateManager.uiState.SelectHexWithBuilding(cardView.district, cardView.building);
        }
    }

    void HandleClickCastleCard(BuildingCardView cardView)
    {
        stateManager.uiState.SelectHexWithCastle(cardView.castle);
    }
}
