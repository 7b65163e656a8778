// Stand-in for Unibill 2.x (Outlinegames billing): no store; the biller is ready and every purchase fails (unpaid)
// unless a test calls UnibillTestHook.ApproveNextPurchase(). Events come on a later frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public enum UnibillState { SUCCESS }
public enum BillingPlatform { GooglePlay, AmazonAppstore }

public class PurchasableItem
{
	public string Id { get; private set; }
	public string name { get; set; }
	public decimal localizedPrice { get; set; }
	public decimal priceInLocalCurrency { get; set; }
	public string localizedPriceString { get; set; }
	public string localizedTitle { get; set; }
	public string isoCurrencySymbol { get; set; }

	internal PurchasableItem(string id, string title, decimal price)
	{
		Id = id;
		name = title;
		localizedTitle = title;
		localizedPrice = price;
		priceInLocalCurrency = price;
		isoCurrencySymbol = "USD";
		localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
	}
}

namespace Unibill
{
	public class PurchaseEvent
	{
		public PurchasableItem PurchasedItem { get; private set; }
		public string Receipt { get; private set; }

		internal PurchaseEvent(PurchasableItem item, string receipt)
		{
			PurchasedItem = item;
			Receipt = receipt;
		}
	}

	public class PurchaseFailedEvent
	{
		public PurchasableItem PurchasedItem { get; private set; }

		internal PurchaseFailedEvent(PurchasableItem item)
		{
			PurchasedItem = item;
		}
	}
}

// Test hook: the next Unibiller.initiatePurchase of a known item completes (with a receipt) instead of failing.
public static class UnibillTestHook
{
	public static void ApproveNextPurchase()
	{
		Unibiller.approveNext = true;
	}
}

public static class Unibiller
{
	// The inventory: the store ids and prices of the game's PriceList; the game prefixes ids with its bundle prefix.
	static readonly string[] ids = { "mass50", "mass100", "mass500", "acid100", "acid200", "acid1000" };
	static readonly decimal[] prices = { 0.99m, 1.99m, 3.99m, 0.99m, 1.99m, 8.99m };
	static readonly Dictionary<string, int> counts = new Dictionary<string, int>();
	static readonly Delegate[] listenersAtInit = new Delegate[4];
	internal static bool approveNext;

	public static event Action<UnibillState> onBillerReady;
	public static event Action<bool> onTransactionsRestored;
	public static event Action<Unibill.PurchaseFailedEvent> onPurchaseFailed;
	public static event Action<Unibill.PurchaseEvent> onPurchaseCompleteEvent;

	public static BillingPlatform BillingPlatform { get { return BillingPlatform.GooglePlay; } }

	// A new Initialise starts a fresh biller: listeners added before the previous Initialise (a previous scene's) are dropped.
	public static void Initialise()
	{
		onBillerReady = Fresh(onBillerReady, 0);
		onTransactionsRestored = Fresh(onTransactionsRestored, 1);
		onPurchaseFailed = Fresh(onPurchaseFailed, 2);
		onPurchaseCompleteEvent = Fresh(onPurchaseCompleteEvent, 3);
		Engine.Schedule(() => { if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS); });
	}

	static T Fresh<T>(T listeners, int slot) where T : Delegate
	{
		T fresh = (T)Delegate.Remove(listeners, listenersAtInit[slot]);
		listenersAtInit[slot] = fresh;
		return fresh;
	}

	public static void initiatePurchase(string purchasableId, string developerPayload = "")
	{
		PurchasableItem item = null;
		for (int i = 0; i < ids.Length; i++)
			if (purchasableId.EndsWith(ids[i]))
				item = new PurchasableItem(purchasableId, ids[i], prices[i]);
		bool approved = approveNext && item != null;
		approveNext = false;
		Debug.Log("Unibill: purchase of " + purchasableId + (approved ? " approved by the test" : " failed: no store, nothing paid"));
		Engine.Schedule(() => {
			if (approved)
			{
				counts[item.Id] = GetPurchaseCount(item) + 1;
				if (onPurchaseCompleteEvent != null)
					onPurchaseCompleteEvent(new Unibill.PurchaseEvent(item, "{\"productId\":\"" + item.Id + "\",\"orderId\":\"local." + counts[item.Id] + "\"}"));
			}
			else if (onPurchaseFailed != null)
				onPurchaseFailed(new Unibill.PurchaseFailedEvent(item ?? new PurchasableItem(purchasableId, purchasableId, 0m)));
		});
	}

	public static int GetPurchaseCount(PurchasableItem item)
	{
		int n;
		return counts.TryGetValue(item.Id, out n) ? n : 0;
	}
}
