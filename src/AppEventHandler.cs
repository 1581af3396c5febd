/*
 * Acts as the app-wide hub for lifecycle, ads, sign-in, notifications and billing. Awake registers
 * the singleton, wires the native Bridge's sign-in, score and disconnect callbacks, and starts
 * billing setup. Start loads the notification texts and starts the interstitial, rewarded, banner
 * and premium ad flows. Ad readiness is kept in the anuncio flag: AdPrepared sets it five seconds
 * after an ad becomes available and NotifyAdShown clears it, so a focus regain shows a promotion
 * only when an ad is ready. Billing runs as a chain of callbacks (setup finished, then product
 * details retrieved), after which Update runs checkPendingPurchases once to match store ownership
 * with saved game data. Pausing or quitting saves data and schedules local notifications; resuming
 * cancels them and raises OnApplicationDidBecameActive.
 */
using UnityEngine;

using System.Collections;

using System.Collections.Generic;

using System;

using Purchases;

using GoogleMobileAds.Api;



public partial class AppEventHandler : MonoBehaviour

{

	/// <summary>
	/// Signature for listeners that run each time the app returns from pause;
	/// OnApplicationPause(false) raises it as its last step.
	/// </summary>
	public delegate void ApplicationDidBecameActive();

	/// <summary>
	/// Starts with an empty delegate, so it can be raised without a null check even when nobody has
	/// subscribed.
	/// </summary>
	public event ApplicationDidBecameActive OnApplicationDidBecameActive = delegate { };

	

	//Event for the MenuRubyCollider to know whether a purchase was successful and the currency must be updated

	public delegate void TransactionCompleteEventHandler(bool succeeded);

	/// <summary>
	/// Raised with true after OnTransactionComplete has applied a successful purchase, and with
	/// false after a failed one; the empty default keeps the call null-safe.
	/// </summary>
	public event TransactionCompleteEventHandler OnTransactionFinished = delegate { };

	/// <summary>
	/// Starts with an empty delegate, so invoking it never needs a null check.
	/// </summary>
	public System.Action OnPlayerMadeAPurchase = delegate { };



	//Stuff that doesn't change between versions, like Achievements, AchievementPoints...

	private static AppEventHandlerData appData;



	/// <summary>
	/// Paired by index with AchievementPoints: OnGameCenterAuth unlocks Achievements[i] when the
	/// saved high score reaches AchievementPoints[i], so both arrays must keep the same length and
	/// order.
	/// </summary>
	public static readonly string[] Achievements = new string[] {"achievement_slow_robber", 

		"achievement_regular_robber", "achievement_fast_robber", "achievement_faster_robber", 

		"achievement_the_fastest_robber"};

	/// <summary>
	/// Ascending score thresholds. For example, a high score of 150000 meets the first three
	/// entries (2500, 10000 and 100000), so the first three achievement ids are unlocked.
	/// </summary>
	public static readonly int[] AchievementPoints = {2500, 10000, 100000, 1000000, 2000000};

	//Notificaciones

	private readonly int[] NotificationsTime = { 172800, 432000 , 604800 , 1296000 , 2074000, 2592000, 5184000 };

	/// <summary>
	/// Filled in Start with seven translated texts, one for each NotificationsTime entry. It stays
	/// null until Start runs, which is why the pause handler checks it before scheduling anything.
	/// </summary>
	private string[] NotificationsText;

	/// <summary>
	/// Body of the free-gift notification, built in Start by putting the icon on both sides of a
	/// translated text.
	/// </summary>
	private string FreeGiftText;



	#region Plugin Links

	/// <summary>
	/// Computed in Awake from the runtime platform. It gates the native ad, notification and
	/// ad-event code, so runs on other platforms skip those calls.
	/// </summary>
	private bool isiOSorAndroid = false;

	#endregion



	// Ad Mob address

	private const string admobPremiumAdUnit = "ca-app-pub-0000000000000000/0000000000";	

	public static int RacesBetweenAds = 2; 

	/// <summary>
	/// Seconds of idle time on the start panel that Update adds up in totalTime before it shows a
	/// main-menu interstitial.
	/// </summary>
	public float TimeBetweenAds = 30;

	/// <summary>
	/// achievementsLoaded becomes true once OnAchievementsLoaded has finished matching the online
	/// achievements with local unlocks.
	/// </summary>
	private bool firstAppLauch = true, achievementsLoaded = false;

	/// <summary>
	/// Local copy of the persisted sign-in attempt count; HandleOnAdClosed reloads it from GameData
	/// before it checks the count against the limit.
	/// </summary>
	private int playerConnectionAttemps = 0;

	/// <summary>
	/// Automatic sign-in is attempted only while the saved count is below this limit, unless the
	/// player was connected before. Each check that passes increments the count, so with a limit of
	/// 3 the counts 0, 1 and 2 pass and the fourth check does not.
	/// </summary>
	private int maxConnectionAttemps = 3;

	/// <summary>
	/// Static, so ResetAdvertisingTimer can clear it without an instance. It is reset to zero
	/// whenever an interstitial or promotion is shown, so the idle timer starts over.
	/// </summary>
	static private float totalTime = 0;

	/// <summary>
	/// Race counter that starts at 1, grows through UpdateAddRaces, returns to 1 through
	/// RasetAddRaces and is read through GetAddRaces.
	/// </summary>
	static private int addRaces = 1;

	/// <summary>
	/// Set by the product-details callback and consumed by Update, so checkPendingPurchases runs
	/// once on the main loop for each successful retrieval.
	/// </summary>
	private bool checkPurchases = false;

	/// <summary>
	/// Assigned in Awake; if a second AppEventHandler wakes, it replaces the first one here.
	/// </summary>
	private static AppEventHandler instance;



	// ADS becomes

	private bool firstAd = true;

	/// <summary>
	/// Set when a focus regain schedules a promotion, so ShowPromotion uses the resume placement
	/// and analytics label instead of main-menu. ShowPromotion clears it after showing.
	/// </summary>
	private bool isAppDidBecomeActive;

	/// <summary>
	/// Ad-ready flag. AdPrepared sets it five seconds after an ad is loaded or available, and
	/// NotifyAdShown clears it. OnApplicationFocus shows a promotion only while it is true.
	/// </summary>
	private bool anuncio = false;

	/// <summary>
	/// Becomes true on the first successful sign-in; OnGameCenterAuth skips its setup work on later
	/// successes while this is true.
	/// </summary>
	public  bool isPlayerConnectedGooglePlay = false;

	/// <summary>
	/// Premium ad object, created in Start only on mobile when no-ads has not been bought and the
	/// tutorial is not active. Its four handlers are detached after it closes or fails to load.
	/// </summary>
	private AlleTro.AdMobAds admobAds;

	/// <summary>
	/// Static access to the instance that Awake assigned; it is null before Awake runs.
	/// </summary>
	public static AppEventHandler Instance{

		get{ return instance; }

	}

	/// <summary>
	/// Unity calls Awake before any Start, so instance and appData are set before other components'
	/// Start code and the static helpers below read them.
	/// </summary>
	void Awake()
    {

		instance = this;



		// Static data that FirstTimeNewVersion and UpdateToNewVersion read, so those static
		// methods depend on Awake having run.
		appData = AppEventHandlerData.Instance;



		InitIOS ();

		InitAndroid ();



		isiOSorAndroid = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;



		// Guarded by the static listnersAddedBilling flag, so a second AppEventHandler waking does
		// not register products or listeners again.
		InitBilling();



		// Finds the scene object by name; that object must exist and carry the component, or this
		// line throws.
		OneAudienceUnity oan = GameObject.Find("OneAudience").GetComponent<OneAudienceUnity>();

		oan.init("YOUR_ONEAUDIENCE_APP_KEY");

	}



    /// <summary>
    /// Called after the first successful sign-in. It registers every non-empty character and
    /// vehicle achievement id, asks the Bridge to load the player's achievements, and subscribes
    /// OnAchievementsLoaded to receive them.
    /// </summary>
    private void InitAchievements()
    {
        foreach (CharacterData c in Purchases.PurchasesManager.Instance.Characters) 
			if (!string.IsNullOrEmpty(c.AchievementId)) 
				AlleTro.Bridge.RegisterAchievement(c.AchievementId);

        foreach (VehicleData v in Purchases.PurchasesManager.Instance.Vehicles) 
			if (!string.IsNullOrEmpty(v.AchievementId)) 
				AlleTro.Bridge.RegisterAchievement(v.AchievementId);

        AlleTro.Bridge.LoadAchievements();

		AlleTro.Bridge.OnAchievementsLoaded += OnAchievementsLoaded;

		AlleTro.Bridge.addEventListener("GAME_CENTER_ACHIEVEMENTS_LOADED");

    }



