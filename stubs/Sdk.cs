// Stand-ins for the SDK pieces outside the bridge: Google Mobile Ads' event args, the Google Analytics and
// OneAudience behaviours, Heyzap's banner manager and the localization plugin's LanguageSource.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdFailedToLoadEventArgs : EventArgs { public string Message; }
}

public class GoogleAnalyticsV3 : MonoBehaviour { }

public class OneAudienceUnity : MonoBehaviour
{
	public string appKey;
	public void init(string appKey) { this.appKey = appKey; Debug.Log("[OneAudience] init"); }
}

public static class HeyzapBannerAdsManager
{
	public static void ShowHeyzapBannerAd() { Debug.Log("[Heyzap] ShowHeyzapBannerAd"); }
}

// The project's terms, from its translation data (Translations.tsv: term, tab, text)
public class LanguageSource : MonoBehaviour
{
	Dictionary<string, string> terms;

	public string GetTermTranslation(string term)
	{
		if (terms == null)
		{
			terms = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Translations.tsv")))
			{
				string[] cells = line.Split('\t');
				terms[cells[0]] = cells[1];
			}
		}
		string text;
		terms.TryGetValue(term, out text);
		return text;
	}
}
