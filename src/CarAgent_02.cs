/*
 * Trains a car on CarController01 to pick up a coin and bring it back to the arena's tower. State
 * tracks progress: SearchCoin, then ReturnTower after EatCoin, then MissionCompleted after
 * ReturnTower. Two discrete branches set throttle and steering, and each decision costs 1/MaxStep.
 * Contacts with trees, walls, buildings and agents add per-step costs. Reaching the tower by
 * collision or within feedRadius replaces the reward with 2 and calls ArenaManager01.Gameover.
 * feedRadius shrinks as Round grows, so later rounds require getting closer.
 */
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgentsExamples;
using Unity.Barracuda;
using UnityEngine;


[RequireComponent(typeof(CarController01))]
[RequireComponent(typeof(Rigidbody))]
public class CarAgent_02 : Agent
{
    public ArenaManager01.eState State;
    public int TeamID;

    ArenaManager01 _ArenaManager;

    Rigidbody _rigitBody;
    CarController01 _controller;
    GameObject TowerObject;

    /// <summary>
    /// True only between eating a coin and reaching the tower; it guards both EatCoin and
    /// ReturnTower against repeats.
    /// </summary>
    [SerializeField]
    bool isFull;
    /// <summary>
    /// Distance from the tower that counts as arrival, set in OnEpisodeBegin. At 0, the distance
    /// test can never pass, so only a collision counts.
    /// </summary>
    float feedRadius;

    [HideInInspector]
    public int Round;
    int Win;

    public override void Initialize()
    {
        base.Initialize();

        _ArenaManager = GetComponentInParent<ArenaManager01>();
        TowerObject = _ArenaManager.TowerObject;

        _rigitBody = GetComponent<Rigidbody>();
        _controller = GetComponent<CarController01>();

        // Starts at -1 so the first OnEpisodeBegin increment makes it 0, the first band of the
        // feedRadius schedule.
        Round = -1;

    }
    public override void OnActionReceived(float[] vectorAction)
    {

        // Branch 0: 1 drives forward, 2 reverses, and 0 leaves throttle at 0.
        float action_v = vectorAction[0];
        float action_h = 0f;

        if (vectorAction[0] == 1)
        {
            action_v = 1f;
        }
        else if (vectorAction[0] == 2)
        {
            action_v = -1f;
        }

        // Branch 1: 1 steers left, 2 steers right, 0 keeps the wheels straight.
        if (vectorAction[1] == 1)
        {
            action_h = -1f;
        }
        else if (vectorAction[1] == 2)
        {
            action_h = 1f;
        }

        _controller.CurrentAcceleration = action_v;
        _controller.CurrentSteeringAngle = action_h;

        // With MaxStep 5000, each step costs 0.0002, summing to -1 over a full episode. The cost
        // is skipped when MaxStep is 0 to avoid dividing by it.
        if (MaxStep > 0) AddReward(-1f / MaxStep);
    }

    /// <summary>
    /// Maps the keyboard to the same codes: up 1, down 2, left 1, right 2, and 0 when the axis is
    /// centred.
    /// </summary>
    public override void Heuristic(float[] actionsOut)
    {
        actionsOut[0] = 0;
        actionsOut[1] = 0;

        if (Input.GetAxis("Vertical") > 0)
        {
            actionsOut[0] = 1;
        }
        else if (Input.GetAxis("Vertical") < 0)
        {
            actionsOut[0] = 2;
        }

        if (Input.GetAxis("Horizontal") < 0)
        {
            actionsOut[1] = 1;
        }
        else if (Input.GetAxis("Horizontal") > 0)
        {
            actionsOut[1] = 2;
        }

        if (Input.GetKey(KeyCode.Space))
        {
            actionsOut[2] = 1;
        }
    }

