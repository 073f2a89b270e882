/*
 * Holds the single game-wide state: layer ids, the Initial/Playing/Paused/GameOver state, the
 * score and timestamps. Each state change raises GameStateChanged. Awake publishes the instance,
 * initializes Registry and connects GameService. GameOver saves a new best score and unlocks
 * achievements when the player is authenticated.
 */
using System;
using UnityEngine;

public class GameManager : MonoBehaviour {
	/// <summary>
	/// These must match the project's physics layers; CarAI and CarCheck compare object layers
	/// against them.
	/// </summary>
	public const int CarLayerId = 8;
	public const int CarCheckLayerId = 10;
	public const int CarTapLayerId = 11;

	public const int GameVersion = 8;

	private static GameManager mInstance;

	public enum EnState {
		Initial,
		Playing,
		Paused,
		GameOver
	}
	public Action GameStateChanged;

	private float mStartTime;

	public static GameManager Instance {
		get { return mInstance; }
	}

	private void Awake () {
		// The last GameManager to wake becomes the instance.
		mInstance = this;
		Registry.Initialize();
		if (Registry.IsGameFirstRun) {
			GameService.Connect();
		} else {
			GameService.ConnectSilent();
		}
	}

	private void Start () {
		Application.targetFrameRate = 30;
	}

	public EnState GameState { get; private set; }

	public int Score { get; private set; }

	public float TimeAtLastGameOver { get; private set; }

	public void IncreaseScore () {
		Score++;
	}

	public void StartGame () {
		GameState = EnState.Playing;
		Score = 0;
		mStartTime = Time.time;
		if (null != GameStateChanged) {
			GameStateChanged();
		}
	}

	public void PauseGame () {
		GameState = EnState.Paused;
		// A time scale of 0 freezes physics and the Time.time-based timers in CarAI until
		// ResumeGame restores 1.
		Time.timeScale = 0;
		if (null != GameStateChanged) {
			GameStateChanged();
		}
	}

	public void ResumeGame () {
		GameState = EnState.Playing;
		Time.timeScale = 1f;
		if (null != GameStateChanged) {
			GameStateChanged();
		}
	}

	public void GameOver () {
		GameState = EnState.GameOver;
		// CarAI keeps saving poses for a short time after this moment.
		TimeAtLastGameOver = Time.time;
		if (null != GameStateChanged) {
			GameStateChanged();
		}

		// Registry is saved only when the best score improves.
		if (Score > Registry.BestScore) {
			Registry.BestScore = Score;
			if (GameService.IsAuthenticated()) {
				GameService.ReportScore(Score);
			}

			Registry.Save();
		}

		if (GameService.IsAuthenticated()) {
			// Thresholds stack: a score of 60 unlocks both the 5-car and 50-car achievements.
			if (Score >= 5) {
				GameService.UnlockAchievementSave5Cars();
			}
			if (Score >= 50) {
				GameService.UnlockAchievementSave50Cars();
			}
			if (Score >= 120) {
				GameService.UnlockAchievementSave120Cars();
			}

			// Time.time follows the time scale, so time spent paused is not counted.
			float playerTime = Time.time - mStartTime;
			if (playerTime >= 60f) {
				GameService.UnlockAchievementSurvive1Min();
			}
			if (playerTime >= 180f) {
				GameService.UnlockAchievementSurvive3Min();
			}
		}
	}
}
