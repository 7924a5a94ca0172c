/*
 * Builds a training arena of trees, blocks, flames and one tower at random spots, shows status
 * text for each car, and tears the arena down and rebuilds it each round. Start measures the spawn
 * areas and calls CreateArena. Update ends a round through GameOver when the flame list empties or
 * P is pressed. GameOver destroys the old objects, picks a harder configuration as Round grows,
 * rebuilds, and then signals every car under the car folder. Cars read TowerTransform, CarZone,
 * CarZoneSize and GetRandomReward, and report collected flames through RemoveSpecificReward.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ArenaManager : MonoBehaviour
{
    /// <summary>
    /// Start sets this to 0 whatever the Inspector holds, and GameOver later sets it to a value
    /// from 0 to 4; SetConfig treats every value other than 0 and 1 the same way.
    /// </summary>
    public int m_Configuration;                                // Configuration: 0: 使用 Inspector 更改靶场的属性值，方便训练 1:  使属性值在一定的范围内随机化，进行环境的随机化以提高泛化性.

    /// <summary>
    /// Parent of every tree, block and tower; GameOver destroys all of its children each round.
    /// </summary>
    Transform TempFolder;                                      // 用于清空场景
    /// <summary>
    /// Parent of spawned flames; these are destroyed through RewardsPosition, not by emptying this
    /// folder.
    /// </summary>
    Transform TempFolder_reward;                               // 用于清空场景
    /// <summary>
    /// Every child here must carry a CarController, since UpdateMessage and GameOver call it on
    /// each child.
    /// </summary>
    Transform TempFolder_car;                                  // 存放小车作为初始化复制的母体

    public TextMeshProUGUI _text;                              // 场景面板文本

    public Transform GroundObject;                             // 靶场地面
    public Transform CarZone;                                  // 小车出生区


    [Space(10)]
    public Transform TowerZone;                                // 高塔出生区
    public GameObject TowerObject;                             // 高塔预设

    public GameObject[] Blocks;                                // 障碍物预设

    [Space(10)]
    public int BlockQty = 10;                                  // 障碍物生成数量

    public GameObject Trees;                                   // 树预设

    [Space(10)]
    public float GenTreeTime = 30.0f;                          // 随机生成树时间间隔

    [Space(10)]
    public int TreeQty = 30;                                   // 树生成数量

    public GameObject[] Rewards;                               // 火焰预设
    [Space(10)]
    public int RewardQty = 10;                                 // 火焰生成数量

    float TempWidth = 5f;                                      // 区域边缘宽度
    [HideInInspector]
    public Vector2 CarZoneSize;                                // 小车出生区范围
    /// <summary>
    /// Half-extents used as ±x and ±z offsets from this object's position for trees, blocks and
    /// flames.
    /// </summary>
    Vector2 ArenaSize;                                         // 场地范围
    Vector2 TowerZoneSize;                                     // 高塔出生区范围
    Vector3 T0, T1;
    [HideInInspector]
    public Transform TowerTransform;                           // 高塔Transform
    [SerializeField]
    List<Transform> RewardsPosition;                           // 火焰的Transform
    /// <summary>
    /// Starts at 0 and only grows; GameOver increments it before choosing the configuration.
    /// </summary>
    int Round;                                                 // ArenaManager的重置回合，当ArenaManager重置时为0，否则加1
    public string _str;                                        // 场景中所有小车信息的字符串
    int TotalCarRound;                                         // 所有小车的回合总和

    void Start()
    {
        RewardsPosition = new List<Transform>();

        TempFolder        = GameObject.FindGameObjectWithTag("tempfolder").transform;
        TempFolder_reward = GameObject.FindGameObjectWithTag("tempfolder_reward").transform;
        TempFolder_car    = GameObject.FindGameObjectWithTag("tempfolder_car").transform;

        // 设置可行驶范围, 放在Update减小运行速度
        ArenaSize.x     = GroundObject.localScale.x / 2 * 10 - 10;
        ArenaSize.y     = GroundObject.localScale.z / 2 * 10 - 10;
        // Zone scale is used as-is in world units: a tower zone 100 wide gives 100/2-10 = 40, so
        // the tower lands within ±40 of the zone centre.
        TowerZoneSize.x = TowerZone.localScale.x / 2 - 10;
        TowerZoneSize.y = TowerZone.localScale.z / 2 - 10;
        // Cars keep a wider 20-unit margin: a zone 60 wide gives 60/2-20 = 10.
        CarZoneSize.x   = CarZone.localScale.x / 2 - 20;
        CarZoneSize.y   = CarZone.localScale.z / 2 - 20;

        // Set before CreateArena so the first arena is built with configuration 0, which has no
        // blocks and no initial trees.
        m_Configuration = 0;             // 设置环境随机化参数
        CreateArena();
    }

    // 更新场景消息文本
    void Update()
    {
        UpdateMessage();

        // Ends the round once every flame in the list is collected.
        if (RewardsPosition.Count == 0)
        {
            // With RewardQty at 0, the rebuilt list is empty as well, so the round ends again on
            // the next frame.
            GameOver();                            // 当火焰捡光时也结束回合
        }

        // GetKeyDown is true only on the frame P goes down, so one press ends one round.
        if (Input.GetKeyDown(KeyCode.P))
        {
            GameOver();                            // 当按结束键p时强制结束回合
        }
    }

    // 更新场景消息文本
    void UpdateMessage()
    {
        // Concatenating onto null acts as the empty string, so resetting to null still starts the
        // text fresh each frame.
        _str = null;
        TotalCarRound = 0;
        foreach (Transform t in TempFolder_car)
        {
            // Shows the right-wheel rpm of the first axle, so each car needs at least one entry in
            // axleInfos.
            _str += t.GetComponent<CarController>()._string1 + " rpm: " +  t.GetComponent<CarController>().axleInfos[0].rightWheel.rpm.ToString("0") + '\n';
            TotalCarRound += t.GetComponent<CarController>().Round;
        }
        _text.text = "Round: " + Round.ToString() + " Config: " + m_Configuration.ToString() + "\nTotal Car Round: " + TotalCarRound.ToString() + '\n' + _str;
    }

    // 随机获得未被收集的奖励位置
    public Transform GetRandomReward()
    {
        if (RewardsPosition.Count == 0)
        {
            // Cars treat null as having no flame target and observe zeros for it.
            return null;
        }
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1;
        // with three flames it picks 0, 1 or 2.
        return RewardsPosition[Random.Range(0, RewardsPosition.Count)];
    }

    // 场地回合结束时从机器人游戏角度重置场景
    public void GameOver()
    {
        // Incremented first so the tiers below use the new count: the first GameOver gives Round
        // 1, which still uses configuration 0.
        Round ++;

        foreach (Transform rewardposition in RewardsPosition)
        {
            // Destroy is deferred to the end of the frame, so the list can be walked here; Clear
            // then drops the stale references.
            Destroy(rewardposition.gameObject);              // 销毁未被拾取的火焰
        }
        RewardsPosition.Clear();                             // 清除所有火焰的Transform

        foreach (Transform item in TempFolder)
        {
            // The same deferred Destroy keeps iteration over the folder's children valid while
            // they are removed.
            Destroy(item.gameObject);                        // 销毁所有树，高塔，障碍物
        }

        // 通过roll的回合数来调控环境随机化的程度，是一种simulation to reality的技巧
        if (Round < 3)
        {
            // The initial arena and rounds 1 and 2 use configuration 0, rounds 3 to 6 pick 0 or 1,
            // and round 7 onward picks any value from 0 to 4.
            m_Configuration = 0;
        }
        else if(Round >= 3 && Round <= 6)
        {
            // Gives 0 or 1.
            m_Configuration = Random.Range(0, 2);
        }
        else
        {
            // The integer range excludes 5, giving 0 to 4; the values 2, 3 and 4 all select
            // SetConfig's densest layout.
            m_Configuration = Random.Range(0, 5);
        }

        // The string must match the method name exactly, or the old chain keeps running alongside
        // the new one.
        CancelInvoke("RandomCreateTree");

        CreateArena();  // 重置靶场

        foreach (Transform t in TempFolder_car)
        {
            // Called after CreateArena, so whatever the cars do on reset already sees the new
            // tower and flames.
            t.GetComponent<CarController>().AgentEnd();                      // 对所有小车发送结束事件
        }

    }

    // 移除被收集的火焰
    public void RemoveSpecificReward(GameObject rewardObject)
    {
        // Removing the transform can empty the list, which makes the next Update end the round.
        RewardsPosition.Remove(rewardObject.transform);
        Destroy(rewardObject);
    }

    // 按 m_Configuration 设置障碍物，树的数量及生成树的时间间隔
    void SetConfig()
    {
        // 0 不生成障碍物和树
        if (m_Configuration == 0)
        {
            BlockQty = 0;
            TreeQty = 0;
            // The first RandomCreateTree call from CreateArena still adds 1 to 4 trees at once;
            // the 9999-second delay only pushes later batches far out.
            GenTreeTime = 9999f;
        }

        // 1 生成20个方块障碍
        else if (m_Configuration == 1)
        {
            BlockQty = 20;
            TreeQty = 30;
            GenTreeTime = 40.0f;
        }

        // 2 生成50个方块障碍
        else
        {
            BlockQty = 50;
            TreeQty = 80;
            GenTreeTime = 30.0f;
        }
    }

    // 随时间慢慢生成树木，增加训练难度.
    void RandomCreateTree()
    {
        // The integer range excludes 5, so each call adds 1 to 4 trees at random spots in the
        // arena.
        int TreeNo = Random.Range(1, 5);
        for (int i = 0; i < TreeNo; i ++)
        {
            T1 = new Vector3(Random.Range(-ArenaSize.x, ArenaSize.x), 0, Random.Range(-ArenaSize.y, ArenaSize.y));
            Instantiate(Trees, transform.position + T1, Quaternion.identity).transform.parent = TempFolder;
        }

        // Re-schedules itself. GameOver cancels the chain before CreateArena starts a new one.
        Invoke("RandomCreateTree", GenTreeTime);
    }

    // 放置树，塔
    void CreateArena()
    {
        // SetConfig runs first so the counts below match the current configuration.
        SetConfig();

        int i = 0;
        // 随机生成树
        for (i = 0; i < TreeQty; i++)
        {
            T1 = new Vector3(Random.Range(-ArenaSize.x, ArenaSize.x), 0, Random.Range(-ArenaSize.y, ArenaSize.y));
            Instantiate(Trees, transform.position + T1, Quaternion.identity).transform.parent = TempFolder;
        }

        for (i = 0; i < BlockQty; i++)
        {
            T1 = new Vector3(Random.Range(-ArenaSize.x, ArenaSize.x), 0, Random.Range(-ArenaSize.y, ArenaSize.y));
            // Blocks must hold at least one prefab whenever BlockQty is above 0.
            Instantiate(Blocks[Random.Range(0, Blocks.Length)], transform.position + T1, Quaternion.identity).transform.parent = TempFolder;
        }

        for (i = 0; i < RewardQty; i++)
        {
            T1 = new Vector3(Random.Range(-ArenaSize.x, ArenaSize.x), 0, Random.Range(-ArenaSize.y, ArenaSize.y));
            // Flames go into their own folder and into RewardsPosition, which is the list that
            // GameOver and the cars use.
            GameObject Reward = Instantiate(Rewards[Random.Range(0, Rewards.Length)], transform.position + T1, Quaternion.identity);
            Reward.transform.parent = TempFolder_reward;
            RewardsPosition.Add(Reward.transform);
        }

        // 生成高塔
        T1 = new Vector3(Random.Range(-TowerZoneSize.x, TowerZoneSize.x), 0, Random.Range(-TowerZoneSize.y, TowerZoneSize.y));
        // Unlike the other objects, the tower is placed relative to TowerZone, not to this object.
        GameObject Tower = Instantiate(TowerObject, TowerZone.position + T1, Quaternion.identity);
        Tower.transform.parent = TempFolder;
        TowerTransform = Tower.transform;

        // 随时间慢慢生成树木
        RandomCreateTree();
    }

}
