// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad is ever ready; Show does nothing and never calls back.
using System;

namespace UnityEngine.Advertisements {
	public enum ShowResult { Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		public static bool IsReady(string zoneId) { return false; }
		public static void Show(string zoneId, ShowOptions options = null) { }
	}
}
