/*
 * Builds a fresh flame scene per test, advances it with Engine.Run, then reads component state to
 * check wheel outputs, targeting and shooting, bricks, the ground detector, scenery clearing and
 * time scale. Host supplies tagged objects and fakes contacts by sending messages; the last test
 * resets an empty Area.
 */
using System.Linq;
using Unity.MLAgentsExamples;
using UnityEngine;
using Xunit;

public class FlameSceneryTests
{
    /// <summary>
    /// Clones named Brick(Clone) under TempFolder at exactly the given position.
    /// </summary>
    static Transform[] Bricks(FlameScene scene, Vector3 at)
    {
        return scene.TempFolder.Cast<Transform>().Where(t => t.gameObject.name == "Brick(Clone)" && t.position == at).ToArray();
    }

    [Fact]
    public void ControllerTurnsItsInputsIntoWheelTorquesAndAngles()
    {
        FlameScene scene = Scenes.Flame();
        CarController controller = scene.Car.GetComponent<CarController>();
        AxleInfo front = controller.axleInfos[0];
        AxleInfo rear = controller.axleInfos[1];
        // Set before running so the controller reads them; expected: 0.5 horizontal gives 25
        // degrees of front steer, and -1 vertical gives -1000 rear motor torque.
        Input.SetAxis("Horizontal", 0.5f);
        Input.SetAxis("Vertical", -1);
        Input.SetAxis("Jump", 0.8f);
        Engine.Run(2);

        Assert.Equal(25, front.leftWheel.steerAngle);
        Assert.Equal(25, front.rightWheel.steerAngle);
        Assert.Equal(0, rear.rightWheel.steerAngle);
        Assert.Equal(-1000, rear.leftWheel.motorTorque);
        Assert.Equal(0, front.rightWheel.brakeTorque);

        Input.SetAxis("Jump", 1);
        // Reversed rear steering gives -155 while the front keeps 25; the wheel is raised one unit
        // to check that its WheelMesh child follows.
        rear.RevSteering = true;
        Vector3 wheel = rear.leftWheel.transform.position + new Vector3(0, 1, 0);
        rear.leftWheel.transform.position = wheel;
        Engine.Run(2);
        Assert.Equal(2500, rear.leftWheel.brakeTorque);
        Assert.Equal(-155, rear.rightWheel.steerAngle);
        Assert.Equal(25, front.leftWheel.steerAngle);
        Assert.Equal(wheel, Host.Child<Transform>(rear.leftWheel, "WheelMesh").position);
    }

    [Fact]
    public void ControllerFlagsATargetAheadAndShootsAtItsRate()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        // Destroy completes at the end of a step, so one more run follows before checking with no
        // target.
        foreach (Transform t in scene.TempFolder)
        {
            Object.Destroy(t.gameObject);
        }
        Engine.Run(1);
        CarController controller = scene.Car.GetComponent<CarController>();
        Assert.False(controller.isTarget);

        GameObject target = Host.Thing("agent");
        target.layer = Scenes.TargetLayer;
        // Not flagged at 20 units on the target layer, nor at 6 units on layer 0; only 6 units on
        // the target layer is, so distance and layer both count.
        target.transform.position = controller.MuzzlePosition.position + new Vector3(0, 0, 20);
        Engine.Run(1);
        Assert.False(controller.isTarget);
        target.layer = 0;
        target.transform.position = controller.MuzzlePosition.position + new Vector3(0, 0, 6);
        Engine.Run(1);
        Assert.False(controller.isTarget);

