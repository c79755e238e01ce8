/*
 * Steps through a sequence of opening screens, each index reading the parallel slides,
 * canvasGroups, position, advisorTexts and buttonTexts arrays. Initialize creates one position
 * animator and one alpha animator per slide, hides every canvas group, then shows screen 0. The
 * main button advances one screen per click and raises onDone on the last screen. ShowScreen
 * queues the background scroll and the fades, and Update copies the animator values onto the
 * background and canvas groups while they animate.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

[Serializable]
public class SpriteArray
{
	public Sprite[] images;
}

/// <summary>
/// Shows the various screens in the FTUE Opening
/// </summary>
public class FTUEOpeningPopupView : PopupView {
	
	public event Action onDone;
	public event Action onLogin;

	public Button loginButton;
	public RectTransform backgroundRect;
	public GameObject[] slides;
	public CanvasGroup[] canvasGroups;
	/// <summary>
	/// Vertical offset per screen; the background's anchored y animates to the negated value, so an
	/// entry of 200 moves it to -200.
	/// </summary>
	public float[] position;
	public string[] advisorTexts;
	public string[] buttonTexts;

	public GameObject advisorGO;
	public TMP_Text advisorText;
	public Button mainButton;
	public TMP_Text buttonText;

	private int _currentScreen;
	private ValueAnimator _positionAnimator;
	private ValueAnimator[] _alphaAnimator;

	public override PopupController CreateController()
	{
		return new FTUEOpeningPopupController();
	}

	public override void Initialize ()
	{
		_currentScreen = 0;
		_positionAnimator = ValueAnimator.Create(gameObject, 0.0f);
		_alphaAnimator = new ValueAnimator[slides.Length];
		for (int i = 0; i < slides.Length; ++i)
		{
			_alphaAnimator[i] = ValueAnimator.Create(gameObject, 0.0f);
		}

		mainButton.onClick.AddListener ( delegate {
			if(_currentScreen == slides.Length - 1)
			{
				onDone.Invoke();
			}
			else
			{
				ShowScreen(_currentScreen + 1);
			}
		});
		loginButton.onClick.AddListener(delegate{
			onLogin.Invoke();
		});
		for (int i = 0; i < canvasGroups.Length; ++i)
		{
			canvasGroups[i].alpha = 0;
		}
		
		ShowScreen(_currentScreen);
	}

	void Update()
	{
		if (_positionAnimator.isAnimating)
		{
			backgroundRect.anchoredPosition = new Vector2(0, _positionAnimator.value);
		}

		for (int i = 0; i < slides.Length; ++i)
		{
			if (_alphaAnimator[i].isAnimating)
			{
				canvasGroups[i].alpha = _alphaAnimator[i].value;
			}
		}
	}

	private void ShowScreen(int screen)
	{
		Analytics.TrackFTUE ("opening_screen_" + (screen+1));

		_currentScreen = screen;
		_positionAnimator.QueueAnimation(-position[_currentScreen], 0.5f);

		// advisor text
		//
		{
			string advisorText = advisorTexts[_currentScreen];
			if (string.IsNullOrEmpty(advisorText))
			{
				advisorGO.SetActive(false);
			}
			else
			{
				advisorGO.SetActive(true);
				this.advisorText.text = advisorText;
			}
		}

		// button text;
		//
		{
			string buttonText = buttonTexts[_currentScreen];
			if (string.IsNullOrEmpty(buttonText))
			{
				this.buttonText.text = "OK";
			}
			else
			{
				this.buttonText.text = buttonText.ToUpper();
			}
		}

		// fade previous object out
		//
		if (_currentScreen > 0 && slides[_currentScreen - 1] != slides[_currentScreen])
		{
			// Consecutive screens may share the same slide object, so the fade-out only runs when
			// the slide changes and a shared slide stays visible.
			_alphaAnimator[_currentScreen - 1].SetValue(1.0f);
			_alphaAnimator[_currentScreen - 1].QueueAnimation(0.0f, 0.5f);
		}
		
		// fade current object in
		if (_currentScreen == 0 || slides[_currentScreen - 1] != slides[_currentScreen])
		{
			// Screen 0 always fades in; later screens fade in from alpha 0 only when their slide
			// differs from the previous one.
			_alphaAnimator[_currentScreen].SetValue(0.0f);
			_alphaAnimator[_currentScreen].QueueAnimation(1.0f, 0.5f);
		}
	}
}