	/// <summary>
	/// Matches the two sides for items not sold for real money. An item unlocked locally but not
	/// yet obtained online unlocks its achievement; an achievement obtained online for an item
	/// still locked locally unlocks the item. Items with no matching achievement are skipped. At
	/// the end it unsubscribes, so the sync runs once per InitAchievements call.
	/// </summary>
	private void OnAchievementsLoaded(List<AchievementInfo> achievementList)
	{
		for (int i = 0; i < Purchases.PurchasesManager.Instance.Characters.Length; i++)
		{
            if (Purchases.PurchasesManager.Instance.Characters[i].Currency != CurrencyType.RealMoney)
            {
                AchievementInfo a = getAchievement(Purchases.PurchasesManager.Instance.Characters[i].AchievementId, achievementList);
                if (a == null) continue;
                if (Purchases.PurchasesManager.Instance.Characters[i].IsUnlocked && !a.Obtained) 
                    AlleTro.Bridge.UnlockAchievement(a.Id);
                else if (!Purchases.PurchasesManager.Instance.Characters[i].IsUnlocked && a.Obtained) 
                    Purchases.PurchasesManager.Instance.UnlockCharacter(i,false,true);
            }
		}
        for (int i = 0; i < Purchases.PurchasesManager.Instance.Vehicles.Length; i++)
        {
            if (Purchases.PurchasesManager.Instance.Vehicles[i].Currency != CurrencyType.RealMoney)
            {
                AchievementInfo a = getAchievement(Purchases.PurchasesManager.Instance.Vehicles[i].AchievementId, achievementList);
                if (a == null) continue;
                if (Purchases.PurchasesManager.Instance.Vehicles[i].IsUnlocked && !a.Obtained) 
                    AlleTro.Bridge.UnlockAchievement(a.Id);
                else if (!Purchases.PurchasesManager.Instance.Vehicles[i].IsUnlocked && a.Obtained) 
                    Purchases.PurchasesManager.Instance.UnlockVehicle(i,false,true);
            }
        }
		achievementsLoaded = true;
		AlleTro.Bridge.removeEventListener("GAME_CENTER_ACHIEVEMENTS_LOADED");
		AlleTro.Bridge.OnAchievementsLoaded -= OnAchievementsLoaded;
	}



	/// <summary>
	/// Linear search by Id; List.Find returns null when nothing matches, and the callers skip those
	/// items.
	/// </summary>
	AchievementInfo getAchievement(string id, List<AchievementInfo> achievementList)
	{
		return achievementList.Find(achievement => achievement.Id == id);
	}

	

	// Use this for initialization

	void Start () {



		//NotificationsText

		TranslationsManager tM = TranslationsManager.Instance;

		// Seven slots to match the seven NotificationsTime entries; the pause and quit paths index
		// this array by NotificationsTime.Length, so both arrays must keep the same length.
		NotificationsText = new string[7];

		NotificationsText[0] = tM.GetTranslationWithFullId("NOTIFICACIONES/NOTIFICACION_01");

		NotificationsText[1] = tM.GetTranslationWithFullId("NOTIFICACIONES/NOTIFICACION_02");

		NotificationsText[2] = tM.GetTranslationWithFullId("NOTIFICACIONES/NOTIFICACION_03");

		NotificationsText[3] = tM.GetTranslationWithFullId("NOTIFICACIONES/NOTIFICACION_04");

		NotificationsText[4] = tM.GetTranslationWithFullId("NOTIFICACIONES/NOTIFICACION_05");

		NotificationsText[5] = tM.GetTranslationWithFullId("NOTIFICACIONES/NOTIFICACION_06");

		NotificationsText[6] = tM.GetTranslationWithFullId("NOTIFICACIONES/NOTIFICACION_07");



		string icon =  "⛽"; //\u26fd

		FreeGiftText = icon + " " + tM.GetTranslationWithFullId("NOTIFICACIONES/FREE_GIFT") + " " + icon;



		// Start analytics tracking session

		AlleTro.Bridge.StartSessionGoogleAnalytics(GetComponent<GoogleAnalyticsV3>());

		

		// AdMobAds stuff beccomes

		AlleTro.AdMobAd.Instance.initInterstitial ();

		AlleTro.AdMobAd.Instance.initRewarded ();

		// Starts loading right away. Update later drains their queued events: a loaded
		// interstitial arms anuncio, and a rewarded completion pays out the reward.
		AlleTro.AdMobAd.Instance.interstitial.RequestAd ();

		AlleTro.AdMobAd.Instance.rewarded.RequestAd ();



		// Everything in this block needs the native plugins, so it runs only on Android or iPhone.
		if (isiOSorAndroid) {



			// Automatic fetching is turned off, so each placement is fetched below and fetched
			// again by the display listeners after an ad hides.
			AlleTro.Bridge.startHeyzapAds ("YOUR_HEYZAP_PUBLISHER_ID", "FLAG_DISABLE_AUTOMATIC_FETCHING");



			// Registers the three listener names with the native side; the matching C# handlers
			// are subscribed right after.
			AlleTro.Bridge.setDisplayListenerHeyzapAds ("InterstitialAdDisplayListener");

			AlleTro.Bridge.setDisplayListenerHeyzapAds ("VideoAdDisplayListener");

			AlleTro.Bridge.setDisplayListenerHeyzapAds ("IncentivizedAdDisplayListener");



			AlleTro.Bridge.InterstitialAdDisplayListenerDelegate += InterstitialAdDisplayListener;

			AlleTro.Bridge.VideoAdDisplayListenerDelegate += VideoAdDisplayListener;

			AlleTro.Bridge.IncentivizedAdDisplayListenerDelegate += IncentivizedAdDisplayListener;

			

			// Placement tags fetched here must match the tags later passed to show calls and
			// returned to the listeners.
			AlleTro.Bridge.fetchHZInterstitialAd ("main-menu");

			AlleTro.Bridge.fetchHZInterstitialAd ("score-menu");

			AlleTro.Bridge.fetchHZIncentivizedAd ("free-coins");

			AlleTro.Bridge.fetchHZIncentivizedAd ("free-box");

			AlleTro.Bridge.fetchHZIncentivizedAd ("save-me");



			// The premium ad path is used only when no-ads is not owned and the tutorial is not
			// active. Its handlers are attached before DelayedShowCarousel requests the ad, so no
			// load event is missed.
			if (!GameData.LoadNoAds()  && !GameData.LoadTutorial()) { 

				admobAds = AlleTro.AdMobAds.Create(admobPremiumAdUnit);

				admobAds.OnAdClosed += HandleOnAdClosed;

				admobAds.OnAdFailedToLoad += HandleOnAdFailedLoaded;

				admobAds.OnAdOpening += HandleOnAdOpened;

				admobAds.OnAdLoaded += HandleOnAdLoaded;
				StartCoroutine(DelayedShowCarousel());

            }

			

			// Players who own no-ads get no premium ad, so sign-in is started here directly.
			// anuncio is cleared first, so the next focus regain waits for a fresh ad.
			if (isiOSorAndroid && GameData.LoadNoAds () && !isPlayerConnectedGooglePlay) {

				NotifyAdShown();

				AlleTro.Bridge.initGameCenterManager ();

			}

			

			// Clears notifications scheduled on the previous pause or quit and resets the icon
			// badge.
			AlleTro.Bridge.RequestNotificationPermissions();

			AlleTro.Bridge.CancelAllLocalNotifications();

            AlleTro.Bridge.ApplicationIconBadgeNumber(0);

        }

		GameData.DisableFirstTimeUseBehaviourIfNecessary ();

    }

