/*
 * Shows the previous and newly reached coin sprites from the art design's coin list, clamping the
 * static coinRank to the last coin before indexing.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewCoinPopupView : StaticPopupView
{
	public static int coinRank = 0;

	public Image oldCoin;
	public Image newCoin;
	
	public override void Initialize()
	{
		int coinCount = GameDesign.design.artDesign.coins.Length;

		if (coinRank >= coinCount)
		{
			coinRank = coinCount - 1;
		}

		oldCoin.sprite = GameDesign.design.artDesign.coins[coinRank - 1];
		newCoin.sprite = GameDesign.design.artDesign.coins[coinRank];
	}
}
