/*
 * Drives one car as an ML-Agents agent that must collect a flame and then reach the tower. Actions
 * are copied into the CarController each step, observations describe the car and its flame and
 * tower targets in the car's own frame, and collisions give rewards or end the episode.
 * OnEpisodeBegin takes the current tower and a random flame from the parent ArenaManager and
 * repositions the car. CarReset runs the same steps when the controller's end event fires.
 * Touching the tower after collecting a flame calls ArenaManager.GameOver, which rebuilds the
 * arena for all cars.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;

[RequireComponent(typeof(CarController))]
[RequireComponent(typeof(Rigidbody))]
public class CarAgent : Agent
{
    private Rigidbody _rigitBody;           // 小车刚体
    private CarController _controller;      // 小车控制器
    private ArenaManager _ArenaManager;     // 场景控制器
    /// <summary>
    /// Copied from the ArenaManager in OnEpisodeBegin only.
    /// </summary>
    private Transform DestinationTower;     // 高塔位置
    /// <summary>
    /// Chosen once per episode; once the flame is destroyed it compares equal to null, and the car
    /// then observes zeros for it.
    /// </summary>
    private Transform RewardPosition;       // 未收集的火焰位置，由该类的父类生成
    /// <summary>
    /// The last observed targets, kept so that OnActionReceived can draw debug lines to them.
    /// </summary>
    private Transform TempTrf_reward;       // 临时变量，火焰
    private Transform TempTrf_tower;        // 临时变量，高塔
    private Vector3 dirToTarget_reward;     // 临时变量，自己到火焰的方向
    private Vector3 dirToTarget_tower;      // 临时变量，自己到高塔的方向
    [HideInInspector]
    public int Round;                       // 回合数
    /// <summary>
    /// Chooses the respawn rule in OnEpisodeBegin: true sends the car back to the car zone.
    /// </summary>
    bool isWall;                            // 是否撞墙？

    // 初始化时绑定关联 _rigitBody，_controller，_ArenaManager
    public override void Initialize()
    {
        _rigitBody = GetComponent<Rigidbody>();
        _controller = GetComponent<CarController>();
        // The car must sit under an ArenaManager in the hierarchy.
        _ArenaManager = GetComponentInParent<ArenaManager>();
    }

    // 订阅事件，当回合结束时，执行CarReset
    protected override void OnEnable()
    {
        // ML-Agents initializes the agent in base.OnEnable, which calls Initialize, so _controller
        // is set before the listener is added.
        base.OnEnable();
        _controller.AgentEndEvent.AddListener(CarReset);
    }

    // 取消订阅事件
    protected override void OnDisable()
    {
        base.OnDisable();
        _controller.AgentEndEvent.RemoveListener(CarReset);
    }

    // 小车重置
    void CarReset()
    {
        // OnEpisodeBegin is called directly here, so Round grows and new targets are taken; the
        // start position below then overrides the position OnEpisodeBegin chose.
        OnEpisodeBegin();
        _controller.isPower = false;       // 取消小车的收集到火焰的属性
        isWall = false;                    // 取消小车的撞墙属性
        transform.position = _controller.StartPosition;   // 小车回到初始位置
    }

    public override void OnEpisodeBegin()
    {
        // Incremented before the check below, so the first episode (Round 1) keeps the car where
        // the scene placed it.
        Round ++;

        DestinationTower = _ArenaManager.TowerTransform;
        RewardPosition = _ArenaManager.GetRandomReward();

        // Locate Car Position
        _rigitBody.velocity = Vector3.zero;
        _rigitBody.angularVelocity = Vector3.zero;
        _controller.CurrentSteeringAngle = 0;
        _controller.CurrentAcceleration = 0;
        _controller.CurrentBrakeTorque = 0;
        // Faces world +Z with no roll, so a car that tipped over starts upright.
        transform.rotation = Quaternion.Euler(0, 0, 0);

        // 第一回合之后重置小车位置
        if (Round > 1)
        {
            if (isWall)
            {
                // If the Car touches the Wall, Reset the Car.
                isWall = false;
                // Y is the zone's height plus 1; a zone 60 wide gives a CarZoneSize of 10, so x
                // and z land within ±10 of the zone centre.
                transform.position = _ArenaManager.CarZone.position + new Vector3(Random.Range(-_ArenaManager.CarZoneSize.x, _ArenaManager.CarZoneSize.x), 1, Random.Range(-_ArenaManager.CarZoneSize.y, _ArenaManager.CarZoneSize.y));
            }
            else
            {
                //If the Car is on the Top of the Tower, Reset its Position.
                float range = 5f;
                // A car at (30, 0, 40) moves to x 25–35, y 12 and z 35–45; it is dropped from
                // above its last spot instead of being returned to the zone.
                transform.position = transform.position + new Vector3(Random.Range(-range, range), 12, Random.Range(-range, range));
            }
        }
    }

    // 重写方法：当动作接收到时操作小车
    public override void OnActionReceived(float[] vectorAction)
    {
        // 小车的操作1：运动
        _controller.CurrentSteeringAngle = vectorAction[0];  // 舵角加速度（输出：-1~1，/m_maxSteeringAngle 限制在-50~50度）
        _controller.CurrentAcceleration  = vectorAction[1];  // 车前进后退加速度（输出：-1~1,/m_maxMotorTorque 限制在-1000~1000）
        _controller.CurrentBrakeTorque   = vectorAction[2];  // 车刹车加速度 (输出：0~2,/m_maxBrakeTorque 限制在0~2500)

        // 小车的操作2：射击
        if (vectorAction[3].Equals(1f) || _controller.isTarget)
        {
            // isTarget fires even without the action; Equals(1f) needs the action to be exactly 1,
            // so a value such as 0.9 does not shoot.
            _controller.isShoot = true;               // 开火
        }

        // 小车的操作3：回合结束的规则1
        if(transform.position.y < -1f)
        {
            // Marked as a wall hit so the next episode respawns the car inside the car zone
            // instead of lifting it in place.
            isWall = true;             // 小车从楼上掉下
            // EndEpisode starts the next episode, which runs OnEpisodeBegin.
            EndEpisode();              // 回合结束
        }

        // 指示小车更新状态
        _controller.Round = Round;
        _controller._string = "round: " + Round.ToString("000#") + "\nreward: " + GetCumulativeReward().ToString("0.00");
        // _string1 is the line that ArenaManager.UpdateMessage lists on the panel.
        _controller._string1 = "ID: " + _controller.TeamID.ToString("") + " Power:" + System.Convert.ToInt32(_controller.isPower) + " Round: " + Round.ToString() + " Motor: " + vectorAction[1].ToString("0.0") + " Steer: " + vectorAction[0].ToString("0.0") +  " Brake: " + vectorAction[2].ToString("0.0");

        // 画射线，看小车观测到的小车朝向与指向点是否正确
        if (_controller.isPower)
        {
            // TempTrf_tower and TempTrf_reward are set in CollectObservations, so the lines show
            // the targets last observed.
            if (TempTrf_tower != null)
            {
                Debug.DrawLine(transform.position, TempTrf_tower.position, Color.blue);
            }
        }
        else
        {
            if (TempTrf_reward != null)
            {
                Debug.DrawLine(transform.position, TempTrf_reward.position, Color.red);
            }
        }
    }

    // 当按键“r”时重置小车；否则使用人的操作覆盖mlagents操作
    public override void Heuristic(float[] actionsOut)
    {
        // 使用人的操作覆盖mlagents操作
        actionsOut[0] = Input.GetAxis("Horizontal");
        actionsOut[1] = Input.GetAxis("Vertical");
        // Keyboard axes return -1 to 1 for steering and motor, while Jump gives 0 to 1 for the
        // brake.
        actionsOut[2] = Input.GetAxis("Jump");
        // Fire1 must read exactly 1 for the car to shoot.
        actionsOut[3] = Input.GetAxis("Fire1");

        // 按下“r”键时重置小车状态
        if (Input.GetKey(KeyCode.R))
        {
            // GetKey is true on every frame the key is held, so the car stays stopped while R is
            // down; its position is not changed.
            _rigitBody.velocity = Vector3.zero;
            _rigitBody.angularVelocity = Vector3.zero;
            _controller.CurrentSteeringAngle = 0;
            _controller.CurrentAcceleration = 0;
            _controller.CurrentBrakeTorque = 0;
            transform.rotation = Quaternion.Euler(0, 0, 0);
        }
    }

    // 碰撞奖惩设置
    private void OnCollisionEnter(Collision other)
    {
        // 如果碰到建筑区里的障碍物，得到惩罚
        if (other.gameObject.CompareTag("building"))
        {
            // Buildings, walls and trees each cost 0.01 and end the episode; only walls set
            // isWall, so after the other two the car is lifted in place on respawn.
            AddReward(-0.01f);
            EndEpisode();
        }

        // 碰到墙壁也是得到惩罚，且表明撞墙
        else if (other.gameObject.CompareTag("wall"))
        {
            isWall = true;
            AddReward(-0.01f);
            EndEpisode();
        }

        // 碰到树木也是得到惩罚
        else if (other.gameObject.CompareTag("tree"))
        {
            AddReward(-0.01f);
            EndEpisode();
        }

        // 碰到小车，得到轻微惩罚，用来调控小车群体速度
        else if (other.gameObject.CompareTag("agent"))
        {
            // Car-to-car contact costs only 0.001 and does not end the episode.
            AddReward(-0.001f);
        }

        // 碰到子弹，销毁该子弹，没有惩罚，因为对自己射击的概率很低
        else if (other.gameObject.CompareTag("bullet"))
        {
            // Bullets are removed on contact with no change to the reward.
            Destroy(other.gameObject);
        }

        // 碰到火焰得到奖励，并且标记小车已收集火焰
        if (other.gameObject.CompareTag("reward"))
        {
            // Checked apart from the chain above; a collider carries one tag, so only one branch
            // can match.
            AddReward(0.6f);
            _controller.isPower = true;
            // Removing the flame can empty the arena's list, which ends the round on the arena's
            // next Update.
            _ArenaManager.RemoveSpecificReward(other.gameObject);
        }

        // 是否碰到高塔? 如果小车已收集火焰，销毁高塔，奖励，重置环境，否则得到惩罚
        if (other.gameObject.CompareTag("tower"))
        {
            if (_controller.isPower)
            {
                Destroy(other.gameObject);
                AddReward(1f);
                // GameOver then rebuilds the whole arena and signals every car, not just this one.
                _ArenaManager.GameOver();
            }
            else
            {
                // Touching the tower without a flame costs 0.6; isWall stays false, so the car is
                // lifted 12 units on respawn.
                AddReward(-0.6f);
                EndEpisode();
            }
        }
    }

    // 观测：自身朝向，自身位速度，未收集的火焰位置，火焰位置，位置
    public override void CollectObservations(VectorSensor sensor)
    {
        // Observation count: 1 + 3 + 3 + 3 + 3 here, 6 for the flame and 6 for the tower, for 25
        // in total; the fallbacks add 6 zeros each so the size stays fixed.
        sensor.AddObservation(_controller.isPower);                                     // 观测：是否收集到火焰
        // Normalizing the world position keeps only its direction from the world origin.
        sensor.AddObservation(transform.position.normalized);                           // 观测：当前位置
        // Only the velocity direction is kept, expressed in the car's frame; speed is dropped.
        sensor.AddObservation(transform.InverseTransformVector(_rigitBody.velocity.normalized)); // 观测：当前期望速度
        sensor.AddObservation(transform.forward);                                       // 观测：当前朝向
        sensor.AddObservation(transform.right);                                         // 观测：当前侧身朝向

        // 观测：没有火焰位置就填0
        if (RewardPosition != null)
        {
            // In Unity a destroyed flame compares equal to null, so a flame taken by another car
            // sends this to the zero branch.
            TempTrf_reward = RewardPosition;
            dirToTarget_reward = (TempTrf_reward.transform.position - transform.position).normalized;
            sensor.AddObservation(transform.InverseTransformPoint(TempTrf_reward.transform.position)); // 观测：火焰位置，用小车坐标系表示
            sensor.AddObservation(transform.InverseTransformDirection(dirToTarget_reward));     // 观测：火焰方向，用小车坐标系表示
        }
        else
        {
            // dirToTarget_reward keeps its previous value here and is still used for the shaping
            // reward below.
            sensor.AddObservation(new float[6]);
        }

        // 观测：没有位置就填0
        if (DestinationTower != null)
        {
            TempTrf_tower = DestinationTower;
            dirToTarget_tower = (TempTrf_tower.transform.position - transform.position).normalized;
            sensor.AddObservation(transform.InverseTransformPoint(TempTrf_tower.transform.position));  // 观测：塔位置，用小车坐标系表示
            sensor.AddObservation(transform.InverseTransformDirection(dirToTarget_tower));     // 观测：塔方向，用小车坐标系表示
        }
        else
        {
            sensor.AddObservation(new float[6]);
        }

        // 计算小车朝向点的速度在目标火焰和目标高塔方向上的投影
        if (_controller.isPower)
        {
            // Shaping reward from speed toward the current target: moving at 10 m/s straight at
            // the tower adds 0.001 × 10 = 0.01 each time observations are collected, and moving
            // away subtracts.
            float _dot = Vector3.Dot(dirToTarget_tower, _rigitBody.velocity);
            AddReward(0.001f * _dot);
        }
        else
        {
            float _dot = Vector3.Dot(dirToTarget_reward, _rigitBody.velocity);
            AddReward(0.001f * _dot);
        }
    }

    /// <summary>
    /// Coroutine that adds 0.2 plus the bonus at once and ends the episode after the frame
    /// finishes; a bonus of 0.5 gives 0.7 and logs a warning because it is above 0.2. It runs only
    /// when started with StartCoroutine.
    /// </summary>
    public IEnumerator JackpotReward(float bonus)
    {
        if (bonus > 0.2f)
        {
           Debug.LogWarning("Jackpot hit! " + bonus);
        }

        AddReward(0.2f + bonus);
        yield return new WaitForEndOfFrame();

        EndEpisode();
    }

}
