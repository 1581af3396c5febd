// Stand-in for the AlleTro native plugin bridge to Google Play billing and Play Games, Heyzap and AdMob ads,
// local notifications and Google Analytics. Nothing native: it keeps the store, the scores, the achievements,
// the notifications and the ads here, and answers the game through the engine's queue, as the plugin's
// messages do, in the next frame. The members marked "a test's call" play the player's or the network's part.
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;

public class AchievementInfo
{
	public string Id;
	public bool Obtained;
}

namespace AlleTro
{
	public static class Bridge
	{
		static HashSet<string> listened = new HashSet<string>(), heyzapListeners = new HashSet<string>(), fetched = new HashSet<string>();
		static HashSet<string> products = new HashSet<string>(), owned = new HashSet<string>();
		public static Dictionary<string, int> Scores = new Dictionary<string, int>();
		public static Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
		public static List<KeyValuePair<int, string>> Notifications = new List<KeyValuePair<int, string>>();
		public static int BadgeNumber;
		public static bool ProductDetailsAvailable = true; // false: a test plays a store that can't be reached

		public static event Action<bool> OnBillingConnected = delegate { }, OnRetrieveProductFinished = delegate { }, OnGameCenterAuth = delegate { };
		public static event Action<string, string, string, bool> OnTransactionComplete = delegate { };
		public static event Action<bool, string, string> OnProductConsumed = delegate { };
		public static event Action<bool, int> OnScoreLoaded = delegate { };
		public static event Action OnPlayerDisconnected = delegate { };
		public static event Action<List<AchievementInfo>> OnAchievementsLoaded = delegate { };
		public static event Action<string, string> InterstitialAdDisplayListenerDelegate = delegate { }, VideoAdDisplayListenerDelegate = delegate { }, IncentivizedAdDisplayListenerDelegate = delegate { };

		internal static void Log(string call) { Debug.Log("[AlleTro] " + call); }

		// The event reaches the game in the next frame, if it listens for it then
		static void Answer(string name, Action raise)
		{
			Engine.Post(() =>
			{
				if (!listened.Contains(name)) return;
				Log("-> " + name);
				raise();
			});
		}

		public static void addEventListener(string name) { listened.Add(name); }
		public static void removeEventListener(string name) { listened.Remove(name); }

		// Billing
		public static void addProduct(string id) { products.Add(id); Log("addProduct " + id); }
		public static void SubscribeInAppPurchases() { Log("SubscribeInAppPurchases"); }
		public static void loadStore() { Log("loadStore"); Answer("ON_BILLING_SETUP_FINISHED", () => OnBillingConnected(true)); }
		public static void RetrieveProducDetails()
		{
			bool ok = ProductDetailsAvailable;
			Log("RetrieveProducDetails of " + products.Count);
			Answer("ON_RETRIEVE_PRODUC_FINISHED", () => OnRetrieveProductFinished(ok));
		}
		public static bool IsProductPurchased(string id) { return owned.Contains(id); }
		public static void Consume(string id)
		{
			bool ok = owned.Remove(id);
			Log("Consume " + id);
			Answer("ON_PRODUCT_CONSUMED", () => OnProductConsumed(ok, id, ok ? "" : "BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED"));
		}
		// A test's call: the player buys the product, or the store answers the error code named
		public static void Buy(string id, string error = null)
		{
			if (error == null) owned.Add(id);
			Log("Buy " + id + " " + error);
			Answer("ON_PRODUCT_PURCHASED", () => OnTransactionComplete(error == null ? "PURCHASED" : "FAILED", id, error, error == null));
		}

		// Play Games
		public static void initGameCenterManager() { Log("initGameCenterManager"); Answer("GAME_CENTER_PLAYER_AUTHENTICATED", () => OnGameCenterAuth(true)); }
		// A test's call: the player signs out
		public static void SignOut() { Log("SignOut"); Answer("PLAYER_DISCONNECTED", () => OnPlayerDisconnected()); }
		public static void showLeaderboard(string id) { Log("showLeaderboard " + id); }
		public static void reportScore(int score, string id)
		{
			Log("reportScore " + score);
			if (!Scores.ContainsKey(id) || Scores[id] < score) Scores[id] = score;
		}
		public static void loadCurrentPlayerScore(string id)
		{
			int score;
			Scores.TryGetValue(id, out score);
			Log("loadCurrentPlayerScore " + id);
			Answer("GAME_CENTER_LEADERBOARD_SCORE_LOADED", () => OnScoreLoaded(true, score));
		}
		public static void RegisterAchievement(string id) { if (!Achievements.ContainsKey(id)) Achievements[id] = false; }
		public static void UnlockAchievement(string id) { Log("UnlockAchievement " + id); Achievements[id] = true; }
		public static void LoadAchievements()
		{
			List<AchievementInfo> list = new List<AchievementInfo>();
			foreach (KeyValuePair<string, bool> a in Achievements)
				list.Add(new AchievementInfo { Id = a.Key, Obtained = a.Value });
			Log("LoadAchievements");
			Answer("GAME_CENTER_ACHIEVEMENTS_LOADED", () => OnAchievementsLoaded(list));
		}

