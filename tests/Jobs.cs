/*
 * Each fact or theory runs twice. Its call in the default load goes through RunFresh, which
 * reloads this assembly with Game and example into a new FreshGame context and invokes the same
 * method there by name, passing the theory's arguments. Only that inner call gets past RunFresh.
 * The inner call may seed state through Bridge and GameData, builds the example scene with Start,
 * and drives it with Engine.Frames, Engine.Send and Engine.Release. It then asserts on the prefs,
 * the game's singletons, what Bridge recorded and the console text captured in output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using AlleTro;
using Purchases;
using UnityEngine;
using Xunit;

// Each test runs in a fresh load of the game, so that its static state (the prefs, the stand-ins,
// the billing listeners) starts anew; the scene is the example's own.
public class Jobs
{
	/// <summary>
	/// Load binds only the Game and example names to their files in the output folder. Returning
	/// null for any other name lets the default context supply that assembly, so it is shared with
	/// the outer load.
	/// </summary>
	class FreshGame : AssemblyLoadContext
	{
		public FreshGame() : base("fresh game") { }
		protected override Assembly Load(AssemblyName name)
		{
			return name.Name == "Game" || name.Name == "example" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
		}
	}

	// True where the test has just run in a fresh load, and so ends here
	static bool RunFresh(object[] args = null, [CallerMemberName] string test = null)
	{
		// The context name is the marker telling the inner run from the outer one, so it must
		// equal the name FreshGame passes to its base constructor.
		if (AssemblyLoadContext.GetLoadContext(typeof(Jobs).Assembly).Name == "fresh game") return false;
		File.Delete(Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt"));
		// Loading this test assembly's own file by path gives a second copy of Jobs. Its
		// references to Game and example resolve through FreshGame.Load.
		Type jobs = new FreshGame().LoadFromAssemblyPath(typeof(Jobs).Assembly.Location).GetType("Jobs");
		// DoNotWrapExceptions makes a failed assertion inside surface as itself rather than as a
		// TargetInvocationException. args is a theory's data, or null for a fact.
		jobs.GetMethod(test).Invoke(Activator.CreateInstance(jobs), BindingFlags.DoNotWrapExceptions, null, args, null);
		return true;
	}

	StringWriter output = new StringWriter();

	void Start(int frames = 3)
	{
		// Console is process-wide, so from here on this instance's writer receives everything
		// Debug.Log prints.
		Console.SetOut(output);
		Program.BuildScene();
		// In the first frame each behaviour gets Start and then Update. A message posted during a
		// frame is only delivered in the next one, so the default of three frames leaves time for
		// answers to calls made at start.
		Engine.Frames(frames);
	}

	/// <summary>
	/// A plain substring search over all text written since Start or since the last clear of
	/// output's builder.
	/// </summary>
	bool Printed(string line) { return output.ToString().Contains(line); }

	static string Text(string term) { return Missions.instance.GetLanguageSource().GetTermTranslation(term); }

	// A returning player, past the tutorial
	static void Returning()
	{
		GameData.SaveHighScore(100);
		GameData.DisableFirstTimeUseBehaviourIfNecessary();
	}

	[Fact]
	public void Launching()
	{
		// In the default load this call does the whole test in a fresh load and returns. The lines
		// below run only inside that load.
		if (RunFresh()) return;
		Start();
		Assert.True(Printed("[AlleTro] addProduct " + AppEventHandler.NoAdsId) && Printed("[AlleTro] addProduct bucks_01") && Printed("[AlleTro] loadStore"));
		Assert.True(GameData.LoadPlayerConnected());
		Assert.Equal(1, GameData.LoadPlayerConnectionAttemps());
		Assert.True(Printed("StartSessionGoogleAnalytics"));
		Assert.True(Printed("AdMob request rewarded") && Printed("IncentivizedAdDisplayListener available save-me"));
		// Within the first three frames neither a premium ad nor the carousel may have been
		// created.
		Assert.False(Printed("AdMobAds.Create") || Printed("Carousel"));
		Engine.Send("OnApplicationPause", true);
		// Pausing schedules the notifications, and the first one must carry the text of
		// NOTIFICACIONES/NOTIFICACION_01.
		Assert.Equal(Text("NOTIFICACIONES/NOTIFICACION_01"), Bridge.Notifications[0].Value);
	}

	[Fact]
	public void PurchaseDelivered()
	{
		if (RunFresh()) return;
		Start();
		bool finished = false;
		AppEventHandler.Instance.OnTransactionFinished += ok => finished = ok;
		// Set beforehand so the assertion below can see that finishing the purchases cleared it.
		ShopCharacter.instance.buying = true;
		// All seven purchases are made in the same frame, covering a car, a skin, two packs, a
		// consumable, double coins and no ads.
		foreach (string id in new[] { "car_04", "skin_03", AppEventHandler.PackCarsId, AppEventHandler.PackBoostId, "coins_01", AppEventHandler.DoubleCoinsId, AppEventHandler.NoAdsId })
			Bridge.Buy(id);
		Engine.Frames(2);
		Assert.True(finished && !ShopCharacter.instance.buying);
		Assert.True(GameData.LoadUnlockCar(4) && GameData.LoadUnlockSkin(3));
		Assert.Equal(4, ShopCharacter.instance.car);
		Assert.Equal(3, ShopCharacter.instance.skin);
		// Buying PackCars must also unlock car 2.
		Assert.True(GameData.IsPackUnlocked("PackCars") && GameData.LoadUnlockCar(2));
		Assert.Equal(100, GameData.LoadBucks());
		Assert.Equal(5000, GameData.LoadCoins());
		// The consumables must no longer count as purchased in the store once delivered.
		Assert.False(Bridge.IsProductPurchased("coins_01") || Bridge.IsProductPurchased(AppEventHandler.PackBoostId));
		Assert.True(GameData.LoadCoinsx2() && GameData.LoadNoAds());
	}

	// Cancelled from Save Me: the offer again, no dialog; then each error code's dialog
	[Fact]
	public void PurchaseFails()
	{
		if (RunFresh()) return;
		Start();
		bool? finished = null;
		AppEventHandler.Instance.OnTransactionFinished += ok => finished = ok;
		GameData.SaveBuyingNutsFromSaveMe(true);
		ShopCharacter.instance.buying = true;
		Bridge.Buy("bucks_01", "BILLINGHELPERR_USER_CANCELLED");
		Engine.Frames(1);
		// A user cancel that started from Save Me must go back to the Save Me panel and clear the
		// flag, without any dialog.
		Assert.True(GUIController.instance.IsPanelSaveMe() && !GameData.LoadBuyingNutsFromSaveMe());
		Assert.False(ShopCharacter.instance.buying || finished.Value || Bridge.IsProductPurchased("bucks_01"));
		Assert.Null(Dialog.Open);
		// Pairs of billing error and expected TEXTOS term. The loop steps by two, so for example
		// BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE must open a dialog titled with TEXTO_37.
		string[] errors = { "BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE", "TEXTO_37", "BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED", "TEXTO_40", "BILLING_RESPONSE_RESULT_ERROR", "TEXTO_35" };
		for (int i = 0; i < errors.Length; i += 2)
		{
			Bridge.Buy("bucks_01", errors[i]);
			Engine.Frames(1);
			Assert.Equal(Text("TEXTOS/" + errors[i + 1]), Dialog.Open.Title);
		}
	}

	[Fact]
	public void ConsumptionFromSaveMeRevives()
	{
		if (RunFresh()) return;
		Start();
		// Sets up a dead player on the Save Me panel, with the purchase marked as coming from Save
		// Me.
		GameAttribute.gameAttribute.isPlaying = true;
		GameAttribute.gameAttribute.life = 0;
		GUIController.instance.panel = GUIController.Panel.SaveMe;
		GameData.SaveBuyingNutsFromSaveMe(true);
		Bridge.Buy("bucks_01");
		Engine.Frames(6);
		Assert.Equal(1, GameAttribute.gameAttribute.life);
		Assert.Equal(40, GameData.LoadBucks());
		// coins_01 was never bought in this test, so consuming it must open the generic error
		// dialog.
		Bridge.Consume("coins_01");
		Engine.Frames(1);
		Assert.Equal(Text("TEXTOS/TEXTO_35"), Dialog.Open.Title);
	}

	// Bought on another device, or refunded since: the store and the device disagree at start
	[Fact]
	public void RestoreAtStart()
	{
		if (RunFresh()) return;
		// These purchases happen before the scene exists, so the store already holds them when the
		// game first asks at start.
		foreach (string id in new[] { "car_04", AppEventHandler.PackIniId, AppEventHandler.PackBoostId, AppEventHandler.DoubleCoinsId })
			Bridge.Buy(id);
		Engine.Frames(1);
		// These local unlocks have no purchase behind them in the store.
		GameData.SaveUnlockSkin(3, true);
		GameData.SaveUnlockCar(5, true);
		GameData.SaveUnlockCarBox(5, true);
		GameData.SavePackUnlocked("PackCars", true);
		GameData.SaveUnlockCar(1, true);
		GameData.SaveUnlockCar(2, true);
		GameData.SaveUnlockCarBox(2, true);
		Start(4);
		// Store purchases are restored, while local unlocks are kept only where the box flag was
		// also saved. Cars 5 and 2 stay, but skin 3, car 1 and PackCars are taken back.
		Assert.True(GameData.LoadUnlockCar(4) && GameData.LoadCoinsx2());
		Assert.True(GameData.IsPackUnlocked("PackIni") && GameData.LoadUnlockSkin(1));
		Assert.Equal(0, GameData.LoadCoins());
		Assert.Equal(100, GameData.LoadBucks());
		Assert.False(GameData.LoadUnlockSkin(3));
		Assert.True(GameData.LoadUnlockCar(5) && GameData.LoadUnlockCar(2));
		Assert.False(GameData.IsPackUnlocked("PackCars") || GameData.LoadUnlockCar(1) || GameData.LoadUnlockCar(3));
	}

	[Fact]
	public void StoreUnreachable()
	{
		if (RunFresh()) return;
		// Set before Start so the store's first answer already lacks product details.
		Bridge.ProductDetailsAvailable = false;
		Start();
		Assert.Equal(Text("TEXTOS/TEXTO_42"), Dialog.Open.Title);
		Assert.Equal(Text("TEXTOS/TEXTO_43"), Dialog.Open.Message);
	}

	[Fact]
	public void SignIn()
	{
		if (RunFresh()) return;
		// A leaderboard request left pending from an earlier launch must be carried out once
		// signed in, and then cleared.
		GameData.SaveShowingLeaderboard(true);
		GameData.SaveHighScore(10000);
		Start();
		Assert.True(Printed("showLeaderboard leaderboard_best_distance") && !GameData.LoadShowingLeaderboard());
		// A high score of 10000 earns the slow and regular achievements, but fast_robber must not
		// even be reported.
		Assert.True(Bridge.Achievements["achievement_slow_robber"] && Bridge.Achievements["achievement_regular_robber"]);
		Assert.False(Bridge.Achievements.ContainsKey("achievement_fast_robber"));
	}

	// The first three launches try to sign in, or every launch once the player has been connected
	[Theory]
	[InlineData(2, false, true)]
	[InlineData(3, false, false)]
	[InlineData(3, true, true)]
	public void SignInAttempts(int attemps, bool connected, bool tried)
	{
		if (RunFresh(new object[] { attemps, connected, tried })) return;
		GameData.SavePlayerConnectionAttemps(attemps);
		GameData.SavePlayerConnected(connected);
		Start();
		Assert.Equal(tried, Printed("initGameCenterManager"));
		// Worked through the rows: with 2 saved attempts and not connected, sign-in is tried and
		// the count becomes 3; with 3 it is not tried and stays 3; with 3 and connected it is
		// tried and becomes 4.
		Assert.Equal(tried ? attemps + 1 : attemps, GameData.LoadPlayerConnectionAttemps());
	}

	[Fact]
	public void RemoteScoreIsBetter()
	{
		if (RunFresh()) return;
		// The leaderboard holds 5000 before launch, while Returning saves only 100 locally, so the
		// remote score must replace the local one.
		Bridge.reportScore(5000, AppEventHandlerData.Instance.LeaderboardId);
		Returning();
		Start();
		Assert.Equal(5000, GameData.LoadHighScore());
		Assert.Equal(5000, GUIController.instance.highScore);
	}

	[Fact]
	public void LocalScoreIsBetter()
	{
		if (RunFresh()) return;
		Bridge.reportScore(5000, AppEventHandlerData.Instance.LeaderboardId);
		GameData.SaveHighScore(9000);
		Start();
		// The better local score of 9000 must be pushed to the leaderboard.
		Assert.Equal(9000, Bridge.Scores[AppEventHandlerData.Instance.LeaderboardId]);
	}

	// Bought with coins here, or obtained on another device
	[Fact]
	public void AchievementsSync()
	{
		if (RunFresh()) return;
		// An achievement earned elsewhere must unlock car 1 locally, and the locally owned skin 1
		// must unlock its achievement.
		Bridge.UnlockAchievement("achievement_car_1");
		GameData.SaveUnlockSkin(1, true);
		Start(4);
		Assert.True(Bridge.Achievements["achievement_skin_1"] && GameData.LoadUnlockCar(1));
		// Car 2 has neither an achievement nor a local unlock, so it must stay locked on both
		// sides.
		Assert.False(Bridge.Achievements["achievement_car_2"] || GameData.LoadUnlockCar(2));
	}

	[Fact]
	public void PlayerDisconnected()
	{
		if (RunFresh()) return;
		Start();
		Bridge.SignOut();
		// A sign-out reported by the plugin must clear the saved connected flag.
		Engine.Frames(1);
		Assert.False(GameData.LoadPlayerConnected());
	}

	[Fact]
	public void PauseAndResume()
	{
		if (RunFresh()) return;
		Start();
		bool active = false;
		AppEventHandler.Instance.OnApplicationDidBecameActive += () => active = true;
		GameAttribute.gameAttribute.isPlaying = true;
		Engine.Send("OnApplicationPause", true);
		Assert.True(Printed("PlayerPrefs.Save") && SoundManager.Instance.paused && GameAttribute.gameAttribute.suspended);
		// Pausing must save prefs, pause sound, suspend the game and schedule seven notifications.
		Assert.Equal(7, Bridge.Notifications.Count);
		Engine.Send("OnApplicationPause", false);
		// Resuming clears every scheduled notification and raises OnApplicationDidBecameActive.
		Assert.True(Bridge.Notifications.Count == 0 && !SoundManager.Instance.paused && !GameAttribute.gameAttribute.suspended && active);
		Assert.True(GUIController.instance.IsResuming());
		// At 1/30 s a frame, 100 frames are about 3.3 s, so the resume countdown and the pause
		// must both be over by then.
		Engine.Frames(100);
		Assert.False(GameAttribute.gameAttribute.pause || GUIController.instance.IsResuming());
	}

	// A box every three hours, three a day; the free-gift notification waits for the next one
	[Fact]
	public void FreeBoxes()
	{
		if (RunFresh()) return;
		Start();
		ShopCharacter shop = ShopCharacter.instance;
		shop.UseFreeBox();
		Assert.False(shop.IsFreeBoxAvailable() || shop.MaxFreeBoxes());
		// The next box comes three hours after use, with five seconds allowed for the time that
		// passes during the test.
		Assert.InRange(shop.GetNextFreeBoxTime(), DateTime.UtcNow.AddHours(3).AddSeconds(-5), DateTime.UtcNow.AddHours(3));
		// The daily count resets at the next UTC midnight.
		Assert.Equal(DateTime.UtcNow.Date.AddDays(1), shop.GetNextFreeBoxResetTime());
		int toReset = (int)(shop.GetNextFreeBoxResetTime() - DateTime.UtcNow).TotalSeconds;
		Engine.Send("OnApplicationPause", true);
		// The notification waits for whichever comes first, the next box or the reset. At 22:30
		// UTC, toReset is 5400 s, below 10800, so about 5400 is expected.
		Assert.InRange(Bridge.Notifications.Last().Key, Math.Min(3 * 3600, toReset) - 5, Math.Min(3 * 3600, toReset));
		for (int box = 2; box <= 3; box++)
		{
			// Back-dating the last box by three hours makes the next one available at once.
			GameData.SaveLastFreeBox(DateTime.UtcNow.AddHours(-3));
			shop.UseFreeBox();
		}
		Assert.True(shop.MaxFreeBoxes() && !shop.IsFreeBoxAvailable());
		Engine.Send("OnApplicationPause", false);
		// Resuming clears the notifications and pausing again schedules them from the new state.
		// With all three boxes used, the last one is the free gift at the reset time.
		Engine.Send("OnApplicationPause", true);
		Assert.Equal(Text("NOTIFICACIONES/FREE_GIFT"), Bridge.Notifications.Last().Value.Trim('⛽', ' '));
		Assert.InRange(Bridge.Notifications.Last().Key, toReset - 5, toReset);
	}

	[Fact]
	public void FocusBackOnTheMenuShowsThePromotion()
	{
		if (RunFresh()) return;
		Returning();
		// 170 frames are about 5.7 s on the menu before focus returns, and 40 more frames are
		// about 1.3 s.
		Start(170);
		Engine.Send("OnApplicationFocus", true);
		Engine.Frames(40);
		Assert.True(Printed("AdMob show interstitial application-did-become-active"));
	}

	[Fact]
	public void MainMenuInterstitial()
	{
		if (RunFresh()) return;
		Returning();
		Start();
		// The RateMe popup stays open for 1000 frames, about 33 s, and no interstitial may show
		// while it is up.
		GUIController.instance.popup = GUIController.Panel.RateMe;
		Engine.Frames(1000);
		GUIController.instance.popup = GUIController.Panel.None;
		Engine.Frames(600);
		AppEventHandler.ResetAdvertisingTimer();
		Engine.Frames(600);
		// 600 frames after the timer reset, which is 20 s, is too early. 305 more frames bring it
		// to about 30.2 s, by which point the ad must have shown.
		Assert.False(Printed("interstitial main-menu"));
		Engine.Frames(305);
		Assert.True(Printed("AdMob show interstitial main-menu"));
		// With no-ads saved, another 1000 frames must show nothing.
		GameData.SaveNoAds(true);
		output.GetStringBuilder().Clear();
		Engine.Frames(1000);
		Assert.False(Printed("interstitial main-menu"));
	}

	[Fact]
	public void AdMobEvents()
	{
		if (RunFresh()) return;
		Start(200);
		output.GetStringBuilder().Clear();
		// The requested interstitial must report its load within 160 frames, about 5.3 s.
		AdMobAd.Instance.interstitial.RequestAd();
		Engine.Frames(160);
		Assert.True(Printed("Anuncio a TRUE"));
		GameAttribute.gameAttribute.life = 0;
		GUIController.instance.panel = GUIController.Panel.SaveMe;
		// Each rewarded placement pays out its own reward: save-me revives, free-box grants a box
		// and free-coins adds 100 coins.
		AdMobAd.Instance.rewarded.Show("save-me");
		Engine.Frames(1);
		Assert.Equal(1, GameAttribute.gameAttribute.life);
		GUIController.instance.panel = GUIController.Panel.Ini;
		AdMobAd.Instance.rewarded.Show("free-box");
		Engine.Frames(1);
		Assert.Equal(1, GameData.LoadFreeBoxes(DateTime.UtcNow));
		GUIController.instance.panel = GUIController.Panel.Game;
		int coins = GameData.LoadCoins();
		AdMobAd.Instance.rewarded.Show("free-coins");
		Engine.Frames(1);
		Assert.Equal(coins + 100, GameData.LoadCoins());
		// Without an AdMob fill, showing the banner must fall back to Heyzap's banner.
		AdMobManager.Fill = false;
		GUIController.instance.ShowBanner();
		Engine.Frames(1);
		Assert.True(Printed("ShowHeyzapBannerAd"));
	}

	[Fact]
	public void HeyzapListeners()
	{
		if (RunFresh()) return;
		Start();
		GUIController.instance.panel = GUIController.Panel.Game;
		int coins = GameData.LoadCoins();
		Bridge.showHZAd("IncentivizedAdDisplayListener", "free-coins");
		Engine.Frames(1);
		Assert.True(SoundManager.Instance.paused);
		Assert.Equal(coins + 100, GameData.LoadCoins());
		output.GetStringBuilder().Clear();
		Engine.Frames(1);
		// One frame later sound resumes and another rewarded ad is fetched for the same placement.
		Assert.True(!SoundManager.Instance.paused && Printed("fetch IncentivizedAdDisplayListener free-coins"));
		GUIController.instance.panel = GUIController.Panel.SaveMe;
		// An incomplete view and then a failure on Save Me must offer Save Me again and open the
		// TEXTO_27 dialog.
		Bridge.HeyzapAnswer("IncentivizedAdDisplayListener", "incentivized_result_incomplete", "save-me");
		Bridge.HeyzapAnswer("IncentivizedAdDisplayListener", "failed", "save-me");
		Engine.Frames(1);
		Assert.True(Printed("Save Me offered again"));
		Assert.Equal(Text("TEXTOS/TEXTO_27"), Dialog.Open.Title);
	}

	[Fact]
	public void PremiumAdShownOnceLoaded()
	{
		if (RunFresh()) return;
		Returning();
		Start(200);
		// After 200 frames only the carousel is up. The premium ad shows within 20 more frames,
		// and sound must be paused for it and then resumed.
		Assert.True(Printed("Carousel shown") && !Printed("AdMobAds show"));
		Engine.Frames(20);
		Assert.True(Printed("AdMobAds show") && Printed("Sounds paused") && !SoundManager.Instance.paused);
		Assert.True(Printed("AdMobAds destroy"));
	}

	[Fact]
	public void PremiumAdFailedGivesThePromotion()
	{
		if (RunFresh()) return;
		Returning();
		AdMobManager.Fill = false;
		Start(230);
		// Without a fill the premium ad is destroyed unshown, and the main-menu interstitial takes
		// its place within 160 frames.
		Assert.True(Printed("AdMobAds destroy") && !Printed("AdMobAds show"));
		Engine.Frames(160);
		Assert.True(Printed("AdMob show interstitial main-menu"));
	}

	[Fact]
	public void BackKey()
	{
		if (RunFresh()) return;
		Start();
		bool quit = false;
		Application.quitting += () => quit = true;
		GameAttribute.gameAttribute.isPlaying = true;
		// Releasing Escape during play pauses the game and asks TEXTO_48. Declining must not quit.
		Engine.Release(KeyCode.Escape);
		Assert.True(GameAttribute.gameAttribute.pause);
		Assert.Equal(Text("TEXTOS/TEXTO_48"), Dialog.Open.Title);
		Dialog.Open.Complete(false);
		Assert.False(quit);
		Engine.Release(KeyCode.Escape);
		output.GetStringBuilder().Clear();
		// Accepting the second prompt must quit, save prefs and schedule the seven notifications.
		Dialog.Open.Complete(true);
		Assert.True(quit && Printed("PlayerPrefs.Save"));
		Assert.Equal(7, Bridge.Notifications.Count);
	}

	[Fact]
	public void StaticCallsOfOtherScripts()
	{
		if (RunFresh()) return;
		Start();
		Assert.Equal(AppEventHandler.player4Id, AppEventHandler.GetPlayerId(6));
		Assert.Equal("skin_03", AppEventHandler.GetSkinId(3));
		Assert.Equal(5, AppEventHandler.GetPlayerIndex(AppEventHandler.player3Id));
		Assert.Equal(-1, AppEventHandler.GetSkinIndex("car_04"));
		AppEventHandler.UpdateAddRaces();
		// UpdateAddRaces brings the count to 2 here, and RasetAddRaces returns it to 1.
		Assert.Equal(2, AppEventHandler.GetAddRaces());
		AppEventHandler.RasetAddRaces();
		Assert.Equal(1, AppEventHandler.GetAddRaces());
		Assert.True(AppEventHandler.IsPlayerGameCenterAuthenticated());
		Assert.False(AppEventHandler.FirstTimeNewVersion());
		// A saved bundle version of 0.9 makes this a first launch of a new version until
		// UpdateToNewVersion records the current one.
		GameData.SaveBundleVersion("0.9");
		Assert.True(AppEventHandler.FirstTimeNewVersion());
		AppEventHandler.UpdateToNewVersion();
		Assert.False(AppEventHandler.FirstTimeNewVersion());
	}
}
