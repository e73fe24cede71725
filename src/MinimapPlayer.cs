/*
 * Puts this marker above the bicycle at height 50 each frame, turned to match its heading.
 */
using UnityEngine;

public class MinimapPlayer : MonoBehaviour {

	// Update is called once per frame
	void LateUpdate()
	{
		var pos = Bicycle.instance.transform.position;
		pos.y = 50.0f;
		transform.position = pos;

		float rot = Bicycle.instance.transform.eulerAngles.y;
		Vector3 newRot = transform.eulerAngles;
		newRot.y = rot;
		transform.eulerAngles = newRot;
	}
}