    /// <summary>
    /// Waits until pattern loading is complete plus two seconds. Then it either lets the carousel
    /// decide whether to show, or, when there is no carousel, shows the banner and requests the
    /// premium ad at once. Both carousel callbacks end with the banner shown and the premium ad
    /// requested; the second callback, passed with a 5-second argument, also starts sign-in.
    /// </summary>
    private IEnumerator DelayedShowCarousel()
    {
        while (!PatternSystem.Instance.GetLoadingComplete())
            yield return null;

        yield return new WaitForSeconds(2);
        // FindObjectOfType returns null when the scene has no carousel, which leads to the else
        // branch.
        CarouselPromotionsViewController carouselView = FindObjectOfType<CarouselPromotionsViewController>();
		Camera cam = carouselView != null ? carouselView.transform.Find ("UI Root/CarouselView").GetComponent<Camera> () : null;
		if (cam != null)
			cam.enabled = false;
        if (carouselView != null)
        {
            cam.enabled = false;
            // The first callback receives whether the carousel was shown. Only when it was not
            // shown does this path show the banner and request the premium ad.
            carouselView.ShowIfMustShowOnStart((bool shown) =>
            {
				cam.enabled = true;
                if (!shown) // Si no hubo carrusel (SIEMPRE PARTE DEL PRINCIPIO), ha de mostrar banner y admob
                {
                    AlleTro.AdMobCallRevolution.showBanner();
					cam.enabled = false;
					admobAds.requestAdmobAd ();
				}
            },
            () =>
            {
				cam.enabled = false;
				AlleTro.Bridge.initGameCenterManager ();
				admobAds.requestAdmobAd ();
				AlleTro.AdMobCallRevolution.showBanner();
			}, 5f);
        }
        else
        {
            // No carousel in the scene: the banner and premium ad start right away.
            AlleTro.AdMobCallRevolution.showBanner();
			if (cam != null)
				cam.enabled = false;
			admobAds.requestAdmobAd ();
        }
    }
	



	void InitIOS()

	{

	}



	/// <summary>
	/// Subscribes the sign-in, score and disconnect callbacks, then attempts sign-in while the
	/// persisted attempt count allows it.
	/// </summary>
	void InitAndroid()

	{

        AlleTro.Bridge.addEventListener("GAME_CENTER_PLAYER_AUTHENTICATED");

        AlleTro.Bridge.addEventListener("GAME_CENTER_LEADERBOARD_SCORE_LOADED");

        AlleTro.Bridge.addEventListener("PLAYER_DISCONNECTED");

        AlleTro.Bridge.OnGameCenterAuth += OnGameCenterAuth;

		AlleTro.Bridge.OnScoreLoaded += OnScoreLoaded;

		AlleTro.Bridge.OnPlayerDisconnected += OnPlayerDisconnected;



		if(isPlayerConnectedGooglePlay)
		{
			Debug.Log("ADSBECOME InitAndroid");
			OnGameCenterAuth(true);
		}

		// The attempt count persists across launches; see maxConnectionAttemps for how the limit
		// works.
		int connectionAttemps = GameData.LoadPlayerConnectionAttemps ();

		if (GameData.LoadPlayerConnected() || connectionAttemps < maxConnectionAttemps) { // no es la primera vez que jugamos o tenemos menos de 3 intentos (maxConnectionAttemps)

			// The count is saved before sign-in starts, so an attempt counts even if no callback
			// ever arrives.
			connectionAttemps ++;

			GameData.SavePlayerConnectionAttemps (connectionAttemps);

			if (!isPlayerConnectedGooglePlay) {

				// Clears anuncio, so the next focus regain does not show a promotion until another
				// ad has become ready.
				NotifyAdShown ();

				AlleTro.Bridge.initGameCenterManager ();

			}

		}



	}



	/// <summary>
	/// Registers every product id with the store: the fixed ids, real-money vehicles and characters
	/// that have a product id, and all three pack lists. It then subscribes to the purchase,
	/// consume and setup callbacks and loads the store. Setup continues in OnBillingConnected.
	/// </summary>
	void InitBilling()

	{

		if (listnersAddedBilling)
			return;

        AlleTro.Bridge.addProduct(DoubleCoinsId);

        AlleTro.Bridge.addProduct(NoAdsId);

        AlleTro.Bridge.addProduct(player3Id);

        AlleTro.Bridge.addProduct(player4Id);

        AlleTro.Bridge.addProduct(oldUnlockAllId);

        foreach (VehicleData data in Purchases.PurchasesManager.Instance.Vehicles) 

			if (data.Currency == CurrencyType.RealMoney && !string.IsNullOrEmpty(data.ProductId)) AlleTro.Bridge.addProduct(data.ProductId);

        

		foreach (CharacterData data in Purchases.PurchasesManager.Instance.Characters) 

			if (data.Currency == CurrencyType.RealMoney && !string.IsNullOrEmpty(data.ProductId)) AlleTro.Bridge.addProduct(data.ProductId);



        foreach (Pack pack in Purchases.PurchasesManager.Instance.Packs)

            AlleTro.Bridge.addProduct(pack.Id);



        foreach (Pack pack in Purchases.PurchasesManager.Instance.CoinPacks)

            AlleTro.Bridge.addProduct(pack.Id);



        foreach (Pack pack in Purchases.PurchasesManager.Instance.BuckPacks)

            AlleTro.Bridge.addProduct(pack.Id);

        



        // Listeners for purchases

        AlleTro.Bridge.addEventListener ("ON_PRODUCT_PURCHASED");

        AlleTro.Bridge.addEventListener ("ON_PRODUCT_CONSUMED");

		AlleTro.Bridge.OnProductConsumed += OnProductConsumed;



		AlleTro.Bridge.addEventListener ("ON_BILLING_SETUP_FINISHED");

		AlleTro.Bridge.OnBillingConnected += OnBillingConnected;

		AlleTro.Bridge.OnTransactionComplete += OnTransactionComplete;



        AlleTro.Bridge.SubscribeInAppPurchases();

        AlleTro.Bridge.loadStore();



		// Static flag, so this guard holds for every instance created later in the same run.
		listnersAddedBilling = true;

	}

	

	/// <summary>
	/// Saves GameData on quit; OnApplicationPause(true) also saves.
	/// </summary>
	void OnApplicationQuit()

	{
		GameData.SaveToDisk ();

    }



	// INFO about Android lifecycle: http://stackoverflow.com/questions/3474678/onpause-listener-in-android

	void OnApplicationFocus(bool focus)

	{
		// A promotion is considered only when loading is done, the tutorial is over, no purchase
		// is running or ended within the last 2 seconds, and the player is either idle in the menu
		// (not playing, no menu animation, not on the premium screen) or paused mid-game and not
		// resuming.
		if (PatternSystem.instance.GetLoadingComplete () 

			&& !GameData.LoadTutorial () 

			&& ! ShopCharacter.instance.buying

            && Time.time - ShopCharacter.instance.buyingEnd > 2

			&&  GameAttribute.gameAttribute != null

			&& (( ! GameAttribute.gameAttribute.isPlaying

			&& ! MainMenuSceneController.Instance.IsAnimation()

			&& ! GUIController.instance.PlayerIsOnPremiunScreen())

			|| (  GameAttribute.gameAttribute.isPlaying

			&& GameAttribute.gameAttribute.pause

			&& ! GUIController.instance.IsResuming())))

		{

			// anuncio must be set, which means an ad became ready at least 5 seconds ago and none
			// has been shown since.
			if (focus && anuncio)

			{

				NotifyAdShown();

				// Marks the coming promotion as a resume, so ShowPromotion picks the resume
				// placement.
				isAppDidBecomeActive = true;

				// Resets the menu idle timer, so Update does not fire a second interstitial right
				// after this one.
				totalTime = 0;

				StartCoroutine(DelayedShowPromotion(1.0f));

			}

		}

	}
    /// <summary>
    /// With paused true, it saves mission data and GameData, mutes sound, schedules the
    /// re-engagement and free-gift notifications, and suspends an online game that is running or
    /// resuming. With paused false, it undoes the sound, notification and suspension changes, then
    /// raises OnApplicationDidBecameActive.
    /// </summary>
    void OnApplicationPause(bool paused)

