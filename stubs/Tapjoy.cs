// Stand-in for the Tapjoy offer SDK (TapjoyUnity): no offers, videos or currency; requests always fail.
using System;

namespace TapjoyUnity {
	public static class Tapjoy {
		public static event Action<string, int> OnEarnedCurrency;
		public static event Action<string, int> OnGetCurrencyBalanceResponse;
		public static event Action<string> OnGetCurrencyBalanceResponseFailure;
		public static event Action OnVideoStart;
		public static event Action OnVideoComplete;
		public static event Action<int> OnViewDidClose;
		public static event Action<string> OnOffersResponseFailure;

		public static string UserID { get; private set; }
		public static int UserLevel { get; private set; }

		public static void SetUserID(string id) { UserID = id; }
		public static void SetUserLevel(int level) { UserLevel = level; }
		public static void ShowOffers() {
			if (OnOffersResponseFailure != null) OnOffersResponseFailure("Not available");
		}

		public static void GetCurrencyBalance() {
			if (OnGetCurrencyBalanceResponseFailure != null) OnGetCurrencyBalanceResponseFailure("Not available");
		}

		// Test-only: the only way a balance appears.
		public static void TestSetCurrencyBalance(string currencyName, int amount) {
			if (OnGetCurrencyBalanceResponse != null) OnGetCurrencyBalanceResponse(currencyName, amount);
		}
	}

	public class TJActionRequest { }

	public class TJPlacement {
		public static event Action<TJPlacement> OnRequestSuccess;
		public static event Action<TJPlacement, string> OnRequestFailure;
		public static event Action<TJPlacement> OnContentReady;
		public static event Action<TJPlacement> OnContentShow;
		public static event Action<TJPlacement> OnContentDismiss;
		public static event Action<TJPlacement, TJActionRequest, string, int> OnRewardRequest;

		/// <summary>
		/// The placement name is ignored in this stub, unlike the Tapjoy SDK, where it names the
		/// placement whose content is requested and shown.
		/// </summary>
		public static TJPlacement CreatePlacement(string name) { return new TJPlacement(); }
		public bool IsContentAvailable() { return false; }
		public bool IsContentReady() { return false; }
		public void ShowContent() { }

		// Fails a moment later (the caller updates its button after the call).
		public void RequestContent() {
			vp_Timer.In(0.1f, () => { if (OnRequestFailure != null) OnRequestFailure(this, "No content available"); });
		}
	}
}
