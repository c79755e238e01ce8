/*
 * Draws a smoothed frame time and frame rate across the top-left of the screen while Consts.DEBUG
 * is set.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour {
	private float deltaTime = 0.0f;
	private GUIStyle style;

	void Start() {
		int height = UnityEngine.Screen.height;

		style = new GUIStyle ();
		style.alignment = TextAnchor.UpperLeft;
		// Font size is 2.5% of screen height, fixed once at Start.
		style.fontSize = (int)(height * 5 / 200f);
		style.normal.textColor = new Color (1.0f, 1.0f, 1.0f, 0.8f);
	}

	void Update() {
		// Each frame moves the average 10% toward the latest frame time, damping jitter in the
		// display.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}

	void OnGUI() {
		if (Consts.DEBUG) {
			int w = UnityEngine.Screen.width, h = UnityEngine.Screen.height;
			Rect rect = new Rect(0, 0, w, h * 2 / 100);
			float msec = deltaTime * 1000.0f;
			float fps = 1.0f / deltaTime;
			string text = string.Format ("{0:0.0} ms ({1:0.} fps)", msec, fps);
			GUI.Label (rect, text, style);
		}
	}
}
