/*
 * Drives a four-wheel car for CarAgent_02 from normalized Current* control properties like those
 * in CarController. Each FixedUpdate applies motor torque to the front wheels, brake torque to all
 * four and steering to the front pair. It then copies wheel poses to their meshes and drops a
 * brick about every half second. The Input-reading methods keep separate fields and write the
 * colliders directly, bypassing the Current* properties, though they share currentSteerAngle with
 * mySteering. AgentEnd raises AgentEndEvent for any listener.
 */
using UnityEngine;
using UnityEngine.Events;


public class CarController01 : MonoBehaviour
{
    public UnityEvent AgentEndEvent;

    [SerializeField]
    private float motorForce;
    [SerializeField]
    private float breakForce;
    [SerializeField]
    private float maxSteerAngle;


    [SerializeField]
    private WheelCollider frontLeftWheelCollider;
    [SerializeField]
    public WheelCollider frontRightWheelCollider;
    [SerializeField]
    private WheelCollider rearLeftWheelCollider;
    [SerializeField]
    private WheelCollider rearRightWheelCollider;

    [SerializeField]
    private Transform frontLeftWheelTransform;
    [SerializeField]
    private Transform frontRightWheeTransform;
    [SerializeField]
    private Transform rearLeftWheelTransform;
    [SerializeField]
    private Transform rearRightWheelTransform;
    private float m_currentSteeringAngle;
    private float m_currentAcceleration;
    private float m_currentBrakeTorque;
    public float CurrentAcceleration
    {
        get { return m_currentAcceleration; }
        // Same clamp as CarController; for example, -2 becomes -1, which reverses at full
        // motorForce.
        set { m_currentAcceleration = Mathf.Clamp(value, -1, 1); }
    }
    public float CurrentBrakeTorque
    {
        get { return m_currentBrakeTorque; }
        // Commands up to 0.8 give no brake. CarAgent_02 writes only 0 here, at episode start.
        set { m_currentBrakeTorque = value <= 0.8f ? 0 : value; }
    }
    public float CurrentSteeringAngle
    {
        get { return m_currentSteeringAngle; }
        set { m_currentSteeringAngle = Mathf.Clamp(value, -1, 1); }
    }

    public GameObject BrickObject;
    [HideInInspector]
    public Transform TempFolder;
    float Counter;

    /// <summary>
    /// Recorded in Awake, which runs before any Start, so the value is ready early.
    /// </summary>
    public Vector3 StartPosition;

    [HideInInspector]
    public string _string;
    [HideInInspector]
    public string _string1;

    [HideInInspector]
    public int Round;

    /// <summary>
    /// Front-wheel drive: acceleration 1 with motorForce 500 puts 500 torque on each front wheel.
    /// Brake torque is written to all four wheels every step, so a 0 command releases the brakes.
    /// </summary>
    private void myMotor()
    {
        frontLeftWheelCollider.motorTorque = m_currentAcceleration * motorForce;
        frontRightWheelCollider.motorTorque = m_currentAcceleration * motorForce;

        frontRightWheelCollider.brakeTorque = breakForce * m_currentBrakeTorque;
        frontLeftWheelCollider.brakeTorque = breakForce * m_currentBrakeTorque;
        rearLeftWheelCollider.brakeTorque = breakForce * m_currentBrakeTorque;
        rearRightWheelCollider.brakeTorque = breakForce * m_currentBrakeTorque;
    }
    private void mySteering()
    {
        // Writes the currentSteerAngle field that HandleSteering also uses; for example,
        // maxSteerAngle 30 and steering -1 give -30 degrees.
        currentSteerAngle = maxSteerAngle * m_currentSteeringAngle;
        frontLeftWheelCollider.steerAngle = currentSteerAngle;
        frontRightWheelCollider.steerAngle = currentSteerAngle;
    }

    private void Awake()
    {
        StartPosition = this.transform.position;
        // The scene needs an object tagged tempfolder; FindGameObjectWithTag returns null
        // otherwise and the .transform access throws.
        TempFolder = GameObject.FindGameObjectWithTag("tempfolder").transform;
    }

    private void FixedUpdate()
    {
        myMotor();
        mySteering();
        UpdateWheels();
        CreateBrick();
    }



    private const string HORIZONTAL = "Horizontal";
    private const string VERTICAL = "Vertical";
    private float horizontalInput;
    private float verticalInput;
    private float currentSteerAngle;
    private float currentbreakForce;
    private bool isBreaking;
    /// <summary>
    /// Keyboard path; FixedUpdate never calls GetInput, HandleMotor or HandleSteering.
    /// </summary>
    private void GetInput()
    {
        horizontalInput = Input.GetAxis(HORIZONTAL);
        verticalInput = Input.GetAxis(VERTICAL);
        isBreaking = Input.GetKey(KeyCode.Space);
    }
    private void HandleMotor()
    {
        frontLeftWheelCollider.motorTorque = verticalInput * motorForce;
        frontRightWheelCollider.motorTorque = verticalInput * motorForce;
        // In this path, braking is all or nothing: full breakForce while Space is held.
        currentbreakForce = isBreaking ? breakForce : 0;
        if (isBreaking)
        {
            ApplyBreaking();
        }
    }
    private void ApplyBreaking()
    {
        frontRightWheelCollider.brakeTorque = currentbreakForce;
        frontLeftWheelCollider.brakeTorque = currentbreakForce;
        rearLeftWheelCollider.brakeTorque = currentbreakForce;
        rearRightWheelCollider.brakeTorque = currentbreakForce;
    }
    private void HandleSteering()
    {
        currentSteerAngle = maxSteerAngle * horizontalInput;
        frontLeftWheelCollider.steerAngle = currentSteerAngle;
        frontRightWheelCollider.steerAngle = currentSteerAngle;
    }
    private void UpdateWheels()
    {
        UpdateSingleWheel(frontLeftWheelCollider, frontLeftWheelTransform);
        // The right-side wheels pass true, which adds 180 degrees of yaw to their mesh rotation.
        UpdateSingleWheel(frontRightWheelCollider, frontRightWheeTransform, true);
        UpdateSingleWheel(rearRightWheelCollider, rearRightWheelTransform, true);
        UpdateSingleWheel(rearLeftWheelCollider, rearLeftWheelTransform);
    }
    /// <summary>
    /// Sets rotation, then position. When _AdjRotation is true, 180 degrees is added around y; for
    /// example, a yaw of 10 becomes 190.
    /// </summary>
    private void UpdateSingleWheel(WheelCollider wheelCollider, Transform wheelTransform, bool _AdjRotation = false)
    {
        Vector3 pos;
        Quaternion rot;
        wheelCollider.GetWorldPose(out pos, out rot);
        wheelTransform.rotation = rot;
        wheelTransform.position = pos;
        if (_AdjRotation)
        {
            Vector3 rotation = wheelTransform.rotation.eulerAngles;
            rotation = new Vector3(rotation.x, rotation.y + 180, rotation.z);
            wheelTransform.rotation = Quaternion.Euler(rotation);
        }
    }

    /// <summary>
    /// Same half-second timer as CarController; at a 0.02 s physics step, about 25 or 26 steps pass
    /// between bricks.
    /// </summary>
    private void CreateBrick()
    {
        Counter += Time.deltaTime;
        if (Counter > 0.5f)
        {
            Counter = 0;
            GameObject g = Instantiate(BrickObject, transform.position, transform.rotation);
            g.transform.parent = TempFolder;
        }
    }

    public void AgentEnd()
    {
        AgentEndEvent.Invoke();
    }
}
