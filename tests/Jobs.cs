using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using AlleTro;
using Purchases;
using UnityEngine;
using Xunit;

// Each test runs in a fresh load of the game, so that its static state (the prefs, the stand-ins,
// the billing listeners) starts anew; the scene is the example's own.
public class Jobs
{
	class FreshGame : AssemblyLoadContext
	{
		public FreshGame() : base("fresh game") { }
		protected override Assembly Load(AssemblyName name)
		{
			return name.Name == "Game" || name.Name == "example" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
		}
	}

	// True where the test has just run in a fresh load, and so ends here
	static bool RunFresh([CallerMemberName] string test = null)
	{
		if (AssemblyLoadContext.GetLoadContext(typeof(Jobs).Assembly).Name == "fresh game") return false;
		File.Delete(Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt"));
		Type jobs = new FreshGame().LoadFromAssemblyPath(typeof(Jobs).Assembly.Location).GetType("Jobs");
		jobs.GetMethod(test).Invoke(Activator.CreateInstance(jobs), BindingFlags.DoNotWrapExceptions, null, null, null);
		return true;
	}

	StringWriter output = new StringWriter();

	void Start(int frames = 3)
	{
		Console.SetOut(output);
		Program.BuildScene();
		Engine.Frames(frames);
	}

	bool Printed(string line) { return output.ToString().Contains(line); }

	static string Text(string term) { return Missions.instance.GetLanguageSource().GetTermTranslation(term); }

	// A returning player, past the tutorial
	static void Returning() { GameData.SaveHighScore(100); }

	[Fact]
	public void Launching()
	{
		if (RunFresh()) return;
		Start();
		Assert.True(Printed("[AlleTro] addProduct " + AppEventHandler.NoAdsId) && Printed("[AlleTro] addProduct bucks_01") && Printed("[AlleTro] loadStore"));
		Assert.True(GameData.LoadPlayerConnected());
		Assert.Equal(1, GameData.LoadPlayerConnectionAttemps());
		Assert.True(Printed("StartSessionGoogleAnalytics"));
		Assert.True(Printed("AdMob request rewarded") && Printed("IncentivizedAdDisplayListener available save-me"));
		Assert.False(Printed("AdMobAds.Create") || Printed("Carousel"));
		Engine.Send("OnApplicationPause", true);
		Assert.Equal(Text("NOTIFICACIONES/NOTIFICACION_01"), Bridge.Notifications[0].Value);
	}
}
