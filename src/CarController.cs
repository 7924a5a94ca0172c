/*
 * Turns normalized control values into WheelCollider forces for the car driven by CarAgent_01.
 * Agents write CurrentAcceleration, CurrentSteeringAngle and CurrentBrakeTorque. Each FixedUpdate
 * scales them by the max values, applies them per AxleInfo flags and syncs the wheel meshes. It
 * then raycasts for a target, fires while isShoot is set, drops a brick about every half second
 * and refreshes the team label. AgentEnd raises AgentEndEvent, which CarAgent_01 answers with
 * CarReset.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Per-axle settings read by CarController.FixedUpdate; each flag enables one kind of control on
/// both wheels of the axle.
/// </summary>
[System.Serializable]
public class AxleInfo
{
    public WheelCollider leftWheel;
    public WheelCollider rightWheel;

    public bool motor;      //엔진 여부
    public bool steering;   //좌우 회전 여부
    public bool brake;      //브레이크 작동
    /// <summary>
    /// Overrides that axle's steer angle with the commanded angle minus 180.
    /// </summary>
    public bool RevSteering;
}

public class CarController : MonoBehaviour
{
    public UnityEvent AgentEndEvent;

    public List<AxleInfo> axleInfos;
    public float maxMotorTorque;    //엔진 회전력
    public float maxSteeringAngle;  //좌우 회전 최대각
    public float maxBrakeTorque;

    float m_currentSteeringAngle;
    float m_currentAcceleration;
    float m_currentBrakeTorque;

    public float BulletForce;
    public float ShootRate;
    [HideInInspector]
    public bool isShoot;
    [HideInInspector]
    public bool isTarget;
    [HideInInspector]
    public float ShootCounter;

    public LayerMask _layerMask;

    public GameObject BulletObject;
    public Transform MuzzlePosition;

    [HideInInspector]
    public bool isPower;
    public int TeamID;
    [HideInInspector]
    public string _string;
    [HideInInspector]
    public string _string1;
    [HideInInspector]
    public int Round;

    public TextMesh _Text;
    public float CurrentAcceleration
    {
        get { return m_currentAcceleration; }
        // Clamped to [-1, 1] so torque never exceeds maxMotorTorque in either direction; for
        // example, 1.5 becomes 1.
        set { m_currentAcceleration = Mathf.Clamp(value, -1, 1); }
    }
    public float CurrentBrakeTorque
    {
        get { return m_currentBrakeTorque; }
        // Values up to 0.8 become 0, so only a strong command brakes. A value of 1 gives full
        // maxBrakeTorque, and values above 1 are kept as given.
        set { m_currentBrakeTorque = value <= 0.8f ? 0 : value; }
    }

    public float CurrentSteeringAngle
    {
        get { return m_currentSteeringAngle; }
        set { m_currentSteeringAngle = Mathf.Clamp(value, -1, 1); }
    }

    public void FixedUpdate()
    {
        float motor = maxMotorTorque * m_currentAcceleration;
        float steering = maxSteeringAngle * m_currentSteeringAngle;
        // Scaled every step; for example, maxSteeringAngle 30 and steering 0.5 give 15 degrees.
        float brake = maxBrakeTorque * m_currentBrakeTorque;

        foreach (AxleInfo axleInfo in axleInfos)
        {
            if (axleInfo.steering)
            {
                axleInfo.leftWheel.steerAngle = steering;
                axleInfo.rightWheel.steerAngle = steering;
            }
            if (axleInfo.motor)
            {
                axleInfo.leftWheel.motorTorque = motor;
                axleInfo.rightWheel.motorTorque = motor;
            }
            if (axleInfo.brake)
            {
                axleInfo.leftWheel.brakeTorque = brake;
                axleInfo.rightWheel.brakeTorque = brake;
            }

            // Applied after the steering flag, so on an axle with both flags this offset angle
            // wins.
            if (axleInfo.RevSteering)
            {
                axleInfo.leftWheel.steerAngle = steering - 180;
                axleInfo.rightWheel.steerAngle = steering - 180;
            }

            ApplyLocalPositionToVisuals(axleInfo.leftWheel);
            ApplyLocalPositionToVisuals(axleInfo.rightWheel);
        }

        FindTarget();
        ShootBullet();

        CreateBrick();

        UpdateMessage();
    }

    public GameObject BrickObject;
    [HideInInspector]
    public Transform TempFolder;
    float Counter;

    [HideInInspector]
    public Vector3 StartPosition;
    /// <summary>
    /// StartPosition is recorded once here for CarAgent_01.CarReset. The scene needs an object
    /// tagged tempfolder, or the .transform access throws.
    /// </summary>
    void Start()
    {
        StartPosition = transform.position;
        TempFolder = GameObject.FindGameObjectWithTag("tempfolder").transform;
    }

    void UpdateMessage()
    {
        _Text.text = TeamID.ToString();
    }

    public float HitLength = 10;
    //지정된 방향에 타켓물체가 있는지 여부 확인
    private RaycastHit hit;
    /// <summary>
    /// Sets isTarget from a ray cast straight ahead from the muzzle, up to HitLength and limited to
    /// _layerMask. It is refreshed every physics step.
    /// </summary>
    void FindTarget()
    {
        if (Physics.Raycast(MuzzlePosition.position, transform.forward, out hit, HitLength, _layerMask))
        {
            Debug.DrawLine(MuzzlePosition.transform.position, hit.transform.position, Color.white);
            isTarget = true;
        }
        else
        {
            isTarget = false;
        }
    }
    /// <summary>
    /// isShoot is a one-step request that is cleared on read. While idle, ShootCounter is held at
    /// ShootRate, so the first request adds deltaTime, passes ShootRate and fires at once. During
    /// back-to-back requests, shots come about every ShootRate seconds.
    /// </summary>
    void ShootBullet()
    {
        if (isShoot)
        {
            isShoot = false;
            ShootCounter += Time.deltaTime;
            if (ShootCounter > ShootRate)
            {
                ShootCounter = 0;
                GameObject g = Instantiate(BulletObject, MuzzlePosition.position, transform.rotation);
                g.GetComponent<Rigidbody>().AddForce(transform.forward * BulletForce);
                g.transform.parent = TempFolder;
            }
        }
        else
        {
            ShootCounter = ShootRate;
        }
    }

    /// <summary>
    /// Spawns a brick at the car's pose under TempFolder. The counter resets to 0 instead of
    /// keeping the remainder, so each gap is the first step count whose time exceeds 0.5 s.
    /// </summary>
    void CreateBrick()
    {
        Counter += Time.deltaTime;
        if (Counter > 0.5f)
        {
            Counter = 0;
            GameObject g = Instantiate(BrickObject, transform.position, transform.rotation);
            g.transform.parent = TempFolder;
        }
    }

    /// <summary>
    /// Copies the collider's simulated pose onto its first child, so the wheel mesh must be child 0
    /// of the collider's object.
    /// </summary>
    public void ApplyLocalPositionToVisuals(WheelCollider collider)
    {
        Vector3 position;
        Quaternion rotation;
        collider.GetWorldPose(out position, out rotation);

        var t = collider.transform.GetChild(0);

        t.transform.position = position;
        t.transform.rotation = rotation;
    }

    public void AgentEnd()
    {
        AgentEndEvent.Invoke();
    }
}
