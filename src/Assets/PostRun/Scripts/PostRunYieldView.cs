/*
 * Shows the result of a run, with the hex count and two gold amounts prefixed by "+", and calls
 * onDone when the OK button is clicked.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

public class PostRunYieldView : MonoBehaviour {

	public TMP_Text hexCountText;
	public TMP_Text goldPerHexText;
	public TMP_Text totalGoldText;

	public Button okButton;

	public void Setup(System.Action onDone, int hexCount, BigInteger goldPerHex, BigInteger totalGold) {
		this.hexCountText.text = hexCount.ToString ();
		this.goldPerHexText.text = "+" + goldPerHex.ToPrettyCoinString();
		this.totalGoldText.text = "+" + totalGold.ToPrettyCoinString();

		// Each Setup call adds another listener, so after two calls one click runs onDone twice.
		this.okButton.onClick.AddListener(delegate () {
			onDone();
		});
	}

	public void Destroy() {
		Destroy(this.gameObject);
	}
}
