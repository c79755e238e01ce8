/*
 * Returns a copy of a colour with only its alpha replaced.
 */
using UnityEngine;

public static class ColorExtension {
	public static Color GetColorWithAlpha(this Color color, float a) {
		return new Color(color.r, color.g, color.b, a);
	}
}
