/*
 * Shows a countdown of 3, 2, 1 and GO!, one step every oneDuration seconds, and calls the callback
 * once four steps have passed.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class RunCountdownView : PRISARENMonoBehaviour {

	public TMP_Text text;
	public float oneDuration = 1f;
	public float totalDuration { get { return 4 * oneDuration; } }

	public void StartCountdown(System.Action onDone) {
		if (Consts.DEBUG) {
			oneDuration = .5f;
		}

		this.text.text = "3";
		DoAfterDelay(oneDuration, () => this.text.text = "2");
		DoAfterDelay(2* oneDuration, () => this.text.text = "1");
		DoAfterDelay(3* oneDuration, () => this.text.text = "GO!");
		// The deadline is a whole second, because totalDuration is truncated: 4 × 0.3 = 1.2
		// becomes 1.
		StartCoroutine(DoAfterDate(seconds + (long) totalDuration, onDone));
	}

	IEnumerator DoAfterDate(long date, System.Action onDone) {
		// Because the check is >=, onDone runs only after seconds has moved past the deadline. The
		// check is made once per frame.
		while (date >= seconds) {
			yield return null;
		}
		onDone();
	}
}