    {
		if (paused)
        {
			
            // Guardar progreso de misiones y guardar en disco
			GameData.SaveMissionsAttributes ();
			
            // Muteo sonido
			if (SoundManager.Instance != null)
				SoundManager.Instance.PauseAllSounds();

			GameData.SaveToDisk ();

			//Se crean la notificaciones de resurgimiento de la ruby
			if (isiOSorAndroid && NotificationsText != null) {
				// Notification i is scheduled with delay NotificationsTime[i] and text
				// NotificationsText[i].
				for (int i = 0; i < NotificationsTime.Length; i++)
					AlleTro.Bridge.ScheduleNotification (NotificationsTime [i], NotificationsText [i], true, 1);

				// Delays come from subtracting DateTime.UtcNow ticks, so the box times are treated
				// as UTC. For example, with the next box 90 seconds away and the reset 3600
				// seconds away, the delay is 90. When the daily maximum is used up, only the reset
				// time counts.
				if (!ShopCharacter.Instance.IsFreeBoxAvailable ()) { //No quedan cajas => notifcacion de cajitas
					// Segundos hasta que queda la nitro
					int secondsToWaitForNitro = (int)new TimeSpan (ShopCharacter.Instance.GetNextFreeBoxTime ().Ticks - System.DateTime.UtcNow.Ticks).TotalSeconds;
					// Segundos hasta que se libere el máximo de cajas
					int secondsToWaitForReset = (int)new TimeSpan (ShopCharacter.Instance.GetNextFreeBoxResetTime ().Ticks - System.DateTime.UtcNow.Ticks).TotalSeconds;

					if (ShopCharacter.Instance.MaxFreeBoxes ()) { //Ya se han gastado 3 en el día
						AlleTro.Bridge.ScheduleNotification (secondsToWaitForReset, FreeGiftText, true, 1);
					} else { //Se ve cuanto se tarda en tener la caja gratis
						AlleTro.Bridge.ScheduleNotification (secondsToWaitForNitro < secondsToWaitForReset ? secondsToWaitForNitro : secondsToWaitForReset, FreeGiftText, true, 1);
					}	
				}
			}

			//Si online pausa a suspendido online
			if(GameAttribute.gameAttribute != null && GUIController.instance!= null)
			{
				// Suspends when the game is running unpaused or is in the middle of resuming from
				// pause.
				if(!GameAttribute.gameAttribute.pause || GUIController.instance.IsResuming())
				{
					GUICallbacks.instance.OnClickGPSuspend();
				}
			}
        }

        else
        {
			if (SoundManager.Instance != null)

				SoundManager.Instance.ResumeAllSounds();

			if (GUIController.Instance != null)
				GUIController.Instance.FreeBox(); //Si preview y pausa se activan los de las nitros gratis

			// Cancels what the pause scheduled and clears the icon badge.
			if (isiOSorAndroid) {

				AlleTro.Bridge.CancelAllLocalNotifications();

				AlleTro.Bridge.ApplicationIconBadgeNumber(0);
			}

			//Si online llamar a boton resume si estaba suspendido online
			if(GameAttribute.gameAttribute!=null)
			{
				// Resumes only a game that the pause branch put into the suspended state.
				if(GameAttribute.gameAttribute.suspended)
				{
					GUICallbacks.instance.OnClickGPResumeSuspend();
				}
			}



			// Raised last, after sound, UI and online state have been restored.
			OnApplicationDidBecameActive ();

        }
    }

	/// <summary>
	/// Used by the ad-failure paths; it waits 5 seconds, where a focus regain waits 1.
	/// </summary>
	void delayedShowPromotion()
	{
		StartCoroutine(DelayedShowPromotion(5.0f));
	}

	/// <summary>
	/// After the delay, it checks each frame until a GUIController exists and the news panel is
	/// closed, so the interstitial never opens over the news panel.
	/// </summary>
	private IEnumerator DelayedShowPromotion(float time)
	{
		yield return new WaitForSeconds(time);

		while (GUIController.Instance == null || GUIController.Instance.IsPanelNews())
		{
			yield return 0;
		}

		ShowPromotion();
	}

	/// <summary>
	/// The reward depends on the panel open when it arrives. The save-me panel completes the
	/// revive, the start panel uses a free box, and any other panel adds the free-coin amount with
	/// a sound.
	/// </summary>
	void HandleOnRewardedAdRewarded() {

		if (GUIController.instance.IsPanelSaveMe ()) {
			
			GUICallbacks.instance.OnGPSaveMeVideoComplete ();
			
		} else if (GUIController.instance.IsPanelIni ()) {
			
			ShopCharacter.instance.UseFreeBox ();
			
		} else {

			if (SoundManager.Instance != null)
	            SoundManager.Instance.Play("BuyClick");

            ShopCharacter.instance.AddCoins (ShopCharacter.instance.freeCoins,"FreeCoins");
		}

	}

	/// <summary>
	/// When the banner fails to load, the other network's banner is shown instead.
	/// </summary>
	void HandleOnBannerFailedLoaded () {

		Debug.Log ("ADMOB - Banner Failed, showing heyzap");

		HeyzapBannerAdsManager.ShowHeyzapBannerAd();

	}

