/*
 * Exercises the coin arena through the stub engine. Each test builds a scene with Scenes.Coin,
 * steps it in 0.02 s frames with Engine.Run, holds axes and keys through the static Input class
 * and reports contacts with Host.Collide. It then checks the arena's coin count and text, the
 * agents' rounds, states and rewards, and the car's wheels. Coins and Observed are the shared
 * lookups. Destroyed coins only read as null after a frame has run, so tests step one frame
 * between a contact and a check on the coin.
 */
using System.Linq;
using Unity.MLAgents.Sensors;
using UnityEngine;
using Xunit;

public class CoinArenaTests
{
    /// <summary>
    /// Returns the GoldenCoin of each child that Host.Children selects by "coin" under the arena's
    /// TempFolder_coin, so the array holds the coins of the current round.
    /// </summary>
    static GoldenCoin[] Coins(CoinScene scene)
    {
        return Host.Children(scene.Arena.TempFolder_coin, "coin").Select(t => t.GetComponent<GoldenCoin>()).ToArray();
    }

    /// <summary>
    /// Each call fills a new, empty VectorSensor, so the count is exactly what one
    /// CollectObservations adds.
    /// </summary>
    static int Observed(Unity.MLAgents.Agent agent)
    {
        VectorSensor sensor = new VectorSensor();
        agent.CollectObservations(sensor);
        return sensor.Observations.Count;
    }

    [Fact]
    public void FirstRoundSpawnsEightCoinsAndListsEveryAgent()
    {
        CoinScene scene = Scenes.Coin();
        Engine.Run(2);

        Assert.Equal(8, scene.Arena.CoinsRemaining);
        Assert.Equal(8, Coins(scene).Length);
        // A header line with the episode, then one line per agent in ID order: round, wins, state
        // and reward to three decimals.
        Assert.Equal("Episode: 0\nID: 1 Round: 0 win: 0 State: SearchCoin Reward: -0.000\nID: 2 Round: 0 win: 0 State: SearchCoin Reward: -0.000\n",
            scene.Arena._text.text);
    }

    [Fact]
    public void CoinsGetFewerAndFasterByRoundStage()
    {
        CoinScene scene = Scenes.Coin();
        Engine.Run(1);
        // Parallel tables indexed by i: a round, its coin count, and the slowest and fastest speed
        // allowed; round 20, for example, must spawn six coins moving between 1 and 1.5.
        int[] rounds = { 0, 20, 40, 60, 80, 100 };
        int[] counts = { 8, 6, 4, 3, 2, 1 };
        float[] slowest = { 0.5f, 1, 1.5f, 1.5f, 1.5f, 1.5f };
        float[] fastest = { 0.5f, 1.5f, 2, 2, 2.5f, 2.5f };
        for (int i = 0; i < rounds.Length; i++)
        {
            scene.Arena.Round = rounds[i];
            scene.Arena.ResetArea();
            Engine.Run(1);
            GoldenCoin[] coins = Coins(scene);
            Assert.Equal(counts[i], coins.Length);
            Assert.All(coins, c => Assert.InRange(c.MoveSpeed, slowest[i], fastest[i]));
            // From round 80 a second reset must give the first coin a speed different from the one
            // before, not a repeat.
            if (rounds[i] >= 80)
            {
                scene.Arena.ResetArea();
                Engine.Run(1);
                Assert.NotEqual(coins[0].MoveSpeed, Coins(scene)[0].MoveSpeed);
            }
        }
    }

    [Fact]
    public void RandomPositionTurnsClockwiseFromForward()
    {
        Vector3 center = new Vector3(1, 2, 3);
        // With both angle bounds 90 and both distance bounds 5, the point is 90 degrees clockwise
        // from forward (+z), which is +x, at distance 5: (1,2,3) + (5,0,0) = (6,2,3). The second
        // call expects the same point, so its 10 and 1 must not move it.
        Assert.Equal(center + new Vector3(5, 0, 0), ArenaManager01.ChooseRandomPosition(center, 90, 90, 5, 5));
        Assert.Equal(center + new Vector3(5, 0, 0), ArenaManager01.ChooseRandomPosition(center, 90, 10, 5, 1));
    }

