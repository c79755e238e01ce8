/*
 * Defines the real-money gem packs and the gem-priced premium products, and drives purchases of
 * both. Init builds the pack table with fallback prices and builds premium products from
 * GameDesign data. It then registers the store IDs with Unity IAP and calls onInit without waiting
 * for the store. A real-money buy starts in BuyIAP; the store then calls ProcessPurchase, which
 * validates the receipt locally, sends it to the server and confirms the transaction in the server
 * callback. Gem purchases stay local: BuyPremiumProduct spends gems, runs the reward and reprices
 * through RecalculatePremiumProductCosts.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using PRISAREN.API;
using UnityEngine;
using System;
using System.Linq;

public class IAPModel
{
	public string id;
	public string name;
	public decimal cost;
	public string costString;

	public Reward reward;

	public Sprite sprite;
}

public class PremiumProductModel
{
	public string id;
	public string name;
	public int gemCost;
	/// <summary>
	/// The price actually charged. It is 0 until RecalculatePremiumProductCosts runs and sets it
	/// from gemCost and the player's purchase history.
	/// </summary>
	public int actualGemCost;

	public Reward reward;

	public string bannerText;

	/// <summary>
	/// Example: a TimewarpReward with multiplier 1 gives "1 day profits" and 3 gives "3 days
	/// profits". Reward types not checked here give null.
	/// </summary>
	public string GetDescription(WorldState state)
	{
		if (reward is TimewarpReward)
		{
			int days = ((TimewarpReward)reward).multiplier;
			return days + " day" + (days == 1 ? "" : "s") + " profits";
		}
		else if (reward is PermanentMultiplierReward)
		{
			return "Permanent multiplier";
		}
		else if (reward is ClaimAngelReward)
		{
			return "Claim science points";
		}
		return null;
	}

	public string GetResult(WorldState state)
	{
		if (reward is TimewarpReward)
		{
			int days = ((TimewarpReward)reward).multiplier;
			// days * 24 * 3600 * 1000L is the warp length in milliseconds, e.g. 1 day is
			// 86,400,000. The first products are int, and only the last step widens to long.
			BigInteger coins = state.economy.EstimateEarning(days * 24 * 3600 * 1000L);
			return "You got " + coins.ToPrettyCoinString() + " coins!";
		}
		else if (reward is PermanentMultiplierReward)
		{
			return "You will now earn x" + ((PermanentMultiplierReward)reward).multiplier + " more coins!";
		}
		else if (reward is ClaimAngelReward)
		{
			BigInteger angels = state.economy.extraAngels.Value;
			// Singular text only when the value is exactly 1.
			return "You earned " + angels.ToPrettyString() + (angels == 1 ? " science point!" : " science points!");
		}
		return null;
	}
}

public class IAPManager : BaseManager, IStoreListener
{
	public static string productIdStarter = "com.runanempire.starter";
	public static string productIdHandfulOfGems = "com.runanempire.handful";
	public static string productIdPileOfGems = "com.runanempire.pile";
	public static string productIdSackOfGems = "com.runanempire.sack";
	public static string productIdChestOfGems = "com.runanempire.chest";
	public static string productIdVaultOfGems = "com.runanempire.vault";
	public static string productIdMountainOfGems = "com.runanempire.mountain";

	public static string premiumTimewarp1 = "timewarp1";
	public static string premiumTimewarp2 = "timewarp2";
	public static string premiumTimewarp3 = "timewarp3";
	public static string premiumProfitMultiplier1 = "profit_multiplier1";
	public static string premiumProfitMultiplier2 = "profit_multiplier2";
	public static string premiumProfitMultiplier3 = "profit_multipler3";
	public static string premiumClaimScience = "claim_science";

	private static IStoreController storeController;
	private static IExtensionProvider storeExtensionProvider;

	public static Dictionary<string, IAPModel> IAPs;
	public static Dictionary<string, PremiumProductModel> premiumProducts;

	public override void Init(Action onInit)
	{
		var dict = new Dictionary<string, IAPModel>();
		// These decimal costs are fallback prices. OnInitialized replaces cost and sets costString
		// from the store, so costString is null until then.
		dict.Add(productIdStarter, new IAPModel { id = productIdStarter, name = "Starter Pack", cost = new decimal(3.99), reward = new PremiumAndMultiplierReward(1150, 3), sprite = PrefabStore.store.starterPack });
		dict.Add(productIdHandfulOfGems, new IAPModel { id = productIdHandfulOfGems, name = "Handful Of Gems", cost = new decimal(4.99), reward = new PremiumReward(550), sprite = PrefabStore.store.handfulOfGems });
		dict.Add(productIdPileOfGems, new IAPModel { id = productIdPileOfGems, name = "Pile Of Gems", cost = new decimal(9.99), reward = new PremiumReward(1150), sprite = PrefabStore.store.pileOfGems });
		dict.Add(productIdSackOfGems, new IAPModel { id = productIdSackOfGems, name = "Sack Of Gems", cost = new decimal(20.99), reward = new PremiumReward(2400), sprite = PrefabStore.store.sackOfGems });
		dict.Add(productIdChestOfGems, new IAPModel { id = productIdChestOfGems, name = "Chest Of Gems", cost = new decimal(54.99), reward = new PremiumReward(6250), sprite = PrefabStore.store.chestOfGems });
		dict.Add(productIdVaultOfGems, new IAPModel { id = productIdVaultOfGems, name = "Vault Of Gems", cost = new decimal(109.99), reward = new PremiumReward(13000), sprite = PrefabStore.store.vaultOfGems });
		IAPs = dict;

		premiumProducts = new Dictionary<string, PremiumProductModel>();
		// Only BREAKTHROUGH, PERMANENT_MULTIPLIER and TIME_WARP map to rewards. Any other type is
		// logged and the product left out, and a repeated id overwrites the earlier entry.
		foreach (var s in GameDesign.design.IAPs.premiumProducts)
		{
			Reward reward = null;

			if (s.type == RewardType.BREAKTHROUGH)
			{
				reward = new ClaimAngelReward();
			}
			else if (s.type == RewardType.PERMANENT_MULTIPLIER)
			{
				// The design's stat is cast to int for the multiplier or the day count.
				reward = new PermanentMultiplierReward((int)s.stat);
			}
			else if (s.type == RewardType.TIME_WARP)
			{
				reward = new TimewarpReward((int)s.stat);
			}
			else
			{
				Debug.LogError("[IAPManager] Reward type is not handled=" + s.type);
			}
			
			if (reward != null)
			{
				premiumProducts[s.id] = new PremiumProductModel 
				{ 
					id = s.id, 
					name = s.name, 
					gemCost = s.gemCost, 
					reward = reward,
					bannerText = s.bannerText,
				};
			}
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		builder.AddProduct(productIdHandfulOfGems, ProductType.Consumable);
		builder.AddProduct(productIdPileOfGems, ProductType.Consumable);
		builder.AddProduct(productIdSackOfGems, ProductType.Consumable);
		builder.AddProduct(productIdChestOfGems, ProductType.Consumable);
		builder.AddProduct(productIdVaultOfGems, ProductType.Consumable);
		builder.AddProduct(productIdMountainOfGems, ProductType.Consumable);
		builder.AddProduct(productIdStarter, ProductType.Consumable);

		// Store setup finishes asynchronously in OnInitialized, while onInit fires right away, so
		// purchase paths must check IsInitialized.
		UnityPurchasing.Initialize(this, builder);
	
		onInit();
	}

	void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		storeController = controller;
		storeExtensionProvider = extensions;

		foreach (var v in IAPs.Values)
		{
			// Packs the store does not know keep their fallback cost and a null costString.
			var product = storeController.products.WithID(v.id);
			if (product != null)
			{
				v.cost = product.metadata.localizedPrice;
				v.costString = product.metadata.localizedPriceString;
				// Example: "4,99 €" becomes "4,99  euros": the sign is turned into a space and the
				// word is appended.
				if (v.costString != null && v.costString.Contains("€"))
				{
					v.costString = v.costString.Replace('€', ' ');
					v.costString += "euros";
				}
			}
			else
			{
				Debug.LogWarning("[IAPManager] IAP " + v.id + " (" + v.name + ") doesn't exist");
			}
		}
	}

	void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogError("[IAPManager] OnInitializeFailed InitializationFailureReason:" + error);
	}

	private bool IsInitialized()
	{
		// Both fields are set together in OnInitialized and stay null until the store has finished
		// setting up.
		return storeController != null && storeExtensionProvider != null;
	}

	public override void Update()
	{

	}

	public List<string> AvailableProducts()
	{
		// Reads storeController directly, so it needs the store to be initialized first.
		return new List<Product>(storeController.products.all).ConvertAll<string>(delegate (Product p) {
			return p.definition.id;
		});
	}

	public void BuyIAP(string productId)
	{

		
		// Blocked only when the IAP, debug and internal flags are all off.
		if (!Consts.USE_IAP && !Consts.DEBUG && !Consts.INTERNAL)
		{
			Debug.LogError("[IAPManager] IAP is not currently available");
			return;
		}
		
		if (!IsInitialized())
		{
			stateManager.worldState.PurchaseFailure("Store not initialized");
			return;
		}

		Product product = storeController.products.WithID(productId);

		if (product != null && product.availableToPurchase)
		{
			// Tracked when the purchase starts, before the store reports any outcome.
			Analytics.Track("IAP", new Dictionary<string, object>
			{ 
				{ "ID", productId } 
			});

			storeController.InitiatePurchase(product);
		}
		else
		{
			stateManager.worldState.PurchaseFailure("Unknown product");
		}
	}

	public void BuyPremiumProduct(string premiumProductId)
	{
		premiumProducts.TryGetValue(premiumProductId, out PremiumProductModel product);

		if (product == null)
		{
			Debug.LogError("[IAPManager] Premium product doesn't exist");
			return;
		}

		// The check uses actualGemCost, not gemCost, so the price scaled by
		// RecalculatePremiumProductCosts is what gets charged.
		if (product.actualGemCost > stateManager.currentPlayer.premium)
		{
			Debug.LogError("[IAPManager] Insufficient gems");
			return;
		}

		stateManager.worldState.ConsumePremiumOfCurrentPlayer(product.actualGemCost);

		product.reward.Execute(stateManager.worldState);

		if (product.reward is PermanentMultiplierReward)
		{
			currentPlayer.multiplierBoughtCount++;
		}

		if (currentPlayer.premiumItems == null) currentPlayer.premiumItems = new List<string>();
		currentPlayer.premiumItems.Add(premiumProductId);

		// Runs after the id is added to premiumItems, so the next price already counts this
		// purchase.
		RecalculatePremiumProductCosts();

		Analytics.Track("Shop_Item_Bought", new Dictionary<string, object>
		{
			{ "item", premiumProductId }
		});
	}

	public void RecalculatePremiumProductCosts()
	{
		foreach (var product in premiumProducts.Values)
		{
			if (product.reward is PermanentMultiplierReward)
			{
				int itemCountBought = currentPlayer.premiumItems == null ? 0 : currentPlayer.premiumItems.Count(p => p == product.id);
				// Each earlier purchase of the same id raises the price by 25%, compounding.
				// Example: gemCost 100 bought twice gives 100 * 1.5625 = 156.25, which the int
				// cast truncates to 156.
				float actual = itemCountBought == 0 ? 1 : Mathf.Pow(1.25f, itemCountBought);
				product.actualGemCost = (int) (product.gemCost * actual);
			}
			else
			{
				product.actualGemCost = product.gemCost;
			}
		}
	}
	
	PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args)
	{
		// Returning Complete tells the store the transaction is finished, so it is not delivered
		// again.
		if (!IAPs.TryGetValue(args.purchasedProduct.definition.id, out IAPModel model))
		{
			stateManager.worldState.PurchaseFailure("Unrecognized product");
			return PurchaseProcessingResult.Complete;
		}

		// Both callbacks confirm the pending purchase, so the store transaction closes once the
		// server answers either way. Only the success path grants the pack, through
		// PurchaseSuccess.
		var success = new System.Action(delegate
		{
			storeController.ConfirmPendingPurchase(args.purchasedProduct);
			stateManager.worldState.PurchaseSuccess(model);
		});
		System.Action<APIError> failure = delegate(APIError error)
		{
			storeController.ConfirmPendingPurchase(args.purchasedProduct);
			stateManager.worldState.PurchaseFailure("Unrecognized product");
		};

		// Checks the receipt signature locally against the Google Play and Apple tangle data and
		// this app's identifier before anything is sent to the server.
		CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

		try
		{
			var result = validator.Validate(args.purchasedProduct.receipt);
			foreach (IPurchaseReceipt productReceipt in result)
			{
				if (productReceipt is GooglePlayReceipt)
				{
					var googleReceipt = productReceipt as GooglePlayReceipt;

					// Sends the purchase token to the server together with the model's price as a
					// float, its price text and the local time as a string.
					var r = new GooglePlayPurchaseResource("com.solronor.runanempire", args.purchasedProduct.definition.id, googleReceipt.purchaseToken, (float) model.cost, model.costString, System.DateTime.Now.ToString());
					r.Save(mainManager, success, failure);
				}

				if (productReceipt is AppleInAppPurchaseReceipt)
                {
                    // The Apple branch sends the Payload field of the raw receipt JSON rather than
                    // the parsed receipt.
                    var payload = JsonUtility.FromJson<IosReceipt>(args.purchasedProduct.receipt).Payload;

					var r = new ItunesPurchaseResource(payload, (float)model.cost, model.costString, System.DateTime.Now.ToString());
					r.Save(mainManager, success, failure);
				}
			}
		}
		catch (IAPSecurityException)
		{
			// A receipt that fails validation is reported and completed, so it is neither granted
			// nor redelivered.
			stateManager.worldState.PurchaseFailure("Unrecognized product");
			return PurchaseProcessingResult.Complete;
		}

		// Pending keeps the transaction open until a server callback calls ConfirmPendingPurchase.
		return PurchaseProcessingResult.Pending;
	}

	void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		stateManager.worldState.PurchaseFailure(failureReason.ToString());
	}

	[Serializable]
	private class IosReceipt
	{
		/// <summary>
		/// JsonUtility fills this field by name from the receipt JSON, so the field name must stay
		/// Payload.
		/// </summary>
		public string Payload;
	}
}
