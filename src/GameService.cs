/*
 * Thin static wrappers over Unity's Social API. Connect authenticates the local user, ReportScore
 * posts to one leaderboard id, and each of the five achievement methods routes its own id through
 * Unlock. Every request passes OnDone as its completion callback.
 */
using UnityEngine;

/// <summary>
/// Games service sign-in, leaderboard and achievements, through the engine's Social API.
/// </summary>
public static class GameService {
	private const string LeaderboardId = "leaderboard_saved_cars";
	private const string AchievementSave5CarsId = "achievement_save_5_cars";
	private const string AchievementSave50CarsId = "achievement_save_50_cars";
	private const string AchievementSave120CarsId = "achievement_save_120_cars";
	private const string AchievementSurvive1MinId = "achievement_survive_1_min";
	private const string AchievementSurvive3MinId = "achievement_survive_3_min";

	public static void Connect () {
		// Authentication completes asynchronously, so IsAuthenticated stays false until the
		// platform answers.
		Social.localUser.Authenticate(OnDone);
	}

	/// <summary>
	/// Signs in only while auto sign-in is on.
	/// </summary>
	public static void ConnectSilent () {
		if (Registry.AutoSignIn) {
			Connect();
		}
	}

	public static bool IsAuthenticated () {
		return Social.localUser.authenticated;
	}

	public static void ReportScore (int score) {
		Social.ReportScore(score, LeaderboardId, OnDone);
	}

	public static void UnlockAchievementSave5Cars () {
		Unlock(AchievementSave5CarsId);
	}

	public static void UnlockAchievementSave50Cars () {
		Unlock(AchievementSave50CarsId);
	}

	public static void UnlockAchievementSave120Cars () {
		Unlock(AchievementSave120CarsId);
	}

	public static void UnlockAchievementSurvive1Min () {
		Unlock(AchievementSurvive1MinId);
	}

	public static void UnlockAchievementSurvive3Min () {
		Unlock(AchievementSurvive3MinId);
	}

	public static void OpenLeaderboardUI () {
		Social.ShowLeaderboardUI();
	}

	public static void OpenAchievementsUI () {
		Social.ShowAchievementsUI();
	}

	private static void Unlock (string id) {
		// In the Social API a progress of 100.0 marks an achievement as fully completed, which is
		// how it gets unlocked.
		Social.ReportProgress(id, 100.0, OnDone);
	}

	private static void OnDone (bool success) {
	}
}
