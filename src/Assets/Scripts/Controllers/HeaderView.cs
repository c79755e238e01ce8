/*
 * Binds the header's widgets to a HeaderViewDelegate. Initialize caches the indicator transforms
 * and creates the coin bump animator. Setup then subscribes each widget to one of the delegate's
 * observables and routes each button to a delegate handler. AddTo ties the subscriptions to this
 * GameObject, so UniRx disposes them when it is destroyed. Each frame, Update ticks the delegate
 * and applies the coin bump scale while it animates; Initialize must run before the first Update,
 * which uses coinBumpAnimator without a null check.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;

// The main header: resources, era progress, player info. Fed by a HeaderViewDelegate.
public class HeaderView : RAEMonoBehaviour
{
	// Targets of the reward and tutorial animations.
	public static GameObject CACHE_coinIndicatorPointer;
	public static RectTransform CACHE_coinIndicator;
	public static RectTransform CACHE_gemIndicator;

	public HeaderIndicatorView coinIndicator;
	public HeaderIndicatorView gemIndicator;
	public HeaderIndicatorView scienceIndicator;
	public HeaderIndicatorView castleIndicator;
	public HeaderIndicatorView heartIndicator;
	public GameObject coinIndicatorPointer;
	public TMP_Text coinPerLoopText;
	public TMP_Text heartTimerText;

	public Button eraButton;
	public TMP_Text eraText;
	public Slider eraProgress;
	public UIPulsator eraPulsator;

	public GameObject playerInfoGO;
	public TMP_Text usernameText;
	public Button settingsButton;
	public Button runsButton;
	public Button shopButton;
	public GameObject starterPackGO;
	public TMP_Text starterPackTimerText;
	public GameObject noConnectivityGO;

	private HeaderViewDelegate headerDelegate;
	private ValueAnimator coinBumpAnimator;

	public void Initialize()
	{
		// This overwrites the static targets, so with more than one header the last one
		// initialized wins.
		CACHE_coinIndicatorPointer = coinIndicatorPointer;
		CACHE_coinIndicator = coinIndicator.GetComponent<RectTransform>();
		CACHE_gemIndicator = gemIndicator.GetComponent<RectTransform>();
		coinIndicatorPointer.SetActive(false);

		coinBumpAnimator = ValueAnimator.Create(coinIndicator.gameObject, 1);
	}

	public void Setup(HeaderViewDelegate headerDelegate)
	{
		// Each call adds new subscriptions and button listeners, so Setup should run once per
		// view.
		this.headerDelegate = headerDelegate;

		headerDelegate.ShowScienceObservable().Subscribe(show => scienceIndicator.gameObject.SetActive(show)).AddTo(gameObject);
		headerDelegate.ShowGemObservable().Subscribe(show => gemIndicator.gameObject.SetActive(show)).AddTo(gameObject);
		headerDelegate.ShowHeartObservable().Subscribe(show => heartIndicator.gameObject.SetActive(show)).AddTo(gameObject);
		headerDelegate.ShowCastleObservable().Subscribe(show => castleIndicator.gameObject.SetActive(show)).AddTo(gameObject);
		headerDelegate.ShowPlayerInfo().Subscribe(show => playerInfoGO.SetActive(show)).AddTo(gameObject);
		headerDelegate.CoinEnabled().Subscribe(enabled => coinIndicator.gameObject.SetActive(enabled)).AddTo(gameObject);

		// Every coin value updates the text, and only values marked ANIMATE also bump it.
		headerDelegate.CoinObservable().Subscribe(coin => {
			coinIndicator.SetCount(coin.Item1.ToPrettyCoinString());
			if (coin.Item2 == ResourceChangeType.ANIMATE) {
				// The queue is cleared first, then two steps toward 1.2 and back to 1 are queued;
				// Update applies the animator's value as the count text's scale.
				coinBumpAnimator.ClearQueue();
				coinBumpAnimator.QueueAnimation(1.2f, 0.1f);
				coinBumpAnimator.QueueAnimation(1f, 0.2f);
			}
		}).AddTo(gameObject);
		// Null tuples are filtered out, and only the int amount is shown; its change type is
		// ignored.
		headerDelegate.PremiumObservable().Where(premium => premium != null).Subscribe(premium => gemIndicator.SetCount(premium.Item1.ToString())).AddTo(gameObject);
		headerDelegate.ScienceObservable().Subscribe(science => scienceIndicator.SetCount(science.ToPrettyString())).AddTo(gameObject);
		headerDelegate.CastleCountObservable().Subscribe(count => castleIndicator.SetCount(count.ToString())).AddTo(gameObject);
		headerDelegate.HeartObservable().Subscribe(heart => heartIndicator.SetCount(heart.ToString())).AddTo(gameObject);
		headerDelegate.CoinPerLoopObservable().Subscribe(coin => coinPerLoopText.text = coin.ToPrettyCoinString() + "/HEX").AddTo(gameObject);

		headerDelegate.TimeUntilHeartObservable().Subscribe(left => {
			// Positive seconds use TimeSpan's default format, so 3725 gives 01:02:05; zero or less
			// clears the text.
			heartTimerText.text = left > 0 ? TimeSpan.FromSeconds(left).ToString() : "";
		}).AddTo(gameObject);
		headerDelegate.ShowGemCooldown().Subscribe(show => starterPackGO.SetActive(show)).AddTo(gameObject);
		headerDelegate.TimeUntilGemObservable().Subscribe(left => {
			starterPackTimerText.text = left > 0 ? TimeSpan.FromSeconds(left).ToString() : "";
		}).AddTo(gameObject);

		headerDelegate.EraObservable().Subscribe(era => eraText.text = era).AddTo(gameObject);
		headerDelegate.EraProgressObservable().Subscribe(progress => eraProgress.value = progress).AddTo(gameObject);
		headerDelegate.UsernameObservable().Subscribe(username => usernameText.text = username).AddTo(gameObject);
		// The notice is shown while not connected.
		headerDelegate.Connectivity().Subscribe(connected => noConnectivityGO.SetActive(!connected)).AddTo(gameObject);

		settingsButton.onClick.AddListener(headerDelegate.HandleClickSettings);
		coinIndicator.button.onClick.AddListener(headerDelegate.HandleClickCoin);
		runsButton.onClick.AddListener(headerDelegate.HandleClickRuns);
		scienceIndicator.button.onClick.AddListener(headerDelegate.HandleClickScience);
		// The gem indicator and the shop button call the same shop handler.
		gemIndicator.button.onClick.AddListener(headerDelegate.HandleClickShop);
		shopButton.onClick.AddListener(headerDelegate.HandleClickShop);
		castleIndicator.button.onClick.AddListener(headerDelegate.HandleClickCastle);
		heartIndicator.button.onClick.AddListener(headerDelegate.HandleClickHeart);
		eraButton.onClick.AddListener(headerDelegate.HandleClickEra);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public bool IsVisible()
	{
		// activeSelf reads this object's own flag, so it is true even while a parent is inactive.
		return gameObject.activeSelf;
	}

	void Update()
	{
		// Before Setup has run there is no delegate to tick.
		if (headerDelegate != null) {
			headerDelegate.Update();
		}
		if (coinBumpAnimator.isAnimating) {
			// Only x and y are scaled; z stays at 1.
			coinIndicator.countText.transform.localScale = new Vector3(coinBumpAnimator.value, coinBumpAnimator.value, 1);
		}
	}
}
