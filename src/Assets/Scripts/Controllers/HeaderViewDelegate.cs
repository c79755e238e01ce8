/*
 * Each observable feeds one header widget and each HandleClick method answers one button; the gem
 * indicator and the shop button both use HandleClickShop.
 */
using System;

// Implemented by HeaderController; HeaderView binds to these and ticks Update every frame.
public interface HeaderViewDelegate
{
	IObservable<bool> ShowScienceObservable();
	IObservable<bool> ShowGemObservable();
	IObservable<bool> ShowHeartObservable();
	IObservable<bool> ShowCastleObservable();
	IObservable<bool> ShowPlayerInfo();

	/// <summary>
	/// Pairs the coin amount with how the header should present the change.
	/// </summary>
	IObservable<Tuple<BigInteger, ResourceChangeType>> CoinObservable();
	IObservable<Tuple<int, ResourceChangeType>> PremiumObservable();
	IObservable<BigInteger> CoinPerLoopObservable();
	IObservable<BigInteger> ScienceObservable();
	IObservable<int> CastleCountObservable();
	IObservable<int> HeartObservable();
	/// <summary>
	/// Seconds remaining; HeaderView formats them with TimeSpan.FromSeconds and blanks the text at
	/// zero or below.
	/// </summary>
	IObservable<long> TimeUntilHeartObservable();
	IObservable<long> TimeUntilGemObservable();
	IObservable<bool> ShowGemCooldown();
	IObservable<string> EraObservable();
	IObservable<float> EraProgressObservable();
	IObservable<string> UsernameObservable();
	IObservable<bool> CoinEnabled();
	/// <summary>
	/// A false value shows the no-connectivity notice.
	/// </summary>
	IObservable<bool> Connectivity();

	void HandleClickSettings();
	void HandleClickCoin();
	void HandleClickRuns();
	void HandleClickScience();
	void HandleClickShop();
	void HandleClickCastle();
	void HandleClickHeart();
	void HandleClickEra();

	void Update();
}
