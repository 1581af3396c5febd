/*
 * Race flags and lives, shared through the static gameAttribute, which is set when Awake runs.
 */
using UnityEngine;

public class GameAttribute : MonoBehaviour
{
	public static GameAttribute gameAttribute;

	public bool isPlaying, pause, suspended;
	public int life = 1;

	void Awake()
	{
		gameAttribute = this;
	}
}
