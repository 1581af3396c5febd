/*
 * Reports whether the menu camera is moving, through the static Instance set in Awake; nothing
 * here sets animating.
 */
using UnityEngine;

public class MainMenuSceneController : MonoBehaviour
{
	private static MainMenuSceneController instance;
	public static MainMenuSceneController Instance { get { return instance; } }

	public bool animating; // the menu's camera moves

	void Awake()
	{
		instance = this;
	}

	public bool IsAnimation() { return animating; }
}
