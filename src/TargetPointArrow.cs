/*
 * Holds Forward and Up values and a Text reference set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetPointArrow : MonoBehaviour {

  public float Forward;
  public float Up;
  public Text TimeText;

	void LateUpdate () {
  }
}