    [Fact]
    public void CarTakesOneCoinToTheTowerAndStartsTheNextRound()
    {
        CoinScene scene = Scenes.Coin();
        Input.SetAxis("Vertical", 1);
        Input.SetAxis("Horizontal", -1);
        Input.SetKey(KeyCode.Space, true);
        Engine.Run(2);
        CarAgent_02 car = scene.Car;
        CarController01 controller = car.GetComponent<CarController01>();
        Assert.Equal(1, controller.CurrentAcceleration);
        Assert.Equal(-1, controller.CurrentSteeringAngle);
        Assert.Equal(8, Observed(car));

        GoldenCoin[] coins = Coins(scene);
        float before = car.GetCumulativeReward();
        // A second coin touched while one is carried pays nothing: the reward rises by 1 only
        // once, the state turns to ReturnTower and the count drops to 7.
        Host.Collide(car, coins[0].gameObject);
        Host.Collide(car, coins[1].gameObject);
        Assert.Equal(before + 1, car.GetCumulativeReward(), 5);
        Assert.Equal(ArenaManager01.eState.ReturnTower, car.State);
        Assert.Equal(7, scene.Arena.CoinsRemaining);
        // Destroy lands at the end of the frame, so only now does the taken coin equal null, while
        // the untouched one stays alive.
        Engine.Run(1);
        Assert.True(coins[0] == null);
        Assert.True(coins[1] != null);

        // Nine units east of the tower delivers before round 100. The next frame ends the episode
        // with the carried reward plus 2, starts round 1 for arena and car, restores eight coins
        // and puts the car back at its start.
        car.transform.position = scene.Arena.TowerObject.transform.position + new Vector3(9, 0, 0);
        float carried = car.GetCumulativeReward();
        Engine.Run(1);
        Assert.Equal(carried + 2, car.LastEpisodeReward, 5);
        Assert.Equal(1, scene.Arena.Round);
        Assert.Equal(1, car.Round);
        Assert.Equal(8, scene.Arena.CoinsRemaining);
        Assert.Equal(controller.StartPosition, car.transform.position);
    }

    [Fact]
    public void DeliveryRadiusShrinksFromRoundOneHundred()
    {
        CoinScene scene = Scenes.Coin();
        Engine.Run(1);
        CarAgent_02 car = scene.Car;
        // EndEpisode on round 99 moves the car to round 100, which the final 101 after one
        // delivery confirms.
        car.Round = 99;
        car.EndEpisode();
        Host.Collide(car, Coins(scene)[0].gameObject);

        // From round 100, eight units south of the tower still counts as returning, while six
        // units delivers.
        car.transform.position = scene.Arena.TowerObject.transform.position + new Vector3(0, 0, -8);
        Engine.Run(1);
        Assert.Equal(ArenaManager01.eState.ReturnTower, car.State);
        car.transform.position = scene.Arena.TowerObject.transform.position + new Vector3(0, 0, -6);
        Engine.Run(1);
        Assert.Equal(101, car.Round);
    }

    [Fact]
    public void CarPaysForItsContactsAndNeverInfinitely()
    {
        CoinScene scene = Scenes.Coin();
        Engine.Run(1);
        CarAgent_02 car = scene.Car;
        float before = car.GetCumulativeReward();

        // A tree and a wall contact together lower the reward by 0.01 + 1/5000 = 0.0102.
        Host.Collide(car, Host.Thing("tree"), "OnCollisionStay");
        Host.Collide(car, Host.Thing("wall"), "OnCollisionStay");
        Assert.Equal(before - 0.01f - 1f / 5000, car.GetCumulativeReward(), 5);

        // With MaxStep at 0, the same contacts must leave the reward exactly where it was, neither
        // lowered nor made infinite.
        car.MaxStep = 0;
        before = car.GetCumulativeReward();
        foreach (string tag in new[] { "wall", "building", "agent" })
        {
            Host.Collide(car, Host.Thing(tag), "OnCollisionStay");
        }
        Assert.Equal(before, car.GetCumulativeReward());
    }

