/*
 * Shows the traffic light state of an intersection with two light models. Start places one at each
 * stored light position, lowers it by one unit and turns it to face against its road's direction.
 * Update then sets their colours each frame from the intersection's current pattern index.
 */
using UnityEngine;

/// <summary>
/// priority is as described here: https://en.wikipedia.org/wiki/File:France_Traffic-Lights-(N-S-road-priority).svg
/// </summary>
public class TrafficLightObject : MonoBehaviour
{
  public World.Intersection Intersection;
  [HideInInspector]
  public Vector3 InLightPos;
  [HideInInspector]
  public Vector3 CrossInLightPos;

  public ActualTrafficLight ActualLightPrefab;

  /// <summary>
  /// Created in Start and null until then.
  /// </summary>
  public ActualTrafficLight InLight, CrossInLight;

  // Use this for initialization
  void Start()
  {
    InLight = Instantiate(ActualLightPrefab);
    InLight.transform.position = InLightPos + Vector3.down * 1f;
    InLight.transform.rotation = Quaternion.LookRotation(-Intersection.InRoad.Direction);

    CrossInLight = Instantiate(ActualLightPrefab);
    CrossInLight.transform.position = CrossInLightPos + Vector3.down*1f;
    CrossInLight.transform.rotation = Quaternion.LookRotation(-Intersection.CrossInRoad.Direction);
  }

  // Update is called once per frame
  void Update()
  {
    // Indices 0 and 1 turn InLight green and then orange while CrossInLight stays red, and indices
    // 2 and 3 mirror that. Any other index leaves both lights as they were.
    int curPatternIndex = Intersection.TrafficLight.CurPatternIndex;

    if (curPatternIndex == 0)
    {
      SetLightColor(InLight, TrafficLight.LColor.Green);
      SetLightColor(CrossInLight, TrafficLight.LColor.Red);
    }
    else if (curPatternIndex == 1)
    {
      SetLightColor(InLight, TrafficLight.LColor.Orange);
      SetLightColor(CrossInLight, TrafficLight.LColor.Red);
    }
    else if (curPatternIndex == 2)
    {
      SetLightColor(InLight, TrafficLight.LColor.Red);
      SetLightColor(CrossInLight, TrafficLight.LColor.Green);
    }
    else if (curPatternIndex == 3)
    {
      SetLightColor(InLight, TrafficLight.LColor.Red);
      SetLightColor(CrossInLight, TrafficLight.LColor.Orange);
    }
  }

  static void SetLightColor(ActualTrafficLight light, TrafficLight.LColor color)
  {
    light.SetLight(color);
  }
}