		// Notifications
		public static void RequestNotificationPermissions() { Log("RequestNotificationPermissions"); }
		public static void ScheduleNotification(int seconds, string text, bool sound, int badge)
		{
			Notifications.Add(new KeyValuePair<int, string>(seconds, text));
			Log("ScheduleNotification in " + seconds + " s: " + text);
		}
		public static void CancelAllLocalNotifications() { Notifications.Clear(); Log("CancelAllLocalNotifications"); }
		public static void ApplicationIconBadgeNumber(int number) { BadgeNumber = number; }

		// Google Analytics
		public static void StartSessionGoogleAnalytics(GoogleAnalyticsV3 tracker) { Log("StartSessionGoogleAnalytics"); }
		public static void logEventGoogleAnalytics(string category, string action, string label) { Log("logEvent " + category + "/" + action + "/" + label); }

		// Heyzap
		public static void startHeyzapAds(string publisherId, string flags) { Log("startHeyzapAds " + flags); }
		public static void setDisplayListenerHeyzapAds(string listener) { heyzapListeners.Add(listener); }
		public static void fetchHZInterstitialAd(string tag) { Fetch("InterstitialAdDisplayListener", tag); }
		public static void fetchHZVideoAd(string tag) { Fetch("VideoAdDisplayListener", tag); }
		public static void fetchHZIncentivizedAd(string tag) { Fetch("IncentivizedAdDisplayListener", tag); }
		static void Fetch(string listener, string tag)
		{
			fetched.Add(listener + tag);
			Log("fetch " + listener + " " + tag);
			HeyzapAnswer(listener, "available", tag);
		}
		// The other scripts' call, or a test's: shows a fetched ad, hidden in the frame after
		public static void showHZAd(string listener, string tag)
		{
			if (!fetched.Remove(listener + tag)) { HeyzapAnswer(listener, "failed", tag); return; }
			HeyzapAnswer(listener, "show", tag);
			if (listener == "IncentivizedAdDisplayListener") HeyzapAnswer(listener, "incentivized_result_complete", tag);
			Engine.Post(() => HeyzapAnswer(listener, "hide", tag));
		}
		// The ad network answers a listener set by the game (a test's call too, for a failed or an incomplete ad)
		public static void HeyzapAnswer(string listener, string state, string tag)
		{
			Engine.Post(() =>
			{
				if (!heyzapListeners.Contains(listener)) return;
				Log(listener + " " + state + " " + tag);
				if (listener == "InterstitialAdDisplayListener") InterstitialAdDisplayListenerDelegate(state, tag);
				else if (listener == "VideoAdDisplayListener") VideoAdDisplayListenerDelegate(state, tag);
				else IncentivizedAdDisplayListenerDelegate(state, tag);
			});
		}
	}

	// An AdMob ad unit; the game polls its events
	public class AdMobManager
	{
		public enum AdMobState { LOADED, REWARDED, FAILED }
		public static bool Fill = true; // false: a test plays a network with no ad to give

		string kind;
		Queue<AdMobState> events = new Queue<AdMobState>();

		public AdMobManager(string kind) { this.kind = kind; }
		public void RequestAd()
		{
			Bridge.Log("AdMob request " + kind);
			events.Enqueue(Fill ? AdMobState.LOADED : AdMobState.FAILED);
		}
		// The other scripts' call, or a test's: a rewarded ad watched to the end rewards
		public void Show(string tag)
		{
			Bridge.Log("AdMob show " + kind + " " + tag);
			if (kind == "rewarded") events.Enqueue(AdMobState.REWARDED);
		}
		public bool IsThereAdEvents() { return events.Count > 0; }
		public AdMobState NextAdEvent() { return events.Dequeue(); }
	}

	public class AdMobAd
	{
		public static readonly AdMobAd Instance = new AdMobAd();
		public AdMobManager interstitial, rewarded, banner;

		public void initInterstitial() { interstitial = new AdMobManager("interstitial"); }
		public void initRewarded() { rewarded = new AdMobManager("rewarded"); }
	}

	public static class AdMobCallRevolution
	{
		public static void showBanner()
		{
			if (AdMobAd.Instance.banner == null) AdMobAd.Instance.banner = new AdMobManager("banner");
			AdMobAd.Instance.banner.RequestAd();
		}
		public static void showInterstitial(string tag) { AdMobAd.Instance.interstitial.Show(tag); }
	}

	// The premium ad: loaded or failed, then opened and closed a frame later
	public class AdMobAds
	{
		public event EventHandler<EventArgs> OnAdLoaded = delegate { }, OnAdOpening = delegate { }, OnAdClosed = delegate { };
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad = delegate { };

		public static AdMobAds Create(string adUnit) { Bridge.Log("AdMobAds.Create " + adUnit); return new AdMobAds(); }
		public void requestAdmobAd()
		{
			Bridge.Log("AdMobAds request");
			bool fill = AdMobManager.Fill;
			Engine.Post(() =>
			{
				if (fill) OnAdLoaded(this, EventArgs.Empty);
				else OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
			});
		}
		public void showAdmobAd()
		{
			Bridge.Log("AdMobAds show");
			Engine.Post(() =>
			{
				OnAdOpening(this, EventArgs.Empty);
				Engine.Post(() => OnAdClosed(this, EventArgs.Empty));
			});
		}
		public void destroyAdMobAd() { Bridge.Log("AdMobAds destroy"); }
	}
}
