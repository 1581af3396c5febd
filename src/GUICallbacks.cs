/*
 * Button handlers for the race screen that flip GameAttribute's pause and suspended flags and
 * switch GUIController's panel, so both must be awake first. Resuming goes through a three-second
 * coroutine.
 */
using System.Collections;
using UnityEngine;

public class GUICallbacks : MonoBehaviour
{
	public static GUICallbacks instance;

	void Awake()
	{
		instance = this;
	}

	public void OnClickGPPause()
	{
		// Pausing outside a race does nothing, so the panel stays as it was.
		if (!GameAttribute.gameAttribute.isPlaying) return;
		GameAttribute.gameAttribute.pause = true;
		GUIController.instance.panel = GUIController.Panel.Pause;
		Debug.Log("Game paused");
	}

	// The game leaves the screen while playing online: paused and suspended
	public void OnClickGPSuspend()
	{
		if (!GameAttribute.gameAttribute.isPlaying) return;
		GameAttribute.gameAttribute.suspended = true;
		OnClickGPPause();
	}

	public void OnClickGPResumeSuspend()
	{
		// Suspended is cleared at once, but pause stays true until the count ends.
		GameAttribute.gameAttribute.suspended = false;
		StartCoroutine(Resume());
	}

	// Three seconds' count before the race goes on
	IEnumerator Resume()
	{
		GUIController.instance.resuming = true;
		yield return new WaitForSeconds(3);
		GUIController.instance.resuming = false;
		GameAttribute.gameAttribute.pause = false;
		GUIController.instance.panel = GUIController.Panel.Game;
		Debug.Log("Game resumed");
	}

	public void OnGPSaveMeVideoComplete()
	{
		GameController.instace.Revive();
	}
}
