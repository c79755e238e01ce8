/*
 * Shows a button that recenters on the settlement only while the current map location is more than
 * 1000 distance units from the settlement hex. Update re-checks this every frame, and a click
 * calls CenterOnStronghold.
 */
using UnityEngine;
using UnityEngine.UI;

public class FTUECenterOnTowerView : RAEMonoBehaviour {

	public Button button;

	// init
	//
	void Start()
	{
		button.onClick.AddListener(delegate {
			uiManager.CenterOnStronghold();
		});
	}

	// updating
	//

	private void Update()
	{
		button.gameObject.SetActive(ShowCenterOnStronghold());
	}

	// logic
	//

	private bool ShowCenterOnStronghold()
	{
		// With no current player or no settlement hex, the button stays hidden.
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
}
