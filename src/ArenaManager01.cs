/*
 * Runs a coin-hunting arena for car and human agents. It moves the agents back to their start
 * points, moves one tower to a random spot, and spawns moving coins whose number falls and whose
 * speed rises as Round grows. Start measures the spawn zones and calls ResetArea. Gameover
 * increments Round, ends every agent's episode and calls ResetArea again. Collected coins leave
 * fishList through RemoveSpecificCoin, and CoinsRemaining reports how many are left. Update
 * rewrites the panel text each frame from the agents under the car and human folders.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ArenaManager01 : MonoBehaviour
{
    [HideInInspector]
    public enum eState
    {
        SearchCoin,
        ReturnTower,
        MissionCompleted
    }

    public TextMeshProUGUI _text;

    /// <summary>
    /// Agents whose positions PlaceCarAgent resets; each needs a CarController01 that holds its
    /// StartPosition.
    /// </summary>
    public CarAgent_02[] CarAgents;          // 小车agent队列
    /// <summary>
    /// Each child must carry a CarController01, since UpdateMessage reads it on every child.
    /// </summary>
    public Transform TempFolder_car;               // 存放car的临时文件夹

    public HumanAgent_02[] HumanAgents;            // human agent队列
    /// <summary>
    /// Each child must carry a HumanAgent_02, which UpdateMessage reads.
    /// </summary>
    public Transform TempFolder_human;             // 存放human的临时文件夹

    /// <summary>
    /// An existing scene object that PlaceTower moves at each reset, not a prefab that gets
    /// spawned.
    /// </summary>
    public GameObject TowerObject;                 // 塔
    public Transform TowerZone;                    // 塔生成区

    public GoldenCoin GoldenCoinObject;            // 金币
    public Transform CoinZone;                     // 金币生成区
    public Transform TempFolder_coin;              // 存放coin的临时文件夹

    Vector2 CoinZoneSize;                          // 金币生成区范围
    Vector2 TowerZoneSize;                         // 塔生成区范围
    [SerializeField]
    List<GameObject> fishList;
    Vector3 T1;                                    // 临时保存坐标

    /// <summary>
    /// The last speed bonus drawn by ResetArea; coin speed is 0.5 plus this value.
    /// </summary>
    float RandSpeed;
    [HideInInspector]
    public int Round;
    public string _str;
    int TotalCarRound;

    // 场景复位
    public void ResetArea()
    {
        RemoveAllCoins(); 
        PlaceCarAgent();                             // 将小车移动到初始位置
        PlaceTower();                                // 生成高塔

        // Each tier lasts 20 rounds: round 45 falls in the tier for rounds 40 to 59, giving 4
        // coins with a speed between 1.5 and 2.0.
        int number = 20;
        if (Round < number)
        {
            // The first 20 rounds use 8 slow coins at a fixed speed of 0.5.
            SpawnCoins(8, 0.5f);
        }
        else if (Round >= number && Round < 2 * number)
        {
            // The float Random.Range includes both ends, so speeds here run from 1.0 to 1.5.
            RandSpeed = Random.Range(0.5f, 1.0f);
            SpawnCoins(6, 0.5f + RandSpeed);
        }
        else if (Round >= 2 * number && Round < 3 * number)
        {
            RandSpeed = Random.Range(1.0f, 1.5f);
            SpawnCoins(4, 0.5f + RandSpeed);
        }
        else if (Round >= 3 * number && Round < 4 * number)
        {
            RandSpeed = Random.Range(1.0f, 1.5f);
            SpawnCoins(3, 0.5f + RandSpeed);
        }
        else if (Round >= 4 * number && Round < 5 * number)
        {
            // A speed of 1.5 to 2.5.
            RandSpeed = Random.Range(1f, 2f);
            SpawnCoins(2, 0.5f + RandSpeed);
        }
        else
        {
            // From round 100 on, a single coin appears, with a speed from 1.5 to 2.5.
            RandSpeed = Random.Range(1f, 2f);
            SpawnCoins(1, 0.5f + RandSpeed);
        }
    }

    // 已收集的金币
    public void RemoveSpecificCoin(GameObject coinObject)
    {
        // The coin is taken out of the list before it is destroyed, so CoinsRemaining goes down at
        // once.
        fishList.Remove(coinObject);
        Destroy(coinObject);
    }

    // 剩下的金币
    public int CoinsRemaining
    {
        get { return fishList.Count; }
    }

    // 随机选择一个坐标点
    public static Vector3 ChooseRandomPosition(Vector3 center, float minAngle, float maxAngle, float minRadius, float maxRadius)
    {
        // When max is not above min, the min value is used as-is instead of a random draw.
        float radius = minRadius;
        float angle = minAngle;
        if (maxRadius > minRadius)
        {
            radius = Random.Range(minRadius, maxRadius);
        }
        if (maxAngle > minAngle)
        {
            angle = Random.Range(minAngle, maxAngle);
        }

        // Turning world forward by angle degrees about Y and scaling by radius gives a point on a
        // flat circle: a centre at the origin, an angle of 90 and a radius of 10 give (10, 0, 0).
        return center + Quaternion.Euler(0f, angle, 0f) * Vector3.forward * radius;
    }

    // 移除所有大金币
    void RemoveAllCoins()
    {
        // Guards the case where no list exists yet, as on the very first reset.
        if (fishList != null)
        {
            for (int i = 0; i < fishList.Count; i++)
            {
                // Unity's null check is also true for coins that are already destroyed, so
                // collected coins are skipped.
                if (fishList[i] != null)
                {
                    Destroy(fishList[i]);
                }
            }
        }

        // A new list replaces the old one and drops the references to coins that are pending
        // destruction.
        fishList = new List<GameObject>();
    }

    // 放置小车
    void PlaceCarAgent()
    {
        for (int i = 0; i < CarAgents.Length; i++)
        {
            Rigidbody rigidbody = CarAgents[i].GetComponent<Rigidbody>();
            // Velocities are zeroed before the teleport so the body does not carry old motion into
            // the next episode.
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            CarAgents[i].transform.position = CarAgents[i].GetComponent<CarController01>().StartPosition;
        }

        for (int i = 0; i < HumanAgents.Length; i++)
        {
            Rigidbody rigidbody = HumanAgents[i].GetComponent<Rigidbody>();
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            HumanAgents[i].transform.position = HumanAgents[i].GetComponent<HumanAgent_02>().StartPosition;
        }
    }

    // 放置塔
    void PlaceTower()
    {
        T1 = new Vector3(Random.Range(-TowerZoneSize.x, TowerZoneSize.x), 0, Random.Range(-TowerZoneSize.y, TowerZoneSize.y));
        // TowerZoneSize must already be set; while it is zero, the tower always lands on the zone
        // centre.
        TowerObject.transform.position = TowerZone.position + T1;
    }

    // 生成大金币
    void SpawnCoins(int count, float coinSpeed)
    {
        for (int i = 0; i < count; i++)
        {
            // Spawn
            GameObject coinObject = Instantiate(GoldenCoinObject.gameObject);
            coinObject.transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            // Coins start 2 units above the zone centre's height, inside the zone's inner area.
            T1 = new Vector3(Random.Range(-CoinZoneSize.x, CoinZoneSize.x), 2f, Random.Range(-CoinZoneSize.y, CoinZoneSize.y));
            coinObject.transform.position = CoinZone.position + T1;
            coinObject.transform.parent = TempFolder_coin.transform;

            // Register
            fishList.Add(coinObject);
            // Each coin receives this reset's speed and the zone it belongs to.
            coinObject.GetComponent<GoldenCoin>().MoveSpeed = coinSpeed;
            coinObject.GetComponent<GoldenCoin>().Zone = CoinZone;
        }
    }

    void Start()
    {
        // 更新高塔，金币的生成范围
        TowerZoneSize.x = TowerZone.localScale.x / 2 - 10;
        // Half the zone scale minus a 10-unit margin, so a zone 60 wide gives ±20; these values
        // must be set before ResetArea uses them.
        TowerZoneSize.y = TowerZone.localScale.z / 2 - 10;
        CoinZoneSize.x = CoinZone.localScale.x / 2 - 10;
        CoinZoneSize.y = CoinZone.localScale.z / 2 - 10;

        ResetArea();
    }

    void UpdateMessage()
    {
        _str = null;
        TotalCarRound = 0;
        foreach (Transform t in TempFolder_car)
        {
            // Concatenating onto null acts as empty, so each frame builds the text from scratch.
            _str += t.GetComponent<CarController01>()._string1 + '\n';
            TotalCarRound += t.GetComponent<CarController01>().Round;
        }
        foreach (Transform t in TempFolder_human)
        {
            _str += t.GetComponent<HumanAgent_02>()._string1 + '\n';
            TotalCarRound += t.GetComponent<HumanAgent_02>().Round;
        }
        _text.text = "Episode: " + Round.ToString() + '\n' + _str;
    }

    void Update()
    {
        UpdateMessage();
    }

    // 场景结束
    public void Gameover()
    {
        // Incremented first so that ResetArea picks the tier for the new round.
        Round += 1;

        for (int i = 0; i < CarAgents.Length; i++)
        {
            // All agents end their episodes here, and ResetArea then moves them and rebuilds the
            // coins and tower.
            CarAgents[i].EndEpisode();          // 告诉小车agent游戏结束，重置自己的位置，但不重置 ArenaManager01 的位置
        }
        for (int i = 0; i < HumanAgents.Length; i++)
        {
            HumanAgents[i].EndEpisode();
        }
        ResetArea();                            // 在小车环境结束时重置 ArenaManager01 的位置
    }
}
