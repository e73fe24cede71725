/*
 * The player's bicycle, which moves itself by writing transform.position rather than through
 * physics. Each Update reads the mouse buttons to pedal, brake or skid, and mouse X to steer. It
 * integrates its own Velocity, caps speed by whether the ground below is tagged road, and eases
 * its height onto the road or sidewalk. A trigger contact with a vehicle, prop or building calls
 * Hit, which switches the rider to ragdoll. Two seconds later the bike spawns a replacement at the
 * nearest sidewalk point and destroys itself and the rider. The static instance and groundHits
 * buffer are shared, and GameCamera follows instance.
 */
using UnityEngine;

public class Bicycle : MonoBehaviour
{
    public Transform LLeg;
    public Transform RLeg;
    public Transform LKnee;
    public Transform RKnee;
    public AudioSource HitSource;
    public AudioSource TargetHitSource;
    public AudioSource MissionCompletedSource;
    public AudioSource MissionFailedSource;
    public Transform ManTransform;
    public Transform ChestTransform;
    [Header("Bike transforms")]
    public Transform Axel;
    public Transform Handlebars;
    public Transform LPedal;
    public Transform RPedal;
    public Transform BackWheelAxle;
    public Transform BehindRaycastTarget;
    [Header("man")]
    public Transform BoneRoot;
    public Transform DefaultBoneRootTransform;
    public Transform StandingBoneRootTransform;
    [Header("other shit")]
    public TargetPoint CurrentTarget;
    /// <summary>
    /// Once true, Update runs only the respawn countdown, and OnTriggerEnter and Hit ignore further
    /// contacts.
    /// </summary>
    public bool WasHit = false;
    float hitTimer = 0;
    public int Lives = 3;
    [HideInInspector]
    public bool HasPedaled = false;
    [HideInInspector]
    public bool HasBackPedaled = false;
    [HideInInspector]
    public bool HasSkidded = false;
    float pedalTimer = 0;
    float backPedalTimer = 0;
    float skidTimer = 0;
    public float CrashVelocityMultiplier = 3;
    public float UpwardsCrashForce = 40;
    public float AnimSpeed = 1;
    public float HandlebarExeggeration = 1;
    /// <summary>
    /// The back axle turns Ratio times as far per frame as the front Axel.
    /// </summary>
    public float Ratio = 2.67f;
    public float NormalMaxSpeed = 20;
    public float OffRoadMaxSpeed = 15;
    public float NormalSmoothSpeed = 6;
    public float SkidSmoothSpeed = 2;
    public float Acc;
    public float SlowAcc;
    public float Deacc;
    public float SkidDeacc;
    public float Friction;
    public float SteerFriction;
    public bool IsSkidding = false;
    float curMaxSpeed;
    public Vector3 Velocity;
    public float CurSteeringAngle = 0;
    public float SteeringSensitivity;
    public float SteeringAngleSpeed;
    public float SteerExeggeration;
    public float MaxSteerExeggeration;
    public ParticleSystem SkidParticles;
    Rigidbody rb;
    bool wasInit;
    public static Bicycle instance;
    const string roadString = "road";
    const string sidewalkString = "sidewalk";
    /// <summary>
    /// One buffer shared by the road check in Update and by GroundHeight; a ray keeps at most 20
    /// hits.
    /// </summary>
    static RaycastHit[] groundHits = new RaycastHit[20];
    Vehicle lastHitVehicle;
    /// <summary>
    /// Static, so the count carries over to the replacement bikes created by the respawn.
    /// </summary>
    static int hitCounter = 0;
    /// <summary>
    /// Stored at the crash so that the respawned bike faces the way the rider was travelling.
    /// </summary>
    Vector3 preHitVelocity;
    void Awake()
    {
        // Each respawned bike overwrites this in its own Awake, so instance always points to the
        // newest bike.
        instance = this;
        curMaxSpeed = NormalMaxSpeed;
        rb = GetComponent<Rigidbody>();
        // Starts with every rigidbody kinematic, rb included, and the ragdoll colliders off, so
        // only the transform code moves the bike.
        ActivateRagdoll(false, Vector3.zero);
    }
    void Start()
    {
        rb.centerOfMass = Vector3.forward * 0.35f + Vector3.up * 0.5f;
    }
    void Update()
    {
        if (!wasInit) { wasInit = true;}
        // Emission is cleared every frame and switched back on only while skidding.
        SkidParticles.enableEmission = false;
        IsSkidding = false;
        if (!WasHit)
        {
            {
                var pedalEuler = LPedal.transform.localEulerAngles;
                pedalEuler.x = 45;
                LPedal.transform.localEulerAngles = pedalEuler;
                pedalEuler = RPedal.transform.localEulerAngles;
                pedalEuler.x = 45;
                RPedal.transform.localEulerAngles = pedalEuler;
            }

            bool left = Input.GetMouseButton(0);
            bool right = Input.GetMouseButton(1);
            bool overrideAxelRot = false;
            float acce = 0;
            // curDirection is the signed speed along the bike's heading. frontVelocity is the
            // cosine between heading and velocity. For a sideways slide, frontVelocity is 0 and
            // forwardness is 1, so skid braking is doubled.
            float curDirection = Vector3.Dot(transform.forward, Velocity);
            float frontVelocity = curDirection / Velocity.magnitude;
            float forwardness = Mathf.Max(1 - frontVelocity,0);
            // When control is locked, both buttons count as released, so only friction acts.
            if(!GameManager.instance.PlayerCanControl){ left = right = false;}
            // Both buttons make a skid. The front axle stops turning, and particles show only at a
            // speed of 5 or more.
            if(right && left)
            {
                if (GameUI.instance.IntroOver && !HasSkidded) { HasSkidded = true; }
                float multiplier = 1 + forwardness;
                acce -= multiplier *  SkidDeacc * Time.deltaTime;
                overrideAxelRot = true;
                if (Velocity.magnitude >= 5)
                {
                    IsSkidding = true;
                    SkidParticles.enableEmission = true;
                }
            }
            else if (left)// Forward
            {
                if (GameUI.instance.IntroOver) { pedalTimer += Time.deltaTime; }
                acce += Acc * Time.deltaTime;
                // Pedalling adds Acc plus SlowAcc at a speed of 10 or less. Above 10 it adds Acc
                // twice.
                if (Velocity.magnitude <= 10)
                {
                    acce += SlowAcc * Time.deltaTime;
                }
                else
                {
                    acce += Acc * Time.deltaTime;
                }
            }
            else if (right) // Brake
            {
                if(GameUI.instance.IntroOver){ backPedalTimer += Time.deltaTime;}
                acce -= Deacc * Time.deltaTime;
            }
            else // no touch
            {
                acce -= Friction * Time.deltaTime;
            }
            if(!HasBackPedaled && backPedalTimer >= 0.5f)
            {
                HasBackPedaled = true;
            }
            if(!HasPedaled && pedalTimer >= 0.5f)
            {
                HasPedaled = true;
            }
            // The wheels turn in degrees per frame in proportion to the signed forward speed, so
            // reversing the speed reverses the spin.
            float axelSpeed = AnimSpeed * curDirection;
            if (!overrideAxelRot)
                Axel.transform.Rotate(new Vector3(0, 0, axelSpeed), Space.Self);
            BackWheelAxle.transform.Rotate(new Vector3(0, 0, axelSpeed * Ratio), Space.Self);

            float steerDelta = SteeringSensitivity * Input.GetAxis("Mouse X");
            // Above a speed of 10, steering input also costs speed.
            if (Velocity.magnitude > 10)
            {
                acce -= Mathf.Abs(steerDelta) * SteerFriction;
            }
            // Acceleration always points along the current heading, so pedalling also pulls the
            // velocity toward where the bike faces.
            Velocity += transform.forward * acce;
            CurSteeringAngle += steerDelta;
            // Decays the angle by 5% per frame, so the steering re-centres when the mouse stops.
            CurSteeringAngle *= 0.95f;

            // stop if speed drops below zero.
            if(frontVelocity <= 0) { Velocity = Vector3.zero;}
            var lerpSpeed = NormalSmoothSpeed;
            if(overrideAxelRot){ lerpSpeed = SkidSmoothSpeed; }
            // Turns the velocity's direction toward the heading while keeping its magnitude. The
            // lower skid rate lets the bike slide longer.
            Velocity = Vector3.Lerp(Velocity.normalized, transform.forward, Time.deltaTime * lerpSpeed) * Velocity.magnitude;

            // offroad shit
            bool offRoad = true;
            // Casts from 20 units above the bike; a single road-tagged hit counts as being on the
            // road.
            int n = Physics.RaycastNonAlloc(transform.position + (Vector3.up * 20), Vector3.down, groundHits);
            for (int i = 0; i < n; i++)
            {
                RaycastHit hit = groundHits[i];
                if (hit.collider.CompareTag(roadString)) { offRoad = false; break;}
            }
            // Eases the speed cap toward the road or off-road limit at a rate of 9 per second
            // instead of switching at once.
            curMaxSpeed = Mathf.Lerp(curMaxSpeed,offRoad ? OffRoadMaxSpeed: NormalMaxSpeed, Time.deltaTime * 9);

            Velocity = Mathf.Min(curMaxSpeed, Velocity.magnitude) * Velocity.normalized;
            // Yaws by the steering angle every frame. The lean (z) comes from the angle times
            // SteerExeggeration, clamped to plus or minus MaxSteerExeggeration, and pitch is
            // zeroed.
            transform.Rotate(0, CurSteeringAngle, 0);
            var euler = transform.localEulerAngles;
            euler.x = 0;
            euler.z = Mathf.Clamp(CurSteeringAngle * SteerExeggeration,-MaxSteerExeggeration,MaxSteerExeggeration);
            transform.localRotation = Quaternion.Euler(euler);
            Handlebars.localRotation = Quaternion.Euler(
            -81, 90 + CurSteeringAngle * HandlebarExeggeration, -90);
            transform.position += Velocity * Time.deltaTime;
            // this might be a bad idea, but hopefully it only snaps once.
            var pos = transform.position;
            // Eases the height toward the highest road or sidewalk below rather than snapping to
            // it.
            pos.y = Mathf.Lerp(pos.y, GroundHeight(transform.position), Time.deltaTime * 10);
            transform.position = pos;
            // slowly move bone root to lower position between speed 10 -> 0
            Transform targetBoneRootTransform = (Velocity.magnitude < 10 || overrideAxelRot || offRoad) ? StandingBoneRootTransform : DefaultBoneRootTransform;
            BoneRoot.transform.position = Vector3.Lerp(BoneRoot.transform.position, targetBoneRootTransform.position, Time.deltaTime * 10);
            // Turns the bone root by at most 4 degrees per frame.
            BoneRoot.transform.rotation = Quaternion.RotateTowards(BoneRoot.transform.rotation,targetBoneRootTransform.rotation, 4);
        }
        else
        {
            hitTimer += Time.deltaTime;
            // Respawns two seconds after the crash.
            if(hitTimer >= 2)
            {
                Velocity = Vector3.zero;
                var flattenedPos = new Vector2(transform.position.x, transform.position.z);
                var road = World.instance.GetNearestRoad(flattenedPos);
                var newPos = World.GetNearestSidewalkPoint(road, flattenedPos);

                var newBike = GameManager.instance.GameCompleted ? Instantiate(TrafficSimulation.instance.GoldenBicyclePrefab) : Instantiate(TrafficSimulation.instance.BicyclePrefab);
                newBike.transform.position = newPos;
                // The sign of the dot product picks the road direction or its reverse; a zero dot
                // counts as forward.
                var curDir = Vector3.Dot(preHitVelocity,road.Direction);
                if(curDir < 0)
                {
                    curDir = -1;
                }
                else
                {
                    curDir = 1;
                }
                var look = Quaternion.LookRotation(road.Direction * curDir);
                var euler = look.eulerAngles;
                // Keeps only the yaw, so the new bike starts upright.
                euler.x = euler.z = 0;
                newBike.transform.eulerAngles = euler;
                // Lets the vehicle that was stopped by the crash drive on, unless it is parked.
                if(lastHitVehicle != null && !lastHitVehicle.Parked)
                    lastHitVehicle.Stopped = false;

                // Runs backwards so that RemoveAt does not skip entries, and clears props within 5
                // units of the spawn point.
                for (int i = GameManager.instance.AllProps.Count - 1; i >= 0; i--)
                {
                    var p = GameManager.instance.AllProps[i];
                    if (Vector3.Distance(p.transform.position, newPos) < 5)
                    {
                        Destroy(p.gameObject);
                        GameManager.instance.AllProps.RemoveAt(i);
                    }
                }
                // The rider is destroyed separately because ActivateRagdoll unparented it from the
                // bike.
                Destroy(ManTransform.gameObject);
                Destroy(gameObject);
            }
        }
    }
    /// <summary>
    /// Returns the highest road or sidewalk hit on a ray from 100 units above. It returns 0 when
    /// there is none, and hits below 0 never win because height starts at 0.
    /// </summary>
    public static float GroundHeight(Vector3 pos)
    {
        int n = Physics.RaycastNonAlloc(pos + (Vector3.up * 100), Vector3.down, groundHits);
        float height = 0;
        for (int i = 0; i < n; i++)
        {
            RaycastHit hit = groundHits[i];
            if (hit.collider.CompareTag(sidewalkString) || hit.collider.CompareTag(roadString))
            {
                if(hit.point.y > height) height = hit.point.y;
            }
        }
        return height;
    }
    void LateUpdate()
    {
        if (!WasHit)
        {
            
        }
    }
    void OnDrawGizmos()
    {
        // The gizmo marks where a respawn would place the bike.
        if(World.instance != null)
        {
            var flattenedPos = new Vector2(transform.position.x, transform.position.z);
            var road = World.instance.GetNearestRoad(flattenedPos);
            var newPos = World.GetNearestSidewalkPoint(road, flattenedPos);

            Gizmos.DrawWireSphere(newPos,1);
        }
        if(rb != null)
        {
            var centerOfMass = transform.position + transform.TransformDirection(rb.centerOfMass);
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(centerOfMass, 0.4f);
        }
    }
    void OnTriggerEnter(Collider other)
    {
        if (WasHit) { return; }
        var vehicle = other.GetComponent<VehicleObject>();
        var prop = other.GetComponent<Prop>();
        var building = other.GetComponent<Building>();
        // A vehicle contact crashes the bike when the vehicle's speed plus the bike's speed
        // exceeds 0.1. Otherwise the bike bounces back at 1.2 times its velocity.
        if(vehicle != null)
        {
            var speedThreshhold = vehicle.MatchingVehicle.Velocity + Velocity.magnitude;
            if(speedThreshhold > 0.1f)
            {
                var velocity = Velocity;
                lastHitVehicle = vehicle.MatchingVehicle;
                // The vehicle is frozen until the respawn releases it.
                vehicle.MatchingVehicle.Stopped = true;
                Hit(velocity);
                preHitVelocity = Velocity;
                Debug.Log("hit!!");
            }
            else
            {
                Velocity = Velocity * -1.2f;
            }
        }
        else if(prop != null)
        {
            // A hit prop gets a rigidbody and a solid collider so the physics can knock it away.
            prop.gameObject.AddComponent<Rigidbody>();
            prop.GetComponent<Collider>().isTrigger = false;
            preHitVelocity = Velocity;
            Hit(Velocity);
        }
        else if(building != null)
        {
            preHitVelocity = Velocity;
            Hit(Velocity);
        }
        else
        {
            // Any other trigger reflects the bike at 1.3 times its speed without a crash.
            Velocity = Velocity * -1.3f;
        }
    }
    void OnTriggerStay(Collider other)
    {
        var vehicle = other.GetComponent<VehicleObject>();
        if(vehicle == null)
        {
        }
    }
    public void Hit(Vector3 hitStrength)
    {
        if (WasHit) { return; }
        // Random pitch between 0.5 and 0.9 varies the crash sound.
        HitSource.pitch = Random.Range(0.5f, 0.9f);
        HitSource.Play();
        ActivateRagdoll(true, hitStrength);
        WasHit = true;
        // Makes the bike body physical so that it falls with the ragdoll.
        rb.isKinematic = false;
        hitTimer = 0;
        hitCounter++;
        // Unlocks one achievement on the first crash and another once the shared count reaches 20.
        if (hitCounter >= 1) AchievementHelper.UnlockAchievement("ACH_1");
        if (hitCounter >= 20) AchievementHelper.UnlockAchievement("ACH_2");
    }
    /// <summary>
    /// Switches the rider between IK-driven and ragdoll. When activating, each child body gets an
    /// impulse of hitStrength times CrashVelocityMultiplier plus UpwardsCrashForce upward. For
    /// example, with hitStrength (10,0,0), a multiplier of 3 and an upward force of 40, the impulse
    /// is (30,40,0).
    /// </summary>
    private void ActivateRagdoll(bool activate, Vector3 hitStrength)
    {
        GetComponentInChildren<Generics.Dynamics.InverseKinematics>().enabled = !activate;
        // get all rigidbodies in children and activate them
        var rigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach (var r in rigidbodies)
        {
            // Set mass very low
            r.mass = 1;
            // Push them
            r.isKinematic = !activate;
            r.AddForce(hitStrength * CrashVelocityMultiplier + Vector3.up * UpwardsCrashForce, ForceMode.Impulse);
        }
        var capsules = GetComponentsInChildren<CapsuleCollider>();
        foreach (var c in capsules)
        {
            // The capsule on the bike's own object is skipped so that it keeps its state.
            if(c.gameObject != gameObject)
                c.enabled = activate;
        }
        var joints = GetComponentsInChildren<ConfigurableJoint>();
        foreach (var j in joints)
        {
            j.enablePreprocessing = false;
        }
        // Unparent man transform(hips) if activating
        ManTransform.SetParent(activate ? null : transform, true);
    }
}
