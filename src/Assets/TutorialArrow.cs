/*
 * Puts a bobbing arrow on a UI object. CreateTutorialArrow creates the prefab, and Setup parents
 * it to the target, rotates it to point from the given direction and scales it. It also picks a
 * sprite from an A/B test value clamped to the available options. Update bobs the arrow along its
 * local axis, and ClearTutorialArrow destroys every arrow child of the target.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialArrow : RAEMonoBehaviour {

	public RectTransform arrowRect;
	public Image arrowImage;
	public Sprite[] options;
	
	float baseArrowY;

	float distance;

	public static void CreateTutorialArrow(GameObject pointedGO, Vector2 fromDirection, float distance = 0, float size = 1) {
		var tutorialArrowGO = Instantiate(PrefabStore.store.tutorialArrow);
		var tutorialArrow = tutorialArrowGO.GetComponent<TutorialArrow>();
		tutorialArrow.Setup(pointedGO, fromDirection, distance, size);
	}

	void Setup(GameObject pointedGO, Vector2 fromDirection, float distance, float size) {
		var transform = GetComponent<RectTransform>();

		// Vector2.Angle is unsigned, so directions to the right are negated; e.g. (1,0) gives 90,
		// which becomes -90.
		var angle = Vector2.Angle(Vector2.up, fromDirection);
		var isRight = Vector2.Dot(Vector2.right, fromDirection) > 0;
		if (isRight) {
			angle = -angle;
		}

		transform.SetParent(pointedGO.transform, false);
		transform.anchoredPosition = Vector3.zero;
		transform.Rotate(new Vector3(0, 0, angle));

		baseArrowY = arrowRect.anchoredPosition.y;
		this.distance = distance;

		transform.localScale = new Vector3(size, size, size);
		var option = Mathf.Clamp(ABTest.Fetch(ABTest.ARROW_SHAPE).GetInt(), 0, options.Length-1);
		arrowImage.sprite = options[option];
	}
	
	void Update() {
		// The sine is clipped at 0, so the arrow rises by up to 16 units for half of each cycle
		// and rests at its base for the other half.
		arrowRect.anchoredPosition = new Vector2(arrowRect.anchoredPosition.x, (distance + baseArrowY) + 16 * Mathf.Max(0, Mathf.Sin(Time.time * 5)));
	}
	
	public static void ClearTutorialArrow(GameObject pointedGO) {
		foreach (Transform childTransform in pointedGO.transform) {
			if (childTransform.gameObject.GetComponent<TutorialArrow>() != null) {
				GameObject.Destroy(childTransform.gameObject);
			}
		}
	}

}
