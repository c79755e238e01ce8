/*
 * Shows the selected castle's owner and a capture duration that Update recomputes every frame from
 * clockManager.seconds, until Hide clears the castle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// Header shown in place of the main header while a castle hex is selected.
public class CastleHeaderView : RAEMonoBehaviour
{
	public Button closeButton;
	public TMP_Text ownerNameText;
	public TMP_Text durationText;

	public event Action onCloseButton;

	private CastleModel castle;

	public void Initialize()
	{
		// Each call adds another listener, so Initialize should run only once.
		closeButton.onClick.AddListener(delegate {
			if (onCloseButton != null) {
				onCloseButton();
			}
		});
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		castle = null;
	}

	public void SetCastle(CastleModel castle)
	{
		// castle must not be null, because its fields are read straight away.
		this.castle = castle;
		ownerNameText.text = castle.ownerName;
		durationText.text = castle.GetCaptureDurationText(clockManager.seconds);
	}

	void Update()
	{
		if (castle != null) {
			durationText.text = castle.GetCaptureDurationText(clockManager.seconds);
		}
	}
}
