/*
 * Creates the other-empire header prefab under a given parent, then passes the player's name,
 * show, hide and visibility queries to its view component.
 */
using UnityEngine;

public class OtherEmpireHeaderController {
	OtherEmpireHeaderView view;

	public OtherEmpireHeaderController (GameObject parentGO) {
		var instance = GameObject.Instantiate(PrefabStore.store.otherEmpireHeader);
		instance.transform.SetParent(parentGO.transform, false);
		view = instance.GetComponent<OtherEmpireHeaderView>();
	}

	public void Setup (PlayerModel player) {
		view.username = player.name;
	}

	public void Show () {
		view.Show();
	}

	public void Hide () {
		view.Hide();
	}

	public bool IsVisible () {
		return view.IsVisible();
	}
}