    public override void OnEpisodeBegin()
    {
        Round++;
        isFull = false;
        State = ArenaManager01.eState.SearchCoin;

        _ArenaManager.ResetArea();
        feedRadius = 0;

        // Schedule in bands of 100 rounds: 10 for rounds 0-99, 7 for 100-199, then 4, 3, 2 and 1,
        // and 0 from round 600. For example, Round 250 gives 4.
        int Limit = 100;
        if (Round < Limit)
        {
            feedRadius = 10;
        }
        else if (Round >= Limit && Round < Limit * 2)
        {
            feedRadius = 7;
        }
        else if (Round >= Limit * 2 && Round < Limit * 3)
        {
            feedRadius = 4;
        }
        else if (Round >= Limit * 3 && Round < Limit * 4)
        {
            feedRadius = 3;
        }
        else if (Round >= Limit * 4 && Round < Limit * 5)
        {
            feedRadius = 2;
        }
        else if (Round >= Limit * 5 && Round < Limit * 6)
        {
            feedRadius = 1;
        }
        else
        { feedRadius = 0; }

        _rigitBody.velocity = Vector3.zero;
        _rigitBody.angularVelocity = Vector3.zero;

        _controller.CurrentSteeringAngle = 0;
        _controller.CurrentAcceleration = 0;
        _controller.CurrentBrakeTorque = 0;

        transform.rotation = Quaternion.Euler(0, 0, 0);
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        // Layout: state index, tower distance, tower direction (3) and forward (3), 8 floats in
        // all. The coin's position is not observed.
        sensor.AddObservation((int)State);
        sensor.AddObservation(Vector3.Distance(TowerObject.transform.position, transform.position));
        sensor.AddObservation((TowerObject.transform.position - transform.position).normalized);
        sensor.AddObservation(transform.forward);
    }

    private void FixedUpdate()
    {
        // Proximity arrival: inside feedRadius, ReturnTower is called every physics step, but it
        // pays out only while isFull is set.
        if (Vector3.Distance(transform.position, TowerObject.transform.position) < feedRadius)
        {
            ReturnTower();
        }

        _controller.Round = Round;
        _controller._string1 = "ID: " + TeamID + " Round: " + Round + " win: " + Win + " State: " + State + " Reward: " + GetCumulativeReward().ToString("0.000");
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.CompareTag("coin"))
        {
            EatCoin(collision.gameObject);
        }
        if (collision.transform.CompareTag("tower"))
        {
            ReturnTower();
        }
    }
    /// <summary>
    /// Runs on each physics step of contact. Trees cost a flat 0.01, far more than the 1/MaxStep
    /// charged for walls, buildings and agents (0.0002 at MaxStep 5000).
    /// </summary>
    private void OnCollisionStay(Collision collision)
    {
        if (collision.transform.CompareTag("tree"))
        {
            AddReward(-0.01f);
        }
        if (collision.transform.CompareTag("wall"))
        {
            // Each contact step costs as much as the time penalty, and nothing when MaxStep is 0.
            if (MaxStep > 0) AddReward(-1f / MaxStep);
        }
        if (collision.transform.CompareTag("building"))
        {
            if (MaxStep > 0) AddReward(-1f / MaxStep);
        }
        if (collision.transform.CompareTag("agent"))
        {
            if (MaxStep > 0) AddReward(-1f / MaxStep);
        }

    }
    /// <summary>
    /// Only the first coin counts until delivery. It sets isFull, switches State to ReturnTower,
    /// removes the coin through the arena manager and adds 1.
    /// </summary>
    private void EatCoin(GameObject coinObject)
    {
        if (isFull) return;
        isFull = true;
        State = ArenaManager01.eState.ReturnTower;
        _ArenaManager.RemoveSpecificCoin(coinObject);

        AddReward(1f);
        Debug.Log("eat coin, round " + Round);
    }

    /// <summary>
    /// SetReward discards the coin bonus and earlier penalties, so the reward at this point is
    /// exactly 2. This method does not call EndEpisode.
    /// </summary>
    private void ReturnTower()
    {
        if (!isFull) return;
        isFull = false;
        State = ArenaManager01.eState.MissionCompleted;
        SetReward(2f);
        Win++;
        _ArenaManager.Gameover();
    }

}
