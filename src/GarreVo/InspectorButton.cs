 /*
  * Marker attribute for methods, with no members of its own.
  */
 using UnityEngine;

  namespace GarreVo
  {
      [System.AttributeUsage(System.AttributeTargets.Method)]
      public class InspectorButton : PropertyAttribute
      {
      }
  }
