using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The standard image for showing when the player is awarded or spending coins.
/// </summary>
public class CoinImage : Image
{
    /// <summary>
    /// Whether or not this image should use the larger version of the coin sprite.
    /// </summary>
    public bool large;

    /// <summary>
    /// Stores all of the instantiated coin images.
    /// </summary>
    public static List<CoinImage> allImages;
    /// <summary>
    /// Stores the current coin sprite for typical coin images.
    /// </summary>
    public static Sprite currentCoin;
    /// <summary>
    /// Stores the current coin sprite for the larger versions of coin images.
    /// </summary>
    public static Sprite currentLargeCoin;

    protected override void Start()
    {
        base.Start();
        // Initialize must have created allImages before any CoinImage starts, or this Add throws.
        allImages.Add(this);

        if (large)
        {
            this.sprite = currentLargeCoin;
        }
        else
        {
            this.sprite = currentCoin;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Guarded so an image destroyed before Initialize has run does not throw.
        if (allImages != null)
        {
            allImages.Remove(this);
        }
    }

    /// <summary>
    /// Setup the static variables and flags required by the Coin Images.
    /// </summary>
    /// <param name="reset">Whether or not to reset the static flags and variables.</param>
    public static void Initialize(bool reset)
    {
        if (allImages == null || reset)
        {
            // Resetting replaces the list. Images registered earlier are dropped and stop
            // following UpdateSprite.
            allImages = new List<CoinImage>();
            currentCoin = PrefabStore.store.coinIcon;
            currentLargeCoin = GameDesign.design.artDesign.largeCoins[0];
        }
    }

    /// <summary>
    /// Change the sprites of all Coin Images in the scene to a new ranking.
    /// </summary>
    /// <param name="coinRank">The rank to update the Coin Images to. Must be within the range of the GraphicsDesign sprite count.</param>
    public static void UpdateSprite(int coinRank)
    {
        Sprite[] sprites = GameDesign.design.artDesign.coins;
        Sprite[] largeSprites = GameDesign.design.artDesign.largeCoins;

        // Ranks past the end are clamped to the last sprite. With 5 sprites, rank 7 becomes 4.
        // Negative ranks are not clamped. largeCoins is indexed with the same rank, so it needs at
        // least as many entries as coins.
        if (coinRank >= sprites.Length)
        {
            coinRank = sprites.Length - 1;
        }

        currentCoin = sprites[coinRank];
        currentLargeCoin = largeSprites[coinRank];

        foreach (CoinImage image in allImages)
        {
            // Unity's null check skips images that are destroyed but still listed.
            if (image)
            {
                if (image.large)
                {
                    image.sprite = currentLargeCoin;
                }
                else
                {
                    image.sprite = currentCoin;
                }
            }
        }
    }
}
