/*
 * Exercises the flame arena in the same way. Scenes.Flame builds a scene with two cars, Engine.Run
 * steps 0.02 s frames, Input stands in for the keyboard and Host.Collide reports contacts. The
 * tests then read the arena's configuration and text, the flames under the tempfolder_reward
 * object, and the buildings and trees under the scene's tempfolder. PressP ends a round by tapping
 * P, Observe copies an agent's observations, and Flames finds the flame folder again on every
 * access. One test swaps ModelOverrider.CommandLineArgs and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using Unity.MLAgentsExamples;
using UnityEngine;
using Xunit;

public class FlameArenaTests
{
    /// <summary>
    /// A property, so each access looks the folder up by tag again and sees whatever object holds
    /// the flames after a reset.
    /// </summary>
    static Transform Flames => GameObject.FindGameObjectWithTag("tempfolder_reward").transform;

    /// <summary>
    /// Copies what a fresh VectorSensor received so tests can index it, as with seen[10] to
    /// seen[14] below.
    /// </summary>
    static List<float> Observe(Unity.MLAgents.Agent agent)
    {
        VectorSensor sensor = new VectorSensor();
        agent.CollectObservations(sensor);
        return new List<float>(sensor.Observations);
    }

    /// <summary>
    /// Holding P for one frame makes GetKeyDown report it in that frame only. The release matters
    /// because SetKey marks a key as pressed only when it was up, so another PressP without it
    /// would not register.
    /// </summary>
    static void PressP()
    {
        Input.SetKey(KeyCode.P, true);
        Engine.Run(1);
        Input.SetKey(KeyCode.P, false);
    }

    [Fact]
    public void FirstArenaIsConfigurationZeroWithFlamesAndShowsBothCars()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);

        // Configuration 0 places no buildings and five flames, and GetRandomReward hands out one
        // of them.
        Assert.Equal(0, scene.Arena.m_Configuration);
        Assert.Empty(Host.Children(scene.TempFolder, "building"));
        Assert.Equal(5, Host.Children(Flames, "reward").Length);
        Assert.Contains(scene.Arena.GetRandomReward(), Flames.Cast<Transform>());
        string text = scene.Arena._text.text;
        // The text opens with round and configuration, then a car-round total that reads 2 while
        // both cars show round 1.
        Assert.StartsWith("Round: 0 Config: 0\nTotal Car Round: 2\n", text);
        Assert.Contains("ID: 1 Power:0 Round: 1 Motor: 0.0 Steer: 0.0 Brake: 0.0 rpm: 0\n", text);
        Assert.Contains("ID: 2 Power:0 Round: 1 reward: 0.000 Motor: 1.00 rpm: 0\n", text);
    }

    [Fact]
    public void PoweredCarAtTheTowerEndsTheRoundAndResetsEveryCar()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        CarController controller = scene.Car.GetComponent<CarController>();
        Transform tower = scene.Arena.TowerTransform;
        // Both cars are moved off their starts so the reset at round end can be seen to bring them
        // back.
        scene.Car.transform.position = new Vector3(30, 0.5f, 30);
        scene.Car01.transform.position = new Vector3(-30, 0.5f, 30);
        float before = scene.Car.GetCumulativeReward();

        // A flame contact powers the car. The tower contact then ends the round at the next frame:
        // 1.6 is paid across the two contacts, the tower is replaced, five flames respawn, the
        // power drops and both cars move to round 2.
        Host.Collide(scene.Car, scene.Arena.GetRandomReward().gameObject);
        Assert.True(controller.isPower);
        Host.Collide(scene.Car, tower.gameObject);
        Engine.Run(1);

        Assert.Equal(before + 1.6f, scene.Car.GetCumulativeReward(), 4);
        Assert.True(tower == null);
        Assert.True(scene.Arena.TowerTransform != null);
        Assert.Equal(5, Host.Children(Flames, "reward").Length);
        Assert.StartsWith("Round: 1 ", scene.Arena._text.text);
        Assert.False(controller.isPower);
        Assert.Equal(2, scene.Car.Round);
        Assert.Equal(2, scene.Car01.Round);
        Assert.Equal(controller.StartPosition, scene.Car.transform.position);
        Assert.Equal(scene.Car01.GetComponent<CarController>().StartPosition, scene.Car01.transform.position);
    }

    [Fact]
    public void CollectedFlamesAreNotHandedOutAndTheLastOneEndsTheRound()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        Transform[] flames = Host.Children(Flames, "reward");

        // Car01 collects every flame but the first; GetRandomReward must then return that last one
        // every time, and one remaining flame does not end round 0.
        for (int i = 1; i < flames.Length; i++)
        {
            Host.Collide(scene.Car01, flames[i].gameObject);
        }
        for (int i = 0; i < 10; i++)
        {
            Assert.Same(flames[0], scene.Arena.GetRandomReward());
        }
        Engine.Run(1);
        Assert.StartsWith("Round: 0 ", scene.Arena._text.text);

        // Taking the last flame ends the round within two frames, and a new set of five appears.
        Host.Collide(scene.Car01, flames[0].gameObject);
        Engine.Run(2);
        Assert.StartsWith("Round: 1 ", scene.Arena._text.text);
        Assert.Equal(5, Host.Children(Flames, "reward").Length);
    }

    [Fact]
    public void PressingPEndsARoundAndTheConfigurationFollowsTheRound()
    {
        HashSet<int> middle = new HashSet<int>();
        // Six fresh scenes each run eight rounds. Rounds 1 and 2 must use configuration 0, rounds
        // 3 to 6 at most 1, and rounds 7 and 8 at most 4. Only the union over all attempts is
        // required to include 1 for the middle band.
        for (int attempt = 0; attempt < 6; attempt++)
        {
            FlameScene scene = Scenes.Flame();
            for (int round = 1; round <= 8; round++)
            {
                PressP();
                int config = scene.Arena.m_Configuration;
                Assert.InRange(config, 0, round < 3 ? 0 : round <= 6 ? 1 : 4);
                if (round >= 3 && round <= 6)
                {
                    middle.Add(config);
                }
                // Every configuration places exactly BlockQty buildings and at least TreeQty
                // trees.
                Assert.Equal(scene.Arena.BlockQty, Host.Children(scene.TempFolder, "building").Length);
                Assert.True(Host.Children(scene.TempFolder, "tree").Length >= scene.Arena.TreeQty);
            }
        }
        Assert.Contains(1, middle);
    }

    [Fact]
    public void TreesGrowOverTimeAndARoundEndCancelsThePendingGrowth()
    {
        FlameScene scene = Scenes.Flame();
        // P is tapped until a non-zero configuration comes up. The wait is GenTreeTime in frames
        // plus two (with 5 s, 250 + 2 frames), after which more trees must exist.
        do
        {
            PressP();
        } while (scene.Arena.m_Configuration == 0);
        int trees = Host.Children(scene.TempFolder, "tree").Length;
        Engine.Run((int)(scene.Arena.GenTreeTime / Time.fixedDeltaTime) + 2);
        Assert.True(Host.Children(scene.TempFolder, "tree").Length > trees);

        // Back in configuration 0, the tree count must hold through 2250 frames (45 s), so growth
        // scheduled before the round end has to be cancelled.
        do
        {
            PressP();
        } while (scene.Arena.m_Configuration != 0);
        trees = Host.Children(scene.TempFolder, "tree").Length;
        Engine.Run(2250);
        Assert.Equal(trees, Host.Children(scene.TempFolder, "tree").Length);
    }

    [Fact]
    public void CarAgentObservesAndDrivesItsControllerFromTheKeys()
    {
        FlameScene scene = Scenes.Flame();
        // Horizontal steers, Vertical accelerates, Jump brakes and Fire1 shoots. After two frames
        // the controller holds -0.5, 1 and 1, one bullet exists and the car observes 25 values.
        Input.SetAxis("Horizontal", -0.5f);
        Input.SetAxis("Vertical", 1);
        Input.SetAxis("Jump", 1);
        Input.SetAxis("Fire1", 1);
        Engine.Run(2);

        CarController controller = scene.Car.GetComponent<CarController>();
        Assert.Equal(-0.5f, controller.CurrentSteeringAngle);
        Assert.Equal(1, controller.CurrentAcceleration);
        Assert.Equal(1, controller.CurrentBrakeTorque);
        Assert.Single(Host.Children(scene.TempFolder, "bullet"));
        Assert.Equal(25, Observe(scene.Car).Count);
    }

    [Fact]
    public void CarAgentScoresItsContacts()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        CarAgent car = scene.Car;

        // A building, a tree and a wall each end the episode with 0.01 taken off and advance the
        // round by one.
        foreach (string tag in new[] { "building", "tree", "wall" })
        {
            int round = car.Round;
            float before = car.GetCumulativeReward();
            Host.Collide(car, Host.Thing(tag));
            Assert.Equal(before - 0.01f, car.LastEpisodeReward, 5);
            Assert.Equal(round + 1, car.Round);
        }
        // After the wall the car respawns in the car zone.
        Assert.Equal(1, car.transform.position.y);
        Assert.InRange(car.transform.position.z, -60, -40);

        float reward = car.GetCumulativeReward();
        // Touching another agent costs 0.001 without ending the episode.
        Host.Collide(car, Host.Thing("agent"));
        Assert.Equal(reward - 0.001f, car.GetCumulativeReward(), 5);
        GameObject bullet = Host.Thing("bullet");
        Host.Collide(car, bullet);

        // The bullet and tower contacts together take another 0.6, so the episode ends 0.601 below
        // the earlier reward. After a frame the bullet is gone while the tower stays.
        GameObject tower = scene.Arena.TowerTransform.gameObject;
        Host.Collide(car, tower);
        Assert.Equal(reward - 0.601f, car.LastEpisodeReward, 5);
        Engine.Run(1);
        Assert.True(bullet == null);
        Assert.True(tower != null);
    }

    [Fact]
    public void CarAgentRespawnsAfterAFallAndResetsOnR()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        CarAgent car = scene.Car;

        // Dropping the car below ground advances it to round 2 at the next frame and respawns it
        // at height 1.
        car.transform.position = new Vector3(0, -2, 0);
        Engine.Run(1);
        Assert.Equal(2, car.Round);
        Assert.Equal(1, car.transform.position.y);

        car.transform.rotation = Quaternion.Euler(0, 45, 0);
        car.GetComponent<Rigidbody>().velocity = new Vector3(3, 0, 0);
        // R turns the car back to face +z and stops its rigidbody, starting here from 45 degrees
        // and a speed of 3.
        Input.SetKey(KeyCode.R, true);
        Engine.Run(1);
        Assert.Equal(Vector3.forward, car.transform.forward);
        Assert.Equal(Vector3.zero, car.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void JackpotPaysAtOnceAndEndsTheEpisodeAtTheEndOfTheFrame()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        CarAgent car = scene.Car;
        float before = car.GetCumulativeReward();

        // StartCoroutine runs JackpotReward to its first yield at once, so 0.7 is paid while the
        // round is still 1. The episode, jackpot included, ends only when the frame runs.
        car.StartCoroutine(car.JackpotReward(0.5f));
        Assert.Equal(before + 0.7f, car.GetCumulativeReward(), 5);
        Assert.Equal(1, car.Round);
        Engine.Run(1);
        Assert.Equal(2, car.Round);
        Assert.Equal(before + 0.7f, car.LastEpisodeReward, 5);
    }

    [Fact]
    public void Car01HeadsForAFlameWithTheBrainOfConfigurationZero()
    {
        FlameScene scene = Scenes.Flame();
        Input.SetAxis("Horizontal", -1);
        Engine.Run(1);
        CarAgent_01 car = scene.Car01;
        CarController controller = car.GetComponent<CarController>();
        BehaviorParameters behavior = car.GetComponent<BehaviorParameters>();

        // In configuration 0, Car01 uses the NoBuildingAndTree behaviour with no model and a
        // MaxStep of 3000, and takes steering and acceleration from the keys.
        Assert.Equal("NoBuildingAndTree", behavior.BehaviorName);
        Assert.Null(behavior.Model);
        Assert.Equal(3000, car.MaxStep);
        Assert.Equal(-1, controller.CurrentSteeringAngle);
        Assert.Equal(1, controller.CurrentAcceleration);
        List<float> seen = Observe(car);
        Assert.NotEqual(0, seen[10]);

        float before = car.GetCumulativeReward();
        // A velocity four times observations 11 to 13 earns exactly TowardsCheckpointReward on the
        // next frame.
        car.GetComponent<Rigidbody>().velocity = new Vector3(seen[11], seen[12], seen[13]) * 4;
        Engine.Run(1);
        Assert.Equal(before + car.TowardsCheckpointReward, car.GetCumulativeReward(), 6);
    }

    [Fact]
    public void Car01PoweredByAFlameEndsTheRoundAtTheTower()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        CarAgent_01 car = scene.Car01;
        // Moved off its start, Car01 takes a flame and then the tower; the next frame ends round 0
        // for both cars.
        car.transform.position = new Vector3(30, 0.5f, 30);

        Host.Collide(car, scene.Arena.GetRandomReward().gameObject);
        Assert.True(car.GetComponent<CarController>().isPower);
        Host.Collide(car, scene.Arena.TowerTransform.gameObject);
        Engine.Run(1);

        Assert.StartsWith("Round: 1 ", scene.Arena._text.text);
        Assert.Equal(2, car.Round);
        Assert.Equal(2, scene.Car.Round);
        // It observes the new tower.
        Assert.NotEqual(0, Observe(car)[14]);
    }

    [Fact]
    public void Car01ObservesAsManyValuesWithoutTargets()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        int withTargets = Observe(scene.Car01).Count;

        // Destroy waits for the end of the frame, so one frame runs before the targets are gone;
        // either way the count must stay 18.
        UnityEngine.Object.Destroy(scene.Arena.TowerTransform.gameObject);
        foreach (Transform flame in Flames)
        {
            UnityEngine.Object.Destroy(flame.gameObject);
        }
        Engine.Run(1);

        Assert.Equal(18, withTargets);
        Assert.Equal(withTargets, Observe(scene.Car01).Count);
    }

    [Fact]
    public void Car01RunsAnOverrideModelUnderItsOverrideName()
    {
        // A throwaway folder holds NoBuildingAndTree.onnx with three bytes, and the static command
        // line points --model-overrides at it before the scene is built.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "NoBuildingAndTree.onnx"), new byte[] { 1, 2, 3 });
        string[] commandLine = ModelOverrider.CommandLineArgs;
        ModelOverrider.CommandLineArgs = new[] { "example", "--model-overrides", folder };
        try
        {
            FlameScene scene = Scenes.Flame();
            Engine.Run(1);
            BehaviorParameters behavior = scene.Car01.GetComponent<BehaviorParameters>();

            // The behaviour name gains the Override_ prefix, and the model carries exactly the
            // file's bytes.
            Assert.Equal("Override_NoBuildingAndTree", behavior.BehaviorName);
            Assert.Equal(new byte[] { 1, 2, 3 }, behavior.Model.modelData);
        }
        finally
        {
            // Restoring the arguments and deleting the folder keeps the override out of scenes
            // that other tests build.
            ModelOverrider.CommandLineArgs = commandLine;
            Directory.Delete(folder, true);
        }
    }
}
