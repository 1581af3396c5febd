/*
 * Holds the screen state other scripts ask about: a main panel, a popup layered over it and a few
 * flags, all plain fields read through the query methods.
 */
using UnityEngine;

// The panel on screen, the popup over it and the menu's state; nothing is drawn
public class GUIController : MonoBehaviour
{
	public enum Panel { None, Ini, News, Reward, RateMe, Premium, Game, Pause, SaveMe, Consumibles }

	public static GUIController instance;
	public static GUIController Instance { get { return instance; } }

	/// <summary>
	/// Panel starts at Ini and popup at None, the enum's first value, so the News, Reward and
	/// RateMe queries start false.
	/// </summary>
	public Panel panel = Panel.Ini, popup;
	public bool resuming, freeBoxReady, mailButton = true;
	public int highScore;

	void Awake()
	{
		instance = this;
	}

	public bool IsPanelIni() { return panel == Panel.Ini; }
	public bool IsPanelNews() { return popup == Panel.News; }
	public bool IsPanelReward() { return popup == Panel.Reward; }
	public bool IsPanelRateMe() { return popup == Panel.RateMe; }
	public bool IsPanelPause() { return panel == Panel.Pause; }
	public bool IsPanelSaveMe() { return panel == Panel.SaveMe; }
	public bool IsPanelConsumibles() { return panel == Panel.Consumibles; }
	public bool PlayerIsOnPremiunScreen() { return panel == Panel.Premium; }
	public bool IsResuming() { return resuming; }

	public void SetHighScore(int score) { highScore = score; }
	/// <summary>
	/// The banner is requested only while the saved NoAds flag is unset.
	/// </summary>
	public void ShowBanner() { if (!GameData.LoadNoAds()) AlleTro.AdMobCallRevolution.showBanner(); }
	/// <summary>
	/// Copies the shop's answer at call time; it is not refreshed on its own when the wait ends.
	/// </summary>
	public void FreeBox() { freeBoxReady = ShopCharacter.Instance.IsFreeBoxAvailable(); }
	public void DisableMailBtt() { mailButton = false; }
	public void EnableMailBtt() { mailButton = true; }
}