	/// <summary>
	/// Each frame this drains the interstitial, rewarded and banner event queues, runs the menu
	/// idle timer, runs the pending-purchase check once when it is flagged, and handles the back
	/// key.
	/// </summary>
	void Update()
	{
		if (AlleTro.AdMobAd.Instance != null && isiOSorAndroid) { 

			// The while loop empties the whole queue each frame, so several events that queued up
			// between frames are all handled. Events other than the one in the switch are dropped.
			while (AlleTro.AdMobAd.Instance.interstitial != null && AlleTro.AdMobAd.Instance.interstitial.IsThereAdEvents ()) {

				AlleTro.AdMobManager.AdMobState state = AlleTro.AdMobAd.Instance.interstitial.NextAdEvent ();

				switch(state) {

				case AlleTro.AdMobManager.AdMobState.LOADED:

					// A loaded interstitial arms anuncio 5 seconds later.
					StartCoroutine (AdPrepared (5f));

					break;

				}	

			}

	

			while (AlleTro.AdMobAd.Instance.rewarded != null && AlleTro.AdMobAd.Instance.rewarded.IsThereAdEvents ()) {

				AlleTro.AdMobManager.AdMobState state = AlleTro.AdMobAd.Instance.rewarded.NextAdEvent ();

				switch(state) {

				case AlleTro.AdMobManager.AdMobState.REWARDED:

					HandleOnRewardedAdRewarded();

					break;

				}	

			}

			while (AlleTro.AdMobAd.Instance.banner != null && AlleTro.AdMobAd.Instance.banner.IsThereAdEvents ()) {

				AlleTro.AdMobManager.AdMobState state = AlleTro.AdMobAd.Instance.banner.NextAdEvent ();

				switch(state) {

				case AlleTro.AdMobManager.AdMobState.FAILED:

					HandleOnBannerFailedLoaded();

					break;

				}	

			}

		}


		// The idle timer runs only on the start panel outside a race, with no reward or news panel
		// open, after loading and the tutorial.
		if (isiOSorAndroid
			&& PatternSystem.instance.GetLoadingComplete()
			&& !GameData.LoadTutorial ()
			&& GameAttribute.gameAttribute != null
			&& !GameAttribute.gameAttribute.isPlaying
			&& GUIController.Instance != null
			&& GUIController.instance.IsPanelIni()
			&& !GUIController.instance.IsPanelReward()
			&& !GUIController.instance.IsPanelNews())
				{


                // Time spent on the rate-me panel is not added to the idle timer.
                if (!GUIController.Instance.IsPanelRateMe())
                {

                totalTime += Time.deltaTime;
                }

                // totalTime is a sum of frame deltas; at 60 fps, the default 30 seconds is about
                // 1800 frames on the start panel. Players who own no-ads are excluded.
                if ( totalTime >= TimeBetweenAds &&
					                 GUIController.instance.IsPanelIni() &&
					                 GameController.Instance != null && !GameController.instace.noAds)
				{



					NotifyAdShown();

                    AlleTro.AdMobCallRevolution.showInterstitial ("main-menu");



					AlleTro.Bridge.logEventGoogleAnalytics("Ads", "Show Static", "main-menu");



					// Reset after showing, so the next interstitial needs another full
					// TimeBetweenAds.
					totalTime = 0;
				}


			}



		//Se comprueban las compras



		if (checkPurchases)

		{

			// Runs here instead of inside the billing callback, and the flag is cleared
			// afterwards, so the check happens once per retrieval.
			checkPendingPurchases();

			checkPurchases = false;

		}



		if (Input.GetKeyUp (KeyCode.Escape)) { //Simula boton back en android comprueba evento una vez si otro			



			// The back key pauses the game unless the pause or consumables panel is already open.
			// Whenever a GUIController exists, it then opens the quit confirmation dialog.
			if(GUIController.Instance !=  null && !GUIController.instance.IsPanelPause() && ! GUIController.instance.IsPanelConsumibles() )

			{

				GUICallbacks.instance.OnClickGPPause();

			}



			if(GUIController.Instance !=  null)

			{

				Dialog dialog = Dialog.Create(Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_48"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_49"), 

				                               Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_50"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_51") );

				// OnQuitDialogComplete receives the player's choice from the dialog.
				dialog.OnComplete += OnQuitDialogComplete;

			}

		}

	}



	/// <summary>
	/// On confirm, it schedules the same notifications as a pause before quitting, so they are in
	/// place when the app exits. On cancel it does nothing.
	/// </summary>
	private void OnQuitDialogComplete(bool result)

	{

		if (result)

		{



			if (isiOSorAndroid) {

				
				for (int i = 0; i < NotificationsTime.Length; i++)
					AlleTro.Bridge.ScheduleNotification (NotificationsTime [i], NotificationsText [i], true, 1);

				if (ShopCharacter.Instance != null && !ShopCharacter.Instance.IsFreeBoxAvailable ()) { //No quedan cajas => notifcacion de cajitas
					// Segundos hasta que queda la nitro
					int secondsToWaitForNitro = (int)new TimeSpan (ShopCharacter.Instance.GetNextFreeBoxTime ().Ticks - System.DateTime.UtcNow.Ticks).TotalSeconds;
					// Segundos hasta que se libere el máximo de cajas
					int secondsToWaitForReset = (int)new TimeSpan (ShopCharacter.Instance.GetNextFreeBoxResetTime ().Ticks - System.DateTime.UtcNow.Ticks).TotalSeconds;

					if (ShopCharacter.Instance.MaxFreeBoxes ()) { //Ya se han gastado 3 en el día
						AlleTro.Bridge.ScheduleNotification (secondsToWaitForReset, FreeGiftText, true, 1);
					} else { //Se ve cuanto se tarda en tener la caja gratis
						AlleTro.Bridge.ScheduleNotification (secondsToWaitForNitro < secondsToWaitForReset ? secondsToWaitForNitro : secondsToWaitForReset, FreeGiftText, true, 1);
					}	
				}

			}

			Application.Quit ();

		}

	}

	

	void OnApplicationDidEnterBackground()

	{

		

	}

	



	void OnApplicationWillResignActive()

	{

		

	}



	void OnApplicationDidBecomeActive()

	{

        

    }

	/// <summary>
	/// Reads the persisted flag, not the session field, so the result reflects the last known state
	/// across launches.
	/// </summary>
	public static bool IsPlayerGameCenterAuthenticated()

	{

		return GameData.LoadPlayerConnected();

	}

	



	// SELLO: referenciar en el editor el objeto AppEventHandler con el método OnGameCenterAuth acabado en Google Play

	public void OnGameCenterAuth(bool resultIsSucceeded)

	{

		Debug.Log("ADSBECOME OnGameCenterAuth:" + new System.Diagnostics.StackTrace ());
		Debug.Log("ADSBECOME OnGameCenterAuth: " + resultIsSucceeded);

		// Only the first success in a session runs this block; failures and later successes are
		// ignored.
		if(!isPlayerConnectedGooglePlay && resultIsSucceeded)
		{
			
			isPlayerConnectedGooglePlay = true;



			Debug.Log("ADSBECOME OnGameCenterAuth: Do Stuff");

			// Persisted, so future launches retry sign-in without the attempt limit.
			GameData.SavePlayerConnected(true);

			

			//mostramos el leaderboard si el player estaba en el menu de leaderboard

			if (GameData.LoadShowingLeaderboard())

			{

				// The flag is cleared before showing, so the leaderboard opens only once.
				GameData.SaveShowingLeaderboard(false);

				AlleTro.Bridge.showLeaderboard(appData.LeaderboardId);

			}

			

			// Se solicita la puntuación máxima del usuario

			AlleTro.Bridge.loadCurrentPlayerScore(appData.LeaderboardId);



            // Unlocks every threshold achievement the saved high score meets; for example, a score
            // of 10000 unlocks the first two.
            for (int i = 0; i < AchievementPoints.Length; i++)
          
            {
                if (GameData.LoadHighScore() >= AchievementPoints[i])
                    AlleTro.Bridge.UnlockAchievement(Achievements[i]); // Desbloquea logro disparado en GooglePlayClient
            }
			// Registers the item achievements and syncs them once the list loads.
			InitAchievements();



			NotifyAdShown(); // para que no haya 2 anuncios alguna vez

			// AdMob becomes

			StartCoroutine (AdPrepared (5f));

		}	

	}

	



	/// <summary>
	/// Keeps the higher score on both sides. A higher online score overwrites the local one and the
	/// menu value; a higher local score is reported. For example, online 500 and local 800 reports
	/// 800. Equal scores change nothing.
	/// </summary>
	public void OnScoreLoaded(bool resultIsSucceeded, int loadedScore)

	{

		// score del leaderboard, se compara con el local y se queda el mejor en gamedata y en el menu

		if (resultIsSucceeded)

		{

			if (loadedScore > GameData.LoadHighScore())

			{

				GameData.SaveHighScore (loadedScore);

				GUIController.instance.SetHighScore (GameData.LoadHighScore ());

			}

			

			if (GameData.LoadHighScore() > 0 && GameData.LoadHighScore() > loadedScore)

				AlleTro.Bridge.reportScore (GameData.LoadHighScore(),appData.LeaderboardId);

		}

	}



	/// <summary>
	/// Clears only the persisted flag, so the next launch goes back under the attempt limit.
	/// </summary>
	void OnPlayerDisconnected()

	{

		

		GameData.SavePlayerConnected(false);

		

	}

	

	/// <summary>
	/// On success, it applies the product, then plays a sound and raises
	/// OnTransactionFinished(true). On failure, cancel errors undo a save-me nut purchase, known
	/// billing errors open a dialog whose closing also undoes it, buying is cleared, and
	/// OnTransactionFinished(false) is raised.
	/// </summary>
	void OnTransactionComplete(string state, string productIdentifier, string error, bool isSuccess)

	{

        // productIdentifier => productId

        // error is an error identifier



		if (isSuccess) {



			// The product is applied before the event, so subscribers see the updated state.
			OnProcessingPurchasedProduct (productIdentifier);



			if (SoundManager.Instance != null)

                SoundManager.Instance.Play("BuyClick");

            OnTransactionFinished (true);



		} else {

			

			// Se muestra un mensaje de error si ha ocurrido algún problema con las compras



			if (error == "ON_BILLING_SETUP_FINISHED" || error == "BILLINGHELPERR_USER_CANCELLED")

				if (GameData.LoadBuyingNutsFromSaveMe())
				{
					GameData.SaveBuyingNutsFromSaveMe(false);
					GameController.instace.ResetSaveMe(); // Compra de NUTS desde SAVE ME y has cancelado la compra
				}



			// Three groups of error codes map to three dialogs; codes not listed show no dialog.
			if (error == "BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE")

			{

				Dialog dialog = Dialog.Create(Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_37"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_38"));

				dialog.OnComplete += OnCompleteMessage;

			}

			else if (error == "BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED")

			{

				Dialog dialog = Dialog.Create(Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_40"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_41"));

				dialog.OnComplete += OnCompleteMessage;

			}

			else if (error == "BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE" || error == "BILLING_RESPONSE_RESULT_DEVELOPER_ERROR" || error == "BILLING_RESPONSE_RESULT_ERROR" || error == "BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED")

			{

				Dialog dialog = Dialog.Create(Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_35"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_36"));

				dialog.OnComplete += OnCompleteMessage;

			}



			if (ShopCharacter.Instance != null)

				ShopCharacter.instance.buying = false;



			OnTransactionFinished (false);

		} 

	}



	/// <summary>
	/// Vehicles and then characters are checked first, each returning on the first match. After
	/// that, all three pack lists and the fixed ids are checked without returning. Consumable
	/// packs, coin packs and buck packs are only consumed here; their reward is granted in
	/// OnProcessingConsumeProduct once the store confirms the consume.
	/// </summary>
	void OnProcessingPurchasedProduct(string packId)

	{
        // NORMAL BUYS

        for (int i = 0; i < Purchases.PurchasesManager.Instance.Vehicles.Length; i++)
            if (packId == Purchases.PurchasesManager.Instance.Vehicles[i].ProductId)
            {
                Purchases.PurchasesManager.Instance.UnlockVehicle(i, true, true);
                if (ShopCharacter.Instance != null)
                {
                    ShopCharacter.Instance.SelectCar(i);
                    ShopCharacter.instance.buying = false;
                }
                return;
            }
        for (int i = 0; i < Purchases.PurchasesManager.Instance.Characters.Length; i++)
            if (packId == Purchases.PurchasesManager.Instance.Characters[i].ProductId)
            {
                Purchases.PurchasesManager.Instance.UnlockCharacter(i, true,true);
                if (ShopCharacter.Instance != null)
                {
                    ShopCharacter.Instance.SelectSkin(i);
                    ShopCharacter.instance.buying = false;
                }
                return;
            }
        // PACK SHOP BUYS
        foreach (Pack pack in Purchases.PurchasesManager.Instance.Packs) 
		{
			if (pack.Id == packId)
			{
                //NoAds pierde este comportamiento!!!
				if (pack.IsConsumable) AlleTro.Bridge.Consume(packId);
				else {
					pack.OnPackBought(true);
					if (ShopCharacter.Instance != null) ShopCharacter.Instance.buying = false;
				}
				if (GUIController.Instance != null ) 
					GUIController.Instance.ShowBanner();
			}
		}
        foreach (Pack pack in Purchases.PurchasesManager.Instance.CoinPacks)
        {
            if (pack.Id == packId)
                AlleTro.Bridge.Consume(packId);
        }
        foreach (Pack pack in Purchases.PurchasesManager.Instance.BuckPacks)
        {
            if (pack.Id == packId)
                AlleTro.Bridge.Consume(packId);
        }
        // Switching on these ids works because DoubleCoinsId and NoAdsId are constants.
        switch (packId)
        {
            case DoubleCoinsId: 
                Purchases.PurchasesManager.Instance.BuyCoinsx2();
                if (ShopCharacter.Instance != null)
                    ShopCharacter.Instance.buying = false;
                break;
            case NoAdsId:
                Purchases.PurchasesManager.Instance.BuyNoAds();
                if (ShopCharacter.Instance != null)
                    ShopCharacter.Instance.buying = false;
                break;
        }
    }

	/// <summary>
	/// Success grants the consumed product. Failure follows the same error handling as a failed
	/// purchase, but raises no transaction event.
	/// </summary>
	public void OnProductConsumed (bool isSuccess, string productIdentifier, string error)
	{

		if (isSuccess) {

			OnProcessingConsumeProduct (productIdentifier);

		} else {
			
			if (error == "ON_BILLING_SETUP_FINISHED" || error == "BILLINGHELPERR_USER_CANCELLED")
				if (GameData.LoadBuyingNutsFromSaveMe())
				{
					GameData.SaveBuyingNutsFromSaveMe(false);
					GameController.instace.ResetSaveMe(); // Compra de NUTS desde SAVE ME y has cancelado la compra
				}

			if (error == "BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE")

			{

				Dialog dialog = Dialog.Create(Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_37"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_38"));

				dialog.OnComplete += OnCompleteMessage;

			}

			else if (error == "BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED")

			{

				Dialog dialog = Dialog.Create(Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_40"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_41"));

				dialog.OnComplete += OnCompleteMessage;

			}

			else if (error == "BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE" || error == "BILLING_RESPONSE_RESULT_DEVELOPER_ERROR" || error == "BILLING_RESPONSE_RESULT_ERROR" || error == "BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED")

			{

				Dialog dialog = Dialog.Create(Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_35"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_36"));

				dialog.OnComplete += OnCompleteMessage;

			}

			if (ShopCharacter.Instance != null)

				ShopCharacter.instance.buying = false;


		}

	}



	/// <summary>
	/// Grants a product after the store confirms the consume. Every matching entry in Packs is
	/// granted without returning, while coin and buck packs return on the first match.
	/// </summary>
	static void OnProcessingConsumeProduct (string packId)
	{

        foreach (Pack pack in Purchases.PurchasesManager.Instance.Packs)
            if (pack.Id == packId)
            {
                //NoAds
                pack.OnPackBought(true);
                if (ShopCharacter.Instance != null)
                    ShopCharacter.instance.buying = false;
                if (GUIController.Instance != null)
                    GUIController.Instance.ShowBanner();
            }

        foreach (Pack pack in Purchases.PurchasesManager.Instance.CoinPacks)
            if (packId == pack.Id)
            {
                pack.OnPackBought(true);
                return;
            }

        foreach (Pack pack in Purchases.PurchasesManager.Instance.BuckPacks)
            if (packId == pack.Id)
            {
                pack.OnPackBought(true);
				// If the nuts were bought from save-me and the player is still in a race with no
				// lives left, the revive runs 0.1 seconds later. Invoke looks up DoSaveMe by name,
				// so renaming that method breaks this.
				if (GameData.LoadBuyingNutsFromSaveMe())
				{
					GameData.SaveBuyingNutsFromSaveMe(false);
					if (GameController.Instance != null && GameController.instace.IsPlaying() && GameAttribute.gameAttribute.life <= 0)
						ShopCharacter.Instance.Invoke("DoSaveMe", 0.1f);
				}
                return;
            }
	}



	/// <summary>
	/// Unsubscribes first, so setup is handled once. On success it requests product details, which
	/// continue in OnRetriveProductsFinised.
	/// </summary>
	void OnBillingConnected(bool isSuccess)

	{

		AlleTro.Bridge.OnBillingConnected -= OnBillingConnected;



		if (isSuccess)

		{
			AlleTro.Bridge.addEventListener("ON_RETRIEVE_PRODUC_FINISHED");

			AlleTro.Bridge.OnRetrieveProductFinished += OnRetriveProductsFinised;

			AlleTro.Bridge.RetrieveProducDetails ();

		}

	}



	/// <summary>
	/// Unsubscribes, then on success flags the purchase check for Update; on failure it shows an
	/// error dialog.
	/// </summary>
	void OnRetriveProductsFinised(bool isSuccess)

	{

		AlleTro.Bridge.OnRetrieveProductFinished -= OnRetriveProductsFinised;

		if (isSuccess)

		{

			checkPurchases = true;

		}

		else

		{

			Dialog.Create(Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_42"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_43"));

		}

	}



	/// <summary>
	/// Matches store ownership with saved state in both directions: an owned product not yet
	/// applied is granted, and an applied product the store no longer reports is refunded.
	/// Real-money vehicles and characters are refunded only if they were not unlocked from a box.
	/// Owned consumable packs, coin packs and buck packs are consumed, and their rewards arrive
	/// through OnProductConsumed.
	/// </summary>
	void checkPendingPurchases()

	{

        if (AlleTro.Bridge.IsProductPurchased(DoubleCoinsId))

		{

			if (!GameData.LoadCoinsx2())

                Purchases.PurchasesManager.Instance.BuyCoinsx2();

		}

		else

		{

			if (GameData.LoadCoinsx2())

                Purchases.PurchasesManager.Instance.RefundCoinsx2();

		}



		if (AlleTro.Bridge.IsProductPurchased(NoAdsId))

		{

			if (!GameData.LoadNoAds())

                Purchases.PurchasesManager.Instance.BuyNoAds();

		}

		else

		{

			if (GameData.LoadNoAds())

                Purchases.PurchasesManager.Instance.RefundNoAds();

		}



        for (int i = 0; i < Purchases.PurchasesManager.Instance.Vehicles.Length; i++)
        {
            string productId = Purchases.PurchasesManager.Instance.Vehicles[i].ProductId;
            if (!string.IsNullOrEmpty(productId) && AlleTro.Bridge.IsProductPurchased(productId))
            {
                if (!GameData.LoadUnlockCar(i))
                    Purchases.PurchasesManager.Instance.UnlockVehicle(i, false, false);
            }
            else if (Purchases.PurchasesManager.Instance.Vehicles[i].Currency == CurrencyType.RealMoney && GameData.LoadUnlockCar(i) && !GameData.LoadUnlockCarBox(i))
                Purchases.PurchasesManager.Instance.RefundVehicle(i);
        }

        for (int i = 0; i < Purchases.PurchasesManager.Instance.Characters.Length; i++)
        {		
			string productId = Purchases.PurchasesManager.Instance.Characters[i].ProductId;
            if (!string.IsNullOrEmpty(productId) && AlleTro.Bridge.IsProductPurchased(productId))
			{
				if (!GameData.LoadUnlockSkin (i)) 
                	Purchases.PurchasesManager.Instance.UnlockCharacter(i, false, false);
			}
			else if (Purchases.PurchasesManager.Instance.Characters[i].Currency == CurrencyType.RealMoney && GameData.LoadUnlockSkin(i) && !GameData.LoadUnlockSkinBox(i))
                Purchases.PurchasesManager.Instance.RefundCharacter(i);
        }

        foreach (Pack pack in Purchases.PurchasesManager.Instance.Packs)

        {

            if (AlleTro.Bridge.IsProductPurchased(pack.Id))
			{

                // A non-consumable pack is restored only when it has a GameDataId and is not yet
                // unlocked, so a restore is not repeated.
                if (pack.IsConsumable || (!string.IsNullOrEmpty(pack.GameDataId) && !GameData.IsPackUnlocked(pack.GameDataId)))

                {

                    if (pack.IsConsumable) 
                        AlleTro.Bridge.Consume (pack.Id);

                    else
                        pack.OnPackRestored();

                }

            }

			else if (!string.IsNullOrEmpty(pack.GameDataId) && GameData.IsPackUnlocked(pack.GameDataId))
			{

				pack.OnRefund();

			}

        }



        foreach (Pack pack in Purchases.PurchasesManager.Instance.CoinPacks)
            if (AlleTro.Bridge.IsProductPurchased(pack.Id))
                AlleTro.Bridge.Consume(pack.Id);

        foreach (Pack pack in Purchases.PurchasesManager.Instance.BuckPacks)
            if (AlleTro.Bridge.IsProductPurchased(pack.Id))
                AlleTro.Bridge.Consume(pack.Id);

    }



	/// <summary>
	/// Closing any billing error dialog undoes a pending save-me nut purchase, whatever the result.
	/// </summary>
	void OnCompleteMessage(bool result)

	{
		if (GameData.LoadBuyingNutsFromSaveMe())
		{
			GameData.SaveBuyingNutsFromSaveMe(false);
			GameController.instace.ResetSaveMe(); // Compra de NUTS desde SAVE ME y has cancelado la compra
		}
	}

	



	// SELLO: Estos dos métodos son para los bonus gratuitos que te da el player3 y player4 (ryusei y nayoko)

	// Devuelve la id de player 3 ó 4, pasándole como argumento nplayer = 5 y nplayer = 6 respectivamente

	public static string GetPlayerId(int nplayer)

	{          
        // Returns the product id of the vehicle at index nplayer in PurchasesManager's list.
        return Purchases.PurchasesManager.Instance.Vehicles[nplayer].ProductId;

    }



	// Este obtiene el id de las skins (por ahora solo las del pack nayoko y ryusei segun el número de la skin que les corresponde)

	public static string GetSkinId(int nskin)

	{

        // Returns the product id of the character at index nskin in PurchasesManager's list.
        return Purchases.PurchasesManager.Instance.Characters[nskin].ProductId;

    }

	// Devuelve el índice del vehículo (player) por acordarme de la id del producto de compra "desbloquean" los
	// que traigo yo

	public static int GetPlayerIndex(string playerId)
	{
        // Passes the lookup to PurchasesManager.GetVehicleIndex.
        return Purchases.PurchasesManager.Instance.GetVehicleIndex(playerId);
        
    }

	// Devuelve el índice de la skin por acordarme de la id del producto de compra "desbloquean" los
	// que traigo yo

	public static int GetSkinIndex(string skinId)
	{
        // Passes the lookup to PurchasesManager.GetCharacterIndex.
        return Purchases.PurchasesManager.Instance.GetCharacterIndex(skinId);

    }



	//

	// ADS becomes

	//



	void HandleOnAdLoaded(object sender, EventArgs args) {

		// If loading is already done, the premium ad shows once the news panel is closed;
		// otherwise it first waits for loading to finish.
		if (isiOSorAndroid) {

			if (PatternSystem.Instance.GetLoadingComplete ()) {
				delayedPremiumAd ();

			} else {
				DelayedGUIControllerPremium ();
			}

		}
	}



	/// <summary>
	/// A failed premium ad falls back to an interstitial promotion after loading is complete and a
	/// further 5-second wait. The ad is then destroyed and all four handlers detached, so this ad
	/// object raises no more events.
	/// </summary>
	void HandleOnAdFailedLoaded(object sender,  AdFailedToLoadEventArgs args) {

		if (PatternSystem.Instance.GetLoadingComplete ()) {

			delayedShowPromotion ();

		} else {

			DelayedGUIControllerHeyzap ();

		}



		admobAds.destroyAdMobAd ();

		admobAds.OnAdClosed -= HandleOnAdClosed;

		admobAds.OnAdFailedToLoad -= HandleOnAdFailedLoaded;

		admobAds.OnAdLoaded -= HandleOnAdLoaded;

		admobAds.OnAdOpening -= HandleOnAdOpened;

	}



	/// <summary>
	/// Sound is paused while the premium ad is open and resumed in HandleOnAdClosed.
	/// </summary>
	void HandleOnAdOpened(object sender, EventArgs args) {

		if (SoundManager.Instance != null)

            SoundManager.Instance.PauseAllSounds();

    }



	/// <summary>
	/// Closing the premium ad resumes sound and attempts sign-in under the same attempt limit as
	/// InitAndroid. It then destroys the ad and detaches its handlers, so each created ad is shown
	/// at most once.
	/// </summary>
	void HandleOnAdClosed(object sender, EventArgs args) {

		firstAd = false;

		if (SoundManager.Instance != null)

            SoundManager.Instance.ResumeAllSounds();

        
		playerConnectionAttemps = GameData.LoadPlayerConnectionAttemps ();

		if (GameData.LoadPlayerConnected() || playerConnectionAttemps < maxConnectionAttemps) { // no es la primera vez que jugamos o tenemos menos de 3 intentos (maxConnectionAttemps)

			playerConnectionAttemps ++;

			GameData.SavePlayerConnectionAttemps (playerConnectionAttemps);

			if (!isPlayerConnectedGooglePlay) {

				NotifyAdShown();

				AlleTro.Bridge.initGameCenterManager ();

			}

		}



		admobAds.destroyAdMobAd ();

		admobAds.OnAdClosed -= HandleOnAdClosed;

		admobAds.OnAdFailedToLoad -= HandleOnAdFailedLoaded;

		admobAds.OnAdLoaded -= HandleOnAdLoaded;

		admobAds.OnAdOpening -= HandleOnAdOpened;
	}



	/// <summary>
	/// Used when the ad loads before pattern loading is complete.
	/// </summary>
	void DelayedGUIControllerPremium() {

		StartCoroutine(waitUntilGUIControllerPremium());

	}



	/// <summary>
	/// Used when the ad fails before pattern loading is complete.
	/// </summary>
	void DelayedGUIControllerHeyzap() {

		StartCoroutine(waitUntilGUIControllerHeyzap());

	}

	

	/// <summary>
	/// Checks once per frame until loading is complete, then starts the premium ad.
	/// </summary>
	IEnumerator waitUntilGUIControllerPremium()

	{

		while (!PatternSystem.Instance.GetLoadingComplete ()) {

			yield return null;

		}

		delayedPremiumAd();

	}

	/// <summary>
	/// Checks once per frame until loading is complete, then schedules the 5-second promotion.
	/// </summary>
	IEnumerator waitUntilGUIControllerHeyzap()

	{

		while (!PatternSystem.Instance.GetLoadingComplete ()) {

			yield return null;

		}

		delayedShowPromotion();

	}



	/// <summary>
	/// Wraps StartPremiumAd so callers that are not coroutines can start it.
	/// </summary>
	void delayedPremiumAd()

	{

		StartCoroutine(StartPremiumAd());

	}

	

	/// <summary>
	/// Waits each frame until a GUIController exists and the news panel is closed.
	/// </summary>
	IEnumerator StartPremiumAd()

	{

		while (GUIController.Instance == null || GUIController.Instance.IsPanelNews())

		{

			yield return 0;

		}



		showAdMobPremium();

	}



	/// <summary>
	/// Clears anuncio before showing, so a focus change during the ad does not queue a second one.
	/// It logs the same analytics label as the menu interstitial.
	/// </summary>
	void showAdMobPremium()

	{

		NotifyAdShown();

		admobAds.showAdmobAd ();

		AlleTro.Bridge.logEventGoogleAnalytics("Ads", "Show Static", "main-menu");

	}

	

	/// <summary>
	/// Static, so other code can restart the menu idle timer without an instance.
	/// </summary>
	public static void ResetAdvertisingTimer()

	{

		totalTime = 0;


    }

	/// <summary>
	/// Adds one to the static race counter.
	/// </summary>
	public static void UpdateAddRaces()
	{
		addRaces ++;
	}

	/// <summary>
	/// Sets the static race counter back to its starting value of 1.
	/// </summary>
	public static void RasetAddRaces()
	{
		addRaces = 1;
	}

	/// <summary>
	/// Returns the static race counter.
	/// </summary>
	public static int GetAddRaces()
	{
		return addRaces;
	}

	/// <summary>
	/// Shows nothing in the tutorial or for players who own no-ads. Otherwise it picks the resume
	/// or main-menu placement from isAppDidBecomeActive, then clears that flag and the idle timer.
	/// </summary>
	void ShowPromotion()

	{

		if (isiOSorAndroid && !GameData.LoadTutorial() && !GameData.LoadNoAds()) {

			NotifyAdShown();
            
            AlleTro.AdMobCallRevolution.showInterstitial (isAppDidBecomeActive ? "application-did-become-active" : "main-menu");

			AlleTro.Bridge.logEventGoogleAnalytics("Ads", "Show Static", isAppDidBecomeActive ? "application-did-become-active" : "main-menu");

			isAppDidBecomeActive = false;

			totalTime = 0;

		}

		

	}

	

	/// <summary>
	/// Only clears anuncio. The ad show, hide and failure paths call it, so the next focus-regain
	/// promotion waits for a fresh AdPrepared.
	/// </summary>
	public void NotifyAdShown ()

	{

		anuncio = false;

	}

	/// <summary>
	/// The interstitial states are handled this way: show pauses sound; hide resumes sound, fetches
	/// the same placement again and starts sign-in after the first ad of the session; failed starts
	/// sign-in; available arms anuncio.
	/// </summary>
	void InterstitialAdDisplayListener(string state, string tag) {

		if (state.Equals ("show")) {

			NotifyAdShown ();
			if (SoundManager.Instance != null) {

				SoundManager.Instance.PauseAllSounds ();

			}

			if (Application.platform == RuntimePlatform.IPhonePlayer) {

				GUIController.instance.DisableMailBtt();

			}

		} else if (state.Equals ("hide")) {
			NotifyAdShown ();

			// firstAd is cleared right after this, so this sign-in happens at most once per
			// session.
			if (firstAd && !isPlayerConnectedGooglePlay) {

				AlleTro.Bridge.initGameCenterManager ();

			}

			firstAd = false;

			if (SoundManager.Instance != null)

				SoundManager.Instance.ResumeAllSounds();

			if(Application.platform == RuntimePlatform.IPhonePlayer) {

				// Started by its string name, so EnableMailBtt must keep that name.
				StartCoroutine ("EnableMailBtt");

			}

			// Fetches the placement again, because automatic fetching was turned off in Start.
			AlleTro.Bridge.fetchHZInterstitialAd (tag);

		} else if (state.Equals ("failed")) {
			NotifyAdShown ();

			if (!isPlayerConnectedGooglePlay) {
				
				AlleTro.Bridge.initGameCenterManager ();

			}

		} else if (state.Equals ("available")) {

			// An available ad arms anuncio 5 seconds later.
			StartCoroutine (AdPrepared (5f));

		}		

	}

	/// <summary>
	/// The 5-second delay is passed by every caller.
	/// </summary>
	IEnumerator AdPrepared(float time){

		yield return new WaitForSeconds (time);
		Debug.Log ("ADSBECOME--->Anuncio a TRUE (AdPrepared)");
		Debug.Log("ADSBECOME AdPrepared:" + new System.Diagnostics.StackTrace ());
		anuncio = true;
	}

	/// <summary>
	/// Like the interstitial listener, but sign-in after hide is not started here, and the video
	/// placement is fetched again on hide.
	/// </summary>
	void VideoAdDisplayListener(string state, string tag) {

		if (state.Equals ("show")) {

			if (SoundManager.Instance != null) {

				SoundManager.Instance.PauseAllSounds ();

			}

			if(Application.platform == RuntimePlatform.IPhonePlayer) {

				GUIController.instance.DisableMailBtt();
			}

		} else if (state.Equals ("hide")) {
			NotifyAdShown ();
			if(SoundManager.Instance != null){	

				SoundManager.Instance.ResumeAllSounds ();

			}

			if(Application.platform == RuntimePlatform.IPhonePlayer) {

				StartCoroutine ("EnableMailBtt");

			}

			AlleTro.Bridge.fetchHZVideoAd (tag);

		} else if (state.Equals ("failed")) {
			NotifyAdShown ();

			if (!isPlayerConnectedGooglePlay) {
				
				AlleTro.Bridge.initGameCenterManager ();

			}

		} else if (state.Equals ("available")) {

			StartCoroutine (AdPrepared (5f));

		}

	}

	/// <summary>
	/// A completed result grants the same panel-dependent reward as HandleOnRewardedAdRewarded; an
	/// incomplete result on the save-me panel cancels the revive; a failure shows a translated
	/// error dialog.
	/// </summary>
	void IncentivizedAdDisplayListener(string state, string tag) {

		if (state.Equals("show")) {

			NotifyAdShown ();

			if(SoundManager.Instance != null){

				SoundManager.Instance.PauseAllSounds ();

			}

		} else if(state.Equals("hide")) {

			NotifyAdShown ();

			if(SoundManager.Instance != null){	

				SoundManager.Instance.ResumeAllSounds ();

			}

			AlleTro.Bridge.fetchHZIncentivizedAd (tag);

		} else if(state.Equals("failed")) {

			NotifyAdShown ();

			Dialog.Create(Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_27"), Missions.instance.GetLanguageSource().GetTermTranslation("TEXTOS/TEXTO_28"));

		} else if(state.Equals("incentivized_result_complete")) {

			NotifyAdShown ();

			if (GUIController.instance.IsPanelSaveMe ()) {
				
				GUICallbacks.instance.OnGPSaveMeVideoComplete ();
				
			} else if (GUIController.instance.IsPanelIni ()) {
				
				ShopCharacter.instance.UseFreeBox ();
				
			} else {

				if (SoundManager.Instance != null)

                    SoundManager.Instance.Play("BuyClick");

                ShopCharacter.instance.AddCoins (ShopCharacter.instance.freeCoins,"FreeCoins");

			}

		} else if(state.Equals("incentivized_result_incomplete")) {

			NotifyAdShown ();

			if (GUIController.instance.IsPanelSaveMe ()) {
				GameController.instace.ResetSaveMe ();
			}


		} else if(state.Equals ("available")){

			StartCoroutine(AdPrepared(5f));

		}

	}



	/// <summary>
	/// True only when a version was saved before and it differs from the current appData version. A
	/// first install, with an empty saved version, returns false.
	/// </summary>
	public static bool FirstTimeNewVersion()

	{

		return appData.BundleVersion != GameData.LoadBundleVersion () && GameData.LoadBundleVersion () != string.Empty;

	}



	/// <summary>
	/// Stores the current version, so FirstTimeNewVersion returns false until the version changes
	/// again.
	/// </summary>
	public static void UpdateToNewVersion()

	{

		GameData.SaveBundleVersion (appData.BundleVersion);

	}

    /// <summary>
    /// Waits one frame before enabling the button again after an ad hides.
    /// </summary>
    private IEnumerator EnableMailBtt()
	{
        yield return 0;
        GUIController.instance.EnableMailBtt ();
	}
}
