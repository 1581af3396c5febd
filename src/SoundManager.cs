/*
 * Keeps a paused flag that silences Play until ResumeAllSounds. Sounds asked for while paused are
 * dropped, not queued.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	private static SoundManager instance;
	public static SoundManager Instance { get { return instance; } }

	public bool paused;

	void Awake()
	{
		instance = this;
	}

	public void Play(string sound) { if (!paused) Debug.Log("Sound " + sound); }
	public void PauseAllSounds() { paused = true; Debug.Log("Sounds paused"); }
	public void ResumeAllSounds() { paused = false; Debug.Log("Sounds resumed"); }
}