    [Fact]
    public void WalkerMovesAndTurnsByItsActions()
    {
        CoinScene scene = Scenes.Coin();
        HumanAgent_02 walker = scene.Walker;
        Vector3 start = walker.transform.position;
        Input.SetAxis("Vertical", 1);
        // Ten frames of 0.02 s at full Vertical move the walker 1 unit along +z, which is 5 units
        // a second.
        Engine.Run(10);
        Assert.Equal(start + new Vector3(0, 0, 1), walker.transform.position);
        Assert.Equal(8, Observed(walker));

        Input.SetAxis("Vertical", 0);
        Input.SetAxis("Horizontal", 1);
        // Five frames at full Horizontal turn it 18 degrees about y: 3.6 degrees a frame, or 180
        // degrees a second.
        Engine.Run(5);
        Assert.Equal(18, walker.transform.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void WalkerDeliveryScoresAndEndsItsOwnEpisode()
    {
        CoinScene scene = Scenes.Coin();
        Engine.Run(2);
        HumanAgent_02 walker = scene.Walker;
        float before = walker.GetCumulativeReward();

        Host.Collide(walker, Coins(scene)[0].gameObject);
        Assert.Equal(before + 1, walker.GetCumulativeReward(), 5);
        Engine.Run(1);
        // Five units south of the tower delivers: the walker's episode ends with the carried
        // reward plus 2, both walker and car reach round 1, and the walker returns to its start.
        walker.transform.position = scene.Arena.TowerObject.transform.position + new Vector3(0, 0, -5);
        float carried = walker.GetCumulativeReward();
        Engine.Run(1);

        Assert.Equal(carried + 2, walker.LastEpisodeReward, 5);
        Assert.Equal(1, walker.Round);
        Assert.Equal(1, scene.Car.Round);
        Assert.Equal(walker.StartPosition, walker.transform.position);
    }

    [Fact]
    public void FourWheelControllerDrivesFrontBrakesAllAndMovesItsWheelMeshes()
    {
        CoinScene scene = Scenes.Coin();
        CarController01 controller = scene.Car.GetComponent<CarController01>();
        WheelCollider frontLeft = Host.Child<WheelCollider>(scene.Car, "frontLeftWheel");
        WheelCollider rearRight = Host.Child<WheelCollider>(scene.Car, "rearRightWheel");
        Transform rightMesh = Host.Child<Transform>(scene.Car, "rearRightMesh");
        bool raised = false;
        controller.AgentEndEvent.AddListener(() => raised = true);
        Input.SetAxis("Vertical", 1);
        Input.SetAxis("Horizontal", 1);
        Engine.Run(1);
        // The brake is set by hand after one frame and the rear right wheel is lifted 1 unit. The
        // next 59 frames then show where torque and steering go and whether the mesh follows its
        // wheel.
        controller.CurrentBrakeTorque = 1;
        rearRight.transform.position += new Vector3(0, 1, 0);
        Engine.Run(59);

        // Motor torque 1500 and a steering angle of 30 reach only the front wheels, while brake
        // torque 3000 reaches every wheel.
        Assert.Equal(1500, frontLeft.motorTorque);
        Assert.Equal(0, rearRight.motorTorque);
        Assert.Equal(30, frontLeft.steerAngle);
        Assert.Equal(0, rearRight.steerAngle);
        Assert.Equal(3000, frontLeft.brakeTorque);
        Assert.Equal(3000, rearRight.brakeTorque);
        Assert.Equal(rearRight.transform.position, rightMesh.position);
        Assert.Equal(180, rightMesh.rotation.eulerAngles.y, 3);
        Transform folder = GameObject.FindGameObjectWithTag("tempfolder").transform;
        Assert.Equal(2, folder.Cast<Transform>().Count(t => t.position == controller.StartPosition));
        controller.AgentEnd();
        Assert.True(raised);
    }

    [Fact]
    public void CoinSwimsInsideItsZoneAndComesBackAfterAFall()
    {
        CoinScene scene = Scenes.Coin();
        Engine.Run(1);
        GoldenCoin[] coins = Coins(scene);
        // One coin gets speed 200 and the other none plus a drop to y = -6. After 40 frames (0.8
        // s) the fast coin still swims at height 0.5 inside ±20 on x and z, and the fallen one is
        // back at height 2 inside ±20 on x.
        coins[0].MoveSpeed = 200;
        coins[1].MoveSpeed = 0;
        coins[1].transform.position = new Vector3(0, -6, 0);
        Engine.Run(40);

        Vector3 swum = coins[0].transform.position;
        Assert.Equal(0.5f, swum.y, 4);
        Assert.InRange(swum.x, -20, 20);
        Assert.InRange(swum.z, -20, 20);
        Assert.Equal(2, coins[1].transform.position.y);
        Assert.InRange(coins[1].transform.position.x, -20, 20);
    }
}
