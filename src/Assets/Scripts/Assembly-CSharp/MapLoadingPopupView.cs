/*
 * Shows hex mesh loading progress, then uses the time since the last mesh request or completion to
 * show a slow-loading label after 5 seconds and a cancel button after 15.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class MapLoadingPopupView : PopupView {

	public event Action onCancel;

	public Text progressText;
	public TMP_Text slowLabel;
	public Button cancelButton;

	public override void Initialize ()
	{
		MapLoadingPopupController.cancelRequest = false;
		cancelButton.onClick.AddListener ( delegate {
			if (onCancel!= null)
			{
				onCancel(); 
			}
		});
	}

	public override PopupController CreateController()
	{
		return new MapLoadingPopupController();
	}

	void Update()
	{
		if (WorldIO.hexMeshRequestCount > 0)
		{
			// Completed over requested, truncated to a whole percent and capped at 100; for
			// example 3 of 8 gives 37%, and 0% shows blank text.
			float percentage = (float)WorldIO.hexMeshCompletedCount / (float)WorldIO.hexMeshRequestCount;
			int actualPercentage = (int)(percentage*100);
			if(actualPercentage > 100){
				actualPercentage = 100;
			}
			progressText.text = actualPercentage == 0 ? string.Empty : actualPercentage + "%";
		}
		float time =  UnityEngine.Time.time - WorldIO.hexMeshLastCompleteOrRequestTime;
		if (time > 15)
		{
			cancelButton.gameObject.SetActive(true);
			slowLabel.gameObject.SetActive(false);
		}
		else if (time > 5)
		{
			cancelButton.gameObject.SetActive(false);
			slowLabel.gameObject.SetActive(true);
		}
		else
		{
			cancelButton.gameObject.SetActive(false);
			slowLabel.gameObject.SetActive(false);
		}
	}
}
