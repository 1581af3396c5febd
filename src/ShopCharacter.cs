using System;
using UnityEngine;
using Purchases;

public class ShopCharacter : MonoBehaviour
{
	public static ShopCharacter instance;
	public static ShopCharacter Instance { get { return instance; } }

	// A free box every three hours, three a day (UTC)
	static readonly TimeSpan FreeBoxWait = TimeSpan.FromHours(3);
	const int FreeBoxesADay = 3;

	public int freeCoins = 100, boxCoins = 250, saveMeBucks = 10;
	public int car, skin;
	public float buyingEnd;
	bool isBuying;
	System.Random random = new System.Random();

	// A purchase in the store is under way; the time it ends is kept in buyingEnd
	public bool buying
	{
		get { return isBuying; }
		set
		{
			if (isBuying && !value) buyingEnd = Time.time;
			isBuying = value;
		}
	}

	void Awake()
	{
		instance = this;
	}

	public void AddCoins(int amount, string source)
	{
		GameData.SaveCoins(GameData.LoadCoins() + amount);
		Debug.Log(amount + " coins from " + source);
	}

	public void SelectCar(int index) { car = index; }
	public void SelectSkin(int index) { skin = index; }

	public bool MaxFreeBoxes() { return GameData.LoadFreeBoxes(DateTime.UtcNow) >= FreeBoxesADay; }
	public DateTime GetNextFreeBoxTime() { return GameData.LoadLastFreeBox() + FreeBoxWait; }
	public DateTime GetNextFreeBoxResetTime() { return DateTime.UtcNow.Date.AddDays(1); }
	public bool IsFreeBoxAvailable() { return !MaxFreeBoxes() && DateTime.UtcNow >= GetNextFreeBoxTime(); }

	// The box may hold a locked character or vehicle, kept as won from a box; else coins
	public void UseFreeBox()
	{
		if (!IsFreeBoxAvailable()) return;
		DateTime now = DateTime.UtcNow;
		GameData.SaveFreeBoxes(now, GameData.LoadFreeBoxes(now) + 1);
		GameData.SaveLastFreeBox(now);
		int skinIndex = random.Next(PurchasesManager.Instance.Characters.Length);
		int carIndex = random.Next(PurchasesManager.Instance.Vehicles.Length);
		int prize = random.Next(3);
		if (prize == 0 && !GameData.LoadUnlockSkin(skinIndex))
		{
			GameData.SaveUnlockSkinBox(skinIndex, true);
			PurchasesManager.Instance.UnlockCharacter(skinIndex, false, true);
		}
		else if (prize == 1 && !GameData.LoadUnlockCar(carIndex))
		{
			GameData.SaveUnlockCarBox(carIndex, true);
			PurchasesManager.Instance.UnlockVehicle(carIndex, false, true);
		}
		else
			AddCoins(boxCoins, "FreeBox");
	}

	// Spends bucks to revive the player (bucks bought from Save Me)
	void DoSaveMe()
	{
		if (GameData.LoadBucks() < saveMeBucks) return;
		GameData.SaveBucks(GameData.LoadBucks() - saveMeBucks);
		GameController.instace.Revive();
	}
}
