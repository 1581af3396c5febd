/*
 * The flag is set in Start, not Awake, so GetLoadingComplete reads false to any caller asking
 * before Start has run.
 */
using UnityEngine;

public class PatternSystem : MonoBehaviour
{
	public static PatternSystem instance;
	public static PatternSystem Instance { get { return instance; } }

	bool loadingComplete;

	void Awake()
	{
		instance = this;
	}

	// The track's patterns come with the scene
	void Start()
	{
		loadingComplete = true;
	}

	public bool GetLoadingComplete() { return loadingComplete; }
}
