/*
 * Holds the store catalogue as index-addressed arrays and turns purchases, restores and refunds
 * into saved unlock flags through GameData. Character and vehicle indexes are also the numbers in
 * the UnlockSkin and UnlockCar keys, so reordering the arrays moves saved unlocks to other items.
 * Packs reach back through Instance to unlock their contents, so Awake must have run first.
 */
using System;
using UnityEngine;

namespace Purchases
{
	public class PurchasesManager : MonoBehaviour
	{
		private static PurchasesManager instance;
		public static PurchasesManager Instance { get { return instance; } }

		// The catalogue, as the inspector holds it
		public CharacterData[] Characters = {
			new CharacterData { Currency = CurrencyType.Coins },
			new CharacterData { Currency = CurrencyType.Coins, AchievementId = "achievement_skin_1" },
			new CharacterData { Currency = CurrencyType.Bucks },
			new CharacterData { Currency = CurrencyType.RealMoney, ProductId = "skin_03" },
			new CharacterData { Currency = CurrencyType.RealMoney, ProductId = "skin_04" } };

		// Vehicles 5 and 6 are Ryusei and Nayoko
		public VehicleData[] Vehicles = {
			new VehicleData { Currency = CurrencyType.Coins },
			new VehicleData { Currency = CurrencyType.Coins, AchievementId = "achievement_car_1" },
			new VehicleData { Currency = CurrencyType.Coins, AchievementId = "achievement_car_2" },
			new VehicleData { Currency = CurrencyType.Bucks },
			new VehicleData { Currency = CurrencyType.RealMoney, ProductId = "car_04" },
			new VehicleData { Currency = CurrencyType.RealMoney, ProductId = AppEventHandler.player3Id },
			new VehicleData { Currency = CurrencyType.RealMoney, ProductId = AppEventHandler.player4Id } };

		/// <summary>
		/// The numbers in Characters and Vehicles are indexes into the arrays above and must stay
		/// within their lengths. Packs with a GameDataId are one-time and tracked by a Pack key,
		/// and the carousel looks only at those.
		/// </summary>
		public Pack[] Packs = {
			new Pack { Id = AppEventHandler.PackIniId, GameDataId = "PackIni", Coins = 5000, Characters = new[] { 1 } },
			new Pack { Id = AppEventHandler.PackStarterId, GameDataId = "PackStarter", Bucks = 50, Vehicles = new[] { 3 }, NoAds = true },
			new Pack { Id = AppEventHandler.PackSkinsId, GameDataId = "PackSkins", Characters = new[] { 1, 2 } },
			new Pack { Id = AppEventHandler.PackCarsId, GameDataId = "PackCars", Vehicles = new[] { 1, 2, 3 } },
			new Pack { Id = AppEventHandler.PackStarterShopId, IsConsumable = true, Coins = 10000, Bucks = 20 },
			new Pack { Id = AppEventHandler.PackBoostId, IsConsumable = true, Bucks = 100 },
			new Pack { Id = AppEventHandler.PackShopSkinsId, GameDataId = "PackShopSkins", Characters = new[] { 1, 2 } },
			new Pack { Id = AppEventHandler.PackShopCarsId, GameDataId = "PackShopCars", Vehicles = new[] { 1, 2, 3 } } };

		/// <summary>
		/// These hold only currency and carry no GameDataId, so nothing is tracked after purchase.
		/// </summary>
		public Pack[] CoinPacks = { new Pack { Id = "coins_01", IsConsumable = true, Coins = 5000 } };
		public Pack[] BuckPacks = { new Pack { Id = "bucks_01", IsConsumable = true, Bucks = 50 } };

		void Awake()
		{
			instance = this;
		}

		// purchased: bought now in the store, not restored nor synced; save: written to disk at once
		public void UnlockCharacter(int index, bool purchased, bool save)
		{
			// The index must lie within Characters. The flag is written first, and the analytics
			// label is that entry's ProductId, which is null for items not sold for real money.
			GameData.SaveUnlockSkin(index, true);
			Unlocked("Character", index, Characters[index].ProductId, purchased, save);
		}

		public void UnlockVehicle(int index, bool purchased, bool save)
		{
			GameData.SaveUnlockCar(index, true);
			Unlocked("Vehicle", index, Vehicles[index].ProductId, purchased, save);
		}

		void Unlocked(string item, int index, string productId, bool purchased, bool save)
		{
			Debug.Log(item + " " + index + " unlocked");
			// Only live purchases reach analytics, with the item kind as the action and the
			// product id as the label.
			if (purchased) AlleTro.Bridge.logEventGoogleAnalytics("Purchases", item, productId);
			// Without save, flags stay unwritten until a later SaveToDisk; packs pass false and
			// free boxes pass true.
			if (save) GameData.SaveToDisk();
		}

		/// <summary>
		/// Clears only the unlock flag; box flags and pack keys are left to the caller.
		/// </summary>
		public void RefundCharacter(int index) { GameData.SaveUnlockSkin(index, false); Debug.Log("Character " + index + " taken back"); }
		public void RefundVehicle(int index) { GameData.SaveUnlockCar(index, false); Debug.Log("Vehicle " + index + " taken back"); }
		public void BuyCoinsx2() { GameData.SaveCoinsx2(true); }
		public void RefundCoinsx2() { GameData.SaveCoinsx2(false); }
		public void BuyNoAds() { GameData.SaveNoAds(true); }
		public void RefundNoAds() { GameData.SaveNoAds(false); }

		/// <summary>
		/// Entries without a ProductId are skipped, so null or unknown ids return -1. For example,
		/// skin_04 gives 4 and car_04 gives 4.
		/// </summary>
		public int GetCharacterIndex(string productId) { return Array.FindIndex(Characters, c => c.ProductId != null && c.ProductId == productId); }
		public int GetVehicleIndex(string productId) { return Array.FindIndex(Vehicles, v => v.ProductId != null && v.ProductId == productId); }
	}
}
