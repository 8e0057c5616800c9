// Stand-in for the Heyzap ad service's Unity plug-in: not its code and not rebuilt. It shows no
// ad and contacts nothing; it logs what it is asked. An incentivized ad is available after Fetch
// until it is shown.
using UnityEngine;

namespace Heyzap {
	public static class HeyzapAds {
		public const int FLAG_NO_OPTIONS = 0;

		public static void Start(string publisherID, int options) {
			Debug.Log("Heyzap stand-in: Start(" + publisherID + ", " + options + ")");
		}
	}

	public static class HZIncentivizedAd {
		static bool fetched;

		public static void Fetch() {
			fetched = true;
			Debug.Log("Heyzap stand-in: incentivized ad fetched");
		}

		public static bool IsAvailable() {
			return fetched;
		}

		public static void Show() {
			Debug.Log("Heyzap stand-in: incentivized ad shown" + (fetched ? string.Empty : " (none fetched)"));
			fetched = false;
		}
	}

	public static class HZInterstitialAd {
		public static void Show() {
			Debug.Log("Heyzap stand-in: interstitial ad shown");
		}
	}
}
