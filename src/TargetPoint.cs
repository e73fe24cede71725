/*
 * Pulses the width and depth of WorldTransform by ±10% around a base of twice its starting width
 * and depth and 0.7 of its height, with a period of about 2.1 seconds.
 */
using UnityEngine;

public class TargetPoint : MonoBehaviour {

  public Transform WorldTransform;

  private float timer;

  private Vector3 startScale;

  // Use this for initialization
  void Start () {
    startScale = WorldTransform.localScale;

    startScale.x *= 2f;
    startScale.y *= 0.7f;
    startScale.z *= 2f;
  }
	
	// Update is called once per frame
	void Update () {
      timer += Time.deltaTime;
      Vector3 scale = WorldTransform.localScale;

      scale = startScale + 0.1f * Mathf.Sin(timer*3) * startScale;
      scale.y = startScale.y;
      WorldTransform.localScale = scale;

  }
}
