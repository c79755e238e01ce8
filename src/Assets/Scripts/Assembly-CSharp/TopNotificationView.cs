/*
 * Moves a banner between y 20 and y -height with a ValueAnimator, copying the animated value into
 * the anchored position each frame. It raises onShowDone or onHideDone once after the animation
 * started by Show or Hide stops.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TopNotificationView : MonoBehaviour
{
	public Text textText;
	public Image imageImage;
	public ValueAnimator positionAnimator;
	
	private RectTransform rect;
	private TopNotificationState state = TopNotificationState.NOTHING;
	
	public event Action onHideDone;
	public event Action onShowDone;
	
	private float height { get { return rect.rect.height; } }
	/// <summary>
	/// Null or empty text is stored as given; any other text is upper-cased.
	/// </summary>
	public string text { get{ return textText.text; } set{ textText.text = (string.IsNullOrEmpty(value) ? value : value.ToUpper()); } }
	public Sprite sprite { get{ return imageImage.sprite; } set{ imageImage.sprite = value; } }
	
	public void Initialize()
	{
		positionAnimator = GetComponent<ValueAnimator>();
		rect = GetComponent<RectTransform>();

		positionAnimator.SetValue( 0.0f );
		rect.anchoredPosition = new Vector2( 0, 20 );
	}
	
	// show
	//
	public void Show()
	{
		positionAnimator.QueueAnimation( -height, 0.5f );
		state = TopNotificationState.APPEARING;
	}
	
	// hide
	//
	public void Hide()
	{
		positionAnimator.QueueAnimation( 20, 0.5f );
		state = TopNotificationState.DISAPPEARING;
	}
	
	// tick
	//
	public void	Update()
	{
		// The state checks run only on frames where the animator has stopped. After one event
		// fires, the state moves to SHOWING or NOTHING, so that event does not repeat.
		if (positionAnimator.isAnimating)
		{
			rect.anchoredPosition = new Vector2( 0, positionAnimator.value );
		}
		else if (this.state == TopNotificationState.APPEARING)
		{
			if (onShowDone != null)
			{
				onShowDone();
			}
			this.state = TopNotificationState.SHOWING;
		}
		else if (this.state == TopNotificationState.DISAPPEARING)
		{
			if (onHideDone != null)
			{
				onHideDone();
			}
			this.state = TopNotificationState.NOTHING;
		}
	}
}
