/*
 * A popup whose spinner object turns about its z axis at 100 degrees per second, independent of
 * frame rate.
 */
using UnityEngine;

public class SpinnerPopupView : PopupView {

	public GameObject spinnerGO;

	// override
	//

	public override PopupController CreateController()
	{
		return new PopupController();
	}

	public override void Initialize()
	{
	}

	// updating
	//

	void Update()
	{
		spinnerGO.transform.Rotate(new Vector3(0,0,100) * Time.deltaTime);
	}
}
