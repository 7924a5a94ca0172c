/*
 * An ML-Agents agent that learns to pick up a coin and carry it to a tower. Two discrete actions
 * drive and turn it, and it observes its carry state and the tower's distance and direction.
 * Picking up a coin adds 1, and delivering it sets the step reward to 2 and calls the arena
 * manager's Gameover. Small penalties build up every step and on contact with obstacles. isFull
 * and State move from SearchCoin to ReturnTower to MissionCompleted, and a delivery radius shrinks
 * every 100 episodes so early training is easier.
 */
using UnityEngine;

using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;

[RequireComponent(typeof(Rigidbody))]
public class HumanAgent_02 : Agent
{
    public ArenaManager01.eState State;

    private ArenaManager01 _ArenaManager;
    private Rigidbody _rigitBody;
    private GameObject TowerObject;
    public int TeamID;

    public float MoveSpeed = 5.0f;
    public float SteeringSpeed = 180f;
    [SerializeField]
    private bool isFull = false;

    private float feedRadius;
    [HideInInspector]
    public int Round = 0;
    private int Win = 0;
    [HideInInspector]
    public Vector3 StartPosition;

    [HideInInspector]
    public string _string1;

    private void Awake() {
        StartPosition = transform.position;
    }

    public override void Initialize()
    {
        base.Initialize();
        _ArenaManager = GetComponentInParent<ArenaManager01>();
        TowerObject = _ArenaManager.TowerObject;
        _rigitBody = GetComponent<Rigidbody>();

        // Starting at -1 lets the first OnEpisodeBegin raise Round to 0.
        Round = -1;
    }

    public override void OnActionReceived(float[] vectorAction)
    {
        // On branch 0, a value of 0 keeps the agent still, 1 moves it forward and 2 moves it back.
        float forwardAmount = vectorAction[0];
        if (vectorAction[0] == 1)
        {
            forwardAmount = 1f;
        }
        else if (vectorAction[0] == 2)
        {
            forwardAmount = -1f;
        }

        float steerAmount = 0;
        // On branch 1, a value of 1 turns negatively about the up axis, which is left, and 2 turns
        // right.
        if (vectorAction[1] == 1)
        {
            steerAmount = -1f;
        }
        else if (vectorAction[1] == 2)
        {
            steerAmount = +1f;
        }

        _rigitBody.MovePosition(transform.position + transform.forward * forwardAmount * MoveSpeed * Time.fixedDeltaTime);
        transform.Rotate(transform.up * steerAmount * SteeringSpeed * Time.fixedDeltaTime);

        // Over MaxStep steps this time penalty adds up to -1. For example, MaxStep 5000 gives
        // -0.0002 per step. It is skipped when MaxStep is 0, which means no step limit.
        if (MaxStep > 0) { AddReward(-1f / MaxStep); }
    }

    /// <summary>
    /// Maps the keyboard axes to the same discrete codes that OnActionReceived reads.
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
    }

    public override void OnEpisodeBegin()
    {
        Round++;

        State = ArenaManager01.eState.SearchCoin;
        isFull = false;

        _ArenaManager.ResetArea();

        feedRadius = 0;
        // With an interval of 100, rounds 0 to 99 use a radius of 10, rounds 100 to 199 use 7, and
        // so on. From round 600 the radius is 0, so delivery then needs a collision with the
        // tower.
        int roundInterval = 100;
        if (Round <  roundInterval)
        {
            feedRadius = 10;
        }
        else if(Round >= roundInterval && Round < 2 * roundInterval)
        {
            feedRadius = 7;
        }
        else if(Round >= 2 * roundInterval && Round < 3 * roundInterval)
        {
            feedRadius = 4;
        }
        else if(Round >= 3 * roundInterval && Round < 4 * roundInterval)
        {
            feedRadius = 3;
        }
        else if(Round >= 4 * roundInterval && Round < 5 * roundInterval)
        {
            feedRadius = 2;
        }
        else if (Round >= 5 * roundInterval && Round < 6 * roundInterval) {
            feedRadius = 1;
        }
        else
        {
            feedRadius = 0;
        }

        // Zeroing the motion stops momentum from the last episode carrying into the new one.
        _rigitBody.velocity = Vector3.zero;
        _rigitBody.angularVelocity = Vector3.zero;
        transform.rotation = Quaternion.Euler(0f,0f,0f);
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        // This adds eight floats in all (1, 1, 3 and 3), so the vector observation size in the
        // behaviour settings must match.
        sensor.AddObservation((int)State);
        sensor.AddObservation(Vector3.Distance(TowerObject.transform.position, transform.position));
        sensor.AddObservation((TowerObject.transform.position - transform.position).normalized);
        sensor.AddObservation(transform.forward);
    }

    private void FixedUpdate()
    {
        // Being inside the radius counts as a delivery, but ReturnTower does nothing unless a coin
        // is carried.
        if (Vector3.Distance(transform.position, TowerObject.transform.position) < feedRadius)
        {
            ReturnTower();
        }

        // The status text is rebuilt on every physics step.
        _string1 = "ID: " + TeamID
                +  " Round: " + Round
                +  " win: " + Win
                +  " State: " + State
                +  " Reward: " + GetCumulativeReward().ToString("0.000");
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.CompareTag("coin"))
        {
            EatCoin(collision.gameObject);
        }
        else if (collision.transform.CompareTag("tower"))
        {
            ReturnTower();
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        if (collision.transform.CompareTag("tree"))
        {
            // Tree contact costs 0.01 on each step it lasts, which is far more than the 1/MaxStep
            // charged for walls, buildings and other agents.
            AddReward(-0.01f);
        } else if (collision.transform.CompareTag("wall"))
        {
            if (MaxStep > 0) { AddReward(-1f / MaxStep); }
        } else if (collision.transform.CompareTag("building"))
        {
            if (MaxStep > 0) { AddReward(-1f / MaxStep); }
        } else if (collision.transform.CompareTag("agent"))
        {
            if (MaxStep > 0) { AddReward(-1f / MaxStep); }
        }
    }

    private void EatCoin(GameObject coinObject)
    {
        // Only one coin can be carried at a time. Coins hit while full are ignored and stay in
        // place.
        if (isFull) return;

        isFull = true;
        State = ArenaManager01.eState.ReturnTower;

        _ArenaManager.RemoveSpecificCoin(coinObject);
        AddReward(1f);
        Debug.Log($"eat coin, round {Round}");
    }

    private void ReturnTower()
    {
        if (!isFull) return;

        isFull = false;
        State = ArenaManager01.eState.MissionCompleted;

        // SetReward replaces this step's reward rather than adding to it.
        SetReward(2f);
        Win++;

        // Gameover is called last, after the reward and win count are recorded.
        _ArenaManager.Gameover();
    }
}
