/*
 * Shows a username in capitals, passing null or empty through unchanged; Show and Hide toggle the
 * object's own active flag.
 */
using UnityEngine;
using TMPro;

public class OtherEmpireHeaderView : MonoBehaviour {
	public TMP_Text usernameText;

	public string username {
		set {
			usernameText.text = string.IsNullOrEmpty(value) ? value : value.ToUpper();
		}
	}

	public void Show () {
		gameObject.SetActive(true);
	}

	public void Hide () {
		gameObject.SetActive(false);
	}

	public bool IsVisible () {
		return gameObject.activeSelf;
	}
}
