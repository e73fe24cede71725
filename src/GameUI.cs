/*
 * Shows the intro title, adds the subtitle at 3 seconds and switches to the HUD at 7 seconds.
 * Every frame it clears all texts and fills in a message by priority: completed mission, failed
 * mission, active mission (countdown, time left and goals), then nearby mission. A ten-second
 * banner for finishing the game overrides the rest. TargetHit enlarges the goal counter, which
 * then eases back to normal size.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameUI : MonoBehaviour {
	public Text TimeText;
	public Text MissionDescriptionText;
	public Text DeliveryGoalsText;
	public Text CountdownText;
	public Transform UIParent;
	public Text Title;
	public Text Subtitle;

	float introTimer;
	public bool IntroOver;

	public static GameUI instance;

	private void Awake()
	{
		instance = this;
		Title.gameObject.SetActive(true);
		Subtitle.gameObject.SetActive(false);
		UIParent.gameObject.SetActive(false);
	}

	float gameCompletedTimer;
	
	void Update()
	{
		if (!IntroOver) {
			introTimer += Time.deltaTime;
			if (introTimer >= 3.0f) {
				Subtitle.gameObject.SetActive(true);
			}
			if (introTimer >= 7.0f) {
				IntroOver = true;
				UIParent.gameObject.SetActive(true);
				Title.gameObject.SetActive(false);
				Subtitle.gameObject.SetActive(false);
			}
		}

		var game = GameManager.instance;

		TimeText.text = string.Empty;
		MissionDescriptionText.text = string.Empty;
		DeliveryGoalsText.text = string.Empty;
		CountdownText.text = string.Empty;
		if (game.CompletedMission != null) {
			if (game.CompletedMission.UnlockAtEnd) {
				MissionDescriptionText.text = game.CompletedMission.Name + " completed!\n";
			} else {
				var bestTimeStr = FormatTime(Mathf.RoundToInt(game.CompletedMission.BestTime));
				var newRecordStr = string.Empty;
				if (game.LastMissionWasNewRecord) {
					newRecordStr = "\n(new record!)";
				}
				MissionDescriptionText.text = game.CompletedMission.Name + " completed!\n<size=60>" + bestTimeStr + " remaining!" + newRecordStr + "</size>";
			}

		} else if (game.FailedMission != null) {
			MissionDescriptionText.text = game.FailedMission.Name + " failed!\nPress R to retry!";
		} else if (game.ActiveMission != null) {
			// Rounding up turns 4.2 into 5, and a timer between -1 and 0 gives 0, so "GO!" shows
			// for one second after the countdown; below that nothing is shown.
			int intCountdown = Mathf.CeilToInt(game.MissionCountdownTimer);
			if (intCountdown >= 1) {
				CountdownText.text = intCountdown + "!";
			} else if (intCountdown == 0) {
				CountdownText.text = "GO!";
			}

			TimeText.text = FormatTime(Mathf.RoundToInt(game.DeliveryTime));

			// The total is the targets still active plus those already reached.
			var maxTargets = game.ActiveTargetPoints.Count + game.ReachedTargetPoints.Count;
			DeliveryGoalsText.text = game.ReachedTargetPoints.Count + "/" + maxTargets;
		} else if (game.NearMission != null) {
			var difficultyStr = game.NearMission.Difficulty.ToLower();
			var bestTimeStr = "-";
			if (game.NearMission.WasCompleted) {
				bestTimeStr = FormatTime(Mathf.RoundToInt(game.NearMission.BestTime));
			}
			var titleStr = "Race: " + game.NearMission.Name.ToLower() + "\n";
			var bestTimeLine = "Best time: " + bestTimeStr + "\n";
			if (game.NearMission.UnlockAtEnd) {
				bestTimeLine = string.Empty;
			}

			MissionDescriptionText.text = titleStr + "<size=60>" + bestTimeLine + "Stand in circle to start!</size>";
		}

		if (game.GameCompleted && !game.GameCompletedFromSave) {
			gameCompletedTimer += Time.deltaTime;
			if (gameCompletedTimer <= 10.0f) {
				MissionDescriptionText.text = "You completed all races!\n" +
											  "<size=60>Time:" + FormatTime(Mathf.RoundToInt(game.TotalGameTime)) + "\n" +
											  "Gold bike + random races unlocked</size>";
			}
		}

		// Eases the scale from TargetHit back toward 1.
		DeliveryGoalsText.transform.localScale = Vector3.Lerp(DeliveryGoalsText.transform.localScale, Vector3.one, Time.deltaTime * 4.0f);
	}

	public void TargetHit()
	{
		DeliveryGoalsText.transform.localScale *= 1.3f;
	}

	/// <summary>
	/// Turns 125 seconds into "02:05"; negative inputs, such as -5, come out as "00:00".
	/// </summary>
	private static string FormatTime(int totalSeconds)
	{
		int seconds = totalSeconds % 60;
		int minutes = totalSeconds / 60;
		
		if (seconds < 0) seconds = 0;
		if (minutes < 0) minutes = 0;
		
		string minutesStr = minutes.ToString("D2");
		string secondsStr = seconds.ToString("D2");
		return minutesStr + ":" + secondsStr;
	}
}
