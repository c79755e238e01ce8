/*
 * Animates one UI particle in two phases. For the first third of the duration it eases out from
 * the start to a random point while spinning and growing from zero scale. It then eases in from
 * that point toward the end. It destroys itself once it is within 5 units of the end on both axes,
 * or once the duration has passed. Initialize must be called before the first Update.
 */
using UnityEngine;
using MonoBehaviourExtension;
using static Easing;

public class HarvestParticle : RAEMonoBehaviour {
  
	private RectTransform rectTransform;

	private float startX;
	private float startY;
	private float explodeX;
	private float explodeY;
	private float endX;
	private float endY;

	private float startTime;
	private float endTime;
	private float explodeEndTime;

	private float startAngle;
	private float endAngle;

	// Use this for initialization
	public void Initialize(float startX, float startY, float endX, float endY, float duration) {
		rectTransform = GetComponent<RectTransform>();
		this.startX = startX;
		this.startY = startY;
		rectTransform.anchoredPosition = new Vector2 (startX, startY);

		this.endX = endX;
		this.endY = endY;

		startTime = Time.time;
		endTime = startTime + duration;

		startAngle = UnityEngine.Random.Range (0f, 2 * Mathf.PI);
		// The added turn lies between (1/8)*2π = π/4 and (7/8)*16π = 14π.
		endAngle = startAngle + UnityEngine.Random.Range ((1.0f/8) * 2 * Mathf.PI, (7.0f/8) * 16 * Mathf.PI);

		// The integer overload excludes its maximum, so the radius is 40 to 99.
		var explodeRadius = UnityEngine.Random.Range (40, 100);
		explodeX = startX + explodeRadius * Mathf.Cos (startAngle);
		explodeY = startY + explodeRadius * Mathf.Sin (startAngle);

		// The burst takes a third of the duration; for a duration of 3 seconds, it ends 1 second
		// after the start.
		explodeEndTime = startTime + duration / 3;
	}
	
	// Update is called once per frame
	void Update () {
		if (Time.time > explodeEndTime) {		
			var distFromTargetX = Mathf.Abs (rectTransform.anchoredPosition.x - endX);
			var distFromTargetY = Mathf.Abs (rectTransform.anchoredPosition.y - endY);

			// The time check ends the particle even if it never gets within 5 units of the target.
			if ((distFromTargetX < 5 && distFromTargetY < 5) || Time.time > endTime)
				Destroy(gameObject);
			else
				rectTransform.anchoredPosition = Vector2.Lerp(new Vector2(explodeX, explodeY), new Vector2(endX, endY), Circular.In((Time.time - explodeEndTime) / (endTime - explodeEndTime)));
		} else {
			var u = Exponential.Out((Time.time - startTime) / (explodeEndTime - startTime));
			rectTransform.anchoredPosition = Vector2.Lerp(new Vector2(startX, startY), new Vector2(explodeX, explodeY), u);
			// Rotate is relative, so each frame adds the interpolated angle to the rotation
			// already applied, and the spin accumulates.
			rectTransform.Rotate(new Vector3(0, 0, Mathf.Lerp(startAngle, endAngle, u)));
			// The particle grows from zero scale to full size as u goes from 0 to 1.
			rectTransform.localScale = new Vector3(u, u, 1);
		}
	}
}
