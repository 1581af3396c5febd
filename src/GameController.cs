/*
 * Reads the race state through GameAttribute and changes the screen through GUIController. noAds
 * reads the saved setting on each access.
 */
using UnityEngine;

public class GameController : MonoBehaviour
{
	public static GameController instace;
	public static GameController Instance { get { return instace; } }

	public bool noAds { get { return GameData.LoadNoAds(); } }

	void Awake()
	{
		instace = this;
	}

	public bool IsPlaying() { return GameAttribute.gameAttribute.isPlaying; }

	// The player is offered Save Me again
	public void ResetSaveMe()
	{
		GUIController.instance.panel = GUIController.Panel.SaveMe;
		Debug.Log("Save Me offered again");
	}

	public void Revive()
	{
		// Restores exactly one life and returns to the Game panel, from either the Save Me video
		// or spent bucks.
		GameAttribute.gameAttribute.life = 1;
		GUIController.instance.panel = GUIController.Panel.Game;
		Debug.Log("Player revived");
	}
}
