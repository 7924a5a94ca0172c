/*
 * Drives an ML-Agents car through a two-stage task: touch a reward object, which sets the
 * controller's isPower flag, then hit the arena's tower. Initialize caches components and may swap
 * in the three per-difficulty models from a ModelOverrider. OnEpisodeBegin takes the tower and a
 * reward from GetRandomReward, then calls ConfigureAgent to set MaxStep and the model. Each
 * decision, OnActionReceived writes actions into the shared CarController and pays a small reward
 * for moving toward the current target, while collisions and a fall check add penalties or end the
 * episode. CarReset is bound to the controller's AgentEndEvent while enabled; it restarts episode
 * state and returns the car to its start position.
 */
using System;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgentsExamples;
using Unity.Barracuda;
using UnityEngine;

[RequireComponent(typeof(CarController))]
[RequireComponent(typeof(Rigidbody))]
public class CarAgent_01 : Agent
{
    Rigidbody _rigitBody;
    CarController _controller;
    /// <summary>
    /// Found on a parent object; supplies the tower, the reward targets, the car spawn zone and the
    /// difficulty configuration.
    /// </summary>
    ArenaManager _ArenaManager;

    /// <summary>
    /// First-stage target, which may be null. When it is null the observations get zero padding,
    /// and before power no direction reward is paid.
    /// </summary>
    Transform Position_reward;
    Transform Position_tower;

    /// <summary>
    /// Copies of the targets made in CollectObservations and read only by FixedUpdate, which draws
    /// debug lines to them.
    /// </summary>
    Transform TempTrf_reward;
    Transform TempTrf_tower;

    Vector3 dirToTarget_reward;
    Vector3 dirToTarget_tower;

    [HideInInspector]
    public int Round;

    /// <summary>
    /// Set when the car falls below y = -1. It tells the next OnEpisodeBegin to respawn the car
    /// inside the car zone instead of near its current position.
    /// </summary>
    bool isWall;

    [Tooltip("Should typically be a small value, but we reward the agent for moving in the right direction.")]
    public float TowardsCheckpointReward = .0003f;
    /// <summary>
    /// Each behavior name is paired with one of the three models below. Initialize replaces both
    /// the name and the model when overrides exist.
    /// </summary>
    private string m_NoBuildingAndTreeBehaviorName = "NoBuildingAndTree";
    private string m_FewBuildingAndTreeBehaviorName = "FewBuildingAndTree";
    private string m_ManyBuildingAndTreeBehaviorName = "ManyBuildingAndTree";
    public NNModel noBuildingAndTreeBrain;
    public NNModel fewBuildingAndTreeBrain;
    public NNModel manyBuildingAndTreeBrain;

    EnvironmentParameters m_ResetParams;

    [HideInInspector]
    public float StartHeight;
    public override void Initialize()
    {
        _rigitBody = GetComponent<Rigidbody>();
        _controller = GetComponent<CarController>();
        _ArenaManager = GetComponentInParent<ArenaManager>();
        Debug.Log("kdkdk");

        m_ResetParams = Academy.Instance.EnvironmentParameters;

        ModelOverrider modelOverrider = GetComponent<ModelOverrider>();

        // Models and behavior names are replaced only when overrides exist; otherwise the models
        // assigned in the inspector stay.
        if (modelOverrider.HasOverrides)
        {
            noBuildingAndTreeBrain = modelOverrider.GetModelForBehaviorName(m_NoBuildingAndTreeBehaviorName);
            m_NoBuildingAndTreeBehaviorName = ModelOverrider.GetOverrideBehaviorName(m_NoBuildingAndTreeBehaviorName);

            fewBuildingAndTreeBrain = modelOverrider.GetModelForBehaviorName(m_FewBuildingAndTreeBehaviorName);
            m_FewBuildingAndTreeBehaviorName = ModelOverrider.GetOverrideBehaviorName(m_FewBuildingAndTreeBehaviorName);

            manyBuildingAndTreeBrain = modelOverrider.GetModelForBehaviorName(m_ManyBuildingAndTreeBehaviorName);
            m_ManyBuildingAndTreeBehaviorName = ModelOverrider.GetOverrideBehaviorName(m_ManyBuildingAndTreeBehaviorName);
        }
    }


