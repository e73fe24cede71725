/*
 * Runs the bicycle game's mission loop. A single instance loads saved progress from PlayerPrefs on
 * its first Update. After that, each frame either watches for the player stopping at an unlocked
 * mission point or moves the active mission through a countdown, a delivery timer and target
 * pickups. StartMission spawns target points and sets the time limit. CompleteCurrentMission and
 * FailCurrentMission end the mission, show the mission points again and start five-second result
 * timers that Update counts down. Completion unlocks missions and records best times, and once
 * every mission point is completed it adds the end-game points; progress is written back to
 * PlayerPrefs on quit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {
	public TargetPoint TargetPointPrefab;
	/// <summary>
	/// Set in Awake; GameUI, MinimapCamera and MissionPoint reach the manager through it.
	/// </summary>
	public static GameManager instance;
	public bool TutorialOver;
	public float MissionCountdownTimer;
	public bool MissionCountingDown;

	public MissionPoint ActiveMission;
	public MissionPoint NearMission;
	public MissionPoint CompletedMission;
	public MissionPoint FailedMission;

	public List<TargetPoint> ActiveTargetPoints;
	public List<TargetPoint> ReachedTargetPoints;

	public float DeliveryTime;

	/// <summary>
	/// Seconds left to show the completed or failed result; set to 5 when a mission ends and
	/// counted down in Update.
	/// </summary>
	float missionCompleteTimer;
	float missionFailedTimer;

	[HideInInspector]
	public bool LastMissionWasNewRecord;

	[HideInInspector]
	public bool GameCompleted;
	public bool GameCompletedFromSave;

	[HideInInspector]
	public float GameTimer;
	public float TotalGameTime;

	/// <summary>
	/// Grows while F2 is held and drops back to zero as soon as it is released.
	/// </summary>
	float resetSaveTimer;
	bool init;

	PostProcessingBehaviour postProcessing;
	public bool PlayerCanControl = true;

	private void Awake()
	{
		instance = this;
		postProcessing = GetComponent<PostProcessingBehaviour>();
	}

	private void OnApplicationQuit()
	{
		var save = CreateSaveGame();
		var json = save.ToJson();
		PlayerPrefs.SetString("save", json);
		PlayerPrefs.Save();
	}

	public List<MissionPoint> UnlockAtEndPoints = new List<MissionPoint>(); 
	public List<MissionPoint> MissionPoints = new List<MissionPoint>(); //All possible mission points
	public List<MissionPoint> CompletedMissions = new List<MissionPoint>(); //All completed missions. Distinct. 
	public List<Prop> AllProps = new List<Prop>(); 

	void Update()
	{
		// Loading waits for the first Update so that each MissionPoint's Start has already
		// registered itself in MissionPoints or UnlockAtEndPoints.
		if (!init) {
			init = true;
			var saveGameString = PlayerPrefs.GetString("save");
			var saveGame = SaveGame.FromJson(saveGameString);
			if (saveGame != null) {
				LoadSaveGame(saveGame);
			}
			SetMissionPointObjectsActive(false);

			SetMissionPointObjectsActive(true);
			// End-game points stay hidden until CompleteCurrentMission moves them into
			// MissionPoints.
			foreach (var point in UnlockAtEndPoints) {
				point.gameObject.SetActive(false);
			}
		}

		if (Input.GetKeyDown(KeyCode.M)) {
			AchievementHelper.UnlockAchievement("ACH_5");
			postProcessing.profile.motionBlur.enabled = !postProcessing.profile.motionBlur.enabled;
		}

		if (Input.GetKey(KeyCode.F2)) {
			resetSaveTimer += Time.deltaTime;
			// Holding F2 for two seconds wipes the save and reloads the scene.
			if (resetSaveTimer >= 2.0f) {
				PlayerPrefs.SetString("save", string.Empty);
				PlayerPrefs.Save();
				SceneManager.LoadScene(SceneManager.GetActiveScene().name);
			}
		} else {
			resetSaveTimer = 0.0f;
		}

		if (Input.GetKeyDown(KeyCode.Escape)) {
			Application.Quit();
		}

		GameTimer += Time.deltaTime;
		// When the result display runs out, the new-record flag is cleared along with the
		// completed mission.
		if (CompletedMission != null) {
			missionCompleteTimer -= Time.deltaTime;
			if (missionCompleteTimer <= 0.0f) {
				LastMissionWasNewRecord = false;
				CompletedMission = null;
			}
		}
		if (FailedMission != null) {
			if (Input.GetKeyDown(KeyCode.R) && !Bicycle.instance.WasHit) {
				RestartToMission(FailedMission);
			}

			missionFailedTimer -= Time.deltaTime;
			if (missionFailedTimer <= 0.0f) {
				FailedMission = null;
			}
		}

		// Control is given back every frame and only taken away during the countdown below.
		PlayerCanControl = true;
		if (ActiveMission != null) {

			MissionCountdownTimer -= Time.deltaTime;
			// MissionCountdownTimer starts at 5, so the player is frozen for five seconds;
			// DeliveryTime only starts to drop once the countdown goes negative.
			if (MissionCountdownTimer >= 0.0f) {
				MissionCountingDown = true;
				PlayerCanControl = false;
			} else {
				MissionCountingDown = false;

				DeliveryTime -= Time.deltaTime;
				// The early return skips the rest of the frame, because FailCurrentMission has
				// already cleared ActiveMission.
				if (DeliveryTime <= 0.0f || (Input.GetKeyDown(KeyCode.F4) && Application.isEditor)) {
					FailCurrentMission();
					Bicycle.instance.MissionFailedSource.Play();
					return;
				}

				// The loop runs backwards so that RemoveAt(i) does not skip the next element.
				for (int i = ActiveTargetPoints.Count - 1; i >= 0; i--) {
					var point = ActiveTargetPoints[i];
					// TargetPointDist serves as the pickup radius here, measured as a 3D distance.
					if (Vector3.Distance(point.transform.position, Bicycle.instance.transform.position) <= TargetPointDist) {
						Bicycle.instance.TargetHitSource.Play();
						GameUI.instance.TargetHit();
						Destroy(point.gameObject);
						ActiveTargetPoints.RemoveAt(i);
						ReachedTargetPoints.Add(point);
					}
				}

				if (ActiveTargetPoints.Count == 0 || (Input.GetKeyDown(KeyCode.F3) && Application.isEditor)) {
					// When the count is zero this destroys nothing; it only matters for the
					// editor-only F3 shortcut, which ends the mission with points still standing.
					foreach (var point in ActiveTargetPoints) {
						Destroy(point.gameObject);
					}
					Bicycle.instance.MissionCompletedSource.Play();
					CompleteCurrentMission();
					return;
				}
			}
			if (Input.GetKeyDown(KeyCode.R) && !Bicycle.instance.WasHit) {
				RestartToMission(ActiveMission);
			}
		} else {
			// NearMission is rebuilt every frame. When several active points are within
			// NearMissionDist, the last one in list order wins.
			NearMission = null;
			foreach (var mission in MissionPoints) {
				if (!mission.gameObject.activeInHierarchy) {
					continue;
				}
				var dist = Vector3.Distance(mission.transform.position, Bicycle.instance.transform.position);
				if (dist < NearMissionDist) {
					NearMission = mission;
				}
				// A mission starts only when the bicycle is within TargetPointDist, moving at 0.5
				// or slower, and not hit.
				if (dist <= TargetPointDist && Bicycle.instance.Velocity.magnitude <= 0.5f && !Bicycle.instance.WasHit) {
					StartMission(mission);
				}
			}
		}
	}

	public void SetMissionPointObjectsActive(bool activate) {
		foreach (var point in MissionPoints) {
			// Activating shows only unlocked points, while deactivating hides every point.
			if (activate && !point.IsUnlocked) {
				continue;
			}
			point.gameObject.SetActive(activate);
		}
	}

	public void CompleteCurrentMission()
	{
		CompletedMission = ActiveMission;
		missionCompleteTimer = 5.0f;

		// A random-point mission with Seed -1 uses a time-based seed, so its layout differs on
		// each run.
		if (CompletedMission.UseRandomPoints && CompletedMission.Seed == -1) {
			AchievementHelper.UnlockAchievement("ACH_3");
		}

		foreach (var mission in CompletedMission.MissionsToUnlock) {
			mission.IsUnlocked = true;
		}

		// BestTime holds the delivery time left over, so higher is better; for example, 42 s left
		// against a BestTime of 30 counts as a new record. A fresh mission has BestTime 0, so any
		// positive remainder beats it.
		if (DeliveryTime > CompletedMission.BestTime) {
			LastMissionWasNewRecord = true;
			CompletedMission.BestTime = DeliveryTime;
		}

		if (!CompletedMissions.Contains(CompletedMission)) {
			CompletedMissions.Add(CompletedMission);
		}

		// CompletedMissions has no duplicates, so equal counts mean every point in MissionPoints
		// is done.
		if (CompletedMissions.Count == MissionPoints.Count || (Application.isEditor && Input.GetKey(KeyCode.Return))) {
			if (!GameCompleted) {
				GameCompleted = true;
				TotalGameTime = GameTimer;
				// This checks GameTimer against 20 minutes (1200 seconds).
				if (TotalGameTime <= 20.0f * 60.0f) {
					AchievementHelper.UnlockAchievement("ACH_4");
				}
				AchievementHelper.UnlockAchievement("ACH_0");

				// Adding these points to MissionPoints makes them show and be saved. The
				// GameCompleted guard keeps this block from running again.
				foreach (var point in UnlockAtEndPoints) {
					point.IsUnlocked = true;
					MissionPoints.Add(point);
				}
			}
		}

		SetMissionPointObjectsActive(true);
		ActiveMission = null;
	}

	/// <summary>
	/// Removes leftover targets, skipping ones already destroyed, places the bicycle at the mission
	/// point on the ground plane, snaps the camera, clears all mission states and starts the
	/// mission again.
	/// </summary>
	public void RestartToMission(MissionPoint mission) {
		foreach (var point in ActiveTargetPoints) {
			if (point != null) {
				Destroy(point.gameObject);
			}
		}
		Bicycle.instance.Velocity = Vector3.zero;
		var pos = mission.transform.position;
		pos.y = 0.0f;
		Bicycle.instance.transform.position = pos;
		GameCamera.instance.SnapCamera();
		CompletedMission = FailedMission = ActiveMission = null;
		StartMission(mission);
	}

	public void FailCurrentMission()
	{
		// The failed mission stays set for five seconds so that R can restart it from Update.
		FailedMission = ActiveMission;
		missionFailedTimer = 5.0f;

		foreach (var point in ActiveTargetPoints) {
			Destroy(point.gameObject);
		}

		SetMissionPointObjectsActive(true);
		ActiveMission = null;
	}

	public int PointCount = 5;
	public float MaxSpawnDist = 1000.0f;
	/// <summary>
	/// This distance is used both as the pickup radius and as the radius for starting a mission.
	/// </summary>
	public float TargetPointDist = 5.0f; // Distance to points to touch
	public float StartMissionDist = 5.0f;
	public float NearMissionDist = 15.0f;
	
	/// <summary>
	/// Picks random roads, sides and positions and keeps retrying until the candidate is at least
	/// 100 Manhattan units from every point in curList and within maxDist of the bicycle. Only then
	/// does it instantiate the prefab.
	/// </summary>
	public TargetPoint SpawnTargetPoint(List<TargetPoint> curList, float maxDist)
	{
		//Find random road, random side and random pos on road
		List<Road> roads = TrafficSimulation.instance.World.Roads;
		bool valid = true;
		Vector3 pos;
		do {
			valid = true;
			var road = roads[UnityEngine.Random.Range(0, roads.Count)];
			float side = -1.0f;
			if (UnityEngine.Random.value > 0.5f) {
				side = 1.0f;
			}
			pos = RoadObject.GetRoadPos(road, UnityEngine.Random.value, side);
			if (curList.Count > 0) {
				float minDist = curList.Min(x => ManhattanDist(pos, x.transform.position));
				if (minDist < 100.0f) {
					valid = false;
				}
			}

			if (Vector3.Distance(Bicycle.instance.transform.position, pos) > maxDist) {
				valid = false;
			}
		} while (!valid);

		var target = Instantiate(TargetPointPrefab, pos, Quaternion.identity);
		return target;
	}

	/// <summary>
	/// Each new point is checked against the points already in targets, so the spawned set is
	/// spread out.
	/// </summary>
	public List<TargetPoint> GetTargetPoints() {
		List<TargetPoint> targets = new List<TargetPoint>();
		for (int i = 0; i < PointCount; i++) {
			targets.Add(SpawnTargetPoint(targets, MaxSpawnDist));
		}

		return targets;
	}
	
	private static float ManhattanDist(Vector3 a, Vector3 b)
	{
		// Only x and z count; for example, (0,0,0) to (3,5,4) gives 3 + 4 = 7.
		return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.z - b.z);
	}

	//Assume points are on road where they can be reached
	public static float DetermineDistanceBetweenPoints(List<TargetPoint> targetPoints)
	{
		// Tries every visiting order (5 points give 120 permutations) and adds the distance from
		// the bicycle to the first point plus each step between points. It returns the shortest
		// total.
		IEnumerable<IEnumerable<TargetPoint>> permutations = PermutationHelper.Permute(targetPoints);
		float minDist = float.MaxValue;
		foreach (var permutation in permutations) {
			var curPoints = permutation.ToList();

			float routeDist = ManhattanDist(Bicycle.instance.transform.position, curPoints[0].transform.position);
			for (int i = 0; i < curPoints.Count - 1; i++) {
				routeDist += ManhattanDist(curPoints[i].transform.position, curPoints[i + 1].transform.position);
			}
			if (routeDist < minDist) {
				minDist = routeDist;
			}
		}
		return minDist;
	}

	public void StartMission(MissionPoint mission)
	{
		ActiveTargetPoints.Clear();
		ReachedTargetPoints.Clear();

		ActiveMission = mission;
		MissionCountdownTimer = 5.0f;

		if (mission.UseRandomPoints) {
			// The global Random state is saved here and restored after spawning, so the seeded
			// sequence does not disturb other random use.
			var oldSeed = UnityEngine.Random.state;
			if (mission.Seed == -1) {
				// The cast keeps only the low 32 bits of the tick count.
				UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
			} else {
				UnityEngine.Random.InitState(mission.Seed);
			}
			// These overwrite the manager's inspector values with the mission's settings.
			MaxSpawnDist = mission.MaxPointDist;
			PointCount = mission.PointsToSpawn;
			ActiveTargetPoints = GetTargetPoints();

			UnityEngine.Random.state = oldSeed;
		} else {
			ActiveTargetPoints = new List<TargetPoint>();
			foreach (var point in ActiveMission.TargetPoints) {
				var position = point.transform.position;
				// Fixed targets are flattened to y = 0, just like the bicycle's restart position.
				position.y = 0.0f;
				var targetPoint = Instantiate(TargetPointPrefab, position, Quaternion.identity);
				ActiveTargetPoints.Add(targetPoint);
			}
		}

		if (mission.CalculateDeliveryTime) {
			// The route starts at the bicycle's current position; for example, 700 units / factor
			// 14 gives 50 seconds.
			DeliveryTime = DetermineDistanceBetweenPoints(ActiveTargetPoints) / mission.DeliverySpeedFactor;
		} else {
			DeliveryTime = mission.DeliveryTime;
		}
		// Mission points are hidden while a mission runs, so no other mission can be started.
		SetMissionPointObjectsActive(false);
	}

	/// <summary>
	/// Only points in MissionPoints are saved, so end-game points are stored only once they have
	/// been added there.
	/// </summary>
	public SaveGame CreateSaveGame()
	{
		var save = new SaveGame();

		foreach (var point in MissionPoints) {
			var saveMission = SavedMission.FromGame(point);
			save.SavedMissions.Add(saveMission);
		}

		save.GameCompleted = GameCompleted;
		save.TutorialOver = TutorialOver;
		return save;
	}

	private void LoadSaveGame(SaveGame saveGame)
	{
		foreach (var point in MissionPoints) {
			// Saved data is matched to missions by Name.
			var savedMission = saveGame.SavedMissions.FirstOrDefault(x => x.MissionName == point.Name);
			if (savedMission != null) {
				point.IsUnlocked = savedMission.IsUnlocked;
				point.BestTime = savedMission.BestTime;
				// A positive best time is treated as proof that the mission was completed.
				if (point.BestTime > 0.0f) {
					CompletedMissions.Add(point);
				}
			}
		}

		// The loop runs backwards because unlocked end-game points are removed from
		// UnlockAtEndPoints while they are moved into MissionPoints.
		for (int i = UnlockAtEndPoints.Count - 1; i >= 0; i--) {
			var point = UnlockAtEndPoints[i];
			
			var savedMission = saveGame.SavedMissions.FirstOrDefault(x => x.MissionName == point.Name);
			if (savedMission != null) {
				point.IsUnlocked = savedMission.IsUnlocked;
				point.BestTime = savedMission.BestTime;
				if (point.IsUnlocked && !MissionPoints.Contains(point)) {
					MissionPoints.Add(point);
					UnlockAtEndPoints.RemoveAt(i);
				}
			}
		}

		TutorialOver = saveGame.TutorialOver;
		GameCompleted = saveGame.GameCompleted;
		// GameUI uses this flag to hold back the completion banner when the game was finished in
		// an earlier session.
		if (GameCompleted) {
			GameCompletedFromSave = true;
		}
	}
}
