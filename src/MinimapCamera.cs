/*
 * Holds the overhead minimap camera above the bicycle, clamped inside the map bounds, and turns it
 * with the bicycle or keeps it facing north (N toggles). The mouse wheel zooms within MinZoom to
 * MaxZoom, and the view widens with speed. During a mission countdown it frames every target
 * instead.
 */
using UnityEngine;

public class MinimapCamera : MonoBehaviour {
	public static MinimapCamera instance;
	float MinimapSize;

	public Camera Cam;
	public float MinimapClamp = 300.0f;
	public float DefaultSize = 550.0f;
	public float VeloSizeIncrease = 10.0f;

	public float ZoomSpeed = 20.0f;
	public float MinZoom = 200.0f;
	public float MaxZoom = 700.0f;

	public bool FollowPlayerRot = true;

	private void Awake()
	{
		Cam = GetComponent<Camera>();
		instance = this;
		MinimapSize = DefaultSize;
	}

	void LateUpdate()
	{
		var pos = Bicycle.instance.transform.position;
		// With MinimapClamp 300, x stays within 293 to 907 so the view does not go past the map
		// edge.
		pos.x = Mathf.Clamp(pos.x, -7.0f + MinimapClamp, 1207.0f - MinimapClamp);
		pos.y = 500.0f;
		pos.z = Mathf.Clamp(pos.z, -7.0f + MinimapClamp, 907.0f - MinimapClamp);
		transform.position = pos;

		if (Input.GetKeyDown(KeyCode.N)) {
			FollowPlayerRot = !FollowPlayerRot;
		}

		if (FollowPlayerRot) {
			Vector3 rot = transform.eulerAngles;
			rot.y = Bicycle.instance.transform.eulerAngles.y;
			transform.eulerAngles = rot;
		} else {
			Vector3 rot = transform.eulerAngles;
			rot.y = 0.0f;
			transform.eulerAngles = rot;
		}

		MinimapSize += ZoomSpeed * Input.mouseScrollDelta.y;
		MinimapSize = Mathf.Clamp(MinimapSize, MinZoom, MaxZoom);

		// CalcMinimapSize returns the distance from the targets' centroid to the farthest target;
		// it is scaled by 1.3 for a margin.
		float size = GameManager.instance.MissionCountingDown ? CalcMinimapSize() * 1.3f : MinimapSize;

		var targetSize = size + Bicycle.instance.Velocity.magnitude * VeloSizeIncrease;
		Cam.orthographicSize = Mathf.Lerp(Cam.orthographicSize, targetSize, Time.deltaTime * 5.0f);
	}

	float CalcMinimapSize()
	{
		var game = GameManager.instance;

		var points = game.ActiveTargetPoints;
		var middle = Vector3.zero;
		foreach (var point in points) {
			middle += point.transform.position;
		}
		middle /= points.Count;

		float size = 0.0f;
		foreach (var point in points) {
			var dist = Vector3.Distance(middle, point.transform.position);
			if (dist > size) {
				size = dist;
			}
		}

		return size;
	}
}
