// Stuff that doesn't change between versions
public class AppEventHandlerData
{
	private static AppEventHandlerData instance = new AppEventHandlerData();
	public static AppEventHandlerData Instance { get { return instance; } }

	public string LeaderboardId = "leaderboard_best_distance";
	public string BundleVersion = "1.0";
}
