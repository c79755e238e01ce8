/*
 * Builds and drives the horizontal district scroll bar. It has one option per building rank, each
 * cloned from a template, plus an extra option at the end for buying a district. Clicks go to the
 * delegate passed to Setup, which must run before any other call. ShowSelected moves the selection
 * highlight and scrolls the bar, either at once or through a value animator that Update applies
 * each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistrictScrollView : MonoBehaviour
{
    public Transform container;
    public GameObject template;
    public ScrollRect scrollRect;
    private ValueAnimator scrollAnimator;

    DistrictOptionView[] districtOptions;
    DistrictOptionView extraDistrictOption;

    /// <summary>
    /// -2 means nothing is selected yet, -1 means the extra option, and 0 or more is a district
    /// rank.
    /// </summary>
    int currentSelected = -2;

    public void Setup(DistrictScrollDelegate del)
    {
        districtOptions = new DistrictOptionView[Economy.BUILDING_COUNT];

        for (int i = 0; i < Economy.BUILDING_COUNT; ++i)
        {
            // Per-iteration copy, so each button reports its own rank.
            int index = i;
            var go = Instantiate(template);
            go.transform.SetParent(container, false);
            districtOptions[i] = go.GetComponent<DistrictOptionView>();
            districtOptions[i].districtButton.onClick.AddListener(() => {
                del.HandleDistrictClick(index);
            });

            districtOptions[i].iconImage.sprite = GameDesign.design.artDesign.GetDistrictIcon(i);
        }

        var goExtra = Instantiate(template);
        goExtra.transform.SetParent(container, false);
        extraDistrictOption = goExtra.GetComponent<DistrictOptionView>();
        extraDistrictOption.districtButton.onClick.AddListener(() => {
            del.HandleExtraBuildingClick();
        });
        extraDistrictOption.notification.SetActive(false);

        extraDistrictOption.iconImage.sprite = GameDesign.design.artDesign.placeholderDistrictIcon;

        // The template is hidden only after every clone has been made, so the clones stay active.
        template.SetActive(false);

        scrollAnimator = ValueAnimator.Create(gameObject, 0);
    }

    private void Update()
    {
        // Writes the scroll position only while an animation runs; when idle the bar's position is
        // left as it is.
        if (scrollAnimator.isAnimating)
        {
            SetContainerPosition(scrollAnimator.value);
        }
    }

    public void ShowDistrict(int rank) {
        districtOptions[rank].gameObject.SetActive(true);
    }

    public void HideDistrict(int rank) {
        districtOptions[rank].gameObject.SetActive(false);
    }

    public void ShowCanBuy(int rank, bool canBuy) {
        districtOptions[rank].notification.SetActive(canBuy);
    }

    public void ShowCanPurchaseDistrict() {
        extraDistrictOption.iconImage.sprite = PrefabStore.store.extraDistrictAvailable;
    }

    public void ShowCantPurchaseDistrict() {
        extraDistrictOption.iconImage.sprite = PrefabStore.store.extraDistrictUnavailable;
    }

    public void ShowSelected(int rank, bool animated) {
        int width;
        // The extra option comes after all district options, so its slot index is BUILDING_COUNT.
        if (rank == -1)
        {
            if (currentSelected >= 0)
            {
                districtOptions[currentSelected].selectedImage.gameObject.SetActive(false);
            }
            currentSelected = -1;
            extraDistrictOption.selectedImage.gameObject.SetActive(true);

            width = Economy.BUILDING_COUNT;
        }
        else
        {
            // Clears the previous highlight, whether the extra option or a district held it.
            if (currentSelected == -1)
            {
                extraDistrictOption.selectedImage.gameObject.SetActive(false);
            }
            else if (currentSelected >= 0)
            {
                districtOptions[currentSelected].selectedImage.gameObject.SetActive(false);
            }
            currentSelected = rank;
            districtOptions[currentSelected].selectedImage.gameObject.SetActive(true);

            width = rank;
        }

        // Scaled w/ screen size
        float viewWidth =  MainManager.uiManager.viewportPixelWidth; 

        // a fixed number x image size
        float contentWidth = container.GetComponent<RectTransform>().rect.width;

        // not screen size based
        int selectedXposition = width * 50;

        // Maps the slot to a normalized scroll value. For example, slot 3 gives 150; with content
        // 700 wide and viewport 400 wide, (150 - 24) / 300 = 0.42. Values outside 0..1 are clamped
        // in SetContainerPosition.
        float newValue = (selectedXposition - 24) / (contentWidth - viewWidth);

        if (animated)
        {
            
            // Starts from the bar's current position and drops any queued move, so a new selection
            // replaces the one in progress.
            scrollAnimator.value = scrollRect.horizontalNormalizedPosition;
            scrollAnimator.ClearQueue();
            scrollAnimator.QueueAnimation(newValue, 0.3f, 0, null);
        }
        else
        {
            SetContainerPosition(newValue);
        }
    }

    void SetContainerPosition(float t)
    {
        scrollRect.normalizedPosition = new Vector2(Mathf.Clamp01(t), 0f);
    }
}
