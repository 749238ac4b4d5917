// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): ad requests never fill.
using System;

namespace GoogleMobileAds.Api {
	public enum AdPosition { Top }
	public enum Gender { Male }

	public class AdSize {
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest {
		public class Builder {
			public Builder AddKeyword(string keyword) { return this; }
			public Builder AddExtra(string key, string value) { return this; }
			public Builder SetGender(Gender gender) { return this; }
			public Builder TagForChildDirectedTreatment(bool tag) { return this; }
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class BannerView {
		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<EventArgs> AdClosed;
		public BannerView(string adUnitId, AdSize size, AdPosition position) { }
		public void LoadAd(AdRequest request) { }
		public void Show() { }
		public void Hide() { }
		public void Destroy() { }
	}

	public class InterstitialAd {
		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<EventArgs> AdClosed;
		public event EventHandler<EventArgs> AdLeftApplication;
		public InterstitialAd(string adUnitId) { }
		public void LoadAd(AdRequest request) { }
		/// <summary>
		/// Always false in this stub, unlike the SDK, where it turns true once a requested ad has
		/// loaded.
		/// </summary>
		public bool IsLoaded() { return false; }
		public void Show() { }
		public void Destroy() { }
	}
}
