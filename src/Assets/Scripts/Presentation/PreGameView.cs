/*
 * Controls a pre-game image overlay. Remove either destroys it at once or fades the image out
 * before destroying it. Dim darkens the image to half brightness over 30 frames.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MonoBehaviourExtension;
using RAE.Models;
using RAE.Utils;

public class PreGameView : MonoBehaviour {

	[SerializeField]
	public Image image;
	[SerializeField]

	private float disappearTime = 1.0f;

	public void Remove(bool fadeOut) {
		if (fadeOut)
			StartCoroutine (DestroyAnimation ());
		else
			Destroy (gameObject);
	}

	private IEnumerator DestroyAnimation() {
		// There are 61 steps, each waiting disappearTime/60, so alpha goes from 1 to 0 over about
		// 61/60 of disappearTime.
		for (int i = 0; i <= 60; i += 1) {
			image.color = new Color (1.0f, 1.0f, 1.0f, (60 - i) / 60.0f);
			yield return new WaitForSeconds (disappearTime / 60);
		}
		Destroy (gameObject);
	}

	public void Dim() {
		StartCoroutine (DimAnimation());
	}
	
	private IEnumerator DimAnimation() {
		for (var i = 0; i < 30; i += 1) {
			// i runs from 0 to 29, so v goes from 1 down to exactly 0.5 on the last frame.
			var v = 1 - 0.5f * (i / 29.0f);
			image.color = new Color (v, v, v);
			yield return null;
		}
	}
}
