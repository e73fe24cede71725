/*
 * A chase camera for Bicycle.instance, updated in LateUpdate after the bike moves. The field of
 * view always eases toward OriginalFov plus FovAmplitude times the speed. For example, a base of
 * 80, an amplitude of 0.5 and a speed of 20 give 90. In OnBike mode it eases toward a point behind
 * the bike, and after a crash it only turns to watch the rider's chest.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public CameraMode ActiveMode;
    public static GameCamera instance;
    public Vector3 FollowOffset;
    public Vector3 LookOffset;
    public float FollowDist;
    public float OriginalFov = 80;
    public float FovAmplitude;
    public float FovSpeed = 7;
    public float FovTimer = 0;
    Camera cam;
    void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
    }
    void LateUpdate()
    {
        var targetFov = OriginalFov + FovAmplitude * Bicycle.instance.Velocity.magnitude;
        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView,targetFov,Time.deltaTime * FovSpeed);
        if(ActiveMode == CameraMode.OnBike)
        {
            if (!Bicycle.instance.WasHit)
            {
                var targetPos = GetTargetPos();
                transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * 8);
                transform.LookAt(Bicycle.instance.transform.position + LookOffset);
            }
            else
            {
                transform.LookAt(Bicycle.instance.ChestTransform);
            }
        }
    }
    /// <summary>
    /// Jumps straight to the follow point, skipping the easing.
    /// </summary>
    public void SnapCamera()
    {
        transform.position = GetTargetPos();
    }
    /// <summary>
    /// Takes the bike position, adds FollowOffset in world space without rotating it, and subtracts
    /// FollowDist along the bike's heading.
    /// </summary>
    Vector3 GetTargetPos()
    {
        var direction = Bicycle.instance.transform.forward;
        var targetPos = Bicycle.instance.transform.position + FollowOffset - direction * FollowDist;
        return targetPos;
    }
    public enum CameraMode
    {
        OnCar,
        OnBike,
        Above
    }
}