    protected override void OnEnable()
    {
        base.OnEnable();
        // Registering here and removing in OnDisable keeps CarReset subscribed only while the
        // agent is enabled, so CarController.AgentEnd triggers a reset only then.
        _controller.AgentEndEvent.AddListener(CarReset);
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        _controller.AgentEndEvent.RemoveListener(CarReset);
    }
    /// <summary>
    /// Runs the same reset as a new episode, which also increments Round. It then clears power and
    /// the fall flag and puts the car at the position CarController recorded in Start. This
    /// overrides any respawn position OnEpisodeBegin just chose.
    /// </summary>
    void CarReset()
    {
        OnEpisodeBegin();
        _controller.isPower = false;
        isWall = false;

        transform.position = _controller.StartPosition;
    }
    public override void OnEpisodeBegin()
    {
        // Round counts episodes. The first episode (Round 1) keeps the scene position; later ones
        // respawn the car below.
        Round++;

        //Tower는 하나만 생성한다.
        Position_tower = _ArenaManager.TowerTransform;
        // A new reward target is picked each episode. isPower is not cleared here, only in
        // CarReset.
        Position_reward = _ArenaManager.GetRandomReward();
        ConfigureAgent(_ArenaManager.m_Configuration);


        _rigitBody.velocity = Vector3.zero;
        _rigitBody.angularVelocity = Vector3.zero;

        _controller.CurrentSteeringAngle = 0;
        _controller.CurrentAcceleration = 0;
        _controller.CurrentBrakeTorque = 0;

        // Faces world forward before any respawn; the non-fall branch below turns the car again
        // with LookAt.
        transform.rotation = Quaternion.Euler(0, 0, 0);

        if (Round > 1)
        {
            // After a fall, the car is placed 1 unit above the car zone centre, with x and z
            // offsets up to twice CarZoneSize. CarZoneSize.y drives the z offset; for example, a
            // size of (5, 5) gives offsets in [-10, 10].
            if (isWall)
            {
                isWall = false;
                transform.position =
                _ArenaManager.CarZone.position + new Vector3(UnityEngine.Random.Range(-_ArenaManager.CarZoneSize.x * 2, _ArenaManager.CarZoneSize.x * 2), 1
                , UnityEngine.Random.Range(-_ArenaManager.CarZoneSize.y * 2, _ArenaManager.CarZoneSize.y * 2));
            }
            else
            {
                // Otherwise the car stays near where it ended: up to 15 units off in x and z, and
                // raised 8 to 9 units above its current position.
                float range = 15;
                transform.position = transform.position + new Vector3(UnityEngine.Random.Range(-range, range), UnityEngine.Random.Range(8, 9), UnityEngine.Random.Range(-range, range));

                // A random look point in a 1000-unit square. Its y is set to the car's own height,
                // so LookAt only yaws the car and leaves it level.
                Vector3 dir = new Vector3(UnityEngine.Random.Range(-500, 500), 1, UnityEngine.Random.Range(-500, 500));
                dir.y = transform.position.y;
                transform.LookAt(dir);
            }

        }

    }
    /// <summary>
    /// Maps three discrete branches. Branch 0 takes 0, 1 or 2 and becomes steering -1, 0 or +1.
    /// Branches 1 and 2 switch full throttle and the brake on or off, so throttle is never
    /// negative. A brake value of 1 passes CurrentBrakeTorque's 0.8 cut-off, giving full
    /// maxBrakeTorque. The method also fills the controller's HUD strings.
    /// </summary>
    private void InterpretDiscreteActions(float[] actions)
    {
        _controller.CurrentAcceleration = Mathf.FloorToInt(actions[1]) == 1 ? 1 : 0;
        _controller.CurrentSteeringAngle = actions[0] - 1;
        _controller.CurrentBrakeTorque = Mathf.FloorToInt(actions[2]) == 1 ? 1 : 0;

        _controller.Round = Round;
        // The 000# format pads the round to four digits; for example, 7 becomes 0007.
        _controller._string = "round: " + Round.ToString("000#") + "\nreward: " + GetCumulativeReward().ToString("0.00");
        _controller._string1 = "ID: " + _controller.TeamID.ToString("")
                    + " Power:" + Convert.ToInt32(_controller.isPower) + " Round: "
                    + Round.ToString() + " reward: " + GetCumulativeReward().ToString("0.000")
                    + " Motor: " + _controller.CurrentAcceleration.ToString("0.00");

    }
    /// <summary>
    /// Moves the agent according to the selected action.
    /// </summary>
    public override void OnActionReceived(float[] vectorAction)
    {
        base.OnActionReceived(vectorAction);

        InterpretDiscreteActions(vectorAction);

        Vector3 dirToTarget_ = Vector3.zero;
        // The target switches with isPower: the tower after a reward is collected, otherwise the
        // reward object. With neither, the direction stays zero and the step earns nothing.
        if (_controller.isPower)
        {
            dirToTarget_ = (Position_tower.transform.position - transform.position).normalized;
        }
        else if (Position_reward != null)
        {
            dirToTarget_ = (Position_reward.transform.position - transform.position).normalized;
        }

        // The dot of two unit vectors lies in [-1, 1], so each step earns between -0.0003 and
        // +0.0003 at the default rate. A stopped car's velocity normalizes to zero, so it earns
        // nothing.
        float directionDot = Vector3.Dot(_rigitBody.velocity.normalized, dirToTarget_);
        AddReward(directionDot * TowardsCheckpointReward);
    }


