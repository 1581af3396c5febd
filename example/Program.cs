// The start: plays Unity's part. It builds the game's scene, runs it as the Android player would and reads
// the host's events from standard input, one a line: frames N, pause, resume, focus, key Escape, yes, no, quit.
using System;
using UnityEngine;
using Purchases;

public static class Program
{
	// The scene as the game's scene holds it; each component's Awake runs as it is added
	public static void BuildScene()
	{
		Application.platform = RuntimePlatform.Android;
		new GameObject("PurchasesManager", typeof(PurchasesManager));
		new GameObject("ShopCharacter", typeof(ShopCharacter));
		new GameObject("GUI", typeof(GUIController), typeof(GUICallbacks));
		new GameObject("Game", typeof(GameAttribute), typeof(GameController), typeof(PatternSystem));
		new GameObject("MainMenu", typeof(MainMenuSceneController));
		new GameObject("SoundManager", typeof(SoundManager));
		new GameObject("I2Languages", typeof(LanguageSource), typeof(TranslationsManager));
		new GameObject("Missions", typeof(Missions));
		GameObject carousel = new GameObject("CarouselPromotions", typeof(CarouselPromotionsViewController));
		GameObject root = new GameObject("UI Root");
		root.transform.SetParent(carousel.transform);
		new GameObject("CarouselView", typeof(Camera)).transform.SetParent(root.transform);
		new GameObject("OneAudience", typeof(OneAudienceUnity));
		new GameObject("AppEventHandler", typeof(GoogleAnalyticsV3), typeof(AppEventHandler));
	}

	static void Main()
	{
		bool quit = false;
		Application.quitting += () => quit = true;
		BuildScene();
		string line;
		while (!quit && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ');
			switch (words[0])
			{
				case "frames": Engine.Frames(int.Parse(words[1])); break;
				case "pause": Engine.Send("OnApplicationPause", true); break;
				case "resume": Engine.Send("OnApplicationPause", false); break;
				case "focus": Engine.Send("OnApplicationFocus", true); break;
				case "key": Engine.Release((KeyCode)Enum.Parse(typeof(KeyCode), words[1])); break;
				case "yes":
				case "no": if (Dialog.Open != null) Dialog.Open.Complete(words[0] == "yes"); break;
				case "quit": Application.Quit(); break;
			}
		}
	}
}
