/*
 * Shows a run's tallies, duration and distance in the header. Initialize stores the delegate and
 * binds the no-connectivity marker to its stream; Update redraws duration and distance from that
 * delegate every frame, so Initialize must run before the first frame the object is active.
 */
using UnityEngine;
using System;
using UniRx;
using TMPro;

public class RunHeaderView : MonoBehaviour {
	public TMP_Text hexText;
	public TMP_Text coinText;
	public TMP_Text castleText;
	public TMP_Text crateText;
	public TMP_Text durationText;
	public TMP_Text distanceText;
	public GameObject castleGO;
	public GameObject noConnectivityGO;

	RunHeaderDelegate headerDelegate;

	public void Initialize(RunHeaderDelegate headerDelegate) {
		this.headerDelegate = headerDelegate;

		// AddTo ties the subscription to this GameObject, so it ends when the object is destroyed.
		headerDelegate.GetConnectivity().Subscribe((bool connected) => {
			noConnectivityGO.SetActive(!connected);
		}).AddTo(gameObject);
	}

	public void SetHexCount(int hexes, BigInteger coins, int castles, int crates) {
		hexText.text = hexes.ToString();
		coinText.text = coins.ToPrettyCoinString();
		castleText.text = castles.ToString();
		crateText.text = crates.ToString();
	}

	public void ShowCastle() {
		castleGO.SetActive(true);
	}

	public void HideCastle() {
		castleGO.SetActive(false);
	}

	public void Show() {
		gameObject.SetActive(true);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public bool IsVisible() {
		return gameObject.activeSelf;
	}

	void Update() {
		// Truncates to whole seconds before formatting, e.g. 83.7 s shows as 00:01:23.
		durationText.text = TimeSpan.FromSeconds((int)headerDelegate.GetDuration().TotalSeconds).ToString();
		distanceText.text = headerDelegate.GetDistance().ToString("n2") + "KM";
	}
}
