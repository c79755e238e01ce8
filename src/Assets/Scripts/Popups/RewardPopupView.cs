/*
 * Base class for reward badges. Setup clones the flying container under the UI root, starts its
 * animation toward the target, and reparents this view inside it so the badge moves and scales
 * with the container.
 */
using UnityEngine;

public abstract class RewardPopupView : RAEMonoBehaviour {

    protected void Setup(RectTransform target) {
        var containerGO = Instantiate(PrefabStore.store.rewardPopupContainer);
        containerGO.transform.SetParent(uiManager.uiGO.transform, false);

        var container = containerGO.GetComponent<RewardPopupContainerView>();
        container.Setup(target);

        this.transform.SetParent(containerGO.transform, false);
    }
}