    /// <summary>
    /// Produces values in the encoding InterpretDiscreteActions expects. Horizontal in -1..1 is
    /// shifted to 0..2, so steering equals the action minus 1. Vertical's sign gives 1 or -1, and
    /// only 1 engages throttle. Jump feeds the brake.
    /// </summary>
    public override void Heuristic(float[] actions)
    {
        actions[0] = Input.GetAxis("Horizontal") + 1;
        actions[1] = Mathf.Sign(Input.GetAxis("Vertical"));
        actions[2] = Input.GetAxis("Jump");
    }
    /// <summary>
    /// Runs every physics step. It ends the episode when the car drops below y = -1 and flags
    /// isWall, so the next episode respawns inside the car zone. It then draws debug lines to the
    /// last observed targets: blue tower and yellow reward while powered, red reward otherwise.
    /// </summary>
    private void FixedUpdate()
    {
        //Fail Check
        if (_controller.transform.position.y < -1)
        {
            isWall = true;
            EndEpisode();
        }
        if (_controller.isPower)
        {
            if (TempTrf_tower != null) Debug.DrawLine(transform.position, TempTrf_tower.position, Color.blue);
            if (TempTrf_reward != null) Debug.DrawLine(transform.position, TempTrf_reward.position, Color.yellow);
        }
        else
        {
            if (TempTrf_reward != null) Debug.DrawLine(transform.position, TempTrf_reward.position, Color.red);
        }


    }
    /// <summary>
    /// Buildings, walls and an unpowered tower hit replace the whole episode reward with -1 and end
    /// the episode. Trees are destroyed and cost about 0.1, another agent costs 0.001 per contact
    /// start, and bullets are removed at no cost. A powered tower hit adds 1 and calls
    /// ArenaManager.GameOver without ending the episode here.
    /// </summary>
    private void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.CompareTag("building"))
        {
            SetReward(-1);
            EndEpisode();
        }
        else if (other.gameObject.CompareTag("wall"))
        {
            SetReward(-1);
            EndEpisode();
        }
        else if (other.gameObject.CompareTag("tree"))
        {
            Destroy(other.gameObject);
            AddReward(-0.099999994f);
        }
        else if (other.gameObject.CompareTag("agent"))
        {
            AddReward(-0.001f);
        }
        else if (other.gameObject.CompareTag("bullet"))
        {
            Destroy(other.gameObject);
        }


        // This is a separate if, but a GameObject carries one tag, so at most one branch in the
        // method runs per collision.
        if (other.gameObject.CompareTag("reward"))
        {
            AddReward(0.6f);
            _controller.isPower = true;
            _ArenaManager.RemoveSpecificReward(other.gameObject);
        }
        if (other.gameObject.CompareTag("tower"))
        {
            if (_controller.isPower)
            {
                Destroy(other.gameObject);
                AddReward(1);
                _ArenaManager.GameOver();

            }
            else
            {
                SetReward(-1);
                EndEpisode();
            }
        }
    }

    /// <summary>
    /// Read inputs from the state vector.
    /// </summary>
    public override void CollectObservations(VectorSensor sensor)
    {
        // Layout: power flag (1), normalized position (3), local velocity direction (3), forward
        // (3), then reward distance plus direction (4) and tower distance plus direction (4). That
        // makes 18 floats, which must match the behavior's vector observation size.
        sensor.AddObservation(_controller.isPower);
        // Normalizing keeps only the direction from the world origin, so the car's distance from
        // the origin is not observed.
        sensor.AddObservation(transform.position.normalized);
        // Velocity direction in the car's own frame; for example, (0, 0, 1) when driving straight
        // ahead.
        sensor.AddObservation(transform.InverseTransformVector(_rigitBody.velocity.normalized));
        sensor.AddObservation(transform.forward);

        //Tower에서 상자로, 상자에서 타워로 방향, 거리
        if (Position_reward != null)
        {
            TempTrf_reward = Position_reward;
            sensor.AddObservation(Vector3.Distance(TempTrf_reward.transform.position, transform.position));
            sensor.AddObservation((TempTrf_reward.transform.position - transform.position).normalized);
        }
        else
        {
            // Zero padding keeps the vector length fixed when there is no target: 4 floats, as in
            // the other branch.
            sensor.AddObservation(new float[4]);
        }
        if (Position_tower != null)
        {
            //타워가 있으면
            TempTrf_tower = Position_tower;
            sensor.AddObservation(Vector3.Distance(TempTrf_tower.transform.position, transform.position));
            sensor.AddObservation((TempTrf_tower.transform.position - transform.position).normalized);
        }
        else
        {
            sensor.AddObservation(new float[4]);
        }
    }

    /// <summary>
    /// Level 0 allows 3000 steps and level 1 allows 4000. Any other value, including negatives,
    /// allows 5000. Each level uses its own model, run on the CPU. Because OnEpisodeBegin calls
    /// this every episode, a configuration change in ArenaManager takes effect at the next episode.
    /// </summary>
    private void ConfigureAgent(int config)
    {
        if (config == 0)
        {
            MaxStep = 3000;
            SetModel(m_NoBuildingAndTreeBehaviorName, noBuildingAndTreeBrain, Unity.MLAgents.Policies.InferenceDevice.CPU);

        }
        else if (config == 1)
        {
            MaxStep = 4000;
            SetModel(m_FewBuildingAndTreeBehaviorName, fewBuildingAndTreeBrain, Unity.MLAgents.Policies.InferenceDevice.CPU);
        }
        else
        {
            MaxStep = 5000;
            SetModel(m_ManyBuildingAndTreeBehaviorName, manyBuildingAndTreeBrain, Unity.MLAgents.Policies.InferenceDevice.CPU);

        }


    }
}
