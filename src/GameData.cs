/*
 * Wraps PlayerPrefs with one key per value. Bools are stored as the ints 1 or 0, per-item flags
 * append the index or id to the key, and free-box counts are keyed by day. Writes stay in
 * PlayerPrefs until SaveToDisk calls PlayerPrefs.Save.
 */
using System;
using UnityEngine;

// What the game keeps on the device, over PlayerPrefs
public static class GameData
{
	/// <summary>
	/// Any stored int other than 1 reads as false, so a stored 2 is not true.
	/// </summary>
	static bool Get(string key, bool defaultValue) { return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1; }
	static void Set(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }

	public static void SaveToDisk() { PlayerPrefs.Save(); }

	public static void SaveMissionsAttributes()
	{
		// Writes one key per slot, Mission0 to Mission2 for the three-slot array. Missions must be
		// awake, and nothing here loads these keys back.
		for (int i = 0; i < Missions.instance.progress.Length; i++)
			PlayerPrefs.SetInt("Mission" + i, Missions.instance.progress[i]);
	}

	public static bool LoadTutorial() { return Get("Tutorial", true); }
	/// <summary>
	/// Once a high score above zero is saved, the tutorial flag turns off; a score of 0 leaves the
	/// flag as it was.
	/// </summary>
	public static void DisableFirstTimeUseBehaviourIfNecessary() { if (LoadHighScore() > 0) Set("Tutorial", false); }

	public static int LoadHighScore() { return PlayerPrefs.GetInt("HighScore", 0); }
	public static void SaveHighScore(int score) { PlayerPrefs.SetInt("HighScore", score); }
	/// <summary>
	/// An empty string means no version was ever saved.
	/// </summary>
	public static string LoadBundleVersion() { return PlayerPrefs.GetString("BundleVersion", string.Empty); }
	public static void SaveBundleVersion(string version) { PlayerPrefs.SetString("BundleVersion", version); }

	public static int LoadPlayerConnectionAttemps() { return PlayerPrefs.GetInt("PlayerConnectionAttemps", 0); }
	public static void SavePlayerConnectionAttemps(int attemps) { PlayerPrefs.SetInt("PlayerConnectionAttemps", attemps); }
	public static bool LoadPlayerConnected() { return Get("PlayerConnected", false); }
	public static void SavePlayerConnected(bool connected) { Set("PlayerConnected", connected); }
	public static bool LoadShowingLeaderboard() { return Get("ShowingLeaderboard", false); }
	public static void SaveShowingLeaderboard(bool showing) { Set("ShowingLeaderboard", showing); }

	public static int LoadCoins() { return PlayerPrefs.GetInt("Coins", 0); }
	public static void SaveCoins(int coins) { PlayerPrefs.SetInt("Coins", coins); }
	public static int LoadBucks() { return PlayerPrefs.GetInt("Bucks", 0); }
	public static void SaveBucks(int bucks) { PlayerPrefs.SetInt("Bucks", bucks); }
	public static bool LoadBuyingNutsFromSaveMe() { return Get("BuyingNutsFromSaveMe", false); }
	public static void SaveBuyingNutsFromSaveMe(bool buying) { Set("BuyingNutsFromSaveMe", buying); }

	public static bool LoadNoAds() { return Get("NoAds", false); }
	public static void SaveNoAds(bool noAds) { Set("NoAds", noAds); }
	public static bool LoadCoinsx2() { return Get("Coinsx2", false); }
	public static void SaveCoinsx2(bool coinsx2) { Set("Coinsx2", coinsx2); }

	// The first character and the first car are the player's from the start
	public static bool LoadUnlockSkin(int index) { return Get("UnlockSkin" + index, index == 0); }
	public static void SaveUnlockSkin(int index, bool unlocked) { Set("UnlockSkin" + index, unlocked); }
	public static bool LoadUnlockCar(int index) { return Get("UnlockCar" + index, index == 0); }
	public static void SaveUnlockCar(int index, bool unlocked) { Set("UnlockCar" + index, unlocked); }
	// Won from a free box
	public static bool LoadUnlockSkinBox(int index) { return Get("UnlockSkinBox" + index, false); }
	public static void SaveUnlockSkinBox(int index, bool won) { Set("UnlockSkinBox" + index, won); }
	public static bool LoadUnlockCarBox(int index) { return Get("UnlockCarBox" + index, false); }
	public static void SaveUnlockCarBox(int index, bool won) { Set("UnlockCarBox" + index, won); }

	/// <summary>
	/// The key joins Pack with the id, so the id PackIni gives the key PackPackIni.
	/// </summary>
	public static bool IsPackUnlocked(string gameDataId) { return Get("Pack" + gameDataId, false); }
	public static void SavePackUnlocked(string gameDataId, bool unlocked) { Set("Pack" + gameDataId, unlocked); }

	// Free boxes opened on a day (UTC), and when the last one was
	public static int LoadFreeBoxes(DateTime day) { return PlayerPrefs.GetInt("FreeBoxes" + day.ToString("yyyyMMdd"), 0); }
	public static void SaveFreeBoxes(DateTime day, int boxes) { PlayerPrefs.SetInt("FreeBoxes" + day.ToString("yyyyMMdd"), boxes); }
	/// <summary>
	/// The time is stored as a tick-count string. With nothing saved, 0 ticks gives
	/// DateTime.MinValue, so the first box is never held back by the wait.
	/// </summary>
	public static DateTime LoadLastFreeBox() { return new DateTime(long.Parse(PlayerPrefs.GetString("LastFreeBox", "0")), DateTimeKind.Utc); }
	public static void SaveLastFreeBox(DateTime time) { PlayerPrefs.SetString("LastFreeBox", time.Ticks.ToString()); }
}