        target.layer = Scenes.TargetLayer;
        Engine.Run(60);
        Assert.True(controller.isTarget);
        // The shot count over 60 runs is allowed to be two or three.
        Assert.InRange(Host.Children(scene.TempFolder, "bullet").Length, 2, 3);
    }

    [Fact]
    public void ControllerDropsBricksShowsItsTeamAndRaisesAgentEnd()
    {
        FlameScene scene = Scenes.Flame();
        CarController controller = scene.Car01.GetComponent<CarController>();
        bool raised = false;
        controller.AgentEndEvent.AddListener(() => raised = true);
        Engine.Run(60);

        // Two bricks at Car01's position and a label of 2 after 60 runs; AgentEnd raises the event
        // and moves Car01 to round 2.
        Assert.Equal(2, Bricks(scene, scene.Car01.transform.position).Length);
        Assert.Equal("2", controller._Text.text);
        controller.AgentEnd();
        Assert.True(raised);
        Assert.Equal(2, scene.Car01.Round);
    }

    [Fact]
    public void DetectorEndsTheEpisodeOfEitherCarOnTheGround()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        Collider ground = GameObject.FindGameObjectWithTag("ground").GetComponent<Collider>();

        // A building contact keeps round 1; ground contact advances the round with -1 reward, for
        // either car.
        Host.Child<CarDetector>(scene.Car).gameObject.SendMessage("OnTriggerEnter", Host.Thing("building").GetComponent<Collider>());
        Assert.Equal(1, scene.Car.Round);
        Host.Child<CarDetector>(scene.Car).gameObject.SendMessage("OnTriggerEnter", ground);
        Assert.Equal(2, scene.Car.Round);
        Assert.Equal(-1, scene.Car.LastEpisodeReward);
        Host.Child<CarDetector>(scene.Car01).gameObject.SendMessage("OnTriggerEnter", ground);
        Assert.Equal(2, scene.Car01.Round);
        Assert.Equal(-1, scene.Car01.LastEpisodeReward);
    }

    [Fact]
    public void SceneryIsClearedAroundTheSpawnZoneAndByBullets()
    {
        FlameScene scene = Scenes.Flame();
        Engine.Run(1);
        GameObject own = Host.Thing("tree", scene.Arena.transform);
        GameObject tree = Host.Thing("tree", scene.TempFolder);
        GameObject block = Host.Thing("building", scene.TempFolder);
        // The first tree under TempFolder, possibly one spawned in the first run or tree itself.
        GameObject grown = Host.Children(scene.TempFolder, "tree")[0].gameObject;
        GameObject bullet = Host.Thing("bullet");

        // Clearer contact, by collision or trigger, removes scenery under TempFolder but spares
        // the tree under Arena; a bullet hitting a tree destroys both.
        Host.Collide(scene.Clearer, own, "OnCollisionStay");
        Host.Collide(scene.Clearer, tree, "OnCollisionStay");
        scene.Clearer.gameObject.SendMessage("OnTriggerStay", block.GetComponent<Collider>());
        Host.Collide(bullet.transform, grown);
        Engine.Run(1);

        Assert.True(own != null);
        Assert.True(tree == null);
        Assert.True(block == null);
        Assert.True(grown == null);
        Assert.True(bullet == null);
    }

    [Fact]
    public void BricksComeEveryHalfSecondAndGoAfterTheirLifeTime()
    {
        FlameScene scene = Scenes.Flame();
        Vector3 at = new Vector3(0, 5, 0);
        // One brick at (0, 5, 0) after 30 runs, two after 60; the first still exists at 260 runs
        // and is gone by 290, detected through Unity's null comparison on destroyed objects.
        Engine.Run(30);
        Transform brick = Assert.Single(Bricks(scene, at));
        Engine.Run(30);
        Assert.Equal(2, Bricks(scene, at).Length);

        Engine.Run(200);
        Assert.True(brick != null);
        Engine.Run(30);
        Assert.True(brick == null);
    }

    [Fact]
    public void SettingSpeedsTimeUpOnlyWhenAsked()
    {
        // A fresh scene runs at time scale 10; a second one with FastTimeScale off gives 1.
        Scenes.Flame();
        Engine.Run(1);
        Assert.Equal(10, Time.timeScale);

        Scenes.Flame().Setting.FastTimeScale = false;
        Engine.Run(1);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void AreaResetDoesNothing()
    {
        Scenes.Coin();
        GameObject area = new GameObject("Area");
        area.AddComponent<Area>().ResetArea();
        Engine.Run(1);
        Assert.True(area != null);
        Assert.Empty(area.transform.Cast<Transform>());
    }
}
