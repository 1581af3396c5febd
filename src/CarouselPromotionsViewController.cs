/*
 * Checks on start whether any pack tied to a GameDataId is still locked and tells onShown at once.
 * Only if one is locked does it call onClosed after the given seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using Purchases;

public class CarouselPromotionsViewController : MonoBehaviour
{
	// Shows the packs the player lacks, if any, and closes after the seconds given
	public void ShowIfMustShowOnStart(Action<bool> onShown, Action onClosed, float seconds)
	{
		StartCoroutine(Show(onShown, onClosed, seconds));
	}

	IEnumerator Show(Action<bool> onShown, Action onClosed, float seconds)
	{
		// Packs without a GameDataId, the consumable ones, never count. PurchasesManager must be
		// awake before this runs.
		bool shown = Array.Exists(PurchasesManager.Instance.Packs, p => !string.IsNullOrEmpty(p.GameDataId) && !GameData.IsPackUnlocked(p.GameDataId));
		Debug.Log(shown ? "Carousel shown" : "Carousel: nothing to show");
		onShown(shown);
		if (!shown) yield break;
		yield return new WaitForSeconds(seconds);
		Debug.Log("Carousel closed");
		onClosed();
	}
}
