/*
 * Holds the mission progress that GameData.SaveMissionsAttributes writes out, and finds the
 * LanguageSource on TranslationsManager's object.
 */
using UnityEngine;

public class Missions : MonoBehaviour
{
	public static Missions instance;

	public int[] progress = new int[3]; // the three missions under way

	void Awake()
	{
		instance = this;
	}

	public LanguageSource GetLanguageSource() { return TranslationsManager.Instance.GetComponent<LanguageSource>(); }
}
