/*
 * Shows a tower-notification button only when the map location is more than 1000 units from the
 * settlement hex, no hex is selected and CanBuildRank0 is true. The check runs once in Initialize
 * and then periodically from Update, and a click raises onTowerNotificationClick.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class NotificationTrayView : RAEMonoBehaviour {

	public Button towerNotificationButton;
	public event Action onTowerNotificationClick;
	private int deadFrame = 0;

	// init
	//

	public void Initialize()
	{
		towerNotificationButton.onClick.AddListener(delegate {
			if (onTowerNotificationClick != null)
			{
				onTowerNotificationClick();
			}
		});

		UpdateVisibility();
	}

	// logic
	//

	private bool ShowCenterOnStronghold()
	{
		if (currentPlayer != null)
		{
			HexModel settlementHex = stateManager.worldState.GetSettlementHex();
			if (settlementHex != null)
			{
				Vector2 currentLocationLatLon = uiManager.GetCurrentLatLon();
				float lat, lon;
				HexGridMath.XYToLatLon(settlementHex.x, settlementHex.y, out lat, out lon);
				float hexDistance = LatLonMath.LatLonDistance(currentLocationLatLon.y, currentLocationLatLon.x, lat, lon);
				const float kShowCenterOnStrongholdMinDistance = 1000f;
				return hexDistance > kShowCenterOnStrongholdMinDistance;
			}
		}

		return false;
	}

	// updating
	//

	private void Update()
	{
		// deadFrame starts at 0, so the first refresh comes on the second Update. After each
		// refresh it is set to 10 and decremented in the same frame (9, 8 … 0, -1), so the check
		// repeats every 11 frames.
		if (deadFrame < 0)
		{
			UpdateVisibility();
			deadFrame = kFramesBetweenShow;
		}
		deadFrame--;
	}

	// updating
	//
	private const int kFramesBetweenShow = 10;

	private void UpdateVisibility()
	{
		towerNotificationButton.gameObject.SetActive(ShowCenterOnStronghold() && stateManager.uiState.selectedHex == null && stateManager.worldState.economy.CanBuildRank0());
	}
}
