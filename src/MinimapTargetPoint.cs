/*
 * Places a minimap marker over its TargetPoint. When the point is farther than the camera's
 * orthographic size, the marker is pinned at that radius in the point's direction.
 */
using UnityEngine;

public class MinimapTargetPoint : MonoBehaviour {
	public Transform TargetPoint;
	private Material defaultMat;
	private Renderer rend;
	private float zFightOffset;
	
	private void Awake()
	{
		rend = GetComponent<Renderer>();
		defaultMat = rend.material;
		zFightOffset = Random.value;
	}

	void LateUpdate()
	{
		var delta = TargetPoint.position - MinimapCamera.instance.transform.position;
		delta.y = 0.0f;
		var maxSize = MinimapCamera.instance.Cam.orthographicSize;
		var size = Mathf.Min(maxSize, delta.magnitude);
		var newPos = MinimapCamera.instance.transform.position + delta.normalized * size;

		// A random offset of under one unit keeps overlapping markers at different heights.
		newPos.y = 200.0f + zFightOffset;
		transform.position = newPos;
	}
}
