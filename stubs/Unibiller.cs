// Stand-in for the Unibill in-app purchase SDK (Unibiller): no store; it reports ready, and a purchase never completes.
using System;
using System.Collections.Generic;

public class PurchasableItem {
	public string localizedPriceString = "";	// no store price: ShopSheet falls back to its own
}

public static class Unibiller {
	static readonly Dictionary<string, int> _purchases = new Dictionary<string, int>();

	public static event Action<bool> onBillerReady;

	public static void Initialise() {
		if (onBillerReady != null) onBillerReady(true);
	}

	public static PurchasableItem GetPurchasableItemById(string id) { return new PurchasableItem(); }

	public static int GetPurchaseCount(string id) {
		int n;
		return _purchases.TryGetValue(id, out n) ? n : 0;
	}

	public static void initiatePurchase(string id, string developerPayload) { }
	public static void restoreTransactions() { }

	// Test-only: the only way a purchase happens.
	public static void TestRecordPurchase(string id) { _purchases[id] = GetPurchaseCount(id) + 1; }
}
