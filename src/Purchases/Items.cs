using System;
using UnityEngine;

namespace Purchases
{
	public enum CurrencyType { Coins, Bucks, RealMoney }

	public class CharacterData
	{
		public CurrencyType Currency;
		public string ProductId, AchievementId;
		public bool IsUnlocked { get { return GameData.LoadUnlockSkin(Array.IndexOf(PurchasesManager.Instance.Characters, this)); } }
	}

	public class VehicleData
	{
		public CurrencyType Currency;
		public string ProductId, AchievementId;
		public bool IsUnlocked { get { return GameData.LoadUnlockCar(Array.IndexOf(PurchasesManager.Instance.Vehicles, this)); } }
	}

	// A product of the store and what it holds
	public class Pack
	{
		public string Id, GameDataId;
		public bool IsConsumable, NoAds;
		public int Coins, Bucks;
		public int[] Characters = new int[0], Vehicles = new int[0];

		// Gives what the pack holds; the currency only when bought, not when restored
		public void OnPackBought(bool withCurrency)
		{
			if (withCurrency)
			{
				GameData.SaveCoins(GameData.LoadCoins() + Coins);
				GameData.SaveBucks(GameData.LoadBucks() + Bucks);
			}
			foreach (int i in Characters) PurchasesManager.Instance.UnlockCharacter(i, false, false);
			foreach (int i in Vehicles) PurchasesManager.Instance.UnlockVehicle(i, false, false);
			if (NoAds) PurchasesManager.Instance.BuyNoAds();
			if (!string.IsNullOrEmpty(GameDataId)) GameData.SavePackUnlocked(GameDataId, true);
			Debug.Log("Pack given: " + Id);
		}

		public void OnPackRestored() { OnPackBought(false); }

		// Takes back what the pack gave, but for what was won from a box
		public void OnRefund()
		{
			foreach (int i in Characters) if (!GameData.LoadUnlockSkinBox(i)) PurchasesManager.Instance.RefundCharacter(i);
			foreach (int i in Vehicles) if (!GameData.LoadUnlockCarBox(i)) PurchasesManager.Instance.RefundVehicle(i);
			if (NoAds) PurchasesManager.Instance.RefundNoAds();
			GameData.SavePackUnlocked(GameDataId, false);
			Debug.Log("Pack taken back: " + Id);
		}
	}
}
