/*
 * Looks up a term's translation in the LanguageSource on its own object, which must carry one.
 */
using UnityEngine;

public class TranslationsManager : MonoBehaviour
{
	private static TranslationsManager instance;
	public static TranslationsManager Instance { get { return instance; } }

	void Awake()
	{
		instance = this;
	}

	public string GetTranslationWithFullId(string fullId) { return GetComponent<LanguageSource>().GetTermTranslation(fullId); }
}
