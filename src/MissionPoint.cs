/*
 * Describes one race start: fixed or seeded random targets, how its time limit is set and which
 * missions it unlocks. On Start it registers with GameManager as a regular or end-game mission and
 * finds its minimap marker. Each frame it tints that marker according to whether it counts as
 * completed.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionPoint : MonoBehaviour {
	public List<Transform> TargetPoints;

	public string Name = "Alley cat";
	public string Difficulty = "Easy";

	[HideInInspector]
	public float BestTime;

	[Header("Points")]
	public bool UseRandomPoints = true;
	public int Seed = 1337;
	public int PointsToSpawn = 4;
	public float MaxPointDist = 500;
	
	[Header("Delivery time")]
	public bool CalculateDeliveryTime = true;
	public float DeliverySpeedFactor = 14.0f;
	/// <summary>
	/// Used only when CalculateDeliveryTime is false.
	/// </summary>
	public float DeliveryTime = -1.0f;

	[Header("Unlocks")]
	public bool UnlockAtEnd;
	//If unlock at end = false, this mission can be completed to unlocked
	public List<MissionPoint> MissionsToUnlock;

	private MinimapTargetPoint targetPoint;
	private Renderer targetPointRenderer;

	public bool IsUnlocked = true;

	/// <summary>
	/// End-game missions never report as completed, so their marker and best-time display stay in
	/// the default state.
	/// </summary>
	public bool WasCompleted {
		get {
			return GameManager.instance.CompletedMissions.Contains(this) && !UnlockAtEnd;
		}
	}

	void Start () {
		if (!UnlockAtEnd) {
			GameManager.instance.MissionPoints.Add(this);
		} else {
			GameManager.instance.UnlockAtEndPoints.Add(this);
		}

		targetPoint = GetComponentInChildren<MinimapTargetPoint>();
		targetPointRenderer = targetPoint.gameObject.GetComponent<Renderer>();
	}

	void Update () {
		targetPointRenderer.material = WasCompleted ? TrafficSimulation.instance.MinimapMissionCompletedMaterial : TrafficSimulation.instance.MinimapMissionMaterial;
	}
}
